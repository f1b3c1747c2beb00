/*
 * Runs the CLI driver restore (reinstall) command and turns its outcome into log messages and
 * Program.ReturnCode. Run sets IsRunning, calls DoDriverRestore, then polls IsRunning until it is
 * cleared. DoDriverRestore either stops early when a reboot is pending, or configures an
 * UpdateCliModel with a CAB path and the reboot consent and starts its DriverRestore with three
 * callbacks. The completion, failure and cancellation callbacks each set a return code and clear
 * IsRunning, which ends Run's wait. IsRunning is the only state shared between Run's loop and
 * those callbacks.
 */
using System;
using System.Linq;
using System.Threading;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.UserSettings.Configuration;
using Torritix.Obviria.Update;
using Torritix.RALTARIO.CLI.Log;

namespace Torritix.RALTARIO.CLI.Operations
{
    /// <summary>
    /// Console functionality for Driver Install (Reinstall) operation.
    /// </summary>
    public class DriverInstallConsole : IConsoleProcess
    {
        #region Constants.  

        /// <summary>
        /// Shown for failures the failure handler cannot classify, and when the completion handler
        /// throws while the service is stopped.
        /// </summary>
        private const string MSG_APP_ERROR = "Advanced Driver Restore action ended due to an unknown error.";

        #endregion

        #region Private Data Members.  

        // Backed by UpdateCliModel class.
        private UpdateCliModel _updateCliModel;

        /// <summary>
        /// Number of update installations that were successfully executed.
        /// </summary>
        protected int _numberOfInstallSuccessful;

        /// <summary>
        /// Number of update installations that failed.
        /// </summary>
        protected int _numberOfInstallFailed;

        /// <summary>
        /// Number of update installations that were requested.
        /// </summary>
        protected int _numberOfInstallDrivers;

        private DateTime _lastSystemBootUpTime = DateTime.Now.ToUniversalTime();
        private DateTime _lastSystemReboot = DateTime.Now.ToUniversalTime();

        /// <summary>
        /// consent to reboot (-reboot=enable)
        /// </summary>
        private bool _rebootConsent = false;

        /// <summary>
        /// CAB location given on the command line; when null, DoDriverRestore falls back to the
        /// path in settings.
        /// </summary>
        private Uri _cabPath;

        #endregion


        #region Constructor.

        /// <summary>
        /// Constructor. 
        /// </summary>
        /// <param name="rebootConsent">user's consent to reboot the system (true) or not (false)</param>
        public DriverInstallConsole(Uri systemDriverCabPath = null, bool rebootConsent = false)
        {
            IsRunning = false;
            // Each console owns its own model instance, which DoDriverRestore configures before
            // starting the restore.
            _updateCliModel = new UpdateCliModel();
            _cabPath = systemDriverCabPath;
            _rebootConsent = rebootConsent;
        }

        #endregion

        #region Public Properties.  

        /// <summary>
        /// Used to determine if the update queue processing is 
        /// still occurring.
        /// </summary>
        public bool IsRunning { get; private set; }

        #endregion

        #region Public Methods. 

        /// <summary>
        /// The main engine.
        /// </summary>
        public void Run()
        {
            // Must be set before DoDriverRestore, because a callback that runs synchronously
            // inside it clears the flag; setting it afterwards would overwrite that false and
            // leave the loop below running.
            IsRunning = true;
            Program.ShowWorkingIndicator();

            try
            {
                DoDriverRestore();

                // Only the callbacks or the early exit in DoDriverRestore clear the flag; with a
                // 1250 ms poll, Run can return up to about 1.25 s after the result is known.
                while (IsRunning)
                {
                    // Wait for update process to complete.
                    System.Threading.Thread.Sleep(1250);
                }
            }
            catch (Exception ex)
            {
                // DoDriverRestore catches its own exceptions, so this catches what escapes from
                // it, such as an exception thrown by the failure handler it calls, and ends with
                // FatalError.
                CliLog.LogDebug("An exception has occurred.", ex);
                Program.ReturnCode = ReturnCodes.FatalError;
            }
        }

        #endregion

        #region Private Methods.  

