using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Torritix.Obviria.Update.XmlModels.ADR
{
    /// <summary>
    /// The driver library catalog of advanced driver restore (root element <c>DriverPackManifest</c>): one driver
    /// package (CAB) per group of systems and operating systems.
    /// </summary>
    [Serializable]
    [XmlRoot("DriverPackManifest")]
    public class DriverLibraryCatalogManifest
    {
        /// <summary>Gets or sets the base location of the package paths.</summary>
        [XmlAttribute("baseLocation")]
        public string BaseLocation { get; set; }

        /// <summary>Gets or sets the driver packages.</summary>
        [XmlElement("DriverPackage")]
        public List<DriverPackage> DriverPackages { get; set; } = new List<DriverPackage>();

        /// <summary>
        /// Finds the driver package for the inventoried system: its system ID must be listed and, when the
        /// package lists operating systems, the major and minor version and the architecture must match.
        /// </summary>
        /// <param name="inventory">The system inventory.</param>
        /// <returns>The package, or null when none fits the system.</returns>
        public DriverPackage GetDriverPackageBySystem(Inventory inventory)
        {
            var systemId = inventory?.System?.SystemId;
            if (string.IsNullOrEmpty(systemId))
            {
                return null;
            }

            return DriverPackages.FirstOrDefault(package =>
                package.SupportedSystems.Brands.SelectMany(brand => brand.Models)
                    .Any(model => string.Equals(model.SystemID, systemId, StringComparison.OrdinalIgnoreCase))
                && SupportsOperatingSystem(package, inventory.OperatingSystem));
        }

        private static bool SupportsOperatingSystem(DriverPackage package, InventoryOperatingSystem operatingSystem)
        {
            var operatingSystems = package.SupportedOperatingSystems.OperatingSystems;
            if (operatingSystems.Count == 0)
            {
                return true;
            }

            if (operatingSystem == null)
            {
                return false;
            }

            var version = (operatingSystem.Version ?? string.Empty).Split('.');
            var major = version.Length > 0 ? version[0] : string.Empty;
            var minor = version.Length > 1 ? version[1] : "0";

            return operatingSystems.Any(item =>
                string.Equals(item.MajorVersion, major, StringComparison.Ordinal)
                && (string.IsNullOrEmpty(item.MinorVersion) || string.Equals(item.MinorVersion, minor, StringComparison.Ordinal))
                && (string.IsNullOrEmpty(item.OsArch) || string.Equals(item.OsArch, operatingSystem.Architecture.ToString(), StringComparison.OrdinalIgnoreCase)));
        }
    }

    /// <summary>
    /// A driver package (CAB) of the driver library catalog.
    /// </summary>
    [Serializable]
    public class DriverPackage
    {
        /// <summary>Gets or sets the release ID.</summary>
        [XmlAttribute("releaseID")]
        public string ReleaseID { get; set; }

        /// <summary>Gets or sets the package path relative to the base location.</summary>
        [XmlAttribute("path")]
        public string Path { get; set; }

        /// <summary>Gets or sets the vendor version letter (e.g. A00).</summary>
        [XmlAttribute("torritixVersion")]
        public string TorritixVersion { get; set; }

        /// <summary>Gets or sets the release date as written.</summary>
        [XmlAttribute("releaseDate")]
        public string ReleaseDate { get; set; }

        /// <summary>Gets or sets the package size in bytes.</summary>
        [XmlAttribute("size")]
        public long Size { get; set; }

        /// <summary>Gets or sets the MD5 hash of the package.</summary>
        [XmlAttribute("hashMD5")]
        public string Md5HashValue { get; set; }

        /// <summary>Gets the file name of the package.</summary>
        [XmlIgnore]
        public string DriverCabFileName => string.IsNullOrEmpty(Path) ? string.Empty : System.IO.Path.GetFileName(Path.Replace('\\', '/'));

        /// <summary>Gets or sets the hashes of the package.</summary>
        [XmlElement("Cryptography")]
        public ComponentCryptography Cryptography { get; set; }

        /// <summary>Gets or sets the systems the package is for.</summary>
        [XmlElement("SupportedSystems")]
        public SupportedSystems SupportedSystems { get; set; } = new SupportedSystems();

        /// <summary>Gets or sets the operating systems the package is for.</summary>
        [XmlElement("SupportedOperatingSystems")]
        public SupportedOperatingSystems SupportedOperatingSystems { get; set; } = new SupportedOperatingSystems();
    }
}
