using System.Windows;
using Torritix.Obviria.UserSettings.Configuration;
using Torritix.RALTARIO.ViewModels.Interface;

namespace Torritix.RALTARIO.Views
{
    /// <summary>
    /// The BIOS tab of the settings window.
    /// </summary>
    public partial class BIOSTabView
    {
        /// <summary>
        /// Creates the tab.
        /// </summary>
        public BIOSTabView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Clears the BIOS password box and the stored BIOS password.
        /// </summary>
        public void ClearPwdBox()
        {
            biosPassword.Clear();
            Settings.General.BiosPassword = string.Empty;
        }

        private void BiosPassword_LostFocus(object sender, RoutedEventArgs e)
        {
            Settings.General.BiosPassword = Settings.EncyptSecureString(biosPassword.SecurePassword);
        }

        private void BiosPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // "Show plain text" makes sense only while there is a password to show.
            (DataContext as IBIOSSettingsViewModel)?.EnableOrDisableShowPlainText(biosPassword.SecurePassword.Length > 0);
        }
    }
}
