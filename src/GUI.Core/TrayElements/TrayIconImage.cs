using System.Diagnostics;
using System.Drawing;
using System.Reflection;

namespace Torritix.GUI.Core.TrayElements
{
    /// <summary>
    /// The icon the application shows in the notification area: the icon of its own executable.
    /// </summary>
    internal static class TrayIconImage
    {
        /// <summary>
        /// Gets the icon of the running application's executable, or the system's application icon if it has none.
        /// </summary>
        internal static Icon GetApplicationIcon()
        {
            try
            {
                string path = Assembly.GetEntryAssembly()?.Location ?? Process.GetCurrentProcess().MainModule.FileName;
                return Icon.ExtractAssociatedIcon(path) ?? SystemIcons.Application;
            }
            catch (System.Exception)
            {
                return SystemIcons.Application;
            }
        }
    }
}
