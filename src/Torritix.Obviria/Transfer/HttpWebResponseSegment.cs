namespace Torritix.Obviria.Transfer
{
    using System.IO;
    using System.Net;

    /// <summary>
    /// Segment object of HttpResponse.
    /// </summary>
    public class HttpWebResponseSegment
    {
        /// <summary>
        /// Gets or sets Starting position of chunk to download.
        /// </summary>
        public long StartPosition { get; set; }

        /// <summary>
        /// Gets or sets Ending position of chunk to download.
        /// </summary>
        public long EndPosition { get; set; }

        /// <summary>
        /// Gets or sets to stream holds information like Download progress.
        /// </summary>
        public Stream SegmentStream { get; set; }

        /// <summary>
        /// Gets or sets download status object, holds the status of chunks download once complete this should be true/success else any other.
        /// </summary>
        public WebExceptionStatus State { get; set; }

        /// <summary>
        /// Gets or sets retry for connection failed chunks.
        /// </summary>
        public int Retry { get; set; }
    }
}
