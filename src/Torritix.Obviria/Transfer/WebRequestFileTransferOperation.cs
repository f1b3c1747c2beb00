/*
 * Downloads one remote file into a temporary file beside the target, then moves it into place.
 * Start creates the request and runs DownloadAsync on the thread pool. Each pass of the loop asks
 * the subclass for a response stream through OpenResponseStreamAsync and copies it in 128 KB
 * reads; on transient network errors it waits MinimumRetryDelay seconds and tries again, for up to
 * six attempts. Every status change goes through the TransferStatus setter, which raises
 * ProgressChanged. Cancel aborts the shared _request and signals the retry wait, so a cancel takes
 * effect either mid-read or between attempts.
 */
namespace Torritix.Obviria.Transfer
{
    using System;
    using System.Threading.Tasks;
    using System.IO;
    using System.Net;
    using System.Text;
    using System.Threading;
    using System.Collections.Generic;
    using System.Net.Sockets;

    internal abstract class WebRequestFileTransferOperation : IFileTransferOperation
    {
        const string LOG_MESSAGE_FORMAT = "{0} {1}";
        /// <summary>
        /// 131,072 bytes are read per loop pass, and each chunk written also raises a Transferring
        /// progress event.
        /// </summary>
        const int STREAM_READ_BUFFER_SIZE = 128 * 1024;
        private uint _minimumRetryDelay = DEFAULT_MIN_RETRY_DELAY;
        /// <summary>
        /// The unit is seconds, not milliseconds: DownloadAsync passes MinimumRetryDelay to
        /// TimeSpan.FromSeconds, so the default pause between attempts is three minutes.
        /// </summary>
        const uint DEFAULT_MIN_RETRY_DELAY = 180;
        /// <summary>
        /// Upper bound on attempts. retryCount is incremented on each retryable failure and the
        /// download fails once it reaches 6, which gives six attempts and five waits.
        /// </summary>
        const int DEFAULT_RETRY_COUNTS = 6;

        private NetworkCredential _serverCredential;
        private WebProxy _proxy;
        private Exception _exception;
        /// <summary>
        /// _statusLock serializes status changes together with their event raising; _opLock keeps
        /// two concurrent Start calls from launching two downloads.
        /// </summary>
        private Object _statusLock = new Object();
        private Object _opLock = new Object();
        private TransferOperationStatus _transferStatus;
        /// <summary>
        /// Signalled by Cancel. DownloadAsync waits on its handle between attempts, so a cancel
        /// ends the pause at once instead of after the full delay.
        /// </summary>
        private CancellationTokenSource _retryCancelToken = new CancellationTokenSource();
        /// <summary>
        /// WebException statuses that IsRetry treats as transient; any other status fails the
        /// operation without a retry.
        /// </summary>
        private List<WebExceptionStatus> _webExceptionRetryFilter = new List<WebExceptionStatus>()
        {
            WebExceptionStatus.NameResolutionFailure,
            WebExceptionStatus.ConnectFailure,
            WebExceptionStatus.ReceiveFailure,
            WebExceptionStatus.SendFailure,
            WebExceptionStatus.ConnectionClosed,
            WebExceptionStatus.ProxyNameResolutionFailure,
            WebExceptionStatus.MessageLengthLimitExceeded,
            WebExceptionStatus.Timeout
        };

        /// <summary>
        /// Socket errors that stop retrying even when they arrive wrapped in an IOException; every
        /// other socket error is retried.
        /// </summary>
        private List<SocketError> _socketErrorNoRetryFilter = new List<SocketError>()
        {
            SocketError.ConnectionRefused,
            SocketError.NoRecovery
        };
        /// <summary>
        /// Occurs when there is a change in the process of downloading the file
        /// </summary>
        public event EventHandler<TransferOperationStatus> ProgressChanged;

        public Uri RemoteUri { get; protected set; }
        public string LocalPathName { get; protected set; }
        public Guid Guid { get; protected set; }
        protected ProtocolMapper.ProtocolType _protocolType;
        /// <summary>
        /// Current request, shared with subclasses through OpenResponseStreamAsync and with Cancel;
        /// Start takes null here to mean the download has not started.
        /// </summary>
        protected WebRequest _request;
        /// <summary>
        /// Temp download target in the same directory as LocalPathName, so the final File.Move
        /// stays within one directory.
        /// </summary>
        private string _localTempPath;

