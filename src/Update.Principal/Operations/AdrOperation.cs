/*
 * Restores a machine's drivers from one driver package. It collects a system inventory and gets
 * the package either from a path or URL the caller supplies, or by matching the inventory against
 * a downloaded, signature-checked catalog. It then checks the package's signature, extracts it and
 * installs its drivers. Main drives the run, calling Pass1 for anything that must be downloaded
 * and Pass2 for extraction and installation. These steps share instance fields:
 * _DriversCabLocalFilePath is set by Pass1 or Main, _Inventory feeds both catalog matching and the
 * installer, and _DriverLibraryInstaller is built in Pass2 and later read by Main. Most abort
 * calls pass CleanUpWorkingFolder so that the shared working folder is emptied.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Torritix.Obviria.FrameworkCore.Utility;
using Torritix.Obviria.Logger;
using Torritix.Obviria.ServiceShell.Logger;
using Torritix.Obviria.Transfer;
using Torritix.Obviria.Update.Operations;
using Torritix.Obviria.Update.Operations.Domain;
using Torritix.Obviria.Update.Verification;
using Torritix.Obviria.Update.XmlModels;
using Torritix.Obviria.Update.XmlModels.ADR;
using Torritix.Obviria.Verification;

namespace Torritix.Obviria.Update.Operations
{
    internal class AdrOperation : UpdateOperation
    {
        /// <summary>
        /// Name of the manifest that must exist in the working folder after the catalog cab is
        /// extracted; if it is missing, the catalog lookup fails.
        /// </summary>
        private readonly string DRIVER_PACKAGE_CATALOG_NAME = "DriverPackCatalog.xml";
        /// <summary>
        /// Fixed catalog location, downloaded only when the caller gave no package location.
        /// </summary>
        private readonly string DEFAULT_DRIVER_PACKAGE_CATALOG_LOCATION = "https://downloads.example/catalog/DriverPackCatalog.CAB";

        /// <summary>
        /// Prefixed to the catalog's BaseLocation, which is combined with a package path to form
        /// the download URI.
        /// </summary>
        private const string URL_SCHEME = "https://";

        /// <summary>
        /// The working subfolder of Advanced Driver Restore.
        /// </summary>
        private const string ADR_SUBFOLDER_NAME = "ADR_working";

        /// <summary>
        /// Together with the next two, these are the only extensions path validation accepts for a
        /// caller-supplied package. Only .cab and .exe select an extraction routine in Pass2.
        /// </summary>
        private const string CAB_EXTENSION = ".cab";
        private const string DUP_EXTENSION = ".exe";
        private const string XML_EXTENSION = ".xml";

        /// <summary>
        /// Designates that a reboot is acceptable
        /// </summary>
        private readonly bool _RebootConsent;

        /// <summary>
        /// A null value means the package must be found through the catalog; Pass1 then overwrites
        /// this field with the resolved package URI.
        /// </summary>
        private Uri _DriverCabSourceLocation;
        /// <summary>
        /// Stays empty until Pass1 sets it to the downloaded file or Main sets it to a local caller
        /// path; the signature check, hash check and extraction all read it.
        /// </summary>
        private string _DriversCabLocalFilePath = string.Empty;
        /// <summary>
        /// Left null by the first constructor, so no extended parameters are read for that form of
        /// the operation.
        /// </summary>
        private Dictionary<string, object> _ExtendedParameters;

        private string _WorkingDirectory;
        /// <summary>
        /// Filled before any package lookup; the catalog uses it to pick a package and the
        /// installer uses it to match drivers.
        /// </summary>
        private Inventory _Inventory;
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(AdrOperation));
        /// <summary>
        /// Created only in Pass2, so Main may read IsRebootRequired and the results from it only
        /// after Pass2 returns.
        /// </summary>
        private DriverLibraryInstaller _DriverLibraryInstaller;

        /// <summary>
        /// Builds a plain OperationRequest and stores no extended parameters, so notification
        /// suppression cannot be requested this way.
        /// </summary>
        public AdrOperation(
            ApplicationInfo applicationInfo,
            bool rebootConsent,
            ProxyInfo proxyInfo = null,
            Uri cabFilePath = null,
            [System.Runtime.CompilerServices.CallerMemberName] string invocationName = null)
            : base(new OperationRequest(applicationInfo, invocationName), proxyInfo)
        {
            _DriverCabSourceLocation = cabFilePath;
            _RebootConsent = rebootConsent;
            _Monitor.BusyCategory = Configuration.ServiceStateMonitor.OperationCategory.Install;
        }

        /// <summary>
        /// Passes the reboot consent and extended parameters into the DriverRestoreRequest as well
        /// as keeping them in fields for Main.
        /// </summary>
        public AdrOperation(
            ApplicationInfo applicationInfo,
            bool rebootConsent,
            Dictionary<string, object> extendedParameters,
            ProxyInfo proxyInfo = null,
            Uri cabFilePath = null,
            [System.Runtime.CompilerServices.CallerMemberName] string invocationName = null)
            : base(new DriverRestoreRequest(applicationInfo, invocationName, rebootConsent, extendedParameters),
                  proxyInfo)
        {
            _DriverCabSourceLocation = cabFilePath;
            _RebootConsent = rebootConsent;
            _ExtendedParameters = extendedParameters;
            _Monitor.BusyCategory = Configuration.ServiceStateMonitor.OperationCategory.Install;
        }

        /// <summary>
        /// Each StageWeight pairs a stage entered by Main, Pass1 or Pass2 with a relative weight.
        /// The weights total 17, and download is the heaviest at 4.
        /// </summary>
        protected override StageWeight[] StagesToPerform
        {
            get
            {
                return new[]
                {
                    new StageWeight(ProgressStage.InventoryCollectionFromADR, 1),
                    new StageWeight(ProgressStage.LocateDriverPackageCatalog, 1),
                    new StageWeight(ProgressStage.DownloadDriverPackage, 4),
                    new StageWeight(ProgressStage.VerifyDriverPackage, 3),
                    new StageWeight(ProgressStage.ExtractDriverPackage, 3),
                    new StageWeight(ProgressStage.SystemRestore, 2),
                    new StageWeight(ProgressStage.InstallDriverPackage, 3)
                };
            }
        }

        /// <summary>
        /// Runs the full restore in a fixed order: working folder, inventory, package source,
        /// signature check, Pass2, cleanup, then reboot scheduling. That order matters because each
        /// step reads fields set by the one before it.
        /// </summary>
        protected override OperationResult Main(CancellationToken cancellationToken)
        {
            if (!SetupWorkingDirectory())
            {
                // This abort passes no cleanup callback, because setup failed and no working
                // folder can be assumed.
                AbortWithException(new Exception("Cannot start ADR"));
            }
            bool suppressNotification = false;
            if (ExtendedParameters.CheckExtendedParamsExists(_ExtendedParameters))
            {
                AdrOperation.LogExtendedParameters(_ExtendedParameters);
                var suppressNotificationParameter =
                    ExtendedParameters.GetValidExtendedParameter("SUPPRESS_NOTIFICATION",
                        _ExtendedParameters);
                // The parameter value must be a boxed bool, because it is cast directly. A missing
                // value leaves notifications enabled.
                suppressNotification =
                    suppressNotificationParameter != null &&
                    (bool)suppressNotificationParameter;
            }

            AbortIfCanceled(cancellationToken, this.CleanUpWorkingFolder);
            EnterStage(ProgressStage.InventoryCollectionFromADR);
            try
            {
                _Inventory = GetSystemInventory(cancellationToken);
            }
            catch (OperationCanceledException)
            {
                // Cancellation during inventory collection is turned into a normal canceled abort
                // rather than reported as an inventory failure.
                AbortIfCanceled(cancellationToken, this.CleanUpWorkingFolder);
            }
            catch (Exception ex)
            {
                AbortWithException(new Exception("IC failed.", ex), this.CleanUpWorkingFolder);
            }

            ExitStage(ProgressStage.InventoryCollectionFromADR);

            string driverPkgCabEmbededPath;
            bool isRemote;
            bool isNetworkPath;

            // If a driver cab was provided by the user, try to use it
            if (null != _DriverCabSourceLocation)
            {
                // Also returns the resolved local path and whether the location is remote or on
                // the network. Failures are only logged through the reporter callback.
                var validationResult = FilePathUtility.ValidateFilePath(_DriverCabSourceLocation.ToString(),
                    out driverPkgCabEmbededPath,
                    out isRemote,
                    out isNetworkPath,
                    isFileCheck: true,
                    supportedExtension: new[] { XML_EXTENSION, CAB_EXTENSION, DUP_EXTENSION },
                    exceptionReporter: (exc) => _Logger.Error(exc.Message));

                if (validationResult == FilePathUtility.PathValidationResult.FileNotFound)
                {
                    AbortWithException(new Exception("Driver file does not exist."), this.CleanUpWorkingFolder);
                }
                else if (validationResult != FilePathUtility.PathValidationResult.Success)
                {
                    AbortWithException(new Exception("Driver file is not a valid path."), this.CleanUpWorkingFolder);
                }
                else if (isRemote)
                {
                    // A remote caller location is downloaded as-is. Because
                    // _DriverCabSourceLocation is not null here, Pass1 skips the catalog lookup
                    // and the hash check.
                    Pass1(cancellationToken);
                }
                else
                {
                    // A local file is used in place, without being copied into the working folder.
                    _DriversCabLocalFilePath = driverPkgCabEmbededPath;
                }
            }
            else
            {
                Pass1(cancellationToken);
            }

            // Checked for every package source, whether it was downloaded through the catalog,
            // downloaded from a caller URL, or is a caller's local file.
            if (!VerificationWrapper.SafeIsTorritixSigned(_DriversCabLocalFilePath))
            {
                var message = $"Package [{_DriversCabLocalFilePath}] is not signed.";
                _Logger.Warn(message);
                _Logger.ActivityNormal(ApplicationName, message, method: "Main");
                AbortWithException(new Exception("CAB/DUP file is not signed."), this.CleanUpWorkingFolder);
            }

            Pass2(cancellationToken);

            // The working folder is emptied before reboot handling, because the installed drivers
            // no longer need the extracted files.
            CleanUpWorkingFolder();

            ScheduleARebootOrNotifyIfNeeded(
                _RebootConsent,
                _DriverLibraryInstaller.IsRebootRequired,
                suppressNotification,
                false);

            _Logger.ActivityNormal(ApplicationName, "Advanced Driver Restore installation complete.", method: "Main");
            ReportOperationComplete();
            // The result carries the installer's timestamp, per-driver results and reboot flag,
            // all produced during Pass2.
            return new DriverRestoreApplyResult(_DriverLibraryInstaller.TimeStamp,
                _DriverLibraryInstaller.InstallResults, _DriverLibraryInstaller.IsRebootRequired);
        }

        /// <summary>
        /// Parse the Driver Library Catalog Manifest for current system and download the driver package.
        /// </summary>
        /// <param name="cancellationToken"></param>
        private void Pass1(CancellationToken cancellationToken)
        {
            // Stays null when the caller supplied a remote URL. The logging defaults and releaseId
            // below depend on that.
            DriverPackage driverPackage = null;
            // Set only when the catalog lookup runs, and it later gates hash verification.
            // Caller-supplied URLs have no catalog hash to check against.
            bool shouldClearDriverCabSourceLocation = false;
            string releaseId;

            if (_DriverCabSourceLocation == null)
            {
                shouldClearDriverCabSourceLocation = true;
                AbortIfCanceled(cancellationToken, this.CleanUpWorkingFolder);
                EnterStage(ProgressStage.LocateDriverPackageCatalog);

                _Logger.ActivityNormal(ApplicationName, "Locating system driver library...", method: "Pass1");

                // A false return may be caused by cancellation during the download, so
                // cancellation is checked before the failure is reported as an error.
                if (!GetDriverLibraryCatalogFromTorritixServer(cancellationToken, out var driverLibraryCatalog))
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        AbortIfCanceled(cancellationToken, this.CleanUpWorkingFolder);
                    }
                    else
                    {
                        AbortWithException(new Exception("Failed to get applicable driver package."),
                            this.CleanUpWorkingFolder);
                    }
                }

                AbortIfCanceled(cancellationToken, this.CleanUpWorkingFolder);
                // Matches the collected inventory against the catalog. A null result means the
                // catalog has no package for this system.
                driverPackage = driverLibraryCatalog.GetDriverPackageBySystem(_Inventory);
                if (driverPackage == null)
                {
                    AbortWithException(
                        new SystemNotSupportedException("Advanced Driver Restore: System not supported."),
                        this.CleanUpWorkingFolder);
                }

                var baseUri = new Uri(URL_SCHEME + driverLibraryCatalog.BaseLocation);
                // Resolves the package path relative to the catalog base. For example, a base
                // ending in a/b with path c.cab gives a/c.cab, while a base ending in a/b/ gives
                // a/b/c.cab.
                _DriverCabSourceLocation = new Uri(baseUri, driverPackage.Path);

                _Logger.Debug($"Driver cab found at [{_DriverCabSourceLocation}]");
                ExitStage(ProgressStage.LocateDriverPackageCatalog);
            }

            // Without a catalog entry, the URI's absolute path stands in as the identifier in
            // download log messages.
            releaseId = driverPackage != null ? driverPackage.ReleaseID : _DriverCabSourceLocation.AbsolutePath;

            AbortIfCanceled(cancellationToken, this.CleanUpWorkingFolder);
            EnterStage(ProgressStage.DownloadDriverPackage, _DriverCabSourceLocation.LocalPath);

            // The local file keeps the last segment of the source path. Its extension later
            // decides whether Pass2 extracts it as a cab or as an exe package.
            _DriversCabLocalFilePath =
                Path.Combine(_WorkingDirectory, Path.GetFileName(_DriverCabSourceLocation.LocalPath));

            // Catalog details are logged when they are known, and N/A or zero values when the
            // package came from a caller URL. Status is added once the download outcome is known.
            LogPropertyDictionary logProperties = new LogPropertyDictionary
            {
                {"Type", "Download"},
                {"ReleaseID", driverPackage != null ? driverPackage.ReleaseID : "N/A"},
                {"DriverCabFileName", driverPackage?.DriverCabFileName},
                {"Version", driverPackage != null ? driverPackage.TorritixVersion : "N/A"},
                {"Date", driverPackage != null ? driverPackage.ReleaseDate : "N/A"},
                {"Size", driverPackage != null ? driverPackage.Size : 0}
            };

            if (!DownloadFile(ApplicationIdentifier,
                _DriverCabSourceLocation,
                _DriversCabLocalFilePath,
                ProxyInfo,
                cancellationToken,
                true,
                (op) =>
                {
                    if (op.TransferStatus == TransferOperationStatus.Transferring)
                    {
                        // Progress is reported only while bytes are actually moving, so updates in
                        // other transfer states do not move the stage bar.
                        UpdateStage(op.BytesTransferred, op.TotalBytesToTransfer);
                    }
                }))
            {
                // A failed download caused by cancellation is logged as Canceled and aborted as a
                // cancel; any other failure is logged as Unsuccessful and aborted with an error.
                if (cancellationToken.IsCancellationRequested)
                {
                    logProperties["Status"] = "Canceled";
                    _Logger.ActivityNormal(ApplicationName, "Download Driver Library : " + releaseId,
                        logProperties, method: "Pass1");

                    AbortIfCanceled(cancellationToken, this.CleanUpWorkingFolder);
                }
                else
                {
                    logProperties["Status"] = "Unsuccessful";
                    _Logger.ActivityNormal(ApplicationName, "Download Driver Library : " + releaseId,
                        logProperties, method: "Pass1");
                    AbortWithException(new Exception("Cannot download drivers."), this.CleanUpWorkingFolder);
                }
            }


            logProperties["Status"] = "Successful";
            _Logger.ActivityNormal(ApplicationName, "Download Driver Library : " + releaseId,
                logProperties, method: "Pass1");
            ExitStage(ProgressStage.DownloadDriverPackage);

            if (shouldClearDriverCabSourceLocation)
            {
                // Verifies the downloaded file against the hash published in the catalog entry.
                AbortIfCanceled(cancellationToken, this.CleanUpWorkingFolder);
                EnterStage(ProgressStage.VerifyDriverPackage, _DriversCabLocalFilePath);
                GetDriverPkgHashInfo(driverPackage, out var driverPkgHashType, out var driverPkgHash);

                // MD5 is accepted only when the catalog domain allows it. Otherwise a package
                // whose best hash is MD5 is rejected even if it would match.
                if (!CatalogDomain.IsMd5Supported() && driverPkgHashType == HashType.MD5)
                {
                    AbortWithException(new Exception("Unverified driver package."), this.CleanUpWorkingFolder);
                }

                // An empty hash means the catalog entry had no MD5 value and no usable algorithm
                // entry, so the package cannot be verified.
                if (string.IsNullOrWhiteSpace(driverPkgHash))
                {
                    AbortWithException(new Exception("Unverified driver package, invalid hash value found."),
                        this.CleanUpWorkingFolder);
                }

                if (!VerificationProvider.VerifyHash(_DriversCabLocalFilePath, driverPkgHash, driverPkgHashType))
                {
                    AbortWithException(new Exception("Unverified driver package."), this.CleanUpWorkingFolder);
                }

                ExitStage(ProgressStage.VerifyDriverPackage);
            }
        }

        /// <summary>
        /// Pass2 installs the drivers from driver library manifest.
        /// </summary>
        /// <param name="cancellationToken"></param>
        private void Pass2(CancellationToken cancellationToken)
        {
            // Pass2 extracts the package into a drivers subfolder, validates it, creates a restore
            // point and then runs two install passes.
            AbortIfCanceled(cancellationToken, this.CleanUpWorkingFolder);
            EnterStage(ProgressStage.ExtractDriverPackage, _DriversCabLocalFilePath);

            string extractedDriverFolder = Path.Combine(_WorkingDirectory, "drivers");
            if (!Directory.Exists(extractedDriverFolder))
            {
                _Logger.Debug($"Creating directory [{extractedDriverFolder}]");
                Directory.CreateDirectory(extractedDriverFolder);
            }

            string driverPackageExtension = Path.GetExtension(_DriversCabLocalFilePath);
            // The comparison ignores case, so .CAB and .Exe are accepted. A package with an .xml
            // extension matches neither branch and nothing is extracted.
            bool isCab = driverPackageExtension.Equals(CAB_EXTENSION, StringComparison.OrdinalIgnoreCase);
            bool isDup = driverPackageExtension.Equals(DUP_EXTENSION, StringComparison.OrdinalIgnoreCase);

            // Thanks to short-circuiting, ExtractCab runs only for a .cab file. The cancellation
            // check inside the progress callback can abort in the middle of an extraction.
            if (isCab && !ExtractCab(_DriversCabLocalFilePath, extractedDriverFolder,
                (progress) =>
                {
                    AbortIfCanceled(cancellationToken, this.CleanUpWorkingFolder);
                    UpdateStage(progress);
                }))
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    AbortIfCanceled(cancellationToken, this.CleanUpWorkingFolder);
                }
                else
                {
                    AbortWithException(new Exception("Cannot extract drivers from CAB file."), this.CleanUpWorkingFolder);
                }
            }
            else if (isDup && !ExtractDup(_DriversCabLocalFilePath, extractedDriverFolder,
                (progress) =>
                {
                    AbortIfCanceled(cancellationToken, this.CleanUpWorkingFolder);
                    UpdateStage(progress);
                }))
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    AbortIfCanceled(cancellationToken, this.CleanUpWorkingFolder);
                }
                else
                {
                    AbortWithException(new Exception("Cannot extract drivers from DUP file."), this.CleanUpWorkingFolder);
                }
            }
            ExitStage(ProgressStage.ExtractDriverPackage);

            AbortIfCanceled(cancellationToken, this.CleanUpWorkingFolder);
            // Built from the extracted folder and the inventory. It must exist before Main reads
            // the reboot flag and results.
            _DriverLibraryInstaller = new DriverLibraryInstaller(extractedDriverFolder, _Inventory);

            if (!_DriverLibraryInstaller.Validate(out var driverLibraryErrors))
            {
                AbortWithException(new InvalidDriverPackageException(driverLibraryErrors), this.CleanUpWorkingFolder);
            }

            AbortIfCanceled(cancellationToken, this.CleanUpWorkingFolder);
            EnterStage(ProgressStage.SystemRestore);
            // A failed restore point is only logged, and installation continues.
            if (!CreateSystemRestore())
            {
                _Logger.Debug("Cannot create system restore.");
                // Do not fail here.
            }

            ExitStage(ProgressStage.SystemRestore);

            AbortIfCanceled(cancellationToken, this.CleanUpWorkingFolder);
            EnterStage(ProgressStage.InstallDriverPackage);
            // First install pass. Index + 1 gives a 1-based count for progress, so for example the
            // third of five drivers reports 3 of 5. Each driver is logged with its install status
            // and install log.
            _DriverLibraryInstaller.InstallAll((progress) =>
            {
                AbortIfCanceled(cancellationToken, this.CleanUpWorkingFolder);
                UpdateStage(progress.Index + 1, progress.Total, progress.Driver.DeviceDescription, 0, false);

                _Logger.ActivityNormal(ApplicationName, "Advanced Driver Restore Install: " + progress.Driver.ReleaseID + " (" + progress.Driver.ReleaseType + ")",
                    new LogPropertyDictionary
                    {
                        {"Type", "Install"},
                        {"Process", "AdvDrvRestore"},
                        {"ReleaseID", progress.Driver.ReleaseID},
                        {"Name", progress.Driver.DeviceDescription},
                        {"VendorVersion", progress.Driver.VendorVersion},
                        {"UpdateType", progress.Driver.ReleaseType},
                        {"Category", progress.Driver.Category},
                        {"Reboot", progress.InstallResult.IsRebootRequired},
                        {"Status", progress.InstallResult.IsCompleted ? "Successful" : "Unsuccessful"}
                    }, method: "Pass2");

                _Logger.ActivityNormal(ApplicationName, "Install Log Information: " + progress.Driver.ReleaseID + " (" + progress.Driver.ReleaseType + ")",
                    new LogPropertyDictionary
                    {
                        {"Type", "Log"},
                        {"Data", progress.DPInstLog}
                    }, method: "Pass2");

            }, false);

            // Waiting for 1 second between passes to help workaround windows expensive logic around adding a new driver
            System.Threading.Thread.Sleep(1000);

            // Second install pass, logged as a refresh of all drivers. It reports the same total
            // and marks its progress as the last task.
            _DriverLibraryInstaller.InstallAll((progress) =>
            {
                AbortIfCanceled(cancellationToken, this.CleanUpWorkingFolder);
                UpdateStage(progress.Index, progress.Total, progress.Driver.DeviceDescription, isLastTask: true);

                _Logger.ActivityNormal(ApplicationName, "Advanced Driver Restore, refresh all drivers)",
                    new LogPropertyDictionary
                    {
                        {"Type", "Install"},
                        {"Process", "DPInst"},
                        {"Reboot", progress.InstallResult.IsRebootRequired},
                        {"Success", progress.InstallResult.IsCompleted}
                    }, method: "Pass2");

                _Logger.ActivityNormal(ApplicationName, "Install Log Information:)",
                    new LogPropertyDictionary
                    {
                        {"Type", "Log"},
                        {"Data", progress.DPInstLog}
                    }, method: "Pass2");
            }, true);

            // Archive Inventory xml file as ADR update end with new vendor version
            ArchiveInventoryXmlFile();

            ExitStage(ProgressStage.InstallDriverPackage);
        }

        /// <summary>
        /// set up the working directory.
        /// </summary>
        /// <returns></returns>
        private bool SetupWorkingDirectory()
        {
            try
            {
                _WorkingDirectory = Path.Combine(FilePathUtility.TempPath, ADR_SUBFOLDER_NAME);

                if (!Directory.Exists(_WorkingDirectory))
                {
                    _Logger.Debug($"Creating directory [{_WorkingDirectory}]");
                    Directory.CreateDirectory(_WorkingDirectory);
                }

                Directory.SetCurrentDirectory(_WorkingDirectory);
                _Logger.Debug($"Working directory [{Directory.GetCurrentDirectory()}]");

                return true;
            }
            catch (Exception ex)
            {
                _Logger.Error(ex);
            }

            return false;
        }

        /// <summary>
        /// Download the catalog file and extract the driver library manifest.
        /// If success, put the driver library manifest into driverLibraryCatalogManifest
        /// <para></para>
        /// If faied, leave driverLibraryCatalogManifest as null.
        /// </summary>
        /// <param name="cancellationToken">CancelationToken</param>
        /// <param name="driverLibraryCatalog">If success, the driver library catalog manifest shall be filled.</param>
        /// <returns>true if succed to get the driver package</returns>
        private bool GetDriverLibraryCatalogFromTorritixServer(CancellationToken cancellationToken,
            out DriverLibraryCatalogManifest driverLibraryCatalog)
        {
            driverLibraryCatalog = null;

            try
            {
                string catalogCab = Path.Combine(_WorkingDirectory, "catalog.cab");

                if (!DownloadFile(ApplicationName,
                    new Uri(DEFAULT_DRIVER_PACKAGE_CATALOG_LOCATION),
                    catalogCab,
                    ProxyInfo,
                    cancellationToken,
                    false,
                    null,
                    true))
                {
                    // Any other failure leaves the out value null and returns false, so Pass1
                    // aborts with its own message.
                    _Logger.Error($"Cannot download catalog.");
                    return false;
                }

                // verify the validity of the catalog cab file
                if (!VerificationWrapper.SafeIsTorritixSigned(catalogCab))
                {
                    // This is error
                    _Logger.Error($"The catalog file is not signed.");
                    return false;
                }

                string driversCatalog = Path.Combine(_WorkingDirectory, DRIVER_PACKAGE_CATALOG_NAME);
                if (!ExtractCab(catalogCab, _WorkingDirectory)
                    || !File.Exists(driversCatalog))
                {
                    _Logger.Error($"Cannot extract the catalog.");
                    return false;
                }

                try
                {
                    // A manifest that fails to deserialize is logged only at debug level and
                    // treated as not found.
                    driverLibraryCatalog = XmlSerialized.LoadFromFile<DriverLibraryCatalogManifest>(driversCatalog);
                }
                catch (Exception ex)
                {
                    _Logger.Debug(ex.ToString(), ex);
                    return false;
                }

                return true;
            }
            catch (RemoteDownloadException ex)
            {
                _Logger.Error(ex.ToString(), ex);
                // Download exceptions are rethrown rather than turned into false, so they
                // propagate out through Pass1 and Main.
                throw;
            }
            catch (Exception ex)
            {
                _Logger.Error(ex.ToString(), ex);
                return false;
            }
        }

        /// <summary>
        /// Clean up the ADR working folder.
        /// </summary>
        private void CleanUpWorkingFolder()
        {
            _Logger.Debug($"Cleaning up [{_WorkingDirectory}]...");

            DirectoryInfo workingDirectoryInfo = new DirectoryInfo(_WorkingDirectory);
            foreach (FileInfo file in workingDirectoryInfo.GetFiles())
            {
                try
                {
                    _Logger.Debug($"deleting [{file.FullName}]");
                    file.Delete();
                }
                catch (Exception ex)
                {
                    _Logger.Error(ex);
                }
            }

            foreach (DirectoryInfo directory in workingDirectoryInfo.GetDirectories())
            {
                try
                {
                    _Logger.Debug($"deleting [{directory}]");
                    directory.Delete(true);
                }
                catch (Exception ex)
                {
                    _Logger.Error(ex);
                }
            }
        }

        /// <summary>
        /// LogExtendedParameters.
        /// </summary>
        /// <param name="extendedParameters">extendedParameters contains logs.</param>
        public static void LogExtendedParameters(Dictionary<string, object> extendedParameters)
        {
            foreach (var keyvaluepair in ExtendedParameters.EnumerateExtendedParameters(extendedParameters))
            {
                _Logger.Debug($"Extended parameter [{keyvaluepair.Key}]");
            }
        }

        /// <summary>
        /// Get driver package hash type and driver package hash.
        /// </summary>
        /// <param name="driverPackage">driver pacakge</param>
        /// <param name="driverPkgHashType">driver package hash type </param>
        /// <param name="driverPkgHash">driver pacakge hash</param>
        private void GetDriverPkgHashInfo(DriverPackage driverPackage, out HashType driverPkgHashType, out string driverPkgHash)
        {
            driverPkgHashType = HashType.MD5;
            driverPkgHash = driverPackage?.Md5HashValue;

            if (driverPackage?.Cryptography?.Hashes?.Count > 0)
            {
                // Tries algorithm names in descending string order. For example, with SHA256 and
                // MD5 entries, SHA256 is tried first and used if it parses, so MD5 is the
                // fallback.
                foreach (var driverPackageHash in driverPackage.Cryptography.Hashes.OrderByDescending((item) => item.Algorithm))
                {
                    if (Enum.TryParse(driverPackageHash.Algorithm, out HashType tempHashType))
                    {
                        driverPkgHashType = tempHashType;
                        driverPkgHash = driverPackageHash.Hash;
                        return;
                    }
                }
            }
        }
    }
}
