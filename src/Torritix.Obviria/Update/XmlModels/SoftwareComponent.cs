using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Torritix.Obviria.Update.XmlModels
{
    /// <summary>
    /// An update package of a catalog and the systems and devices it applies to.
    /// </summary>
    [Serializable]
    public class SoftwareComponent
    {
        /// <summary>Gets or sets the component identifier (a GUID).</summary>
        [XmlAttribute("identifier")]
        public string Identifier { get; set; }

        /// <summary>Gets or sets the release ID.</summary>
        [XmlAttribute("releaseID")]
        public string ReleaseID { get; set; }

        /// <summary>Gets or sets the vendor version.</summary>
        [XmlAttribute("vendorVersion")]
        public string VendorVersion { get; set; }

        /// <summary>Gets or sets the vendor version letter (e.g. A00).</summary>
        [XmlAttribute("torritixVersion")]
        public string TorritixVersion { get; set; }

        /// <summary>Gets or sets the release date as written (e.g. "April 01, 2022").</summary>
        [XmlAttribute("releaseDate")]
        public string ReleaseDate { get; set; }

        /// <summary>Gets or sets the release time stamp ("yyyy-MM-ddTHH:mm:sszzz").</summary>
        [XmlAttribute("dateTime")]
        public string Timestamp { get; set; }

        /// <summary>Gets or sets the package path relative to the base location.</summary>
        [XmlAttribute("path")]
        public string ManifestPath { get; set; }

        /// <summary>Gets or sets the package size in bytes.</summary>
        [XmlAttribute("size")]
        public long Size { get; set; }

        /// <summary>Gets or sets the MD5 hash of the package.</summary>
        [XmlAttribute("hashMD5")]
        public string Md5HashValue { get; set; }

        /// <summary>Gets or sets the name.</summary>
        [XmlElement("Name")]
        public DisplayString Name { get; set; }

        /// <summary>Gets or sets the description.</summary>
        [XmlElement("Description")]
        public DisplayString Description { get; set; }

        /// <summary>Gets or sets the component type (value DRVR, ISVDRVR, BIOS, FRMW, APAC, ...).</summary>
        [XmlElement("ComponentType")]
        public ComponentValue ComponentType { get; set; }

        /// <summary>Gets or sets the device category (value AU, NI, ...).</summary>
        [XmlElement("Category")]
        public ComponentValue Category { get; set; }

        /// <summary>Gets or sets the criticality (a number).</summary>
        [XmlElement("Criticality")]
        public ComponentValue Criticality { get; set; }

        /// <summary>Gets or sets the important-information link.</summary>
        [XmlElement("ImportantInfo")]
        public ImportantInfo ImportantInfo { get; set; }

        /// <summary>Gets or sets the legacy (non-DCH) devices the component updates.</summary>
        [XmlElement("SupportedDevices")]
        public SupportedDevices SupportedDevices { get; set; } = new SupportedDevices();

        /// <summary>Gets or sets the DCH devices the component updates.</summary>
        [XmlElement("SupportedDCHDevices")]
        public SupportedDCHDevices SupportedDCHDevices { get; set; } = new SupportedDCHDevices();

        /// <summary>Gets or sets the systems the component applies to.</summary>
        [XmlElement("SupportedSystems")]
        public SupportedSystems SupportedSystems { get; set; } = new SupportedSystems();

        /// <summary>Gets or sets the operating systems the component applies to.</summary>
        [XmlElement("SupportedOperatingSystems")]
        public SupportedOperatingSystems SupportedOperatingSystems { get; set; } = new SupportedOperatingSystems();

        /// <summary>Gets or sets the hashes of the package.</summary>
        [XmlElement("Cryptography")]
        public ComponentCryptography Cryptography { get; set; }

        /// <summary>Gets or sets the shared modules of the package.</summary>
        [XmlElement("SharedModules")]
        public SharedModules SharedModules { get; set; }

        /// <summary>Gets or sets the ISV certifications.</summary>
        [XmlElement("ISVCertifications")]
        public ComponentISVCertifications ISVCertifications { get; set; }

        /// <summary>Gets the driver model of the devices: DCH when the component lists DCH devices, else legacy.</summary>
        [XmlIgnore]
        public SupportedDeviceType SupportedDeviceType =>
            SupportedDCHDevices?.Devices?.Count > 0 ? SupportedDeviceType.DCH : SupportedDeviceType.Legacy;

        /// <summary>Gets or sets the inventory component ID the component matched (set during the scan).</summary>
        [XmlIgnore]
        public string MatchedIcComponentId { get; set; }

        /// <summary>Gets or sets the installed version found in the inventory (set during the scan).</summary>
        [XmlIgnore]
        public string InventoryVersion { get; set; }

        /// <summary>Gets or sets whether the update is already installed (set during the scan).</summary>
        [XmlIgnore]
        public bool IsInstalled { get; set; }

        /// <inheritdoc />
        public override string ToString() => $"{ReleaseID} {(string)Name?.Display} {VendorVersion}";
    }

    /// <summary>
    /// A localized display text (element <c>Display</c>).
    /// </summary>
    [Serializable]
    public class DisplayElement
    {
        /// <summary>Gets or sets the language.</summary>
        [XmlAttribute("lang")]
        public string Lang { get; set; }

        /// <summary>Gets or sets the text.</summary>
        [XmlText]
        public string Value { get; set; }

        /// <summary>Returns the text.</summary>
        /// <param name="display">The display element.</param>
        public static explicit operator string(DisplayElement display) => display?.Value;

        /// <inheritdoc />
        public override string ToString() => Value;
    }

    /// <summary>
    /// An element that holds only a display text (Name, Description, ISV name).
    /// </summary>
    [Serializable]
    public class DisplayString
    {
        /// <summary>Gets or sets the display text.</summary>
        [XmlElement("Display")]
        public DisplayElement Display { get; set; }
    }

    /// <summary>
    /// An element with a code and a display text (ComponentType, Category, Criticality).
    /// </summary>
    [Serializable]
    public class ComponentValue
    {
        /// <summary>Gets or sets the code.</summary>
        [XmlAttribute("value")]
        public string Value { get; set; }

        /// <summary>Gets or sets the display text.</summary>
        [XmlElement("Display")]
        public DisplayElement Display { get; set; } = new DisplayElement();
    }

    /// <summary>
    /// The important-information link of a component.
    /// </summary>
    [Serializable]
    public class ImportantInfo
    {
        /// <summary>Gets or sets the URL.</summary>
        [XmlAttribute("URL")]
        public string Url { get; set; }
    }

    /// <summary>
    /// The shared modules of a component.
    /// </summary>
    [Serializable]
    public class SharedModules
    {
        /// <summary>Gets or sets the modules.</summary>
        [XmlElement("SharedModule")]
        public List<SharedModule> SharedModuleList { get; set; } = new List<SharedModule>();
    }

    /// <summary>
    /// A shared module of a component.
    /// </summary>
    [Serializable]
    public class SharedModule
    {
        /// <summary>Gets or sets the module ID.</summary>
        [XmlAttribute("moduleID")]
        public string ModuleID { get; set; }
    }
}
