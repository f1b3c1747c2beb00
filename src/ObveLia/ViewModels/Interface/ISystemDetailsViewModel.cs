using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;

namespace Torritix.RALTARIO.ViewModels.Interface
{
    /// <summary>
    /// Interface for the SystemDetailsViewModel class.
    /// </summary>
    public interface ISystemDetailsViewModel : IViewModel
    {
        /// <summary>
        /// Returns a list of details about the system.
        /// </summary>
        List<GUI.Core.Extensions.SystemDetailsEntryItem> DetailListing { get; set; }

        /// <summary>
        /// Returns the information about the Sort column 
        /// </summary>
        string SortColumn { get; set; }

        /// <summary>
        /// Returns the information about the sort direction
        /// </summary>
        ListSortDirection SortDirection { get; set; }

        /// <summary>
        /// Returns the export command
        /// </summary>
        ICommand ExportCommand { get; }

        /// <summary>
        /// Gets a value indicating whether system asset detail is available or not
        /// </summary>
        bool IsSystemDetailAvailable { get; }

        /// <summary>
        /// Gets whether or not the ViewModel is in the process of loading inventory data
        /// </summary>
        bool IsLoading { get; }

        /// <summary>
        /// Load the system details.
        /// </summary>
        void GetInventoryData();

        /// <summary>
        /// Gets or sets the Validation review message for the Export System Details Log
        /// </summary>
        string SystemDetailsExportPathValidationMessage { get; set; }
    }
}
