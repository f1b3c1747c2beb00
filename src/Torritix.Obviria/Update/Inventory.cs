using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Torritix.Obviria.Update
{
    /// <summary>
    /// The inventory of the system (from the inventory collector): operating system, system ID and devices.
    /// </summary>
    [DataContract]
    [Serializable]
    public sealed class Inventory
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Inventory"/> class.
        /// </summary>
        /// <param name="timeStamp">The time of the collection.</param>
        /// <param name="operatingSystem">The operating system.</param>
        /// <param name="system">The system.</param>
        /// <param name="deviceList">The devices.</param>
        public Inventory(DateTime timeStamp, InventoryOperatingSystem operatingSystem, InventorySystem system, List<InventoryDevice> deviceList)
        {
            TimeStamp = timeStamp;
            OperatingSystem = operatingSystem;
            System = system;
            DeviceList = deviceList ?? new List<InventoryDevice>();
        }

        /// <summary>Gets the time of the collection.</summary>
        [DataMember] public DateTime TimeStamp { get; private set; }

        /// <summary>Gets the operating system.</summary>
        [DataMember] public InventoryOperatingSystem OperatingSystem { get; private set; }

        /// <summary>Gets the system.</summary>
        [DataMember] public InventorySystem System { get; private set; }

        /// <summary>Gets the devices.</summary>
        [DataMember] public List<InventoryDevice> DeviceList { get; private set; }
    }

    /// <summary>
    /// The result of an inventory operation.
    /// </summary>
    [DataContract]
    [Serializable]
    public sealed class InventoryData : OperationResult
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InventoryData"/> class.
        /// </summary>
        /// <param name="inventory">The inventory, or null when it could not be collected.</param>
        public InventoryData(Inventory inventory)
        {
            Inventory = inventory;
        }

        /// <summary>Gets the inventory, or null when it could not be collected.</summary>
        [DataMember] public Inventory Inventory { get; private set; }
    }

    /// <summary>
    /// The system of an inventory.
    /// </summary>
    [DataContract]
    [Serializable]
    public sealed class InventorySystem
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InventorySystem"/> class.
        /// </summary>
        /// <param name="systemId">The system ID (four hex digits, e.g. "0A1B").</param>
        public InventorySystem(string systemId)
        {
            SystemId = systemId;
        }

        /// <summary>Gets the system ID.</summary>
        [DataMember] public string SystemId { get; private set; }
    }

    /// <summary>
    /// The processor architecture of the operating system (names as the inventory collector writes them).
    /// </summary>
    [DataContract]
    [Serializable]
    public enum InventoryArchitecture
    {
        /// <summary>32-bit.</summary>
        [EnumMember] x86,

        /// <summary>64-bit.</summary>
        [EnumMember] x64
    }

    /// <summary>
    /// The operating system of an inventory.
    /// </summary>
    [DataContract]
    [Serializable]
    public sealed class InventoryOperatingSystem
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InventoryOperatingSystem"/> class.
        /// </summary>
        /// <param name="vendor">The vendor.</param>
        /// <param name="architecture">The architecture.</param>
        /// <param name="version">The version (major.minor.build).</param>
        /// <param name="spVersion">The service pack version, or empty.</param>
        public InventoryOperatingSystem(string vendor, InventoryArchitecture architecture, string version, string spVersion)
        {
            Vendor = vendor;
            Architecture = architecture;
            Version = version;
            SpVersion = spVersion;
        }

        /// <summary>Gets the vendor.</summary>
        [DataMember] public string Vendor { get; private set; }

        /// <summary>Gets the architecture.</summary>
        [DataMember] public InventoryArchitecture Architecture { get; private set; }

        /// <summary>Gets the version (major.minor.build).</summary>
        [DataMember] public string Version { get; private set; }

        /// <summary>Gets the service pack version, or empty.</summary>
        [DataMember] public string SpVersion { get; private set; }
    }

    /// <summary>
    /// An installed application (driver, firmware, BIOS, ...) of an inventoried device.
    /// </summary>
    [DataContract]
    [Serializable]
    public sealed class InventoryApplication
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InventoryApplication"/> class.
        /// </summary>
        /// <param name="componentType">The component type.</param>
        /// <param name="version">The installed version.</param>
        /// <param name="packageVersion">The installed package version.</param>
        /// <param name="display">The display name.</param>
        public InventoryApplication(ComponentType componentType, string version, string packageVersion, string display)
        {
            ComponentType = componentType;
            Version = version;
            PackageVersion = packageVersion;
            Display = display;
        }

        /// <summary>Gets the component type.</summary>
        [DataMember] public ComponentType ComponentType { get; private set; }

        /// <summary>Gets the installed version.</summary>
        [DataMember] public string Version { get; private set; }

        /// <summary>Gets the installed package version.</summary>
        [DataMember] public string PackageVersion { get; private set; }

        /// <summary>Gets the display name.</summary>
        [DataMember] public string Display { get; private set; }
    }

    /// <summary>
    /// An inventoried device and its installed applications.
    /// </summary>
    [DataContract]
    [Serializable]
    [KnownType(typeof(InventoryComponentDevice))]
    [KnownType(typeof(InventoryPciDevice))]
    [KnownType(typeof(InventoryAcpiPnpDevice))]
    [KnownType(typeof(InventorySoftwareComponentDevice))]
    [KnownType(typeof(InventoryApplicationComponentDevice))]
    [KnownType(typeof(InventoryExtensionDevice))]
    public abstract class InventoryDevice
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InventoryDevice"/> class.
        /// </summary>
        /// <param name="description">The device description.</param>
        /// <param name="applications">The installed applications.</param>
        protected InventoryDevice(string description, List<InventoryApplication> applications)
        {
            Description = description;
            Application = applications ?? new List<InventoryApplication>();
        }

        /// <summary>Gets the device description.</summary>
        [DataMember] public string Description { get; private set; }

        /// <summary>Gets the installed applications.</summary>
        [DataMember] public List<InventoryApplication> Application { get; private set; }
    }

    /// <summary>
    /// A device identified by its inventory component ID.
    /// </summary>
    [DataContract]
    [Serializable]
    public sealed class InventoryComponentDevice : InventoryDevice
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InventoryComponentDevice"/> class for no device.
        /// </summary>
        public InventoryComponentDevice()
            : this(0, string.Empty, null, string.Empty)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InventoryComponentDevice"/> class.
        /// </summary>
        /// <param name="componentId">The component ID.</param>
        /// <param name="description">The description.</param>
        /// <param name="applications">The installed applications.</param>
        /// <param name="serviceTag">The service tag.</param>
        public InventoryComponentDevice(uint componentId, string description, List<InventoryApplication> applications, string serviceTag)
            : base(description, applications)
        {
            ComponentId = componentId;
            ServiceTag = serviceTag;
        }

        /// <summary>Gets the component ID.</summary>
        [DataMember] public uint ComponentId { get; private set; }

        /// <summary>Gets the service tag.</summary>
        [DataMember] public string ServiceTag { get; private set; }
    }

    /// <summary>
    /// A PCI device.
    /// </summary>
    [DataContract]
    [Serializable]
    public sealed class InventoryPciDevice : InventoryDevice
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InventoryPciDevice"/> class.
        /// </summary>
        /// <param name="vendorId">The vendor ID.</param>
        /// <param name="subVendorId">The sub-vendor ID.</param>
        /// <param name="deviceId">The device ID.</param>
        /// <param name="subDeviceId">The sub-device ID.</param>
        /// <param name="bus">The PCI bus.</param>
        /// <param name="device">The PCI device number.</param>
        /// <param name="function">The PCI function.</param>
        /// <param name="description">The description.</param>
        /// <param name="applications">The installed applications.</param>
        public InventoryPciDevice(string vendorId, string subVendorId, string deviceId, string subDeviceId, string bus, string device, string function, string description, List<InventoryApplication> applications)
            : base(description, applications)
        {
            VendorId = vendorId;
            SubVendorId = subVendorId;
            DeviceId = deviceId;
            SubDeviceId = subDeviceId;
            Bus = bus;
            Device = device;
            Function = function;
        }

        /// <summary>Gets the vendor ID.</summary>
        [DataMember] public string VendorId { get; private set; }

        /// <summary>Gets the sub-vendor ID.</summary>
        [DataMember] public string SubVendorId { get; private set; }

        /// <summary>Gets the device ID.</summary>
        [DataMember] public string DeviceId { get; private set; }

        /// <summary>Gets the sub-device ID.</summary>
        [DataMember] public string SubDeviceId { get; private set; }

        /// <summary>Gets the PCI bus.</summary>
        [DataMember] public string Bus { get; private set; }

        /// <summary>Gets the PCI device number.</summary>
        [DataMember] public string Device { get; private set; }

        /// <summary>Gets the PCI function.</summary>
        [DataMember] public string Function { get; private set; }
    }

    /// <summary>
    /// An ACPI/PnP device.
    /// </summary>
    [DataContract]
    [Serializable]
    public sealed class InventoryAcpiPnpDevice : InventoryDevice
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InventoryAcpiPnpDevice"/> class.
        /// </summary>
        /// <param name="componentId">The component ID.</param>
        /// <param name="acpiId">The ACPI ID.</param>
        /// <param name="pnpId">The PnP ID.</param>
        /// <param name="pnpProductId">The PnP product ID.</param>
        /// <param name="hardwareId">The hardware ID.</param>
        /// <param name="description">The description.</param>
        /// <param name="applications">The installed applications.</param>
        public InventoryAcpiPnpDevice(uint componentId, string acpiId, string pnpId, string pnpProductId, string hardwareId, string description, List<InventoryApplication> applications)
            : base(description, applications)
        {
            ComponentId = componentId;
            AcpiId = acpiId;
            PnpId = pnpId;
            PnpProductId = pnpProductId;
            HardwareId = hardwareId;
        }

        /// <summary>Gets the component ID.</summary>
        [DataMember] public uint ComponentId { get; private set; }

        /// <summary>Gets the ACPI ID.</summary>
        [DataMember] public string AcpiId { get; private set; }

        /// <summary>Gets the PnP ID.</summary>
        [DataMember] public string PnpId { get; private set; }

        /// <summary>Gets the PnP product ID.</summary>
        [DataMember] public string PnpProductId { get; private set; }

        /// <summary>Gets the hardware ID.</summary>
        [DataMember] public string HardwareId { get; private set; }
    }

    /// <summary>
    /// A DCH software component, identified by its class ID.
    /// </summary>
    [DataContract]
    [Serializable]
    public sealed class InventorySoftwareComponentDevice : InventoryDevice
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InventorySoftwareComponentDevice"/> class.
        /// </summary>
        /// <param name="softwareComponentClassId">The software component class ID.</param>
        /// <param name="description">The description.</param>
        /// <param name="applications">The installed applications.</param>
        public InventorySoftwareComponentDevice(string softwareComponentClassId, string description, List<InventoryApplication> applications)
            : base(description, applications)
        {
            SoftwareComponentClassID = softwareComponentClassId;
        }

        /// <summary>Gets the software component class ID.</summary>
        [DataMember] public string SoftwareComponentClassID { get; private set; }
    }

    /// <summary>
    /// A DCH app, identified by its package family name.
    /// </summary>
    [DataContract]
    [Serializable]
    public sealed class InventoryApplicationComponentDevice : InventoryDevice
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InventoryApplicationComponentDevice"/> class.
        /// </summary>
        /// <param name="packageFamilyName">The package family name.</param>
        /// <param name="description">The description.</param>
        /// <param name="applications">The installed applications.</param>
        public InventoryApplicationComponentDevice(string packageFamilyName, string description, List<InventoryApplication> applications)
            : base(description, applications)
        {
            PackageFamilyName = packageFamilyName;
        }

        /// <summary>Gets the package family name.</summary>
        [DataMember] public string PackageFamilyName { get; private set; }
    }

    /// <summary>
    /// A DCH extension INF, identified by its extension ID.
    /// </summary>
    [DataContract]
    [Serializable]
    public sealed class InventoryExtensionDevice : InventoryDevice
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InventoryExtensionDevice"/> class.
        /// </summary>
        /// <param name="extensionId">The extension ID.</param>
        /// <param name="description">The description.</param>
        /// <param name="applications">The installed applications.</param>
        public InventoryExtensionDevice(string extensionId, string description, List<InventoryApplication> applications)
            : base(description, applications)
        {
            ExtensionID = extensionId;
        }

        /// <summary>Gets the extension ID.</summary>
        [DataMember] public string ExtensionID { get; private set; }
    }
}
