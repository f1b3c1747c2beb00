using System;

namespace Torritix.Obviria.ServiceShell.Core.Channels.WCFServiceModel
{
    /// <summary>
    /// Makes WCF channels to the services of one module.
    /// </summary>
    public interface IServiceFactory
    {
        /// <summary>
        /// Makes a channel to the module's service of the contract.
        /// </summary>
        /// <typeparam name="TContract">The service contract interface.</typeparam>
        /// <param name="contract">The channel.</param>
        /// <returns>Closes the channel when disposed.</returns>
        /// <exception cref="System.ServiceModel.EndpointNotFoundException">
        /// The service shell is not reachable, the module is not registered or does not serve the contract.
        /// </exception>
        IDisposable Create<TContract>(out TContract contract);
    }
}
