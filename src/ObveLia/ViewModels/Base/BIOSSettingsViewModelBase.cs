using Torritix.App.Core.Configuration;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.FrameworkCore.Utility;
using Torritix.Obviria.Logger;
using Torritix.Obviria.UserSettings.Configuration;
using Torritix.Clarity.Controls;
using Torritix.Clarity.MVVM;
using Torritix.RALTARIO.ViewModels.Extensions;
using Torritix.RALTARIO.ViewModels.Interface;
using Torritix.RALTARIO.Views;
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;

namespace Torritix.RALTARIO.ViewModels.Base
{
    /// <summary>
    /// Base view model for the BIOS settings tab. It holds no password values itself; clearing is
    /// delegated to the view.
    /// </summary>
    public class BIOSSettingsViewModelBase : ViewModel, IBIOSSettingsViewModel
    {
        private bool _showPlainTextIsEnabled = false;
        private DelegateCommand<Torritix_Window> _clearPasswordCmd;

        /// <summary>
        /// Boolean value to check whether show plain text is enabled or not.
        /// </summary>
        public bool ShowPlainTextIsEnabled
        {
            get { return _showPlainTextIsEnabled; }
            set { SetProperty(ref _showPlainTextIsEnabled, value, "ShowPlainTextIsEnabled"); }
        }

        /// <summary>
        /// Boolean value which adds the ability to hide the BIOS Password controls.
        /// </summary>
        public bool IsBIOSCredentialEnabled
        {
            get
            {
                return Common.IsControlEnabled();
            }
        }

        /// <summary>
        /// Boolean value of the SuspendBitLocker setting.
        /// </summary>
        public bool SuspendBitLocker
        {
            get
            {
                // The cast assumes the setting holds a bool.
                return (bool)Settings.General.SuspendBitLocker;
            }
            set
            {
                UpdateViewSetting(() =>
                {
                    Settings.General.SuspendBitLocker = value;
                }, "SuspendBitLocker");
            }
        }

        /// <summary>
        /// Boolean value which adds the ability to hide the SuspendBitLocker Check box control.
        /// </summary>
        public bool IsSuspendBitLockerEnabled
        {
            get
            {
                return Common.IsControlEnabled();
            }
        }

        #region Constructor
        public BIOSSettingsViewModelBase()
        {
        }

        /// <summary>
        /// This will be called when a new session is needed.
        /// </summary>
        public override void OnNewSession()
        {
        }

        /// <summary>
        /// Enables or Disables show plain text check box.
        /// </summary>
        /// <param name="enable">Boolean value to enable or disable show plain text check box.</param>
        public void EnableOrDisableShowPlainText(bool enable)
        {
            // Plain text can be shown only when the credential controls are enabled and the caller
            // allows it. Either false keeps it off.
            ShowPlainTextIsEnabled = IsBIOSCredentialEnabled & enable;
        }

        #endregion

        #region ClearPasswordCmd

        /// <summary>
        /// Property in which the command will be bound to.
        /// </summary>
        public ICommand ClearPasswordCommand
        {
            get
            {
                if (_clearPasswordCmd == null)
                {
                    // No CanExecute is given, so the command is always executable.
                    _clearPasswordCmd = new DelegateCommand<Torritix_Window>(DoClearPassword);
                }
                return _clearPasswordCmd;
            }
        }

        /// <summary>
        /// Method to perform command for Clearing all passwords.
        /// </summary>
        /// <param name="owner">Object of Torritix_Window.</param>
        private void DoClearPassword(Torritix_Window owner)
        {
            // Only a SettingsView owner is handled. A null or any other window does nothing.
            var settingsView = owner as SettingsView;
            if (settingsView == null)
            {
                return;
            }

            // The passwords live in the BIOS tab's password boxes, so clearing goes through the
            // view.
            settingsView.biosTabView.ClearPwdBox();
        }
        #endregion

    }
}
