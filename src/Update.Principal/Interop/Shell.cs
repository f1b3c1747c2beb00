using System.Runtime.InteropServices;

namespace Torritix.Obviria.Interop
{
    /// <summary>
    /// The shell helpers of the Windows API (shlwapi) that the update domain uses.
    /// </summary>
    internal static class Shell
    {
        /// <summary>
        /// Determines whether a string is a URL (a scheme followed by a colon).
        /// </summary>
        /// <param name="path">The string.</param>
        /// <returns>True for a URL.</returns>
        [DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool PathIsURL(string path);
    }
}
