using Torritix.RALTARIO.ViewModels.Base;

namespace Torritix.RALTARIO.ViewModels.Concrete
{
    /// <summary>
    /// The download location setting in normal mode.
    /// </summary>
    public sealed class DownloadLocationSettingsViewModel : DownloadLocationSettingsViewModelBase
    {
    }
}
