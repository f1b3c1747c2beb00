/*
 * Derives the collector executable locations from the configured install path, falling back to the
 * running assembly's folder. It also keeps two static driver image settings that decide whether
 * remediation parameters are present.
 */
using System.IO;
using System.Reflection;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.ServiceShell.Configuration;

namespace Torritix.Obviria.Update.Operations.Domain.Models
{
    /// <summary>
    /// This class holds the InventoryCollector paths
    /// </summary>
    internal class InventoryCollector
    {
        #region Fields

        /// <summary>
        /// Executable name.
        /// </summary>
        public const string ExecutableName = "InvColPC.exe";

        /// <summary>
        /// Update executable name.
        /// </summary>
        public const string UpdateExecutableName = "InvColPC_Update.exe";

        /// <summary>
        /// Process name.
        /// </summary>
        public const string ProcessName = "InvColPC";

        /// <summary>
        /// Child process name.
        /// </summary>
        public const string ChildProcessName = "invcol";

        /// <summary>
        /// The update executable sits in the same folder as the main executable, so both follow the
        /// same install path choice.
        /// </summary>
        public static string UpdateExecutablePathName
        {
            get { return Path.Combine(Path.GetDirectoryName(ExecutablePathName), UpdateExecutableName); }
        }
        
        /// <summary>
        /// Executable name with path. FilePath + FileName
        /// </summary>
        public static string ExecutablePathName
        {
            get
            {
                return Path.GetFullPath(Path.Combine(ExecutablePath, ExecutableName));
            }
        }

        /// <summary>
        /// Installation path
        /// </summary>
        private static string ExecutablePath
        {
            get
            {
                ConfigValue<string> installPath = ServiceCfg.InstallPath;
                // An unset or empty configured install path falls back to the folder of the
                // executing assembly.
                if (!string.IsNullOrEmpty((string)installPath))
                {
                    return (string)installPath;
                }
                else
                {
                    return ExecutingAssemblyPath;
                }
            }
        }

        private static string ExecutingAssemblyPath
        {
            get
            {
                return Path.GetFullPath(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)); 
            }
        }

        /// <summary>
        /// Public static mutable fields that stay empty until some caller assigns them; their
        /// values are shared across the process.
        /// </summary>
        public static string DRIVER_IMAGE_PATH = string.Empty;
        public static string DRIVER_IMAGE_VERSION = string.Empty;
        #endregion

        #region Methods
        public static bool IsRemediationParametersSet()
        {
            // True only when both driver image fields are non-empty; setting just one of them
            // still gives false.
            return !string.IsNullOrEmpty(DRIVER_IMAGE_PATH) && !string.IsNullOrEmpty(DRIVER_IMAGE_VERSION);
        }

        #endregion
    }
}
