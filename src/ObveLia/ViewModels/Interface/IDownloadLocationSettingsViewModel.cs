using System.ComponentModel;
using System.Windows.Input;

namespace Torritix.RALTARIO.ViewModels.Interface
{
    /// <summary>
    /// Interface for the DownloadLocationSettingsViewModel class
    /// </summary>
    public interface IDownloadLocationSettingsViewModel : IViewModel, INotifyPropertyChanged
    {
        /// <summary>
        /// Download location path
        /// </summary>
        string DownloadPath { get; set; }

        /// <summary>
        /// Select Download Path
        /// </summary>
        ICommand SelectDownloadPathCommand { get; }

        /// <summary>
        /// Flag to determine whether all controls should be enabled for the module
        /// </summary>
        bool IsDownloadPathEnabled { get; }

        /// <summary>
        /// Gets the validation message for the DownloadPath
        /// </summary>
        string DownloadPathValidationMessage { get; }

        /// <summary>
        /// Validates Download Location settings for the Download path.  Returns true if all settings in this tab are valid.
        /// </summary>
        bool ValidateDownloadLocation();
    }
}
