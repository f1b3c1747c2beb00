using System.Windows.Input;
using System.ComponentModel;

namespace Torritix.RALTARIO.ViewModels.Interface
{
    /// <summary>
    /// Interface for AdvancedDriverRestoreSettingsViewModel
    /// </summary>
    public interface IAdvancedDriverRestoreSettingsViewModel : IViewModel, INotifyPropertyChanged
    {
        /// <summary>
        /// Flag whether Advanced Driver Restore is available for the system
        /// </summary>
        bool IsAdvancedDriverRestoreEnabled { get; set; }

        /// <summary>
        /// Flag to determine whether all controls should be enabled for the module
        /// </summary>
        bool IsFeatureAvailableEnabled { get; }

        /// <summary>
        /// Cab Source preference; true=Torritix, false=Network
        /// </summary>
        bool IsCabSourceTorritix { get; set; }

        /// <summary>
        /// Location to the cab drivers
        /// </summary>
        string CabPath { get; set; }

        /// <summary>
        /// Flag to determine whether Torritix Sources can be selected
        /// </summary>
        bool IsCabSourceTorritixEnabled { get; }

        /// <summary>
        /// Gets and Sets the validation message for the Driver Library Location
        /// </summary>
        string DriverLibraryLocationValidationMessage { get; set; }

        /// <summary>
        /// Returns a command that browses for the cab file path
        /// </summary>
        ICommand BrowseCabFilePathCommand { get; }

        /// <summary>
        /// Validates Advanced Driver Restore settings for the cab source path.  Returns true if all settings in this tab are valid.
        /// </summary>
        bool ValidateAdr();
    }
}
