using System.Linq;
using System.ComponentModel;
using Torritix.RALTARIO.ViewModels.Extensions;

namespace Torritix.RALTARIO.ViewModels.Interface
{
    /// <summary>
    /// Interface for the ToastResultViewModel class
    /// </summary>
    public interface IToastResultViewModel : IViewModel, INotifyPropertyChanged
    {
        /// <summary>
        /// The Error string to display in the SideBar if no Update results are available
        /// </summary>
        string ToastName { get; set; }

        /// <summary>
        /// Gets or sets the id of the command associated with the toast
        /// </summary>
        string CommandId { get; set; }

        /// <summary>
        /// Can the application create a toast message from the update results 
        /// </summary>
        bool CanCreateToast();

        /// <summary>
        /// Fire download update command
        /// </summary>
        void Download();

        /// <summary>
        /// Fire install update command
        /// </summary>
        void Install();

        /// <summary>
        /// Obtain the toast result whether the user "cancel" or "snoozed" the toast 
        /// </summary>
        bool ToastResult { get; }

        /// <summary>
        /// the update count 
        /// </summary>
        int UpdateCount { get; }
    }
}
