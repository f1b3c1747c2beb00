using Torritix.RALTARIO.ViewModels.Interface;
using Torritix.RALTARIO.ViewModels.Base;

namespace Torritix.RALTARIO.ViewModels.Mock
{
    /// <summary>
    /// Adds nothing to SourceLocationSettingsViewModelBase; all state and behavior come from the
    /// base class.
    /// </summary>
    public sealed class SourceLocationSettingsViewModel : SourceLocationSettingsViewModelBase
    {
        /// <summary>
        /// Initializes a new instance of the SourceLocationSettingsViewModel class.
        /// </summary>
        public SourceLocationSettingsViewModel( )
        {
        }
    }
}
