using Torritix.RALTARIO.ViewModels.Base;

namespace Torritix.RALTARIO.ViewModels.Concrete
{
    /// <summary>
    /// The Advanced Driver Restore settings in normal mode.
    /// </summary>
    public sealed class AdvancedDriverRestoreSettingsViewModel : AdvancedDriverRestoreSettingsViewModelBase
    {
    }
}
