/*
 * Runs a console apply-updates operation in two callback-driven phases that share one
 * UpdateCliModel. Run starts a scan and then polls IsRunning until a handler clears it. The scan
 * result arrives in CheckForUpdates_Complete. That method keeps only inventory components, drops
 * BIOS and firmware items on battery and BIOS items that BitLocker blocks, prints what will and
 * will not be installed, and passes the rest to ApplyUpdates. ApplyUpdates_Completed tallies the
 * per-component results and picks the reboot message and exit code. The handlers that end the
 * operation set Program.ReturnCode and clear IsRunning, and clearing IsRunning is the only way
 * Run's wait loop finishes.
 */
using Torritix.Obviria.Configuration;
using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.Update;
using Torritix.RALTARIO.CLI.Log;
using Torritix.App.Core.Interop;
using Torritix.App.Core.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;

namespace Torritix.RALTARIO.CLI.Operations
{
    /// <summary>
    /// The caller learns the outcome from Program.ReturnCode, and sometimes Program.CanDoReboot,
    /// not from a return value, because Run is void.
    /// </summary>
    public class ApplyUpdatesConsole : IConsoleProcess
    {
        /// <summary>
        /// Message Constant Value thrown when there is an Application Error.
        /// </summary>
        private const string MSG_APP_ERROR = "Apply updates action ended due to an unknown error..";
        /// <summary>
        /// A single model instance serves both the scan and the install. CanContinueOperation reads
        /// its ApplicableUpdatesExtendendScanData after the scan, so the same instance must be kept
        /// for the whole run.
        /// </summary>
        private UpdateCliModel _updateCliModel;

        /// <summary>
        /// Gets a value indicating whether the check for Updates is running in the background.
        /// </summary>
        public bool IsRunning { get; private set; }

        /// <summary>
        /// Gets or sets a collection of all the applicable updates found from an inventory scan.
        /// </summary>
        private List<TorritixUpdatePackageInfo> _availableUpdates;

        /// <summary>
        /// Number of install updates that are still in progress
        /// </summary>
        protected int _numberOfInstallProgress;

        /// <summary>
        /// Number of install updates that succeeded
        /// </summary>
        protected int _numberOfInstallSuccessful;

        /// <summary>
        /// Number of install updates that failed
        /// </summary>
        protected int _numberOfInstallFailed;

        /// <summary>
        /// Total number of install updates
        /// </summary>
        protected int _numberOfInstallUpdates;

        /// <summary>
        /// Copied into the model just before the scan. It defaults to null when the constructor
        /// gets no filter.
        /// </summary>
        private Expression<Predicate<SoftwareComponentFilter>> _filter;
        /// <summary>
        /// Copied into the model both before the scan and before the install. It also decides
        /// whether a reboot-required result sets Program.CanDoReboot.
        /// </summary>
        private bool _rebootConsent;
        private Uri _catalogPath;
        private DateTime _lastSystemBootUpTime = DateTime.Now.ToUniversalTime();

        /// <summary>
        /// Read in three places: it decides whether a BIOS update is skipped when BitLocker is on,
        /// whether the suspend warning is printed, and whether a failed BIOS install still asks for
        /// a reboot.
        /// </summary>
        bool _autoSuspendBitlocker = true;
        /// <summary>
        /// This value and the encryption key below are not used during the scan. They are handed to
        /// the model only in ApplyUpdates.
        /// </summary>
        string _biosPasswordBlob = string.Empty;
        string _encryptionKey = string.Empty;

        /// <summary>
        /// Runs Apply Updates method in console.
        /// </summary>
        public void Run()
        {
            // Set before the scan starts so the wait loop below has something to wait on. A
            // handler that finishes very quickly can clear it before the loop is reached, and the
            // loop is then skipped.
            IsRunning = true;
            Program.ShowWorkingIndicator();

            try
            {
                // Returns once the scan has been handed to the model with its callbacks. The
                // actual result comes later through CheckForUpdates_Complete,
                // CheckForUpdates_Failed or DoApplyUpdate_Cancellation.
                CheckForUpdates();

                // Polls every 1250 ms. The setter of IsRunning is private, so only the handlers in
                // this class can end the loop.
                while (IsRunning)
                {
                    //wait for action to complete
                    Thread.Sleep(1250);
                }
            }
            catch (Exception ex)
            {
                // Reached only if something escapes CheckForUpdates or the wait. That method
                // already routes its own exceptions to CheckForUpdates_Failed.
                CliLog.LogDebug("An exception has occurred.", ex);
                Program.ReturnCode = ReturnCodes.FatalError;
            }
        }

        /// <summary>
        /// Creates the apply updates operation with the given options.
        /// </summary>
        public ApplyUpdatesConsole(Expression<Predicate<SoftwareComponentFilter>> filter = null, Uri catalogPath = null, bool rebootConsent = false, bool autoSuspendBitlocker = true, string biosPasswordBlob = "", string encryptionKey = "", bool? isDefaultSourceLocation = false)
        {
            IsRunning = false;
            // Created in the constructor so that IsDefaultSourceLocation can be stored on it
            // before any scan runs.
            _updateCliModel = new UpdateCliModel();
            _filter = filter;
            _catalogPath = catalogPath;
            _rebootConsent = rebootConsent;
            _autoSuspendBitlocker = autoSuspendBitlocker;
            // Passed through as a nullable value without interpretation; the default argument is
            // false.
            _updateCliModel.IsDefaultSourceLocation = isDefaultSourceLocation;
            _biosPasswordBlob = biosPasswordBlob;
            _encryptionKey = encryptionKey;
        }

