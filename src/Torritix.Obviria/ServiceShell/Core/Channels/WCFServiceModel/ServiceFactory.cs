/*
 * Opens a WCF client channel to one contract of a named module in two steps. First, a short-lived
 * channel to the module container endpoint fetches the module's descriptor. Then the descriptor's
 * endpoint for the contract gets its own channel factory and channel. The caller receives the
 * channel through the out parameter and must dispose the returned object, which closes both the
 * channel and its factory. An unknown module or contract surfaces as EndpointNotFoundException
 * before any contract channel is made.
 */
using System;
using System.ServiceModel;
using Torritix.Obviria.Logger;
using Torritix.Obviria.ServiceShell.Core.Configuration;

namespace Torritix.Obviria.ServiceShell.Core.Channels.WCFServiceModel
{
    /// <summary>
    /// The WCF <see cref="IServiceFactory"/>: it asks the service shell's "ModuleContainer" endpoint for the
    /// module's descriptor and opens a channel to the endpoint of the contract.
    /// </summary>
    public sealed class ServiceFactory : IServiceFactory
    {
        /// <summary>The name of the service shell's own endpoint.</summary>
        public const string ModuleContainerEndpointName = "ModuleContainer";

        /// <summary>
        /// Shared by all instances; in this class it is written to only when closing a channel or
        /// factory fails.
        /// </summary>
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(ServiceFactory));

        /// <summary>Creates the factory of the module.</summary>
        public ServiceFactory(string moduleName)
        {
            this.ModuleName = moduleName;
        }

        /// <summary>The module's name.</summary>
        public string ModuleName { get; }

        /// <inheritdoc />
        public IDisposable Create<TContract>(out TContract contract)
        {
            // Every call asks the container again, since no descriptor is kept, so each Create
            // costs one extra round trip.
            ServiceFactoryDescriptor descriptor = this.RequestDescriptor();
            if (descriptor == null)
            {
                throw new EndpointNotFoundException($"Module '{this.ModuleName}' is not registered");
            }

            ServiceEndpointDescriptor endpoint = descriptor.FindEndpoint(typeof(TContract));
            if (endpoint == null)
            {
                throw new EndpointNotFoundException($"Module '{this.ModuleName}' does not serve '{typeof(TContract).FullName}'");
            }

            // This factory must stay open while the channel is in use, because closing a WCF
            // channel factory also closes the channels it made; the returned releaser owns it.
            ChannelFactory<TContract> channelFactory =
                new ChannelFactory<TContract>(BindingEndpointFactory.CreateBinding(null), new EndpointAddress(endpoint.Address));
            contract = channelFactory.CreateChannel();

            return new ChannelReleaser((ICommunicationObject)contract, channelFactory);
        }

        private ServiceFactoryDescriptor RequestDescriptor()
        {
            BindingEndpoint bindingEndpoint = BindingEndpointFactory.Create(ModuleContainerEndpointName, null, null);
            ChannelFactory<IModuleContainer> channelFactory =
                new ChannelFactory<IModuleContainer>(bindingEndpoint.Binding, new EndpointAddress(bindingEndpoint.EndpointAddress));
            IModuleContainer moduleContainer = channelFactory.CreateChannel();

            // Disposal runs whether Request returns or throws, so the container channel and its
            // factory never outlive this call; an exception from Request still reaches Create.
            using (new ChannelReleaser((ICommunicationObject)moduleContainer, channelFactory))
            {
                return moduleContainer.Request(this.ModuleName);
            }
        }

        /// <summary>Closes a channel and its factory; aborts them if closing fails.</summary>
        private sealed class ChannelReleaser : IDisposable
        {
            private ICommunicationObject _Channel;
            private ICommunicationObject _ChannelFactory;

            public ChannelReleaser(ICommunicationObject channel, ICommunicationObject channelFactory)
            {
                this._Channel = channel;
                this._ChannelFactory = channelFactory;
            }

            public void Dispose()
            {
                // The channel is closed before its factory.
                Close(ref this._Channel);
                Close(ref this._ChannelFactory);
            }

            private static void Close(ref ICommunicationObject communicationObject)
            {
                ICommunicationObject item = communicationObject;
                // The field is cleared before closing, so a second Dispose finds null and does
                // nothing.
                communicationObject = null;
                if (item == null)
                {
                    return;
                }

                try
                {
                    // A faulted object would throw on Close, so it is aborted at once; any other
                    // Close failure is logged and the object is aborted in the catch.
                    if (item.State == CommunicationState.Faulted)
                    {
                        item.Abort();
                    }
                    else
                    {
                        item.Close();
                    }
                }
                catch (Exception exception)
                {
                    _Logger.Debug("Channel closed by abort", exception);
                    item.Abort();
                }
            }
        }
    }
}
