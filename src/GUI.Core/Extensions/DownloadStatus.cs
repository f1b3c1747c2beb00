using Torritix.GUI.Core.Constants;

namespace Torritix.GUI.Core.Extensions
{
    /// <summary>
    /// Result of a download, as handed to the GUI's completion callbacks.
    /// </summary>
    public class DownloadStatus
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DownloadStatus"/> class.
        /// </summary>
        /// <param name="status">The result of the download.</param>
        /// <param name="message">A message that describes the result.</param>
        /// <param name="errorCode">The error code of a failed download (0 if none).</param>
        public DownloadStatus(DownloadStatusValue status, string message, int errorCode)
        {
            Status = status;
            Message = message;
            ErrorCode = errorCode;
        }

        /// <summary>
        /// Gets the result of the download.
        /// </summary>
        public DownloadStatusValue Status { get; private set; }

        /// <summary>
        /// Gets the message that describes the result.
        /// </summary>
        public string Message { get; private set; }

        /// <summary>
        /// Gets the error code of a failed download (0 if none).
        /// </summary>
        public int ErrorCode { get; private set; }
    }
}
