using Torritix.Obviria.Configuration;
using Torritix.Obviria.FrameworkCore.IO;
using Torritix.Obviria.Logger;
using Torritix.Obviria.UserSettings.Configuration;
using Torritix.Clarity.Controls;
using Torritix.Clarity.MVVM;
using Torritix.RALTARIO.ViewModels.Interface;
using Torritix.RALTARIO.Views;
using System;
using System.Windows.Input;

namespace Torritix.RALTARIO.ViewModels.Base
{
    /// <summary>
    /// The view model for Proxy Settings on the General tab of the Settings Window.
    /// </summary>
    public class ProxySettingsViewModelBase : ViewModel, IProxySettingsViewModel
    {
        /// <summary>
        /// An instance of the logger for this class.
        /// </summary>
        private readonly ILog _logger = LogManager.GetLogger(typeof(ProxySettingsViewModelBase));

        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        public ProxySettingsViewModelBase()
        {
            // The view model listens to its own change notifications, so setting a property here
            // can trigger further validation.
            PropertyChanged += ProxySettingsViewModelBase_PropertyChanged;
        }

        /// <summary>
        /// Handle the PropertyChanged event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ProxySettingsViewModelBase_PropertyChanged(
            object sender, 
            System.ComponentModel.PropertyChangedEventArgs e)
        {
            // UpdateEnabledState and ValidateProxySettings set properties that raise
            // PropertyChanged again. While this flag is set, those nested notifications return at
            // once.
            if (_inPropertyChangedHandler)
            {
                return;
            }

            _inPropertyChangedHandler = true;

            // The proxy mode is read once, before any setter runs, and used for the whole call.
            var useCustomProxy = !UseDefaultProxy;

            var propName = e.PropertyName;

            // The first conditional clause is related to initialization via explicitly setting the backing public properties.
            if (string.IsNullOrEmpty(propName) || propName.Equals(nameof(UseDefaultProxy)) || propName.Equals(nameof(UseAuthentication)))
            {
                // Toggling the default proxy or authentication, or a full refresh, changes which
                // fields are editable, so enabled state is recomputed before validating.
                UpdateEnabledState(useCustomProxy);

                // If using a custom proxy, validate the proxy settings.
                if (useCustomProxy)
                {
                    ValidateProxySettings();
                }
            }
            else if (useCustomProxy)
            {
                // The view model is user interactive if the expression below evaluates to true.
                if (propName.Equals(nameof(Server)) || propName.Equals(nameof(Port)) || propName.Equals(nameof(UserName)))
                {
                    // Ensure that the Proxy Server setting, the Proxy Port setting, and the combination of the two are correct.
                    ValidateProxySettings();
                }
            }

            _inPropertyChangedHandler = false;
        }

        /// <summary>
        /// Handle the new session event.
        /// </summary>
        /// <remarks>This is the only part of initialization that depends on App.IsAdmin.</remarks>
        public override void OnNewSession()
        {
            // This is the only place App.IsAdmin is applied. A non-admin session starts with
            // Server, Port and authentication disabled and unvalidated, even when the custom proxy
            // is selected.
            var useCustomProxy = App.IsAdmin && !UseDefaultProxy;

            UpdateEnabledState(useCustomProxy);

            // If using a custom proxy, validate the proxy settings.
            if (useCustomProxy)
            {
                ValidateProxySettings();
            }
        }

        #endregion Constructor

        #region Properties

        private bool _serverEnabled;
        private bool _portEnabled;
        private bool _useAuthenticationEnabled;
        private bool _useAuthenticationIsEnabled;
        private bool _showPlainTextIsEnabled;

        public bool ShowPlainTextIsEnabled
        {
            // Plain-text display counts as enabled only while the authentication checkbox is
            // enabled. That is why UseAuthenticationEnabled's setter also notifies
            // ShowPlainTextIsEnabled.
            get => UseAuthenticationEnabled && _showPlainTextIsEnabled;
            set => SetProperty(ref _showPlainTextIsEnabled, value);
        }

