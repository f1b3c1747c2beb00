using System;
using System.ServiceProcess;
using Torritix.Obviria.Logger;

namespace Torritix.App.Core.ServiceAccessor
{
    /// <summary>
    /// Checks that the update service can serve the application: it is installed and not disabled.
    /// </summary>
    public static class ServicePresence
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(ServicePresence));

        /// <summary>
        /// Checks the service's installation and start type.
        /// </summary>
        /// <param name="serviceName">The name of the service.</param>
        /// <exception cref="ServiceNotInstalledException">The service is not installed.</exception>
        /// <exception cref="ServiceDisabledException">The service is disabled.</exception>
        public static void EnsureUsable(string serviceName)
        {
            ServiceStartMode startMode;
            try
            {
                using (var controller = new ServiceController(serviceName))
                {
                    startMode = controller.StartType;
                }
            }
            catch (InvalidOperationException e)
            {
                _Logger.Debug("The service " + serviceName + " was not found: " + e.Message);
                throw new ServiceNotInstalledException(serviceName);
            }

            if (startMode == ServiceStartMode.Disabled)
            {
                throw new ServiceDisabledException(serviceName);
            }
        }
    }
}
