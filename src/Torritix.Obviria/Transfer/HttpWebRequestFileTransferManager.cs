/*
 * Downloads one file over HTTP in sequential byte-range segments through
 * HttpWebRequestFileTransferOperation. DownLoad builds an optional proxy from ProxyInfo, creates
 * the parent folder, sizes segments from the file size (one segment when ranges are unsupported)
 * and fetches them in order, stopping at the first segment whose state is not Success. The
 * downloader and stop flag are static, so CancelDownload and RetryDownload act on whichever
 * download is currently running in the process.
 */
using Torritix.Obviria.Logger;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;

namespace Torritix.Obviria.Transfer
{
	public class HttpWebRequestFileTransferManager : IHttpWebRequestFileTransferManager
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof(HttpWebRequestFileTransferManager));
		private List<HttpWebResponseSegment> _segments;
		static HttpWebRequestFileTransferOperation _downLoader;
		private long _startPosition;
		private long _endPosition;
		private static readonly object StopLock = new object();
		/// <summary>
		/// Locked access lets a CancelDownload from another thread be seen by the segment loop in
		/// DownLoad.
		/// </summary>
		private static bool StopDownload
		{
			get
			{
				lock (StopLock)
					return _stop;
			}
			set
			{
				lock (StopLock)
					_stop = value;
			}
		}


		private static bool _stop;
        /// <summary>
        /// Byte thresholds in binary megabytes; for example 52428800 is 50 × 1024 × 1024.
        /// </summary>
        private const int _50MB = 52428800 ;
        private const int _15MB = 15728640;
        private const int _10MB = 10485760;
        private const int _5MB = 5242880;
        private const int _3MB = 3145728;
        
		/// <summary>
		/// Sets the flag checked before each segment and sets Stop on the current downloader.
		/// </summary>
		public static void CancelDownload()
		{
			StopDownload = true;
			if (_downLoader != null)
				_downLoader.Stop = true;
		}

		/// <summary>
		/// Clears the stop flag so a later DownLoad call can proceed.
		/// </summary>
		public static void RetryDownload()
		{
			StopDownload = false;
			if (_downLoader != null)
				_downLoader.Stop = false;
		}

		/// <summary>
		/// Returns Success only when every segment ends in Success; a stop request returns
		/// RequestCanceled, a WebException returns its Status, and any other exception returns
		/// UnknownError.
		/// </summary>
		public WebExceptionStatus DownLoad(string appName, Uri remote, string local, Update.ProxyInfo proxyInfo = null, CancellationToken? cancellationToken = null, bool useLongTimeOut = false, Action<IFileTransferOperation> interruptFunction = null)
		{
            WebProxy proxy = null;
            if(proxyInfo?.Address != null)
            {
                proxy = new WebProxy(proxyInfo.Address);
                var cred = proxyInfo.Credential;
                if(cred != null)
                {
                    // The stored password is passed through ProtectionUtil.Unprotect before the
                    // NetworkCredential is built.
                    var password = Protection.ProtectionUtil.Unprotect(cred.EncryptedCredential);
                    proxy.Credentials = new NetworkCredential(cred.UserName, password, cred.Domain);
                }
            }
            CheckBeforeDownload(remote, local);
			var result = WebExceptionStatus.Success;
			try
			{
				_downLoader = new HttpWebRequestFileTransferOperation(remote.ToString(), local, proxy);
				Logger.Info($"Starting Download of : {remote}");
				DetermineNumberOfSegments();

				foreach (var segment in _segments)
				{
					// Checked only between segments, so a cancel takes effect at the next segment
					// boundary.
					if (StopDownload)
					{
						Logger.Info("User Aborted Download.....");
						return WebExceptionStatus.RequestCanceled;

					}

					_downLoader.DownloadStream(segment, proxy);
					if (segment.State != WebExceptionStatus.Success)
						return segment.State;
				}
			}
			catch (WebException exWeb)
			{
				result = WebExceptionHandling(exWeb);
			}
			catch (Exception ex)
			{
				Logger.Error("Error occurred while downloading file : " + ex.Message);
				result = WebExceptionStatus.UnknownError;
			}
			finally
			{
				// Runs on early returns from the loop as well as after exceptions.
				_downLoader?.Dispose();
			}
			return result;
		}

		/// <summary>
		/// Logs the HTTP status code when a response is attached, or only the message for failures
		/// with no response, and returns the exception's WebExceptionStatus.
		/// </summary>
		public WebExceptionStatus WebExceptionHandling(WebException wex)
		{
			var httpWebResponse = (HttpWebResponse)wex.Response;
			if (httpWebResponse == null)
			{
				Logger?.Error("Error occurred while connecting : " + wex.Message);
			}
			else
			{
				Logger.Error("Error occurred while downloading file.");
				Logger.Error("Web exception message : " + wex.Message);
				Logger.Error($"Web exception status : {wex.Status}");
				Logger.Error($"Http web response status code: {httpWebResponse.StatusCode}");
			}
			return wex.Status;
		}

		/// <summary>
		/// Uses 10 MB segments for files of 50 MB or more, 5 MB from 15 MB, and 3 MB otherwise; for
		/// example 20,000,000 bytes gives 5,242,880-byte segments.
		/// </summary>
		private int DetermineSingleSegmentSize(long totalFileSize)
		{
			var segmentSize = _3MB;
			if (totalFileSize >= _50MB)
			{
				segmentSize = _10MB;
			}
			else if (totalFileSize >= _15MB)
			{
				segmentSize = _5MB;
			}

			Logger.Debug("Single Segment Size " + segmentSize + " bytes...");
			return segmentSize;
		}

		/// <summary>
		/// Example: 7,000,000 bytes with 3,145,728-byte segments gives division 2 and remainder
		/// 708,544, producing [0, 3145728], [3145729, 6291456] and a final [6291457, 7000001]. When
		/// ranges are unsupported a single [0, FileSize] segment is built. A zero-byte file with
		/// ranges supported yields no segments, so DownLoad returns Success without fetching.
		/// </summary>
		private void DetermineNumberOfSegments()
		{
			Logger.Info($"Determining the number of segment. Content length is : {_downLoader.FileSize} bytes");
			var segmentSize = DetermineSingleSegmentSize(_downLoader.FileSize);

			var division = _downLoader.FileSize / segmentSize;
			var remainder = _downLoader.FileSize % segmentSize;

			_startPosition = 0;
			_endPosition = segmentSize;
			_segments = new List<HttpWebResponseSegment>();

			// if chunks not supported download everything in one shot.
			if (!_downLoader.IsChunkDownloadSupported)
			{
				Logger.Debug("Chunk download not supported");
				division = 1;
				remainder = 0;
				_endPosition = _downLoader.FileSize;
			}

			for (long count = 0; count < division; count++)
			{
				var segment = new HttpWebResponseSegment
				{
					StartPosition = _startPosition,
					EndPosition = _endPosition
				};

				_segments.Add(segment);
				_startPosition = _endPosition + 1;
				_endPosition += segmentSize;

			}

			if (remainder > 0)
			{
				var segment = new HttpWebResponseSegment
				{
					StartPosition = _startPosition,
					EndPosition = _startPosition + remainder
				};
				_segments.Add(segment);
			}

			Logger.Debug("Number of segment : " + Convert.ToString(_segments.Count));
		}

		/// <summary>
		/// Same checks as FileTransferManager: null URI or empty path throws, and a missing parent
		/// folder is created unless GetDirectoryName returns null.
		/// </summary>
		private void CheckBeforeDownload(Uri remoteUri, string localPathName)
		{
			if (remoteUri == null)
			{
				throw new ArgumentException("The remote URI cannot be null");
			}

			if (String.IsNullOrEmpty(localPathName))
			{
				throw new ArgumentException("The local path cannot be empty");
			}

			var filePath = System.IO.Path.GetDirectoryName(localPathName);
			if (!Directory.Exists(filePath) && filePath != null)
			{
				Directory.CreateDirectory(filePath);
			}
		}

		public System.Threading.Tasks.Task<IFileTransferOperation> CreateOperationAsync(Uri remoteUri, string localPathName, IProgress<IFileTransferOperation> progress)
		{
			throw new NotImplementedException();
		}

		public System.Threading.Tasks.Task<IReadOnlyList<ITransferOperation>> GetOperationListAsync()
		{
			throw new NotImplementedException();
		}

		public void Dispose()
		{
			throw new NotImplementedException();
		}
	}
}