        /// <summary>
        /// Check IsCatalogRegistrySettingCustom
        /// </summary>
        public static bool IsCatalogRegistrySettingCustom
        {
            get
            {
                // The null-conditional makes a null path array give null instead of throwing, and
                // FirstOrDefault gives null for an empty array. Only the first entry is looked at.
                string firstCatalogPath = ((string[])Torritix.Obviria.UserSettings.Configuration.Settings.General.CustomCatalogPaths)?.FirstOrDefault();
                // True only when a first path exists and differs from the default catalog
                // constant. A null or empty array gives false, a first entry equal to the constant
                // gives false, and any other first entry gives true.
                return firstCatalogPath != null && firstCatalogPath != Torritix.Obviria.UserSettings.Configuration.Settings.TORRITIX_CATALOG;
            }
        }

        /// <summary>
        /// Determines if there any pending reboots from a previous operation.
        /// If there are no reboots, it will check for any applicable updates.
        /// </summary>
        private void CheckForUpdates()
        {
            try
            {
                // Gate: nothing is scanned or installed while the service state says a reboot is
                // still pending from earlier work.
                if (ServiceStateMonitor.IsRebootNeeded(StateMonitorFactory.GetInstance().CurrentServiceState))
                {
                    CliLog.LogInfo("A previous operation requires a system reboot to complete. You may execute this command after the system has restarted.", isRawData: false, addNewLine: true);
                    Program.ReturnCode = ReturnCodes.RebootPendingError;
                    // Clearing the flag here ends Run's wait loop straight away, with
                    // RebootPendingError as the exit code.
                    IsRunning = false;
                }
                else
                {
                    CliLog.LogInfo("Checking for updates...", isRawData: false, addNewLine: true);

                    // The fields are copied onto the shared model just before the scan, so the
                    // model sees the options given to the constructor.
                    _updateCliModel.CatalogPath = _catalogPath;
                    _updateCliModel.Filter = _filter;
                    _updateCliModel.RebootConsent = _rebootConsent;
                    _updateCliModel.AutoSuspendBitLocker = _autoSuspendBitlocker;
                    // Set through the type rather than the instance, so the setting is not limited
                    // to this model object.
                    UpdateCliModel.CancelWaitsForService = true;

                    // Hands over three callbacks: success goes to CheckForUpdates_Complete,
                    // failure to CheckForUpdates_Failed, and cancellation to
                    // DoApplyUpdate_Cancellation.
                    _updateCliModel.GetApplicableUpdates(CheckForUpdates_Complete, CheckForUpdates_Failed, DoApplyUpdate_Cancellation);
                }
            }
            catch (Exception ex)
            {
                // Exceptions thrown while starting the scan go to the same handler as failures
                // reported asynchronously, so both get the same exit-code mapping.
                CheckForUpdates_Failed(ex);
            }
        }

        /// <summary>
        /// Determines if the system is connected to a power adapter.
        /// </summary>
        /// <returns>Returns a bool value.</returns>
        private static bool IsPowerAdapterConnected()
        {
            bool isPowerAdapterConnected = false;

            try
            {
                // Platform call through the interop helper. If it throws, the catch below logs the
                // error and rethrows, so the caller never gets a silent false.
                isPowerAdapterConnected = PInvoke.IsSystemPluggedIn();

                CliLog.LogDebug(isPowerAdapterConnected ? "Power Adapter Status [Online]" : "Power Adapter Status [Offline or Unknown]", null);
            }
            catch (Exception e)
            {
                CliLog.LogDebug("Unable to retrieve power adapter status", e);
                // Rethrown on purpose. In CheckForUpdates_Complete, the surrounding catch then
                // sends the error to ApplyUpdates_Failed.
                throw;
            }

            return isPowerAdapterConnected;
        }

        /// <summary>
        /// Determines if BitLocker is enabled.
        /// </summary>
        /// <returns>Returns a bool value.</returns>
        private static bool IsBitLockerEnabled()
        {
            bool isBitLockerEnabled = false;

            try
            {
                // Like the power check, a failure is logged and rethrown instead of being turned
                // into false.
                isBitLockerEnabled = BitLocker.IsBitLockerEnabled();

                CliLog.LogDebug(isBitLockerEnabled ? "BitLocker is enabled" : "BitLocker is disabled", null);
            }
            catch (Exception e)
            {
                CliLog.LogDebug("Unable to retrieve BitLocker status", e);
                throw;
            }

            return isBitLockerEnabled;
        }

        /// <summary>
        /// Determines if a BitLocker operation is in-progress.
        /// </summary>
        /// <returns>Returns a bool value.</returns>
        private static bool IsBitLockerOperationInProgress()
        {
            bool isBitLockerOperationInProgress = false;

            try
            {
                // The result decides whether a BIOS update must be skipped, and it is checked
                // before the enabled state.
                isBitLockerOperationInProgress = BitLocker.IsBitLockerOperationInProgress();

                CliLog.LogDebug(isBitLockerOperationInProgress ? "BitLocker operation is in progress" : "BitLocker is not in progress", null);
            }
            catch (Exception e)
            {
                CliLog.LogDebug("Unable to retrieve BitLocker operation status", e);
                throw;
            }

            return isBitLockerOperationInProgress;
        }

