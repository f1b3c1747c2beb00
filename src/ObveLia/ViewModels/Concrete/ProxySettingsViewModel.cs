using Torritix.RALTARIO.ViewModels.Base;

namespace Torritix.RALTARIO.ViewModels.Concrete
{
    /// <summary>
    /// The proxy settings in normal mode.
    /// </summary>
    public sealed class ProxySettingsViewModel : ProxySettingsViewModelBase
    {
    }
}
