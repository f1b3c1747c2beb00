using System;

namespace Torritix.App.Core
{
    /// <summary>
    /// The update service is not installed on the system.
    /// </summary>
    [Serializable]
    public class ServiceNotInstalledException : Exception
    {
        /// <summary>
        /// Creates the exception for a service.
        /// </summary>
        /// <param name="serviceName">The name of the service.</param>
        public ServiceNotInstalledException(string serviceName)
            : base("The service " + serviceName + " is not installed")
        {
        }
    }
}
