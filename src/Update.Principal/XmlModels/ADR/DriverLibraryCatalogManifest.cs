using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Torritix.Obviria.Update.XmlModels.ADR
{
    /// <summary>
    /// The driver library catalog (DriverPackCatalog.xml in DriverPackCatalog.CAB): the driver packages (driver
    /// library CABs) of the systems, at paths relative to the base location.
    /// </summary>
    [XmlRoot("DriverPackManifest")]
    public class DriverLibraryCatalogManifest
    {
        /// <summary>Gets or sets the host and folder the package paths are relative to.</summary>
        [XmlAttribute("baseLocation")]
        public string BaseLocation { get; set; }

        /// <summary>Gets or sets the version of the catalog.</summary>
        [XmlAttribute("version")]
        public string Version { get; set; }

        /// <summary>Gets or sets the driver packages.</summary>
        [XmlElement("DriverPackage")]
        public List<DriverPackage> DriverPackages { get; set; } = new List<DriverPackage>();

        /// <summary>Gets the driver package made for the system of the inventory.</summary>
        /// <param name="inventory">The system inventory.</param>
        /// <returns>The driver package, or null when the system has none.</returns>
        public DriverPackage GetDriverPackageBySystem(Inventory inventory)
        {
            string systemId = inventory?.System?.SystemId;
            if (string.IsNullOrEmpty(systemId))
            {
                return null;
            }

            return this.DriverPackages.FirstOrDefault(package => package.SupportedSystems.Any(system =>
                string.Equals(system.SystemId, systemId, System.StringComparison.OrdinalIgnoreCase)));
        }
    }

    /// <summary>
    /// A driver package of the driver library catalog.
    /// </summary>
    public class DriverPackage
    {
        /// <summary>Gets or sets the package's path relative to the base location.</summary>
        [XmlAttribute("path")]
        public string Path { get; set; }

        /// <summary>Gets or sets the release identifier.</summary>
        [XmlAttribute("releaseID")]
        public string ReleaseID { get; set; }

        /// <summary>Gets or sets the file name of the driver library CAB.</summary>
        [XmlAttribute("name")]
        public string DriverCabFileName { get; set; }

        /// <summary>Gets or sets the vendor's version of the package.</summary>
        [XmlAttribute("torritixVersion")]
        public string TorritixVersion { get; set; }

        /// <summary>Gets or sets the release date.</summary>
        [XmlAttribute("dateTime")]
        public string ReleaseDate { get; set; }

        /// <summary>Gets or sets the size in bytes.</summary>
        [XmlAttribute("size")]
        public long Size { get; set; }

        /// <summary>Gets or sets the MD5 hash (older catalogs).</summary>
        [XmlAttribute("hashMD5")]
        public string Md5HashValue { get; set; }

        /// <summary>Gets or sets the hashes of the package.</summary>
        [XmlElement("Cryptography")]
        public DriverPackageCryptography Cryptography { get; set; }

        /// <summary>Gets or sets the systems the package is made for.</summary>
        [XmlArray("SupportedSystems")]
        [XmlArrayItem("System")]
        public List<SupportedSystem> SupportedSystems { get; set; } = new List<SupportedSystem>();
    }

    /// <summary>The hashes of a driver package.</summary>
    public class DriverPackageCryptography
    {
        /// <summary>Gets or sets the hashes.</summary>
        [XmlElement("Hash")]
        public List<DriverPackageHash> Hashes { get; set; } = new List<DriverPackageHash>();
    }

    /// <summary>A hash of a driver package.</summary>
    public class DriverPackageHash
    {
        /// <summary>Gets or sets the algorithm name (MD5, SHA1, SHA256, ...).</summary>
        [XmlAttribute("algorithm")]
        public string Algorithm { get; set; }

        /// <summary>Gets or sets the hash, hexadecimal.</summary>
        [XmlText]
        public string Hash { get; set; }
    }

    /// <summary>A system a driver package is made for.</summary>
    public class SupportedSystem
    {
        /// <summary>Gets or sets the system ID.</summary>
        [XmlAttribute("systemID")]
        public string SystemId { get; set; }
    }
}
