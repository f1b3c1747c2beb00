using System.Collections.Generic;
using System.Linq;
using Torritix.RALTARIO.ViewModels.Extensions;
using System.ComponentModel;
using Torritix.GUI.Core.Constants;

namespace Torritix.RALTARIO.ViewModels.Interface
{
    /// <summary>
    /// Interface for the ActivityLogViewModel class
    /// </summary>
    public interface IActivityLogViewModel : IViewModel, INotifyPropertyChanged
    {
        /// <summary>
        /// Detail Data for the Log Entries for display on the Activity tab
        /// </summary>
        List<LogEntryItem> LogDetail { get; set; }

        /// <summary>
        /// Sort column for the Log Entries for display on the Activity tab
        /// </summary>
        string SortColumn { get; }

        /// <summary>
        /// Sort direction for the Log Entries for display on the Activity tab
        /// </summary>
        ListSortDirection SortDirection { get; }

        /// <summary>
        /// Long text display for selecting a time range from today back to the specified date
        /// </summary>
        List<LogDateRangeOption> LogDateRangeOptions { get; }

        /// <summary>
        /// value display for selecting a time range from today back to the specified date
        /// </summary>
        LogDateRangeOption LogDateRangeValue { get; set; }

        /// <summary>
        /// Detail Data for the Log Entries which have been filtered for display on the Export tab
        /// </summary>
        List<LogEntryItem> ExportDetail { get; set; }

        /// <summary>
        /// Refreshes the Activity Log
        /// </summary>
        void RefreshActivityLog();

        /// <summary>
        /// Gets or sets the Validation review message for the Export Activity Log
        /// </summary>
        string ActivityExportPathValidationMessage { get; set; }
    }
}
