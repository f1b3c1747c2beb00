using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Torritix.Obviria.Logger;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Obviria.Update.Operations.Domain;
using Torritix.Obviria.Update.Operations.Domain.LegacyRALTARIO.Common;
using Torritix.Obviria.Update.Operations.Domain.LegacyRALTARIO.UpdatesAnalyzer;
using Torritix.Obviria.Update.Operations.Domain.LegacyRALTARIO.UpdatesAnalyzer.UpdateObjects;
using Torritix.Obviria.Update.Operations.Domain.Models;
using Torritix.Obviria.Update.Plugin;

namespace Torritix.Obviria.Update.Operations
{
    /// <summary>
    /// The helpers of <see cref="UpdateOperation"/> that scan the system: they join the catalog, inventory and
    /// applicability domains (system ID, catalog, inventory, analysis, plugins), keep the result in the
    /// applicability cache, and validate the updates that a client asks to install.
    /// </summary>
    internal abstract partial class UpdateOperation
    {
        #region PDK scan

        /// <summary>
        /// Scans for the applicable updates, or returns the scan kept in the applicability cache for the same
        /// catalog.
        /// </summary>
        /// <param name="operationType">A regular scan, or one that ignores the custom (precedence) lists.</param>
        /// <param name="applicationIdentifier">The application asking.</param>
        /// <param name="globalPluginManager">The global plugins.</param>
        /// <param name="catalogUri">The catalog to use in place of the configured ones; null for those.</param>
        /// <param name="forceRescan">True to scan even when the cache holds a result.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <param name="extendedResults">True for the extended result (with scan codes), otherwise the plain list.</param>
        /// <returns>The scan result.</returns>
        protected OperationResult GetPdkUpdatesWithCaching(UpdateOperationType operationType, string applicationIdentifier, PluginManager globalPluginManager, Uri catalogUri, bool forceRescan, CancellationToken cancellationToken, bool extendedResults)
        {
            ApplicabilityCache cache = ApplicabilityCachesManager.GetCacheInstance(CacheCatalogType.Pdk);
            ApplicabilityCacheData data = cache.GetData();
            string cacheKey = $"{operationType}|{catalogUri}";

            ExtendedApplicableUpdatesData results;
            if (!forceRescan && data != null && data.Key == cacheKey)
            {
                _Logger.Info($"Using the cached scan of {data.Timestamp}");
                results = data.PdkResults;
            }
            else
            {
                results = this.ScanPdkUpdates(operationType, applicationIdentifier, globalPluginManager, catalogUri, cancellationToken);
                if (results.GetReturnCode() == ExtendedApplicableUpdatesData.ScanReturnCodes.Success
                    || results.GetReturnCode() == ExtendedApplicableUpdatesData.ScanReturnCodes.NoUpdates)
                {
                    cache.SetData(new ApplicabilityCacheData(cacheKey, results, null));
                }
            }

            return extendedResults ? results : new ApplicableUpdatesData(results.PdkUpdates);
        }

        private ExtendedApplicableUpdatesData ScanPdkUpdates(UpdateOperationType operationType, string applicationIdentifier, PluginManager globalPluginManager, Uri catalogUri, CancellationToken cancellationToken)
        {
            var results = new ExtendedApplicableUpdatesData();

            this.EnterStage(ProgressStage.PrepareOTBA, "Preparing catalogs and inventory");
            string systemId = InventoryDomain.GetSystemId();
            _Logger.Info($"System ID [{systemId}]");
            if (string.IsNullOrEmpty(systemId))
            {
                results.SetScanReturnCode(ExtendedApplicableUpdatesData.ScanReturnCodes.NoSystemID);
                return results;
            }

            this.AbortIfCanceled(cancellationToken);
            string overriddenCatalogPath = catalogUri == null ? string.Empty : (catalogUri.IsFile ? catalogUri.LocalPath : catalogUri.ToString());
            bool isDefaultSourceLocation = catalogUri == null && InventoryDomain.IsDefaultSourceLocation;
            PdkCatalog inventoryComponent;
            CatalogInfo catalogInfo = CatalogDomain.GetSystemCatalogInfo(results, this.ApplicationName, this.ProxyInfo, cancellationToken, overriddenCatalogPath, isDefaultSourceLocation, systemId, out inventoryComponent);
            if (catalogInfo == null)
            {
                _Logger.Warn("No catalog supports this system");
                if (!results.TestAnyAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.CATALOG_INVENTORY_COMPONENT_NOT_FOUND | ExtendedApplicableUpdatesData.AuxiliaryScanCodes.CATALOG_INVENTORY_COMPONENT_NOT_FOUND_INVALID_ENTRY))
                {
                    results.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.CATALOG_READ);
                }

