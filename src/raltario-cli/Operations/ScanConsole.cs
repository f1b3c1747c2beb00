using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Xml.Linq;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Update;
using Torritix.RALTARIO.CLI.Log;

namespace Torritix.RALTARIO.CLI.Operations
{
    /// <summary>
    /// /scan: determines the applicable updates (the scan half of <see cref="ApplyUpdatesConsole"/>), lists them and,
    /// with -report, writes them to an XML report in the report folder.
    /// </summary>
    public class ScanConsole : IConsoleProcess
    {
        /// <summary>
        /// Message Constant Value thrown when there is an Application Error.
        /// </summary>
        private const string MSG_APP_ERROR = "The scan operation ended due to an unknown error.";

        private readonly UpdateCliModel _updateCliModel;
        private readonly Expression<Predicate<SoftwareComponentFilter>> _filter;
        private readonly Uri _catalogPath;
        private readonly string _reportFolder;

        /// <summary>
        /// Initializes a new instance of the <see cref="ScanConsole"/> class.
        /// </summary>
        /// <param name="filter">The update filter, or null.</param>
        /// <param name="catalogPath">The catalog of -catalogLocation, or null.</param>
        /// <param name="isDefaultSourceLocation">-defaultSourceLocation, or null for the setting.</param>
        /// <param name="reportFolder">The folder of -report, or null.</param>
        public ScanConsole(Expression<Predicate<SoftwareComponentFilter>> filter = null, Uri catalogPath = null, bool? isDefaultSourceLocation = null, string reportFolder = null)
        {
            _updateCliModel = new UpdateCliModel { IsDefaultSourceLocation = isDefaultSourceLocation };
            _filter = filter;
            _catalogPath = catalogPath;
            _reportFolder = reportFolder;
        }

        /// <summary>
        /// Gets a value indicating whether the scan is running.
        /// </summary>
        public bool IsRunning { get; private set; }

        /// <summary>
        /// Runs the scan until it has finished.
        /// </summary>
        public void Run()
        {
            IsRunning = true;
            Program.ShowWorkingIndicator();

            try
            {
                CliLog.LogInfo("Checking for updates...", isRawData: false, addNewLine: true);
                _updateCliModel.CatalogPath = _catalogPath;
                _updateCliModel.Filter = _filter;
                UpdateCliModel.CancelWaitsForService = true;
                _updateCliModel.GetApplicableUpdates(Scan_Complete, Scan_Failed, Scan_Cancelled);

                // Polls every 250 ms. Each callback path and the catch below set IsRunning to
                // false, and that ends the wait.
                while (IsRunning)
                {
                    Thread.Sleep(250);
                }
            }
            catch (Exception ex)
            {
                CliLog.LogDebug("An exception has occurred.", ex);
                Program.ReturnCode = ReturnCodes.FatalError;
                IsRunning = false;
            }
        }

        private void Scan_Complete(List<TorritixUpdatePackageInfo> availableUpdates)
        {
            try
            {
                // A scan that completes after Ctrl+C still counts as canceled: ScanCancelledError,
                // with no list and no report.
                if (Program.IsCancellationRequested)
                {
                    Scan_Cancelled(null);
                    return;
                }

                if (availableUpdates == null)
                {
                    CliLog.LogInfo("Unable to determine updates.", false, true);
                    Program.ReturnCode = ReturnCodes.ScanUnableToDetermineUpdatesError;
                    return;
                }

                // Only inventory components count: the message, the list and the report all use
                // this filtered list.
                availableUpdates = availableUpdates.Where(update => update.IsInventoryComponent).ToList();
                // Normal is set before the branches so later steps can override it: no updates
                // gives ScanNoAvailableUpdatesError, and a failed report then replaces either code
                // with ScanReportError.
                Program.ReturnCode = ReturnCodes.Normal;

                if (availableUpdates.Count == 0)
                {
                    _updateCliModel.DisplayScanResult();
                    Program.ReturnCode = ReturnCodes.ScanNoAvailableUpdatesError;
                }
                else
                {
                    // Enumerable.Sum over long is checked, so an overflowing total throws and ends
                    // as FatalError in the catch below. Sizes 1000, 0 and 2500 give 3500. A total
                    // of 0 prints the count without a size.
                    long downloadSize = availableUpdates.Sum(update => update.FileSize);
                    CliLog.LogInfo(downloadSize > 0
                        ? $"{availableUpdates.Count} updates were found. Download Size: {_updateCliModel.FormatBytes(downloadSize)}"
                        : $"{availableUpdates.Count} updates were found.", false, true);
                    for (int i = 0; i < availableUpdates.Count; i++)
                    {
                        // Add [1] XYZ, Application, A36...
                        CliLog.LogInfo(string.Format("[{0}] {1}, {2}, {3}", i + 1, availableUpdates[i].ReleaseId, availableUpdates[i].Name, availableUpdates[i].VendorVersion), false, true);
                    }
                }

                // The report is also written when nothing applies, but not when the updates could
                // not be determined.
                if (_reportFolder != null)
                {
                    WriteReport(availableUpdates);
                }
            }
            catch (Exception e)
            {
                CliLog.LogDebug(e.Message, e);
                CliLog.LogInfo(MSG_APP_ERROR, false, true);
                Program.ReturnCode = ReturnCodes.FatalError;
            }
            finally
            {
                IsRunning = false;
            }
        }

