/*
 * Keeps a local inventory collector executable current and turns its XML output into Inventory
 * objects and a system ID. UpdateInventoryCollectorFromCatalog downloads a newer collector, checks
 * its hash and signature, and swaps it in. It then sets _regenrateICOutput, so the next
 * GetLatestInventoryXmlFile treats the cached output as stale. GetLatestInventoryXmlFile reuses
 * the cached XML unless it is missing, stale, needed for remediation or invalid; in those cases
 * GetUpdatedInventoryXmlFile runs the collector into a .tmp file and moves it into place.
 * GetInventory and GetExistingInventory parse that XML with ScanInventory and map its parts
 * through the MapTo methods, and demo mode substitutes a configured file throughout.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Torritix.Obviria.Execution;
using Torritix.Obviria.Interop;
using Torritix.Obviria.Logger;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Obviria.UserSettings.Configuration;
using Torritix.Obviria.Update.Operations.Domain.LegacyRALTARIO.Common.ICObjects;
using Torritix.Obviria.Update.Operations.Domain.Models;
using Torritix.Obviria.Update.Verification;
using Torritix.Obviria.Verification;

namespace Torritix.Obviria.Update.Operations.Domain
{
    /// <summary>
    /// All members are static, so the cached system ID and the regeneration flag are shared by
    /// every caller in the process, and nothing here locks them.
    /// </summary>
    internal class InventoryDomain
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(InventoryDomain));
        /// <summary>
        /// GetSystemId fills this cache from WMI or the saved inventory. It is only ever set to a
        /// non-empty value and is never cleared here, so once filled, later calls skip WMI.
        /// </summary>
        private static string _systemId = string.Empty;

        const int IC_PROGRESS_REPORT_INTERVAL = 2000;           // Interval rate (milliseconds) to report inventory collector progress            
        /// <summary>
        /// Progress is measured against this expected run time, which is raised in 25000 ms steps
        /// whenever the collector runs past it.
        /// </summary>
        const double IC_PROGRESS_REPORT_BASELINE = 50000;       // Starting IC run time (milliseconds) to report progress
        const string IC_ARG_DRIVERPATH = "driverimagepath";     // Optional driver injection parameter key for the IC to read
        const string IC_ARG_DRIVERVERSION = "driverversion";    // Optional driver injection parameter version key for the IC to read

        /// <summary>
        /// GetUpdatedInventoryXmlFile passes a .tmp path with this key, so the collector never
        /// writes directly to the final output file.
        /// </summary>
        const string IC_ARG_OUTPARAMETER = "outc"; //Determines the output file path

        /// <summary>
        /// Tri-state override: true or false forces IsDefaultSourceLocation, while null defers to
        /// the general settings flag.
        /// </summary>
        public static bool? IsDefaultSourceLocationFromApi;

        public static bool IsDefaultSourceLocation
        {
            get
            {
                if (IsDefaultSourceLocationFromApi == true)
                {
                    return true;
                }
                else if (IsDefaultSourceLocationFromApi == false)
                {
                    return false;
                }
                return Settings.General.EnableDefaultTorritixCatalog;
            }
        }

        /// <summary>
        /// Set after a new collector is installed and cleared once its output validates. In
        /// between, it forces IsDirtyInventoryXmlFileCache to report the cache as expired.
        /// </summary>
        private static bool _regenrateICOutput = false;

        /// <summary>
        /// Does nothing in demo mode, with no component, or when the installed collector is at
        /// least the catalog version. Otherwise it tries each space-separated protocol in turn
        /// until one download is swapped in; a failed hash or signature check ends the loop without
        /// trying further protocols. Errors other than cancellation are logged and swallowed, so
        /// the existing collector stays in use.
        /// </summary>
        public static void UpdateInventoryCollectorFromCatalog(string appName, ProxyInfo proxyInfo, CancellationToken cancellationToken, Models.PdkCatalog inventoryComponent)
        {
            _Logger.Info(@"Checking for updated inventory collector");

            if (ServiceCfg.DemoMode.IsEnabled)
            {
                _Logger.Debug(@"Inventory collector will not be updated in demo mode.");
                return;
            }

            if (inventoryComponent == null)
            {
                _Logger.Warn(@"No inventory component was provided. Inventory collector will not be updated.");
                return;
            }

            string currentPath = InventoryCollector.ExecutablePathName;
            Version currentVersion = GetFileVersion(currentPath);
            _Logger.Info(string.Format("Current inventory collector version: {0}", currentVersion));

            if (currentVersion.CompareTo(inventoryComponent.Version) >= 0)
            {
                _Logger.Info(@"Inventory collector is up to date.");
                return;
            }

            // Only an empty dictionary stops here. A null one passes, but then the hash check
            // below cannot pass, so the loop breaks before installing anything.
            if (inventoryComponent.HashDictionary?.Count == 0)
            {
                _Logger.Warn(@"The inventory collector component did not provide the required security. Inventory collector will not be updated.");
                return;
            }
            _Logger.Info(@"Getting the latest inventory collector.");

            try
            {
                // With no protocols given, RemoteFile's default is used, so the Split below yields
                // at least one entry.
                if (string.IsNullOrEmpty(inventoryComponent.BaseLocationProtocols))
                {
                    inventoryComponent.BaseLocationProtocols = RemoteFile.GetDefaultProtocol();
                }

                foreach (var baseLocationProtocol in inventoryComponent.BaseLocationProtocols.Split(' '))
                {
                    // The download target is cleared first so that a leftover file from an earlier
                    // attempt is not mistaken for this download.
                    var latestFilePath = GetUpdatedInventoryAppPath();

                    //Ensure deletion of the existing IC paylod if it exists
                    if (File.Exists(latestFilePath))
                    {
                        File.Delete(latestFilePath);
                    }

                    Uri latestFileUri = Shell.PathIsURL(inventoryComponent.BaseLocation) ? new Uri(inventoryComponent.BaseLocation + @"/" + inventoryComponent.InventoryAppPath) : new Uri(baseLocationProtocol + @"://" + inventoryComponent.BaseLocation + @"/" + inventoryComponent.InventoryAppPath);
                    _Logger.Info($"Downloading inventory collector from {latestFileUri}");

                    RemoteFile.Download(appName, latestFileUri, latestFilePath, proxyInfo, cancellationToken);
                    // Checked right after the download so cancellation surfaces as
                    // OperationCanceledException, which the catch below rethrows.
                    Updates.AbortIfCanceled(appName, cancellationToken);
                    // If the download left no file, nothing is verified and the loop moves on to
                    // the next protocol.
                    if (File.Exists(latestFilePath))
                    {
                        bool hashValidationPassed = false;
                        if (inventoryComponent.HashDictionary?.Count > 0)
                        {
                            // Sorting ascending and then reversing puts the highest-ordered
                            // HashType key first, so only the hash for that one key is checked.
                            List<HashType> sortedHashTypes = inventoryComponent.HashDictionary.Keys.ToList();
                            sortedHashTypes.Sort();
                            sortedHashTypes.Reverse();
                            var preferredHashType = sortedHashTypes.First();
                            hashValidationPassed = ValidateFileHash(latestFilePath, inventoryComponent.HashDictionary[preferredHashType], preferredHashType);
                        }
                        if (!hashValidationPassed)
                        {
                            _Logger.Error(@"Hash verification failed. Inventory collector will not be updated.");
                            break;
                        }

                        _Logger.Info(@"Verifying Torritix signature");
                        // Passing the hash is not enough: the downloaded file must also pass the
                        // signature check before it replaces the current collector.
                        if (!VerificationWrapper.SafeIsTorritixSigned(latestFilePath))
                        {
                            _Logger.Error(@"Torritix signature verification failed. Inventory collector will not be updated.");
                            break;
                        }
                        _Logger.Info(@"Inventory collector verified!");

                        // The current collector is moved aside to this backup name rather than
                        // deleted, so it can be restored if installing the new one fails.
                        string appRenamePath = currentPath + @".rename";
                        // Delete cached executable path name
                        if (File.Exists(appRenamePath))
                        {
                            File.Delete(appRenamePath);
                        }

                        if (File.Exists(currentPath))
                        {
                            // Rename existing inventory collector                            
                            File.Move(currentPath, appRenamePath);
                        }
                        // Copy the new inventory collector
                        try
                        {
                            // If this move throws, the catch restores the backup only when no file
                            // ended up at currentPath. It then rethrows to the outer handler,
                            // which logs the error and continues.
                            File.Move(GetUpdatedInventoryAppPath(), currentPath);
                        }
                        catch
                        {
                            if (File.Exists(appRenamePath) && !File.Exists(currentPath))
                            {
                                File.Move(appRenamePath, currentPath);
                            }
                            throw;
                        }

                        if (File.Exists(currentPath))
                        {
                            _Logger.Info(@"Inventory App Updated!");

                            // Cleanup Old inventory collector.   
                            if (File.Exists(appRenamePath))
                            {
                                File.Delete(appRenamePath);
                            }


                            // Marks the cached collector output as stale so the next
                            // GetLatestInventoryXmlFile runs the newly installed collector.
                            _regenrateICOutput = true;
                            break;
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation is passed up to the caller, unlike other errors, which are logged
                // and swallowed below.
                throw;
            }
            catch (Exception ex)
            {
                _Logger.Error(@"Error updating inventory collector, '" + ex.Message + "' continuing...", ex);
            }
        }

        /// <summary>
        /// Runs the verified collector and returns the path of its validated output. It returns an
        /// empty string when the collector is missing or unsigned, exits non-zero, writes nothing,
        /// or writes invalid data. Output goes to a .tmp sibling and is moved to
        /// InventoryCatalog.FilePath only after a zero exit code. Cancellation kills collector
        /// processes before rethrowing; other exceptions are logged and rethrown.
        /// </summary>
        private static string GetUpdatedInventoryXmlFile(string appName, CancellationToken cancellationToken, Action<float> updateStage)
        {
            Updates.AbortIfCanceled(appName, cancellationToken);

            var destinationFilePath = InventoryCatalog.FilePath;
            var path = string.Empty;
            try
            {
                // Ensures no collector started earlier is still running before a new one is
                // launched.
                KillInventoryCollectorAndItsChildren();

                var ic_source_executable_path = InventoryCollector.ExecutablePathName;

                if (string.IsNullOrEmpty(ic_source_executable_path))
                {
                    _Logger.Info(@"Unable to get inventory app path.");
                    return string.Empty;
                }

                if (!File.Exists(ic_source_executable_path))
                {
                    _Logger.Info(@"Inventory collector not found.");
                    return string.Empty;
                }

                _Logger.Info(@"Verifying Torritix signature for [" + ic_source_executable_path + @"]");

                // The installed executable's signature is checked on every run, not only when it
                // is downloaded.
                if (!VerificationWrapper.SafeIsTorritixSigned(ic_source_executable_path))
                {
                    _Logger.Error(@"Verification failed. Inventory collector will not be run.");
                    return string.Empty;
                }

                _Logger.Info(@"Verification successful!");

                //Ensure the output directory exists
                string directory = Path.GetDirectoryName(destinationFilePath);
                if (!string.IsNullOrWhiteSpace(directory) && !Directory.Exists(directory))
                {
                    _Logger.Info(@"Inventory collector output directory does not exist, creating directory " + directory);
                    try { Directory.CreateDirectory(directory); }
                    catch (Exception e)
                    {
                        _Logger.Error(@"Error creating inventory collector output directory", e);
                        return string.Empty;
                    }
                }

                //delete the old IC xml if it exists
                if (File.Exists(destinationFilePath))
                {
                    // Deleted up front so a failed run cannot leave the previous output in place,
                    // and so the later move from the .tmp file has no existing target.
                    File.Delete(destinationFilePath);
                }

                //Output file path usage is introduced to avoid the update of catalogcab flag in obfuscated environment.


                string arguments = string.Empty;
                // Path.ChangeExtension swaps only the extension, e.g. dir\inventory.xml becomes
                // dir\inventory.tmp, so the collector writes beside the final file.
                string tmpOutputPath = Path.ChangeExtension(destinationFilePath, @"tmp");
                if (File.Exists(tmpOutputPath))
                {
                    File.Delete(tmpOutputPath);
                }

                //Command to generate unique  path name for IC to output
                arguments = "-" + IC_ARG_OUTPARAMETER + "=\"" + tmpOutputPath + "\"";

                // The following are optional parameters, only set if needed. Use EMPTY to clear.
                if (InventoryCollector.IsRemediationParametersSet())
                {
                    // Both driver arguments are added together, each quoted, and only when
                    // InventoryCollector reports that remediation parameters are set.
                    arguments = arguments + " -" + IC_ARG_DRIVERPATH + "=\"" + InventoryCollector.DRIVER_IMAGE_PATH + "\"" + " -" + IC_ARG_DRIVERVERSION + "=\"" + InventoryCollector.DRIVER_IMAGE_VERSION + "\"";
                }

                var execution = ExecutionFactory.CreateExecution(ic_source_executable_path, arguments);

                Task<ExecutionStatus> executionTask = execution.StartAsync();
                _Logger.Info(@"Running " + execution.ExecutableBinaryPath + @" " + execution.Arguments);

                var stopwatch = Stopwatch.StartNew();
                long nextProgressLogTime = IC_PROGRESS_REPORT_INTERVAL;
                double expectedRunTime = IC_PROGRESS_REPORT_BASELINE;

                // Checks cancellation on every pass. Progress is logged and reported only when
                // elapsed time passes the next 2000 ms mark.
                while (!executionTask.IsCompleted && !executionTask.IsFaulted)
                {
                    Updates.AbortIfCanceled(appName, cancellationToken);

                    var elapsedMilliseconds = stopwatch.ElapsedMilliseconds;
                    // Progress is the square root of elapsed over expected time, capped at 0.95.
                    // At 20000 ms against the 50000 ms baseline it reports about 0.63. At 60000 ms
                    // the expected time rises to 75000 and it reports about 0.89. At 72000 ms the
                    // ratio 0.96 gives 0.98, which is capped to 0.95.
                    if (elapsedMilliseconds > nextProgressLogTime)
                    {
                        _Logger.Debug(string.Format(@"Inventory collector elapsed time = {0} seconds", elapsedMilliseconds / 1000));
                        // log every IC_PROGRESS_REPORT_INTERVAL milliseconds
                        nextProgressLogTime += IC_PROGRESS_REPORT_INTERVAL;

                        // find an appropriate log source baseline depending on the IC run length
                        while (expectedRunTime < elapsedMilliseconds) { expectedRunTime += 25000; }

                        // give the application some progress. use the following as an end cap+
                        updateStage?.Invoke((float)Math.Min(.95, Math.Pow((double)elapsedMilliseconds / expectedRunTime, .5)));
                    }
                }

                stopwatch.Stop();
                _Logger.Info(string.Format("Inventory collector exit code = {0}. Total elapsed time = {1} seconds", execution.ExitCode, stopwatch.ElapsedMilliseconds / 1000));
                // Any non-zero exit code is treated as failure. A .tmp file already written stays
                // where it is until the next run deletes it.
                if (execution.ExitCode != 0)
                {
                    _Logger.Error(string.Format("Inventory collector returned error code {0}", execution.ExitCode));
                    return string.Empty;
                }

                execution = null;
                Thread.Sleep(500);

                // Checked again after the run so a cancellation during the final wait takes effect
                // before the output is moved into place.
                Updates.AbortIfCanceled(appName, cancellationToken);

                //Update the Catalog.cab location from .tmp to the actual file
                if (File.Exists(tmpOutputPath))
                {
                    File.Move(tmpOutputPath, destinationFilePath);
                }

                if (!File.Exists(destinationFilePath))
                {
                    _Logger.Info(@"Inventory collector output not found: " + destinationFilePath);
                    return string.Empty;
                }
                // ValidateICDataAndGetICPath returns an empty string for invalid data. In that
                // case the regeneration flag stays set, so the next call runs the collector again.
                path = ValidateICDataAndGetICPath(destinationFilePath);
                if (!string.IsNullOrEmpty(path))
                {
                    _regenrateICOutput = false;
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation can arrive while the collector is still running, so its processes
                // are killed before the exception propagates.
                KillInventoryCollectorAndItsChildren();
                throw;
            }
            catch (Exception ex)
            {
                _Logger.Error(ex.Message, ex);
                throw;
            }

            return path;
        }

        /// <summary>
        /// Kills every process with either of the two collector names, whether or not this service
        /// started it. A failure to kill one process is logged at debug level, and the remaining
        /// processes are still attempted.
        /// </summary>
        private static void KillInventoryCollectorAndItsChildren()
        {
            foreach (var invcolpcProcess in Process.GetProcessesByName(@"InvColPC"))
            {
                try
                {
                    invcolpcProcess.Kill();
                    _Logger.Debug(@"Killed Inventory collector process " + invcolpcProcess.ProcessName);
                }
                catch (Exception ex)
                {
                    _Logger.Debug(ex.Message, ex);
                }
            }

            foreach (var invcolProcess in Process.GetProcessesByName(@"invcol"))
            {
                try
                {
                    invcolProcess.Kill();
                    _Logger.Debug(@"Killed Inventory collector process " + invcolProcess.ProcessName);
                }
                catch (Exception ex)
                {
                    _Logger.Debug(ex.Message, ex);
                }
            }
        }

        /// <summary>
        /// Reports the cache as expired when a new collector was installed or when the output file
        /// is older than the configured CacheTimeoutPeriod. For example, a file written 4000
        /// seconds ago with a 3600-second timeout is dirty.
        /// </summary>
        private static bool IsDirtyInventoryXmlFileCache()
        {
            //If a new IC output is required make the cache as expired.
            if (_regenrateICOutput)
            {
                return true;
            }
            // Callers check that the file exists first; on a missing file GetLastWriteTime returns
            // an early default time, which would also count as expired.
            var fileWriteTime = File.GetLastWriteTime(InventoryCatalog.FilePath);
            TimeSpan diffInTime = DateTime.Now.Subtract(fileWriteTime);
            _Logger.Debug(string.Format(@"Age of the existing inventory collector output file is {0} seconds", diffInTime.TotalSeconds));
            return diffInTime.TotalSeconds > ServiceCfg.Applicability.CacheTimeoutPeriod.TotalSeconds;
        }

        /// <summary>
        /// Returns a usable inventory XML path, checking in order for a missing file, an expired
        /// cache, remediation parameters and invalid contents; any hit regenerates the output. The
        /// existing file is reused only when all checks pass. Demo mode returns the configured demo
        /// file and reports full progress without running anything.
        /// </summary>
        public static string GetLatestInventoryXmlFile(string appName, CancellationToken cancellationToken, Action<float> updateStage = null)
        {
            Updates.AbortIfCanceled(appName, cancellationToken);
            string path;
            if (ServiceCfg.DemoMode.IsEnabled)
            {
                _Logger.Debug(@"Demo Mode: Using the specified demo mode inventory file '" + ServiceCfg.DemoMode.InventoryFile + @"'");
                updateStage?.Invoke(1);
                return ServiceCfg.DemoMode.InventoryFile;
            }
            if (!File.Exists(InventoryCatalog.FilePath))
            {
                _Logger.Info(@"Inventory collector output file does not exist. Getting system inventory.");
                return GetUpdatedInventoryXmlFile(appName, cancellationToken, updateStage);
            }
            if (IsDirtyInventoryXmlFileCache())
            {
                _Logger.Info(@"Inventory collector output file is too old. Updating system inventory.");
                return GetUpdatedInventoryXmlFile(appName, cancellationToken, updateStage);
            }
            // Remediation runs always regenerate the output, because the driver arguments have to
            // reach the collector.
            if (InventoryCollector.IsRemediationParametersSet())
            {
                _Logger.Info(@"New Inventory collector output required for remediation calls.");
                return GetUpdatedInventoryXmlFile(appName, cancellationToken, updateStage);
            }

            path = ValidateICDataAndGetICPath(InventoryCatalog.FilePath);
            if (path == string.Empty)
            {
                _Logger.Info(@"Existing inventory collector output data is invalid, re-generating the inventory collector output.");
                return GetUpdatedInventoryXmlFile(appName, cancellationToken, updateStage);
            }
            return path;
        }

        /// <summary>
        /// Reads whatever inventory is already on disk without running the collector. It prefers
        /// the demo file, then the current output, then the .old archive written by
        /// ArchiveInventoryXmlFile, and returns null when none of them exists.
        /// </summary>
        public static Inventory GetExistingInventory()
        {
            var doc = new XmlDocument();
            // ChangeExtension treats "old" and ".old" alike, so this is the same name
            // ArchiveInventoryXmlFile moves the file to.
            var oldFile = Path.ChangeExtension(InventoryCatalog.FilePath, @"old");
            if (ServiceCfg.DemoMode.IsEnabled)
            {
                _Logger.Debug(@"Demo Mode: Loading the specified demo mode inventory file '" + ServiceCfg.DemoMode.InventoryFile + @"'");
                doc.Load(ServiceCfg.DemoMode.InventoryFile);
            }
            else if (File.Exists(InventoryCatalog.FilePath))
            {
                _Logger.Info(@"Using existing inventory collector output file.");
                doc.Load(InventoryCatalog.FilePath);
            }
            else if (File.Exists(oldFile))
            {
                _Logger.Info(@"Using old inventory collector output file.");
                doc.Load(oldFile);
            }
            else
            {
                return null;
            }

            // Parsing and mapping match GetInventory. MapToArchitecture throws if the operating
            // system architecture name is not an InventoryArchitecture member.
            ScanInventory invcol_scan = new ScanInventory(doc.InnerXml);
            InvColOperatingSystem invcol_os = invcol_scan.GetOperatingSystemInfo();
            List<InvColDevice> invcol_devices = invcol_scan.GetSystemDevices();
            InvColSystem invcol_system = invcol_scan.GetSystemInfo();
            return new Inventory(invcol_scan.GetTimeStamp(), MapToOperatingSystem(invcol_os), MapToInventorySystem(invcol_system), MapToDevices(invcol_devices));
        }

        /// <summary>
        /// Like GetExistingInventory, but may run the collector first through
        /// GetLatestInventoryXmlFile. Returns null when no valid output could be produced; XML load
        /// errors propagate to the caller.
        /// </summary>
        public static Inventory GetInventory(string appName, CancellationToken cancellationToken, Action<float> updateStage = null)
        {
            Updates.AbortIfCanceled(appName, cancellationToken);
            var doc = new XmlDocument();
            if (ServiceCfg.DemoMode.IsEnabled)
            {
                _Logger.Debug(@"Demo Mode: Loading the specified demo mode inventory file '" + ServiceCfg.DemoMode.InventoryFile + @"'");
                doc.Load(ServiceCfg.DemoMode.InventoryFile);
            }
            else
            {
                var inventoryFile = GetLatestInventoryXmlFile(appName, cancellationToken, updateStage);
                if (string.IsNullOrEmpty(inventoryFile))
                {
                    return null;
                }
                doc.Load(inventoryFile);
            }

            ScanInventory invcol_scan = new ScanInventory(doc.InnerXml);
            InvColOperatingSystem invcol_os = invcol_scan.GetOperatingSystemInfo();
            List<InvColDevice> invcol_devices = invcol_scan.GetSystemDevices();
            InvColSystem invcol_system = invcol_scan.GetSystemInfo();
            return new Inventory(invcol_scan.GetTimeStamp(), MapToOperatingSystem(invcol_os), MapToInventorySystem(invcol_system), MapToDevices(invcol_devices));
        }
        /// <summary>
        ///     Get the current system id
        /// </summary>
        public static string GetSystemId()
        {
            // IDs are resolved in order from the test setting, the cache, WMI outside demo mode,
            // and finally the saved inventory. The test ID is not cached, and an empty result
            // leaves the cache empty so later calls try again.
            if (MiscSettings.Test.TestSystemID != null)
            {
                _Logger.Info(string.Format(@"Using Test System ID: {0}", MiscSettings.Test.TestSystemID));
                return MiscSettings.Test.TestSystemID;
            }

            if (!string.IsNullOrEmpty(_systemId))
            {
                _Logger.Info(@"Using Cached System ID: " + _systemId);
                return _systemId;
            }

            if (ServiceCfg.DemoMode.IsEnabled == false)
            {
                _Logger.Info(@"Getting System ID from WMI");
                string systemIdFromWmi = GetSystemIdFromWmi();
                if (!string.IsNullOrWhiteSpace(systemIdFromWmi))
                {
                    _systemId = systemIdFromWmi;
                    _Logger.Info(@"System ID from WMI: " + _systemId);
                    return _systemId;
                }
            }

            Inventory inventory = GetExistingInventory();
            if (inventory == null)
            {
                _Logger.Warn(@"Unable to get existing inventory");
                return string.Empty;
            }
            // For an integer SystemId, {0:X4} gives at least four uppercase hex digits, e.g. 1234
            // becomes 04D2, matching the four-character form IsValidSystemId accepts from WMI.
            _systemId = string.Format(@"{0:X4}", inventory.System.SystemId);
            _Logger.Info(@"System ID from Inventory: " + _systemId);
            return _systemId;
        }


        //-----------------------------------------------------------------------
        /// <summary>
        /// This function get System Id form WMI. WMI has some permission issue on different OS like Win2003, Win2008. So it's better to run this function using wrapper class.
        /// </summary>
        /// <returns>System Id, if failed returns string.Empty</returns>

        private static string GetSystemIdFromWmi()
        {
            // For each computer system, OEMStringArray is tried before SystemSKUNumber. The first
            // value that passes IsValidSystemId is returned uppercased, and any exception outside
            // the inner catch ends the search with an empty result.
            string systemId = string.Empty;
            try
            {
                // Win32_ComputerSystem through the project's WMI wrapper (which reads the stand-in machine under Mono)
                {
                    foreach (FrameworkCore.WMI.ComputerSystem computerSystem in FrameworkCore.WMI.ComputerSystem.GetInstances())
                    {
                        // Pairing each property value with its name lets one loop handle both
                        // properties in a fixed order.
                        foreach (var system_property in new[] { (Name: @"OEMStringArray", Value: (object)computerSystem.OEMStringArray), (Name: @"SystemSKUNumber", Value: (object)computerSystem.SystemSKUNumber) })
                        {
                            if (system_property.Name.Equals(@"OEMStringArray", StringComparison.InvariantCultureIgnoreCase))
                            {
                                try
                                {
                                    string[] systemIds = (string[])system_property.Value;
                                    if (systemIds != null && systemIds.Length > 0)
                                    {
                                        // Takes the second OEM string and keeps the text between
                                        // its first '[' and first ']'. Both IndexOf calls run on
                                        // the unmodified string, so "abc[0a5c]" becomes "0a5c",
                                        // which is returned as "0A5C".
                                        systemId = systemIds[1];
                                        systemId = systemId.Remove(systemId.IndexOf(@"]")).Substring(systemId.IndexOf(@"[") + 1);
                                        if (IsValidSystemId(systemId))
                                        {
                                            return systemId.ToUpperInvariant();
                                        }
                                        // Cleared so the SKU branch, which runs only when systemId
                                        // is empty, gets its turn.
                                        systemId = string.Empty;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A string without brackets throws inside this try; the error
                                    // is logged and the SKU property is tried next.
                                    _Logger.Debug(@"Failed to get system ID from WMI using OEMStringArray Property", ex);
                                    systemId = string.Empty;
                                }
                            }
                            if (string.IsNullOrEmpty(systemId) && system_property.Name.Equals(@"SystemSKUNumber", StringComparison.InvariantCultureIgnoreCase))
                            {
                                systemId = system_property.Value.ToString();
                                if (IsValidSystemId(systemId))
                                {
                                    return systemId.ToUpperInvariant();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _Logger.Debug(@"Unable to get system ID from WMI", ex);
            }

            return string.Empty;
        }


        /// <summary>
        /// Accepts exactly four hexadecimal characters in either case: "0a5C" passes, "0A5" fails
        /// on length, and "0G5C" fails on the G.
        /// </summary>
        private static bool IsValidSystemId(string systemId)
        {
            if (string.IsNullOrWhiteSpace(systemId))
            {
                return false;
            }

            const int validSystemIdLength = 4;
            if (systemId.Length != validSystemIdLength)
            {
                return false;
            }

            return systemId.ToUpperInvariant().ToCharArray().All(c => ('0' <= c && c <= '9') || ('A' <= c && c <= 'F'));
        }


        /// <summary>
        /// Moves the current output to the .old name, replacing any earlier archive; File.Delete
        /// does not throw when no .old file exists. If archiving fails, the current file is deleted
        /// instead, so it is not read later as current inventory.
        /// </summary>
        public static void ArchiveInventoryXmlFile()
        {
            if (ServiceCfg.DemoMode.IsEnabled)
            {
                _Logger.Debug(@"Demo Mode: Skipping archiving of the inventory XML file");
                return;
            }

            var invColfilePath = InventoryCatalog.FilePath;
            try
            {
                if (!File.Exists(invColfilePath))
                {
                    _Logger.Info(@"Inventory XML file does not exist [" + invColfilePath + @"]");
                    return;
                }

                //Ensure the old file does not exist
                var invColOldPath = Path.ChangeExtension(invColfilePath, @".old");
                File.Delete(invColOldPath);

                _Logger.Info(@"Moving the inventory XML file to [" + invColOldPath + @"]");
                File.Move(invColfilePath, invColOldPath);
            }
            catch (Exception ex)
            {
                _Logger.Warn(@"Unable to archive the inventory XML file [" + invColfilePath + @"]");
                _Logger.Error(ex.Message);

                //ensure the file doesn't already exist, to prevent invalid inventory calculations in reporting
                try
                {
                    _Logger.Info(@"Deleting the inventory XML file [" + invColfilePath + @"]");
                    File.Delete(invColfilePath);
                }
                catch (Exception ex2)
                {
                    _Logger.Warn(@"Unable to delete the inventory XML file [" + invColfilePath + @"]");
                    _Logger.Error(ex2.Message);
                }
            }
        }

        /// <summary>
        /// Skips devices whose ComponentID is present but not an integer, and keeps devices with
        /// none. Later checks overwrite earlier ones, so precedence runs ExtensionID,
        /// PackageFamilyName, SoftwareComponentClassID, ACPI/PnP, PCI, then component. A device
        /// matching none of these becomes a default InventoryComponentDevice.
        /// </summary>
        private static List<InventoryDevice> MapToDevices(List<InvColDevice> legacyDevices)
        {
            List<InventoryDevice> inventoryDevices = new List<InventoryDevice>();
            foreach (InvColDevice legacyDevice in legacyDevices)
            {
                if (string.IsNullOrWhiteSpace(legacyDevice.ComponentID))
                {
                    _Logger.Info("Component ID is null/empty");
                }
                else
                {
                    int temp;
                    if (!int.TryParse(legacyDevice.ComponentID, out temp))
                    {
                        _Logger.Error("Ignoring device entry for '" + legacyDevice.Display + "'. Invalid ComponentID encountered: '" + legacyDevice.ComponentID + @"'");
                        continue;
                    }
                }

                bool hasComponentId = !string.IsNullOrWhiteSpace(legacyDevice.ComponentID);
                bool hasVendorId = !string.IsNullOrWhiteSpace(legacyDevice.VendorID);
                bool hasPnpProduct = !string.IsNullOrWhiteSpace(legacyDevice.PnpProductID);
                bool hasSoftwareComponentClassID = !string.IsNullOrWhiteSpace(legacyDevice.SoftwareComponentClassID);
                bool hasPackageFamilyName = !string.IsNullOrWhiteSpace(legacyDevice.PackageFamilyName);
                bool hasExtensionId = !string.IsNullOrWhiteSpace(legacyDevice.ExtensionID);

                // ComponentID "123" alone gives a component device, and ComponentID plus
                // PnpProductID gives ACPI/PnP. VendorID without ComponentID gives PCI. ComponentID
                // with VendorID but no PnpProductID matches none of the three.
                bool isComponentDevice = (hasComponentId && !hasPnpProduct && !hasVendorId);
                bool isPciDevice = (hasVendorId && !hasComponentId);
                bool isAcpiPnpDevice = hasPnpProduct && hasComponentId;

                InventoryDevice inventoryDevice = new InventoryComponentDevice();

                string display = legacyDevice.Display;
                // Applications are mapped for every kept device, whichever device type it ends up
                // as.
                List<InventoryApplication> deviceApplications = MapToInventoryApplication(legacyDevice.DeviceApplications);
                if (isComponentDevice)
                {
                    inventoryDevice = new InventoryComponentDevice(uint.Parse(legacyDevice.ComponentID), display, deviceApplications, legacyDevice.ServiceTag);
                }

                if (isPciDevice)
                {
                    inventoryDevice = new InventoryPciDevice(legacyDevice.VendorID, legacyDevice.SubVendorID, legacyDevice.DeviceID, legacyDevice.SubDeviceID, legacyDevice.Bus, legacyDevice.Device, legacyDevice.Function, display, deviceApplications);
                }

                if (isAcpiPnpDevice)
                {
                    inventoryDevice = new InventoryAcpiPnpDevice(uint.Parse(legacyDevice.ComponentID), legacyDevice.AcpiID, legacyDevice.PnpID, legacyDevice.PnpProductID, legacyDevice.HardwareID, display, deviceApplications);
                }

                if (hasSoftwareComponentClassID)
                {
                    inventoryDevice = new InventorySoftwareComponentDevice(legacyDevice.SoftwareComponentClassID, display, deviceApplications);
                }

                if (hasPackageFamilyName)
                {
                    inventoryDevice = new InventoryApplicationComponentDevice(legacyDevice.PackageFamilyName, display, deviceApplications);
                }

                if (hasExtensionId)
                {
                    inventoryDevice = new InventoryExtensionDevice(legacyDevice.ExtensionID, display, deviceApplications);
                }

                inventoryDevices.Add(inventoryDevice);
            }
            return inventoryDevices;
        }

        /// <summary>
        /// Any application that fails to map is logged and dropped; the rest are still returned.
        /// </summary>
        private static List<InventoryApplication> MapToInventoryApplication(List<InvColApplication> legacyDeviceApplications)
        {
            List<InventoryApplication> inventoryApplications = new List<InventoryApplication>();
            foreach (InvColApplication legacyDeviceApplication in legacyDeviceApplications)
            {
                try
                {
                    inventoryApplications.Add(new InventoryApplication(ComponentType.Create(new ComponentTypeValue(legacyDeviceApplication.ComponentType)), legacyDeviceApplication.Version, legacyDeviceApplication.PackageVersion, legacyDeviceApplication.Display));
                }
                catch (Exception e)
                {
                    _Logger.Warn("Unable to map InvColApplication '" + legacyDeviceApplication.Display + "' to InventoryApplication", e);
                }
            }
            return inventoryApplications;
        }

        private static InventorySystem MapToInventorySystem(InvColSystem legacySystem)
        {
            return new InventorySystem(legacySystem.SystemID);
        }

        private static InventoryOperatingSystem MapToOperatingSystem(InvColOperatingSystem legacyOs)
        {
            return new InventoryOperatingSystem(legacyOs.Vendor, MapToArchitecture(legacyOs.Arch), GetOperatingSystemVersion(legacyOs), GetServicePackVersion(legacyOs));
        }

        private static string GetOperatingSystemVersion(InvColOperatingSystem legacyOs)
        {
            // An empty minor version is written as 0, e.g. major "10", minor "" and build "19045"
            // give "10.0.19045".
            string minor = string.IsNullOrWhiteSpace(legacyOs.MinorVersion) ? @"0" : legacyOs.MinorVersion;
            return legacyOs.MajorVersion + @"." + minor + @"." + legacyOs.BuildNumber;
        }

        /// <summary>
        /// Major "0" or empty gives "". Major "2" with minor "0" or empty gives "2", and "2" with
        /// "1" gives "2.1".
        /// </summary>
        private static string GetServicePackVersion(InvColOperatingSystem legacyOs)
        {
            if (string.IsNullOrEmpty(legacyOs.SPMajorVersion) || legacyOs.SPMajorVersion == @"0")
            {
                return string.Empty;
            }

            if (string.IsNullOrEmpty(legacyOs.SPMinorVersion) || legacyOs.SPMinorVersion == @"0")
            {
                return legacyOs.SPMajorVersion;
            }

            return legacyOs.SPMajorVersion + @"." + legacyOs.SPMinorVersion;
        }

        private static InventoryArchitecture MapToArchitecture(string legacyOsArch)
        {
            // Enum.Parse here is case-sensitive and throws on a name that is not an
            // InventoryArchitecture member; the exception reaches the callers of GetInventory and
            // GetExistingInventory.
            return (InventoryArchitecture)Enum.Parse(typeof(InventoryArchitecture), legacyOsArch);
        }

        /// <summary>
        /// Logs before and after VerificationProvider.VerifyHash and returns its result unchanged.
        /// </summary>
        private static bool ValidateFileHash(string filePath, string hashValue, HashType hashType)
        {
            var isValid = false;
            _Logger.Info(string.Format(@"Validating {0} file hash for {1}", hashType, Path.GetFileName(filePath)));

            if(VerificationProvider.VerifyHash(filePath,hashValue,hashType))
            {
                isValid = true; 
            }

            _Logger.Info(string.Format(@"Valid {0} file hash: {1}", hashType, isValid));
            return isValid;
        }

        /// <summary>
        /// Any error reading the update path is logged and turned into an empty string.
        /// </summary>
        private static string GetUpdatedInventoryAppPath()
        {
            try
            {
                return InventoryCollector.UpdateExecutablePathName;
            }
            catch (Exception e)
            {
                _Logger.Error(@"Unable to retrieve inventory application path.", e);
                _Logger.Error(e.StackTrace);
            }

            return string.Empty;
        }
 
        /// <summary>
        ///  Gets the version information for the specified fileName.
        /// </summary>
        public static Version GetFileVersion(string file)
        {
            try
            {
                FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(file);
                return Version.Parse(string.Format($@"{versionInfo.FileVersion}.{versionInfo.ProductPrivatePart}"));
            }
            catch (Exception ex)
            {
                _Logger.Error(@"GetFileVersion failed: " + file + ". Returning 0.0.0.0 as Version");
                _Logger.Error(ex.StackTrace);
                return new Version(@"0.0.0.0");
            }
        }

        /// <summary>
        /// Returns the path unchanged when ScanInventory accepts its data, and an empty string
        /// otherwise. An exception while checking counts as invalid data.
        /// </summary>
        private static string ValidateICDataAndGetICPath(string icPath)
        {
            bool isInvalidIC;
            string validIcPath = icPath;
            try
            {
                isInvalidIC = ScanInventory.IsICDataInvalid(validIcPath);
            }
            catch (Exception e)
            {
                _Logger.Error(@"Error retrieving inventory collector data", e);
                isInvalidIC = true;
            }

            if (isInvalidIC == true)
            {
                _Logger.Info(@"Inventory collector data is invalid: " + validIcPath);
                validIcPath = string.Empty;
            }
            return validIcPath;
        }
    }
}
