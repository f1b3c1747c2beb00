namespace Torritix.GUI.Core.Extensions
{
    /// <summary>
    /// One line of the system details list (operating system or a device of the system inventory).
    /// The list is exported with the XmlSerializer, so every property is a public read/write string.
    /// </summary>
    public class SystemDetailsEntryItem
    {
        /// <summary>
        /// Gets or sets the (localized) component type, e.g. "Operating System", "BIOS", "Driver".
        /// </summary>
        public string ComponentType { get; set; }

        /// <summary>
        /// Gets or sets the PCI device ID.
        /// </summary>
        public string Device { get; set; }

        /// <summary>
        /// Gets or sets the display name.
        /// </summary>
        public string Display { get; set; }

        /// <summary>
        /// Gets or sets the installed version.
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Gets or sets the hardware ID of an ACPI/PnP device.
        /// </summary>
        public string HardwareID { get; set; }

        /// <summary>
        /// Gets or sets the service tag of a component device.
        /// </summary>
        public string ServiceTag { get; set; }

        /// <summary>
        /// Gets or sets the package family name of an application component.
        /// </summary>
        public string PackageFamilyName { get; set; }

        /// <summary>
        /// Gets or sets the ID of an extension device.
        /// </summary>
        public string ExtensionID { get; set; }

        /// <summary>
        /// Gets or sets the class ID of a software component.
        /// </summary>
        public string SoftwareComponentClassID { get; set; }
    }
}
