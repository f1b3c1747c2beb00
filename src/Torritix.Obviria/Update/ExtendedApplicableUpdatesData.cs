using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Torritix.Obviria.Update
{
    /// <summary>
    /// The extended result of a scan: the applicable updates plus why a scan found none (auxiliary scan flags,
    /// failed catalogs, diagnostic messages) and the updates already installed.
    /// </summary>
    [DataContract]
    [Serializable]
    public sealed class ExtendedApplicableUpdatesData : ApplicableUpdatesData
    {
        /// <summary>
        /// The outcome of a scan as clients report it.
        /// </summary>
        [DataContract(Name = "ScanReturnCodes")]
        [Serializable]
        public enum ScanReturnCodes
        {
            /// <summary>The scan found applicable updates.</summary>
            [EnumMember] Success = 0,

            /// <summary>The scan completed and no update applies.</summary>
            [EnumMember] NoUpdates,

            /// <summary>The catalogs hold no component for the system's devices.</summary>
            [EnumMember] NoUpdatesForModel,

            /// <summary>The client's filter removed every applicable update.</summary>
            [EnumMember] AllResultRemovedByFilter,

            /// <summary>The ignore list (previous installs and failures) removed every applicable update.</summary>
            [EnumMember] AllResultRemovedByPreviousFilter,

            /// <summary>The system ID could not be determined.</summary>
            [EnumMember] NoSystemID,

            /// <summary>No catalog could be downloaded or read.</summary>
            [EnumMember] NoAvailableCatalog,

            /// <summary>The available (custom) catalogs do not support this system.</summary>
            [EnumMember] ScanSystemNotSupportedByAvailableCatalogs,

            /// <summary>The index catalog does not list this system.</summary>
            [EnumMember] SystemNotSupportedByCatalogs,

            /// <summary>The system inventory could not be collected.</summary>
            [EnumMember] InventoryCollectionFailed,

            /// <summary>An update could not be downloaded.</summary>
            [EnumMember] UpdateDownloadError
        }

        /// <summary>
        /// The reasons a scan recorded along the way (several at once).
        /// </summary>
        [Flags]
        [DataContract(Name = "AuxiliaryScanCodes")]
        [Serializable]
        public enum AuxiliaryScanCodes : long
        {
            /// <summary>No flag.</summary>
            [EnumMember] None = 0,

            /// <summary>The index catalog could not be downloaded.</summary>
            [EnumMember] CATALOG_INDEX_DOWNLOAD = 1L << 0,

            /// <summary>A catalog could not be read.</summary>
            [EnumMember] CATALOG_READ = 1L << 1,

            /// <summary>The system is not in the index catalog.</summary>
            [EnumMember] SYSTEM_CATALOG_LOCATION_ISSUE = 1L << 2,

            /// <summary>The catalog has no (hashed) component for the system.</summary>
            [EnumMember] CATALOG_INVENTORY_COMPONENT_NOT_FOUND = 1L << 3,

            /// <summary>The catalog's base location does not exist.</summary>
            [EnumMember] CATALOG_BASE_LOCATION_FILE_NOT_FOUND = 1L << 4,

            /// <summary>The catalog's component entry is invalid.</summary>
            [EnumMember] CATALOG_INVENTORY_COMPONENT_NOT_FOUND_INVALID_ENTRY = 1L << 5,

            /// <summary>A custom catalog could not be downloaded.</summary>
            [EnumMember] CUSTOM_CATALOG_DOWNLOAD = 1L << 6,

            /// <summary>A remote download failed.</summary>
            [EnumMember] RemoteDownloadIssue = 1L << 7,

            /// <summary>The catalog has no inventory collector component.</summary>
            [EnumMember] CATALOG_INVENTORY_COMPONENT_MISSING = 1L << 8,

            /// <summary>A catalog failed its security check.</summary>
            [EnumMember] CATALOG_SECURITY_ISSUE = 1L << 9,

            /// <summary>A catalog component has no hash.</summary>
            [EnumMember] CATALOG_MISSING_SECURITY = 1L << 10,

            /// <summary>A catalog location is of an unknown kind.</summary>
            [EnumMember] CATALOG_BROWSE_UNKNOWN = 1L << 11,

            /// <summary>A catalog location could not be browsed.</summary>
            [EnumMember] CATALOG_BROWSE = 1L << 12,

            /// <summary>The index catalog download failed for lack of connectivity.</summary>
            [EnumMember] CATALOG_INDEX_DOWNLOAD_FAILED_CONNECTIVITY_SPECIFIC = 1L << 13,

            /// <summary>The precedence catalog could not be used.</summary>
            [EnumMember] CATALOG_PRECEDENCE = 1L << 14,

            /// <summary>The inventory file is missing.</summary>
            [EnumMember] InventoryFileMissing = 1L << 15,

            /// <summary>The precedence catalog blocked the components.</summary>
            [EnumMember] ComponentsBlockedViaPrecedenceCatalog = 1L << 16,

            /// <summary>No catalog component applies to the system.</summary>
            [EnumMember] NoComponentsApplicableForSystem = 1L << 17,

            /// <summary>The ignore list removed every applicable component.</summary>
            [EnumMember] AllApplicableComponentsFiltered = 1L << 18,

            /// <summary>No applicable component carries an ISV certification.</summary>
            [EnumMember] IsvCompliantComponentsMissing = 1L << 19,

            /// <summary>The install delay removed every applicable component.</summary>
            [EnumMember] ComponentsDelayedViaCatalogDate = 1L << 20,

            /// <summary>Every applicable component is obsolete.</summary>
            [EnumMember] AllComponentsConsideredObsolete = 1L << 21,

            /// <summary>Every applicable component misses a dependency.</summary>
            [EnumMember] ApplicableComponentsMissingDependencies = 1L << 22,

            /// <summary>The network connection failed.</summary>
            [EnumMember] NetworkConnectionError = 1L << 23,

            /// <summary>A signature check (WinVerifyTrust) failed.</summary>
            [EnumMember] SecurityCheckWinVerifyError = 1L << 24,

            /// <summary>A URL matched the whitelist while FIPS mode is on.</summary>
            [EnumMember] UrlWhitelistMatchFIPS232 = 1L << 25
        }

        /// <summary>The flags that mean no catalog could be obtained.</summary>
        private const AuxiliaryScanCodes CATALOG_UNAVAILABLE =
            AuxiliaryScanCodes.CATALOG_INDEX_DOWNLOAD | AuxiliaryScanCodes.CATALOG_READ |
            AuxiliaryScanCodes.CUSTOM_CATALOG_DOWNLOAD | AuxiliaryScanCodes.RemoteDownloadIssue |
            AuxiliaryScanCodes.CATALOG_BASE_LOCATION_FILE_NOT_FOUND | AuxiliaryScanCodes.CATALOG_SECURITY_ISSUE |
            AuxiliaryScanCodes.CATALOG_MISSING_SECURITY | AuxiliaryScanCodes.CATALOG_BROWSE |
            AuxiliaryScanCodes.CATALOG_BROWSE_UNKNOWN | AuxiliaryScanCodes.CATALOG_INDEX_DOWNLOAD_FAILED_CONNECTIVITY_SPECIFIC |
            AuxiliaryScanCodes.NetworkConnectionError;

        /// <summary>The flags that mean the catalogs do not support this system.</summary>
        private const AuxiliaryScanCodes SYSTEM_UNSUPPORTED =
            AuxiliaryScanCodes.CATALOG_INVENTORY_COMPONENT_NOT_FOUND |
            AuxiliaryScanCodes.CATALOG_INVENTORY_COMPONENT_NOT_FOUND_INVALID_ENTRY;

        [DataMember] private AuxiliaryScanCodes _AuxiliaryFlags;

        [DataMember] private ScanReturnCodes? _ScanReturnCode;

        [DataMember] private List<string> _FailedCatalogs = new List<string>();

        [DataMember] private List<string> _DiagnosticMessages = new List<string>();

        [DataMember] private List<TorritixUpdatePackageInfo> _UpToDateUpdates = new List<TorritixUpdatePackageInfo>();

        /// <summary>
        /// Initializes a new instance of the <see cref="ExtendedApplicableUpdatesData"/> class with no updates.
        /// </summary>
        public ExtendedApplicableUpdatesData()
            : this(null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExtendedApplicableUpdatesData"/> class.
        /// </summary>
        /// <param name="pdkUpdates">The applicable updates.</param>
        public ExtendedApplicableUpdatesData(List<TorritixUpdatePackageInfo> pdkUpdates)
            : base(pdkUpdates)
        {
        }

        /// <summary>Gets the auxiliary flags recorded so far.</summary>
        public AuxiliaryScanCodes AuxiliaryFlags => _AuxiliaryFlags;

        /// <summary>Gets the catalogs that could not be obtained.</summary>
        public IReadOnlyList<string> FailedCatalogs => _FailedCatalogs ?? new List<string>();

        /// <summary>Gets the diagnostic messages.</summary>
        public IReadOnlyList<string> DiagnosticMessages => _DiagnosticMessages ?? new List<string>();

        /// <summary>Gets the applicable updates whose version is already installed.</summary>
        public IReadOnlyList<TorritixUpdatePackageInfo> UpToDateUpdates => _UpToDateUpdates ?? new List<TorritixUpdatePackageInfo>();

        /// <summary>Sets auxiliary flags.</summary>
        /// <param name="flags">The flags to set.</param>
        public void SetScanAuxiliaryFlags(AuxiliaryScanCodes flags)
        {
            _AuxiliaryFlags |= flags;
        }

        /// <summary>Clears auxiliary flags.</summary>
        /// <param name="flags">The flags to clear.</param>
        public void ClearScanAuxiliaryFlags(AuxiliaryScanCodes flags)
        {
            _AuxiliaryFlags &= ~flags;
        }

        /// <summary>Tests whether any of the given auxiliary flags is set.</summary>
        /// <param name="flags">The flags to test.</param>
        /// <returns>true when at least one is set.</returns>
        public bool TestAnyAuxiliaryFlags(AuxiliaryScanCodes flags)
        {
            return (_AuxiliaryFlags & flags) != 0;
        }

        /// <summary>Records a catalog that could not be obtained.</summary>
        /// <param name="catalog">The catalog name or location.</param>
        public void AddFailedCatalog(string catalog)
        {
            (_FailedCatalogs ?? (_FailedCatalogs = new List<string>())).Add(catalog);
        }

        /// <summary>Records a diagnostic message.</summary>
        /// <param name="message">The message.</param>
        public void AddDiagnosticMessage(string message)
        {
            (_DiagnosticMessages ?? (_DiagnosticMessages = new List<string>())).Add(message);
        }

        /// <summary>Records an applicable update whose version is already installed.</summary>
        /// <param name="update">The update.</param>
        public void AddUpToDateTorritixUpdatePackageInfo(TorritixUpdatePackageInfo update)
        {
            (_UpToDateUpdates ?? (_UpToDateUpdates = new List<TorritixUpdatePackageInfo>())).Add(update);
        }

        /// <summary>
        /// Records an outcome that the flags cannot tell (e.g. no system ID, or the client's filter removed every
        /// update); it takes precedence over the outcome derived from the flags.
        /// </summary>
        /// <param name="returnCode">The outcome.</param>
        public void SetScanReturnCode(ScanReturnCodes returnCode)
        {
            _ScanReturnCode = returnCode;
        }

        /// <summary>
        /// Gets the outcome of the scan: the recorded one, else Success when updates were found, else the reason
        /// the flags give, else NoUpdates.
        /// </summary>
        /// <returns>The outcome.</returns>
        public ScanReturnCodes GetReturnCode()
        {
            if (_ScanReturnCode.HasValue)
            {
                return _ScanReturnCode.Value;
            }

            if (PdkUpdates != null && PdkUpdates.Count > 0)
            {
                return ScanReturnCodes.Success;
            }

            if (TestAnyAuxiliaryFlags(AuxiliaryScanCodes.InventoryFileMissing))
            {
                return ScanReturnCodes.InventoryCollectionFailed;
            }

            if (TestAnyAuxiliaryFlags(AuxiliaryScanCodes.SYSTEM_CATALOG_LOCATION_ISSUE))
            {
                return ScanReturnCodes.SystemNotSupportedByCatalogs;
            }

            if (TestAnyAuxiliaryFlags(CATALOG_UNAVAILABLE))
            {
                return ScanReturnCodes.NoAvailableCatalog;
            }

            if (TestAnyAuxiliaryFlags(SYSTEM_UNSUPPORTED))
            {
                return ScanReturnCodes.ScanSystemNotSupportedByAvailableCatalogs;
            }

            if (TestAnyAuxiliaryFlags(AuxiliaryScanCodes.NoComponentsApplicableForSystem))
            {
                return ScanReturnCodes.NoUpdatesForModel;
            }

            if (TestAnyAuxiliaryFlags(AuxiliaryScanCodes.AllApplicableComponentsFiltered))
            {
                return ScanReturnCodes.AllResultRemovedByPreviousFilter;
            }

            return ScanReturnCodes.NoUpdates;
        }
    }
}
