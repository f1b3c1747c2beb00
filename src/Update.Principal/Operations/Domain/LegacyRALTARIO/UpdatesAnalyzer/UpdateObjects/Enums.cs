namespace Torritix.Obviria.Update.Operations.Domain.LegacyRALTARIO.UpdatesAnalyzer.UpdateObjects
{
    /// <summary>
    /// Defines the component types available (explicit vs. XSD instance value does not match. XSD is 'BIOUS')
    /// </summary>
    public enum ComponentUpdateType
    {
        /// <summary>
        /// Members count up from 0: Application is 0, BIOS is 1, and so on through Unknown at 6.
        /// </summary>
        Application = 0x00000000, BIOS, Driver, Firmware, Patch, Utility, Unknown
    }

    /// <summary>
    /// Defines the component urgency type, as seen in the catalog XMLs
    /// </summary>
    public enum ComponentUrgencyType
    {
        /// <summary>
        /// This starts at 1, so Urgent is 2, Optional is 3 and Security is 4, and zero matches no
        /// member.
        /// </summary>
        Recommended = 0x00000001, Urgent, Optional, Security
    }

    // This is used in the DSU where applicability determines whether a scan is
    // done online or offline
    public enum SystemApplicabilityType
    {
        /// <summary>
        /// The applicability is determined from the contents of the catalog
        /// </summary>
        Catalog,
        /// <summary>
        /// The applicability is determined from the Inventory collection
        /// </summary>
        Inventory,
    }

}
