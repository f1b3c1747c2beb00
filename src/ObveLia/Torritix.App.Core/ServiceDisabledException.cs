using System;

namespace Torritix.App.Core
{
    /// <summary>
    /// The update service is installed but disabled.
    /// </summary>
    [Serializable]
    public class ServiceDisabledException : Exception
    {
        /// <summary>
        /// Creates the exception for a service.
        /// </summary>
        /// <param name="serviceName">The name of the service.</param>
        public ServiceDisabledException(string serviceName)
            : base("The service " + serviceName + " is disabled")
        {
        }
    }
}
