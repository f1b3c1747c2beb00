/*
 * Wraps one service module loaded in its own AppDomain. It adds reference counting, unloading the
 * container through the counter's callback. It also relays the inner container's state events with
 * this wrapper as sender, which ModuleManager needs when it casts the sender. Each new domain gets
 * the same configuration and logging setup as the service domain.
 */
using Torritix.Obviria.FrameworkCore.ApplicationModel;
using Torritix.Obviria.Logger.Extensions;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Obviria.ServiceShell.Core;
using Torritix.Obviria.ServiceShell.Loader;
using Torritix.Obviria.ServiceShell.Logger;
using System;
using Torritix.Obviria.FrameworkCore;

namespace Torritix.Obviria.ServiceShell
{
    // One container for one service.
    public sealed class ServiceFactoryContainer : AppDomainModuleContainer<EmbeddedServiceFactoryContainer>
    {
        /// <summary>
        /// Shared logger for all containers; each message names the module path or AppDomain.
        /// </summary>
        private static readonly Torritix.Obviria.Logger.ILog _Logger = Torritix.Obviria.Logger.LogManager.GetLogger(typeof(ServiceFactoryContainer));

        /// <summary>
        /// Created in the constructor with an unload callback, so reference counting and unloading
        /// stay tied to this instance.
        /// </summary>
        private readonly IReferenceCountable _ReferenceCountable;


        #region Public properties

        public event ValueChangeEventHandler<ServiceState> StateChanging;

        public event ValueChangeEventHandler<ServiceState> StateChanged;

        /// <summary>
        /// Both properties read through the loaded inner container, so they are only meaningful
        /// after a successful load.
        /// </summary>
        public ServiceState State => this.Container.State;

        public ServiceFactoryDescriptor FactoryDescriptor => this.Container.FactoryDescriptor;

        #endregion Public properties


        #region Life cycle methods

        /// <summary>
        /// The callback receives the state given to Release, a ModuleUnregisterReason, and casts it
        /// to ModuleUnloadReason before unloading.
        /// </summary>
        public ServiceFactoryContainer()
        {
            this._ReferenceCountable =
                new ReferenceCountable<ServiceFactoryContainer>(
                    state => this.Unload((ModuleUnloadReason)state));
        }

        /// <summary>
        /// Handlers are attached only after the base class finishes loading, since the inner
        /// container exists only then.
        /// </summary>
        protected override void OnLoaded()
        {
            base.OnLoaded();

            // Retrieve the service state.
            this.Container.StateChanging += this.Container_StateChanging;
            this.Container.StateChanged += this.Container_StateChanged;
        }

        #endregion Life cycle methods

        #region Base module container implementation

        /// <summary>
        /// These run in the module's new AppDomain before the module loads, so configuration and
        /// logging work inside it.
        /// </summary>
        protected override CrossAppDomainDelegate[] GetAppDomainInitializeDelegates()
        {
            return new CrossAppDomainDelegate[]
            {
                ConfigureConfiguration.Default,
                ConfigureLogManager.Default            
            };
        }

        /// <summary>
        /// Each override calls the base first and then only logs; the base class decides what
        /// happens to the load.
        /// </summary>
        protected override void OnLoadException(Exception exception)
        {
            base.OnLoadException(exception);

            ServiceFactoryContainer._Logger.Error(
                $"Unable to load '{this.ModulePathName}' service module", exception);
        }

        protected override void OnUnhandledException(Exception exception)
        {
            base.OnUnhandledException(exception);

            ServiceFactoryContainer._Logger.Fatal(
                $"Unhandled exception in '{this.AppDomainName}' of service module", exception);
        }

        protected override void OnContainerUnloadException(Exception exception)
        {
            base.OnContainerUnloadException(exception);

            ServiceFactoryContainer._Logger.Warn("Unable to unload service container", exception);
        }

        protected override void OnAppDomainUnloadException(Exception exception)
        {
            base.OnAppDomainUnloadException(exception);

            ServiceFactoryContainer._Logger.Warn(
                $"Unable to unload '{this.AppDomainName}' AppDomain of service module", exception);
        }

        #endregion Base module container implementation

        #region Public methods

        // Only for service.
        // It returns the container reference count.
        public int AddRef()
        {
            // The inner container is pinged before the count rises, so a call into an unresponsive
            // container can fail before a reference is added.
            this.Container.Ping();
            return this._ReferenceCountable.AddRef();
        }

        // It returns the container reference count.
        public int Release(ModuleUnregisterReason unregisterReason)
        {
            // The reason is passed on as the counter's state and reaches the unload callback set
            // in the constructor.
            return this._ReferenceCountable.Release(unregisterReason);
        }

        #endregion Public methods

        #region Private methods

        private void OnStateChanging(ValueChangeEventArgs<ServiceState> e)
        {
            this.StateChanging?.Invoke(this, e);
        }

        private void OnStateChanged(ValueChangeEventArgs<ServiceState> e)
        {
            StateChanged?.Invoke(this, e);
        }

        private void Container_StateChanging(object sender, ValueChangeEventArgs<ServiceState> e)
        {
            this.OnStateChanging(e);
        }

        /// <summary>
        /// Re-raising with this as sender lets ModuleManager cast the sender to
        /// ServiceFactoryContainer and look it up by path.
        /// </summary>
        private void Container_StateChanged(object sender, ValueChangeEventArgs<ServiceState> e)
        {
            this.OnStateChanged(e);
        }

        #endregion Private methods
    }
}
