using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using Torritix.App.Core.Configuration;
using Torritix.Obviria.FrameworkCore.Utility;
using Torritix.Obviria.Logger;
using Torritix.Clarity.Controls;
using Torritix.Clarity.MVVM;
using Torritix.RALTARIO.ViewModels.Extensions;
using Torritix.RALTARIO.ViewModels.Interface;
using Torritix.GUI.Core.Constants;

namespace Torritix.RALTARIO.ViewModels.Base
{
    /// <summary>
    /// Base view model for the activity log tab. LoadData and DoExport are overridable hooks and do
    /// nothing here, so LogDetail and ExportDetail stay null until an override fills them.
    /// </summary>
    public class ActivityLogViewModelBase : ViewModel, IActivityLogViewModel
    {
        /// <summary>
        /// These three fields are read from configuration once, when the object is built. The casts
        /// assume the configuration holds a string, a ListSortDirection and an int.
        /// </summary>
        private string _sortValue = (string)Torritix.App.Core.Configuration.RALTARIOCfg.ActivityLogSortColumn;
        private ListSortDirection _sortDirection = (ListSortDirection)Torritix.App.Core.Configuration.RALTARIOCfg.ActivityLogSortDirection;
        private int _logViewLastDays = (int)Torritix.App.Core.Configuration.RALTARIOCfg.ActivityLogDateRangeValue;
        private List<LogEntryItem> _logData = null;
        private List<LogEntryItem> _exportData = null;
        private DelegateCommand<Torritix_Window> _exportCommand = null;
        private string _activityExportPathValidationMessage = string.Empty;
        protected readonly ILog _logger = LogManager.GetLogger(typeof(ActivityLogViewModelBase));

        /// <summary>
        /// The list of activity log entries
        /// </summary>
        public List<LogEntryItem> LogDetail
        {
            get
            {
                // Loads only while the list is null. An override of LoadData that leaves it null
                // is called again on every read.
                if (_logData == null)
                {
                    // Load the data here.  The ActivityLog tab is loaded the
                    // first time the activity log is displayed, and the log is
                    // not reloaded when it is redisplayed
                    LoadData(LogDateRangeValue, false);
                }
                return _logData;
            }
            set
            {
                SetProperty(ref _logData, value, "LogDetail");
            }
        }

        /// <summary>
        /// The list of activity log entries for exporting
        /// </summary>
        public List<LogEntryItem> ExportDetail
        {
            get
            {
                // Export always asks for SIX_QUARTERS, whatever range is selected for display.
                if (_exportData == null)
                {
                    // Load the data for exporting.  The span of log entries to export is
                    // independent of the span of log entries displayed in the activity log tab
                    LoadData(LogDateRangeOption.SIX_QUARTERS, true);
                }
                return _exportData;
            }
            set
            {
                SetProperty(ref _exportData, value, "ExportDetail");
            }
        }

        /// <summary>
        /// Property for get/set of SortColumn
        /// </summary>
        public string SortColumn
        {
            get { return _sortValue; }
            set
            {
                // Configuration is written only on a real change. SetProperty still runs either
                // way.
                if (_sortValue != value)
                {
                    Torritix.App.Core.Configuration.RALTARIOCfg.ActivityLogSortColumn = value;
                }
                SetProperty(ref _sortValue, value, "SortColumn");
            }
        }

        /// <summary>
        /// Property for get/set of SortDirection
        /// </summary>
        public ListSortDirection SortDirection
        {
            get { return _sortDirection; }
            set
            {
                if (_sortDirection != value)
                {
                    Torritix.App.Core.Configuration.RALTARIOCfg.ActivityLogSortDirection = value;
                }
                SetProperty(ref _sortDirection, value, "SortDirection");
            }
        }

        /// <summary>
        /// Collection of LogDateRangeOptions
        /// </summary>
        public List<LogDateRangeOption> LogDateRangeOptions
        {
            get
            {
                // A new list is built on every read. The order here is the order the options are
                // offered in.
                return new List<LogDateRangeOption>() { 
                    LogDateRangeOption.WEEK,
                    LogDateRangeOption.FORTNIGHT,
                    LogDateRangeOption.MONTH,
                    LogDateRangeOption.QUARTER,
                    LogDateRangeOption.SIX_QUARTERS
                };
            }
        }

        /// <summary>
        /// Property for get/set of LogDateRangeValue
        /// </summary>
        public LogDateRangeOption LogDateRangeValue
        {
            get
            {
                LogDateRangeOption dateRange = LogDateRangeOption.MONTH;
                // A stored number that is not a defined LogDateRangeOption falls back to MONTH.
                // This guards against an unexpected value in configuration.
                if (Enum.IsDefined(typeof(LogDateRangeOption), _logViewLastDays))
                {
                    dateRange = (LogDateRangeOption)_logViewLastDays;
                }
                return dateRange;
            }
            set
            {
                if (_logViewLastDays != (int)value)
                {
                    // The raw int is persisted, which is the form the constructor reads back.
                    Torritix.App.Core.Configuration.RALTARIOCfg.ActivityLogDateRangeValue = (int)value;
                }
                SetProperty(ref _logViewLastDays, (int)value, "LogDateRangeValue");
                // Reloads the displayed data on every set, even when the value did not change.
                LoadData(LogDateRangeValue, false);
            }
        }

        /// <summary>
        /// Property for get/set of ExportCommand
        /// </summary>
        public ICommand ExportCommand
        {
            get
            {
                if (_exportCommand == null)
                {
                    // Created once so bindings always see the same command. CanExport checks the
                    // displayed list (_logData), not _exportData.
                    _exportCommand = new DelegateCommand<Torritix_Window>(
                        DoExport,
                        CanExport);
                }
                return _exportCommand;
            }
        }

        /// <summary>
        /// Property holding the validation message for ActivityLogExportPath
        /// </summary>
        public string ActivityExportPathValidationMessage
        {
            get
            {
                return _activityExportPathValidationMessage;
            }

            set
            {
                SetProperty(ref _activityExportPathValidationMessage, value, "ActivityExportPathValidationMessage");
            }
        }

        #region Virtual Methods

        /// <summary>
        /// Virtual method for refreshing the Activity Log. Currently a stub.
        /// </summary>
        public virtual void RefreshActivityLog()
        {
        }

        /// <summary>
        /// This method is responsible for filling the _logData structure with data from the ActivityLog
        /// Currently implemented as a stub
        /// </summary>
        /// <param name="LogDateRange">Calendar month or weeks to pull list log entries from</param>
        /// <param name="IsExport">Flag to indicate whether the data is loaded for exporting (true), or just for viewing (false)</param>
        protected virtual void LoadData(LogDateRangeOption LogDateRange, bool IsExport)
        {
        }

        /// <summary>
        /// Virtual method for performing the actual export of an Activity Log
        /// </summary>
        /// <param name="owner">a Torritix_Window instance</param>
        protected virtual void DoExport(Torritix_Window owner)
        {
            //Do Nothing
        }
        #endregion // virtual methods

        #region Private Methods
        /// <summary>
        /// Export Activity Log CanExecute method
        /// </summary>
        private bool CanExport(Torritix_Window owner)
        {
            // Do not allow export when there is no data.
            return _logData != null && _logData.Count > 0;
        }
        #endregion // Private Methods
    }
}
