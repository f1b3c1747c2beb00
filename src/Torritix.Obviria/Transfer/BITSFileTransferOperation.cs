/*
 * Adapts one BITS download job to IFileTransferOperation. The constructor accepts only jobs with
 * exactly one file and copies its remote URI, local path and job GUID. Start applies server
 * credentials and proxy settings and resumes the job. UpdateTransferStatus, driven by the
 * manager's timer and BITS notifications, maps the BITS job state to a TransferOperationStatus and
 * reports changes or new byte counts to the progress handler. Start, Cancel and
 * UpdateTransferStatus share one lock, and once the status leaves Waiting or Transferring none of
 * the three acts on the job again.
 */
using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.Update;
using System;
using SharpBits.Base;
using System.Net;

namespace Torritix.Obviria.Transfer
{
    internal class BITSFileTransferOperation : IFileTransferOperation, IDisposable
    {
        /// <summary>
        /// The constructor rejects any job whose file count differs from this.
        /// </summary>
        const int NUMBER_OF_FILES_PER_JOB = 1;
        Uri _remoteUri;
        string _localPathName = String.Empty;
        bool _jobStarted;
        TransferOperationStatus _transferStatus;
        Guid _guid;

        BitsJob _bitsJob;
        /// <summary>
        /// Guards _bitsJob and _transferStatus across Start, Cancel and UpdateTransferStatus, which
        /// can run on different threads, such as the caller's and the manager's timer thread.
        /// </summary>
        object _bitsJobLock = new object();

        private NetworkCredential _serverCredential = null;
        WebProxy _proxy = null;

        /// <summary>
        /// Holds the BITS state seen on the most recent refresh; it is overwritten whenever the
        /// state differs.
        /// </summary>
        Nullable<JobState> _lastJobState = null;

        IProgress<IFileTransferOperation> _progress = null;
        /// <summary>
        /// Byte count last reported while Transferring; progress is reported again only when
        /// BytesTransferred differs from it.
        /// </summary>
        Int64 _lastReportedProgress = 0;
    
        /// <summary>
        /// Waiting and Transferring are the only non-final statuses; Start, Cancel and
        /// UpdateTransferStatus all check this first.
        /// </summary>
        bool IsActive
        {
            get
            {
                return _transferStatus == TransferOperationStatus.Waiting || _transferStatus == TransferOperationStatus.Transferring;
            }
        }


        /* interface api */
        public Uri RemoteUri
        {
            get { return _remoteUri; }
        }

        public string LocalPathName
        {
            get { return _localPathName; }
        }

        /// <summary>
        /// Read live from the BITS job on each access.
        /// </summary>
        public Int64 TotalBytesToTransfer
        {
            get
            {
                return (Int64)_bitsJob.Progress.BytesTotal;
            }
        }

        public Int64 BytesTransferred
        {
            get
            {
                return (Int64)_bitsJob.Progress.BytesTransferred;
            }
        }

        public NetworkCredential ServerCredential
        {
            get { return _serverCredential; }
            set { _serverCredential = value; }
        }

        public WebProxy Proxy
        {
            get { return _proxy; }
            set { _proxy = value; }
        }

        public Guid Guid
        {
            get { return _guid; }
        }

        public TransferOperationStatus TransferStatus
        {
            get { return _transferStatus; }
        }

        /// <summary>
        /// Reads and writes go straight to the BITS job, where the manager already placed a
        /// User-Agent line at creation.
        /// </summary>
        public String CustomHttpHeaders
        {
            get { return _bitsJob.CustomHeaders; }
            set { _bitsJob.CustomHeaders = value; }
        }
        /* http headers are passed with every request made by transfer */

        public UInt32 MinimumRetryDelay
        {
            get { return _bitsJob.MinimumRetryDelay; }
            set { _bitsJob.MinimumRetryDelay = value; }
        }

        public Exception Exception { get; internal set; }

        /// <summary>
        /// Write-only; the manager assigns it right after construction, and while it is null status
        /// changes are not reported.
        /// </summary>
        public IProgress<IFileTransferOperation> Progress
        {
            set { _progress = value; }
        }

		public uint NoProgressTimeout
		{
			get	{ return _bitsJob.NoProgressTimeout; }
			set	{ _bitsJob.NoProgressTimeout = value; }
		}