        /// <summary>
        /// Writes the XML report of the applicable updates.
        /// </summary>
        private void WriteReport(List<TorritixUpdatePackageInfo> updates)
        {
            // Built outside the try so the catch can name the file. An invalid path throws here
            // and ends as FatalError in Scan_Complete.
            string file = Path.Combine(_reportFolder, Constants.SCAN_REPORT_FILE_NAME);
            try
            {
                Directory.CreateDirectory(_reportFolder);
                // Null values, such as a missing ComponentType, give empty elements. With no
                // updates the report is an updates element with no children.
                var report = new XDocument(new XElement("updates",
                    updates.Select(update => new XElement("update",
                        new XElement("release", update.ReleaseId),
                        new XElement("name", update.Name),
                        new XElement("version", update.VendorVersion),
                        new XElement("date", update.ReleaseDate),
                        new XElement("urgency", update.Criticality),
                        new XElement("type", update.ComponentType?.Name),
                        new XElement("category", update.Category?.Name),
                        new XElement("file", update.File),
                        new XElement("size", update.FileSize)))));
                // Replaces a report left by an earlier scan.
                report.Save(file);
                CliLog.LogInfo("The report of the applicable updates was written to " + file, false, true);
            }
            catch (Exception e)
            {
                CliLog.LogDebug("Unable to write the report " + file, e);
                CliLog.LogInfo("The report could not be written to " + file, false, true);
                Program.ReturnCode = ReturnCodes.ScanReportError;
            }
        }

        private void Scan_Failed(Exception ex)
        {
            CliLog.LogDebug(ex.Message, ex);
            string errorCode;

            // The order of the checks matters: the reboot-pending test must come before the
            // service-stopped test, because both match a service initialization failure.
            if (ServiceBusyException.IsServiceBusyException(ex, out errorCode))
            {
                CliLog.LogDebug(errorCode, null);
                CliLog.LogInfo("An operation is in progress.", true, true);
                Program.ReturnCode = ReturnCodes.ServiceIsBusy;
            }
            else if (ExceptionUtility.CheckExceptionType<OperationCanceledException>(ex, out errorCode))
            {
                CliLog.LogDebug(errorCode, null);
                // Same message and code as Scan_Cancelled, so both ways of canceling end alike.
                CliLog.LogInfo("The scan operation was canceled.", false, true);
                Program.ReturnCode = ReturnCodes.ScanCancelledError;
            }
            else if (ServiceBlockedException.IsExceptionServiceInit(ex) && ServiceStateMonitor.IsRebootNeeded(StateMonitorFactory.GetInstance().CurrentServiceState))
            {
                CliLog.LogInfo("A previous operation requires a system reboot to complete. You may execute this command after the system has restarted.", false, true);
                Program.ReturnCode = ReturnCodes.RebootPendingError;
            }
            else if (ServiceBlockedException.IsExceptionServiceInit(ex) || UpdateCliModel.CheckIfServiceStopped())
            {
                CliLog.LogInfo(Constants.MSG_SERVICE_STOPPED_ERROR, true, true);
                Program.ReturnCode = ReturnCodes.ServiceIsStopped;
            }
            else if (RemoteDownloadException.IsRemoteDownloadException(ex, out errorCode))
            {
                CliLog.LogDebug(errorCode, null);
                CliLog.LogInfo("A problem occurred attempting to connect to your network. Please check your network settings and try again.", true, true);
                Program.ReturnCode = ReturnCodes.ScanDownloadError;
            }
            else
            {
                CliLog.LogInfo(MSG_APP_ERROR, true, true);
                Program.ReturnCode = ReturnCodes.FatalError;
            }

            // Cleared only after ReturnCode is set, because Run returns as soon as it sees false.
            IsRunning = false;
        }

        private void Scan_Cancelled(Exception cancelEx)
        {
            CliLog.LogInfo("The scan operation was canceled.", false, true);
            Program.ReturnCode = ReturnCodes.ScanCancelledError;
            IsRunning = false;
        }
    }
}
