using Torritix.Obviria.UserSettings.Configuration.Constants;

namespace Torritix.App.Core
{
    /// <summary>
    /// What the client application is: its brand and the folder of its data under the common application data.
    /// </summary>
    public static class ClientInfo
    {
        /// <summary>
        /// The brand the application is shipped under.
        /// </summary>
        public static Brand Brand => Brand.Torritix;

        /// <summary>
        /// The folder of the application's data, relative to the common application data folder.
        /// </summary>
        public static string RelativePath => @"Torritix\CommandUpdate";
    }
}
