using Torritix.App.Core.Configuration;

namespace Torritix.RALTARIO.ViewModels.Extensions
{
    /// <summary>
    /// Helpers shared by the settings view models.
    /// </summary>
    public static class Common
    {
        /// <summary>
        /// True if the user may change the settings: false when the administrator locked them
        /// (<see cref="RALTARIOCfg.LockSettings"/>).
        /// </summary>
        /// <returns>True if the settings controls are enabled.</returns>
        public static bool IsControlEnabled()
        {
            return !(bool)RALTARIOCfg.LockSettings;
        }
    }
}
