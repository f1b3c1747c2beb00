namespace Torritix.RALTARIO.ViewModels.Interface
{
    /// <summary>
    /// Interface for the UserConsentViewModel class
    /// </summary>
    public interface IUserConsentViewModel : IViewModel
    {
        /// <summary>
        /// The current value of the UserConsent setting-- CheckForUpdatesOnly or CheckForUpdatesAndDownload
        /// </summary>
        bool UserConsent { get; set; }

        /// <summary>
        /// Flag to determine whether control is enabled or disabled
        /// </summary>
        bool IsUserConsentEnabled { get; }
    }
}