        /// <summary>
        /// Turns a scan failure into a console message and an exit code. After the service-stopped
        /// check, the rest is a single if/else chain where the first matching test wins, and every
        /// branch of that chain sets Program.ReturnCode.
        /// </summary>
        private void CheckForUpdates_Failed(Exception ex)
        {
            // Cleared first, so Run's loop will end even if the classification below throws.
            IsRunning = false;
            CliLog.LogDebug(ex.Message, ex);
            string errorCode = string.Empty;

            // This check stands apart from the chain below: its message is logged whenever the
            // service reports stopped, and then the chain runs as well.
            if (UpdateCliModel.CheckIfServiceStopped())
            {
                CliLog.LogInfo(Constants.MSG_SERVICE_STOPPED_ERROR, true, true);
                Program.ReturnCode = ReturnCodes.ServiceIsStopped;
            }

            // Order matters. A busy service is tested before cancellation, and cancellation before
            // a blocked service initialisation, so an exception that matches more than one test
            // gets the earlier code.
            if (ServiceBusyException.IsServiceBusyException(ex, out errorCode))
            {
                CliLog.LogDebug(errorCode, null);
                CliLog.LogInfo("An operation is in progress.", true, true);
                Program.ReturnCode = ReturnCodes.ServiceIsBusy;
            }
            else if (ExceptionUtility.CheckExceptionType<OperationCanceledException>(ex, out errorCode))
            {
                CliLog.LogDebug(errorCode, null);
                CliLog.LogInfo("The apply updates operation was canceled.", isRawData: false, addNewLine: true);
                Program.ReturnCode = ReturnCodes.ApplyUpdatesCancelledError;
            }
            else if (ServiceBlockedException.IsExceptionServiceInit(ex))
            {
                CliLog.LogInfo(Constants.MSG_SERVICE_STOPPED_ERROR, true, true);
                Program.ReturnCode = ReturnCodes.ServiceIsStopped;
            }
            else if (ex.InnerException != null)
            {
                // When an inner exception exists, cancellation and the blocked-service test are
                // run again, and a remote download failure is recognised as well.
                if (ExceptionUtility.CheckExceptionType<OperationCanceledException>(ex, out errorCode))
                {
                    CliLog.LogDebug(errorCode, null);
                    CliLog.LogInfo("The apply updates operation was canceled.", isRawData: false, addNewLine: true);
                    Program.ReturnCode = ReturnCodes.ApplyUpdatesCancelledError;
                }
                else if (ServiceBlockedException.IsExceptionServiceInit(ex))
                {
                    CliLog.LogInfo(Constants.MSG_SERVICE_STOPPED_ERROR, isRawData: true, addNewLine: true);
                    Program.ReturnCode = ReturnCodes.ServiceIsStopped;
                }
                else if (RemoteDownloadException.IsRemoteDownloadException(ex, out errorCode))
                {
                    // A network or download problem gets ApplyDownloadError. It is recognised only
                    // when the exception carries an inner exception.
                    CliLog.LogDebug(errorCode, null);
                    CliLog.LogInfo("A problem occurred attempting to connect to your network. Please check your network settings and try again.", isRawData: true, addNewLine: true);
                    Program.ReturnCode = ReturnCodes.ApplyDownloadError;
                }
                else
                {
                    CliLog.LogInfo(MSG_APP_ERROR, isRawData: true, addNewLine: true);
                    Program.ReturnCode = ReturnCodes.FatalError;
                }
            }
            else
            {
                // Anything not recognised, with no inner exception, ends as FatalError with the
                // generic message.
                CliLog.LogInfo(MSG_APP_ERROR, isRawData: true, addNewLine: true);
                Program.ReturnCode = ReturnCodes.FatalError;
            }
        }

