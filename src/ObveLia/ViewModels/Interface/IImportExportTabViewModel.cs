using System.Windows.Input;
using System.ComponentModel;

namespace Torritix.RALTARIO.ViewModels.Interface
{
    /// <summary>
    /// Interface for the ImportExportTabViewModel class
    /// </summary>
    public interface IImportExportTabViewModel : IViewModel, INotifyPropertyChanged
    {
        /// <summary>
        /// Returns a command that exports the user configuration.
        /// </summary>
        ICommand ExportSettingsCommand { get; }

        /// <summary>
        /// Returns a command that imports the user configuration.
        /// </summary>
        ICommand ImportSettingsCommand { get; }

        /// <summary>
        /// Flag to determine whether the feature is enabled or not
        /// </summary>
        bool IsImportExportEnabled { get; }

        /// <summary>
        /// Gets the path validation message for import/export
        /// </summary>
        string ExportPathValidationMessage { get; }
    }
}
