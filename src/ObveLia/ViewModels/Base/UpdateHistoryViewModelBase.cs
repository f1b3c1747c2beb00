using System.Collections.Generic;
using System.ComponentModel;
using Torritix.App.Core.Configuration;
using Torritix.Clarity.MVVM;
using Torritix.GUI.Core.Extensions;
using Torritix.Obviria.Logger;
using Torritix.Obviria.ServiceShell.Core;
using Torritix.Obviria.Update;
using Torritix.RALTARIO.ViewModels.Extensions;
using Torritix.RALTARIO.ViewModels.Interface;

namespace Torritix.RALTARIO.ViewModels.Base
{
    /// <summary>
    /// The update history dialog: the installations the update service logged, sorted as the user last sorted them
    /// (RALTARIOCfg.UpdateHistorySortColumn/Direction).
    /// </summary>
    public class UpdateHistoryViewModelBase : ViewModel, IUpdateHistoryViewModel
    {
        /// <summary>
        /// The module that serves the update contract.
        /// </summary>
        private const string UPDATE_MODULE = "Update.Principal";

        protected readonly ILog _logger = LogManager.GetLogger(typeof(UpdateHistoryViewModelBase));

        private List<UpdateHistoryItem> _historyDetail;
        private string _sortColumn = RALTARIOCfg.UpdateHistorySortColumn;
        private ListSortDirection _sortDirection = RALTARIOCfg.UpdateHistorySortDirection;

        /// <summary>
        /// The history rows.
        /// </summary>
        public List<UpdateHistoryItem> HistoryDetail
        {
            get { return _historyDetail; }
            set { SetProperty(ref _historyDetail, value, "HistoryDetail"); }
        }

        /// <summary>
        /// The column the history is sorted by (remembered in the settings).
        /// </summary>
        public string SortColumn
        {
            get { return _sortColumn; }
            set
            {
                if (_sortColumn != value)
                {
                    RALTARIOCfg.UpdateHistorySortColumn = value;
                }
                SetProperty(ref _sortColumn, value, "SortColumn");
            }
        }

        /// <summary>
        /// The sort direction (remembered in the settings).
        /// </summary>
        public ListSortDirection SortDirection
        {
            get { return _sortDirection; }
            set
            {
                if (_sortDirection != value)
                {
                    RALTARIOCfg.UpdateHistorySortDirection = value;
                }
                SetProperty(ref _sortDirection, value, "SortDirection");
            }
        }

        /// <summary>
        /// Loads the history (again).
        /// </summary>
        public virtual void Initialize()
        {
        }

        /// <summary>
        /// Gets the update history from the update service.
        /// </summary>
        /// <returns>The history entries, oldest first.</returns>
        public List<LogEntry> GetHistory()
        {
            using (ServiceFactoryPool.Get(UPDATE_MODULE).Create<IUpdate>(out var service))
            {
                return LogEntryReader.Read(service.GetUpdateHistory(App.ApplicationInfo));
            }
        }
    }
}
