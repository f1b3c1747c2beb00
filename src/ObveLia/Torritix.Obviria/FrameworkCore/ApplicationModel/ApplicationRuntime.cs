using System;
using System.Runtime.InteropServices;

namespace Torritix.Obviria.FrameworkCore.ApplicationModel
{
    /// <summary>
    /// Tells how the application runs: as a packaged (Desktop Bridge, "Centennial") application or as a classic one.
    /// </summary>
    public static class ApplicationRuntime
    {
        /// <summary>
        /// The result of GetCurrentPackageFullName for a process that has no package identity.
        /// </summary>
        private const int APPMODEL_ERROR_NO_PACKAGE = 15700;

        private static readonly Lazy<bool> _IsContainerized = new Lazy<bool>(HasPackageIdentity);

        /// <summary>
        /// True if the process runs with a package identity (packaged application).
        /// </summary>
        public static bool IsContainerized => _IsContainerized.Value;

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetCurrentPackageFullName(ref int packageFullNameLength, System.Text.StringBuilder packageFullName);

        private static bool HasPackageIdentity()
        {
            try
            {
                int length = 0;
                return GetCurrentPackageFullName(ref length, null) != APPMODEL_ERROR_NO_PACKAGE;
            }
            catch (EntryPointNotFoundException)
            {
                // Windows before 8 (or no Windows): no packaged applications.
                return false;
            }
            catch (DllNotFoundException)
            {
                return false;
            }
        }
    }
}
