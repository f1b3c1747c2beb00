using Torritix.Obviria.Update.Operations.Domain.LegacyRALTARIO;
using Torritix.Obviria.Update.Operations.Domain.LegacyRALTARIO.UpdatesAnalyzer;
using System;

namespace Torritix.Obviria.Update.Operations.Domain.Models
{
    public class LegacyRaltarioConfigParameters
    {
        /// <summary>
        /// Contains both catalog and remediation update information
        /// </summary>
        public ExtendedApplicableUpdatesData Results { get; }

        /// <summary>
        /// Read-only properties, assigned only by the constructor.
        /// </summary>
        public string InventoryFilePath { get; }

        public Uri ClientCatalogUri { get; }

        public string ForceUpdateReleaseId { get; }               

        public bool IsCustomListsIgnored { get; }

        public CatalogInfo SelectedCatalog { get; }

        public Uri BaseLocationUri { get; }

        /// <summary>
        /// Only results, inventoryFilePath and baseLocationUri must be passed. No argument is
        /// validated, so nulls are stored as given. The omitted optional values become a null
        /// client catalog URI, an empty release id, false and a null selected catalog.
        /// </summary>
        public LegacyRaltarioConfigParameters(
            ExtendedApplicableUpdatesData results,
            string inventoryFilePath,
            Uri baseLocationUri,
            Uri clientCatalogUri = null,
            string forceUpdateReleaseId = "",
            bool isCustomListsIgnored = false,
            CatalogInfo selectedCatalog = null)
        {
            Results = results;
            InventoryFilePath = inventoryFilePath;
            BaseLocationUri = baseLocationUri;
            SelectedCatalog = selectedCatalog;

            ClientCatalogUri = clientCatalogUri;
           
            //This is the ReleaseID of the Updatepackage supplied by user in DUP. Default will be empty but it will get value only for customer upgrade scenario
            ForceUpdateReleaseId = forceUpdateReleaseId;
            //Custom List Exclude field value supplied by user
            IsCustomListsIgnored = isCustomListsIgnored;
        }
    }
}
