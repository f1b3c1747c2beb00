namespace Torritix.RALTARIO.ViewModels.Mock
{
    using Torritix.RALTARIO.ViewModels.Base;

    /// <summary>
    /// Tab of bios update
    /// </summary>
    public sealed class BIOSSettingsViewModel : BIOSSettingsViewModelBase
    {
        /// <summary>
        /// Initializes a new instance of the BIOSSettingsViewModel class.
        /// </summary>
        public BIOSSettingsViewModel()
        {
        }
    }
}
