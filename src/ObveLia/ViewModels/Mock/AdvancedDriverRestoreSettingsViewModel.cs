using Torritix.RALTARIO.ViewModels.Interface;
using Torritix.RALTARIO.ViewModels.Base;

namespace Torritix.RALTARIO.ViewModels.Mock
{
    /// <summary>
    /// Adds nothing to AdvancedDriverRestoreSettingsViewModelBase; all state and behavior come from
    /// the base class.
    /// </summary>
    public sealed class AdvancedDriverRestoreSettingsViewModel : AdvancedDriverRestoreSettingsViewModelBase
    {
        /// <summary>
        /// Initializes a new instance of the AdvancedDriverRestoreSettingsViewModel class.
        /// </summary>
        public AdvancedDriverRestoreSettingsViewModel( )
        {
        }
    }
}
