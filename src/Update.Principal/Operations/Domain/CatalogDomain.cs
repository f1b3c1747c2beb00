/*
 * Finds, downloads, verifies and unpacks XML update catalogs into the temp folder and turns them
 * into catalog objects for the scan. GetSystemCatalogInfo is the main path: it tries an overridden
 * path, or otherwise up to five custom paths from settings, each through TryGetCatalogPath. That
 * helper downloads remote files and extracts CAB archives, and each loaded manifest is then
 * checked for a usable base location, an inventory component and the requested system ID. If no
 * such catalog fits and the default source is enabled, the online index catalog is fetched and
 * searched for the system's group manifest, and the matching system catalog is downloaded,
 * signature-checked and extracted; index and system XML files are reused while younger than the
 * cache timeout. Failures are mostly recorded on the shared results object as auxiliary scan
 * flags, failed-catalog entries and diagnostic messages, and separate helpers fetch the ISV and
 * precedence catalogs to fixed temp paths.
 */
using Torritix.Obviria.FrameworkCore.Xml;
using Torritix.Obviria.Logger;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Obviria.ServiceShell.Logger;
using Torritix.Obviria.Update.Operations.Domain.LegacyRALTARIO.Common;
using Torritix.Obviria.Update.Operations.Domain.LegacyRALTARIO.UpdatesAnalyzer;
using Torritix.Obviria.Update.Operations.Domain.Models;
using Torritix.Obviria.Update.Verification;
using Torritix.Obviria.Update.XmlModels;
using Torritix.Obviria.UserSettings.Configuration;
using Torritix.Obviria.Verification;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Xml.Linq;

namespace Torritix.Obviria.Update.Operations.Domain
{
    using FrameworkCore.Utility;
    using static ExtendedApplicableUpdatesData;