                return results;
            }

            if (inventoryComponent != null)
            {
                InventoryDomain.UpdateInventoryCollectorFromCatalog(this.ApplicationName, this.ProxyInfo, cancellationToken, inventoryComponent);
            }

            this.AbortIfCanceled(cancellationToken);
            string inventoryFile = InventoryDomain.GetLatestInventoryXmlFile(this.ApplicationName, cancellationToken, this.UpdateStage);
            this.ExitStage(ProgressStage.PrepareOTBA);

            this.EnterStage(ProgressStage.ScanForUpdates, "Scanning for updates");
            bool ignoreCustomLists = operationType == UpdateOperationType.GetPdkUpdatesIgnoreCustomLists;
            string precedenceCatalogPath = string.Empty;
            PrecedenceFlags precedenceFlags = 0;
            if (isDefaultSourceLocation && !ignoreCustomLists)
            {
                precedenceCatalogPath = CatalogDomain.GetPrecedenceCatalog(results, this.ApplicationName, this.ProxyInfo, cancellationToken) ?? string.Empty;
                precedenceFlags = PrecedenceFlags.Greenlist | PrecedenceFlags.Blocklist;
            }
            else if (ignoreCustomLists)
            {
                precedenceFlags = PrecedenceFlags.Ignore;
            }

            var config = new LegacyRaltarioConfig
            {
                InventoryFilePath = inventoryFile,
                PdkCatalogFilePath = catalogInfo.LocalCatalogPath,
                IsvCatalogFilePath = string.Empty,
                BaseLocationUri = CatalogDomain.ComputeBaseLocationURI(catalogInfo),
                PrecedenceFlags = precedenceFlags,
                PrecedenceCatalogFilePath = precedenceCatalogPath,
                IgnoredComponentIds = IgnoreList.IsvLocks.Select(item => item.Id).ToList(),
                SingleUpdateId = string.Empty,
                InstallDelayInDays = Math.Max(0, (int)ServiceCfg.Settings.InstallDelayInDays),
                IsCustomListsIgnored = ignoreCustomLists,
                SelectedCatalog = catalogInfo,
                Results = results,
            };

            List<ComponentInfo> components = Applicability.GetPdkUpdates(config);
            List<TorritixUpdatePackageInfo> updates = Applicability.MapToTorritixUpdateComponentInfos(components, config.BaseLocationUri, config);
            this.AbortIfCanceled(cancellationToken);

            if (globalPluginManager != null)
            {
                updates.AddRange(Applicability.GetPluginUpdates(globalPluginManager, null, this.ApplicationName, this.ProxyInfo, cancellationToken, out _));
            }

            this.ExitStage(ProgressStage.ScanForUpdates);

            this.EnterStage(ProgressStage.PreparePdkUpdatesList, "Preparing the list of updates");
            results.PdkUpdates = updates;
            ServiceCfg.LastCheckTimestamp = DateTime.Now;
            this.ExitStage(ProgressStage.PreparePdkUpdatesList);