		/*  BITS non-public api */

		public BITSFileTransferOperation(BitsJob bitsJob)
        {
            // Priority is raised before the file check, so even a job rejected below keeps
            // ForeGround priority.
            bitsJob.Priority = JobPriority.ForeGround;

            BitsFiles files = bitsJob.EnumFiles();

            // On a wrong file count, the exception is stored in Exception and then thrown; the
            // manager's cleanup catches this to spot jobs it cannot wrap.
            if (files.Count == NUMBER_OF_FILES_PER_JOB)
            {
                BitsFile file = files[0];
                _remoteUri = new Uri(file.RemoteName);
                _localPathName = file.LocalName;
                _guid = bitsJob.JobId;
                _bitsJob = bitsJob;
            }
            else
            {
                Exception = new Exception("The BITS job has incorrect number of files.");
                throw Exception;
            }
        }

        /// <summary>
        /// Does nothing after a successful start or once the status is final. Proxy and credentials
        /// are applied before the second status check, so a Transferring operation gets them but is
        /// not resumed; only a Waiting one is resumed. Any failure stores the exception and marks
        /// the operation Failed.
        /// </summary>
        public void Start()
        {
            lock (_bitsJobLock)
            {
                try
                {
                    if (_jobStarted || !IsActive)
                        return;

                    SetupProxyOrCredential();

                    if (_transferStatus != TransferOperationStatus.Waiting)
                        return;

                    _bitsJob.Resume();
                    _jobStarted = true;
                }
                catch (Exception ex)
                {
                    Exception = ex;
                    SetAndRaiseStatusChange(TransferOperationStatus.Failed);
                }
            }
        }

        /// <summary>
        /// Only an active operation is cancelled; if the BITS cancel throws, the exception is
        /// stored and the status stays as it was.
        /// </summary>
        public void Cancel()
        {
            lock (_bitsJobLock)
            {
                if (IsActive)
                {
                    try
                    {
                        _bitsJob.Cancel();
                        SetAndRaiseStatusChange(TransferOperationStatus.Canceled);
                    }
                    catch (Exception ex)
                    {
                        Exception = ex;
                    }
                }
            }
        }

