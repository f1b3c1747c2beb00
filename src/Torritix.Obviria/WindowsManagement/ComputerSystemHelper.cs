using System;
using System.Linq;

namespace Torritix.Obviria.WindowsManagement
{
    /// <summary>
    /// Helpers for the Win32_ComputerSystem values.
    /// </summary>
    public static class ComputerSystemHelper
    {
        /// <summary>
        /// The brands the company ships under, as they appear in the manufacturer or the OEM strings.
        /// </summary>
        private static readonly string[] _KnownManufacturers = { "Torritix", "Cyberel" };

        /// <summary>
        /// Maps the WMI manufacturer to the brand: a known brand named by the manufacturer, else one named by the OEM
        /// strings (a rebranded system keeps "Torritix System" there), else the manufacturer as WMI gives it.
        /// </summary>
        /// <param name="manufacturer">Win32_ComputerSystem.Manufacturer.</param>
        /// <param name="oemStrings">Win32_ComputerSystem.OEMStringArray.</param>
        /// <returns>The brand name.</returns>
        public static string MapToManufacturer(string manufacturer, string[] oemStrings)
        {
            string brand = _KnownManufacturers.FirstOrDefault(known => Names(manufacturer, known))
                ?? _KnownManufacturers.FirstOrDefault(known => (oemStrings ?? new string[0]).Any(oem => Names(oem, known)));
            return brand ?? manufacturer?.Trim() ?? string.Empty;
        }

        private static bool Names(string text, string brand)
        {
            return text != null && text.IndexOf(brand, StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
