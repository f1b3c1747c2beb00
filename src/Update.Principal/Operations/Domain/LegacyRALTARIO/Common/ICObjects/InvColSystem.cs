namespace Torritix.Obviria.Update.Operations.Domain.LegacyRALTARIO.Common.ICObjects
{
    /// <summary>
    /// The System element of the inventory collector's output (SVMInventory/System).
    /// </summary>
    public class InvColSystem
    {
        /// <summary>Gets or sets the system ID (4 hex digits, systemID attribute).</summary>
        public string SystemID { get; set; }
    }
}
