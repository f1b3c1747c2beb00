using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.FrameworkCore.ApplicationModel;
using Torritix.Obviria.Logger;
using Torritix.Obviria.ServiceShell.Core;
using Torritix.Obviria.ServiceShell.Core.Configuration;

namespace Torritix.Obviria.ServiceShell.Loader
{
    /// <summary>
    /// The half of a service module's container that lives in the module's application domain: it loads the module
    /// DLL there, opens a WCF host for each of its services (see <see cref="ServiceModule"/>) with the endpoints of
    /// <see cref="BindingEndpointFactory"/>, describes them in <see cref="FactoryDescriptor"/>, and reports the
    /// module's <see cref="State"/>: idle, or busy while calls run.
    /// </summary>
    public sealed class EmbeddedServiceFactoryContainer : CustomLifetimeMarshalByRefObject, IEmbeddedModuleContainer
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(EmbeddedServiceFactoryContainer));

        private readonly object _StateSync = new object();
        private readonly List<ServiceHost> _ServiceHosts = new List<ServiceHost>();
        private readonly List<object> _ServiceInstances = new List<object>();
        private ServiceState _State = ServiceState.Stopped;
        private int _RunningCalls;
        private bool _Loaded;

        #region Public properties

        /// <summary>Raised before the state changes.</summary>
        public event ValueChangeEventHandler<ServiceState> StateChanging;

        /// <summary>Raised after the state changed.</summary>
        public event ValueChangeEventHandler<ServiceState> StateChanged;

        /// <inheritdoc />
        public string ModulePathName { get; private set; }

        /// <inheritdoc />
        public Guid ModuleGuid { get; private set; }

        /// <summary>The module's name, the simple name of its assembly.</summary>
        public string ModuleName { get; private set; }

        /// <summary>The state of the module's services.</summary>
        public ServiceState State
        {
            get
            {
                lock (this._StateSync)
                {
                    return this._State;
                }
            }
        }

        /// <summary>The module's identity and the endpoints of its services; null before a load.</summary>
        public ServiceFactoryDescriptor FactoryDescriptor { get; private set; }

        #endregion Public properties

        #region Public methods

        /// <summary>
        /// Loads the module DLL and opens its services. The DLL must declare its GUID with <c>[assembly: Guid]</c>.
        /// </summary>
        /// <param name="modulePathName">The module DLL.</param>
        /// <returns>True when every service is open.</returns>
        public bool Load(string modulePathName)
        {
            if (this._Loaded)
            {
                throw new InvalidOperationException("Unload must be called before next Load");
            }

            this._Loaded = true;
            this.ModulePathName = modulePathName;

            try
            {
                Assembly assembly = Assembly.LoadFrom(modulePathName);
                this.ModuleName = assembly.GetName().Name;

                Guid? moduleGuid = ServiceModule.GetModuleGuid(assembly);
                if (moduleGuid == null)
                {
                    _Logger.Error($"'{modulePathName}' declares no module GUID ([assembly: Guid])");
                    return false;
                }

                this.ModuleGuid = moduleGuid.Value;
                this.SetState(ServiceState.Starting);

                List<ServiceEndpointDescriptor> endpoints = new List<ServiceEndpointDescriptor>();
                foreach (Type serviceType in ServiceModule.GetServiceTypes(assembly))
                {
                    endpoints.AddRange(this.OpenServiceHost(serviceType));
                }

                this.FactoryDescriptor = new ServiceFactoryDescriptor(Guid.NewGuid(), this.ModuleGuid, this.ModuleName, endpoints);
                this.SetState(ServiceState.Idle);

                _Logger.Info($"'{this.ModuleName}' loaded with {endpoints.Count} service endpoints");
                return true;
            }
            catch (Exception exception)
            {
                _Logger.Error($"Unable to load the services of '{modulePathName}'", exception);
                this.CloseServiceHosts();
                this.SetState(ServiceState.Stopped);
                return false;
            }
        }

        /// <summary>Closes the module's services, disposes their instances and releases the container.</summary>
        /// <param name="unloadReason">Why the module is unloaded.</param>
        public void Unload(ModuleUnloadReason unloadReason)
        {
            try
            {
                _Logger.Info($"'{this.ModuleName}' unloads ({unloadReason})");
                this.SetState(ServiceState.Stopping);
                this.CloseServiceHosts();
                this.SetState(ServiceState.Stopped);
                this._Loaded = false;
            }
            finally
            {
                this.ScheduleForRelease();
            }
        }

        /// <summary>Checks that the module's services are still open; throws otherwise.</summary>
        public void Ping()
        {
            ServiceHost notOpen = this._ServiceHosts.FirstOrDefault(host => host.State != CommunicationState.Opened);
            if (notOpen != null)
            {
                throw new CommunicationObjectFaultedException(
                    $"Service '{notOpen.Description.ServiceType.FullName}' of '{this.ModuleName}' is {notOpen.State}");
            }
        }

        #endregion Public methods

        #region Private methods

        private IEnumerable<ServiceEndpointDescriptor> OpenServiceHost(Type serviceType)
        {
            ServiceBehaviorAttribute behavior = serviceType.GetCustomAttribute<ServiceBehaviorAttribute>();

            ServiceHost serviceHost;
            if (behavior.InstanceContextMode == InstanceContextMode.Single)
            {
                object instance = Activator.CreateInstance(serviceType, nonPublic: true);
                this._ServiceInstances.Add(instance);
                serviceHost = new ServiceHost(instance);
            }
            else
            {
                serviceHost = new ServiceHost(serviceType);
            }

            List<ServiceEndpointDescriptor> endpoints = new List<ServiceEndpointDescriptor>();
            foreach (Type contractType in ServiceModule.GetContractTypes(serviceType))
            {
                BindingEndpoint bindingEndpoint = BindingEndpointFactory.Create(contractType.Name, this.ModuleName, null);
                serviceHost.AddServiceEndpoint(contractType, bindingEndpoint.Binding, bindingEndpoint.EndpointAddress);
                endpoints.Add(new ServiceEndpointDescriptor(contractType.FullName, bindingEndpoint.EndpointAddress));
            }

            serviceHost.Description.Behaviors.Add(new CallTrackingBehavior(this));
            this._ServiceHosts.Add(serviceHost);

            // Under Mono each endpoint's TCP listener holds a thread-pool thread in accept: keep as many more threads at
            // hand, or the operations' queued work (downloads, timers) waits until a listener closes.
            ThreadPool.GetMinThreads(out int workerThreads, out int completionPortThreads);
            ThreadPool.SetMinThreads(workerThreads + endpoints.Count, completionPortThreads);
            serviceHost.Open();

            _Logger.Debug($"Service '{serviceType.FullName}' of '{this.ModuleName}' is open");
            return endpoints;
        }

        private void CloseServiceHosts()
        {
            foreach (ServiceHost serviceHost in this._ServiceHosts)
            {
                try
                {
                    serviceHost.Close();
                }
                catch (Exception exception)
                {
                    _Logger.Warn($"Unable to close service '{serviceHost.Description.ServiceType.FullName}'", exception);
                    serviceHost.Abort();
                }
            }

            this._ServiceHosts.Clear();

            foreach (IDisposable instance in this._ServiceInstances.OfType<IDisposable>())
            {
                try
                {
                    instance.Dispose();
                }
                catch (Exception exception)
                {
                    _Logger.Warn($"Unable to dispose service '{instance.GetType().FullName}'", exception);
                }
            }

            this._ServiceInstances.Clear();
        }

        private void SetState(ServiceState next)
        {
            ValueChangeEventArgs<ServiceState> e;
            lock (this._StateSync)
            {
                if (this._State == next)
                {
                    return;
                }

                e = new ValueChangeEventArgs<ServiceState>(this._State, next);
                this.StateChanging?.Invoke(this, e);
                this._State = next;
            }

            _Logger.Debug($"'{this.ModuleName}' state changed from {e.Previous} to {e.Next}");
            this.StateChanged?.Invoke(this, e);
        }

        private void OnCallStarted()
        {
            if (Interlocked.Increment(ref this._RunningCalls) == 1)
            {
                this.SetStateIfOpen(ServiceState.Busy);
            }
        }

        private void OnCallEnded()
        {
            if (Interlocked.Decrement(ref this._RunningCalls) == 0)
            {
                this.SetStateIfOpen(ServiceState.Idle);
            }
        }

        private void SetStateIfOpen(ServiceState next)
        {
            ServiceState current = this.State;
            if ((current == ServiceState.Idle) || (current == ServiceState.Busy))
            {
                try
                {
                    this.SetState(next);
                }
                catch (Exception exception)
                {
                    // A state handler in the shell's domain failed: the call itself goes on.
                    _Logger.Warn("Unable to report the service state", exception);
                }
            }
        }

        #endregion Private methods

        #region Call tracking

        /// <summary>Counts the running calls of a service host, for the busy and idle states.</summary>
        private sealed class CallTrackingBehavior : IServiceBehavior, IDispatchMessageInspector
        {
            private static readonly TimeSpan ReplyGracePeriod = TimeSpan.FromSeconds(1);

            private readonly EmbeddedServiceFactoryContainer _Container;

            public CallTrackingBehavior(EmbeddedServiceFactoryContainer container)
            {
                this._Container = container;
            }

            public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase,
                System.Collections.ObjectModel.Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
            {
            }

            public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
            {
                foreach (ChannelDispatcher channelDispatcher in serviceHostBase.ChannelDispatchers.OfType<ChannelDispatcher>())
                {
                    foreach (EndpointDispatcher endpointDispatcher in channelDispatcher.Endpoints)
                    {
                        endpointDispatcher.DispatchRuntime.MessageInspectors.Add(this);
                    }
                }
            }

            public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
            {
            }

            public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
            {
                this._Container.OnCallStarted();
                return null;
            }

            public void BeforeSendReply(ref Message reply, object correlationState)
            {
                // The reply is sent after this call (and Mono raises no OperationCompleted): the call counts as ended a
                // moment later, so that going idle cannot unload the module before the reply has left.
                Task.Delay(ReplyGracePeriod).ContinueWith(task => this._Container.OnCallEnded(), TaskScheduler.Default);
            }
        }

        #endregion Call tracking
    }
}
