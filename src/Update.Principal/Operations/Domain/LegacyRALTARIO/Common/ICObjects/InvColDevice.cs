using System.Collections.Generic;

namespace Torritix.Obviria.Update.Operations.Domain.LegacyRALTARIO.Common.ICObjects
{
    /// <summary>
    /// A Device element of the inventory collector's output (SVMInventory/Device) with its applications.
    /// </summary>
    public class InvColDevice
    {
        /// <summary>Gets or sets the component ID (componentID).</summary>
        public string ComponentID { get; set; }

        /// <summary>Gets or sets the PCI vendor ID (vendorID).</summary>
        public string VendorID { get; set; }

        /// <summary>Gets or sets the PCI subsystem vendor ID (subVendorID).</summary>
        public string SubVendorID { get; set; }

        /// <summary>Gets or sets the PCI device ID (deviceID).</summary>
        public string DeviceID { get; set; }

        /// <summary>Gets or sets the PCI subsystem device ID (subDeviceID).</summary>
        public string SubDeviceID { get; set; }

        /// <summary>Gets or sets the PCI bus number (bus).</summary>
        public string Bus { get; set; }

        /// <summary>Gets or sets the PCI device number (device).</summary>
        public string Device { get; set; }

        /// <summary>Gets or sets the PCI function number (function).</summary>
        public string Function { get; set; }

        /// <summary>Gets or sets the display name (display).</summary>
        public string Display { get; set; }

        /// <summary>Gets or sets the service tag (serviceTag).</summary>
        public string ServiceTag { get; set; }

        /// <summary>Gets or sets the PnP ID (pnpID).</summary>
        public string PnpID { get; set; }

        /// <summary>Gets or sets the ACPI ID (acpiID).</summary>
        public string AcpiID { get; set; }

        /// <summary>Gets or sets the PnP product ID (pnpProductID).</summary>
        public string PnpProductID { get; set; }

        /// <summary>Gets or sets the hardware ID (hardwareID), matched by DCH base INFs.</summary>
        public string HardwareID { get; set; }

        /// <summary>Gets or sets the software component class ID (softwareComponentClassID), matched by DCH component INFs.</summary>
        public string SoftwareComponentClassID { get; set; }

        /// <summary>Gets or sets the package family name (packageFamilyName), matched by DCH apps.</summary>
        public string PackageFamilyName { get; set; }

        /// <summary>Gets or sets the extension ID (extensionID), matched by DCH extension INFs.</summary>
        public string ExtensionID { get; set; }

        /// <summary>Gets or sets the applications (drivers, firmware, ...) installed for the device.</summary>
        public List<InvColApplication> DeviceApplications { get; set; }
    }
}
