namespace Torritix.Obviria.Update.Operations.Domain.LegacyRALTARIO.Common.ICObjects
{
    /// <summary>
    /// The OperatingSystem element of the inventory collector's output (SVMInventory/OperatingSystem).
    /// </summary>
    public class InvColOperatingSystem
    {
        /// <summary>Gets or sets the OS vendor (osVendor).</summary>
        public string Vendor { get; set; }

        /// <summary>Gets or sets the architecture, x86 or x64 (osArch).</summary>
        public string Arch { get; set; }

        /// <summary>Gets or sets the major version (majorVersion).</summary>
        public string MajorVersion { get; set; }

        /// <summary>Gets or sets the minor version (minorVersion).</summary>
        public string MinorVersion { get; set; }

        /// <summary>Gets or sets the service pack major version (spMajorVersion).</summary>
        public string SPMajorVersion { get; set; }

        /// <summary>Gets or sets the service pack minor version (spMinorVersion).</summary>
        public string SPMinorVersion { get; set; }

        /// <summary>Gets or sets the build number (buildNumber).</summary>
        public string BuildNumber { get; set; }
    }
}
