using System.Collections.Generic;
using System.Xml.Serialization;

namespace Torritix.Obviria.Update.XmlModels.ADR
{
    /// <summary>
    /// The manifest of a driver library (DriverLibraryManifest.xml at the root of the extracted driver library CAB):
    /// the system it is made for and its drivers, each in its own folder with its INF.
    /// </summary>
    [XmlRoot("DriverLibrary")]
    public class DriverLibraryManifest
    {
        /// <summary>The file name of the manifest.</summary>
        public const string FileName = "DriverLibraryManifest.xml";

        /// <summary>Gets or sets the system ID the library is made for.</summary>
        [XmlAttribute("systemID")]
        public string SystemId { get; set; }

        /// <summary>Gets or sets the drivers.</summary>
        [XmlElement("Driver")]
        public List<DriverLibraryDriver> Drivers { get; set; } = new List<DriverLibraryDriver>();
    }

    /// <summary>
    /// A driver of a driver library.
    /// </summary>
    [System.Serializable]
    public class DriverLibraryDriver
    {
        /// <summary>Gets or sets the folder of the driver, relative to the library.</summary>
        [XmlAttribute("path")]
        public string Path { get; set; }

        /// <summary>Gets or sets the release identifier.</summary>
        [XmlAttribute("releaseID")]
        public string ReleaseID { get; set; }

        /// <summary>Gets or sets the release type (Driver, Application, ...).</summary>
        [XmlAttribute("releaseType")]
        public string ReleaseType { get; set; }

        /// <summary>Gets or sets the device the driver is for.</summary>
        [XmlAttribute("deviceDescription")]
        public string DeviceDescription { get; set; }

        /// <summary>Gets or sets the vendor's version of the driver.</summary>
        [XmlAttribute("vendorVersion")]
        public string VendorVersion { get; set; }

        /// <summary>Gets or sets the category (Network, Audio, Chipset, ...).</summary>
        [XmlAttribute("category")]
        public string Category { get; set; }
    }
}
