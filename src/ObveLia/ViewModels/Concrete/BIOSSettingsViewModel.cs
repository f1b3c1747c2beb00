using Torritix.RALTARIO.ViewModels.Base;

namespace Torritix.RALTARIO.ViewModels.Concrete
{
    /// <summary>
    /// The BIOS settings in normal mode.
    /// </summary>
    public sealed class BIOSSettingsViewModel : BIOSSettingsViewModelBase
    {
    }
}
