namespace Torritix.Obviria.Update.Operations.Domain.Legacy_RALTARIO.UpdatesAnalyzer
{
    /// <summary>
    /// The result of matching a DCH catalog component against one inventory device: whether it is an update, how
    /// the device matched and the IDs and versions on both sides.
    /// </summary>
    internal class ComponentDeviceUpdateResult
    {
        /// <summary>Gets or sets a value indicating whether the component updates the device.</summary>
        public bool IsUpdate { get; set; }

        /// <summary>Gets or sets how the device matched.</summary>
        public DchDeviceMatchType DchDeviceMatchType { get; set; }

        /// <summary>Gets or sets the inventory hardware ID (base generic match).</summary>
        public string ICHardwareID { get; set; }

        /// <summary>Gets or sets the catalog generic ID of the base device (base generic match).</summary>
        public string CatalogDchBaseDeviceGenericID { get; set; }

        /// <summary>Gets or sets the inventory software component class ID (component match).</summary>
        public string ICSoftwareComponentClassID { get; set; }

        /// <summary>Gets or sets the catalog generic ID of the component device (component match).</summary>
        public string CatalogDchComponentDeviceGenericID { get; set; }

        /// <summary>Gets or sets the inventory extension ID (extension match).</summary>
        public string ICExtensionID { get; set; }

        /// <summary>Gets or sets the catalog extension ID (extension match).</summary>
        public string CatalogDchExtensionID { get; set; }

        /// <summary>Gets or sets the inventory package family name (app match).</summary>
        public string ICPackageFamilyName { get; set; }

        /// <summary>Gets or sets the catalog app ID (app match).</summary>
        public string CatalogDchAppxID { get; set; }

        /// <summary>Gets or sets a value indicating whether the device matched by PCI IDs.</summary>
        public bool IsPciInfoMatch { get; set; }

        /// <summary>Gets or sets the inventory PCI IDs as text (PCI match).</summary>
        public string ICPCIInfo { get; set; }

        /// <summary>Gets or sets the catalog device's component ID.</summary>
        public string CatalogDeviceComponentID { get; set; }

        /// <summary>Gets or sets the inventory device's name.</summary>
        public string ICDevName { get; set; }

        /// <summary>Gets or sets the inventory version.</summary>
        public string ICVersion { get; set; }

        /// <summary>Gets or sets the catalog component's name.</summary>
        public string CatalogName { get; set; }

        /// <summary>Gets or sets the catalog device version.</summary>
        public string CatalogVersion { get; set; }

        /// <summary>Gets or sets the inventory device's component ID.</summary>
        public string ICComponentID { get; set; }
    }
}
