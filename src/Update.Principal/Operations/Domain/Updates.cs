using System;
using System.IO;
using System.Threading;
using Torritix.Obviria.Logger;

namespace Torritix.Obviria.Update.Operations.Domain
{
    /// <summary>
    /// Helpers of the update domains: cancellation, power needs of update types, safe download paths.
    /// </summary>
    internal static class Updates
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(Updates));

        /// <summary>
        /// Throws <see cref="OperationCanceledException"/> when the operation was canceled.
        /// </summary>
        /// <param name="appName">The client that runs the operation (for the log).</param>
        /// <param name="cancellationToken">The operation's cancellation token.</param>
        public static void AbortIfCanceled(string appName, CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                _Logger.Info($"The operation of [{appName}] was canceled");
                throw new OperationCanceledException(cancellationToken);
            }
        }

        /// <summary>
        /// Determines whether updates of a type may only be installed on mains power (BIOS and firmware).
        /// </summary>
        /// <param name="componentType">The update type.</param>
        /// <returns>true for BIOS and firmware updates.</returns>
        public static bool RequiresPowerAdapterFromComponentType(ComponentType componentType)
        {
            return ComponentType.Bios.Equals(componentType) || ComponentType.Firmware.Equals(componentType);
        }

        /// <summary>
        /// Determines whether a file path, once made absolute, lies inside a folder (no ".." or other escapes).
        /// </summary>
        /// <param name="baseDirectory">The folder.</param>
        /// <param name="filePath">The file path.</param>
        /// <returns>true if the file lies inside the folder.</returns>
        public static bool CheckPathIsCanonicalized(string baseDirectory, string filePath)
        {
            if (string.IsNullOrWhiteSpace(baseDirectory) || string.IsNullOrWhiteSpace(filePath))
            {
                return false;
            }

            try
            {
                string fullBase = Path.GetFullPath(baseDirectory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                string fullPath = Path.GetFullPath(Path.Combine(baseDirectory, filePath));
                bool isInside = fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
                if (!isInside)
                {
                    _Logger.Warn($"The path [{filePath}] leaves the folder [{baseDirectory}]");
                }

                return isInside;
            }
            catch (Exception ex) when (ex is ArgumentException || ex is NotSupportedException || ex is PathTooLongException)
            {
                _Logger.Warn($"The path [{filePath}] is not valid: {ex.Message}");
                return false;
            }
        }
    }
}
