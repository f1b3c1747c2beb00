using System.Globalization;

namespace Torritix.GUI.Core.Toast
{
    /// <summary>
    /// Toast telling that updates are ready to download. A click opens the application's update details.
    /// </summary>
    public class DownloadReadyToast : ToastContent
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DownloadReadyToast"/> class.
        /// </summary>
        /// <param name="appName">The application name (the toast's title).</param>
        /// <param name="updateCount">The number of updates available to download.</param>
        public DownloadReadyToast(string appName, int updateCount)
            : base("DownloadReady", appName,
                  updateCount == 1
                      ? LoadString("localReadyToDownloadSingle")
                      : string.Format(CultureInfo.CurrentCulture, LoadString("localReadyToDownloadMultiple"), updateCount),
                  "ViewDetail")
        {
        }
    }
}
