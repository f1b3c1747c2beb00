namespace Torritix.GUI.Core.Extensions
{
    /// <summary>
    /// Progress of a download of one or more files, as shown by the GUI.
    /// </summary>
    public class DownloadProgress
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DownloadProgress"/> class.
        /// </summary>
        /// <param name="currentDownloads">Number of the file being downloaded.</param>
        /// <param name="totalDownloads">Number of files to download.</param>
        /// <param name="downloadedBytes">Bytes downloaded so far.</param>
        /// <param name="totalBytes">Bytes to download in all.</param>
        public DownloadProgress(int currentDownloads, int totalDownloads, long downloadedBytes, long totalBytes)
        {
            CurrentDownloads = currentDownloads;
            TotalDownloads = totalDownloads;
            DownloadedBytes = downloadedBytes;
            TotalBytes = totalBytes;
        }

        /// <summary>
        /// Gets the number of the file being downloaded.
        /// </summary>
        public int CurrentDownloads { get; private set; }

        /// <summary>
        /// Gets the number of files to download.
        /// </summary>
        public int TotalDownloads { get; private set; }

        /// <summary>
        /// Gets the bytes downloaded so far.
        /// </summary>
        public long DownloadedBytes { get; private set; }

        /// <summary>
        /// Gets the bytes to download in all.
        /// </summary>
        public long TotalBytes { get; private set; }
    }
}
