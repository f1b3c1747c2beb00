using System;
using System.IO;

namespace Torritix.Obviria.FrameworkCore.Utility
{
    /// <summary>
    /// The folders and files of the update service. They lie under the machine's common application data folder
    /// (%ProgramData% on Windows), which the environment variable <see cref="DATA_PATH_VARIABLE"/> can point
    /// elsewhere (tests and Mono runs use a temporary folder). Each property is worked out on every call.
    /// </summary>
    public static class FilePathUtility
    {
        /// <summary>
        /// The environment variable that replaces the common application data folder.
        /// </summary>
        public const string DATA_PATH_VARIABLE = "TORRITIX_DATA_PATH";

        /// <summary>
        /// Gets the root of the vendor's data: %ProgramData%\Torritix.
        /// </summary>
        public static string RootPath
        {
            get
            {
                var dataPath = Environment.GetEnvironmentVariable(DATA_PATH_VARIABLE);
                if (string.IsNullOrWhiteSpace(dataPath))
                {
                    dataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                }
                return Path.Combine(dataPath, "Torritix");
            }
        }

        /// <summary>
        /// Gets the service's data folder: %ProgramData%\Torritix\UpdateService.
        /// </summary>
        public static string UpdateServiceFullPath => Path.Combine(RootPath, "UpdateService");

        /// <summary>
        /// Gets the folder of the client applications' data: %ProgramData%\Torritix\UpdateService\Clients.
        /// </summary>
        public static string ClientsPath => Path.Combine(UpdateServiceFullPath, "Clients");

        /// <summary>
        /// Gets the service's working folder for downloads and extracted files: %ProgramData%\Torritix\UpdateService\Temp.
        /// </summary>
        public static string TempPath => Path.Combine(UpdateServiceFullPath, "Temp");

        /// <summary>
        /// Gets the activity log: %ProgramData%\Torritix\UpdateService\Log\Activity.log.
        /// </summary>
        public static string ActivityLogPathName => Path.Combine(UpdateServiceFullPath, "Log", "Activity.log");
    }
}
