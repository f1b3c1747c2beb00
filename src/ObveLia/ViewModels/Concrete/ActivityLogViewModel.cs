/*
 * Reads the update service's activity log for the last few days, turns each entry into a display
 * row, and stores the rows either as the log shown or as the rows to export. RefreshActivityLog
 * reloads the shown rows. DoExport asks for a target file, shades the owner window while it works,
 * and writes whatever ExportDetail holds as XML; in this class, only LoadData with IsExport true
 * fills ExportDetail. A failure to read the service is logged and yields an empty list, so the
 * view never sees the exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Microsoft.Win32;
using Torritix.Clarity.Controls;
using Torritix.GUI.Core.Constants;
using Torritix.GUI.Core.Extensions;
using Torritix.Obviria.ServiceShell.Core;
using Torritix.Obviria.Update;
using Torritix.RALTARIO.ViewModels.Base;
using Torritix.RALTARIO.ViewModels.Extensions;

namespace Torritix.RALTARIO.ViewModels.Concrete
{
    /// <summary>
    /// The activity log in normal mode: the update service's activity log (IUpdate.GetActivityLog) for the chosen
    /// date range, and its export to an XML file.
    /// </summary>
    public sealed class ActivityLogViewModel : ActivityLogViewModelBase
    {
        /// <summary>
        /// The module that serves the update contract.
        /// </summary>
        private const string UPDATE_MODULE = "Update.Principal";

        /// <summary>
        /// Reads the log shown again.
        /// </summary>
        public override void RefreshActivityLog()
        {
            LoadData(LogDateRangeValue, false);
        }

        /// <summary>
        /// Reads the service's activity log of the last days of a date range.
        /// </summary>
        /// <param name="LogDateRange">The number of days (the option's value).</param>
        /// <param name="IsExport">True to read the entries to export, false the ones to show.</param>
        protected override void LoadData(LogDateRangeOption LogDateRange, bool IsExport)
        {
            List<LogEntryItem> items;
            try
            {
                DateTime now = DateTime.Now;
                // The option's numeric value is the day count: a value of 30 gives a range from 30
                // days before now up to now.
                var range = new TimeRange(now.AddDays(-(int)LogDateRange), now);
                var language = new Language(Thread.CurrentThread.CurrentUICulture.Name);
                List<LogEntry> entries;
                // The service handle is disposed as soon as the log is read; LogEntryReader reads
                // the returned stream to its end and disposes it.
                using (ServiceFactoryPool.Get(UPDATE_MODULE).Create<IUpdate>(out var service))
                {
                    entries = LogEntryReader.Read(service.GetActivityLog(App.ApplicationInfo, range, language));
                }

                // When an entry has no type value, TryGetValue leaves type null, so DataType is
                // empty and IsError is false. HasMoreInfo is true when the entry carries any data
                // value at all.
                items = entries.Select(entry => new LogEntryItem
                {
                    Entry = entry,
                    HasMoreInfo = entry.Data.Count > 0,
                    DataType = entry.Data.TryGetValue(LogDataXmlFields.Type, out string type) ? type : string.Empty,
                    IsError = type == LogDataType.Error,
                }).ToList();
            }
            catch (Exception ex)
            {
                // Any failure, in the service call or in parsing, replaces the target list with an
                // empty one rather than keeping the earlier rows.
                _logger.Error("Unable to read the activity log from the service", ex);
                items = new List<LogEntryItem>();
            }

            if (IsExport)
            {
                ExportDetail = items;
            }
            else
            {
                LogDetail = items;
            }
        }

        /// <summary>
        /// Asks for a file and exports the activity log of the last six quarters to it as XML.
        /// </summary>
        /// <param name="owner">The activity log window.</param>
        protected override void DoExport(Torritix_Window owner)
        {
            // Without an owner there is no window to shade or to parent the dialog to.
            if (owner == null)
            {
                return;
            }

            // Paired with ShadeUp in the finally block, so the window is restored on cancel, on
            // success and on failure.
            owner.ShadeDown();
            try
            {
                var dialog = new SaveFileDialog
                {
                    Title = (string)App.Current.FindResource("localDiagnosticsExportDialogTitle"),
                    FileName = (string)App.Current.FindResource("localDiagnosticsExportDefaultFileName"),
                    DefaultExt = (string)App.Current.FindResource("localDiagnosticsExportDefaultExtension"),
                    Filter = (string)App.Current.FindResource("localDiagnosticsExportDefaultFilter"),
                    InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory),
                    OverwritePrompt = true,
                };
                // ShowDialog returns a nullable bool; both false and null count as a cancel.
                if (dialog.ShowDialog(owner) != true)
                {
                    return;
                }

                // Clears any message left by an earlier failed export before the new write.
                ActivityExportPathValidationMessage = string.Empty;
                Export(dialog.FileName);
            }
            catch (Exception ex)
            {
                _logger.Error("The activity log export failed", ex);
                // Reached when the write fails, for example in a folder the user cannot write to.
                ActivityExportPathValidationMessage = (string)App.Current.FindResource("localInaccessibleFolderLocation");
                App.Current.ViewModelLocator.MainViewModel.ApplicationError(ApplicationErrorType.ActivityLogExport, true);
            }
            finally
            {
                owner.ShadeUp();
            }
        }

        private void Export(string path)
        {
            // Timestamps use the round-trip "o" format. Each data pair becomes a child element
            // named after its key, so a key that is not a valid XML name throws, and DoExport
            // catches that.
            var document = new XDocument(new XElement(LogEntryXmlFields.LOG_ENTRIES,
                new XAttribute(LogEntryXmlFields.LOG_VERSION, "1.0"),
                new XAttribute(LogEntryXmlFields.APP_NAME, App.ApplicationInfo.Name),
                new XAttribute(LogEntryXmlFields.APP_VERSION, App.ApplicationInfo.Version),
                ExportDetail.Select(item => new XElement(LogEntryXmlFields.LOG_ENTRY,
                    new XElement(LogEntryXmlFields.MESSAGE, item.Entry.Message),
                    new XElement(LogEntryXmlFields.LEVEL, item.Entry.Level),
                    new XElement(LogEntryXmlFields.TIME_STAMP, item.Entry.Timestamp.ToString("o")),
                    new XElement(LogEntryXmlFields.SOURCE, item.Entry.Source),
                    new XElement(LogEntryXmlFields.DATA, item.Entry.Data.Select(data => new XElement(data.Key, data.Value)))))));
            document.Save(path);
            // Only the file name is logged, not the whole path.
            _logger.Info("Activity log exported to " + Path.GetFileName(path));
        }
    }
}