        public long TotalBytesToTransfer { get; protected set; }
        public long BytesTransferred { get; protected set; }

        public NetworkCredential ServerCredential
        {
            get
            {
                return _serverCredential;
            }
            set
            {
                _serverCredential = value;
            }
        }

        public WebProxy Proxy
        {
            get
            {
                return _proxy;
            }
            set
            {
                _proxy = value;
            }
        }

        public TransferOperationStatus TransferStatus
        {
            get
            {
                return _transferStatus;
            }
            protected set
            {
                lock (_statusLock)
                {
                    var prevTransferStatus = _transferStatus;
                    _transferStatus = value;
                    // Repeated Transferring sets still fire, so listeners get one event per chunk
                    // written; any other status fires only when it changes, so setting Waiting
                    // twice raises one event.
                    if (prevTransferStatus != _transferStatus || _transferStatus == TransferOperationStatus.Transferring)
                    {
                        // BeginInvoke runs the handlers asynchronously, so the downloading thread
                        // does not wait for listeners, and an event may be handled after a later
                        // status change.
                        ProgressChanged?.BeginInvoke(this, _transferStatus, null, null);
                    }
                }
            }
        }

        public Exception Exception
        {
            get
            {
                return _exception;
            }
        }

        public uint MinimumRetryDelay
        {
            get
            {
                return _minimumRetryDelay;
            }

            set
            {
                _minimumRetryDelay = value;
            }
        }

        public uint NoProgressTimeout { get; set; }

        public WebRequestFileTransferOperation(Uri remoteUri, string localPathName, string appID)
        {
            RemoteUri = remoteUri;
            LocalPathName = localPathName;
            Guid = Guid.NewGuid();
            _protocolType = ProtocolMapper.GetProtocolType(remoteUri);
            FileInfo fileInfo = new FileInfo(LocalPathName);
            // The temp name is the Base64 form of the file name followed by appID, so the same
            // target and appID always map to the same temp path, while different apps downloading
            // the same file name get different ones.
            var tempFileName = System.Convert.ToBase64String(Encoding.UTF8.GetBytes(fileInfo.Name + appID));
            _localTempPath = System.IO.Path.Combine(fileInfo.DirectoryName, tempFileName);
            // No handler can be attached yet, so this initial Waiting status raises no event.
            TransferStatus = TransferOperationStatus.Waiting;
        }

        /// <summary>
        /// Subclass hook: open the stream for _request and set TotalBytesToTransfer. Returning null
        /// makes the attempt fail without a retry.
        /// </summary>
        protected abstract Task<Stream> OpenResponseStreamAsync();
        /// <summary>
        /// Decides whether a failed attempt is transient. An IOException counts only when its inner
        /// exception is a SocketException outside _socketErrorNoRetryFilter: ConnectionReset
        /// retries, ConnectionRefused does not, and an IOException with no socket cause does not.
        /// Any other exception retries only if it is a WebException whose Status is in
        /// _webExceptionRetryFilter.
        /// </summary>
        protected bool IsRetry(Exception ex)
        {
            bool retry = false;
            if (ex is IOException)
            {
                SocketException socketEx = ex.InnerException as SocketException;
                if (socketEx != null)
                {
                    if (_socketErrorNoRetryFilter.Contains(socketEx.SocketErrorCode))
                    {
                        retry = false;
                    }
                    else
                    {
                        retry = true;
                    }
                }
            }
            else
            {
                var webEx = ex as WebException;
                if (webEx != null && _webExceptionRetryFilter.Contains(webEx.Status))
                {
                    retry = true;
                }
            }
            return retry;
        }