        /// <summary>
        /// Starts the Advanced Driver Restore installation.
        /// </summary>
        private void DoDriverRestore()
        {
            try
            {
                // Checked before anything is sent to the model; on a pending reboot it sets
                // RebootPendingError and clears IsRunning itself, since no callback will run.
                if (ServiceStateMonitor.IsRebootNeeded(StateMonitorFactory.GetInstance().CurrentServiceState))
                {
                    CliLog.LogInfo("A previous operation requires a system reboot to complete. You may execute this command after the system has restarted.", false, true);
                    Program.ReturnCode = ReturnCodes.RebootPendingError;
                    IsRunning = false;
                }
                else
                {
                    CliLog.LogInfo("Advanced Driver Restore operation started...", false, true);

                    // Path precedence is command line first, then the settings CabPath when
                    // IsCabSourceTorritix is false and the path is non-empty; otherwise
                    // SystemDriverCabPath keeps whatever the model holds.
                    if (_cabPath != null)
                    {
                        _updateCliModel.SystemDriverCabPath = _cabPath;
                    }
                    else
                    {
                        // If user did not directly specify CAB package path from commandline,
                        // check if custom source is defined in settings
                        if (!Settings.AdvancedDriverRestore.IsCabSourceTorritix)
                        {
                            string userCabSource = Settings.AdvancedDriverRestore.CabPath;
                            if (!string.IsNullOrEmpty(userCabSource))
                            {
                                // A malformed string makes the Uri constructor throw
                                // UriFormatException, which the catch below passes to
                                // DoDriverRestore_Failed; it has no inner exception, so unless the
                                // service is stopped it ends as FatalError.
                                _updateCliModel.SystemDriverCabPath = new Uri(userCabSource);

                            }
                        }
                    }

                    // set use reguest for reboot
                    _updateCliModel.RebootConsent = _rebootConsent;

                    UpdateCliModel.CancelWaitsForService = true;
                    // Each of the three callbacks clears IsRunning, and that is what lets Run's
                    // polling loop finish.
                    _updateCliModel.DriverRestore(DoDriverRestore_Complete,
                                                           DoDriverRestore_Failed,
                                                           DoDriverRestore_Cancellation);
                }
            }
            catch (Exception ex)
            {
                // Exceptions thrown while preparing or starting the restore go through the same
                // classification as failures reported by the model.
                DoDriverRestore_Failed(ex);
            }
        }

        /// <summary>
        /// Functionality executed when the update proxy Apply() methods fail.
        /// </summary>
        /// <param name="ex"></param>
        private void DoDriverRestore_Failed(Exception ex)
        {
            // Cleared first so that every branch below, including the early returns, lets Run's
            // loop end.
            IsRunning = false;
            CliLog.LogDebug(ex.Message, ex);
            string exMessage = string.Empty;

            // A stopped service is reported before the exception is examined, so it takes
            // precedence over every exception type.
            if (UpdateCliModel.CheckIfServiceStopped())
            {
                CliLog.LogInfo(Torritix.RALTARIO.CLI.Constants.MSG_SERVICE_STOPPED_ERROR, true, true);
                Program.ReturnCode = ReturnCodes.ServiceIsStopped;
                return;
            }

            // Checks run in a fixed order: busy service, then cancellation, then service
            // initialization block; the first match decides the return code.
            if (ServiceBusyException.IsServiceBusyException(ex, out exMessage))
            {
                CliLog.LogDebug(exMessage);
                CliLog.LogInfo("An operation is in progress.", true, true);
                Program.ReturnCode = ReturnCodes.ServiceIsBusy;
                return;
            }
            // check inner exceptions
            else if (ExceptionUtility.CheckExceptionType<OperationCanceledException>(ex, out exMessage))
            {
                CliLog.LogDebug(exMessage);
                CliLog.LogInfo("The driver install operation was canceled.", false, true);
                Program.ReturnCode = ReturnCodes.DriverInstallCancelledError;
                return;
            }
            else if (ServiceBlockedException.IsExceptionServiceInit(ex))
            {
                CliLog.LogInfo(Torritix.RALTARIO.CLI.Constants.MSG_SERVICE_STOPPED_ERROR, true, true);
                Program.ReturnCode = ReturnCodes.ServiceIsStopped;
                return;
            }

            // inner exception
            if (ex.InnerException != null)
            {
                if (ExceptionUtility.CheckExceptionType<OperationCanceledException>(ex, out exMessage))
                {
                    CliLog.LogDebug(exMessage);
                    CliLog.LogInfo("The driver install operation was canceled.", false, true);
                    Program.ReturnCode = ReturnCodes.DriverInstallCancelledError;
                    return;
                }
                else if (ServiceBlockedException.IsExceptionServiceInit(ex))
                {
                    CliLog.LogInfo(Torritix.RALTARIO.CLI.Constants.MSG_SERVICE_STOPPED_ERROR, true, true);
                    Program.ReturnCode = ReturnCodes.ServiceIsStopped;
                    return;
                }
                else if (RemoteDownloadException.IsRemoteDownloadException(ex, out exMessage))
                {
                    // The download and invalid CAB checks are only reached when ex has an inner
                    // exception; an exception without one always ends in the FatalError branch
                    // below.
                    CliLog.LogDebug(exMessage);
                    CliLog.LogInfo("A problem occurred attempting to connect to your network. Please check your network settings and try again.", true, true);
                    Program.ReturnCode = ReturnCodes.DriverInstallDownloadError;
                    return;
                }
                else if (InvalidDriverPackageException.IsInvalidDriverPackageException(ex, out exMessage))
                {
                    CliLog.LogDebug(exMessage);
                    CliLog.LogInfo("The specified CAB file is invalid.", false, true);
                    // An invalid CAB package, whether given on the command line or taken from
                    // settings, maps to the CAB path validation return code.
                    Program.ReturnCode = ReturnCodes.DriverInstallDriverCabPathValidationError;
                    return;
                }

                // Any exception with an inner exception that matched none of the checks above ends
                // as an unknown error.
                CliLog.LogDebug(ex.Message, ex);
                CliLog.LogInfo(MSG_APP_ERROR, false, true);
                Program.ReturnCode = ReturnCodes.FatalError;
            }
            else
            {
                CliLog.LogDebug(ex.Message, ex);
                CliLog.LogInfo(MSG_APP_ERROR, false, true);
                Program.ReturnCode = ReturnCodes.FatalError;
            }
        }

