using System;
using Torritix.Obviria.Logger;
using Torritix.Obviria.ServiceShell.Core;
using Torritix.Obviria.WindowsManagement;
using Constants = Torritix.Obviria.UserSettings.Configuration.Constants;

namespace Torritix.App.Core.ServiceAccessor
{
    /// <summary>
    /// Asks the WindowsManagement service who made the system.
    /// </summary>
    public static class SystemManufacturer
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(SystemManufacturer));

        /// <summary>
        /// The module that serves the computer system contract.
        /// </summary>
        private const string WINDOWS_MANAGEMENT_MODULE = "WindowsManagement.Principal";

        /// <summary>
        /// Gets the system's manufacturer (brand) from the service.
        /// </summary>
        /// <returns>The manufacturer; <see cref="Constants.Manufacturer.Unknown"/> for any other brand.</returns>
        public static Constants.Manufacturer GetSystemManufacturerViaService()
        {
            string manufacturer;
            using (ServiceFactoryPool.Get(WINDOWS_MANAGEMENT_MODULE).Create<IComputerSystem>(out var service))
            {
                manufacturer = service.GetManufacturer();
            }

            _Logger.Info("System manufacturer: " + manufacturer);
            Constants.Manufacturer result;
            return Enum.TryParse(manufacturer?.Trim(), true, out result) && Enum.IsDefined(typeof(Constants.Manufacturer), result)
                ? result
                : Constants.Manufacturer.Unknown;
        }
    }
}