    /// <summary>
    /// Holds only static members; the one piece of mutable state besides the MD5 probe cache is
    /// IsCatalogRegistrySettingCustom, which GetSystemCatalogInfo overwrites on every call.
    /// </summary>
    public class CatalogDomain
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(CatalogDomain));

        /// <summary>
        /// Matched with ordinal, case-sensitive Equals against inventoryCollectorType attribute
        /// values and InventoryCollectorType properties; any other spelling matches neither
        /// constant.
        /// </summary>
        private const string COMPACT = "COMPACT";
        private const string COMPREHENSIVE = "COMPREHENSIVE";
        /// <summary>
        /// Compared against hash algorithm names in CheckCatalogForSystem to tell MD5-only
        /// components from components carrying a stronger hash.
        /// </summary>
        private const string MD5_STRING = "MD5";

        /// <summary>
        /// Stays null until IsMd5Supported first runs, then holds the probe result for the rest of
        /// the process.
        /// </summary>
        private static bool? _Md5Supported = null;
        /// <summary>
        /// Reset to false at the start of each GetSystemCatalogInfo call and set true only when an
        /// overridden or custom catalog is returned, so after a call it tells whether that call's
        /// result came from settings rather than the online catalog.
        /// </summary>
        public static bool IsCatalogRegistrySettingCustom { get; private set; }

        /// <summary>
        /// Generates an IndexCatalog XML document by downloading it from the remote site and extracting the compressed document.
        /// </summary>
        /// <param name="appName">A name that indicates the source of the audit request for diagnostic purposes</param>
        /// <param name="proxyInfo">The proxy information</param>
        /// <param name="cancellationToken">The cancellation token</param>
        /// <returns>
        /// On success the path of the local index catalog XML file after it has been downloaded and extracted,
        /// or of a previously downloaded file that is not stale (younger than CacheTimeoutPeriod); otherwise an empty string.
        /// </returns>
        public static string GetIndexCatalog(ExtendedApplicableUpdatesData results, string appName, ProxyInfo proxyInfo, CancellationToken cancellationToken)
        {
            Updates.AbortIfCanceled(appName, cancellationToken);

            _Logger.Debug("Getting Index Catalog");

            // Both names are fixed, so every download overwrites the same CAB and XML, and the
            // XML's last write time doubles as the cache timestamp checked below.
            string localArchivePath = Path.GetFullPath(Path.Combine(FilePathUtility.TempPath, "CatalogIndexPC.cab"));
            string localIndexCatalogXml = Path.GetFullPath(Path.Combine(FilePathUtility.TempPath, "CatalogIndexPC.xml"));

            // Do NOT download if the file exists and is not stale
            if (File.Exists(localIndexCatalogXml))
            {
                // Local clock times on both sides; for example, with a CacheTimeoutPeriod of one
                // hour a file written 40 minutes ago is returned as is, while one written 2 hours
                // ago falls through to a fresh download.
                TimeSpan age = DateTime.Now - File.GetLastWriteTime(localIndexCatalogXml);
                if (age < ServiceCfg.Applicability.CacheTimeoutPeriod)
                {
                    _Logger.Debug($"Using the existing index catalog, age = {age}");
                    return localIndexCatalogXml;
                }
                _Logger.Debug($"The existing index catalog has expired, age = {age}");
            }

            string[] locations;
            // When CompareBaseDownloadLocation returns true a second folder URL is kept as a
            // fallback after the primary catalog folder; otherwise only the primary is tried.
            if (RemoteFile.CompareBaseDownloadLocation())
            {
                locations = new [] {PdkCatalog.CatalogFolderUrl, PdkCatalog.CpgAkamaiFolderUrl};
            }
            else
            {
                locations = new [] { PdkCatalog.CatalogFolderUrl};
            }

            foreach (string baseLocation in locations)
            {
                // The file name is appended as plain text, so each folder URL must already end
                // with a separator.
                Uri remoteIndexCatalogUri = new Uri(baseLocation + "CatalogIndexPC.cab");
                _Logger.Debug($"Attempting index catalog location = {remoteIndexCatalogUri}");
                // The first location whose download, signature check and extraction all succeed
                // wins and later locations are not contacted.
                if (DownloadVerifyAndExtractCab(results, appName, remoteIndexCatalogUri, true, localArchivePath, localIndexCatalogXml, proxyInfo, cancellationToken))
                {
                    // A failed attempt at an earlier location in this loop may have set these
                    // flags; clearing them here stops a fallback success from still being reported
                    // as an index catalog failure.
                    results.ClearScanAuxiliaryFlags(AuxiliaryScanCodes.CATALOG_INDEX_DOWNLOAD | AuxiliaryScanCodes.CATALOG_READ);
                    return localIndexCatalogXml;
                }
            }

            _Logger.Warn($"Unable to download, verify, or extract the index catalog.");
            // Only the file name is recorded as failed, not the URLs that were attempted, since
            // every location shares the same name.
            results.AddFailedCatalog("CatalogIndexPC.cab");
            return string.Empty;
        }

        /// <summary>
        /// Parses the index catalog XML into a PdkCatalog. It reads the root's base location and
        /// protocols, gathers every Model systemID from all GroupManifest elements, and, when
        /// systemId is given, takes the manifest path and collector type from the group that lists
        /// it. It then copies version, path, size and hashes from the first InventoryComponent of a
        /// wanted collector type. Returns null when the system ID is absent or on any parse or read
        /// exception; a missing required attribute makes First() throw into that catch.
        /// </summary>
        public static PdkCatalog GetCatalogInformationFromIndexCatalog(ExtendedApplicableUpdatesData results, string indexCatalog, string appName, CancellationToken cancellationToken, string systemId)
        {
            PdkCatalog systemCatalog = new PdkCatalog();

            Updates.AbortIfCanceled(appName, cancellationToken);

            // Declared outside the try so the finally block can dispose it even when
            // XDocument.Load throws.
            TolerantXmlTextReader reader = null;
            try
            {
                bool compactInventoryCollector = false, comprehensiveInventoryCollector = false;

                reader = TolerantXmlTextReader.Create(indexCatalog);
                var doc = XDocument.Load(reader);

                // Base location is the root of the download location, such as https://downloads.torritix.com
                string baseLocation = doc.Elements().Attributes("baseLocation").First().Value;
                // Whichever branch runs, BaseLocation ends up equal to
                // RemoteFile.baseDownloadLocation: a differing index value is replaced by the
                // configured one, and an equal value is the same string.
                if (!RemoteFile.baseDownloadLocation.Equals(baseLocation))
                {
                    systemCatalog.BaseLocation = RemoteFile.baseDownloadLocation;
                }
                else
                {
                    systemCatalog.BaseLocation = baseLocation;
                }


                // An attribute that is present but empty falls back to the default protocol for
                // the chosen base location; a missing attribute throws from First() and ends in
                // the catch below.
                systemCatalog.BaseLocationProtocols = doc.Elements().Attributes("baseLocationAccessProtocols").First().Value;

                if (string.IsNullOrEmpty(systemCatalog.BaseLocationProtocols))
                {
                    systemCatalog.BaseLocationProtocols = RemoteFile.GetDefaultProtocol(systemCatalog.BaseLocation);
                }

                // Check if the local system ID exists within the index catalog
                foreach (XElement groupManifest in doc.Elements().Elements().Where(manifest => manifest.Name.LocalName.Equals("GroupManifest")))
                {
                    // Walks GroupManifest, then any child, then Brand, then Model; the result is
                    // materialized with ToList because it is enumerated twice, once for the ID
                    // list and once for the match loop.
                    var motherboards = groupManifest.Elements().Elements().Where(brand => "Brand".Equals(brand.Name.LocalName.ToString())).Elements()
                        .Where(model => "Model".Equals(model.Name.LocalName.ToString())).ToList();
                    var systemIds = motherboards.Attributes("systemID").Select(x => x.Value);
                    // SystemIds is created on first use and gathers IDs from every group manifest,
                    // duplicates included, whether or not a systemId was requested.
                    if (systemCatalog.SystemIds == null)
                        systemCatalog.SystemIds = new List<string>();
                    systemCatalog.SystemIds.AddRange(systemIds);

                    // With no systemId no group manifest is chosen, so Path stays empty and only
                    // the compact inventory component is selected further down.
                    if (!string.IsNullOrEmpty(systemId))
                    {
                        // Identify the two types of ManifestInformation elements, Compact and Comprehensive
                        foreach (XElement model in motherboards)
                        {
                            var checkSystemID = model.Attributes("systemID").First().Value;
                            if (systemId.Equals(checkSystemID))
                            {
                                // Only the first ManifestInformation child's
                                // inventoryCollectorType is read; a value other than the two
                                // constants sets neither flag.
                                if (groupManifest.Elements().Where(indexXml => "ManifestInformation".Equals(indexXml.Name.LocalName.ToString())).Attributes("inventoryCollectorType").First().Value.Equals(COMPACT))
                                    compactInventoryCollector = true;
                                if (groupManifest.Elements().Where(indexXml => "ManifestInformation".Equals(indexXml.Name.LocalName.ToString())).Attributes("inventoryCollectorType").First().Value.Equals(COMPREHENSIVE))
                                    comprehensiveInventoryCollector = true;

                                // The break ends only the scan of this group's models; the outer
                                // loop goes on, so a later group listing the same ID overwrites
                                // Path and may set the other collector flag as well, leaving both
                                // true.
                                systemCatalog.Path = groupManifest.Elements().Where(indexXml => "ManifestInformation".Equals(indexXml.Name.LocalName.ToString())).Attributes("path").First().Value;

                                break;
                            }
                        }
                    }
                }

                // A requested systemId that no group listed makes the whole call return null,
                // discarding the collected SystemIds, and marks a catalog location issue.
                if (!string.IsNullOrEmpty(systemId))
                {
                    if (string.IsNullOrEmpty(systemCatalog.Path))
                    {
                        _Logger.Debug($"System ID ('{systemId}') was not found in the index catalog.");
                        results.SetScanAuxiliaryFlags(AuxiliaryScanCodes.SYSTEM_CATALOG_LOCATION_ISSUE);
                        return null;
                    }
                }
                else
                {
                    // Without a systemId the compact collector is assumed, so a default inventory
                    // component is still picked.
                    compactInventoryCollector = true;
                }


                // Only the first component of a wanted type is used because of the break below;
                // for example, with just the compact flag set and components COMPREHENSIVE then
                // COMPACT, the second is taken.
                foreach (XElement inventoryComponent in doc.Elements().Elements().Where(components => components.Name.LocalName.Equals("InventoryComponent")))
                {
                    string value = inventoryComponent.Attributes("inventoryCollectorType").First().Value;
                    if ((compactInventoryCollector && value.Equals(COMPACT)) || (comprehensiveInventoryCollector && value.Equals(COMPREHENSIVE)))
                    {
                        // A missing or unparsable vendorVersion leaves version null, and that null
                        // is stored on the catalog.
                        Version.TryParse(inventoryComponent.Attributes("vendorVersion").First().Value, out Version version);
                        systemCatalog.Version = version;

                        systemCatalog.InventoryAppPath = inventoryComponent.Attributes("path").First().Value;

                        // The size attribute is optional; when it is absent or not a whole number,
                        // Size keeps its default.
                        string sizeText = inventoryComponent.Attributes("size").FirstOrDefault()?.Value;

                        if (!string.IsNullOrEmpty(sizeText) && long.TryParse(sizeText, out long size))
                        {
                            systemCatalog.Size = size;
                        }

                        // Hash entries are the grandchildren of the component, taken only under
                        // children that have child elements and only when they carry attributes;
                        // such an element without an algorithm attribute throws on .Value and
                        // sends the whole parse to the catch.
                        var cryptographyList = inventoryComponent.Elements().Where(x => x.HasElements).Elements().Where(x => x.HasAttributes);

                        bool md5Supported = IsMd5Supported();

                        foreach (XElement cryptography in cryptographyList)
                        {
                            // Algorithm names must parse to a HashType member, and unknown names
                            // are skipped; MD5 is kept only when the runtime can create it, and a
                            // repeated algorithm overwrites the earlier value.
                            if (Enum.TryParse(cryptography.Attribute("algorithm").Value, out HashType hashType) && (hashType != HashType.MD5 || md5Supported))
                            {
                                systemCatalog.HashDictionary[hashType] = cryptography.Value;
                            }
                        }
                        break;
                    }
                }
            }
            catch (Exception exc)
            {
                // Any failure while reading or parsing records the index file path as failed,
                // flags CATALOG_READ and adds the exception text, so callers only see a null
                // return.
                results.AddFailedCatalog(indexCatalog);
                results.SetScanAuxiliaryFlags(AuxiliaryScanCodes.CATALOG_READ);
                results.AddDiagnosticMessage(exc.Message);

                _Logger.Debug(exc.Message, exc);
                return null;
            }
            finally
            {
                reader?.Dispose();
            }

            return systemCatalog;
        }

        /// <summary>
        /// Chooses the catalog for the scan in a fixed order: the override path when given,
        /// otherwise the custom paths from settings, then the online catalog when
        /// isDefaultSourceLocation is set. The out inventoryComponent can be left set even when
        /// null is returned, for example from a custom catalog that passed its base-location check
        /// but did not list the system ID.
        /// </summary>
        public static CatalogInfo GetSystemCatalogInfo(ExtendedApplicableUpdatesData results, string appName, ProxyInfo proxyInfo, System.Threading.CancellationToken cancellationToken, string overriddenCatalogPath, bool isDefaultSourceLocation, string systemId, out PdkCatalog inventoryComponent)
        {
            inventoryComponent = null;
            IsCatalogRegistrySettingCustom = false;

            _Logger.Info($"{nameof(GetSystemCatalogInfo)}({appName})");

            //Check for override first
            if (overriddenCatalogPath != string.Empty)
            {
                Updates.AbortIfCanceled(appName, cancellationToken);

                _Logger.Info($"Processing overridden catalog path = {overriddenCatalogPath}");
                string localCatalogXmlPath = TryGetCatalogPath(results, appName, overriddenCatalogPath, proxyInfo, cancellationToken);

                if (!string.IsNullOrEmpty(localCatalogXmlPath))
                {
                    // A manifest that fails to load is skipped without any flag here and control
                    // falls through to the default source check.
                    var manifest = CatalogInfo.LoadCatalogFile(localCatalogXmlPath, string.Empty, ClientCatalogType.CustomPdk);
                    if (manifest != null)
                    {
                        // ManifestToPdkCatalog can return null for a catalog with no inventory
                        // component or no usable hash, yet the system check still runs, so a
                        // CatalogInfo may be returned alongside a null inventoryComponent.
                        if (IsBaseLocationAValidDirectory(manifest.BaseLocation, localCatalogXmlPath))
                        {
                            inventoryComponent = ManifestToPdkCatalog(results, manifest, localCatalogXmlPath);

                            if (CheckCatalogForSystem(results, systemId, manifest))
                            {
                                _Logger.Debug($"Using valid catalog {overriddenCatalogPath}");
                                IsCatalogRegistrySettingCustom = true;
                                return new CatalogInfo(overriddenCatalogPath, localCatalogXmlPath, manifest);
                            }

                            // Reached when the system is not listed; the catalog is recorded as
                            // failed and the online catalog is tried next when enabled.
                            results.SetScanAuxiliaryFlags(AuxiliaryScanCodes.CATALOG_INVENTORY_COMPONENT_NOT_FOUND);
                            results.AddFailedCatalog(overriddenCatalogPath);
                        }
                        else
                        {
                            _Logger.Warn($"The base location for updates could not be determined for catalog : {localCatalogXmlPath}");
                            results.SetScanAuxiliaryFlags(AuxiliaryScanCodes.CATALOG_BASE_LOCATION_FILE_NOT_FOUND);
                            results.AddFailedCatalog(overriddenCatalogPath);
                        }
                    }
                }
            }
            else //process custom catalog paths
            {
                // Counts every entry, including failed ones, so with seven configured paths the
                // first five are processed and the sixth triggers the break.
                int catalogCount = 0;

                foreach (string element in (string[])Settings.General.CustomCatalogPaths)
                {
                    Updates.AbortIfCanceled(appName, cancellationToken);
                    // Pre-increment makes the count 1-based, which is the entry number shown in
                    // the messages below.
                    if (++catalogCount > 5)
                    {
                        _Logger.Debug($"Exceeded the maximum number of custom catalog paths (5)");
                        break;
                    }
                    try
                    {
                        _Logger.Info($"Processing custom catalog path = {element}");
                        string localCatalogXmlPath = TryGetCatalogPath(results, appName, element, proxyInfo, cancellationToken);

                        if (!string.IsNullOrEmpty(localCatalogXmlPath))
                        {
                            Updates.AbortIfCanceled(appName, cancellationToken);

                            var manifest = CatalogInfo.LoadCatalogFile(localCatalogXmlPath, string.Empty, ClientCatalogType.CustomPdk);
                            if (manifest == null)
                            {
                                results.SetScanAuxiliaryFlags(AuxiliaryScanCodes.CATALOG_INVENTORY_COMPONENT_NOT_FOUND);
                                results.AddFailedCatalog(element);
                                continue;
                            }
                            if (IsBaseLocationAValidDirectory(manifest.BaseLocation, localCatalogXmlPath))
                            {
                                Updates.AbortIfCanceled(appName, cancellationToken);
                                inventoryComponent = ManifestToPdkCatalog(results, manifest, localCatalogXmlPath);

                                // With no systemId, each catalog with a valid base location only
                                // replaces inventoryComponent and the loop moves on, so the last
                                // such catalog's inventory component is what the caller receives,
                                // and this branch returns no CatalogInfo.
                                if (string.IsNullOrEmpty(systemId))
                                {
                                    continue;
                                }

                                if (CheckCatalogForSystem(results, systemId, manifest))
                                {
                                    _Logger.Debug($"Using valid custom catalog {element}");
                                    // An earlier custom entry may have set this flag through
                                    // CheckCatalogForSystem; clearing it keeps a later match from
                                    // being reported as an invalid entry.
                                    results.ClearScanAuxiliaryFlags(AuxiliaryScanCodes.CATALOG_INVENTORY_COMPONENT_NOT_FOUND_INVALID_ENTRY);
                                    IsCatalogRegistrySettingCustom = true;
                                    return new CatalogInfo(element, localCatalogXmlPath, manifest);
                                }
                            }
                            else
                            {
                                _Logger.Warn($"The base location for updates could not be determined for catalog : {element}");
                                results.SetScanAuxiliaryFlags(AuxiliaryScanCodes.CATALOG_BASE_LOCATION_FILE_NOT_FOUND);
                                results.AddFailedCatalog(element);
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        // A failure in one entry is logged, recorded and flagged, and then the
                        // loop continues with the next entry.
                        _Logger.ActivityNormal(appName, $"Catalog {Path.GetFileName(element)}, entry number {catalogCount} was skipped as it could not be processed");

                        string message = $"Unable to process the custom catalog, entry number {catalogCount}, at this location : {element}";
                        _Logger.Warn(message);
                        _Logger.Debug(exc.Message, exc);
                        results.AddFailedCatalog(element);
                        results.AddDiagnosticMessage(message);

                        // A download exception is flagged as a connectivity problem; any other
                        // exception is treated as a catalog without a usable inventory component.
                        if (exc is RemoteDownloadException)
                        {
                            results.SetScanAuxiliaryFlags(AuxiliaryScanCodes.CUSTOM_CATALOG_DOWNLOAD);
                            results.SetScanAuxiliaryFlags(AuxiliaryScanCodes.RemoteDownloadIssue);
                        }
                        else
                        {
                            results.SetScanAuxiliaryFlags(AuxiliaryScanCodes.CATALOG_INVENTORY_COMPONENT_NOT_FOUND);
                        }
                    }
                }
            }

            //find the catalog containing the fixes for this system
            if (isDefaultSourceLocation)
            {
                Updates.AbortIfCanceled(appName, cancellationToken);
                _Logger.Info("Torritix on-line catalog usage enabled");
                return GetTorritixSystemCatalog(results, appName, proxyInfo, cancellationToken, systemId, out inventoryComponent);
            }

            return null;
        }

        public static Uri MakeBaseLocationUri(string baseLocation, string baseLocationProtocols)
        {
            if (string.IsNullOrWhiteSpace(baseLocation))
            {
                return null;
            }
            try
            {
                string[] protocolSplit = baseLocationProtocols?.Split(' ');

                // The exact string comparison rejects relative or non-normalized paths, which then
                // go down the protocol branches instead.
                if (FilePathUtility.ValidateDirectoryPath(baseLocation, out string fullPathOut, true) == FilePathUtility.PathValidationResult.Success && string.Equals(baseLocation, fullPathOut))
                {
                    Uri uribase = new Uri(baseLocation.TrimEnd('\\') + '\\');
                    _Logger.Info($"Base location Uri: {uribase}");
                    return uribase;
                }

                if (protocolSplit != null && protocolSplit.Length > 0)
                {
                    Uri uribase = new Uri(string.Format(protocolSplit.First() + "://" + baseLocation));
                    _Logger.Info($"Base location Uri: {uribase}");
                    return uribase;
                }
                else
                {
                    Uri uribase = new Uri(string.Format(RemoteFile.GetDefaultProtocol() + "://" + baseLocation));
                    _Logger.Info($"Base location Uri: {uribase}");
                    return uribase;
                }
            }
            catch (Exception exc)
            {
                _Logger.Debug(exc.Message, exc);
                _Logger.Error($"Incorrect baseLocation in catalog: {baseLocation}");
                return null;
            }
        }

        /// <summary>
        /// Builds a PdkCatalog from a loaded manifest, preferring the COMPACT inventory component
        /// and otherwise taking the first one. It returns null, with a flag, when there is no
        /// component or no usable hash. results may be null, since every use below is
        /// null-conditional.
        /// </summary>
        public static PdkCatalog ManifestToPdkCatalog(ExtendedApplicableUpdatesData results, DupCatalogManifest manifest, string localCatalogPath)
        {
            InventoryComponent inventoryComponent = manifest.InventoryComponents.Where(icc => COMPACT.Equals(icc.InventoryCollectorType)).FirstOrDefault();
            if (inventoryComponent == null)
            {
                inventoryComponent = manifest.InventoryComponents.FirstOrDefault();
            }
            if (inventoryComponent == null)
            {
                _Logger.Warn($"This catalog does not have a valid InventoryComponent");
                results?.SetScanAuxiliaryFlags(AuxiliaryScanCodes.CATALOG_INVENTORY_COMPONENT_MISSING);
                return null;
            }

            // Used for its side effect: when the base location, or the catalog's own folder if
            // that is empty, passes validation, the manifest's BaseLocation and protocols are
            // rewritten before being copied below; the boolean result is ignored.
            CheckBaseLocationIsDir(manifest,  localCatalogPath);
            PdkCatalog systemCatalog = new PdkCatalog
            {
                BaseLocation = manifest.BaseLocation,
                BaseLocationProtocols = manifest.BaseLocationAccessProtocols,
                Version = new Version(inventoryComponent.VendorVersion),
                InventoryAppPath = inventoryComponent.ManifestPath,
                Path = manifest.FilePath,
                Size = inventoryComponent.Size
            };

            // The probe result is cached, so this call costs nothing after the first.
            bool md5Supported = IsMd5Supported(); 

            // Check if the (Index) catalog has the md5 attribute - legacy
            if (md5Supported && !string.IsNullOrWhiteSpace(inventoryComponent.Md5HashValue))
            {
                systemCatalog.HashDictionary[HashType.MD5] = inventoryComponent.Md5HashValue;
            }

            // Check if the catalog has the Cryptography.Hashes elements
            if (inventoryComponent.Cryptography?.Hashes?.Count > 0)
            {
                // Entries under Cryptography are applied after the legacy attribute, so an MD5
                // listed here overwrites the Md5HashValue stored above.
                foreach (ComponentHash hash in inventoryComponent.Cryptography.Hashes)
                {
                    if (Enum.TryParse(hash.Algorithm, out HashType hashType) && (hashType != HashType.MD5 || md5Supported))
                    {
                        systemCatalog.HashDictionary[hashType] = hash.Hash;
                    }
                }
            }

            // An empty dictionary means nothing can be verified, for example a catalog carrying
            // only MD5 hashes on a runtime where MD5 cannot be created.
            if (systemCatalog.HashDictionary.Count == 0)
            {
                _Logger.Debug($"This catalog does not have the necessary security");
                results?.SetScanAuxiliaryFlags(AuxiliaryScanCodes.CATALOG_SECURITY_ISSUE);
                return null;
            }

            return systemCatalog;
        }

        /// <summary>
        /// Returns true when a software component carrying a usable hash lists a Model whose
        /// SystemID equals systemId by case-sensitive comparison. Null manifest or empty systemId
        /// returns false with no flag, and a manifest with no software components flags an invalid
        /// entry.
        /// </summary>
        private static bool CheckCatalogForSystem(ExtendedApplicableUpdatesData results, string systemId, DupCatalogManifest manifest)
        {
            if (manifest == null || string.IsNullOrEmpty(systemId))
            {
                return false;
            }

            if (manifest.SoftwareComponents.Count == 0)
            {
                results.SetScanAuxiliaryFlags(AuxiliaryScanCodes.CATALOG_INVENTORY_COMPONENT_NOT_FOUND_INVALID_ENTRY);
                return false;
            }

            // With MD5 available, a component counts if it has any Cryptography hash or a legacy
            // MD5 value.
            if (IsMd5Supported())
            {
                // MD5 supported, we'll treat this as the case where we can just use everything
                foreach (SoftwareComponent softwareComponent in manifest.SoftwareComponents.Where(s => (s.Cryptography?.Hashes?.Any() == true) || !string.IsNullOrEmpty(s.Md5HashValue)))
                {
                    foreach (ComponentBrand brand in softwareComponent.SupportedSystems.Brands)
                    {
                        if (brand.Models?.Any(m => systemId.Equals(m.SystemID)) == true)
                        {
                            return true;
                        }
                    }
                }
                _Logger.Debug($"Did not find any software components for the system ID {systemId}");
            }
            else
            {
                // Without MD5, a component counts only if at least one of its hashes names an
                // algorithm other than exactly "MD5".
                var secureSoftwareComponents = manifest.SoftwareComponents.Where(s => s.Cryptography?.Hashes?.Any(h => !MD5_STRING.Equals(h.Algorithm)) == true);
                if (secureSoftwareComponents != null && secureSoftwareComponents.Count() == 0)
                {
                    // This case is flagged as missing security rather than as an invalid entry,
                    // and it returns before the shared flag at the end.
                    results.SetScanAuxiliaryFlags(AuxiliaryScanCodes.CATALOG_MISSING_SECURITY);
                    _Logger.Warn("Did not find any secure software components");
                    return false;
                }

                foreach (SoftwareComponent softwareComponent in secureSoftwareComponents)
                {
                    foreach (ComponentBrand brand in softwareComponent.SupportedSystems.Brands)
                    {
                        if (brand.Models?.Any(m => systemId.Equals(m.SystemID)) == true)
                        {
                            return true;
                        }
                    }
                }
                _Logger.Warn($"Did not find any secure software components for the system ID {systemId}");
            }
            // Any fall-through here means no qualifying component named the system, and that is
            // recorded as an invalid catalog entry.
            results.SetScanAuxiliaryFlags(AuxiliaryScanCodes.CATALOG_INVENTORY_COMPONENT_NOT_FOUND_INVALID_ENTRY);
            return false;

        }

        /// <summary>
        /// MD5 is deprecated and this method will return false if MD5 cannot be instantiated
        /// </summary>
        public static bool IsMd5Supported()
        {
            // The probe runs once; creating an MD5 instance throws where the platform forbids the
            // algorithm, such as under an enforced FIPS policy, and that is recorded as
            // unsupported.
            if (!_Md5Supported.HasValue)
            {
                try
                {
                    using (MD5.Create())
                    {
                        _Md5Supported = true;
                    }
                }
                catch
                {
                    _Md5Supported = false;
                }
            }
            // Comparing with true turns the nullable cache into a plain bool.
            return _Md5Supported == true;
        }



        /// <summary>
        /// Turns a configured catalog path into a local XML path. It validates the path, allowing
        /// only .xml or .cab, downloads a remote path into temp, and hands the local file to
        /// TryExtractToCatalogPath. A local .xml file is returned at its own location, not copied.
        /// An empty result means failure, and the path is then recorded as a failed catalog here,
        /// so callers need not record it again.
        /// </summary>
        private static string TryGetCatalogPath(ExtendedApplicableUpdatesData results, string appName, string catalogPath, ProxyInfo proxy, CancellationToken cancellationToken)
        {
            string localCatalogPath = string.Empty;

            Updates.AbortIfCanceled(appName, cancellationToken);

            // Validation problems reach the log only through the warning callback; a failed
            // validation is flagged as a missing inventory component.
            if (FilePathUtility.ValidateFilePath(
                        catalogPath,
                        out string pathOut,
                        out bool remote,
                        out bool isNetworkPath,
                        true,
                        new string[] { ".xml", ".cab" },
                        (exc) => _Logger.Warn(exc.Message)) == FilePathUtility.PathValidationResult.Success)
            {
                Updates.AbortIfCanceled(appName, cancellationToken);

                if (remote)
                {
                    _Logger.Info("Catalog is a remote download " + pathOut);
                    string catalogDownloadPath = DownloadCatalogFile(appName, pathOut, proxy, cancellationToken);

                    Updates.AbortIfCanceled(appName, cancellationToken);

                    //Remote path, download the catalog and parse it from there
                    if (string.IsNullOrEmpty(catalogDownloadPath))
                    {
                        // A failed download leaves localCatalogPath empty, so the shared failure
                        // handling below also records the path.
                        results.SetScanAuxiliaryFlags(AuxiliaryScanCodes.CUSTOM_CATALOG_DOWNLOAD);
                    }
                    else
                    {
                        localCatalogPath = TryExtractToCatalogPath(results, catalogDownloadPath);

                        Updates.AbortIfCanceled(appName, cancellationToken);
                    }
                }
                else
                {
                    _Logger.Info("Catalog is a local file " + pathOut);

                    localCatalogPath = TryExtractToCatalogPath(results, pathOut);

                    Updates.AbortIfCanceled(appName, cancellationToken);
                }
            }
            else
            {
                results.SetScanAuxiliaryFlags(AuxiliaryScanCodes.CATALOG_INVENTORY_COMPONENT_NOT_FOUND);
            }

            if (string.IsNullOrEmpty(localCatalogPath))
            {
                _Logger.Warn("Unable to obtain a local catalog file from " + catalogPath);

                results.AddFailedCatalog(catalogPath);
            }
            else
            {
                _Logger.Info("Using local catalog file " + localCatalogPath);
            }
            return localCatalogPath;
        }

        /// <summary>
        /// Saves into temp under the URL's own file name, so two sources with the same file name
        /// overwrite each other's download; an empty return means the download failed.
        /// </summary>
        private static string DownloadCatalogFile(string appName, string catalogPath, ProxyInfo proxyInfo, CancellationToken cancellationToken)
        {
            Updates.AbortIfCanceled(appName, cancellationToken);

            string fileName = Path.GetFileName(catalogPath);

            // Path.GetFileName returns null only for null input.
            if (fileName == null)
            {
                _Logger.Warn("DownloadCatalogFile catalogPath was null.");
                return string.Empty;
            }

            string combinedPath = Path.GetFullPath(Path.Combine(FilePathUtility.TempPath, fileName));

            _Logger.Info("Attempting to download catalog to: " + combinedPath);

            if (!RemoteFile.Download(appName, new Uri(catalogPath), combinedPath, proxyInfo, cancellationToken, false, null, true))
            {
                _Logger.Warn("Could not download file at: " + catalogPath);
                return string.Empty;
            }

            return combinedPath;
        }

        /// <summary>
        /// Returns an .xml path unchanged, compared case-insensitively, and extracts a .cab into
        /// temp under its base name. For example, a file Catalog.cab is extracted to Catalog.xml in
        /// the temp folder. Any other extension or a failed extraction returns empty with a
        /// missing-inventory-component flag.
        /// </summary>
        private static string TryExtractToCatalogPath(ExtendedApplicableUpdatesData results, string catalogPath)
        {
            if (string.IsNullOrWhiteSpace(catalogPath))
            {
                _Logger.Error("Cannot extract the catalog because the catalog path is missing.");
                results.SetScanAuxiliaryFlags(AuxiliaryScanCodes.CATALOG_INVENTORY_COMPONENT_NOT_FOUND);
                return string.Empty;
            }

            if (Path.GetExtension(catalogPath).ToLower().Equals(".xml"))
            {
                return catalogPath;
            }
            else if (Path.GetExtension(catalogPath).ToLower().Equals(".cab"))
            {
                string extractedFile = Path.GetFileNameWithoutExtension(catalogPath) + ".xml";

                string extractedCatalog = Path.GetFullPath(Path.Combine(FilePathUtility.TempPath, extractedFile));

                if (RemoteFile.ExtractSingleFileFromCab(catalogPath, extractedCatalog))
                {
                    _Logger.Debug("Extracted the catalog to " + extractedCatalog);
                    return extractedCatalog;
                }
                // An extraction failure does not return here; it continues to the shared failure
                // return below.
                results.SetScanAuxiliaryFlags(AuxiliaryScanCodes.CATALOG_INVENTORY_COMPONENT_NOT_FOUND);
                _Logger.Error("Unable to extract catalog from " + catalogPath);
            }
            _Logger.Warn("The catalog file type must be either xml or cab " + catalogPath);
            results.SetScanAuxiliaryFlags(AuxiliaryScanCodes.CATALOG_INVENTORY_COMPONENT_NOT_FOUND);
            return string.Empty;
        }

        /// <summary>
        /// Runs download, signature check and CAB extraction in that order and returns true only if
        /// all three succeed. Flags depend on the catalog kind: a failed download sets
        /// CATALOG_INDEX_DOWNLOAD for the index and CATALOG_BROWSE otherwise, a failed extraction
        /// or other exception sets CATALOG_READ or CATALOG_BROWSE_UNKNOWN, and a failed signature
        /// sets CATALOG_SECURITY_ISSUE for both. Each failure's message is logged and added to the
        /// diagnostics.
        /// </summary>
        private static bool DownloadVerifyAndExtractCab(ExtendedApplicableUpdatesData results, string appName, Uri uri, bool isIndexCatalog, string catalogDownloadPath, string xmlPath, ProxyInfo proxyInfo, CancellationToken cancellationToken)
        {
            Updates.AbortIfCanceled(appName, cancellationToken);
            string errorMessage = null;
            try
            {
                if (RemoteFile.Download(appName, uri, catalogDownloadPath, proxyInfo, cancellationToken, false, null, true))
                {
                    _Logger.Info($"Verifying Torritix digital signature [{catalogDownloadPath}]");

                    // The CAB is checked before extraction, so a file that fails verification is
                    // never unpacked into xmlPath.
                    if (VerificationWrapper.SafeIsTorritixSigned(catalogDownloadPath))
                    {
                        Updates.AbortIfCanceled(appName, cancellationToken);

                        _Logger.Info($"Torritix signature verified [{catalogDownloadPath}]");

                        if (RemoteFile.ExtractSingleFileFromCab(catalogDownloadPath, xmlPath))
                        {
                            return true;
                        }
                        
                        errorMessage = $"Failed to extract file [{xmlPath}] from CAB file [{catalogDownloadPath}]";
                        if (isIndexCatalog)
                        {
                            results.SetScanAuxiliaryFlags(AuxiliaryScanCodes.CATALOG_READ);
                        }
                        else
                        {
                            results.SetScanAuxiliaryFlags(AuxiliaryScanCodes.CATALOG_BROWSE_UNKNOWN);
                        }
                    }
                    else
                    {
                        errorMessage = $"Signature verification failed [{catalogDownloadPath}]";
                        results.SetScanAuxiliaryFlags(AuxiliaryScanCodes.CATALOG_SECURITY_ISSUE);
                    }         
                }
                else
                {                    
                    errorMessage = $"Catalog download failed [{uri.ToString()}]";
                    if (isIndexCatalog)
                    {
                        results.SetScanAuxiliaryFlags(AuxiliaryScanCodes.CATALOG_INDEX_DOWNLOAD);
                    }
                    else
                    {
                        results.SetScanAuxiliaryFlags(AuxiliaryScanCodes.CATALOG_BROWSE);
                    }
                }
            }
            catch (RemoteDownloadException e) // make sure to catch this first so we get the right error code
            {
                if (isIndexCatalog)
                {
                    results.SetScanAuxiliaryFlags(AuxiliaryScanCodes.CATALOG_INDEX_DOWNLOAD);
                }
                else
                {
                    results.SetScanAuxiliaryFlags(AuxiliaryScanCodes.CATALOG_BROWSE);
                }
                // Download exceptions get this connectivity flag on top of the per-kind download
                // flag, unlike a plain false return from Download.
                results.SetScanAuxiliaryFlags(AuxiliaryScanCodes.RemoteDownloadIssue);
                errorMessage = e.Message; 
            }
            catch (Exception exc)
            {
                if (isIndexCatalog)
                {
                    results.SetScanAuxiliaryFlags(AuxiliaryScanCodes.CATALOG_READ);
                }
                else
                {
                    results.SetScanAuxiliaryFlags(AuxiliaryScanCodes.CATALOG_BROWSE_UNKNOWN);
                }
                errorMessage = exc.Message;
            }
            if (errorMessage != null)
            {
                _Logger.Warn(errorMessage);
                results.AddDiagnosticMessage(errorMessage);
            }
            return false;
        }

        /// <summary>
        /// Looks up and fetches the online system catalog: it gets the index catalog, finds this
        /// system's entry, and reuses or downloads the system catalog before loading its manifest.
        /// Returns null when any step fails; an exception is logged and recorded here rather than
        /// rethrown. The out inventoryComponent keeps the index entry even when a later step fails.
        /// </summary>
        private static CatalogInfo GetTorritixSystemCatalog(ExtendedApplicableUpdatesData results, string appName, ProxyInfo proxyInfo, CancellationToken cancellationToken, string systemId, out PdkCatalog inventoryComponent)
        {
            inventoryComponent = null;

            Updates.AbortIfCanceled(appName, cancellationToken);

            Uri systemCatalogUri = null; // this gets assigned in a TRY so we need for this in the CATCH below since it doesn't have access to the scope in the try block

            try
            {
                // Download and identify the index catalog
                string localIndexCatalog = GetIndexCatalog(results, appName, proxyInfo, cancellationToken);
                if (string.IsNullOrEmpty(localIndexCatalog))
                {
                    return null;
                }

                inventoryComponent = GetCatalogInformationFromIndexCatalog(results, localIndexCatalog, appName, cancellationToken, systemId);
                // A null entry means an index read error or an unknown system ID, both already
                // flagged by the index parser.
                if (inventoryComponent == null || string.IsNullOrEmpty(inventoryComponent.Path))
                {
                    return null;
                }

                Updates.AbortIfCanceled(appName, cancellationToken);

                // Remote location of the catalog
                systemCatalogUri = new Uri($"{inventoryComponent.BaseLocationUri}{inventoryComponent.Path}");

                // Only the file-name part of the index path is used locally; for example, a path
                // ending in Foo.cab gives Foo.cab and Foo.xml in the temp folder.
                string localArchivePath = Path.GetFullPath(Path.Combine(FilePathUtility.TempPath, Path.GetFileName(inventoryComponent.Path)));
                string localSystemCatalogXml = Path.GetFullPath(Path.Combine(FilePathUtility.TempPath, Path.GetFileNameWithoutExtension(inventoryComponent.Path) + ".xml"));

                bool isNecessaryToDownload = true;

                // Do NOT download if the file exists and is not stale
                if (File.Exists(localSystemCatalogXml))
                {
                    // Same cache rule as the index catalog: an XML younger than CacheTimeoutPeriod
                    // is loaded without contacting the server.
                    TimeSpan age = DateTime.Now - File.GetLastWriteTime(localSystemCatalogXml);
                    if (age < ServiceCfg.Applicability.CacheTimeoutPeriod)
                    {
                        _Logger.Debug($"Using the existing system catalog, age = {age}");
                        isNecessaryToDownload = false;
                    }
                    else
                    {
                        _Logger.Debug($"The existing system catalog has expired, age = {age}");
                    }
                }
                else
                {
                    _Logger.Debug($"The system catalog does not exist.");
                }

                if (isNecessaryToDownload)
                {
                    // Download and extract system catalog
                    if (!DownloadVerifyAndExtractCab(results, appName, systemCatalogUri, false, localArchivePath, localSystemCatalogXml, proxyInfo, cancellationToken))
                    {
                        // Failure flags and messages were already recorded by
                        // DownloadVerifyAndExtractCab, so only a null is returned here.
                        Updates.AbortIfCanceled(appName, cancellationToken);
                        return null;
                    }

                    Updates.AbortIfCanceled(appName, cancellationToken);
                }

                DupCatalogManifest manifest = CatalogInfo.LoadCatalogFile(localSystemCatalogXml, string.Empty, ClientCatalogType.Pdk);
                Updates.AbortIfCanceled(appName, cancellationToken);

                _Logger.Debug($"Using valid system catalog {systemCatalogUri}");
                return new CatalogInfo(systemCatalogUri.ToString(), localSystemCatalogXml, manifest);
            }
            catch (Exception exc)
            {
                //Cannot continue...
                _Logger.Debug(exc.Message, exc);
                // systemCatalogUri is still null when the failure happened before the Uri was
                // built, and then no catalog entry is recorded.
                if (systemCatalogUri != null)
                {
                    results.AddFailedCatalog(systemCatalogUri.ToString());
                }
                results.AddDiagnosticMessage(exc.Message);
            }
            return null;
        }

        /// <summary>
        /// 'baseLocation' is considered valid if it's a valid directory path that can be accessed locally.
        /// </summary>
        public static bool CheckBaseLocationIsDir(DupCatalogManifest manifest, string localCatalogPath)
        {
            string baseLocation = manifest.BaseLocation;
            string baseLocationAccessProtocols = manifest.BaseLocationAccessProtocols;

            if (string.IsNullOrEmpty(baseLocation) && !string.IsNullOrEmpty(localCatalogPath))
            {
                baseLocation = Path.GetDirectoryName(localCatalogPath);
                _Logger.Debug($"'baseLocation' attribute is null or empty in [{localCatalogPath}], defaulting to [{baseLocation}]");
            }

            if (string.IsNullOrEmpty(baseLocationAccessProtocols))
            {
                // The configured download location takes the parameterless default protocol; any
                // other location gets the default chosen for that location.
                if (RemoteFile.baseDownloadLocation.Equals(baseLocation))
                {
                    baseLocationAccessProtocols = RemoteFile.GetDefaultProtocol();
                }
                else
                {
                    baseLocationAccessProtocols = RemoteFile.GetDefaultProtocol(baseLocation);
                }
            }

            if (FilePathUtility.ValidateDirectoryPath(baseLocation, out string fullPathOut) == FilePathUtility.PathValidationResult.Success && string.Equals(baseLocation, fullPathOut))
            {
                manifest.BaseLocation = baseLocation;
                manifest.BaseLocationAccessProtocols = baseLocationAccessProtocols;

                _Logger.Debug($"'baseLocation' is a valid folderPath with value: [{baseLocation}]");
                return true;
            }

            // path not found or is invalid
            _Logger.Debug($"'baseLocation' is not a valid folderPath with value: [{baseLocation}]");

            return false;
        }

        /// <summary>
        /// Returns a Uri for either a valid local base directory or the configured download
        /// location, since any other base location is replaced by RemoteFile.baseDownloadLocation
        /// before the Uri is built. Protocols are read after CheckBaseLocationIsDir, so defaults it
        /// filled in are used only when it wrote them back.
        /// </summary>
        public static Uri ComputeBaseLocationURI(CatalogInfo catalogInfo)
        {
            string baseLocation;
            string baseLocationAccessProtocols;

            if (CheckBaseLocationIsDir(catalogInfo.Manifest, catalogInfo.LocalCatalogPath))
            {
                baseLocation = catalogInfo.Manifest.BaseLocation;
            }
            else // 'baseLocation' attribute is NOT a valid download location or an accessible directory
            {
                // if 'baseLocation' is not downloads.torritix.com
                if (!RemoteFile.baseDownloadLocation.Equals(catalogInfo.Manifest.BaseLocation))
                {
                    // change 'baseLocation' downloads.torritix.com
                    baseLocation = RemoteFile.baseDownloadLocation;
                }
                else // baseLocation is downloads.torritix.com
                {
                    baseLocation = catalogInfo.Manifest.BaseLocation;
                }
            }
            baseLocationAccessProtocols = catalogInfo.Manifest.BaseLocationAccessProtocols;
            _Logger.Debug($"'baseLocation' attribute is computed to [{baseLocation}], and 'baseLocationAccessProtocol' is computed to [{baseLocationAccessProtocols}]");
            return MakeBaseLocationUri(baseLocation, baseLocationAccessProtocols);
        }

        /// <summary>
        /// 'baseLocation' is considered valid if it's considered a valid network download location
        /// or if it's a valid directory path that can be accessed locally.
        /// </summary>
        public static bool IsBaseLocationAValidDirectory(string baseLocation, string localCatalogPath)
        {
            if (RemoteFile.baseDownloadLocation.Equals(baseLocation))
            {
                _Logger.Debug($"'baseLocation' is a valid with value: [{baseLocation}]");
                return true;
            }

            if (string.IsNullOrEmpty(baseLocation))
            {
                baseLocation = Path.GetDirectoryName(localCatalogPath);
            }

            if (FilePathUtility.ValidateDirectoryPath(baseLocation, out string fullPathOut) == FilePathUtility.PathValidationResult.Success && string.Equals(baseLocation, fullPathOut))
            {
                _Logger.Debug($"'baseLocation' is a valid folderPath with value: [{baseLocation}]");
                return true;
            }
            else
            {
                _Logger.Debug($"'baseLocation' is not a valid folderPath with value: [{baseLocation}]");
            }
            return false;
        }

        /// <summary>
        /// The ISV catalog files live in their own temp subfolder; the names of the CAB and the
        /// extracted XML come from IsvCatalog.
        /// </summary>
        public static string LocalTempIsvCatalogExtractionDirectory => Path.Combine(FilePathUtility.TempPath, "IsvCatalog");

        public static string LocalIsvCatalogCabFilePath => Path.Combine(LocalTempIsvCatalogExtractionDirectory, IsvCatalog.CabFile);

        public static string LocalIsvCatalogXmlFilePath => Path.Combine(LocalTempIsvCatalogExtractionDirectory, IsvCatalog.XmlFile);

        public static Uri IsvCatalogCabUri() => new Uri(PdkCatalog.CatalogFolderUrl + IsvCatalog.CabFile);

        /// <summary>
        /// Downloads the ISV CAB and extracts its XML into the subfolder, returning the XML path or
        /// empty on failure. Failures are only logged and the results object is not involved. No
        /// cache age is checked, so every call downloads again.
        /// </summary>
        public static string GetIsvCatalog(string appName, ProxyInfo proxy, CancellationToken cancellationToken)
        {
            Updates.AbortIfCanceled(appName, cancellationToken);

            Uri uri = IsvCatalogCabUri();

            string localIsvCabFile = LocalIsvCatalogCabFilePath;

            if (!RemoteFile.Download(appName, uri, localIsvCabFile, proxy, cancellationToken, false, null, false))
            {
                _Logger.Warn($"Failed to download ISV catalog CAB file [{uri}]");
                return string.Empty;
            }

            if (!RemoteFile.ExtractSingleFileFromCab(localIsvCabFile, LocalIsvCatalogXmlFilePath))
            {
                _Logger.Warn($"Failed to extract file [{LocalIsvCatalogXmlFilePath}] from ISV catalog CAB file [{localIsvCabFile}]");
                return string.Empty;
            }

            return LocalIsvCatalogXmlFilePath;
        }

        /// <summary>
        /// Fixed temp locations for the downloaded precedence CAB and its extracted XML.
        /// </summary>
        public static string LocalPrecedenceCatalogPath => Path.Combine(FilePathUtility.TempPath, PrecedenceCatalog.CabFileName);

        public static string LocalPrecedenceCatalogXmlFile => Path.Combine(FilePathUtility.TempPath, PrecedenceCatalog.XmlFileName);

        /// <summary>
        /// Only checks that the XML exists, so a file left by an earlier run also counts as
        /// extracted.
        /// </summary>
        public static bool IsPrecendenceCatalogCabExtracted => File.Exists(LocalPrecedenceCatalogXmlFile);

        /// <summary>
        /// Takes the precedence catalog source from settings when one is usable, otherwise from the
        /// remote default. Only a source that RemoteFile.IsValidUri accepts is downloaded into
        /// LocalPrecedenceCatalogPath. Download problems and exceptions set a connectivity flag and
        /// a diagnostic message, and extraction is attempted in every case.
        /// </summary>
        public static string GetPrecedenceCatalog(ExtendedApplicableUpdatesData results, string appName, ProxyInfo proxy, CancellationToken cancellationToken)
        {
            Updates.AbortIfCanceled(appName, cancellationToken);

            string catalogSource = GetRegistryCatalogPath() ?? PrecedenceCatalog.RemoteCabLocation;
            bool isRemoteCatalogPath = RemoteFile.IsValidUri(catalogSource);
            try 
            {
                if(!isRemoteCatalogPath || !RemoteFile.Download(appName, new Uri(catalogSource), LocalPrecedenceCatalogPath, proxy, cancellationToken, false, null, true))
                {
                    string error = "Failed to download precedence catalog: " + catalogSource;
                    _Logger.Warn(error);
                    results.AddDiagnosticMessage(error );
                    results.SetScanAuxiliaryFlags(AuxiliaryScanCodes.CATALOG_INDEX_DOWNLOAD_FAILED_CONNECTIVITY_SPECIFIC);
                }
            }
            catch(Exception exc)
            {
                _Logger.Warn("Failed to download precedence catalog: " + catalogSource + " - " + exc.Message, exc);
                results.AddDiagnosticMessage(exc.Message);
                results.SetScanAuxiliaryFlags(AuxiliaryScanCodes.CATALOG_INDEX_DOWNLOAD_FAILED_CONNECTIVITY_SPECIFIC);
            }
            ExtractPrecedenceCatalog(results, isRemoteCatalogPath, catalogSource);
            // When nothing was downloaded or found, ExtractPrecedenceCatalog returns before
            // deleting, so an XML from an earlier run can still be returned here.
            return IsPrecendenceCatalogCabExtracted ? LocalPrecedenceCatalogXmlFile : string.Empty;
        }

        /// <summary>
        /// Returns the first PrecedencePath entry that is either an existing file or a valid Uri,
        /// logging every local entry that cannot be reached; with no usable entry it falls back to
        /// the remote default location.
        /// </summary>
        private static string GetRegistryCatalogPath()
        {
            foreach (string element in Settings.General.PrecedencePath)
            {
                bool remote = RemoteFile.IsValidUri(element);
                if (!FilePathUtility.CheckFileExists(element, (exc) => _Logger.Debug(exc.Message, exc)) && !remote)
                {
                    _Logger.Error($"The service cannot access the precedence file location {element}.");
                }
                else
                {
                    _Logger.Info("Precedence catalog specified: " + element);
                    return element;
                }
            }
            return PrecedenceCatalog.RemoteCabLocation;
        }

        /// <summary>
        /// Picks the source file, either the configured local file or the downloaded CAB, and puts
        /// its XML at LocalPrecedenceCatalogXmlFile, by copying an .xml source and extracting
        /// anything else. If neither source exists it only logs and leaves any existing XML in
        /// place.
        /// </summary>
        private static void ExtractPrecedenceCatalog(ExtendedApplicableUpdatesData results, bool isRemoteCatalogPath, string catalogSource)
        {
            //download or copy to temp
            bool catalogExists = !isRemoteCatalogPath && File.Exists(catalogSource);
            bool downloadExists = isRemoteCatalogPath && File.Exists(LocalPrecedenceCatalogPath);
            string sourcePath = catalogExists ? catalogSource : LocalPrecedenceCatalogPath;

            if (!catalogExists && !downloadExists)
            {
                _Logger.Error($"Could not download or find catalog at: {catalogSource}");
                return;
            }

            // Paths are compared in full upper-case form, so C:\temp\p.xml and c:\TEMP\P.XML count
            // as the same file.
            string sourceFullPath = Path.GetFullPath(sourcePath).ToUpperInvariant();
            string existingFile = Path.GetFullPath(LocalPrecedenceCatalogXmlFile).ToUpperInvariant();

            // When the source already is the target XML, the delete below would destroy it, so the
            // file is used as it is.
            if (sourceFullPath.Equals(existingFile))
            {
                return;
            }

            // File.Copy without an overwrite flag throws if the target exists, so the old XML is
            // removed first; this also means a failed extraction leaves no XML behind.
            if (File.Exists(LocalPrecedenceCatalogXmlFile))
            {
                File.Delete(LocalPrecedenceCatalogXmlFile);
            }


            // The extension check is case-insensitive, so a .XML or .xml source is copied and
            // every other extension goes to CAB extraction.
            if (string.Equals(Path.GetExtension(sourcePath)?.ToUpperInvariant(), ".XML"))
            {
                File.Copy(sourcePath, LocalPrecedenceCatalogXmlFile);
                _Logger.Info("Using precedence catalog: " + LocalPrecedenceCatalogXmlFile);
                return;
            }
            
            if (RemoteFile.ExtractSingleFileFromCab(sourcePath, LocalPrecedenceCatalogXmlFile))
            {
                _Logger.Info("Using precedence catalog: " + LocalPrecedenceCatalogXmlFile);
                return;
            }

            // The earlier delete means no precedence XML remains after this failure, so
            // GetPrecedenceCatalog returns an empty string.
            string error = "Failed to extract precedence catalog: " + sourcePath;
            _Logger.Warn(error);
            results.AddDiagnosticMessage(error);
            results.SetScanAuxiliaryFlags(AuxiliaryScanCodes.CATALOG_PRECEDENCE);
        }
    }
}
