namespace Torritix.Obviria.Update.Operations.Domain.LegacyRALTARIO.Common.ICObjects
{
    /// <summary>
    /// An Application element of an inventory device: the installed driver, firmware or application.
    /// </summary>
    public class InvColApplication
    {
        /// <summary>Gets or sets the component type code, e.g. DRVR, BIOS, FRMW (componentType).</summary>
        public string ComponentType { get; set; }

        /// <summary>Gets or sets the installed package version (packageVersion).</summary>
        public string PackageVersion { get; set; }

        /// <summary>Gets or sets the installed version (version).</summary>
        public string Version { get; set; }

        /// <summary>Gets or sets the display name (display).</summary>
        public string Display { get; set; }
    }
}
