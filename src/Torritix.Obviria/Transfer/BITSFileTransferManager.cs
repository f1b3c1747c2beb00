/*
 * Wraps Windows BITS download jobs as file transfer operations and keeps their status current.
 * Initialize must run first: it cancels BITS jobs whose name matches this appID and their URL,
 * then starts a one-second timer that polls every tracked operation. CreateOperationAsync builds a
 * download job named from a SHA-1 of appID plus URL, wraps it in a BITSFileTransferOperation and
 * inserts it at the front of a shared list. BITS notifications and the timer both find the
 * operation by job GUID and call UpdateTransferStatus; inserts, lookups and timer snapshots all
 * lock the list itself.
 */
using Torritix.Obviria.FrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Timers;
using SharpBits.Base;

namespace Torritix.Obviria.Transfer
{
    internal class BITSFileTransferManager : IFileTransferManager, IDisposable
    {
        /// <summary>
        /// Polling period in milliseconds for the timer set up in Initialize.
        /// </summary>
        const int JOB_UPDATE_INTERVAL = 1000;
        /// <summary>
        /// Separates the ASIMOV_LITERAL prefix from the hash in job names; the fallback in
        /// ReloadAndCancelExistingBITSJobs matches on the prefix followed by this character.
        /// </summary>
        const char JOB_NAME_SEPERATOR = '.';

        Timer _updateJobTimer;
        string _appID;
        /// <summary>
        /// Newest operations sit at index 0; the list object itself is the lock for inserts,
        /// lookups and timer snapshots.
        /// </summary>
        List<IFileTransferOperation> _fileTransferOperations;

        BitsManager _BITS;


        /// <summary>
        /// Only wires the BITS notification handlers; no jobs are touched and no polling happens
        /// until Initialize is called.
        /// </summary>
        public BITSFileTransferManager(string appID)
        {
            _appID = appID;
            _fileTransferOperations = new List<IFileTransferOperation>();
            _BITS = new BitsManager();

            _BITS.OnInterfaceError += BITS_OnInterfaceError;
            _BITS.OnJobAdded += BITS_OnJobAdded;
            _BITS.OnJobModified += BITS_OnJobModified;
            _BITS.OnJobRemoved += BITS_OnJobRemoved;
            _BITS.OnJobTransferred += BITS_OnJobTransferred;
            _BITS.OnJobError += BITS_OnJobError;
        }

        /// <summary>
        /// Cleanup runs before the timer starts, so leftover jobs are cancelled before polling
        /// begins. The method returns true whenever it completes; an exception from EnumJobs
        /// propagates to the caller.
        /// </summary>
        public bool Initialize()
        {
            ReloadAndCancelExistingBITSJobs();

            // System.Timers.Timer raises Elapsed on a thread-pool thread, so the callback can run
            // at the same time as CreateOperationAsync and the BITS handlers.
            _updateJobTimer = new Timer();
            _updateJobTimer.Elapsed += UpdateJobTimerCallback;
            _updateJobTimer.Interval = JOB_UPDATE_INTERVAL;
            _updateJobTimer.Enabled = true;
            return true;
        }

        /// <summary>
        /// Runs job creation on a pool thread. The returned operation is not started; the caller
        /// must call Start on it. If CreateJob returns null, the task result is null and nothing is
        /// added to the list.
        /// </summary>
        public Task<IFileTransferOperation> CreateOperationAsync(Uri remoteUri, string localPathName, IProgress<IFileTransferOperation> progress)
        {
            return Task<IFileTransferOperation>.Factory.StartNew(() =>
            {
                try
                {
                    var oper = CreateBITSTransferOperation(remoteUri, localPathName);
                    if(oper != null)
                    {		
                        oper.Progress = progress;						    
                        // Inserting at 0 keeps the newest operation first in
                        // GetOperationListAsync.
                        lock (_fileTransferOperations) _fileTransferOperations.Insert(0, oper);
                    }
                    return oper;
                }
                catch (Exception)
                {
                    throw;
                }
            });
        }

        public Task<IReadOnlyList<ITransferOperation>> GetOperationListAsync()
        {
            // AsReadOnly wraps the live list rather than copying it, so later inserts show up in
            // the returned view.
            return Task.FromResult<IReadOnlyList<ITransferOperation>>(_fileTransferOperations.AsReadOnly());
        }

        /// <summary>
        /// Every BITS notification feeds the same refresh: the job is mapped back to its operation
        /// by GUID, and jobs not in the list are ignored because the lookup returns null.
        /// </summary>
        void BITS_OnInterfaceError(object ender, BitsInterfaceNotificationEventArgs e)
        {
            var operation = SelectTransferOperationByJob(e.Job);
            operation?.UpdateTransferStatus();
        }

        void BITS_OnJobAdded(object ender, NotificationEventArgs e)
        {
            var operation = SelectTransferOperationByJob(e.Job);
            operation?.UpdateTransferStatus();
        }

        void BITS_OnJobModified(object ender, NotificationEventArgs e)
        {
            var operation = SelectTransferOperationByJob(e.Job);
            operation?.UpdateTransferStatus();
        }