        /// <summary>
        /// Gets or sets the UseAuthentication value. 
        /// </summary>
        public bool UseAuthentication
        {
            // ReSharper disable once PossibleInvalidCastException
            get => (bool)Settings.General.CustomProxySettings.UseAuthentication;
            // ReSharper disable once PossibleInvalidCastException
            set => UpdateViewSetting(() => Settings.General.CustomProxySettings.UseAuthentication = (ConfigValue<bool>)value);
        }

        public bool UseDefaultProxyEnabled => Extensions.Common.IsControlEnabled();

        /// <summary>
        /// Gets or sets the UseSystemProxy value. 
        /// </summary>
        public bool UseDefaultProxy
        {
            // ReSharper disable once PossibleInvalidCastException
            get => (bool)Settings.General.CustomProxySettings.UseDefaultProxy;
            // ReSharper disable once PossibleInvalidCastException
            set => UpdateViewSetting(() => Settings.General.CustomProxySettings.UseDefaultProxy = (ConfigValue<bool>)value);
        }

        public bool ServerEnabled
        {
            // Each enabled getter ANDs its stored flag with Common.IsControlEnabled(). When
            // controls are globally disabled these read false, whatever UpdateEnabledState stored.
            get => Extensions.Common.IsControlEnabled() && _serverEnabled;
            set => SetProperty(ref _serverEnabled, value);
        }

        public bool PortEnabled
        {
            get => Extensions.Common.IsControlEnabled() && _portEnabled;
            set => SetProperty(ref _portEnabled, value);
        }

        public bool UseAuthenticationEnabled
        {
            get => Extensions.Common.IsControlEnabled() && _useAuthenticationEnabled;
            set => SetProperty(ref _useAuthenticationEnabled, value, nameof(UseAuthenticationEnabled), nameof(ShowPlainTextIsEnabled));
        }

        public bool UseAuthenticationIsEnabled
        {
            get => Extensions.Common.IsControlEnabled() && _useAuthenticationIsEnabled;
            set => SetProperty(ref _useAuthenticationIsEnabled, value);
        }


        /// <summary>
        /// A null Port means no port is configured. Validation then checks the server on its own
        /// and skips the combined check.
        /// </summary>
        public int? Port
        {
            // ReSharper disable once PossibleInvalidCastException
            get => (int?)Settings.General.CustomProxySettings.Port;
            // ReSharper disable once PossibleInvalidCastException
            set => UpdateViewSetting(() => Settings.General.CustomProxySettings.Port = (ConfigValue<int?>)value);
        }

        public string Server
        {
            // ReSharper disable once PossibleInvalidCastException
            get => (string)Settings.General.CustomProxySettings.Server;
            // ReSharper disable once PossibleInvalidCastException
            set => UpdateViewSetting(() => Settings.General.CustomProxySettings.Server = (ConfigValue<string>)value);
        }

        public string UserName
        {
            // ReSharper disable once PossibleInvalidCastException
            get => (string) Settings.General.CustomProxySettings.ProxyAuthentication.UserName;
            // ReSharper disable once PossibleInvalidCastException
            set => UpdateViewSetting(() => Settings.General.CustomProxySettings.ProxyAuthentication.UserName = (ConfigValue<string>) value);
        }

        private bool _mandatoryServerTextIsEnabled;

        /// <summary>
        /// True shows the "server required" indicator. ValidateProxySettings sets it exactly when
        /// Server is null, empty or whitespace.
        /// </summary>
        public bool MandatoryServerTextIsEnabled
        {
            get => _mandatoryServerTextIsEnabled;
            set => SetProperty(ref _mandatoryServerTextIsEnabled, value);
        }

        private bool _mandatoryUnameTextIsEnabled;

        public bool MandatoryUnameTextIsEnabled
        {
            get => _mandatoryUnameTextIsEnabled;
            set => SetProperty(ref _mandatoryUnameTextIsEnabled, value);
        }

        private bool _validatePortIsEnabled;