        /// <summary>
        /// Records the failure reason in Exception and moves the status to Failed. When ex is a
        /// WebException that carries an FTP or HTTP response, the stored exception becomes a
        /// TransferException with that response's description and numeric status code, so an HTTP
        /// 404 gives ErrorCode 404. Otherwise ex is kept as it is, and it may be null.
        /// </summary>
        protected void ReportTransferStatusFailed(string message, string tag, Exception ex)
        {
            // Both message and tag must be non-empty; otherwise ArgumentNullException is thrown
            // before any status change.
            if(string.IsNullOrEmpty(message) || string.IsNullOrEmpty(tag))
            {
                throw new ArgumentNullException();
            }

            WebException webEx = ex as WebException;
            if (webEx != null && webEx.Response != null)
            {
                FtpWebResponse ftpWebResp = webEx.Response as FtpWebResponse;
                if (ftpWebResp != null)
                {
                    _exception = new TransferException(ftpWebResp.StatusDescription, Convert.ToInt32(ftpWebResp.StatusCode));
                }
                else
                {
                    HttpWebResponse httpWebResp = webEx.Response as HttpWebResponse;
                    if (httpWebResp != null)
                    {
                        _exception = new TransferException(httpWebResp.StatusDescription, Convert.ToInt32(httpWebResp.StatusCode));
                    }
                    else
                    {
                        _exception = ex;
                    }
                }
            }
            else
            {
                _exception = ex;
            }

            TransferStatus = TransferOperationStatus.Failed;
        }

