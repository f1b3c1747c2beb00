/*
 * Code-behind for proxy settings: it keeps the password box in step with the encrypted credential
 * in Settings.General.CustomProxySettings, filters what can be typed or pasted into the port and
 * server boxes, and focuses the first field the view model flags. A stored credential is never
 * loaded back into the box; OnNewSession shows a placeholder, and the first focus on the box wipes
 * both the placeholder and the stored value.
 */
namespace Torritix.RALTARIO.Views
{
    using System;
    using System.Windows;
    using System.Windows.Input;

    using Torritix.Obviria.FrameworkCore;
    using Torritix.Obviria.Logger;
    using Torritix.Obviria.UserSettings.Configuration;
    using Clarity.Controls;

    /// <summary>
    /// Interaction logic for ProxyView.xaml
    /// </summary>
    public partial class ProxyView
    {
        private readonly ILog _logger;
        /// <summary>
        /// Initializes a new instance of the <see cref="ProxyView" /> class.
        /// </summary>
        public ProxyView()
        {
            try
            {
                if (!GUI.Core.Windows.DesignerMode.IsEnabled)
                {
                    this._logger = LogManager.GetLogger(typeof(ProxyView));
                }

                this.InitializeComponent();

                // Passing true for handledEventsToo makes CommandExecuted run even after the
                // TextBox has already handled a command such as Paste, which is the case it
                // checks.
                this.port.AddHandler(CommandManager.ExecutedEvent, new RoutedEventHandler(this.CommandExecuted), true);
                this.port.PreviewTextInput += this.ProxyPort_PreviewTextInput;
                this.server.PreviewKeyDown += this.ServerPreviewTextInput;
            }
            catch (Exception ex)
            {
                this._logger.Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// On Intializailization
        /// </summary>
        public void OnNewSession()
        {
            // The stored password is not decrypted into the box; eight asterisks stand in for it,
            // and the plain-text toggle is disabled while that placeholder is shown.
            if (!string.IsNullOrEmpty(Settings.General.CustomProxySettings.ProxyAuthentication.Credential))
            {
                this.hiddenTextBox.Password = "********";
                App.Current.ViewModelLocator.ProxySettingsViewModel.EnableOrDisableShowPlainText(false);
            }
            else
            {
                this.ClearPwdBox();
            }
        }

        /// <summary>
        /// Used to clear pwd box
        /// </summary>
        public void ClearPwdBox()
        {
            // Clears the box, erases the stored credential and re-enables the plain-text toggle,
            // since the box now holds only what the user types.
            this.hiddenTextBox.Clear();
            Settings.General.CustomProxySettings.ProxyAuthentication.Credential = string.Empty;
            App.Current.ViewModelLocator.ProxySettingsViewModel.EnableOrDisableShowPlainText(true);
        }

        /// <summary>
        /// On Close of settings window
        /// </summary>
        public void OnCloseSettings()
        {
            this.hiddenTextBox.Clear();
            this.visibleTextBox.Clear();
        }

        private void PlainText_VisiblityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // When the watched flag turns true, the secure password is copied out as an ordinary
            // string for display; when it turns false, that copy is cleared.
            if ((bool)e.NewValue)
            {
                this.visibleTextBox.Text = SecureStringUtil.ConvertSecureStringToString(this.hiddenTextBox.SecurePassword);
            }
            else
            {
                this.visibleTextBox.Clear();
            }
        }

        private void PasswordBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // The first focus wipes the placeholder and the stored credential; the handler then
            // removes itself from hiddenTextBox.GotFocus so a later focus leaves typed text alone.
            this.ClearPwdBox();
            this.hiddenTextBox.GotFocus -= this.PasswordBox_GotFocus;
        }

        private void PasswordBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Each time focus leaves, the current contents are encrypted with
            // Settings.EncyptSecureString and overwrite the stored credential.
            Settings.General.CustomProxySettings.ProxyAuthentication.Credential = Settings.EncyptSecureString(this.hiddenTextBox.SecurePassword);
        }