        /// <summary>
        /// Functionality executed when the update proxy Apply() methods has completed.
        /// </summary>
        /// <param name="driverRestoreResult">DriverRestore operation result.</param>
        private void DoDriverRestore_Complete(DriverRestoreApplyResult driverRestoreResult)
        {
            try
            {
                // A cancellation requested through Program takes precedence and returns Normal
                // without reading the results or changing settings.
                if (Program.IsCancellationRequested)
                {
                    Program.ReturnCode = ReturnCodes.Normal;
                    IsRunning = false;
                    return;
                }

                if (driverRestoreResult == null || driverRestoreResult.UpdatedDriverList == null)
                {
                    // Raised when either the result or its driver list is null; an empty list
                    // passes this check and is handled by the tally.
                    CliLog.LogInfo("Unable to retrieve the installation results.", false, true);
                    Program.ReturnCode = ReturnCodes.DriverInstallRetrieveInstallationResultsError;
                    IsRunning = false;
                    return;
                }

                // Counters are reset on each call, so a second completion would not add to the
                // earlier totals.
                _numberOfInstallSuccessful = 0;
                _numberOfInstallFailed = 0;
                _numberOfInstallDrivers = driverRestoreResult.UpdatedDriverList.Count;

                foreach (DriverInstallResult installResultItem in driverRestoreResult.UpdatedDriverList)
                {
                    // Tally up the number of successful and failed update installations.
                    if (installResultItem.IsCompleted || installResultItem.IsInstalled)
                    {
                        // A driver counts as a success if it is completed or installed. For
                        // example, with 5 drivers where 3 are installed, 1 is completed and 1 is
                        // neither, the tally is 4 succeeded and 1 failed.
                        _numberOfInstallSuccessful++;
                    }
                    else
                    {
                        _numberOfInstallFailed++;
                    }
                }

                // The summary is printed only when something succeeded; an empty list gives 0
                // successes and goes to the failure branch with
                // DriverInstallFailInstallationError.
                if (_numberOfInstallSuccessful > 0)
                {
                    CliLog.LogInfo($"{_numberOfInstallSuccessful} of {_numberOfInstallDrivers} successfully installed. {_numberOfInstallFailed} updates failed to install.", false, true);
                }

                // One success is enough to disable the feature in settings and report success,
                // even when other drivers failed.
                if (_numberOfInstallSuccessful > 0)
                {
                    // disable Advanced Driver Restore feature
                    Settings.AdvancedDriverRestore.IsAdvancedDriverRestoreEnabled = false;
                    CliLog.LogDebug("Advanced Driver Restore feature has been disabled.");

                    // Any driver in the full list, including ones that failed, can make a reboot
                    // required.
                    bool isRebootRequired = driverRestoreResult.UpdatedDriverList
                        .Any(x => x.IsRebootRequired);
                    CliLog.LogInfo(isRebootRequired ? "Install Success: Reboot required." : "Install Success.", false, true);
                    // Program return code is decided by reboot preferences.
                    Program.ReturnCode = isRebootRequired ? ReturnCodes.Normal | ReturnCodes.RebootRequired : ReturnCodes.Normal;
                    // The reboot itself is allowed only when one is required and consent was
                    // given; without consent the return code still carries the RebootRequired
                    // flag.
                    Program.CanDoReboot = isRebootRequired && _rebootConsent;
                }
                else
                {
                    CliLog.LogInfo("Advanced Driver Restore process has failed driver installation.", false, true);
                    Program.ReturnCode = ReturnCodes.DriverInstallFailInstallationError;
                }

                IsRunning = false;
            }
            catch (Exception ex)
            {
                // The error message is printed only when the service has stopped; in every case
                // the return code becomes FatalError and the wait loop is released.
                if (UpdateCliModel.CheckIfServiceStopped())
                {
                    CliLog.LogDebug(ex.Message, ex);
                    CliLog.LogInfo(MSG_APP_ERROR, false, true);
                }
                Program.ReturnCode = ReturnCodes.FatalError;
                IsRunning = false;
            }
        }

        /// <summary>
        /// Functionality executed when the update proxy Apply() methods encounters
        /// a cancellation event.
        /// </summary>
        private void DoDriverRestore_Cancellation(Exception cancelEx)
        {
            // cancelEx is not used; the return code matches a cancellation found by the failure
            // handler, unlike a cancellation through Program in the completion handler, which
            // returns Normal.
            CliLog.LogInfo("The driver install operation was canceled.", false, true);
            Program.ReturnCode = ReturnCodes.DriverInstallCancelledError;
            IsRunning = false;
        }
        #endregion
    }
}