        /// <summary>
        /// True marks the port as invalid. It is set to the inverse of the port validation result
        /// in ValidateProxySettings' finally block.
        /// </summary>
        public bool ValidatePortIsEnabled
        {
            get => _validatePortIsEnabled;
            set => SetProperty(ref _validatePortIsEnabled, value);
        }

        private bool _validateServerIsEnabled;

        public bool ValidateServerIsEnabled
        {
            get => _validateServerIsEnabled;
            set => SetProperty(ref _validateServerIsEnabled, value);
        }
        #endregion Properties

        #region State-related methods

        /// <summary>
        /// Update the enabled state associated with the Server, Port, and UseAuthentication UI elements.
        /// </summary>
        /// <param name="isEnabled">True if the Server, Port, and UserAuthentication UI elements should be enabled, 
        /// false otherwise.</param>
        /// <remarks>
        /// The Proxy User Name and Proxy Password UI elements are not handled here because they must be further restricted
        /// based on the state of the UseAuthentication UI element.
        /// </remarks>
        private void UpdateEnabledState(bool isEnabled)
        {
            ServerEnabled = isEnabled;
            PortEnabled = isEnabled;
            UseAuthenticationEnabled = isEnabled;

            // If UI elements are disabled, set associated override flags to false.
            if (!isEnabled)
            {
                ValidateServerIsEnabled = false;
                ValidatePortIsEnabled = false;
                MandatoryServerTextIsEnabled = false;
            }

            // Further set UI state for UI elements related to user authentication. 
            // In order for the UseAuthentication field to be enabled, both the isEnabled arg and its own associated
            // property must both be true.
            UseAuthenticationIsEnabled = isEnabled && UseAuthentication;

            // If the UseAuthentication UI element is not enabled, neither is the ProxyUName UI element.
            // If the UseAuthentication UI element is available, but not selected, neither is the ProxyUName UI element.
            if (!UseAuthenticationIsEnabled)
            {
                // The username requirement only matters while authentication is both enabled and
                // selected. Otherwise its indicator is cleared.
                MandatoryUnameTextIsEnabled = false;
            }
        }

        #endregion State-related methods

        #region Command Methods
        private DelegateCommand<bool> _delegateDefaultProxy;

        public ICommand UseDefaultProxyCommand
        {
            get
            {
                if (_delegateDefaultProxy == null)
                {
                    _delegateDefaultProxy = new DelegateCommand<bool>(UseDefaultProxyChanged);
                }
                return _delegateDefaultProxy;
            }
        }

        private DelegateCommand<Torritix_Window> _clearPasswordCmd;
        public ICommand ClearPasswordCommand
        {
            get
            {
                if (_clearPasswordCmd == null)
                {
                    _clearPasswordCmd = new DelegateCommand<Torritix_Window>(DoClearPassword);
                }
                return _clearPasswordCmd;
            }
        }

        public void EnableOrDisableShowPlainText(bool enabled)
        {
            ShowPlainTextIsEnabled = enabled;
        }

        /// <summary>
        /// Set the UseDefaultProxy setting to the value passed in.
        /// </summary>
        /// <param name="val">The value of the setting to update.</param>
        private void UseDefaultProxyChanged(bool val)
        {
            // The setting is written only on an actual change. Re-sending the current value does
            // nothing.
            if (UseDefaultProxy != val) 
            {
                UseDefaultProxy = val;
            }
        }

        /// <summary>
        ///  Clear the clarity Password box.
        /// </summary>
        private void DoClearPassword(Torritix_Window owner)
        {
            // This model holds no password property. Clearing goes straight to the password box on
            // the settings view, and other owners are ignored.
            var view = owner as SettingsView;
            if (view == null)
            {
                return;
            }

            // Clear the actual control on the UI.
            view.generalTabView.proxyView.ClearPwdBox();
        }
        #endregion Command methods

        #region Validation support

        /// <summary>
        /// The maximum value a proxy port can have, which is unsigned short.maxValue (i.e. 0xFFFF).
        /// </summary>
        private const int _proxyPortMaxValue = ushort.MaxValue;

