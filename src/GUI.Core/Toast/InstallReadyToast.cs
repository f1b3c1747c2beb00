using System.Globalization;

namespace Torritix.GUI.Core.Toast
{
    /// <summary>
    /// Toast telling that downloaded updates are ready to install. A click opens the application's update details.
    /// </summary>
    public class InstallReadyToast : ToastContent
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InstallReadyToast"/> class.
        /// </summary>
        /// <param name="appName">The application name (the toast's title).</param>
        /// <param name="updateCount">The number of updates ready to install.</param>
        public InstallReadyToast(string appName, int updateCount)
            : base("InstallReady", appName,
                  updateCount == 1
                      ? LoadString("localReadyToInstallSingle")
                      : string.Format(CultureInfo.CurrentCulture, LoadString("localReadyToInstallMultiple"), updateCount),
                  "ViewDetail")
        {
        }
    }
}
