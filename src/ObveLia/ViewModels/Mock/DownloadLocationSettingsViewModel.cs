namespace Torritix.RALTARIO.ViewModels.Mock
{
    using Torritix.RALTARIO.ViewModels.Base;

    /// <summary>
    /// Adds nothing to DownloadLocationSettingsViewModelBase; all behavior comes from the base
    /// class.
    /// </summary>
    public class DownloadLocationSettingsViewModel : DownloadLocationSettingsViewModelBase
    {
        /// <summary>
        /// Initializes a new instance of the DownloadLocationSettingsViewModel class.
        /// </summary>
        public DownloadLocationSettingsViewModel()
        {
        }
    }
}