        private void ProxyPort_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
                try
                {
                    // Parsing only decides validity: typing "7" parses and the character goes
                    // through, while "a" throws and e.Handled = true drops the keystroke.
                    Convert.ToInt32(e.Text);
                }
                catch (Exception)
                {
                    e.Handled = true;
                }
        }

        private void CommandExecuted(object sender, RoutedEventArgs e)
        {
            try
            {
                ExecutedRoutedEventArgs executedRoutedEventArgs = e as ExecutedRoutedEventArgs;
                if ((executedRoutedEventArgs != null) && (executedRoutedEventArgs.Command == ApplicationCommands.Paste))
                {
                    // Handled is true once the TextBox has performed the paste, so port.Text
                    // already holds the result; if the whole text is not an integer, the saved
                    // port is restored unless port validation is on, and a warning box is shown
                    // either way.
                    if (e.Handled)
                    {
                        try
                        {
                            Convert.ToInt32(this.port.Text);
                        }
                        catch
                        {
                            if (!App.Current.ViewModelLocator.ProxySettingsViewModel.ValidatePortIsEnabled)
                            {
                                this.port.Text = Settings.General.CustomProxySettings.Port.ToString();
                            }

                            Torritix_MessageBox.Show(
                                         (Torritix_Window)Window.GetWindow(this),
                                         this.FindResource("localProxyInvalidPortHeading") as string,
                                         this.FindResource("localProxyInvalidPortMessage") as string,
                                         MessageBoxButton.OK,
                                         MessageBoxImage.Exclamation,
                                         MessageBoxResult.None,
                                         false);
                        }
                    }
                }
                else
                {
                    // For any other command, text containing a space loses its final character and
                    // the caret moves to the end, so "8080 " becomes "8080".
                    if ((this.port.Text != string.Empty) && this.port.Text.Contains(" "))
                    {
                        this.port.Text = this.port.Text.Remove(this.port.Text.Length - 1);
                        this.port.Select(this.port.Text.Length, 0);
                    }
                }
            }
            catch (Exception ex)
            {
                this._logger.Error(ex.Message, ex);
            }
        }

        private void DefaultProxyChecked(object sender, RoutedEventArgs e)
        {
            try
            {
                // With no port value in the view model the box is blanked, and port validation is
                // switched off while the default proxy is chosen.
                if (!App.Current.ViewModelLocator.ProxySettingsViewModel.Port.HasValue)
                {
                    this.port.Text = string.Empty;
                }

                App.Current.ViewModelLocator.ProxySettingsViewModel.ValidatePortIsEnabled = false;
            }
            catch (Exception ex)
            {
                this._logger.Error("Exception Occurred.", ex);
            }
        }

        private void ServerPreviewTextInput(object sender, KeyEventArgs e)
        {
            // Spaces are blocked at key-down, so they cannot be typed into the server name.
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// This method used to clear the focus on the ProxyTextbox
        /// </summary>
        public void SetFocus()
        {
            // On the General tab the handler runs at once; on any other tab it waits for this
            // view's Loaded event.
            if (App.Current.ViewModelLocator.SettingsViewModel.SelectedTab == GUI.Core.Constants.SettingsTab.General)
            {
                this.SetFocusEventHandler(null, null);
            }
            else
            {
                this.Loaded += this.SetFocusEventHandler;
            }
        }

        private void SetFocusEventHandler(object sender, RoutedEventArgs e)
        {
            // Unsubscribing first makes each deferred call run once, and it is harmless on the
            // direct call, where the handler was never added.
            this.Loaded -= this.SetFocusEventHandler;
            var viewModel = App.Current.ViewModelLocator.ProxySettingsViewModel;

            // Focus goes to the first flagged field in the order server, port, user name; with no
            // flag set, focus stays where it is.
            if (viewModel.MandatoryServerTextIsEnabled || viewModel.ValidateServerIsEnabled)
            {
                this.server.Focus();
            }
            else if (viewModel.ValidatePortIsEnabled)
            {
                this.port.Focus();
            }
            else if (viewModel.MandatoryUnameTextIsEnabled)
            {
                this.proxyUserName.Focus();
            }
        }
    }
}
