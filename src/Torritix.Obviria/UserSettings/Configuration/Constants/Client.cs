using System;
using System.Linq;

namespace Torritix.Obviria.UserSettings.Configuration.Constants
{
    /// <summary>
    /// The client applications of the update service, by the application name they call the service with.
    /// </summary>
    public static class Client
    {
        /// <summary>The application name of SupportAssist, the consumer support application.</summary>
        public const string SupportAssist = "SupportAssist";

        /// <summary>The application name of the consumer update application.</summary>
        public const string TorritixUpdate = "Torritix Update";

        private static readonly string[] _ConsumerClients = { SupportAssist, TorritixUpdate };

        /// <summary>
        /// Gets a value indicating whether <paramref name="appName"/> is a consumer client.
        /// </summary>
        /// <param name="appName">The application name.</param>
        /// <returns>true for a consumer client.</returns>
        public static bool IsConsumerClient(string appName)
        {
            return _ConsumerClients.Contains(appName?.Trim(), StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Gets a value indicating whether <paramref name="appName"/> is SupportAssist.
        /// </summary>
        /// <param name="appName">The application name.</param>
        /// <returns>true for SupportAssist.</returns>
        public static bool IsSupportAssistClient(string appName)
        {
            return string.Equals(appName?.Trim(), SupportAssist, StringComparison.OrdinalIgnoreCase);
        }
    }
}
