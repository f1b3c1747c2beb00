using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.FrameworkCore.Cryptography;
using Torritix.Obviria.FrameworkCore.Utility;
using Torritix.Obviria.Logger;
using Torritix.Obviria.Protection;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Obviria.ServiceShell.Logger;
using Torritix.Obviria.Transfer;
using Torritix.Obviria.Update.Custom;
using Torritix.Obviria.Update.Operations.Domain;
using Torritix.Obviria.Update.Plugin;
using Torritix.Obviria.Update.Verification;
using Torritix.Obviria.Verification;
using WmiOperatingSystem = Torritix.Obviria.FrameworkCore.WMI.OperatingSystem;

namespace Torritix.Obviria.Update.Operations
{
    /// <summary>
    /// The helpers of <see cref="UpdateOperation"/> that download, check and install update packages, create the
    /// restore point, and schedule the reboot or tell the user.
    /// </summary>
    internal abstract partial class UpdateOperation
    {
        #region Installer exit codes

        /// <summary>The update package installed.</summary>
        public const int INSTALLER_SUCCESS = 0;

        /// <summary>The update package failed to install.</summary>
        public const int INSTALLER_FAILURE = 1;

        /// <summary>The update package installed; a reboot completes it.</summary>
        public const int INSTALLER_REBOOT_REQUIRED = 2;

        /// <summary>The update package does not apply (the same or a newer version is installed).</summary>
        public const int INSTALLER_SOFT_DEPENDENCY_ERROR = 3;

        /// <summary>The update package needs something that is not installed.</summary>
        public const int INSTALLER_HARD_DEPENDENCY_ERROR = 4;

        /// <summary>The update package installed its first part; it continues after a reboot.</summary>
        public const int INSTALLER_REBOOT_TO_CONTINUE = 6;

        /// <summary>The BIOS update package refused the BIOS password (wrong or missing).</summary>
        public const int INSTALLER_PASSWORD_VALIDATION_ERROR = 7;

        /// <summary>The arguments an update package runs with: silent, with a log file.</summary>
        public const string INSTALLER_ARGUMENTS = "/s /l=\"{0}\"";

        /// <summary>The argument that gives a BIOS update package the BIOS password.</summary>
        public const string INSTALLER_BIOS_PASSWORD_ARGUMENT = " /p=\"{0}\"";

        #endregion

        /// <summary>The updates that wait for a reboot to continue (set by <see cref="Apply"/>).</summary>
        private readonly List<TorritixUpdatePackageInfo> _PendingRebootUpdates = new List<TorritixUpdatePackageInfo>();

        /// <summary>
        /// Gets the folder the update packages are downloaded to: the user's download location
        /// (<c>Settings.General.DownloadPath</c>) when one is set, otherwise one under the service's temporary folder.
        /// </summary>
        protected static string DownloadFolder
        {
            // Read on every access, so a changed setting applies to the next download. A
            // whitespace-only path counts as unset.
            get
            {
                var downloadPath = (string)Torritix.Obviria.UserSettings.Configuration.Settings.General.DownloadPath;
                return string.IsNullOrWhiteSpace(downloadPath) ? Path.Combine(FilePathUtility.TempPath, "Downloads") : downloadPath;
            }
        }

        #region Download

