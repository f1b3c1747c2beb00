using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Torritix.App.Core;
using Torritix.App.Core.ServiceAccessor;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.FrameworkCore.Cryptography;
using Torritix.Obviria.Logger;
using Torritix.Obviria.Update;
using Torritix.RALTARIO.CLI.Log;
using ScanReturnCodes = Torritix.Obviria.Update.ExtendedApplicableUpdatesData.ScanReturnCodes;
using AuxiliaryScanCodes = Torritix.Obviria.Update.ExtendedApplicableUpdatesData.AuxiliaryScanCodes;

namespace Torritix.RALTARIO.CLI
{
    /// <summary>
    /// Carries the calls of the consoles to the update service: each operation runs on a worker through the
    /// <see cref="SupportAssistClientHandler"/> (which waits while the service starts or is busy) and an
    /// <see cref="Torritix.Obviria.UpdateClient.UpdateClient"/>, and ends in exactly one of its three callbacks (completed, failed,
    /// canceled), on any thread.
    /// </summary>
    public class UpdateCliModel
    {
        /// <summary>
        /// Singleton logger.
        /// </summary>
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(UpdateCliModel));

        /// <summary>
        /// The extended parameter that suspends BitLocker for a BIOS update.
        /// </summary>
        private const string SUSPEND_BITLOCKER = "SUSPEND_BITLOCKER";

        /// <summary>
        /// The extended parameter that enables or disables the default (vendor) catalog for one operation.
        /// </summary>
        private const string IS_DEFAULT_SOURCE_LOCATION = "IS_DEFAULT_SOURCE_LOCATION";

        /// <summary>
        /// This guards _CurrentCancellation and _CurrentCancelledCallback, which are always set and
        /// cleared together.
        /// </summary>
        private static readonly object _Lock = new object();

        /// <summary>
        /// The cancellation of the running operation and the way to report it at once.
        /// </summary>
        private static CancellationTokenSource _CurrentCancellation;

        /// <summary>
        /// This reports the cancel of the running operation through its Report flag. It is null
        /// while no operation runs.
        /// </summary>
        private static Action _CurrentCancelledCallback;

