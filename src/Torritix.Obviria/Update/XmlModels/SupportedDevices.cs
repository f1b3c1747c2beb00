using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Torritix.Obviria.Update.XmlModels
{
    /// <summary>
    /// The legacy (non-DCH) devices a component updates.
    /// </summary>
    [Serializable]
    public class SupportedDevices
    {
        /// <summary>Gets or sets the devices.</summary>
        [XmlElement("Device")]
        public List<ComponentDevice> Devices { get; set; } = new List<ComponentDevice>();
    }

    /// <summary>
    /// A legacy device, identified by its inventory component ID or its PCI IDs.
    /// </summary>
    [Serializable]
    public class ComponentDevice
    {
        /// <summary>Gets or sets the inventory component ID.</summary>
        [XmlAttribute("componentID")]
        public string ComponentID { get; set; }

        /// <summary>Gets or sets the PCI IDs.</summary>
        [XmlElement("PCIInfo")]
        public List<ComponentDevicePciInfo> PCI { get; set; } = new List<ComponentDevicePciInfo>();

        /// <summary>Gets or sets the components the update of this device depends on.</summary>
        [XmlElement("Dependency")]
        public List<ComponentDependency> Dependencies { get; set; } = new List<ComponentDependency>();
    }

    /// <summary>
    /// The PCI IDs of a device ("*" or empty sub-IDs match any).
    /// </summary>
    [Serializable]
    public class ComponentDevicePciInfo
    {
        /// <summary>Gets or sets the vendor ID.</summary>
        [XmlAttribute("vendorID")]
        public string VendorID { get; set; }

        /// <summary>Gets or sets the device ID.</summary>
        [XmlAttribute("deviceID")]
        public string DeviceID { get; set; }

        /// <summary>Gets or sets the sub-vendor ID.</summary>
        [XmlAttribute("subVendorID")]
        public string SubVendorID { get; set; }

        /// <summary>Gets or sets the sub-device ID.</summary>
        [XmlAttribute("subDeviceID")]
        public string SubDeviceID { get; set; }
    }

    /// <summary>
    /// A dependency of a device update on another software component.
    /// </summary>
    [Serializable]
    public class ComponentDependency
    {
        /// <summary>Gets or sets the identifier of the software component depended on.</summary>
        [XmlAttribute("componentID")]
        public string ComponentID { get; set; }
    }

    /// <summary>
    /// The DCH devices a component updates.
    /// </summary>
    [Serializable]
    public class SupportedDCHDevices
    {
        /// <summary>Gets or sets the devices.</summary>
        [XmlElement("Device")]
        public List<ComponentDCHDevice> Devices { get; set; } = new List<ComponentDCHDevice>();
    }

    /// <summary>
    /// A DCH device: a base INF (PCI or hardware IDs), a component INF (software component class IDs), an
    /// extension INF or an app (ID).
    /// </summary>
    [Serializable]
    public class ComponentDCHDevice
    {
        /// <summary>Gets or sets the inventory component ID.</summary>
        [XmlAttribute("componentID")]
        public string ComponentID { get; set; }

        /// <summary>Gets or sets the version the component installs.</summary>
        [XmlAttribute("version")]
        public string Version { get; set; }

        /// <summary>Gets or sets the INF type (Base, Component, Extension, App).</summary>
        [XmlAttribute("infType")]
        public string InfType { get; set; }

        /// <summary>Gets or sets the type of the inventory application the version is compared with.</summary>
        [XmlAttribute("componentType")]
        public string ComponentType { get; set; }

        /// <summary>Gets or sets the extension ID or package family name.</summary>
        [XmlAttribute("id")]
        public string Id { get; set; }

        /// <summary>Gets or sets the PCI IDs.</summary>
        [XmlElement("PCIInfo")]
        public List<ComponentDevicePciInfo> PCI { get; set; } = new List<ComponentDevicePciInfo>();

        /// <summary>Gets or sets the hardware IDs or software component class IDs.</summary>
        [XmlElement("Generic")]
        public List<string> Generic { get; set; } = new List<string>();

        /// <summary>Gets or sets the components the update of this device depends on.</summary>
        [XmlElement("Dependency")]
        public List<ComponentDependency> Dependencies { get; set; } = new List<ComponentDependency>();
    }

    /// <summary>
    /// The systems a component applies to.
    /// </summary>
    [Serializable]
    public class SupportedSystems
    {
        /// <summary>Gets or sets the brands.</summary>
        [XmlElement("Brand")]
        public List<ComponentBrand> Brands { get; set; } = new List<ComponentBrand>();
    }

    /// <summary>
    /// A brand and its models.
    /// </summary>
    [Serializable]
    public class ComponentBrand
    {
        /// <summary>Gets or sets the models.</summary>
        [XmlElement("Model")]
        public List<ComponentModel> Models { get; set; } = new List<ComponentModel>();
    }

    /// <summary>
    /// A system model, identified by its system ID.
    /// </summary>
    [Serializable]
    public class ComponentModel
    {
        /// <summary>Gets or sets the system ID (e.g. "0A1B").</summary>
        [XmlAttribute("systemID")]
        public string SystemID { get; set; }
    }

    /// <summary>
    /// The operating systems a component applies to.
    /// </summary>
    [Serializable]
    public class SupportedOperatingSystems
    {
        /// <summary>Gets or sets the operating systems.</summary>
        [XmlElement("OperatingSystem")]
        public List<ComponentOperatingSystem> OperatingSystems { get; set; } = new List<ComponentOperatingSystem>();
    }

    /// <summary>
    /// An operating system a component applies to.
    /// </summary>
    [Serializable]
    public class ComponentOperatingSystem
    {
        /// <summary>Gets or sets the vendor.</summary>
        [XmlAttribute("osVendor")]
        public string OsVendor { get; set; }

        /// <summary>Gets or sets the architecture (x86, x64).</summary>
        [XmlAttribute("osArch")]
        public string OsArch { get; set; }

        /// <summary>Gets or sets the major version.</summary>
        [XmlAttribute("majorVersion")]
        public string MajorVersion { get; set; }

        /// <summary>Gets or sets the minor version.</summary>
        [XmlAttribute("minorVersion")]
        public string MinorVersion { get; set; }

        /// <summary>Gets or sets the service pack major version.</summary>
        [XmlAttribute("spMajorVersion")]
        public string SpMajorVersion { get; set; }

        /// <summary>Gets or sets the service pack minor version.</summary>
        [XmlAttribute("spMinorVersion")]
        public string SpMinorVersion { get; set; }
    }
}