        void BITS_OnJobRemoved(object ender, NotificationEventArgs e)
        {
            var operation = SelectTransferOperationByJob(e.Job);
            operation?.UpdateTransferStatus();
        }

        void BITS_OnJobTransferred(object ender, NotificationEventArgs e)
        {
            var operation = SelectTransferOperationByJob(e.Job);
            operation?.UpdateTransferStatus();
        }

        void BITS_OnJobError(object ender, ErrorNotificationEventArgs e)
        {
            var operation = SelectTransferOperationByJob(e.Job);
            if (operation != null)
            {
                // The exception is set before the refresh, so it is already in place when the
                // status change reaches the progress handler.
                operation.Exception = new TransferException(e.Error.Description, e.Error.ErrorCode);
                operation.UpdateTransferStatus();
            }
        }

        /// <summary>
        /// Matches on Guid, which BITSFileTransferOperation copies from the job's JobId in its
        /// constructor.
        /// </summary>
        BITSFileTransferOperation SelectTransferOperationByJob(BitsJob job)
        {
            IFileTransferOperation operation;
            lock (_fileTransferOperations) operation = _fileTransferOperations.FirstOrDefault(o => o.Guid == job.JobId);
            if (operation != null)
                return operation as BITSFileTransferOperation;
            return null;
        }

        /// <summary>
        /// Creates the download job, tags every request with a User-Agent line built from the
        /// appID, and adds the single remote-to-local file pair. The wrapper is built only after
        /// AddFile because its constructor requires exactly one file.
        /// </summary>
        private BITSFileTransferOperation CreateBITSTransferOperation(Uri remoteUri, string localPathName)
        {
            var jobname = MakeBITSJobName(remoteUri.ToString());
            BitsJob job = _BITS.CreateJob(jobname, JobType.Download);
            if (job != null)
            {
                try
                {
                    job.CustomHeaders = "User-Agent: " + _appID + Environment.NewLine;
                    job.AddFile(remoteUri.ToString(), localPathName);
                    return new BITSFileTransferOperation(job);
                }
                catch (Exception)
                {
                    // Cancelling on failure removes the half-built job from the BITS queue; the
                    // original exception is then rethrown.
                    job.Cancel();
                    throw;
                }
            }
            else
                return null;
        }


        /// <summary>
        /// Examines every job returned by EnumJobs and cancels it when its display name equals the
        /// name this appID would give its remote URI. Wrapping throws when a job lacks exactly one
        /// file; such jobs are cancelled only if their name starts with ASIMOV_LITERAL and the
        /// separator. Wrapping also sets each examined job to ForeGround priority. The using block
        /// disposes each wrapper, and with it the BitsJob, after the check.
        /// </summary>
        void ReloadAndCancelExistingBITSJobs()
        {
            BitsJobs jobs = _BITS.EnumJobs();
            int count = 0;

            foreach (KeyValuePair<Guid, BitsJob> j in jobs)
            {
                try
                {
                    using (BITSFileTransferOperation transferOper = new BITSFileTransferOperation(j.Value))
                    {
                        var OurJobName = MakeBITSJobName(transferOper.RemoteUri.ToString());
                        if (j.Value.DisplayName.Equals(OurJobName))
                        {
                            transferOper.Cancel();
                            count++;
                        }
                    }
                }
                catch (Exception)  //various problems will create cancellable bits jobs
                {
                    if (j.Value.DisplayName != null && j.Value.DisplayName.StartsWith(Literals.ASIMOV_LITERAL + JOB_NAME_SEPERATOR, StringComparison.Ordinal))
                        j.Value.Cancel();
                }
            }
        }

        /// <summary>
        /// The name is deterministic: the same appID and URL give the same name, which is how
        /// leftover jobs are recognized. The SHA-1 digest of the UTF-8 bytes of appID followed by
        /// the URL is passed through HexStringEncode and prefixed with ASIMOV_LITERAL and the
        /// separator.
        /// </summary>
        private string MakeBITSJobName(string url)
        {
            using (SHA1CryptoServiceProvider sha = new SHA1CryptoServiceProvider())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(_appID + url));

                return string.Format("{0}{1}{2}", Literals.ASIMOV_LITERAL, JOB_NAME_SEPERATOR, hash.HexStringEncode());
            }
        }


        /// <summary>
        /// Copies the list under the lock and refreshes outside it, so slow BITS queries do not
        /// block inserts; operations added after the copy are picked up on the next tick.
        /// </summary>
        void UpdateJobTimerCallback(object sender, ElapsedEventArgs e)
        {
            IFileTransferOperation[] snapshot;
            lock (_fileTransferOperations) snapshot = _fileTransferOperations.ToArray();
            foreach (IFileTransferOperation transferOper in snapshot)
            {
                var bitsOperation = transferOper as BITSFileTransferOperation;
                if (bitsOperation != null)
                {
                    bitsOperation.UpdateTransferStatus();
                }
            }
        }



        #region Dispose Method

        /// <summary>
        /// Cancels each tracked operation; Cancel itself only acts on operations still Waiting or
        /// Transferring.
        /// </summary>
        public void Dispose()
        {
            foreach (var op in _fileTransferOperations)
            {
                op.Cancel();
            }
        }

        #endregion

    }
}