        /// <summary>
        /// Gets or sets the handler through which the operations reach the service (created by the program's start-up).
        /// </summary>
        internal static SupportAssistClientHandler ClientHandler { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether a cancel waits for the service to confirm it; otherwise the operation
        /// reports the cancel as soon as it is asked.
        /// </summary>
        public static bool CancelWaitsForService { get; set; }

        /// <summary>
        /// Gets or sets whether the default source location (the vendor's catalog) is used for this run; null for the setting.
        /// </summary>
        public bool? IsDefaultSourceLocation { get; set; }

        /// <summary>
        /// Gets or sets the catalog that replaces the configured catalogs, or null.
        /// </summary>
        public Uri CatalogPath { get; set; }

        /// <summary>
        /// Gets or sets the filter of the scan, or null.
        /// </summary>
        public Expression<Predicate<SoftwareComponentFilter>> Filter { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the user consents to a reboot.
        /// </summary>
        public bool RebootConsent { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether BitLocker is suspended for a BIOS update.
        /// </summary>
        public bool AutoSuspendBitLocker { get; set; } = true;

        /// <summary>
        /// Gets the result of the last scan.
        /// </summary>
        public ExtendedApplicableUpdatesData ApplicableUpdatesExtendendScanData { get; private set; }

        /// <summary>
        /// Gets or sets the updates to apply.
        /// </summary>
        public List<TorritixUpdatePackageInfo> ApplicableUpdates { get; set; }

        /// <summary>
        /// Gets the updates that the last apply sent to the service.
        /// </summary>
        public List<TorritixUpdatePackageInfo> UpdatesToInstall { get; private set; } = new List<TorritixUpdatePackageInfo>();

        /// <summary>
        /// Gets or sets the encrypted BIOS password, or empty.
        /// </summary>
        public string BiosPasswordBlob { get; set; }

        /// <summary>
        /// Gets or sets the key of <see cref="BiosPasswordBlob"/>.
        /// </summary>
        public string EncryptionKey { get; set; }

        /// <summary>
        /// Gets or sets the driver library (CAB) of a driver restore, or null to let the service find it.
        /// </summary>
        public Uri SystemDriverCabPath { get; set; }

        /// <summary>
        /// The application information with which the CLI calls the service: it names the CLI as the owner of the operations.
        /// </summary>
        private static ApplicationInfo AppInfo => ClientApplicationInfo.GetCliAppInfo();

        #region Operations

        /// <summary>
        /// Scans for the applicable updates; completes with the updates (null when they cannot be determined) and keeps
        /// the scan result in <see cref="ApplicableUpdatesExtendendScanData"/>.
        /// </summary>
        public void GetApplicableUpdates(Action<List<TorritixUpdatePackageInfo>> onComplete, Action<Exception> onFailed, Action<Exception> onCancelled)
        {
            var parameters = new Dictionary<string, object>();
            // The parameter is added only when IsDefaultSourceLocation is set; otherwise the
            // service keeps its own setting.
            AddDefaultSourceLocation(parameters);
            RunOperation(
                (client, token, progress) =>
                {
                    // GetResult blocks the worker until the scan ends and throws the task's own
                    // exception, not an AggregateException. This lets the catch in RunOperation
                    // test its type.
                    ApplicableUpdatesExtendendScanData = client.GetApplicableUpdatesDataAsync(token, progress, Filter, null, CatalogPath, parameters).GetAwaiter().GetResult();
                },
                () => onComplete(ApplicableUpdatesExtendendScanData?.PdkUpdates),
                onFailed,
                onCancelled);
        }

        /// <summary>
        /// Applies <see cref="ApplicableUpdates"/>.
        /// </summary>
        public void ApplyUpdates(Action<ExtendedUpdatesApplyResult> onComplete, Action<Exception> onFailed, Action<Exception> onCancelled)
        {
            // This is a copy, so changing ApplicableUpdates during the apply does not change what
            // is sent. A null list becomes an empty one.
            UpdatesToInstall = new List<TorritixUpdatePackageInfo>(ApplicableUpdates ?? new List<TorritixUpdatePackageInfo>());
            // The BitLocker parameter is always sent; AutoSuspendBitLocker defaults to true.
            var parameters = new Dictionary<string, object> { { SUSPEND_BITLOCKER, AutoSuspendBitLocker } };
            AddDefaultSourceLocation(parameters);
            // The blob and its key are sent only together, and only for a non-empty blob. The key
            // itself is sent even when null.
            if (!string.IsNullOrEmpty(BiosPasswordBlob))
            {
                parameters[PasswordEncryption.BIOS_PASSWORD_BLOB_PARAMETER] = BiosPasswordBlob;
                parameters[PasswordEncryption.ENCRYPTION_KEY_PARAMETER] = EncryptionKey;
            }

            ExtendedUpdatesApplyResult result = null;
            RunOperation(
                (client, token, progress) =>
                {
                    result = client.ApplyUpdatesAsync(UpdatesToInstall, token, RebootConsent, progress, null, CatalogPath, parameters).GetAwaiter().GetResult();
                },
                () => onComplete(result),
                onFailed,
                onCancelled);
        }

        /// <summary>
        /// Runs an advanced driver restore from <see cref="SystemDriverCabPath"/>.
        /// </summary>
        public void DriverRestore(Action<DriverRestoreApplyResult> onComplete, Action<Exception> onFailed, Action<Exception> onCancelled)
        {
            DriverRestoreApplyResult result = null;
            RunOperation(
                (client, token, progress) =>
                {
                    result = client.ApplyDriverRestoreAsync(token, progress, RebootConsent, null, SystemDriverCabPath).GetAwaiter().GetResult();
                },
                () => onComplete(result),
                onFailed,
                onCancelled);
        }

        /// <summary>
        /// Asks the running operation to cancel (Ctrl+C).
        /// </summary>
        public static void CancelCurrentOperation()
        {
            // The fields are copied under the lock, and Cancel and the callback run outside it.
            // This keeps the callback from running while the lock is held.
            CancellationTokenSource cancellation;
            Action cancelled;
            lock (_Lock)
            {
                cancellation = _CurrentCancellation;
                cancelled = _CurrentCancelledCallback;
            }

            // No operation is running, so the cancel does nothing.
            if (cancellation == null)
            {
                return;
            }

            _Logger.Info("Cancelling the current operation");
            cancellation.Cancel();
            // When waiting for the service, the worker reports the cancel once the operation ends.
            // Otherwise it is reported now, and the worker's own report is dropped.
            if (!CancelWaitsForService)
            {
                cancelled?.Invoke();
            }
        }

        #endregion

        #region Service state

        /// <summary>
        /// Determines whether the service is stopped (or stopping, or has never made its state known).
        /// </summary>
        /// <returns>True when the service is not running.</returns>
        public static bool CheckIfServiceStopped()
        {
            var monitor = StateMonitorFactory.GetInstance();
            // With no state monitor, the service is treated as stopped.
            if (monitor == null)
            {
                return true;
            }

            var state = monitor.CurrentServiceState;
            // Unavailable means the service never made its state known, and it counts as stopped.
            return state == ServiceStateMonitor.ServiceStates.Unavailable || ServiceStateMonitor.IsStopping(state) || ServiceStateMonitor.IsStopped(state);
        }

        /// <summary>
        /// Prints why the last scan found no update.
        /// </summary>
        public void DisplayScanResult()
        {
            var data = ApplicableUpdatesExtendendScanData;
            if (data == null)
            {
                // The data is null when the scan failed, was canceled or returned nothing.
                CliLog.LogInfo("Unable to determine updates.", false, true);
                return;
            }

            string message;
            switch (data.GetReturnCode())
            {
                case ScanReturnCodes.NoUpdates:
                    message = "No updates available.";
                    break;
                case ScanReturnCodes.NoUpdatesForModel:
                    message = "No updates are available for this system model.";
                    break;
                case ScanReturnCodes.NoSystemID:
                    message = "The system ID could not be determined.";
                    break;
                case ScanReturnCodes.NoAvailableCatalog:
                    message = "No catalog is available. Please check the catalog locations and try again.";
                    break;
                case ScanReturnCodes.ScanSystemNotSupportedByAvailableCatalogs:
                    message = "The available catalogs do not support this system.";
                    break;
                case ScanReturnCodes.SystemNotSupportedByCatalogs:
                    message = "This system is not supported by the catalogs.";
                    break;
                case ScanReturnCodes.InventoryCollectionFailed:
                    message = "The system inventory could not be collected.";
                    break;
                case ScanReturnCodes.UpdateDownloadError:
                    message = "A file could not be downloaded while checking for updates.";
                    break;
                case ScanReturnCodes.AllResultRemovedByFilter:
                // Both filter codes give the same message.
                case ScanReturnCodes.AllResultRemovedByPreviousFilter:
                    message = "No updates are available that match the update filters.";
                    break;
                default:
                    message = "An error occurred while checking for updates.";
                    break;
            }

            CliLog.LogInfo(message, false, true);

            // Only the first matching auxiliary flag is printed, in this order.
            if (data.TestAnyAuxiliaryFlags(AuxiliaryScanCodes.NetworkConnectionError))
            {
                CliLog.LogInfo("A problem occurred attempting to connect to your network. Please check your network settings and try again.", false, true);
            }
            else if (data.TestAnyAuxiliaryFlags(AuxiliaryScanCodes.SecurityCheckWinVerifyError))
            {
                CliLog.LogInfo("A security check of a downloaded file failed.", false, true);
            }
            else if (data.TestAnyAuxiliaryFlags(AuxiliaryScanCodes.UrlWhitelistMatchFIPS232))
            {
                CliLog.LogInfo("A location was skipped because FIPS mode is on.", false, true);
            }
        }

        /// <summary>
        /// Formats a size in bytes for people.
        /// </summary>
        /// <param name="bytes">The size.</param>
        /// <returns>The size with its unit.</returns>
        public string FormatBytes(long bytes)
        {
            string[] units = { "B", "KB", "MB", "GB", "TB" };
            double size = bytes;
            int unit = 0;
            // The loop stops at TB, so larger sizes stay in TB; for example, 1 PB prints as "1024
            // TB". A negative size never enters the loop.
            while (size >= 1024 && unit < units.Length - 1)
            {
                size /= 1024;
                unit++;
            }

            // Bytes are printed as whole numbers, and larger units with at most two decimals. For
            // example, 512 gives "512 B", 1536 gives "1.5 KB" and 1048576 gives "1 MB".
            return unit == 0 ? $"{bytes} {units[0]}" : $"{size:0.##} {units[unit]}";
        }

        #endregion

        private void AddDefaultSourceLocation(Dictionary<string, object> parameters)
        {
            if (IsDefaultSourceLocation != null)
            {
                parameters[IS_DEFAULT_SOURCE_LOCATION] = IsDefaultSourceLocation.Value;
            }
        }

        /// <summary>
        /// Runs an operation on a worker and reports its end through exactly one callback.
        /// </summary>
        private static void RunOperation(
            Action<Torritix.Obviria.UpdateClient.UpdateClient, CancellationToken, IProgress<OperationProgress>> operation,
            Action onComplete,
            Action<Exception> onFailed,
            Action<Exception> onCancelled)
        {
            // Every end of the operation passes through Report, so exactly one callback runs even
            // when the worker's end and a Ctrl+C race. The first caller gets true and all later
            // callers get false.
            int reported = 0;
            bool Report()
            {
                return Interlocked.Exchange(ref reported, 1) == 0;
            }

            // Each operation gets its own source and replaces the current one. If operations
            // overlap, a cancel reaches only the newest.
            var cancellation = new CancellationTokenSource();
            lock (_Lock)
            {
                _CurrentCancellation = cancellation;
                // The cancel callback shares the Report flag with the worker. When the cancel is
                // reported at once, the worker's later result or exception is dropped.
                _CurrentCancelledCallback = () =>
                {
                    if (Report())
                    {
                        onCancelled(null);
                    }
                };
            }

            var progress = new ProgressReporter();
            // RunOperation returns at once. Every exception is caught inside, so the end is known
            // only through the callbacks.
            Task.Run(async () =>
            {
                try
                {
                    // This is thrown inside the try so that it reaches onFailed and does not
                    // escape the task.
                    if (ClientHandler == null)
                    {
                        throw new InvalidOperationException("The service client is not initialized.");
                    }

                    await ClientHandler.ExecuteClientTask(AppInfo, client => operation(client, cancellation.Token, progress), true).ConfigureAwait(false);
                    // The operation may return normally after the token was canceled. It is still
                    // reported as canceled, and so is a cancel requested through the program.
                    if (cancellation.IsCancellationRequested || Program.IsCancellationRequested)
                    {
                        if (Report())
                        {
                            onCancelled(null);
                        }
                    }
                    else if (Report())
                    {
                        onComplete();
                    }
                }
                catch (Exception e)
                {
                    // The cancel was already reported, so this exception is dropped. This also
                    // covers an exception thrown by onComplete, since Report had already been
                    // taken before it ran.
                    if (!Report())
                    {
                        return;
                    }

                    // Only a cancellation exception after a cancel request counts as canceled. A
                    // cancellation exception without a request, and any other exception, is
                    // reported as a failure.
                    if (cancellation.IsCancellationRequested && ExceptionUtility.CheckExceptionType<OperationCanceledException>(e, out _))
                    {
                        onCancelled(e);
                    }
                    else
                    {
                        onFailed(e);
                    }
                }
                finally
                {
                    lock (_Lock)
                    {
                        // The fields are cleared only while they still belong to this operation. A
                        // newer operation may have replaced them, and clearing them would leave
                        // its Ctrl+C with nothing to cancel.
                        if (_CurrentCancellation == cancellation)
                        {
                            _CurrentCancellation = null;
                            _CurrentCancelledCallback = null;
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Logs the progress of an operation to the client log.
        /// </summary>
        private sealed class ProgressReporter : IProgress<OperationProgress>
        {
            /// <summary>
            /// This starts as null, so the first stage is always logged.
            /// </summary>
            private ProgressStage? _Stage;

            public void Report(OperationProgress value)
            {
                // A null progress value is ignored.
                if (value == null)
                {
                    return;
                }

                _Logger.Debug("Progress: " + value);
                if (_Stage != value.Stage)
                {
                    _Stage = value.Stage;
                    CliLog.LogDebug($"Operation stage: {value.Stage}");
                }
            }
        }
    }
}