        /// <summary>
        /// Triggers once an inventory scan is complete.
        /// </summary>
        /// <param name="availableUpdates">Collection of all the applicable updates found from the inventory scan.</param>
        private void CheckForUpdates_Complete(List<TorritixUpdatePackageInfo> availableUpdates)
        {
            try
            {
                // A cancel requested during the scan ends the run with ApplyUpdatesCancelledError.
                // The cancellation handler is called directly with a null exception.
                if (Program.IsCancellationRequested == true)
                {
                    DoApplyUpdate_Cancellation(null);
                    return;
                }

                // A null list means the scan produced no usable answer. That is reported
                // differently from an empty list, which CanContinueOperation handles.
                if (availableUpdates == null)
                {
                    CliLog.LogInfo("Unable to determine updates.", false, true);
                    Program.ReturnCode = ReturnCodes.ScanUnableToDetermineUpdatesError;
                    IsRunning = false;
                    return;
                }

                CliLog.LogDebug("Check for Updates complete.", null);

                // Each CanContinueOperation check ends the run when the list is empty. It is
                // repeated after every narrowing step because any of them can remove the last
                // update.
                if (!CanContinueOperation(availableUpdates))
                {
                    return;
                }

                // Keep only the inventory components
                availableUpdates = availableUpdates.AsParallel().Where(update => update.IsInventoryComponent).ToList();

                // Re-checked after the inventory filter. AsParallel without AsOrdered does not
                // preserve order, so the numbered lists printed below need not follow the scan's
                // order.
                if (!CanContinueOperation(availableUpdates))
                {
                    return;
                }

                // skippedUpdates collects items removed for power reasons and for BitLocker
                // reasons, so both are listed together later. remainingUpdates is a scratch list
                // that becomes the new availableUpdates.
                List<TorritixUpdatePackageInfo> skippedUpdates = new List<TorritixUpdatePackageInfo>();
                List<TorritixUpdatePackageInfo> remainingUpdates = new List<TorritixUpdatePackageInfo>();

                //Remove firmware update item that cannot be applied while on battery
                if (availableUpdates.Any(x => x.ComponentType.Equals(ComponentType.Bios) || x.ComponentType.Equals(ComponentType.Firmware)) && !IsPowerAdapterConnected())
                {
                    // The adapter is queried only when a BIOS or firmware item exists, because Any
                    // is evaluated first. Example on battery: [Bios, Driver, Firmware] gives
                    // skipped [Bios, Firmware] and available [Driver].
                    CliLog.LogInfo("Warning: One or more available updates will be skipped, since it requires the power adapter to be connected.", false, true);

                    skippedUpdates = availableUpdates.FindAll(x => x.ComponentType.Equals(ComponentType.Bios) || x.ComponentType.Equals(ComponentType.Firmware));

                    foreach (TorritixUpdatePackageInfo update in availableUpdates)
                    {
                        if (update.ComponentType != ComponentType.Bios && update.ComponentType != ComponentType.Firmware)
                        {
                            remainingUpdates.Add(update);
                        }
                    }

                    availableUpdates = remainingUpdates;
                }

                // On battery the list may now be empty, for example when it held only firmware
                // items.
                if (!CanContinueOperation(availableUpdates))
                {
                    return;
                }

                // Computed after the power filter, so on battery this is always false and no
                // BitLocker query is made.
                bool isBiosSelectedForInstall = availableUpdates.Any(x => x.ComponentType.Equals(ComponentType.Bios));
                // Skip BIOS if a BitLocker operation is in progress, or if BitLocker is ON and AutoSuspendBitlocker=False is passed
                if (isBiosSelectedForInstall)
                {
                    bool isSkipBiosInstall = false;
                    // An ongoing encryption or decryption blocks the BIOS update whatever the
                    // auto-suspend setting is; this test comes before the enabled check.
                    if (IsBitLockerOperationInProgress())
                    {
                        CliLog.LogInfo("Warning: The BIOS update will be skipped because a BitLocker operation (encryption or decryption) is in progress. " +
                                       "Please wait for the BitLocker operation to complete or pause the BitLocker operation and re-run the command to " +
                                       "install the BIOS update.", false, true);
                        isSkipBiosInstall = true;
                    }
                    else if(IsBitLockerEnabled() && !_autoSuspendBitlocker)
                    {
                        // Reached only when no BitLocker operation is running. The BIOS is skipped
                        // only if BitLocker is on and auto-suspend was turned off.
                        CliLog.LogInfo("Warning: The BIOS update will be skipped, because BitLocker is enabled. Set -autoSuspendBitLocker=enable" +
                                       " and run again to install these updates.", false, true);
                        isSkipBiosInstall = true;
                    }

                    // Only BIOS items are removed here; firmware and other items stay. Example:
                    // [Bios, Firmware] with auto-suspend off and BitLocker on leaves [Firmware].
                    if (isSkipBiosInstall)
                    {
                        // BIOS is selected for installation but cannot be installed, hence remove BIOS from installation
                        remainingUpdates = new List<TorritixUpdatePackageInfo>();

                        // Store BIOS components in skippedUpdates collection to inform user that it has been skipped
                        skippedUpdates.AddRange(availableUpdates.FindAll(x => x.ComponentType.Equals(ComponentType.Bios)));

                        // Remove all BIOS components from the list of updates that would be installed
                        foreach (TorritixUpdatePackageInfo update in availableUpdates)
                        {
                            // A fresh remainingUpdates is used so that items kept by the power
                            // filter are not added twice.
                            if (update.ComponentType != ComponentType.Bios)
                            {
                                remainingUpdates.Add(update);
                            }
                        }

                        // Replacing earlier collection of updates to be installed, this now contains removal of BITLOCKER requiring features
                        availableUpdates = remainingUpdates;
                    }
                }

                // The list may now be empty if the BIOS was its only item.
                if (!CanContinueOperation(availableUpdates))
                {
                    return;
                }

                // BitLocker is queried again here instead of reusing an earlier result. The
                // message is only a warning, and the suspend itself is left to the install.
                if (isBiosSelectedForInstall && IsBitLockerEnabled() && _autoSuspendBitlocker)
                {
                    CliLog.LogInfo("Warning: Because the BIOS update is selected and BitLocker is enabled " +
                                   "on this system, BitLocker will be suspended temporarily at install time in order to apply " +
                                   "the BIOS update. After the BIOS and other updates are applied, a system reboot is required " +
                                   "to complete the BIOS update and re-enable BitLocker.", false, true);
                }

                // Skipped items are listed with numbering that starts at 1, in the same ReleaseId,
                // Name and VendorVersion format used for every list in this class.
                if (skippedUpdates.Count > 0)
                {
                    CliLog.LogInfo("The following packages will not be installed:", false, true);
                    for (int i = 0; i < skippedUpdates.Count; i++)
                    {
                        // Add [1] XYZ, Application, A36...
                        CliLog.LogInfo(string.Format("[{0}] {1}, {2}, {3}", i + 1, skippedUpdates[i].ReleaseId, skippedUpdates[i].Name, skippedUpdates[i].VendorVersion), false, true);
                    }
                }

                // Log an info if any of the packages have a dependency.
                if (availableUpdates.Any(update => (update.HasDependency == true || update.IsDependency == true)))
                {
                    // Only a warning is printed; the list is not changed. Items marked as a
                    // dependency or as having one stay in the install set.
                    CliLog.LogInfo("Warning: One or more updates may have a dependency on other updates." +
                                   "Filters provided or set in the application will not be applied on updates with " +
                                   "dependencies. Multiple reboots and re-scans may be required for the system to be " +
                                   "completely updated. Please check the return code to determine if additional scans are required.",
                                   false, true);
                }

                // Calculate total download size.
                long downloadsize = 0;
                // FileSize values are summed into a long. When the total is 0 the size part of the
                // message below is left out.
                availableUpdates.ForEach(update => { downloadsize += update.FileSize; });

                // Log that the updates were selected.
                if (downloadsize > 0)
                {
                    // The byte count is made readable by the model's FormatBytes helper.
                    CliLog.LogInfo(string.Format("{0} updates were selected. Download Size: {1}", availableUpdates.Count(), _updateCliModel.FormatBytes(downloadsize)), false, true);
                }
                else
                {
                    CliLog.LogInfo(string.Format("{0} updates were selected.", availableUpdates.Count()), false, true);
                }

                // Lists every update that will be installed, after all the skipping above.
                for (int i = 0; i < availableUpdates.Count; i++)
                {
                    // Add [1] XYZ, Application, A36...
                    CliLog.LogInfo(string.Format("[{0}] {1}, {2}, {3}", i + 1, availableUpdates[i].ReleaseId, availableUpdates[i].Name, availableUpdates[i].VendorVersion), false, true);
                }

                // The empty case has already ended the run at the CanContinueOperation check
                // above, so this test normally passes.
                if (availableUpdates.Count > 0)
                {
                    // The warning about keeping power and peripherals connected is shown only if a
                    // BIOS or firmware item is still in the final list.
                    if (availableUpdates.Any(update => (update.ComponentType == ComponentType.Bios || update.ComponentType == ComponentType.Firmware)))
                    {
                        CliLog.LogInfo("Warning: The power adapter and any peripheral devices such as Torritix type-C docks must not be disconnected " +
                                        "from the system while installing BIOS and/or firmware updates. Disconnecting such devices during " +
                                        "installation may lead to system instability or unusable peripheral devices.",
                                        isRawData: false, addNewLine: true);
                    }

                    // Stored in the field because ApplyUpdates takes no parameters and reads the
                    // list from here.
                    _availableUpdates = availableUpdates;
                    ApplyUpdates();
                }
                else
                {
                    Program.ReturnCode = ReturnCodes.ScanNoAvailableUpdatesError;
                    IsRunning = false;
                }
            }
            catch (Exception e)
            {
                // The inner message is logged on its own before the whole exception goes to
                // ApplyUpdates_Failed, which logs only the outer message and the exception.
                if (e.InnerException != null)
                {
                    CliLog.LogDebug(e.InnerException.Message, null);
                }

                // Errors during scan-result processing, including rethrown power or BitLocker
                // query errors, are classified by the apply failure handler.
                ApplyUpdates_Failed(e);
            }
        }

