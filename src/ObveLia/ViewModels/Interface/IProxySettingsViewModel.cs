using System.Windows.Input;

namespace Torritix.RALTARIO.ViewModels.Interface
{
    /// <summary>
    /// Interface for the ProxySettingsViewModel class
    /// </summary>
    public interface IProxySettingsViewModel : IViewModel
    {
        /// <summary>
        /// Flag indicating if RALTARIO will authenticate with the proxy
        /// </summary>
        bool UseAuthentication { get; set; }

        /// <summary>
        /// Flag to indicate use authentication check box whether to be enabled or not
        /// </summary>
        bool UseAuthenticationIsEnabled { get; set; }

        /// <summary>
        /// Denotes whether the "Use IE proxy settings" checkbox is enabled.
        /// </summary>
        bool UseDefaultProxyEnabled { get; }

        /// <summary>
        /// Denotes whether the "Use IE proxy settings" checkbox is checked
        /// </summary>
        bool UseDefaultProxy { get; set; }

        /// <summary>
        /// The proxy port to connect to
        /// </summary>
        int? Port { get; set; }

        /// <summary>
        /// The proxy server
        /// </summary>
        string Server { get; set; }

        /// <summary>
        /// Gets or sets the proxy username
        /// </summary>
        string UserName { get; set; }

        /// <summary>
        /// Flag to indicate if Server textbox to be enabled/disabled
        /// </summary>
        bool ServerEnabled { get; set; }

        /// <summary>
        /// Flag to indicate if Port textbox to be enabled/disabled
        /// </summary>
        bool PortEnabled { get; set; }
        
        /// <summary>
        /// Flag to indicate if UseAuthentication check box to be enabled/disabled
        /// </summary>
        bool UseAuthenticationEnabled { get; set; }

        /// <summary>
        /// A command that updates the proxy fields based on whether IE proxy will be used for download or a user specified connection
        /// </summary>
        ICommand UseDefaultProxyCommand { get; }

        /// <summary>
        /// Flag indicating to show the plain Proxy password
        /// </summary>
        bool ShowPlainTextIsEnabled { get; set; }

        /// <summary>
        /// Flag to indicate whether mandatory Server text to be visible
        /// </summary>
        bool MandatoryServerTextIsEnabled { get; set; }

        /// <summary>
        /// Flag to indicate whether mandatory username text to be visible
        /// </summary>
        bool MandatoryUnameTextIsEnabled { get; set; }

        /// <summary>
        /// Validates the entered port
        /// </summary>
        bool ValidatePortIsEnabled { get; set; }

        /// <summary>
        /// Validates the entered server address
        /// </summary>
        bool ValidateServerIsEnabled { get; set; }

        /// <summary>
        /// Method to enable/disable Show Plain Text attribute of the secure panel
        /// </summary>
        void EnableOrDisableShowPlainText(bool enabled);

        /// <summary>
        /// Validates proxy selections for continuation
        /// </summary>
        bool ValidateProxySettings();
    }
}
