using Torritix.RALTARIO.ViewModels.Interface;
using Torritix.RALTARIO.ViewModels.Base;

namespace Torritix.RALTARIO.ViewModels.Mock
{
    /// <summary>
    /// Adds nothing to ProxySettingsViewModelBase; all behavior comes from the base class.
    /// </summary>
    public sealed class ProxySettingsViewModel : ProxySettingsViewModelBase
    {
        /// <summary>
        /// Initializes a new instance of the ProxySettingsViewModel class.
        /// </summary>
        public ProxySettingsViewModel( )
        {
        }
    }
}
