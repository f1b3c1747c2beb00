/*
 * Works out which catalog update components apply to the machine described by an inventory file,
 * using a main or ISV catalog and, unless the catalog type is Isv, a precedence catalog.
 * DetermineUpdates runs a fixed pipeline. It loads the inventory and catalog into a
 * DupCatalogAnalyzer and folds in green-list and block-list entries. It then narrows the list in
 * order: system match, previous success or failure, ISV lock flagging, ISV certification, install
 * delay, insecure components and missing dependencies, and finally adds prerequisites. Whenever a
 * filtering step empties the list, a distinct auxiliary code goes onto the shared scan-results
 * object and an empty list is returned. GetHiddenApplicableUpdates takes a shorter path for
 * hidden-list components that have no device dependencies.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Torritix.Obviria.Update.Operations.Domain.LegacyRALTARIO.Common;
using Torritix.Obviria.Update.Operations.Domain.LegacyRALTARIO.Common.ICObjects;
using Torritix.Obviria.Update.Operations.Domain.LegacyRALTARIO.UpdatesAnalyzer.UpdateObjects;
using Torritix.Obviria.Update.Operations.Domain.Models;
using Torritix.Obviria.Update.XmlModels;

namespace Torritix.Obviria.Update.Operations.Domain.LegacyRALTARIO.UpdatesAnalyzer
{
    /// <summary>
    /// This class is to determine the applicable update
    /// </summary>
    public class UpdatesAnalyzer
    {
        /// <summary>
        /// Decides whether the green list and block list are consulted, and whether install-delay
        /// filtering is skipped (the Ignore flag skips it).
        /// </summary>
        private readonly PrecedenceFlags _capabilities;
        /// <summary>
        /// Release ID handed to GetSystemUpdates; empty unless the caller forces a single update.
        /// </summary>
        private readonly string _forceSingleUpdateId;
        private readonly string _catalogPath;
        /// <summary>
        /// When not null, GetCatalogData returns this instead of loading the catalog from
        /// _catalogPath.
        /// </summary>
        private readonly CatalogInfo _selectedCatalog;
        private readonly string _isvCatalogPath;
        private readonly string _precedenceCatalogPath;
        private readonly string _inventoryFilePath;
        /// <summary>
        /// Passed to RemoveDelayedComponents, which only runs when Ignore is not set and a
        /// precedence catalog exists.
        /// </summary>
        private readonly int _installDelayInDays;
        /// <summary>
        /// Isv means no precedence catalog is loaded in DetermineUpdates and uncertified components
        /// are dropped.
        /// </summary>
        private readonly ClientCatalogType _catalogType;
        /// <summary>
        /// Component IDs matched against driver components in FlagAsIsvLocked; null or empty means
        /// no component gets flagged.
        /// </summary>
        private readonly List<string> _ignoredComponentIds;
        /// <summary>
        /// When true, the previously succeeded and failed lists are not consulted and no component
        /// is flagged as ISV locked.
        /// </summary>
        private readonly bool _isCustomListsIgnored;
        /// <summary>
        /// Owned by the caller and written to here, so the caller can read the auxiliary code that
        /// explains an empty result.
        /// </summary>
        private readonly ExtendedApplicableUpdatesData _extendedScanResults;

        /// <summary>
        /// UpdatesAnalyzer Constructor
        /// </summary>
        /// <param name="inventoryFilePath">inventoryFilePath</param>
        /// <param name="catalogPath">Catalog path</param>
        /// <param name="isvCatalogPath">ISV catalog path</param>
        /// <param name="precedenceCatalogPath">precedenceCatalogPath</param>
        /// <param name="capabilities">capabilities</param>
        /// <param name="catalogType">catalogType</param>
        /// <param name="scanResults">ExtendedApplicableUpdatesData</param>
        /// <param name="ignoreComponentIdList">ignoreComponentIdList</param>
        /// <param name="forceSingleUpdate">forceSingleUpdate</param>
        /// <param name="installDelayInDays">Delay the updates that have been released between a set number of days</param>
        /// <param name="isCustomListIgnored">bool to indicate ignoring of Suspend list and failed list</param>
        /// <param name="selectedCatalog"> selected current version from the multi version catalogs</param>
        public UpdatesAnalyzer(string inventoryFilePath, string catalogPath, string isvCatalogPath, string precedenceCatalogPath, PrecedenceFlags capabilities, ClientCatalogType catalogType, ExtendedApplicableUpdatesData scanResults, List<string> ignoreComponentIdList = null, string forceSingleUpdate = "", int installDelayInDays = 0, bool isCustomListIgnored = false, CatalogInfo selectedCatalog = null)
        {
            _inventoryFilePath = inventoryFilePath;
            _catalogPath = catalogPath;
            _isvCatalogPath = isvCatalogPath;
            _precedenceCatalogPath = precedenceCatalogPath;
            _catalogType = catalogType;
            _ignoredComponentIds = ignoreComponentIdList;
            _capabilities = capabilities;
            _forceSingleUpdateId = forceSingleUpdate;
            _installDelayInDays = installDelayInDays;
            _isCustomListsIgnored = isCustomListIgnored;
            _selectedCatalog = selectedCatalog;
            _extendedScanResults = scanResults;
        }

        /// <summary>
        /// Determines updates based on SAP Catalog and its dependencies for a given inventory file
        /// </summary>
        /// <returns> List <see cref="ComponentInfo"/> </returns>
        public List<ComponentInfo> DetermineUpdates(DateTime testDate = default)
        {
            // A missing inventory is reported through a scan code and an empty list rather than an
            // exception.
            if (string.IsNullOrWhiteSpace(_inventoryFilePath) || !File.Exists(_inventoryFilePath))
            {
                _extendedScanResults.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.InventoryFileMissing);
                return new List<ComponentInfo>();
            }

            // A default DateTime means no date was given, so the current local time is used;
            // passing a date pins the reference point for install-delay filtering.
            if (testDate == default)
            {
                testDate = DateTime.Now;
            }

            // Any failure is traced together with both input paths and then rethrown unchanged.
            try
            {
                //Load ICData from xml
                ScanInventory inventoryData = Utils.GetInventoryData(_inventoryFilePath);
                var catalogInfo = GetCatalogData();
                // Most of the later filtering steps go through this analyzer, which is built from
                // this inventory and catalog.
                DupCatalogAnalyzer systemInfoAnalyzer = new DupCatalogAnalyzer(inventoryData, catalogInfo, _catalogType);

                //Load precedence catalog
                PrecedenceCatalog precedenceCatalog = _catalogType != ClientCatalogType.Isv
                    ? new PrecedenceCatalog(_precedenceCatalogPath)
                    : null;

                // Stays empty unless the Greenlist capability is set and the precedence catalog
                // has a green list; it is passed on either way.
                List<SoftwareComponent> greenListApplicableComponents = new List<SoftwareComponent>();
                if (_capabilities.HasFlag(PrecedenceFlags.Greenlist))
                {
                    if (precedenceCatalog?.GreenList != null)
                    {
                        // Get applicable success updates
                        greenListApplicableComponents = precedenceCatalog.GreenList;
                        precedenceCatalog.GreenList = greenListApplicableComponents;
                        precedenceCatalog.LogGreenListItems();
                    }
                }

                // When the Blocklist capability applies, the block list is first narrowed to
                // entries that apply to this system, and that narrowed list is written back into
                // the precedence catalog.
                List<SoftwareComponent> blockListApplicableComponents = new List<SoftwareComponent>();
                if (_capabilities.HasFlag(PrecedenceFlags.Blocklist))
                {
                    if (precedenceCatalog?.BlockList != null)
                    {
                        // Get applicable critical updates
                        blockListApplicableComponents = systemInfoAnalyzer.GetApplicableSoftwareComponents(_extendedScanResults, precedenceCatalog.BlockList, _inventoryFilePath);

                        // Re-assign back the applicable critical updates
                        precedenceCatalog.BlockList = blockListApplicableComponents;
                    }
                }

                //Adding Grenlist updates
                systemInfoAnalyzer.AddGreenListUpdates(greenListApplicableComponents);

                //Removes the demoted greenlist updates
                if (systemInfoAnalyzer.RemoveDemotedUpdates(blockListApplicableComponents))
                {
                    // If RemoveDemotedUpdates reports true, the whole scan stops with the
                    // block-list code and returns no updates.
                    _extendedScanResults.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.ComponentsBlockedViaPrecedenceCatalog);
                    return new List<ComponentInfo>();
                }

                // The forced single-update ID and both precedence lists go into the main system
                // match.
                var applicableComponents = systemInfoAnalyzer.GetSystemUpdates(_extendedScanResults, _forceSingleUpdateId, greenListApplicableComponents, blockListApplicableComponents);
                if (applicableComponents?.Count == 0)
                {
                    _extendedScanResults.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.NoComponentsApplicableForSystem);
                    return new List<ComponentInfo>();
                }

                // Previously succeeded updates stay in the list but are marked installed;
                // previously failed ones are removed.
                applicableComponents = RemovedLockedComponents(applicableComponents);

                if (applicableComponents?.Count == 0)
                {
                    _extendedScanResults.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.AllApplicableComponentsFiltered);
                    return new List<ComponentInfo>();
                }

                // Only sets IsIsvLocked on each component; nothing is removed here.
                applicableComponents = FlagAsIsvLocked(applicableComponents);

                if (_catalogType == ClientCatalogType.Isv)
                {
                    // For an ISV catalog, components without certification data are dropped.
                    applicableComponents = RemoveNonIsvComponents(applicableComponents);
                    if (applicableComponents?.Count == 0)
                    {
                        _extendedScanResults.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.IsvCompliantComponentsMissing);
                        return new List<ComponentInfo>();
                    }
                }

                // Skipped when the Ignore capability is set or no precedence catalog was loaded
                // (Isv catalogs). A null result from the delay filter keeps the current list.
                if (!_capabilities.HasFlag(PrecedenceFlags.Ignore) && precedenceCatalog != null)
                {
                    applicableComponents = precedenceCatalog.RemoveDelayedComponents(_installDelayInDays,
                        applicableComponents, testDate,
                        _capabilities.HasFlag(PrecedenceFlags.Greenlist)) ?? applicableComponents;
                }
                // This check also runs when the delay filter was skipped; the list is then
                // unchanged and not empty.
                if (applicableComponents?.Count == 0)
                {
                    _extendedScanResults.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.ComponentsDelayedViaCatalogDate);
                    return new List<ComponentInfo>();
                }

                applicableComponents = systemInfoAnalyzer.RemoveInsecureComponents(applicableComponents);
                if (applicableComponents?.Count == 0)
                {
                    _extendedScanResults.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.AllComponentsConsideredObsolete);
                    return new List<ComponentInfo>();
                }

                // Filter component based on dependency
                if (applicableComponents?.Count > 0)
                {
                    // Dependency information has to be attached before
                    // RemoveComponentsWithMissingDependencies can judge which components lack
                    // dependencies.
                    applicableComponents = systemInfoAnalyzer.GetDependencyInformation(applicableComponents);
                }

                applicableComponents = systemInfoAnalyzer.RemoveComponentsWithMissingDependencies(applicableComponents);
                if (applicableComponents?.Count == 0)
                {
                    _extendedScanResults.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.ApplicableComponentsMissingDependencies);
                    return new List<ComponentInfo>();
                }

                // Prerequisite components are added last, and this is the final result.
                applicableComponents = systemInfoAnalyzer.GetPrerequisiteComponents(applicableComponents);
                return applicableComponents;
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"CatalogPath {_catalogPath}");
                Trace.WriteLine($"InventoryPath {_inventoryFilePath}");
                Trace.WriteLine(ex);
                Trace.WriteLine($"Error :{ex.GetType()}");
                throw;
            }
        }

        /// <summary>
        /// Determines hiddenlist updates
        /// </summary>
        /// <returns> List <see cref="ComponentInfo"/> </returns>
        public List<ComponentInfo> GetHiddenApplicableUpdates()
        {
            // Starts empty so that every early exit returns an empty list.
            List<ComponentInfo> applicableComponents = new List<ComponentInfo>();
            if (string.IsNullOrWhiteSpace(_inventoryFilePath) || !File.Exists(_inventoryFilePath))
            {
                return new List<ComponentInfo>();
            }
            //Load ICData from xml
            ScanInventory inventoryData = Utils.GetInventoryData(_inventoryFilePath);
            // An empty CatalogInfo is used here, so the analyzer works only from hidden-list
            // components, not from the main catalog.
            var catalogInfo = new CatalogInfo();
            //System catalog analyzer
            DupCatalogAnalyzer systemInfoAnalyzer = new DupCatalogAnalyzer(inventoryData, catalogInfo, _catalogType);

            //Load precedence catalog
            PrecedenceCatalog precedenceCatalog = new PrecedenceCatalog(_precedenceCatalogPath);
            var hidelistComponents = new List<SoftwareComponent>();

            if (precedenceCatalog.HiddenList != null)
            {
                hidelistComponents = precedenceCatalog.HiddenList;
            }

            // Narrows the hidden list to components that match this inventory.
            var hideListApplicableComponents = hidelistComponents.GetSystemComponents(inventoryData);

            if (hideListApplicableComponents?.Count <= 0)
                 return applicableComponents;

            var hidelistSystemApplicableComponent = new List<SoftwareComponent>();
            foreach (var component in hideListApplicableComponents)
            {
                // Keeps only components whose every supported device has no dependencies. Legacy
                // components are checked on SupportedDevices and DCH components on
                // SupportedDCHDevices; components of any other device type are not kept. All() is
                // true for an empty device list, so a component with no devices passes.
                if (component.SupportedDeviceType == SupportedDeviceType.Legacy && component.SupportedDevices.Devices.All(x => x.Dependencies.Count==0))
                {
                    hidelistSystemApplicableComponent.Add(component);
                    continue;
                }

                if (component.SupportedDeviceType == SupportedDeviceType.DCH && component.SupportedDCHDevices.Devices.All(x => x.Dependencies.Count == 0))
                {
                    hidelistSystemApplicableComponent.Add(component);
                }
            }
            if (hidelistSystemApplicableComponent.Count == 0)
                return applicableComponents;

            // The kept components are converted to ComponentInfo and then pass through the same
            // succeeded and failed filtering as the main path.
            applicableComponents = systemInfoAnalyzer.ApplicableSystemUpdates(hidelistSystemApplicableComponent, true, false).ToComponentInfo();
            applicableComponents = RemovedLockedComponents(applicableComponents);
            return applicableComponents;
        }

       /// <summary>
       /// Removes  non isv updates 
       /// </summary>
       /// <param name="components">applicable updates</param>
       /// <returns></returns>
       private static List<ComponentInfo> RemoveNonIsvComponents(List<ComponentInfo> components)
        {
            // A component counts as uncertified when its certifications object is null, its list
            // is null, or its list is empty.
            var nonIsvCompliedComponents =
                   components.Where(component => (component.ISVCertifications?.ISVCertificationList == null || component.ISVCertifications.ISVCertificationList.Count < 1));
            // The query is materialized once so it can be both counted and listed in the trace
            // message.
            var nonIsvCompliedComponentsList = nonIsvCompliedComponents as IList<ComponentInfo> ?? nonIsvCompliedComponents.ToList();

            if (nonIsvCompliedComponentsList.Any())
            {
                var nonIsvCompliedReleaseIds = string.Join(", ",
                    nonIsvCompliedComponentsList.Select(component => component.ReleaseID).ToArray());
                Trace.WriteLine($"{nonIsvCompliedComponentsList.Count} ISV updates found in ISV " +
                                $"catalog with no certification data. ReleaseIDs: {nonIsvCompliedReleaseIds}");
            }

            // Keeps the complement of the set above, that is, components with at least one
            // certification.
            components =
                components.Where(component => component.ISVCertifications?.ISVCertificationList != null && component.ISVCertifications.ISVCertificationList.Any()).ToList();
            return components;
        }

        /// <summary>
        /// Removes all the locked components from RALTARIO list
        /// </summary>
        /// <param name="components">components</param>
        /// <returns>List<ComponentInfo></returns>
        private List<ComponentInfo> RemovedLockedComponents(List<ComponentInfo> components)
        {
            // Bypasses both lookups when custom lists are ignored.
            if (_isCustomListsIgnored)
                return components;
            // Both lookups go by ReleaseID in the IgnoreList records, so one component can appear
            // in both lists.
            var installedComponents = components.Where(component => IgnoreList.CheckIfUpdatePreviouslySucceeded(component.ReleaseID)).ToList();
            var failedComponents = components.Where(component => IgnoreList.CheckIfUpdatePreviouslyFailed(component.ReleaseID)).ToList();

            // With no matches in either list, the same list instance is returned unchanged.
            if (installedComponents.Count < 1 && failedComponents.Count < 1)
                return components;

            return FlagInstalledAndRemoveFailedComponents(components, installedComponents, failedComponents);
        }

        private static List<ComponentInfo> FlagInstalledAndRemoveFailedComponents(IEnumerable<ComponentInfo> components, List<ComponentInfo> installedComponents, List<ComponentInfo> failedComponents)
        {
            // Installed IDs come from SoftwareComponent.ReleaseID but are compared against
            // ComponentInfo.ReleaseID.
            var installedComponentsReleaseIds = installedComponents.Select(component => component.SoftwareComponent.ReleaseID).ToList();
            // IsInstalled is set on the SoftwareComponent objects themselves, so the change is
            // visible through every list that holds these items.
            if (installedComponentsReleaseIds.Count > 0)
                foreach (var component in components)
                    if (installedComponentsReleaseIds.Contains(component.ReleaseID))
                        component.SoftwareComponent.IsInstalled = true;

            // find all the components on the graph that start at an installed update.
            var applicableComponents = components.ToList(); // copy list explicitly to make sure we preserve state
            DupCatalogAnalyzer.RemoveNodesStartingAtRoot(applicableComponents.ToList(), installedComponentsReleaseIds);
           
            // Check and remove failed components from the list of applicable components.
            if (failedComponents.Count > 0)
            {
                // Except uses ComponentInfo equality; the failed items are the same instances
                // taken from components. For example, components [A, B, C] with failed [B] gives
                // [A, C], and an installed A stays in the list with its flag set.
                applicableComponents = applicableComponents.Except(failedComponents).ToList();
            }

            return applicableComponents;
        }

        /// <summary>
       ///  Flag as isv tag in each component
       /// </summary>
       /// <param name="components">applicable updates</param>
       /// <returns></returns>
        private List<ComponentInfo> FlagAsIsvLocked(List<ComponentInfo> components)
        {
            // A null list passes through as null.
            if (components == null)
                return null;
            // Every flag is reset first, so the result reflects only the current ignore list and
            // settings.
            components.ForEach(x => { x.IsIsvLocked = false; });

            if (_isCustomListsIgnored)
                return components;
            //if no locked updates flag, it can return
            if (_ignoredComponentIds == null || !_ignoredComponentIds.Any())
                return components;

            //if locked updates flag, we need to check whether it is locked device version updates.
            foreach (var component in components)
            {
                foreach (string id in _ignoredComponentIds)
                {
                    var curType = component.SoftwareComponent.ComponentType.Value;
                    // only check the Driver INf locked
                    if (component.HasSupportedDeviceComponentId(id))
                    {
                        // Only components of type "ISVDRVR" or "DRVR" get flagged. For example, an
                        // "APP" component whose device matches an ignored ID stays unflagged.
                        if (curType == "ISVDRVR" || curType == "DRVR")
                            component.IsIsvLocked = true;
                    }
                }
            }

            return components;
        }

        /// <summary>
        /// Gets catalog info
        /// </summary>
        /// <returns></returns>
        private CatalogInfo GetCatalogData()
        {
            //If catalog is already loaded no need to retrieve again
            if (_selectedCatalog != null)
            {
                // Reuses the catalog the caller already loaded.
                return _selectedCatalog;
            }
            var path = _catalogPath;
            Uri uri;
            // An absolute URI such as a file URI is reduced to its local file-system path;
            // anything that does not parse as absolute is used as given.
            if (Uri.TryCreate(_catalogPath, UriKind.Absolute, out uri))
            {
                path = uri.LocalPath;
            }
            var manifest = CatalogInfo.LoadCatalogFile(path, _isvCatalogPath, _catalogType);
            // The CatalogInfo is built with an empty first argument, the resolved path and the
            // loaded manifest.
            return new CatalogInfo(string.Empty, path, manifest);
        }

        /// <summary>
        /// Filters first by the inventory's system ID and then by its operating system. It returns
        /// an empty list when either step yields null or nothing.
        /// </summary>
        private List<SoftwareComponent> GetSystemAndOSSpecificUpdates(List<SoftwareComponent> components, ScanInventory icData)
        {
            var osSystemApplicableComponents = new List<SoftwareComponent>();
            var systemId = icData.GetSystemID();
            var systemIdComponents = components.GetInventorySystemIdComponents(true, systemId);
            if (systemIdComponents != null && systemIdComponents.Count > 0)
            {
                var osInfo = icData.GetOperatingSystemInfo();
                var osComponents = systemIdComponents.GetInventoryOsComponents(osInfo);

                if (osComponents != null && osComponents.Count > 0)
                {
                    osSystemApplicableComponents = osComponents;
                }
            }

            return osSystemApplicableComponents;
        }
    }
}