            _Logger.Info($"Scan result {results.GetReturnCode()} with [{updates.Count}] updates, flags [{results.AuxiliaryFlags}]");
            return results;
        }

        /// <summary>
        /// Scans again and splits the requested updates into those still applicable (taken from the new scan,
        /// with the catalog's download location and hash) and those no longer applicable. The mandatory updates that
        /// apply are added to the valid ones.
        /// </summary>
        /// <param name="applicationIdentifier">The application asking.</param>
        /// <param name="mandatoryUpdates">The mandatory updates.</param>
        /// <param name="requestedUpdates">The updates asked for.</param>
        /// <param name="globalPluginManager">The global plugins.</param>
        /// <param name="catalogUri">The catalog to use in place of the configured ones.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <param name="invalidUpdates">The requested updates that no longer apply.</param>
        /// <param name="scanResult">The scan.</param>
        /// <returns>The valid updates.</returns>
        protected List<TorritixUpdatePackageInfo> ValidatePdkUpdates(string applicationIdentifier, HashSet<TorritixUpdatePackageInfo> mandatoryUpdates, List<TorritixUpdatePackageInfo> requestedUpdates, PluginManager globalPluginManager, Uri catalogUri, CancellationToken cancellationToken, out List<TorritixUpdatePackageInfo> invalidUpdates, out ExtendedApplicableUpdatesData scanResult)
        {
            scanResult = (ExtendedApplicableUpdatesData)this.GetPdkUpdatesWithCaching(UpdateOperationType.GetPdkUpdates, applicationIdentifier, globalPluginManager, catalogUri, false, cancellationToken, true);
            invalidUpdates = new List<TorritixUpdatePackageInfo>();
            if (scanResult.GetReturnCode() != ExtendedApplicableUpdatesData.ScanReturnCodes.Success
                && scanResult.GetReturnCode() != ExtendedApplicableUpdatesData.ScanReturnCodes.NoUpdates)
            {
                return new List<TorritixUpdatePackageInfo>();
            }

            var applicable = scanResult.PdkUpdates.Where(item => item.ReleaseId != null).GroupBy(item => item.ReleaseId).ToDictionary(group => group.Key, group => group.First());
            var valid = new List<TorritixUpdatePackageInfo>();
            foreach (TorritixUpdatePackageInfo requested in requestedUpdates.Concat(mandatoryUpdates))
            {
                TorritixUpdatePackageInfo current;
                if (requested.ReleaseId != null && applicable.TryGetValue(requested.ReleaseId, out current))
                {
                    if (valid.All(item => item.ReleaseId != current.ReleaseId))
                    {
                        valid.Add(current);
                    }
                }
                else if (!mandatoryUpdates.Contains(requested))
                {
                    invalidUpdates.Add(requested);
                }
            }

            return valid;
        }

        /// <summary>Gets the mandatory updates: the applicable updates of critical importance.</summary>
        /// <param name="applicationIdentifier">The application asking.</param>
        /// <param name="forceRescan">True to scan even when the cache holds a result.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The mandatory updates.</returns>
        protected List<TorritixUpdatePackageInfo> GetPrescribedUpdates(string applicationIdentifier, bool forceRescan, CancellationToken cancellationToken)
        {
            var result = (ApplicableUpdatesData)this.GetPdkUpdatesWithCaching(UpdateOperationType.GetPdkUpdates, applicationIdentifier, null, null, forceRescan, cancellationToken, false);
            return result.PdkUpdates.Where(item => item.Criticality == Criticality.Critical).ToList();
        }

        /// <summary>Determines whether the index catalog lists this system.</summary>
        /// <param name="applicationName">The application asking.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>True when the system has a catalog.</returns>
        protected bool IsSystemIdInIndexCatalog(string applicationName, CancellationToken cancellationToken)
        {
            var results = new ExtendedApplicableUpdatesData();
            this.EnterStage(ProgressStage.ScanForUpdates, "Checking the index catalog");
            string indexCatalog = CatalogDomain.GetIndexCatalog(results, applicationName, this.ProxyInfo, cancellationToken);
            this.ExitStage(ProgressStage.ScanForUpdates);

            this.EnterStage(ProgressStage.DownloadUpdates, "Checking the system's catalog");
            bool supported = !string.IsNullOrEmpty(indexCatalog)
                && CatalogDomain.GetCatalogInformationFromIndexCatalog(results, indexCatalog, applicationName, cancellationToken, InventoryDomain.GetSystemId()) != null;
            this.ExitStage(ProgressStage.DownloadUpdates);
            return supported;
        }

        #endregion

        #region ISV scan

        /// <summary>Scans for the ISV updates of the system's devices, or returns the cached scan.</summary>
        /// <param name="applicationIdentifier">The application asking.</param>
        /// <param name="forceRescan">True to scan even when the cache holds a result.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The devices with their ISV updates.</returns>
        protected List<IsvDevice> GetIsvUpdatesWithCaching(string applicationIdentifier, bool forceRescan, CancellationToken cancellationToken)
        {
            ApplicabilityCache cache = ApplicabilityCachesManager.GetCacheInstance(CacheCatalogType.Isv);
            ApplicabilityCacheData data = cache.GetData();
            if (!forceRescan && data?.IsvDevices != null)
            {
                return data.IsvDevices;
            }

            var results = new ExtendedApplicableUpdatesData();
            this.EnterStage(ProgressStage.PrepareOTBA, "Preparing the ISV catalog");
            string isvCatalogPath = CatalogDomain.GetIsvCatalog(this.ApplicationName, this.ProxyInfo, cancellationToken);
            if (string.IsNullOrEmpty(isvCatalogPath))
            {
                results.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.CATALOG_READ);
                _Logger.Warn($"ISV scan result {results.GetReturnCode()}: the ISV catalog could not be obtained");
                return new List<IsvDevice>();
            }

            string inventoryFile = InventoryDomain.GetLatestInventoryXmlFile(this.ApplicationName, cancellationToken, this.UpdateStage);
            this.ExitStage(ProgressStage.PrepareOTBA);

            this.EnterStage(ProgressStage.ScanForUpdates, "Scanning for ISV updates");
            var catalogInfo = new CatalogInfo(isvCatalogPath, isvCatalogPath, CatalogInfo.LoadCatalogFile(string.Empty, isvCatalogPath, ClientCatalogType.Isv));
            var config = new LegacyRaltarioConfig
            {
                InventoryFilePath = inventoryFile,
                PdkCatalogFilePath = string.Empty,
                IsvCatalogFilePath = isvCatalogPath,
                BaseLocationUri = CatalogDomain.ComputeBaseLocationURI(catalogInfo),
                PrecedenceCatalogFilePath = string.Empty,
                IgnoredComponentIds = IgnoreList.IsvLocks.Select(item => item.Id).ToList(),
                SingleUpdateId = string.Empty,
                SelectedCatalog = catalogInfo,
                Results = results,
            };

            List<ComponentInfo> components = Applicability.GetIsvUpdates(config);
            List<IsvDevice> devices = Applicability.MapToIsvReportDevice(components, config.BaseLocationUri, this.ApplicationName, this.ProxyInfo, cancellationToken);
            this.ExitStage(ProgressStage.ScanForUpdates);

            cache.SetData(new ApplicabilityCacheData("Isv", results, null) { IsvDevices = devices });
            return devices;
        }

        /// <summary>Scans again and keeps the requested ISV devices whose updates still apply.</summary>
        /// <param name="applicationIdentifier">The application asking.</param>
        /// <param name="requestedDevices">The devices asked for.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <param name="missingDevices">The requested devices that no longer have the update.</param>
        /// <returns>The valid devices, with the updates of the new scan.</returns>
        protected List<IsvDevice> ValidateIsvUpdates(string applicationIdentifier, List<IsvDevice> requestedDevices, CancellationToken cancellationToken, out List<IsvDevice> missingDevices)
        {
            List<IsvDevice> current = this.GetIsvUpdatesWithCaching(applicationIdentifier, false, cancellationToken);
            var valid = new List<IsvDevice>();
            missingDevices = new List<IsvDevice>();
            foreach (IsvDevice requested in requestedDevices ?? new List<IsvDevice>())
            {
                IsvDevice match = current.FirstOrDefault(item => item.ComponentId == requested.ComponentId
                    && item.Updates.Any(update => requested.Updates.Any(wanted => wanted.ReleaseId == update.ReleaseId)));
                if (match != null)
                {
                    valid.Add(match);
                }
                else
                {
                    missingDevices.Add(requested);
                }
            }

            return valid;
        }

        #endregion

        #region Inventory

        /// <summary>Collects the system inventory.</summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The inventory.</returns>
        protected Inventory GetSystemInventory(CancellationToken cancellationToken)
        {
            return InventoryDomain.GetInventory(this.ApplicationName, cancellationToken, this.UpdateStage);
        }

        /// <summary>Archives the inventory file so that the next scan collects a new one.</summary>
        protected void ArchiveInventoryXmlFile()
        {
            InventoryDomain.ArchiveInventoryXmlFile();
        }

        #endregion
    }
}
