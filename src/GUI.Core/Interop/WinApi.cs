using System;
using System.Runtime.InteropServices;

namespace Torritix.GUI.Core.Interop
{
    /// <summary>
    /// Windows API functions used by the GUI.
    /// </summary>
    public static class WinApi
    {
        /// <summary>
        /// Brings the thread that created the specified window into the foreground and activates the window.
        /// </summary>
        /// <param name="hWnd">Handle of the window to bring to the foreground.</param>
        /// <returns>True if the window was brought to the foreground.</returns>
        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetForegroundWindow(IntPtr hWnd);
    }
}
