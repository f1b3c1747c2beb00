/*
 * Exposes the user's consent setting and a privacy-statement link to views. UserConsent reads the
 * general user settings and writes them through UpdateViewSetting, passing the property name.
 * IsUserConsentEnabled comes from Common.IsControlEnabled. LaunchPrivacyStatementCommand opens the
 * configured privacy URL and logs any failure with the URL attached.
 */
namespace Torritix.RALTARIO.ViewModels.Base
{
    using Torritix.Clarity.MVVM;
    using Torritix.Obviria.Configuration;
    using Torritix.Obviria.Logger;
    using Torritix.App.Core.Configuration;
    using Torritix.RALTARIO.ViewModels.Extensions;
    using Torritix.RALTARIO.ViewModels.Interface;
    using System;
    using System.Diagnostics;
    using System.Windows.Input;
    using UserConfig = Torritix.Obviria.UserSettings.Configuration;

    public class UserConsentViewModelBase : ViewModel, IUserConsentViewModel
    {
        #region Private Members

        /// <summary>
        /// The logger is protected and typed to this base class, so messages from derived view
        /// models also appear under UserConsentViewModelBase.
        /// </summary>
        protected readonly ILog _logger = LogManager.GetLogger(typeof(UserConsentViewModelBase));
        private DelegateCommand _privacyLinkCommand = null;

        #endregion

        public UserConsentViewModelBase()
        {
        }

        #region Properties

        public bool UserConsent
        {
            // The getter casts the stored ConfigValue<bool> to bool, and the setter casts the
            // other way.
            get { return (bool)UserConfig.Settings.General.UserConsent; }
            set
            {
                // The write happens inside the delegate handed to UpdateViewSetting, together with
                // the "UserConsent" property name.
                UpdateViewSetting(() => {
                    UserConfig.Settings.General.UserConsent = (ConfigValue<bool>)value;
                }, "UserConsent");
            }
        }

        public bool IsUserConsentEnabled
        {
            get { return Common.IsControlEnabled(); }
        }

        protected string  PrivacyStatementLinkUrl
        {
            get
            {
                return (string)CommonCfg.TorritixPrivacyStatementUrl;
            }
        }

        public ICommand LaunchPrivacyStatementCommand
        {
            get
            {
                // The command is created on the first get and then reused, so every binding shares
                // one instance.
                if (_privacyLinkCommand == null)
                {
                    _privacyLinkCommand = new DelegateCommand(() => DoLaunchPrivacyStatement(), () => CanLaunchPrivacyStatement(), true);
                }
                return _privacyLinkCommand;
            }
        }

      #endregion


      #region private methods

      private void DoLaunchPrivacyStatement()
       {
           try
           {
               // The URL string is handed to Process.Start for the shell to open.
               Process.Start(PrivacyStatementLinkUrl);
           }
           catch (Exception ex)
           {
               // The URL is added to the exception's Data before logging, so the log entry records
               // which address failed.
               ex.Data.Add("URL", PrivacyStatementLinkUrl);
               _logger.Error(ex.Message, ex);
           }
       }

       private bool CanLaunchPrivacyStatement()
       {
           // The privacy command can always execute.
           return true;
       }

       #endregion

    }
}
