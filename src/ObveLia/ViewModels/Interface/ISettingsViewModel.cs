using Torritix.GUI.Core.Constants;
using Torritix.RALTARIO.Views;
using System.Windows.Input;

namespace Torritix.RALTARIO.ViewModels.Interface
{
    /// <summary>
    /// Interface for the SettingsViewModel.cs class
    /// </summary>
    public interface ISettingsViewModel : IViewModel
    {
        /// <summary>
        /// Bool which indicates the whether the view has to be restored to default or not
        /// </summary>
        bool IsRestoreDefaultEnabled { get; set; }

        /// <summary>
        /// The currently selected tab 
        /// </summary>
        SettingsTab SelectedTab { get; set; }

        /// <summary>
        /// This method is to update all the views in settings with the latest saved data
        /// </summary>
        void UpdateSettingsViews();

        /// <summary>
        /// Validates the settings shown in the given SettingsView and returns true when they are
        /// valid; the Validate methods of the settings tab interfaces each report validity for
        /// their own tab.
        /// </summary>
        bool ValidateSettings(SettingsView settingsView);

        /// <summary>
        /// Command which holds the logic to decide whether the view can be saved with the modified data or not.
        /// </summary>
        ICommand SaveOrCancelUserChangesCommand { get; }

        /// <summary>
        /// To validate the given path
        /// </summary>
        /// <returns>returns true if valid else false</returns>
        bool ValidatePath(string path);
    }
}
