using Torritix.RALTARIO.ViewModels.Base;

namespace Torritix.RALTARIO.ViewModels.Concrete
{
    /// <summary>
    /// The settings window's view model in normal mode (the settings the service reads).
    /// </summary>
    public sealed class SettingsViewModel : SettingsViewModelBase
    {
    }
}