        /// <summary>
        /// Builds a request for RemoteUri with the optional credential and proxy. On failure the
        /// exception is kept in Exception and null is returned instead of throwing.
        /// </summary>
        protected virtual WebRequest CreateRequest()
        {
            try
            {
                WebRequest request = WebRequest.Create(RemoteUri);
                if (_serverCredential != null)
                {
                    request.Credentials = _serverCredential;
                }
                if (_proxy != null)
                {
                    request.Proxy = Proxy;
                }
                return request;
            }
            catch (Exception ex)
            {
                _exception = ex;
                return null;
            }
        }
        /// <summary>
        /// Runs the attempt loop. Each pass either completes, fails, cancels, or waits and rebuilds
        /// _request for another try.
        /// </summary>
        async private Task DownloadAsync()
        {
            int retryCount = 0;
            do
            {
                try
                {
                    Stream responseStream;
                    // Captured before the stream is opened, because OpenResponseStreamAsync may
                    // update TotalBytesToTransfer; a change means the remote size differs from
                    // what the temp file was built for.
                    var prevTotalSize = TotalBytesToTransfer;
                    responseStream = await OpenResponseStreamAsync().ConfigureAwait(false);

                    if (responseStream == null)
                    {
                        // A plain Exception is not retryable under IsRetry, so a null stream ends
                        // the operation with WEB-FTO-03.
                        throw new Exception("Cannot open response stream.");
                    }

                    TransferStatus = TransferOperationStatus.Transferring;

                    FileMode fileMode;
                    // SMB always restarts the temp file. Other protocols append when the size is
                    // unchanged and keep BytesTransferred, so the count continues across a resumed
                    // attempt; a new size truncates the file and resets the count to zero.
                    if (this is SMBFileTransferOperation ||
                        prevTotalSize != TotalBytesToTransfer)
                    {
                        fileMode = FileMode.Create;
                        BytesTransferred = 0;
                    }
                    else
                    {
                        fileMode = FileMode.Append;
                    }


                    int bytesRead = 0;
                    using (var tmpFileStream = File.Open(_localTempPath, fileMode))
                    {
                       
                        var readBuffer = new byte[STREAM_READ_BUFFER_SIZE];

                        bytesRead = responseStream.Read(readBuffer, 0,
                            STREAM_READ_BUFFER_SIZE);

                        while (bytesRead > 0)
                        {
                            BytesTransferred += bytesRead;
                            tmpFileStream.Write(readBuffer, 0, bytesRead);
                            TransferStatus = TransferOperationStatus.Transferring;
                            bytesRead = responseStream.Read(readBuffer, 0,
                                STREAM_READ_BUFFER_SIZE);
                            
                        }

                        responseStream.Close();
                        readBuffer = null;
                    }
                   
                    // Success requires the byte count to equal the reported total, for example
                    // 1,048,576 of 1,048,576. A short read is not retried: it fails with
                    // WEB-FTO-02 and a null Exception.
                    if (bytesRead == 0 && BytesTransferred == TotalBytesToTransfer)
                    {
                        // An existing file at LocalPathName is removed first, because File.Move
                        // does not overwrite its destination.
                        if (File.Exists(LocalPathName))
                        {
                            File.Delete(LocalPathName);
                        }

                        File.Move(_localTempPath, LocalPathName);

                        TransferStatus = TransferOperationStatus.Completed;
                        break;
                    }
                    else
                    {
                        ReportTransferStatusFailed(
                            "Network disconnected, or transferred file size doesn't match the total file size.",
                            "WEB-FTO-02", null);
                        break;
                    }
                }
                catch (Exception ex)
                {
                    var webEx = ex as WebException;
                    // An Abort from Cancel surfaces as RequestCanceled. It is checked before
                    // IsRetry so that a cancel is never retried.
                    if (webEx != null && webEx.Status ==
                        WebExceptionStatus.RequestCanceled)
                    {
                        TransferStatus = TransferOperationStatus.Canceled;
                        break;
                    }

                    if (IsRetry(ex))
                    {
                        if (++retryCount >= DEFAULT_RETRY_COUNTS)
                        {
                            ReportTransferStatusFailed("Failed to download the file even after the retry.",
                                "WEB-FTO-06", ex);
                            break;
                        }
                        else
                        {
                            // Waiting tells listeners that the operation is pausing before a
                            // retry.
                            TransferStatus = TransferOperationStatus.Waiting;

                            // Returns true only if Cancel signalled the token during the wait;
                            // false means the full MinimumRetryDelay elapsed.
                            bool cancelled = _retryCancelToken.Token.WaitHandle.WaitOne(TimeSpan.FromSeconds(MinimumRetryDelay));
                            if (cancelled)
                            {
                                TransferStatus = TransferOperationStatus.Canceled;
                                break;
                            }
                            
                            // A new request replaces the one already used before the next pass,
                            // and Cancel aborts whichever request is current.
                            _request = CreateRequest();
                           
                        }
                    }
                    else
                    {
                        ReportTransferStatusFailed("Failed to download file.", "WEB-FTO-03", ex);
                        break;
                    }
                }
            }
            while (retryCount < DEFAULT_RETRY_COUNTS);

            //Cleanup - Remove the temp file if it exists
            if (File.Exists(_localTempPath))
            {
                // This runs on every exit from the loop, including failure and cancel, so the
                // Append mode above resumes only within a single DownloadAsync run.
                File.Delete(_localTempPath);
            }
            
        }
        /// <summary>
        /// Before Start, or when CreateRequest failed, there is no request to abort, so the status
        /// becomes Canceled directly. Otherwise the request is aborted and the retry wait
        /// signalled, and DownloadAsync then reports Canceled itself.
        /// </summary>
        public virtual void Cancel()
        {
            if (_request != null)
            {
                try
                {
                    _request.Abort();
                    _retryCancelToken.Cancel();
                }
                catch (Exception ex)
                {
                    ReportTransferStatusFailed("Failed to cancel the operation",
                        "WEB-FTO-05", ex);
                }
            }
            else
            {
                TransferStatus = TransferOperationStatus.Canceled;
            }
        }

        /// <summary>
        /// Starts the download at most once: the lock and the null check on _request make later
        /// calls do nothing once a request exists. A leftover temp file is deleted first so the
        /// first attempt does not append stale data; if that delete fails, Failed is reported but
        /// the download is still launched.
        /// </summary>
        public virtual void Start()
        {
            lock (_opLock)
            {
                if (_request == null)
                {
                    try
                    {
                        if (File.Exists(_localTempPath))
                        {
                            File.Delete(_localTempPath);
                        }
                        
                    }
                    catch (Exception ex)
                    {
                        ReportTransferStatusFailed("Failed to start download operation",
                         " WEB-FTO-04", ex);
                    }

                    _request = CreateRequest();
                    // The task is not awaited, so results reach callers only through
                    // TransferStatus, ProgressChanged and Exception.
                    Task.Run(DownloadAsync);
                }
            }
        }
    }
}
