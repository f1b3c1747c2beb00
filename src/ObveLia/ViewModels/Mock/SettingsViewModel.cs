using System;
using Torritix.RALTARIO.ViewModels.Interface;
using Torritix.RALTARIO.ViewModels.Base;

namespace Torritix.RALTARIO.ViewModels.Mock
{
    /// <summary>
    /// Marked obsolete, so every use of this class raises a build warning.
    /// </summary>
    [Obsolete]
    public sealed class SettingsViewModel : SettingsViewModelBase
    {
        /// <summary>
        /// Initializes a new instance of the SettingsViewModel class.
        /// </summary>
        public SettingsViewModel( )
        {
        }
    }
}
