using System.Collections.ObjectModel;
using System.ComponentModel;
using Torritix.RALTARIO.ViewModels.Extensions;

namespace Torritix.RALTARIO.ViewModels.Interface
{
    /// <summary>
    /// Interface for the SourceLocationSettingsViewModel class
    /// </summary>
    public interface ISourceLocationSettingsViewModel : IViewModel, INotifyPropertyChanged
    {
        /// <summary>
        /// Catalog locations to use for searching for updates
        /// </summary>
        ObservableCollection<LocationItem> Locations { get; }

        /// <summary>
        /// Catalog download local path
        /// </summary>
        string[] CatalogsPath { get; set; }

        /// <summary>
        /// Flag to determine whether all controls should be enabled for the module
        /// </summary>
        bool IsAddNewCatalogEnabled { get; }

        /// <summary>
        /// Gets the validation message for the CatalogPath
        /// </summary>
        string CatalogPathValidationMessage { get; }

        /// <summary>
        /// Gets and Sets the Custom Catalog path
        /// </summary>
        string CustomCatalogPath { get; set; }

        /// <summary>
        /// Flag to determine whether RALTARIO is ESS aware or not
        /// </summary>
        bool IsEnableDefaultTorritixCatalog { get; }

        /// <summary>
        /// Flag to determine whether Default drivers can be enabled or not
        /// </summary>
        bool EnableDefaultTorritixCatalog { get; set; }

        /// <summary>
        /// Validates Source Location settings for the Catalog path.  Returns true if all settings in this tab are valid.
        /// </summary>
        bool ValidateCatalogLocation();
    }
}