        /// <summary>
        /// Downloads the update packages and checks each: size, hash and Torritix signature. A package that fails a
        /// check is deleted. Plugin updates are downloaded by the scan and pass as they are.
        /// </summary>
        /// <param name="updateComponents">The updates.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The result of each download.</returns>
        protected List<UpdateComponentDownloadResult> Download(List<TorritixUpdatePackageInfo> updateComponents, CancellationToken cancellationToken)
        {
            // Every update gets exactly one result, in input order. A cancel does not end the
            // loop; the remaining updates are recorded as Canceled.
            var results = new List<UpdateComponentDownloadResult>();
            int index = 0;
            foreach (TorritixUpdatePackageInfo update in updateComponents)
            {
                index++;
                if (cancellationToken.IsCancellationRequested)
                {
                    results.Add(new UpdateComponentDownloadResult(DownloadResultCode.Canceled, update));
                    continue;
                }

                this.UpdateStage(index, updateComponents.Count, update.Name);
                // Plugin updates get no local file path; their LocalFilePath stays null.
                if (update.PluginId.HasValue)
                {
                    results.Add(new UpdateComponentDownloadResult(DownloadResultCode.Success, update));
                    continue;
                }

                // The name comes from the download path, else File, else ReleaseId. Example:
                // ".../X.EXE" with ReleaseId "R1" gives "<DownloadFolder>\R1\X.EXE". The
                // per-release folder keeps same-named packages of different releases apart.
                string fileName = Path.GetFileName(update.DownloadUri?.LocalPath ?? update.File ?? update.ReleaseId);
                string localFile = Path.Combine(DownloadFolder, update.ReleaseId ?? string.Empty, fileName);
                DownloadResultCode code = this.DownloadPackage(update, localFile, cancellationToken);

                _Logger.ActivityNormal(
                    this.ApplicationName,
                    $"Download of {update.Name} ({update.ReleaseId}): {code}",
                    new LogPropertyDictionary
                    {
                        { "Type", "Download" },
                        { "ReleaseID", update.ReleaseId },
                        { "Name", update.Name },
                        { "VendorVersion", update.VendorVersion },
                        { "Result", code },
                    },
                    method: nameof(Download));

                // Any failure, including a size, hash or signature mismatch, deletes the file, so
                // a rejected package is never left at the path Apply would run.
                if (code != DownloadResultCode.Success && File.Exists(localFile))
                {
                    File.Delete(localFile);
                }

                results.Add(new UpdateComponentDownloadResult(code, update, code == DownloadResultCode.Success ? localFile : null));
            }

            return results;
        }

        /// <summary>
        /// Checks run in order (download, size, hash, signature), and the first one that fails
        /// decides the code. The size check comes first, so a file of the wrong length is never
        /// hashed.
        /// </summary>
        private DownloadResultCode DownloadPackage(TorritixUpdatePackageInfo update, string localFile, CancellationToken cancellationToken)
        {
            if (update.DownloadUri == null)
            {
                _Logger.Error($"Update {update.ReleaseId} has no download location");
                return DownloadResultCode.DownloadError;
            }

            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(localFile));
                // true selects the one-hour no-progress timeout, since packages can be large.
                bool downloaded = this.DownloadFile(
                    this.ApplicationIdentifier,
                    update.DownloadUri,
                    localFile,
                    this.ProxyInfo,
                    cancellationToken,
                    true,
                    operation =>
                    {
                        if (operation.TransferStatus == TransferOperationStatus.Transferring)
                        {
                            this.UpdateStage(operation.BytesTransferred, operation.TotalBytesToTransfer);
                        }
                    });

                // Cancellation is checked before the download result, so a cancel during the
                // transfer reports Canceled, not DownloadError.
                if (cancellationToken.IsCancellationRequested)
                {
                    return DownloadResultCode.Canceled;
                }

                if (!downloaded || !File.Exists(localFile))
                {
                    return DownloadResultCode.DownloadError;
                }
            }
            catch (Exception ex)
            {
                _Logger.Error($"Download of {update.DownloadUri} failed", ex);
                return cancellationToken.IsCancellationRequested ? DownloadResultCode.Canceled : DownloadResultCode.DownloadError;
            }

            // A FileSize of 0 or less means the size is unknown, and the check is skipped.
            if (update.FileSize > 0 && new FileInfo(localFile).Length != update.FileSize)
            {
                _Logger.Error($"Package {localFile} has {new FileInfo(localFile).Length} bytes, the catalog says {update.FileSize}");
                return DownloadResultCode.FileSizeError;
            }

            HashType hashType;
            // The algorithm must match a HashType member by name, and the match is case-sensitive.
            // An unknown name counts as a hash failure instead of skipping the check.
            if (!Enum.TryParse(update.HashAlgorithm.ToString(), out hashType) || !VerificationProvider.VerifyHash(localFile, update.Hash, hashType))
            {
                _Logger.Error($"Package {localFile} does not match its {update.HashAlgorithm} hash");
                return DownloadResultCode.HashError;
            }

            if (!VerificationWrapper.SafeIsTorritixSigned(localFile))
            {
                _Logger.Error($"Package {localFile} is not Torritix signed");
                return DownloadResultCode.SignatureError;
            }

