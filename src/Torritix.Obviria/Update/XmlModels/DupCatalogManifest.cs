using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Torritix.Obviria.Update.XmlModels
{
    /// <summary>
    /// A system, custom or ISV catalog (root element <c>Manifest</c>): where the packages are, the inventory
    /// collector and the software components. Catalogs are read with their namespace removed (vendor catalogs
    /// use <c>xmlns="openmanage/cm/dm"</c>).
    /// </summary>
    [Serializable]
    [XmlRoot("Manifest")]
    public class DupCatalogManifest
    {
        /// <summary>Gets or sets the base location of the package paths (host, folder or empty for the catalog's folder).</summary>
        [XmlAttribute("baseLocation")]
        public string BaseLocation { get; set; }

        /// <summary>Gets or sets the protocols through which the base location is reached (e.g. "HTTP HTTPS").</summary>
        [XmlAttribute("baseLocationAccessProtocols")]
        public string BaseLocationAccessProtocols { get; set; }

        /// <summary>Gets or sets the local file the catalog was read from (set by the loader).</summary>
        [XmlIgnore]
        public string FilePath { get; set; }

        /// <summary>Gets or sets the inventory collector components.</summary>
        [XmlElement("InventoryComponent")]
        public List<InventoryComponent> InventoryComponents { get; set; } = new List<InventoryComponent>();

        /// <summary>Gets or sets the software components.</summary>
        [XmlElement("SoftwareComponent")]
        public List<SoftwareComponent> SoftwareComponents { get; set; } = new List<SoftwareComponent>();
    }

    /// <summary>
    /// The inventory collector a catalog offers.
    /// </summary>
    [Serializable]
    public class InventoryComponent
    {
        /// <summary>Gets or sets the collector type (COMPACT or COMPREHENSIVE).</summary>
        [XmlAttribute("inventoryCollectorType")]
        public string InventoryCollectorType { get; set; }

        /// <summary>Gets or sets the collector version.</summary>
        [XmlAttribute("vendorVersion")]
        public string VendorVersion { get; set; }

        /// <summary>Gets or sets the collector path relative to the base location.</summary>
        [XmlAttribute("path")]
        public string ManifestPath { get; set; }

        /// <summary>Gets or sets the collector size in bytes.</summary>
        [XmlAttribute("size")]
        public long Size { get; set; }

        /// <summary>Gets or sets the MD5 hash of the collector.</summary>
        [XmlAttribute("hashMD5")]
        public string Md5HashValue { get; set; }

        /// <summary>Gets or sets the hashes of the collector.</summary>
        [XmlElement("Cryptography")]
        public ComponentCryptography Cryptography { get; set; }
    }

    /// <summary>
    /// The hashes of a package (element <c>Cryptography</c>).
    /// </summary>
    [Serializable]
    public class ComponentCryptography
    {
        /// <summary>Gets or sets the hashes.</summary>
        [XmlElement("Hash")]
        public List<ComponentHash> Hashes { get; set; } = new List<ComponentHash>();
    }

    /// <summary>
    /// One hash of a package.
    /// </summary>
    [Serializable]
    public class ComponentHash
    {
        /// <summary>Gets or sets the algorithm (MD5, SHA1, SHA256, ...).</summary>
        [XmlAttribute("algorithm")]
        public string Algorithm { get; set; }

        /// <summary>Gets or sets the hash in hex.</summary>
        [XmlText]
        public string Hash { get; set; }
    }
}