        /// <summary>
        /// The maximum length of a valid server name.
        /// </summary>
        private const int _validServerNameLength = 253;

        /// <summary>
        /// The maximum length for a domain label.
        /// </summary>
        private const int _serverNameLabelMaxLength = 63;

        /// <summary>
        /// Denotes whether or not validation of the Proxy Server setting succeeded.
        /// </summary>
        private bool _serverValidationResult;

        /// <summary>
        /// Denotes whether or not validation of the Proxy Port setting succeeded.
        /// </summary>
        private bool _portValidationResult;

        /// <summary>
        /// Used to protect against reentrancy from the PropertyChanged event handler.
        /// </summary>
        private bool _inPropertyChangedHandler;

        /// <summary>
        /// Ensure that the proxy URI derived from the Proxy Server setting, the Proxy Port setting, and the combination
        /// of the two are correct.
        /// </summary>
        /// <returns>True if all criteria are met, false otherwise.</returns>
        public bool ValidateProxySettings()
        {
            try
            {
                // Both results start true on every call. The finally block publishes them, so a
                // field shows as invalid only if this call found it invalid.
                _serverValidationResult = true;
                _portValidationResult = true;

                // With the default proxy nothing is checked. Both required-field indicators are
                // cleared, and the finally block clears both invalid indicators.
                if (UseDefaultProxy)
                {
                    MandatoryServerTextIsEnabled = false;
                    MandatoryUnameTextIsEnabled = false;
                    return true;
                }

                // The username requirement is computed before the server check. Its indicator is
                // therefore still set when a blank server causes the early return below.
                MandatoryUnameTextIsEnabled = UseAuthentication && string.IsNullOrWhiteSpace(UserName);
                MandatoryServerTextIsEnabled = string.IsNullOrWhiteSpace(Server);

                // A blank server returns here with _serverValidationResult still true. The field
                // then shows only the "required" indicator, not the "invalid" one.
                if (MandatoryServerTextIsEnabled)
                {
                    return false;
                }

                if (Port == null)
                {
                    ValidateServerName();
                    if (!_serverValidationResult)
                    {
                        return false;
                    }
                }
                else
                {
                    // Both checks run even if the first fails, so each field gets its own flag.
                    // The combined check runs only when both pass on their own.
                    ValidateServerName();
                    ValidatePort();

                    if (!_serverValidationResult || !_portValidationResult)
                    {
                        return false;
                    }

                    ValidateCombinedServerNameAndPort();
                    if (!_serverValidationResult || !_portValidationResult)
                    {
                        return false;
                    }
                }

                // Server and port passed every check. The result now depends only on whether a
                // required username is missing.
                return !MandatoryUnameTextIsEnabled;
            }
            catch (Exception exc)
            {
                _logger.Error("Exception Occurred.", exc);
                return false;
            }
            finally
            {
                ValidateServerIsEnabled = !_serverValidationResult;
                ValidatePortIsEnabled = !_portValidationResult;
            }
        }

        /// <summary>
        /// Validate the Proxy Server setting.
        /// </summary>
        private void ValidateServerName()
        {
            try
            {
                // With a null port only the server text is checked. The built Uri is discarded,
                // and only the return code is used.
                var result = ProxyUriUtility.MakeProxyUri(Server, null, (exc) => _logger.Warn(exc.Message, exc), out Uri _);
                if (result == ProxyUriUtility.ReturnCodes.Success)
                {
                    return;
                }

                LogProxyUriValidationResult(result);

                // Set a flag that will leverage the Boolean To Error Thickness Converter and the Theme triggers on the control.
                _serverValidationResult = false;
            }
            catch (Exception exc)
            {
                _logger.Error("Exception occurred while trying to validate the Proxy Server setting.", exc);

                // Set a flag that will leverage the Boolean To Error Thickness Converter and the Theme triggers on the control.
                _serverValidationResult = false;
            }
        }