            return DownloadResultCode.Success;
        }

        /// <summary>Downloads a file.</summary>
        /// <param name="applicationIdentifier">The application the transfer is made for.</param>
        /// <param name="remote">The file's location.</param>
        /// <param name="localFilePath">Where the file goes.</param>
        /// <param name="proxyInfo">The proxy.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <param name="useLongTimeout">True for a large file.</param>
        /// <param name="interruptFunction">Called with the transfer while it runs.</param>
        /// <param name="isCatalog">True for a catalog (falls back to a plain HTTP request).</param>
        /// <returns>True when downloaded.</returns>
        protected bool DownloadFile(string applicationIdentifier, Uri remote, string localFilePath, ProxyInfo proxyInfo, CancellationToken cancellationToken, bool useLongTimeout, Action<IFileTransferOperation> interruptFunction, bool isCatalog = false)
        {
            return RemoteFile.Download(applicationIdentifier, remote, localFilePath, proxyInfo, cancellationToken, useLongTimeout, interruptFunction, isCatalog);
        }

        /// <summary>Extracts every file of a CAB.</summary>
        /// <param name="sourceCabFilePath">The CAB.</param>
        /// <param name="targetDirectory">The folder to extract to.</param>
        /// <param name="progress">The extraction's progress, 0 to 1.</param>
        /// <returns>True when extracted.</returns>
        protected bool ExtractCab(string sourceCabFilePath, string targetDirectory, Action<float> progress = null)
        {
            return RemoteFile.ExtractAllFilesFromCab(sourceCabFilePath, targetDirectory, progress);
        }

        /// <summary>Extracts the files of an update package (it runs in extract mode).</summary>
        /// <param name="sourceDupFilePath">The update package.</param>
        /// <param name="targetDirectory">The folder to extract to.</param>
        /// <param name="progress">The extraction's progress, 0 to 1.</param>
        /// <returns>True when extracted.</returns>
        protected bool ExtractDup(string sourceDupFilePath, string targetDirectory, Action<float> progress = null)
        {
            return RemoteFile.ExtractAllFilesFromDup(sourceDupFilePath, targetDirectory, progress);
        }

        #endregion

        #region Apply

        /// <summary>
        /// Installs the downloaded updates: each update package runs with the installer arguments (a BIOS update's
        /// also with the BIOS password that the client passed encrypted) and its exit code gives its result; plugin updates go to their plugin. Updates that need the power adapter are skipped on
        /// battery; BitLocker is suspended on the OS volume before a BIOS update when asked.
        /// </summary>
        /// <param name="downloadResults">The downloads.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <param name="scanResult">The scan that the updates come from.</param>
        /// <param name="globalPluginManager">The plugins.</param>
        /// <param name="suspendBitLocker">True to suspend BitLocker before a BIOS update.</param>
        /// <returns>The result of each update.</returns>
        protected ExtendedUpdatesApplyResult Apply(List<UpdateComponentDownloadResult> downloadResults, CancellationToken cancellationToken, ExtendedApplicableUpdatesData scanResult = null, PluginManager globalPluginManager = null, bool suspendBitLocker = false)
        {
            var results = new List<ExtensibleUpdateComponentApplyResult>();
            // Resolved once per Apply, before the loop, and passed only to BIOS installers.
            string biosPassword = this.GetBiosPassword();
            int index = 0;
            foreach (UpdateComponentDownloadResult download in downloadResults)
            {
                index++;
                TorritixUpdatePackageInfo update = download.UpdateComponent;
                ExtensibleApplyResultCode code;

                // The order decides the reported cause: cancel, then download failure, then power.
                // Every download still gets a result, and a cancel only marks the rest Cancelled.
                if (cancellationToken.IsCancellationRequested)
                {
                    code = ExtensibleApplyResultCode.Cancelled;
                }
                else if (download.Code != DownloadResultCode.Success)
                {
                    code = ToApplyResultCode(download.Code);
                }
                else if (update.RequiresPowerAdapter && !LocalSystem.IsPowerAdapterConnected())
                {
                    code = ExtensibleApplyResultCode.PowerAdapterRequired;
                }
                else
                {
                    this.UpdateStage(index, downloadResults.Count, update.Name);
                    // Runs before the choice between plugin and installer, so plugin-delivered
                    // BIOS updates suspend BitLocker too. The suspend's outcome is discarded.
                    if (suspendBitLocker && update.ComponentType.Equals(ComponentType.Bios) && LocalSystem.IsBitLockerEnabledOnAnyOSVolume())
                    {
                        LocalSystem.SuspendBitLockerOnOSVolume(out _);
                    }

                    code = update.PluginId.HasValue
                        ? this.ApplyPluginUpdate(update, globalPluginManager, cancellationToken)
                        : this.RunInstaller(update, download.LocalFilePath, update.ComponentType.Equals(ComponentType.Bios) ? biosPassword : null);
                }

                // The field is never cleared here, so PendingReboot updates accumulate across
                // Apply calls on the same instance until SchedulePendingUpdates persists them.
                if (code == ExtensibleApplyResultCode.PendingReboot)
                {
                    this._PendingRebootUpdates.Add(update);
                }

                _Logger.ActivityNormal(
                    this.ApplicationName,
                    $"Install of {update.Name} ({update.ReleaseId}): {code}",
                    new LogPropertyDictionary
                    {
                        { "Type", "Install" },
                        { "ReleaseID", update.ReleaseId },
                        { "Name", update.Name },
                        { "VendorVersion", update.VendorVersion },
                        { "UpdateType", update.ComponentType?.Name },
                        { "Category", update.Category?.Name },
                        { "Reboot", new ApplyResultCodeUnit(code).IsRebootRequired },
                        { ActivityLog.HISTORY_STATUS, code },
                    },
                    method: nameof(Apply));

                results.Add(new ExtensibleUpdateComponentApplyResult(code, update));
            }

            // The reboot flag is true when any single result requires a reboot.
            return new ExtendedUpdatesApplyResult(results, scanResult, results.Any(item => new ApplyResultCodeUnit(item.Code).IsRebootRequired));
        }

        /// <summary>
        /// FileSizeError, DownloadError and any other code fall to DownloadFailed.
        /// </summary>
        private static ExtensibleApplyResultCode ToApplyResultCode(DownloadResultCode code)
        {
            switch (code)
            {
                case DownloadResultCode.HashError:
                    return ExtensibleApplyResultCode.DownloadUpdateHash;
                case DownloadResultCode.SignatureError:
                    return ExtensibleApplyResultCode.DownloadUpdateSignature;
                case DownloadResultCode.TimeOut:
                    return ExtensibleApplyResultCode.DownloadTimeOut;
                case DownloadResultCode.Canceled:
                    return ExtensibleApplyResultCode.Cancelled;
                default:
                    return ExtensibleApplyResultCode.DownloadFailed;
            }
        }

        /// <summary>
        /// Recovers the BIOS password that the client passed encrypted with the apply request (extended parameters
        /// BIOS_PASSWORD_BLOB and ENCRYPTION_KEY), else the one the settings store (<c>Settings.General.BiosPassword</c>).
        /// </summary>
        /// <returns>The password, or null when there is none or it does not decrypt with the key.</returns>
        private string GetBiosPassword()
        {
            // Requests that are not apply requests have no extended parameters and fall back to
            // the stored password.
            Dictionary<string, object> extendedParameters = (this.Request as UpdatesApplyRequest)?.ExtendedParameters;
            string passwordBlob = ExtendedParameters.GetValidExtendedParameter<string>(PasswordEncryption.BIOS_PASSWORD_BLOB_PARAMETER, extendedParameters);
            if (string.IsNullOrEmpty(passwordBlob))
            {
                // An empty stored value becomes null, so no /p argument is added.
                string stored = ProtectionUtil.Unprotect(Torritix.Obviria.UserSettings.Configuration.Settings.General.BiosPassword);
                return string.IsNullOrEmpty(stored) ? null : stored;
            }

            try
            {
                // A missing key or a blob that does not decrypt, raising either of the two caught
                // exceptions, gives null (BIOS updates run without a password) instead of failing
                // the whole apply; any other exception propagates.
                return PasswordEncryption.Decrypt(passwordBlob, ExtendedParameters.GetValidExtendedParameter<string>(PasswordEncryption.ENCRYPTION_KEY_PARAMETER, extendedParameters));
            }
            catch (Exception ex) when (ex is CryptographicException || ex is ArgumentNullException)
            {
                _Logger.Error("The encrypted BIOS password does not decrypt with the encryption key; BIOS updates run without it");
                return null;
            }
        }

        /// <summary>
        /// The log goes next to the package with a .log extension: "...\R1\X.EXE" logs to
        /// "...\R1\X.log". The BIOS password is appended only to the arguments the process starts
        /// with.
        /// </summary>
        private ExtensibleApplyResultCode RunInstaller(TorritixUpdatePackageInfo update, string packageFile, string biosPassword)
        {
            string logFile = Path.ChangeExtension(packageFile, ".log");
            string arguments = string.Format(INSTALLER_ARGUMENTS, logFile);
            var startInfo = new ProcessStartInfo(packageFile, biosPassword == null ? arguments : arguments + string.Format(INSTALLER_BIOS_PASSWORD_ARGUMENT, biosPassword))
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                WorkingDirectory = Path.GetDirectoryName(packageFile),
            };

            // The password is never logged.
            _Logger.Info($"Installing {update.ReleaseId}: {startInfo.FileName} {arguments}{(biosPassword == null ? string.Empty : " with the BIOS password")}");
            try
            {
                using (Process process = Process.Start(startInfo))
                {
                    // An installer that runs is not interrupted by a cancel: its result still counts.
                    process.WaitForExit();

                    _Logger.Info($"Installer of {update.ReleaseId} exited with {process.ExitCode}");
                    // INSTALLER_FAILURE, INSTALLER_HARD_DEPENDENCY_ERROR and any unlisted exit
                    // code all become Failed.
                    switch (process.ExitCode)
                    {
                        case INSTALLER_SUCCESS:
                            return ExtensibleApplyResultCode.Success;
                        case INSTALLER_REBOOT_REQUIRED:
                            return ExtensibleApplyResultCode.SuccessRebootRequired;
                        case INSTALLER_REBOOT_TO_CONTINUE:
                            return ExtensibleApplyResultCode.PendingReboot;
                        case INSTALLER_SOFT_DEPENDENCY_ERROR:
                            return ExtensibleApplyResultCode.NoLongerApplicable;
                        case INSTALLER_PASSWORD_VALIDATION_ERROR:
                            return ExtensibleApplyResultCode.IncorrectBiosPassword;
                        default:
                            return ExtensibleApplyResultCode.Failed;
                    }
                }
            }
            catch (Exception ex)
            {
                _Logger.Error($"Unable to run the installer of {update.ReleaseId}", ex);
                return ExtensibleApplyResultCode.Failed;
            }
        }

        private ExtensibleApplyResultCode ApplyPluginUpdate(TorritixUpdatePackageInfo update, PluginManager globalPluginManager, CancellationToken cancellationToken)
        {
            // The plugin is matched by UniqueID. A missing manager or an unloaded plugin gives
            // Failed without calling anything.
            PluginHood hood = globalPluginManager?.PluginHoodList.FirstOrDefault(item => item.Plugin.UniqueID == update.PluginId.Value);
            if (hood == null)
            {
                _Logger.Error($"Plugin {update.PluginId} of {update.ReleaseId} is not loaded");
                return ExtensibleApplyResultCode.Failed;
            }

            try
            {
                var fileInfo = new ResponseInfo(new List<ResponseItemInfo> { new ResponseItemInfo(update.DownloadUri, update.ReleaseId, ResponseState.Success) }.AsReadOnly());
                // Blocks until the plugin finishes. Its result must contain this ReleaseId; a null
                // result or a missing entry gives Failed.
                UpdateInfo updateInfo = hood.Plugin.UpdateAsync(fileInfo, new MarshalProgress<UpdateProgressInfo>(), cancellationToken).Result;
                ExtensibleApplyResultCode code;
                return updateInfo != null && updateInfo.Results.TryGetValue(update.ReleaseId, out code) ? code : ExtensibleApplyResultCode.Failed;
            }
            catch (Exception ex)
            {
                _Logger.Error($"Plugin {hood.Plugin.DisplayName} failed to install {update.ReleaseId}", ex);
                return ExtensibleApplyResultCode.Failed;
            }
        }

        /// <summary>Creates a system restore point before a change.</summary>
        /// <returns>True when created.</returns>
        protected bool CreateSystemRestore()
        {
            // The description carries InvocationName, so the restore point names the action that
            // made it.
            return LocalSystem.CreateSystemRestore($"Torritix Command | Update: {this.InvocationName}");
        }

        /// <summary>Keeps the updates that continue after the reboot in the pending install list.</summary>
        protected void SchedulePendingUpdates()
        {
            _Logger.Info($"Updates [{string.Join(", ", this._PendingRebootUpdates.Select(item => item.ReleaseId))}] continue after the reboot");
            // Persisted before any reboot is requested. A reboot is always treated as required
            // here; without consent in the apply request, the service is only marked
            // RebootRequired.
            PersistentPendingInstallUpdate.Add(this._PendingRebootUpdates);
            this.ScheduleARebootOrNotifyIfNeeded(((this.Request as UpdatesApplyRequest)?.RebootConsent).GetValueOrDefault(), true, false);
        }

        /// <summary>
        /// Reboots the system when a reboot is required and the user agreed (or it is forced), otherwise marks the
        /// service as waiting for a reboot; tells the user unless asked not to.
        /// </summary>
        /// <param name="rebootConsent">True when the user agreed to reboot now.</param>
        /// <param name="rebootRequired">True when an update needs the reboot.</param>
        /// <param name="suppressNotification">True to not tell the user.</param>
        /// <param name="forceReboot">True to reboot without the user's consent (mandatory updates).</param>
        protected void ScheduleARebootOrNotifyIfNeeded(bool rebootConsent, bool rebootRequired, bool suppressNotification, bool forceReboot = false)
        {
            if (rebootRequired)
            {
                // forceReboot overrides a missing consent.
                if (rebootConsent || forceReboot)
                {
                    _Logger.Info("Rebooting the system to complete the updates");
                    // The state is set before the reboot request, so it already reads
                    // RebootPending while shutdown runs.
                    this._Monitor.CurrentServiceState = ServiceStateMonitor.ServiceStates.RebootPending;
                    foreach (WmiOperatingSystem operatingSystem in WmiOperatingSystem.GetInstances().Cast<WmiOperatingSystem>())
                    {
                        // Every OS instance that WMI returns is asked to reboot; the return code
                        // is only logged.
                        uint result = operatingSystem.Reboot();
                        _Logger.Info($"Reboot requested: {result}");
                    }
                }
                else
                {
                    this._Monitor.CurrentServiceState = ServiceStateMonitor.ServiceStates.RebootRequired;
                }
            }

            if (!suppressNotification)
            {
                // The message is "<InvocationName>;RebootRequired" or
                // "<InvocationName>;Completed", for example "ApplyUpdates;RebootRequired".
                this._Monitor.SendNotification($"{this.InvocationName};{(rebootRequired ? "RebootRequired" : "Completed")}");
            }
        }

        /// <summary>Sends the telemetry of self-updates that turned out installed.</summary>
        /// <param name="installedUpdates">The self-updates.</param>
        protected void SendTelemetryEventsForInstalledSelfUpdates(List<TorritixUpdatePackageInfo> installedUpdates)
        {
            foreach (TorritixUpdatePackageInfo update in installedUpdates)
            {
                _Logger.ActivityNormal(
                    this.ApplicationName,
                    $"Self-update {update.Name} ({update.ReleaseId}) installed",
                    new LogPropertyDictionary
                    {
                        { "Type", "SelfUpdate" },
                        { "ReleaseID", update.ReleaseId },
                        { "VendorVersion", update.VendorVersion },
                    },
                    method: nameof(SendTelemetryEventsForInstalledSelfUpdates));
            }
        }

        #endregion

        #region Logging

        /// <summary>Logs a list of updates.</summary>
        /// <param name="updateComponents">The updates.</param>
        protected void LogPdkUpdatesList(List<TorritixUpdatePackageInfo> updateComponents)
        {
            _Logger.Info($"Applicable updates [{updateComponents.Count}]");
            for (int i = 0; i < updateComponents.Count; i++)
            {
                // Numbered from 1 to match the count logged above.
                _Logger.Info($"[{i + 1}] {updateComponents[i].ReleaseId}, {updateComponents[i].Name}, {updateComponents[i].VendorVersion}");
            }
        }

        /// <summary>Logs a list of ISV devices and their updates.</summary>
        /// <param name="isvDevices">The devices.</param>
        protected void LogIsvUpdatesList(List<IsvDevice> isvDevices)
        {
            _Logger.Info($"ISV devices [{isvDevices.Count}]");
            foreach (IsvDevice device in isvDevices)
            {
                _Logger.Info($"{device.ComponentId} {device.Name}: {string.Join(", ", device.Updates.Select(item => item.ReleaseId))}");
            }
        }

        #endregion
    }
}
