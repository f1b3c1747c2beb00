/*
 * Mutable settings object carrying inventory and catalog file paths, base location, catalog type,
 * precedence options, ignored component IDs, a single update ID, an install delay, the custom list
 * flag, the selected catalog and results. It has no logic, and its lists and objects stay null
 * until assigned.
 */
using System;
using System.Collections.Generic;
using Torritix.Obviria.Update.Operations.Domain.LegacyRALTARIO;
using Torritix.Obviria.Update.Operations.Domain.LegacyRALTARIO.Common;
using Torritix.Obviria.Update.Operations.Domain.LegacyRALTARIO.UpdatesAnalyzer;

namespace Torritix.Obviria.Update.Operations.Domain.Models
{
    public class LegacyRaltarioConfig
    {
        public string InventoryFilePath { get; set; }

        public string PdkCatalogFilePath { get; set; }

        public string IsvCatalogFilePath { get; set; }

        public Uri BaseLocationUri { get; set; }

        public ClientCatalogType CatalogType { get; set; }

        public PrecedenceFlags PrecedenceFlags { get; set; }

        public string PrecedenceCatalogFilePath { get; set; }

        public List<string> IgnoredComponentIds { get; set; }

        public string SingleUpdateId { get; set; }
        
        public int InstallDelayInDays { get; set; }

        public bool IsCustomListsIgnored { get; set; }

        public CatalogInfo SelectedCatalog { get; set; }

        public ExtendedApplicableUpdatesData Results { get; set; }
    }
}