        /// <summary>
        /// Validate the Proxy Port setting.
        /// </summary>
        private void ValidatePort()
        {
            try
            {
                if (Port == null)
                {
                    return;
                }

                if (Port < 0 || Port > _proxyPortMaxValue)
                {
                    // Set a flag that will leverage the Boolean To Error Thickness Converter and the Theme triggers on the control.
                    _portValidationResult = false;
                }
            }
            catch (Exception exc)
            {
                _logger.Error("Exception occurred while trying to validate the Proxy Port setting.", exc);

                // Set a flag that will leverage the Boolean To Error Thickness Converter and the Theme triggers on the control.
                _portValidationResult = false;
            }
        }

        /// <summary>
        /// Validate the combination of the Proxy Server setting and the Proxy Port setting.
        /// </summary>
        private void ValidateCombinedServerNameAndPort()
        {
            try
            {
                var result = ProxyUriUtility.MakeProxyUri(Server, Port, (exc) => _logger.Warn(exc.Message, exc), out Uri _);
                if (result == ProxyUriUtility.ReturnCodes.Success)
                {
                    return;
                }

                LogProxyUriValidationResult(result);

                // Each failure code marks only the field it concerns. For example, a badly
                // formatted server leaves the port shown as valid.
                switch (result)
                {
                    // These two result codes address Proxy Server issues and the Proxy Port setting is considered valid.
                    case ProxyUriUtility.ReturnCodes.InvalidMakeUriRequestBadlyFormatted:
                    case ProxyUriUtility.ReturnCodes.InvalidMakeUriRequestInvalidScheme:
                        _serverValidationResult = false;
                        break;

                    // These two result codes address Proxy Port issues, and the Proxy Server setting is considered valid.
                    case ProxyUriUtility.ReturnCodes.InvalidMakeUriRequestPortConflict:
                    case ProxyUriUtility.ReturnCodes.InvalidMakeUriRequestInvalidPort:
                        _portValidationResult = false;
                        break;

                    // This is not considered an error.
                    case ProxyUriUtility.ReturnCodes.Success:
                        break;

                    // All other cases are considered to represent an error condition involving the Proxy Server
                    // setting AND the Proxy Port setting.
                    default:
                        _serverValidationResult = false;
                        _portValidationResult = false;
                        break;
                }
            }
            catch (Exception exc)
            {
                _logger.Error("Exception occurred while trying to validate the combination of Proxy Server and Proxy Port settings.", exc);

                // An exception in this method results in elements of the UI viewing these inputs as invalid.
                _serverValidationResult = false;
                _portValidationResult = false;
            }
        }

        /// <summary>
        /// Log an appropriate message based on the validation result.
        /// </summary>
        /// <param name="result"></param>
        private void LogProxyUriValidationResult(ProxyUriUtility.ReturnCodes result)
        {
            // logMessage stays null for Success. Because `is string` is false for null, nothing is
            // logged in that case.
            string logMessage = null;

            switch (result)
            {
                case ProxyUriUtility.ReturnCodes.InvalidMakeUriRequestBadlyFormatted:
                    logMessage = "The value specified for the Proxy Server setting is badly formatted.";
                    break;

                case ProxyUriUtility.ReturnCodes.InvalidMakeUriRequestInvalidScheme:
                    logMessage = "The value specified for the Proxy Server setting has an invalid scheme.";
                    break;

                case ProxyUriUtility.ReturnCodes.InvalidMakeUriRequestPortConflict:
                    logMessage = "The value specified for the Proxy Port setting conflicts " +
                        "with the value specified for the (Proxy Server) setting.";
                    break;

                case ProxyUriUtility.ReturnCodes.InvalidMakeUriRequestInvalidPort:
                    logMessage = "The value specified for the Proxy Port setting is out of range.";
                    break;

                case ProxyUriUtility.ReturnCodes.Success:
                    break;

                default:
                    logMessage = "The configured custom proxy settings are invalid.";
                    break;
            }

            // ReSharper disable once UseNegatedPatternInIsExpression
            // ReSharper disable once PatternAlwaysOfType
            if (logMessage is string)
            {
                _logger.Warn(logMessage);
            }

        }
        #endregion Validation support
    }
}