        /// <summary>
        /// Queued, Connecting, Suspended, TransientError and Acknowledged map to Waiting;
        /// Transferring to Transferring; Cancelled to Canceled; Error to Failed after cancelling
        /// the job; Transferred to Completed after Complete(). Exceptions are swallowed, so one
        /// raised before the status is set leaves it unchanged and the next refresh tries again.
        /// </summary>
        internal void UpdateTransferStatus()
        {
            try
            {
                lock (_bitsJobLock)
                {
                    // A final status is never re-evaluated, so later notifications for the same
                    // job have no effect.
                    if (!IsActive)
                        return;

                    if (!_lastJobState.HasValue || _lastJobState.Value != _bitsJob.State)
                    {
                        _lastJobState = _bitsJob.State;
                    }

                    TransferOperationStatus newStatus;
                    switch (_bitsJob.State)
                    {
                        case JobState.Queued:
                        case JobState.Connecting:
                        case JobState.Suspended:
                        case JobState.TransientError:
                        case JobState.Acknowledged:
                            newStatus = TransferOperationStatus.Waiting;

                            break;
                        case JobState.Transferring:
                            newStatus = TransferOperationStatus.Transferring;
                            break;
                        case JobState.Cancelled:
                            newStatus = TransferOperationStatus.Canceled;
                            break;
                        case JobState.Error:
                            newStatus = TransferOperationStatus.Failed;
                            // Cancelling the errored job removes it from the BITS queue; the error
                            // details come from the manager's OnJobError handler.
                            _bitsJob.Cancel();
                            break;
                        case JobState.Transferred:
                            // Complete must succeed before the status becomes Completed; if it
                            // throws, the catch below leaves the previous status in place.
                            _bitsJob.Complete();
                            newStatus = TransferOperationStatus.Completed;

                            break;
                        default:
                            newStatus = _transferStatus;
                            break;
                    }

                    // If there's new status, raise the event before termination if any
                    if (newStatus != _transferStatus)
                    {
                        SetAndRaiseStatusChange(newStatus);
                    }
                    else if (_transferStatus == TransferOperationStatus.Transferring && BytesTransferred != _lastReportedProgress)
                    {
                        // While the status stays Transferring, progress is reported only when the
                        // byte count moves; for example a refresh at 4,096 bytes after one at
                        // 2,048 reports once and stores 4,096, and a second refresh still at 4,096
                        // reports nothing.
                        _lastReportedProgress = BytesTransferred;
                        _progress?.Report(this);
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        #region Dispose Method

        /// <summary>
        /// Disposes the underlying BitsJob when present; the manager's cleanup relies on this to
        /// dispose each job it wraps.
        /// </summary>
        public void Dispose()
        {
            // If the bits job is disposed by BITS.Core
            // while the transfer manager object is not
            // we may crash while operating it
            if (_bitsJob != null)
                _bitsJob.Dispose();
        }
        #endregion

        /// <summary>
        /// Server credentials, if set, are added for Basic authentication. With a proxy, BITS
        /// overrides with the proxy address authority and an empty bypass list; if the proxy has no
        /// credentials, one empty credential is added using NTLM for interactive sessions or
        /// Negotiate otherwise, and the method returns. Otherwise the proxy's credential provider
        /// is asked once per scheme, in the order Digest, Ntlm, Negotiate, Basic, and each answer
        /// is added for the proxy target. Without a proxy, BITS is told to use none.
        /// </summary>
        void SetupProxyOrCredential()
        {
            if (_serverCredential != null)
            {
                //credentials are never stored in registry, only in memory for lifetime of process.

                BitsCredentials creds = new BitsCredentials();
                creds.UserName = _serverCredential.UserName;
                creds.Credential = _serverCredential.Password;
                creds.AuthenticationScheme = AuthenticationScheme.Basic;
                creds.AuthenticationTarget = AuthenticationTarget.Server;

                _bitsJob.AddCredentials(creds);
            }

            if (_proxy != null)
            {
                string proxyBypass = "";
                _bitsJob.ProxySettings = new ProxySettings(ProxyUsage.Override, _proxy.Address.Authority, proxyBypass);

                /* credentials are required for proxied jobs */
                BitsCredentials proxyCredentials = null;
                if (_proxy.Credentials == null)
                {
                    AuthenticationScheme authScheme;

                    if (Environment.UserInteractive)
                        authScheme = AuthenticationScheme.Ntlm;
                    else
                        authScheme = AuthenticationScheme.Negotiate;

                    //this is for anonymous creds
                    //user credentials are never stored in registry, only in memory for lifetime of process.
                    proxyCredentials = new BitsCredentials();
                    proxyCredentials.UserName = null;
                    proxyCredentials.Credential = null;
                    proxyCredentials.AuthenticationScheme = authScheme;
                    proxyCredentials.AuthenticationTarget = AuthenticationTarget.Proxy;
                    _bitsJob.AddCredentials(proxyCredentials);
                    return;
                }


                var schemes = new[] { AuthenticationScheme.Digest, AuthenticationScheme.Ntlm, AuthenticationScheme.Negotiate, AuthenticationScheme.Basic };
                foreach (var sc in schemes)
                {
                    var cred = _proxy.Credentials.GetCredential(RemoteUri, sc.ToString());
                    string actualusername = string.IsNullOrEmpty(cred.Domain) ? cred.UserName : cred.Domain + "\\" + cred.UserName;

                    //user credentials are never stored in registry, only in memory for lifetime of process.
                    proxyCredentials = new BitsCredentials();
                    proxyCredentials.UserName = actualusername;
                    proxyCredentials.Credential = cred.Password;
                    proxyCredentials.AuthenticationScheme = sc;
                    proxyCredentials.AuthenticationTarget = AuthenticationTarget.Proxy;

                    _bitsJob.AddCredentials(proxyCredentials);
                }
            }
            else
            {
                /* jobs must be set for no proxy */
                _bitsJob.ProxySettings = new ProxySettings(ProxyUsage.NoProxy, null, null);
            }
        }
        /// <summary>
        /// Status is stored before reporting, so the handler reads the new value through
        /// TransferStatus.
        /// </summary>
        void SetAndRaiseStatusChange(TransferOperationStatus newStatus)
        {
            _transferStatus = newStatus;
            _progress?.Report(this);
        }
    }
}