        /// <summary>
        /// Returns false and ends the run, with IsRunning cleared and a return code set, when the
        /// list is null or empty. For an empty list, the model's scan return code decides whether
        /// to print "No updates available." or let the model show its own scan result. Both empty
        /// cases exit with ScanNoAvailableUpdatesError.
        /// </summary>
        private bool CanContinueOperation(List<TorritixUpdatePackageInfo> availableUpdates)
        {
            if (availableUpdates == null)
            {
                CliLog.LogInfo("Unable to determine updates.", false, true);
                Program.ReturnCode = ReturnCodes.ScanUnableToDetermineUpdatesError;
                IsRunning = false;
                return false;
            }
            if (availableUpdates.Count == 0)
            {
                if (_updateCliModel.ApplicableUpdatesExtendendScanData.GetReturnCode() == ExtendedApplicableUpdatesData.ScanReturnCodes.NoUpdates)
                {
                    CliLog.LogInfo("No updates available.", false, true);
                }
                else
                {
                    _updateCliModel.DisplayScanResult();
                }
                
                Program.ReturnCode = ReturnCodes.ScanNoAvailableUpdatesError;
                IsRunning = false;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Begins to apply the passed in set of updates.
        /// </summary>
        private void ApplyUpdates()
        {
            try
            {
                // The install options are copied onto the same model that ran the scan. The
                // password blob and encryption key are passed on unchanged.
                _updateCliModel.ApplicableUpdates = _availableUpdates;
                _updateCliModel.RebootConsent = _rebootConsent;
                _updateCliModel.BiosPasswordBlob = _biosPasswordBlob;
                _updateCliModel.EncryptionKey = _encryptionKey;

                // On success, ApplyUpdates_Completed receives the per-component results. Failures
                // and cancellation go to their own handlers, as in the scan phase.
                _updateCliModel.ApplyUpdates(ApplyUpdates_Completed, ApplyUpdates_Failed, DoApplyUpdate_Cancellation);
            }
            catch (Exception e)
            {
                if (e.InnerException != null)
                {
                    CliLog.LogDebug(e.InnerException.Message, null);
                }

                ApplyUpdates_Failed(e);
            }
        }

        /// <summary>
        /// Triggers after the download and install of all updates is complete.
        /// </summary>
        /// <param name="applyUpdatesResult">The results of the apply updates after the install has finished.</param>
        private void ApplyUpdates_Completed(ExtendedUpdatesApplyResult applyUpdatesResult)
        {
            try
            {
                // A cancel requested during the install ends with ReturnCodes.Normal and no
                // summary. A cancel during the scan gives ApplyUpdatesCancelledError instead.
                if (Program.IsCancellationRequested == true)
                {
                    Program.ReturnCode = ReturnCodes.Normal;
                    IsRunning = false;
                    return;
                }

                if (applyUpdatesResult == null)
                {
                    CliLog.LogInfo("Unable to retrieve the installation results.", false, true);
                    Program.ReturnCode = ReturnCodes.ApplyUpdatesRetrieveInstallationResultsError;
                    IsRunning = false;
                    return;
                }

                bool isRestartRequired = false;
                bool isIncorrectBiosPassword = false;

                CliLog.LogInfo("Finished installing the updates.", false, true);

                // The counters are reset for each result and then filled only by the
                // classification loop below.
                _numberOfInstallSuccessful = 0;
                _numberOfInstallFailed = 0;
                // The total comes from the model's UpdatesToInstall, not from the result list. For
                // example, 2 successes out of 3 queued prints "2 of 3", even if fewer results came
                // back.
                _numberOfInstallUpdates = _updateCliModel.UpdatesToInstall.Count;

                List<TorritixUpdatePackageInfo> successfulUpdateComponent = new List<TorritixUpdatePackageInfo>();
                List<TorritixUpdatePackageInfo> failedUpdateComponent = new List<TorritixUpdatePackageInfo>();
                List<ExtensibleUpdateComponentApplyResult> updateResultList = applyUpdatesResult.UpdateComponentApplyResultList;

                List<TorritixUpdatePackageInfo> selfUpdateComponent = new List<TorritixUpdatePackageInfo>();
                List<TorritixUpdatePackageInfo> pendingUpdateComponents = new List<TorritixUpdatePackageInfo>();

                // Each result is tested against the branches in order and only the first match
                // counts. Example: Success, SuccessRebootRequired, and a failed BIOS with
                // BitLocker on and auto-suspend on give 2 successes and 1 failure, and a reboot is
                // required. Codes that match no branch are not counted or listed.
                updateResultList.ForEach(updateResult =>
                {
                    if (updateResult.Code == ExtensibleApplyResultCode.Success)
                    {
                        _numberOfInstallSuccessful += 1;

                        successfulUpdateComponent.Add(updateResult.UpdateComponent);
                    }
                    else if (updateResult.Code == ExtensibleApplyResultCode.SuccessRebootRequired)
                    {
                        isRestartRequired = true;

                        _numberOfInstallSuccessful += 1;

                        successfulUpdateComponent.Add(updateResult.UpdateComponent);
                    }
                    else if (new ApplyResultCodeUnit(updateResult.Code).IsFailed)
                    {
                        // Failure is decided by ApplyResultCodeUnit, not by comparing with one
                        // code. Because of the branch order, the Cancelled and restart-after-all
                        // tests are reached only for codes it does not treat as failed.
                        _numberOfInstallFailed += 1;

                        failedUpdateComponent.Add(updateResult.UpdateComponent);

                        // Check if a reboot is needed for a failed BIOS install with Bitlocker enabled.
                        if (DoesFailedBiosUpdateRequireAReboot(updateResult))
                        {
                           // A failed BIOS install with BitLocker suspended still needs a reboot
                           // so BitLocker can come back, so it counts toward a reboot even though
                           // it failed.
                           isRestartRequired = true;
                        }
                        else if (IsIncorrectPasswordFailedBiosUpdate(updateResult))
                        {
                            // This is only checked when the reboot test above is false. It adds
                            // the wrong-password hint to the failure output.
                            isIncorrectBiosPassword = true;
                        }
                    }
                    else if (updateResult.Code == ExtensibleApplyResultCode.Cancelled)
                    {
                        // Cancelled components are listed below as pending and are said to install
                        // after a reboot. They are not counted as successes or failures.
                        pendingUpdateComponents.Add(updateResult.UpdateComponent);
                    }
                    else if (updateResult.Code == ExtensibleApplyResultCode.SuccessRestartOnlyAfterAllUpdates)
                    {
                        // Components that finish only after all updates and a restart are reported
                        // on their own, with the self-update message.
                        selfUpdateComponent.Add(updateResult.UpdateComponent);
                    }
                });

                // The success line is printed only when at least one update succeeded, so a run
                // where everything failed shows only the failure list.
                if (_numberOfInstallSuccessful != 0)
                {
                    CliLog.LogInfo($"{_numberOfInstallSuccessful} of {_numberOfInstallUpdates} update(s) successfully installed.",
                        isRawData: false, addNewLine: true);
                }

                if (failedUpdateComponent.Count > 0)
                {
                    if(isIncorrectBiosPassword)
                    {
                        CliLog.LogInfo("BIOS Update failed due to incorrect BIOS Password. Please provide correct BIOS Password and retry.", isRawData: false, addNewLine: true);
                    }

                    // The printed count is _numberOfInstallFailed, which matches the length of the
                    // list printed below.
                    CliLog.LogInfo($"{_numberOfInstallFailed} update(s) failed to install.", false, true);
                    for (int i = 0; i < failedUpdateComponent.Count; i++)
                    {
                        // Add [1] XYZ, Application, A36...
                        CliLog.LogInfo(string.Format("[{0}] {1}, {2}, {3}", i + 1, failedUpdateComponent[i].ReleaseId, failedUpdateComponent[i].Name, failedUpdateComponent[i].VendorVersion), false, true);
                    }
                }

                if (_numberOfInstallSuccessful > 0)
                {
                    if (isRestartRequired)
                    {
                        CliLog.LogInfo("The system has been updated and requires a reboot to complete the process.", isRawData: false, addNewLine: true);
                    }
                    else
                    {
                        CliLog.LogInfo("The system has been updated.", isRawData: false, addNewLine: true);
                    }
                }

                // The self-update list is printed separately from the pending list, even though
                // both talk about a reboot.
                if (selfUpdateComponent.Count > 0)
                {
                    CliLog.LogInfo("Pending self-update installation for these updates, will get installed after a system reboot.",
                        isRawData: false, addNewLine: true);

                    for (int i = 0; i < selfUpdateComponent.Count; i++)
                    {
                        // Add [1] XYZ, Application, A36...
                        CliLog.LogInfo(string.Format("[{0}] {1}, {2}, {3}", i + 1, selfUpdateComponent[i].ReleaseId, selfUpdateComponent[i].Name, selfUpdateComponent[i].VendorVersion), false, addNewLine: true);
                    }
                }

                if (pendingUpdateComponents.Count > 0)
                {
                    CliLog.LogInfo("Pending installation for these updates, will get installed after a system reboot.", isRawData: false, addNewLine: true);

                    for (int i = 0; i < pendingUpdateComponents.Count; i++)
                    {
                        // Add [1] XYZ, Application, A36...
                        CliLog.LogInfo(string.Format("[{0}] {1}, {2}, {3}", i + 1, pendingUpdateComponents[i].ReleaseId, pendingUpdateComponents[i].Name, pendingUpdateComponents[i].VendorVersion), false, addNewLine: true);
                    }
                }

                // A reboot requirement wins over every other outcome: the exit code is
                // RebootRequired whatever the failure count is.
                if (isRestartRequired)
                {
                    if (_rebootConsent)
                    {
                        CliLog.LogInfo("The system will automatically reboot to finish applying the updates.", false, true);
                        // The reboot is only allowed here by setting this flag; without reboot
                        // consent the flag is left alone and only the exit code reports the need.
                        Program.CanDoReboot = true;
                    }

                    Program.ReturnCode = ReturnCodes.RebootRequired;
                }
                else
                {
                    // Check if the successful count is 0 and the failed count is not 0
                    if (_numberOfInstallSuccessful == 0 && _numberOfInstallFailed > 0)
                    {
                        // When nothing succeeded, a hash, signature or timeout download failure on
                        // any result gives ApplyDownloadError. Other failures give Normal.
                        // Example: 0 successes and 2 failures, one with DownloadTimeOut, gives
                        // ApplyDownloadError.
                        if (updateResultList.Any(x => x.Code == ExtensibleApplyResultCode.DownloadUpdateHash ||
                                         x.Code == ExtensibleApplyResultCode.DownloadUpdateSignature ||
                                         x.Code == ExtensibleApplyResultCode.DownloadTimeOut))
                        {
                            Program.ReturnCode = ReturnCodes.ApplyDownloadError;
                        }
                        else
                        {
                            Program.ReturnCode = ReturnCodes.Normal;
                        }
                    }
                    else
                    {
                        Program.ReturnCode = ReturnCodes.Normal;
                    }
                }

                // Cleared only after the return code is final, so Run does not return with a
                // half-set result.
                IsRunning = false;
            }
            catch (Exception e)
            {
                // The message is hidden when the service has stopped, but the exit code below is
                // still FatalError.
                if (UpdateCliModel.CheckIfServiceStopped() == false)
                {
                    CliLog.LogDebug(e.Message, e);
                    CliLog.LogInfo(MSG_APP_ERROR, false, true);
                }

                Program.ReturnCode = ReturnCodes.FatalError;
                IsRunning = false;
            }
        }

        /// <summary>
        /// Triggers when the apply updates method fails due to an internal error.
        /// </summary>
        /// <param name="ex">An exception that was thrown.</param>
        private void ApplyUpdates_Failed(Exception ex)
        {
            // Uses the same classification and order as CheckForUpdates_Failed. It handles install
            // failures and also errors thrown while processing the scan result or starting the
            // install.
            IsRunning = false;
            CliLog.LogDebug(ex.Message, ex);
            string errorCode = string.Empty;

            if (UpdateCliModel.CheckIfServiceStopped())
            {
                CliLog.LogInfo(Constants.MSG_SERVICE_STOPPED_ERROR, true, true);
                Program.ReturnCode = ReturnCodes.ServiceIsStopped;
            }

            // First match wins, in the same order as the scan-failure handler, so both phases give
            // the same code for the same exception.
            if (ServiceBusyException.IsServiceBusyException(ex, out errorCode))
            {
                CliLog.LogDebug(errorCode, null);
                CliLog.LogInfo("An operation is in progress.", true, true);
                Program.ReturnCode = ReturnCodes.ServiceIsBusy;
            }
            else if (ExceptionUtility.CheckExceptionType<OperationCanceledException>(ex, out errorCode))
            {
                CliLog.LogDebug(errorCode, null);
                CliLog.LogInfo("The apply updates operation was canceled.", isRawData: false, addNewLine: true);
                Program.ReturnCode = ReturnCodes.ApplyUpdatesCancelledError;
            }
            else if (ServiceBlockedException.IsExceptionServiceInit(ex))
            {
                CliLog.LogInfo(Constants.MSG_SERVICE_STOPPED_ERROR, true, true);
                Program.ReturnCode = ReturnCodes.ServiceIsStopped;
            }
            else if (ex.InnerException != null)
            {
                if (ExceptionUtility.CheckExceptionType<OperationCanceledException>(ex, out errorCode))
                {
                    CliLog.LogDebug(errorCode, null);
                    CliLog.LogInfo("The apply updates operation was canceled.", isRawData: false, addNewLine: true);
                    Program.ReturnCode = ReturnCodes.ApplyUpdatesCancelledError;
                }
                else if (ServiceBlockedException.IsExceptionServiceInit(ex))
                {
                    CliLog.LogInfo(Constants.MSG_SERVICE_STOPPED_ERROR, isRawData: true, addNewLine: true);
                    Program.ReturnCode = ReturnCodes.ServiceIsStopped;
                }
                else if (RemoteDownloadException.IsRemoteDownloadException(ex, out errorCode))
                {
                    // As in the scan phase, a download failure is recognised only inside the
                    // inner-exception branch.
                    CliLog.LogDebug(errorCode, null);
                    CliLog.LogInfo("A problem occurred attempting to connect to your network. Please check your network settings and try again.", isRawData: true, addNewLine: true);
                    Program.ReturnCode = ReturnCodes.ApplyDownloadError;
                }
                else
                {
                    CliLog.LogInfo(MSG_APP_ERROR, isRawData: true, addNewLine: true);
                    Program.ReturnCode = ReturnCodes.FatalError;
                }
            }
            else
            {
                CliLog.LogInfo(MSG_APP_ERROR, isRawData: true, addNewLine: true);
                Program.ReturnCode = ReturnCodes.FatalError;
            }
        }

        /// <summary>
        /// The exception argument is ignored. It is called both by the model and directly with null
        /// when a cancel was requested before processing the scan result.
        /// </summary>
        private void DoApplyUpdate_Cancellation(Exception cancelEx)
        {
            CliLog.LogInfo("The apply updates operation was canceled.", isRawData: false, addNewLine: true);
            Program.ReturnCode = ReturnCodes.ApplyUpdatesCancelledError;
            IsRunning = false;
        }

        /// <summary>
        /// Determines if a skipped BIOS update should require a reboot for BitLocker.
        /// </summary>
        /// <param name="updateResult"></param>
        /// <returns></returns>
        private bool DoesFailedBiosUpdateRequireAReboot(ExtensibleUpdateComponentApplyResult updateResult)
        {
            // True only for a BIOS component when BitLocker is on and auto-suspend is enabled. The
            // BitLocker query runs only for BIOS items because of short-circuit evaluation, and if
            // it throws, ApplyUpdates_Completed's catch ends the run as FatalError.
            if (updateResult.UpdateComponent.ComponentType == ComponentType.Bios
                && IsBitLockerEnabled() 
                && _autoSuspendBitlocker)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Determines if the BIOS Update has failed because incorrect BIOS Password.
        /// </summary>
        /// <param name="updateResult"></param>
        /// <returns></returns>
        private bool IsIncorrectPasswordFailedBiosUpdate(ExtensibleUpdateComponentApplyResult updateResult)
        {
            // True only for a BIOS component whose result code is IncorrectBiosPassword. The
            // caller checks this only after the reboot test has returned false.
            if (updateResult.UpdateComponent.ComponentType == ComponentType.Bios
                && updateResult.Code == ExtensibleApplyResultCode.IncorrectBiosPassword)
            {
                return true;
            }
            return false;
        }
    }
}
