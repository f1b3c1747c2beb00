/*
 * Builds update package lists from catalog analysis results, installed-device inventory and update
 * plugins, then filters those lists. GetPdkUpdates, GetIsvUpdates and GetHiddenUpdates configure
 * an UpdatesAnalyzer, and MapToTorritixUpdateComponentInfos turns the ComponentInfo results into
 * TorritixUpdatePackageInfo objects. Installed, inventoried components are diverted into the
 * config's Results as up-to-date instead of being returned. MapToIsvReportDevice matches each
 * inventory device against catalog components by component ID or PCI IDs. GetPluginUpdates drives
 * each plugin through a manifest request, file downloads and a file-info request. The static
 * _testDate set by the two public Get*Updates methods is read later by GetUpdateComponentInfo.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Torritix.Obviria.FrameworkCore.ApplicationModel;
using Torritix.Obviria.FrameworkCore.Utility;
using Torritix.Obviria.Logger;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Obviria.Update.Operations.Domain.LegacyRALTARIO.Common;
using Torritix.Obviria.Update.Operations.Domain.LegacyRALTARIO.UpdatesAnalyzer;
using Torritix.Obviria.Update.Operations.Domain.LegacyRALTARIO.UpdatesAnalyzer.UpdateObjects;
using Torritix.Obviria.Update.Operations.Domain.Models;
using Torritix.Obviria.Update.Plugin;
using Torritix.Obviria.Update.XmlModels;
using Serialize.Linq.Nodes;
using FrameworkConvertEx = Torritix.Obviria.FrameworkCore.ConvertEx;
using UserSettingsGeneral = Torritix.Obviria.UserSettings.Configuration.Settings.General;

namespace Torritix.Obviria.Update.Operations.Domain
{
    internal class Applicability
    {
        /// <summary>
        /// Maps each catalog component independently: any exception while mapping one component
        /// (bad GUID, unknown criticality, unparsable product ID, missing hash) is logged and only
        /// that component is dropped, so the result can be shorter than the input. When config is
        /// null, every successfully mapped component is returned.
        /// </summary>
        public static List<TorritixUpdatePackageInfo> MapToTorritixUpdateComponentInfos(List<ComponentInfo> catalogComponents, Uri baseLocationUri, LegacyRaltarioConfig config = null)
        {
            var updatePackages = new List<TorritixUpdatePackageInfo>();

            foreach (var componentInfo in catalogComponents)
            {
                try
                {
                    var softwareComponent = componentInfo.SoftwareComponent;

                    // Components without a SoftwareComponent are skipped silently, without a
                    // warning.
                    if (softwareComponent is null)
                    {
                        continue;
                    }

                    // A missing certifications element yields an empty list rather than null.
                    var certifications = GetIsvCertifications(softwareComponent.ISVCertifications);
                    // Null when the component has no dependency tree; GUID parsing failures inside
                    // throw and are caught below.
                    var dependency = MapToUpdateDependency(componentInfo.Dependency);
                    var componentType = ComponentType.Create(new ComponentTypeValue(softwareComponent.ComponentType.Value), softwareComponent.ComponentType.Display.Value);
                    var category = Category.Create(new CategoryValue(softwareComponent.Category.Value), softwareComponent.Category.Display.Value);
                    var isInventoryComponent = MapToIsInventoryComponent(componentInfo.SystemApplicability);

                    // new Guid throws FormatException for a non-GUID identifier, and the manifest
                    // URI is resolved relative to baseLocationUri, so a relative ManifestPath such
                    // as "a/b.xml" becomes base plus that path.
                    TorritixUpdatePackageInfo updatepackageInfo = new TorritixUpdatePackageInfo(new Guid(softwareComponent.Identifier),
                                                                                        softwareComponent.ReleaseID,
                                                                                        (string)softwareComponent.Name.Display,
                                                                                        softwareComponent.VendorVersion,
                                                                                        softwareComponent.TorritixVersion,
                                                                                        softwareComponent.ReleaseDate,
                                                                                        ParseEnum<Criticality>(softwareComponent.Criticality.Value),
                                                                                        componentType,
                                                                                        category,
                                                                                        isInventoryComponent,
                                                                                        componentInfo.IsIsvLocked,
                                                                                        new Uri(baseLocationUri, softwareComponent.ManifestPath),
                                                                                        softwareComponent.ManifestPath,
                                                                                        softwareComponent.Size,
                                                                                        MapHash(softwareComponent),
                                                                                        MapAlgorithm(softwareComponent),
                                                                                        (string)softwareComponent.Description.Display,
                                                                                        dependency,
                                                                                        componentInfo.HasDependency,
                                                                                        componentInfo.IsDependency,
                                                                                        componentInfo.IsDockUpdate,
                                                                                        componentInfo.RequiresRebootToContinue,
                                                                                        isv_ImportantInfoUrl: Uri.TryCreate(componentInfo.SoftwareComponent?.ImportantInfo?.Url, UriKind.Absolute, out var importantInfoUrl) ? importantInfoUrl : null,
                                                                                        isv_MatchedIcComponentId: softwareComponent.MatchedIcComponentId,
                                                                                        isv_InventoryVersion: softwareComponent.InventoryVersion,
                                                                                        isv_matchedSharedModules: softwareComponent?.SharedModules?.SharedModuleList
                                                                                                                          .Select(module => module.ModuleID.ToString())
                                                                                                                          .ToList(),
                                                                                        isvCertification: certifications,
                                                                                        pluginUniqueID: null,
                                                                                        requiresPowerAdapter: Updates.RequiresPowerAdapterFromComponentType(componentType));

                    // An installed component with a known inventory version counts as up to date:
                    // it is recorded in config.Results and kept out of the returned list. This
                    // split needs a config, so callers that pass none get every component back.
                    if (config is not null && softwareComponent.InventoryVersion is not null && softwareComponent.IsInstalled)
                    {
                        config.Results.AddUpToDateTorritixUpdatePackageInfo(updatepackageInfo);
                    }
                    else
                    {
                        updatePackages.Add(updatepackageInfo);
                    }
                }
                catch (Exception ex)
                {
                    _Logger.Warn("Unable to map ComponentInfo '" + componentInfo.Name + "' to TorritixUpdatePackageInfo", ex);
                }
            }

            return updatePackages;
        }

        /// <summary>
        /// Returns one report entry per inventory device that matches at least one catalog
        /// component; devices with no match are left out. A null inventory gives an empty list.
        /// </summary>
        public static List<IsvDevice> MapToIsvReportDevice(List<ComponentInfo> catalogComponents, Uri baseLocationUri, string appName, ProxyInfo proxyInfo, CancellationToken cancellationToken)
        {
            var reportDevices = new List<IsvDevice>();

            // Checked before the inventory read so a cancelled request does no inventory work.
            Updates.AbortIfCanceled(appName, cancellationToken);

            var inventory = InventoryDomain.GetInventory(appName, cancellationToken);
            if (inventory is null)
            {
                return reportDevices;
            }

            foreach (var inventoryDevice in inventory.DeviceList)
            {
                var availableUpdates = new List<TorritixUpdatePackageInfo>();
                // Holds the component ID of the last catalog component that matched this device,
                // so with several matches the report uses the final one.
                uint matchedIcComponentId = 0;

                foreach (var catalogComponent in catalogComponents)
                {
                    var isvDeviceComponentId = GetIsvDeviceComponentId(inventoryDevice, catalogComponent);
                    if (isvDeviceComponentId != 0)
                    {
                        // Writing MatchedIcComponentId onto the shared catalog component before
                        // conversion is what puts the matched ID into the package info; the value
                        // stays on that component for later devices and callers.
                        matchedIcComponentId = isvDeviceComponentId;
                        catalogComponent.SoftwareComponent.MatchedIcComponentId = matchedIcComponentId == 0 ? string.Empty : matchedIcComponentId.ToString();
                        // The conversion returns null when mapping throws, so the list can hold a
                        // null entry for a component that failed to map.
                        availableUpdates.Add(ConvertToTorritixUpdatePackageInfo(baseLocationUri, catalogComponent));
                    }
                }

                if (matchedIcComponentId == 0 && !(availableUpdates?.Any() == true))
                {
                    continue;
                }

                // The driver version comes from the device's first application entry, or is empty
                // when it has none.
                var inventoryApplication = inventoryDevice.Application.FirstOrDefault();
                var isvDriver = new IsvDriver(inventoryDevice.Description, inventoryApplication == null ? string.Empty : inventoryApplication.Version);
                reportDevices.Add(new IsvDevice(matchedIcComponentId, inventoryDevice.Description, isvDriver, availableUpdates.ToArray(), "", ""));
            }

            return reportDevices;
        }

        /// <summary>
        /// _testDate stays set after this call, so a later call without a date resets it to default
        /// and the analyzer then uses its own current date.
        /// </summary>
        public static List<ComponentInfo> GetPdkUpdates(LegacyRaltarioConfig config, DateTime testDate = default)
        {
            // This allows us to write unit/integration tests for the data/business logic, where a replacement date can be provided.
            _testDate = testDate;

            // When a custom PDK catalog is in use, the analysis is run as the ISV catalog type;
            // otherwise the PDK type is used.
            config.CatalogType = ApplicabilityConfig.IsCustomPdkCatalog(ClientCatalogType.Pdk)
                                     ? ClientCatalogType.Isv
                                     : ClientCatalogType.Pdk;

            return GetUpdateComponentInfo(config);
        }

        public static List<ComponentInfo> GetIsvUpdates(LegacyRaltarioConfig config, DateTime testDate = default)
        {
            // This allows us to write unit/integration tests for the data/business logic, where a replacement date can be provided.
            _testDate = testDate;

            config.CatalogType = ClientCatalogType.Isv;

            return GetUpdateComponentInfo(config);
        }

        /// <summary>
        /// Per plugin: get a manifest, download each requested item into the plugin download
        /// folder, report results back to the plugin, then ask for file info and turn each request
        /// group into a package. Each plugin's ComponentRequestInfo is returned keyed by plugin
        /// UniqueID, and a later plugin with the same ID replaces the earlier entry.
        /// </summary>
        public static List<TorritixUpdatePackageInfo> GetPluginUpdates(PluginManager globalPluginManager, PluginManager localPluginManager, string appName, ProxyInfo proxyInfo, CancellationToken cancellationToken, out Dictionary<Guid, ComponentRequestInfo> pluginRequestInfo)
        {
            if (globalPluginManager is null)
            {
                throw new ArgumentNullException("global plugin manager is null.");
            }

            pluginRequestInfo = new Dictionary<Guid, ComponentRequestInfo>();
            var updates = new List<TorritixUpdatePackageInfo>();

            Updates.AbortIfCanceled(appName, cancellationToken);

            // Global plugins come first, then local ones, so that is the processing order.
            var plugins = localPluginManager is null
                ? globalPluginManager.PluginHoodList
                : globalPluginManager.PluginHoodList.Concat(localPluginManager.PluginHoodList);

            if (plugins is null || !plugins.Any())
            {
                _Logger.Info("No plugins found to process.");
                return updates;
            }

            foreach (var pluginHood in plugins)
            {
                // Called outside the per-plugin try, so whatever it raises on cancellation leaves
                // the method instead of being logged and skipped.
                Updates.AbortIfCanceled(appName, cancellationToken);
                try
                {
                    _Logger.Info("Getting Manifest Info from " + pluginHood.Plugin.DisplayName);
                    var requestProgressInfo = new MarshalProgress<Torritix.Obviria.Update.Custom.RequestProgressInfo>();
                    // .Result blocks until the plugin call finishes; a fault arrives wrapped in
                    // AggregateException and is handled by the per-plugin catch.
                    var manifestRequestInfo = pluginHood.Plugin.GetManifestInfoAsync(requestProgressInfo, cancellationToken).Result;
                    if (manifestRequestInfo is null)
                    {
                        _Logger.Warn("Unable to get Manifest Info from " + pluginHood.Plugin.DisplayName);
                        continue;
                    }

                    // isSet tells whether the path came from settings; only that path is secured,
                    // while a default path is just created when missing.
                    var pluginDownloadPath = UserSettingsGeneral.ServiceUniquePluginDownloadPath(out var isSet);

                    if (isSet)
                    {
                        var secured = SecureFileUtility.SecureDirectoryTree(new DirectoryInfo(pluginDownloadPath), includeShow: true);
                        SecureFileUtility.ReportSecureDirectoryTreeResults(_Logger, pluginDownloadPath);

                        // Without a secured folder the plugin is skipped entirely, so none of its
                        // items are downloaded.
                        if (!secured)
                        {
                            _Logger.Error("The plugin download directory could not be secured, so the download was canceled");
                            continue;
                        }
                    }
                    else
                    {
                        if (!Directory.Exists(pluginDownloadPath))
                        {
                            Directory.CreateDirectory(pluginDownloadPath);
                        }
                    }

                    var responseItemInfoList = new List<Torritix.Obviria.Update.Custom.ResponseItemInfo>();
                    foreach (var requestItemInfo in manifestRequestInfo.RequestItemList)
                    {
                        try
                        {
                            // Defaults to Cancel, so an item that fails validation, the path check
                            // or the download is still reported to the plugin, with the Cancel
                            // state.
                            var responseState = Torritix.Obviria.Update.Custom.ResponseState.Cancel;
                            // The checks short-circuit in order: the item must be valid for the
                            // plugin context, its target path must pass the canonical-path check
                            // against the download folder, and only then is the file downloaded.
                            if (RequestItemInfoEx.IsValid(requestItemInfo, pluginHood.PluginContext) &&
                                Updates.CheckPathIsCanonicalized(pluginDownloadPath, requestItemInfo.FilePathName) &&
#pragma warning disable CA1508 // Avoid dead conditional code - CA1508 incorrectly flags cancellationToken as effectively always false     
                                RemoteFile.Download(appName, requestItemInfo.RequestUri, requestItemInfo.FilePathName, proxyInfo, cancellationToken))
#pragma warning restore CA1508
                            {
                                responseState = Torritix.Obviria.Update.Custom.ResponseState.Success;
                            }

                            var responseItemInfo = RequestItemInfoEx.ToResponseItemInfoWithValidation(requestItemInfo, pluginHood.PluginContext, responseState);

                            responseItemInfoList.Add(responseItemInfo);
                            _Logger.Info("Added manifest item " + responseItemInfo.FilePathName);

                            // Tells the plugin about each item as it is handled, during the
                            // Downloading stage.
                            pluginHood.PluginContext.OnStateChanged(new Torritix.Obviria.Update.Custom.StateChangedEventArgs(Torritix.Obviria.Update.Custom.HostStage.Downloading, responseItemInfo));
                        }
                        catch (RemoteDownloadException)
                        {
                            // Rethrowing stops the remaining items of this plugin; the outer catch
                            // then logs it and moves on to the next plugin.
                            throw;
                        }
                        catch (Exception ex)
                        {
                            // Other item errors log only the stack trace and continue with the
                            // next item, so that item gets no response entry.
                            _Logger.Error(ex.StackTrace);
                        }
                    }

                    requestProgressInfo = new MarshalProgress<Torritix.Obviria.Update.Custom.RequestProgressInfo>();
                    _Logger.Info("Retrieving files for plugin updates.");
                    // The plugin receives the full response list, including cancelled items, and
                    // answers with the files it wants installed.
                    var fileRequestInfo = pluginHood.Plugin.GetFileInfoAsync(new Torritix.Obviria.Update.Custom.ResponseInfo(responseItemInfoList.AsReadOnly()), requestProgressInfo, cancellationToken).Result;
                    var componentRequestInfo = fileRequestInfo?.ToComponentRequestInfo();
                    if (componentRequestInfo is null)
                    {
                        _Logger.Warn("Plugin '" + pluginHood.Plugin.DisplayName + "' did not return any file Information, skipping further processing");
                        continue;
                    }

                    // Each request group becomes an installable package carrying the plugin's
                    // UniqueID. It has no manifest URI, no hash and no dependencies, and its
                    // algorithm is set to MD5.
                    foreach (var item in componentRequestInfo.RequestGroupList)
                    {
                        var downloadPath = string.Empty;
                        var releaseId = GetReleaseId(item);
                        updates.Add(new TorritixUpdatePackageInfo(item.UniqueID,
                                                              releaseId,
                                                              item.Name,
                                                              item.VendorVersion?.ToString() ?? string.Empty,
                                                              downloadPath,
                                                              item.ReleaseDate.ToShortDateString(),
                                                              item.Criticality,
                                                              item.ComponentType,
                                                              item.Category,
                                                              installableComponent: true,
                                                              isIsvLocked: false,
                                                              null,
                                                              string.Empty,
                                                              item.FileSize,
                                                              string.Empty,
                                                              HashAlgorithm.MD5,
                                                              item.Description,
                                                              null,
                                                              false,
                                                              false,
                                                              false,
                                                              false,
                                                              isv_ImportantInfoUrl: item.ImportantInfoUrl,
                                                              isv_MatchedIcComponentId: null,
                                                              isv_InventoryVersion: null,
                                                              isv_matchedSharedModules: null,
                                                              isvCertification: null,
                                                              pluginUniqueID: pluginHood.Plugin.UniqueID,
                                                              requiresPowerAdapter: false));

                        _Logger.Debug($@"Added plugin update to the result with ReleaseID: {releaseId ?? string.Empty}, PluginID:{pluginHood.Plugin.UniqueID}, Name: {item.Name ?? string.Empty}, Version:{item.VendorVersion?.ToString() ?? string.Empty},  UniqueID: {item.UniqueID}, 
                                            Size:{item.FileSize}, ReleaseDate:{item.ReleaseDate} , Category: {item.Category.Name ?? string.Empty}, ComponentType: {item.ComponentType.Name ?? string.Empty}, Criticality:{item.Criticality}");
                    }

                    // Stored only after all groups were mapped, so a plugin that failed part way
                    // leaves no entry here.
                    pluginRequestInfo[pluginHood.Plugin.UniqueID] = componentRequestInfo;
                }
                catch (Exception ex)
                {
                    _Logger.Error("Error processing '" + pluginHood.Plugin?.DisplayName + "'");
                    _Logger.Error(ex.StackTrace);
                }
            }

            return updates;
        }

        private static string GetReleaseId(ComponentRequestGroupInfo item)
        {
            // Blank or whitespace release IDs are replaced by a generated one, so every plugin
            // package gets a non-empty ID.
            return string.IsNullOrWhiteSpace(item.ReleaseId) ? GenerateMockReleaseId(item) : item.ReleaseId;
        }

        /// <summary>
        /// Derives a stable ID from description plus version, so the same update gets the same ID
        /// across runs. With no description and no version, the hashed text is "Update Item0.0".
        /// </summary>
        private static string GenerateMockReleaseId(ComponentRequestGroupInfo item)
        {
            _Logger.Debug("No update identifier specified.");
            var name = item.Description;
            if (string.IsNullOrWhiteSpace(name))
            {
                name = "Update Item";
            }

            var version = item.VendorVersion?.ToString();
            if (string.IsNullOrWhiteSpace(version))
            {
                version = "0.0";
            }

            _Logger.Debug("Generating temporary identifier for " + name + " " + version);
            // Generate a 160-bit "unique" package identifier based on the name and version of the update.
            using var sha1 = new SHA1CryptoServiceProvider();
            // SHA-1 gives 20 bytes, which hex-encode to 40 characters, upper-cased here. Name and
            // version are joined with no separator, so "App1"+"2.0" and "App"+"12.0" hash the same
            // text.
            var generatedReleaseId = FrameworkConvertEx.HexStringEncode(sha1.ComputeHash(Encoding.UTF8.GetBytes(name + version))).ToUpperInvariant();
            _Logger.Debug("Created temporary identifier: " + generatedReleaseId);

            return generatedReleaseId;
        }

        /// <summary>
        /// Runs the analyzer with only the inventory and precedence catalog under the hidden-list
        /// flag, then maps the results with config. Installed, inventoried hidden updates therefore
        /// land in config.Results rather than in the returned list.
        /// </summary>
        public static List<TorritixUpdatePackageInfo> GetHiddenUpdates(LegacyRaltarioConfig config)
        {
            var hiddenUpdatesAnalyzer = new UpdatesAnalyzer(config.InventoryFilePath,
                                                            string.Empty,
                                                            string.Empty,
                                                            config.PrecedenceCatalogFilePath,
                                                            PrecedenceFlags.Hiddenlist,
                                                            ClientCatalogType.Pdk,
                                                            config.Results,
                                                            null,
                                                            string.Empty,
                                                            0,
                                                            false,
                                                            null);

            return MapToTorritixUpdateComponentInfos(hiddenUpdatesAnalyzer.GetHiddenApplicableUpdates(), config.BaseLocationUri, config);
        }

        /// <summary>
        /// Updates with dependencies always pass, whatever the filter says; only independent
        /// updates are tested. A null filter returns the input list itself, not a copy.
        /// </summary>
        public static List<TorritixUpdatePackageInfo> ApplyFilter(List<TorritixUpdatePackageInfo> systemUpdates, ExpressionNode filterRequest)
        {
            if (systemUpdates is null)
            {
                throw new ArgumentNullException(nameof(systemUpdates), "Cannot ApplyFilter to null systemUpdates list");
            }

            if (filterRequest is null)
            {
                return systemUpdates;
            }

            var independentUpdates = systemUpdates.Where(update => update.Dependencies is null).ToList();

            // Rebuilds the serialized expression tree as a predicate over SoftwareComponentFilter
            // and compiles it once for the whole list.
            Expression<Predicate<SoftwareComponentFilter>> filterExpression =
                filterRequest.ToExpression<Predicate<SoftwareComponentFilter>>();

            var filter = filterExpression.Compile();

            var filteredIndependentUpdates = independentUpdates
                .Where(update => filter(new SoftwareComponentFilter(update)));

            var dependentUpdates = systemUpdates.Where(update => update.Dependencies is not null);

            // Union keeps the filtered independent updates first, then the dependent ones, and
            // drops duplicate entries. Example: A and B independent, C dependent, filter matches A
            // only, result [A, C].
            return filteredIndependentUpdates.Union(dependentUpdates).ToList();
        }

        /// <summary>
        /// Returns the same list instance when nothing is ISV-locked, otherwise a new list without
        /// the locked updates.
        /// </summary>
        public static List<TorritixUpdatePackageInfo> RemoveIsvLocks(List<TorritixUpdatePackageInfo> systemUpdates)
        {
            // Get all the components that have ISV locking.
            Expression<Predicate<SoftwareComponentFilter>> isvLockedComponentFilter = component => component.IsIsvLocked;
            var isvLockedFilter = isvLockedComponentFilter.Compile();

            // Deferred query: it is evaluated once by Count() and again by Except.
            var isvLockedComponents = systemUpdates
                .Where(update => isvLockedFilter(new SoftwareComponentFilter(update)));

            if (isvLockedComponents is not null && isvLockedComponents.Count() > 0)
            {
                // Except is a set operation, so duplicate entries among the remaining updates are
                // also collapsed.
                return systemUpdates.Except(isvLockedComponents).ToList();
            }

            return systemUpdates;
        }

        /// <summary>
        /// All analyzer inputs come from config, including the catalog type set by the caller just
        /// before.
        /// </summary>
        private static List<ComponentInfo> GetUpdateComponentInfo(LegacyRaltarioConfig config)
        {
            var analyzer = new UpdatesAnalyzer(config.InventoryFilePath,
                                               config.PdkCatalogFilePath,
                                               config.IsvCatalogFilePath,
                                               config.PrecedenceCatalogFilePath,
                                               config.PrecedenceFlags,
                                               config.CatalogType,
                                               config.Results,
                                               config.IgnoredComponentIds,
                                               config.SingleUpdateId,
                                               config.InstallDelayInDays,
                                               config.IsCustomListsIgnored,
                                               config.SelectedCatalog);
            // A default _testDate means no override, so the analyzer works out the date itself.
            return _testDate != default ? analyzer.DetermineUpdates(_testDate) : analyzer.DetermineUpdates();
        }

        /// <summary>
        /// Returns 0 for no match, which callers treat as "not supported". Component devices match
        /// on their numeric ID as a string, and PCI devices match through their IDs.
        /// </summary>
        private static uint GetIsvDeviceComponentId(InventoryDevice inventoryDevice, ComponentInfo catalogComponent)
        {
            var catalogDevices = catalogComponent.SoftwareComponent.SupportedDevices.Devices;

            if (inventoryDevice is InventoryComponentDevice component && catalogDevices.Select(device => device.ComponentID).Contains(component.ComponentId.ToString()))
            {
                return component.ComponentId;
            }

            if (inventoryDevice is InventoryPciDevice pci)
            {
                var inventoryMatchingComponent = GetPciDeviceFromCatalog(catalogComponent, pci);

                if (inventoryMatchingComponent is not null)
                {
                    // uint.Parse throws when the catalog ComponentID is not a number, and
                    // MapToIsvReportDevice has no catch for it.
                    return uint.Parse(inventoryMatchingComponent.ComponentID);
                }
            }

            return 0;
        }

        /// <summary>
        /// Returns the first supported device that has a PCI entry matching the inventory device,
        /// or null. Example: inventory vendor "10ab", device "12cd", sub-device "0001" matches
        /// catalog "10AB"/"12CD" with SubDeviceID "*".
        /// </summary>
        private static ComponentDevice GetPciDeviceFromCatalog(ComponentInfo catalogComponent, InventoryPciDevice inventoryPciInfo)
        {
            foreach (var device in catalogComponent.SoftwareComponent.SupportedDevices.Devices)
            {
                foreach (var catalogPciInfo in device.PCI)
                {
                    // Vendor and device IDs are required: a blank inventory value never matches,
                    // and comparison ignores case using the current culture.
                    if (string.IsNullOrWhiteSpace(inventoryPciInfo.DeviceId) ||
                        !string.Equals(inventoryPciInfo.DeviceId, catalogPciInfo.DeviceID, StringComparison.CurrentCultureIgnoreCase) ||
                        string.IsNullOrWhiteSpace(inventoryPciInfo.VendorId) ||
                        !string.Equals(inventoryPciInfo.VendorId, catalogPciInfo.VendorID, StringComparison.CurrentCultureIgnoreCase))
                    {
                        continue;
                    }

                    // A blank or "*" catalog sub-device ID is a wildcard; any other value must
                    // match the inventory value.
                    if (!string.IsNullOrWhiteSpace(catalogPciInfo.SubDeviceID) &&
                        catalogPciInfo.SubDeviceID != "*" &&
                        !string.Equals(inventoryPciInfo.SubDeviceId, catalogPciInfo.SubDeviceID, StringComparison.CurrentCultureIgnoreCase))
                    {
                        continue;
                    }

                    // Sub-vendor follows the same wildcard rule as sub-device.
                    if (!string.IsNullOrWhiteSpace(catalogPciInfo.SubVendorID) &&
                        catalogPciInfo.SubVendorID != "*" &&
                        !string.Equals(inventoryPciInfo.SubVendorId, catalogPciInfo.SubVendorID, StringComparison.CurrentCultureIgnoreCase))
                    {
                        continue;
                    }

                    return device;
                }
            }

            return null;
        }

        private static List<ISVCertification> GetIsvCertifications(ComponentISVCertifications componentIsvCertifications)
        {
            if (componentIsvCertifications is not null)
            {
                return MapToIsvCertification(componentIsvCertifications.ISVCertificationList);
            }
            else
            {
                return new List<ISVCertification>();
            }
        }

        /// <summary>
        /// Maps without a config, so installed components are not diverted. The result is null when
        /// mapping the single component throws.
        /// </summary>
        private static TorritixUpdatePackageInfo ConvertToTorritixUpdatePackageInfo(Uri baseLocationUri, ComponentInfo catalogComponent)
        {
            return MapToTorritixUpdateComponentInfos(new List<ComponentInfo> { catalogComponent }, baseLocationUri).FirstOrDefault();
        }

        /// <summary>
        /// Each certification keeps its vendor display name and its mapped product list; a null
        /// product list throws inside the caller's try.
        /// </summary>
        private static List<ISVCertification> MapToIsvCertification(List<Certification> legacyCertifications)
        {
            return legacyCertifications.Select(cert => new { cert, name = cert.ISVInfo.Name.Display.Value })
                .Select(cert => new
                {
                    cert.name,
                    products = MapToIsvProduct(cert.cert.ISVInfo.ISVProductList)
                })
                .Select(cert => new ISVCertification(cert.name, cert.products)).ToList();
        }

        /// <summary>
        /// The UpdateDependency arguments are children, parents, then root components, all parsed
        /// as GUIDs; a malformed ID throws FormatException.
        /// </summary>
        private static UpdateDependency MapToUpdateDependency(DependencyTreeNode legacyDependencies)
        {
            if (legacyDependencies is null)
            {
                return null;
            }

            var composedBy = legacyDependencies.RootComponentNode.Select(root => Guid.Parse(root.ComponentID)).ToList();
            var parentDependencies = legacyDependencies.ParentDependencyComponent.Select(parent => Guid.Parse(parent.ComponentID)).ToList();
            return new UpdateDependency(
                legacyDependencies.ChildDependencyComponents.Select(child => Guid.Parse(child.ComponentID)).ToList(),
                parentDependencies,
                composedBy);
        }

        private static List<ISVProduct> MapToIsvProduct(List<XmlModels.ISVProduct> legacyIsvProduct)
        {
            // uint.Parse and bool.Parse throw on bad product IDs or AllVersions text, which drops
            // the whole component in the caller.
            return legacyIsvProduct.Select(product => new ISVProduct(uint.Parse(product.ProductID), product.Display.Value, bool.Parse(product.AllVersions), product.Version)).ToList();
        }

        /// <summary>
        /// Picks the hash entry whose algorithm name sorts last, the same entry MapAlgorithm picks.
        /// With "MD5" and "SHA256" entries, "SHA256" wins. With no entries the legacy MD5 value is
        /// used.
        /// </summary>
        private static string MapHash(SoftwareComponent softwareComponent)
        {
            var certHash = softwareComponent?.Cryptography?.Hashes?.OrderByDescending(item => item.Algorithm)?.FirstOrDefault();
            return certHash is not null ? certHash.Hash : softwareComponent?.Md5HashValue;
        }

        private static HashAlgorithm MapAlgorithm(SoftwareComponent softwareComponent)
        {
            var certifiedHash = softwareComponent?.Cryptography?.Hashes?.OrderByDescending(item => item.Algorithm)?.FirstOrDefault();
            // The algorithm name is parsed case-insensitively. A name that is not a HashAlgorithm
            // member falls through to the MD5 check.
            if (certifiedHash is not null && Enum.TryParse<HashAlgorithm>(certifiedHash.Algorithm, true, out var hashAlgorithm))
            {
                return hashAlgorithm;
            }
            else if (!string.IsNullOrWhiteSpace(softwareComponent?.Md5HashValue))
            {
                return HashAlgorithm.MD5;
            }
            else
            {
                // Thrown when there is neither a usable certified hash nor an MD5 value; the
                // caller logs it and drops the component.
                throw new InvalidEnumArgumentException();
            }
        }

        private static bool MapToIsInventoryComponent(SystemApplicabilityType catalogComponentSystemApplicability)
        {
            return catalogComponentSystemApplicability is SystemApplicabilityType.Inventory;
        }

        /// <summary>
        /// Enum.Parse here is case-sensitive, accepts numeric strings, and throws on unknown names.
        /// </summary>
        private static T ParseEnum<T>(string value)
        {
            return (T)Enum.Parse(typeof(T), value);
        }

        private static readonly ILog _Logger = LogManager.GetLogger(typeof(Applicability));
        /// <summary>
        /// Static, so one value is shared by every caller in the process until the next Get*Updates
        /// call replaces it.
        /// </summary>
        private static DateTime _testDate = default;
    }
}
