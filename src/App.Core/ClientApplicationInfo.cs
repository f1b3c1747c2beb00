using System.Reflection;
using Torritix.Obviria.Update;
using Torritix.Obviria.UserSettings.Configuration;

namespace Torritix.App.Core
{
    /// <summary>
    /// The <see cref="ApplicationInfo"/> with which the client applications call the update service. Its name names the
    /// owner of the operations the application starts, which the service state monitor shows to the other clients.
    /// </summary>
    public static class ClientApplicationInfo
    {
        /// <summary>
        /// The application name of the GUI.
        /// </summary>
        public const string RALTARIO_APP_NAME = "Torritix Command | Update";

        /// <summary>
        /// The application name of the command line interface (raltario-cli).
        /// </summary>
        public const string CLI_APP_NAME = "Torritix Command | Update CLI";

        /// <summary>
        /// The application information of the GUI. The settings must be configured.
        /// </summary>
        public static ApplicationInfo GetRALTARIOAppInfo()
        {
            return new ApplicationInfo(RALTARIO_APP_NAME, GetEntryVersion(), (bool)Settings.General.UserConsent);
        }

        /// <summary>
        /// The application information of the command line interface. The settings must be configured.
        /// </summary>
        public static ApplicationInfo GetCliAppInfo()
        {
            return new ApplicationInfo(CLI_APP_NAME, GetEntryVersion(), (bool)Settings.General.UserConsent);
        }

        /// <summary>
        /// The version of the running program.
        /// </summary>
        private static string GetEntryVersion()
        {
            return (Assembly.GetEntryAssembly() ?? typeof(ClientApplicationInfo).Assembly).GetName().Version.ToString();
        }
    }
}
