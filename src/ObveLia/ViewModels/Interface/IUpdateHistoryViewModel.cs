using System.Collections.Generic;
using Torritix.RALTARIO.ViewModels.Extensions;
using System.ComponentModel;
using Torritix.GUI.Core.Extensions;

namespace Torritix.RALTARIO.ViewModels.Interface
{
    /// <summary>
    /// Interface for the UpdateHistoryViewModel class
    /// </summary>
    public interface IUpdateHistoryViewModel : IViewModel
    {
        /// <summary>
        /// Load the update history.
        /// </summary>
        void Initialize();

        /// <summary>
        /// Update History Data
        /// </summary>
        List<UpdateHistoryItem> HistoryDetail { get; set; }

        /// <summary>
        /// Returns a list of all the updates that have been downloaded, installed, or failed
        /// </summary>
        List<LogEntry> GetHistory();

        /// <summary>
        /// Returns the information about the Sort column 
        /// </summary>
        string SortColumn { get; set; }

        /// <summary>
        /// Returns the information about the sort direction
        /// </summary>
        ListSortDirection SortDirection { get; set; }
    }
}
