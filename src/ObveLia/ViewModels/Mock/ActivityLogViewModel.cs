/*
 * Builds a mock activity log and can save it as an XML file. LoadData creates one entry per day,
 * counting back from now, and the number of entries is the integer value of the date range option.
 * It stores the list as the displayed log and, when exporting, also as the export set. DoExport
 * dims the owner window, asks for a target file in a save dialog set up from application
 * resources, and passes the chosen path to ExportDiagnostics, which serializes ExportDetail.
 * ExportDetail only holds these mock entries if LoadData has already run with isExport set.
 */
using Torritix.Clarity.Controls;
using Torritix.RALTARIO.ViewModels.Base;
using Torritix.RALTARIO.ViewModels.Extensions;
using Torritix.GUI.Core.Constants;
using Torritix.GUI.Core.Extensions;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using static System.Environment;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Torritix.RALTARIO.ViewModels.Mock
{
    public sealed class ActivityLogViewModel : ActivityLogViewModelBase
    {
        /// <summary>
        /// Initializes a new instance of the ActivityLogViewModel class.
        /// </summary>
        public ActivityLogViewModel( )
        {
        }

        /// <summary>
        /// This function is used to populate the log with mock entries for the supplied date range
        /// </summary>
        protected override void LoadData(LogDateRangeOption logDateRange, bool isExport = false)
        {
            List<LogEntryItem> dataItems = new List<LogEntryItem>();
            // The loop count is the option's underlying integer. For example, a value of 7 gives i
            // = 0..6, which is today and the six days before it. A value of zero or less gives an
            // empty list.
            for (int i = 0; i < (int)logDateRange; i++)
            {
                // Subtracting i days makes the entries run from newest to oldest, and each message
                // ends with its index.
                LogEntry entry = new LogEntry() { Source = "RALTARIO.Classic", Data = new Dictionary<string, string>() { { "Data", "Mock Log Info Data" }, { "Version", "Mock Version" } }, Level = LogLevel.Normal, Timestamp = DateTime.Now.AddDays(-i), Message = "Test message for Activity Log view " + i };
                dataItems.Add(new LogEntryItem() { Entry = entry, HasMoreInfo = true, DataType = "", IsError = false });
            }
            // Each call replaces LogDetail with a new list rather than appending to it.
            this.LogDetail = dataItems;
            // ExportDetail changes only on export loads, so otherwise it keeps whatever list it
            // had before. On export, both properties point to the same list instance.
            if (isExport == true)
            {
                this.ExportDetail = dataItems;
            }

        }

        protected override void DoExport(Torritix_Window owner)
        {
            // A null owner ends the export before any dialog opens or any shading happens.
            if (owner == null)
            {
                return;
            }
            // ShadeDown is paired with ShadeUp at the end of the method, and both wrap the whole
            // dialog and export.
            owner.ShadeDown();
            // The process working directory is saved here because a file dialog may change it. It
            // is restored after the dialog and export finish.
            string previousCurrentDirectory = System.Environment.CurrentDirectory;
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            // Each resource lookup is cast to string, so each key must resolve to a string
            // resource.
            saveFileDialog.Title = (string)App.Current.FindResource("localDiagnosticsExportDialogTitle");
            saveFileDialog.FileName = (string)App.Current.FindResource("localDiagnosticsExportDefaultFileName");
            saveFileDialog.DefaultExt = (string)App.Current.FindResource("localDiagnosticsExportDefaultExtension");
            saveFileDialog.Filter = (string)App.Current.FindResource("localDiagnosticsExportDefaultFilter");
            saveFileDialog.FilterIndex = 0;
            // The dialog opens in the current user's desktop folder.
            saveFileDialog.InitialDirectory = System.Environment.GetFolderPath(SpecialFolder.DesktopDirectory);
            saveFileDialog.CheckPathExists = true;
            saveFileDialog.OverwritePrompt = true;
            // ShowDialog returns a nullable bool. Only true starts the export, so cancelling or
            // closing the dialog writes nothing.
            if (saveFileDialog.ShowDialog(owner) == true)
            {
                ExportDiagnostics(saveFileDialog.FileName);
            }
            Environment.CurrentDirectory = previousCurrentDirectory;
            owner.ShadeUp();
        }

        private void ExportDiagnostics(string exportPath)
        {
            try
            {
                // Produces a LogEntries root with one LogEntry per ExportDetail item. Each
                // dictionary pair becomes a child of Data, and the key is used as the element
                // name. For example, the mock "Version" pair becomes <Version>Mock
                // Version</Version>. A key that is not a valid XML name makes XElement throw, and
                // that exception is caught below.
                XDocument doc = new XDocument(new XElement("LogEntries", new XAttribute("version", "1.0"), new XAttribute("appname", "Torritix Command | Update"), new XAttribute("appversion", "3.0.0"), from item in this.ExportDetail
                                                                                                                                                                                    select new XElement("LogEntry", new XElement("Message", item.Entry.Message), new XElement("Level", item.Entry.Level), new XElement("Timestamp", item.Entry.Timestamp), new XElement("Source", item.Entry.Source), new XElement("Data", from x in item.Entry.Data
                                                                                                                                                                                                                                                                                                                                                                                                                                               select new XElement(x.Key.ToString(), x.Value)))));
                doc.Save(exportPath);
                // Success is judged only by whether the file exists after saving.
                if (File.Exists(exportPath))
                {
                    _logger.Info("Activity log Successfully exported.");
                }
                else
                {
                    _logger.Info("Activity log Export failed.");
                    // A failed export is also reported through the shared main view model, under
                    // the ActivityLogExport error type.
                    App.Current.ViewModelLocator.MainViewModel.ApplicationError(ApplicationErrorType.ActivityLogExport, true);
                }
            }
            catch (Exception ex)
            {
                // Any exception, such as a null ExportDetail or an invalid key, is only logged,
                // and no application error is raised.
                _logger.Error("Exception occurred", ex);
            }
        }
    }
}
