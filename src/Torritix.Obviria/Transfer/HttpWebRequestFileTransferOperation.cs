namespace Torritix.Obviria.Transfer
{
    using System;
    using System.Collections.Generic;
    using System.Net.Cache;
    using Logger;
    using System.IO;
    using System.Net;
    using Update;

    /// <summary>
    /// Reads the headers (size, Accept-Ranges) from one full request made in the constructor, then
    /// downloads byte ranges as segments into a single output file, each written at its own offset.
    /// </summary>
    public class HttpWebRequestFileTransferOperation : IDisposable
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(HttpWebRequestFileTransferOperation));

        /// <summary>
        /// Read buffersize for stream.
        /// </summary>
        private const int ReadBufferBytes = 102400;

        /// <summary>
        /// Max connection objects.(Max allowed concurrent requeests)
        /// </summary>
        private const int ConnectionLimit = 5;

        /// <summary>
        /// Retry counts
        /// </summary>
        private const int RetryCount = 2;

        /// <summary>
        /// HttpWebRequest time out.
        /// </summary>
        private const int HttpWebRequestTimeOut = 300000; //300 seconds.

        /// <summary>
        /// FileStream object to copy downloaded stream.
        /// </summary>
        private readonly FileStream _fileStream;

        /// <summary>
        /// Remote url for downloading.
        /// </summary>
        private readonly string _url;

        /// <summary>
        /// HttpWebResponse stream for downloading.
        /// </summary>
        private readonly HttpWebResponse _res;

        /// <summary>
        /// Stop signal to stop the operation immediately.
        /// </summary>
        private bool _stop;

        /// <summary>
        /// stop lock
        /// </summary>
        private static readonly object StopLock = new object();

        /// <summary>
        /// The lock is static, so every instance shares it.
        /// </summary>
        internal bool Stop
        {
            get
            {
                lock (StopLock)
                {
                    return _stop;
                }
            }
            set
            {
                lock (StopLock)
                {
                    _stop = value;
                }
            }
        }

        internal bool IsChunkDownloadSupported
        {
            get
            {
                // True only when the header is exactly "bytes"; a missing header gives false.
                return Convert.ToString(_res.Headers["Accept-Ranges"]) == "bytes" ? true : false;
            }
        }

        internal long FileSize
        {
            get
            {
                // ContentLength is -1 when the server sends no length.
                return _res.ContentLength;
            }
        }

        /// <summary>
        /// Constructor for <see cref="HttpWebRequestFileTransferOperation"/> class.
        /// </summary>
        /// <param name="remoteUrl">Remote file to download.</param>
        /// <param name="outputFile">Output file name along with path.</param>
        /// <param name="proxy">WebProxy object for edge case.</param>
        internal HttpWebRequestFileTransferOperation(string remoteUrl, string outputFile, WebProxy proxy)
        {
            _url = remoteUrl;
            var request = (HttpWebRequest)WebRequest.Create(remoteUrl);
            request.CachePolicy = new HttpRequestCachePolicy(HttpRequestCacheLevel.NoCacheNoStore);
            request.Timeout = HttpWebRequestTimeOut;
            if (proxy != null)
            {
                request.Proxy = proxy;
            }

            // This response stays open until Dispose; it is only used for its headers.
            _res = (HttpWebResponse)request.GetResponse();
            // FileMode.Create truncates any existing file at this path.
            _fileStream = new FileStream(outputFile, FileMode.Create);
        }

        /// <summary>
        /// Asynchronous call to download file depending on response and start and end position.
        /// </summary>
        /// <param name="segment">Response segment.</param>
        /// <param name="webProxy">WebProxy for edge case.</param>
        internal void DownloadStream(HttpWebResponseSegment segment, WebProxy webProxy)
        {
            try
            {
                // Runs while Retry is 0, 1 or 2; a segment starting at 0 gets three tries in all.
                if (segment.Retry > RetryCount)
                {
                    Logger.Error("DownLoad Retry Count exceeded, hence returning");
                    return;
                }

                var request = (HttpWebRequest)WebRequest.Create(_url);
                request.CachePolicy = new HttpRequestCachePolicy(HttpRequestCacheLevel.NoCacheNoStore);
                // The limit is on the ServicePoint for the host, so up to 5 segment requests to it
                // can be open at once.
                request.ServicePoint.ConnectionLimit = ConnectionLimit;
                // Both ends are inclusive: start 0 and end 99 request 100 bytes.
                request.AddRange(segment.StartPosition, segment.EndPosition);
                if (webProxy != null)
                {
                    request.Proxy = webProxy;
                }

                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    using (var stream = response.GetResponseStream())
                    {
                        segment.SegmentStream = stream;
                        WriteToFile(segment); 
                        segment.State = WebExceptionStatus.Success;
                    }
                }
            }
            catch (WebException e)
            {
                Logger.Error("DownLoad not successful. Status: " + e.Status + " Message: " + e.Message);
                segment.State = e.Status;
                // Only these three statuses are retried, at once and with no delay; any other
                // status stays in State.
                if (e.Status == WebExceptionStatus.ConnectFailure || e.Status == WebExceptionStatus.Timeout || e.Status == WebExceptionStatus.NameResolutionFailure)
                {
                    segment.Retry++;
                    Logger.Error($"DownLoad not successful. Status :{e.Status}. Retrying: {segment.Retry}");
                    // Recursion depth is bounded by the Retry check at the top.
                    DownloadStream(segment, webProxy);
                }
            }
            catch (Exception e)
            {
                // Non-web exceptions are never retried.
                segment.State = WebExceptionStatus.UnknownError;
                Logger.Error("DownLoad not successful : " + e.Message);
            }
        }

        /// <summary>
        /// Dispose reponse and stream objects.
        /// </summary>
        public void Dispose()
        {
            _res?.Close();
            _fileStream?.Close();
        }

        /// <summary>
        /// Write the response stream to file.
        /// </summary>
        /// <param name="segment">Response segment.</param>
        private void WriteToFile(HttpWebResponseSegment segment)
        {
            var buffer = new byte[ReadBufferBytes];
            int bytes;
            long position = segment.StartPosition;
            while ((bytes = segment.SegmentStream.Read(buffer, 0, buffer.Length)) > 0)
            {
                // Stop is checked after a read, so the chunk just read is not written.
                if (Stop)
                {
                    Logger.Error("Canceling Download");
                    return;
                }

                // Seeking before every write puts each chunk at the segment's offset, whatever the
                // stream's current position.
                _fileStream.Seek(position, SeekOrigin.Begin);
                _fileStream.Write(buffer, 0, bytes);
                position += bytes;
            }
        }
    }
}
