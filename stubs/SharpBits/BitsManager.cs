// Stand-in for SharpBITS.Base's BitsManager (IBackgroundCopyManager and the IBackgroundCopyCallback it registers):
// creates and lists the jobs of the stand-in BITS service (BackgroundCopyJob) and raises their notifications.
using System;

namespace SharpBits.Base
{
    /// <summary>
    /// Creates and enumerates BITS jobs and raises their notifications.
    /// </summary>
    public class BitsManager
    {
        /// <summary>
        /// Occurs when a handler of another notification failed.
        /// </summary>
        public event EventHandler<BitsInterfaceNotificationEventArgs> OnInterfaceError;

        /// <summary>
        /// Occurs when this manager created a job.
        /// </summary>
        public event EventHandler<NotificationEventArgs> OnJobAdded;

        /// <summary>
        /// Occurs when a job changed its state or its progress.
        /// </summary>
        public event EventHandler<NotificationEventArgs> OnJobModified;

        /// <summary>
        /// Occurs when a job was cancelled or completed and left the job list.
        /// </summary>
        public event EventHandler<NotificationEventArgs> OnJobRemoved;

        /// <summary>
        /// Occurs when all files of a job were transferred.
        /// </summary>
        public event EventHandler<NotificationEventArgs> OnJobTransferred;

        /// <summary>
        /// Occurs when a job went into its error state.
        /// </summary>
        public event EventHandler<ErrorNotificationEventArgs> OnJobError;

        /// <summary>
        /// Creates a suspended job.
        /// </summary>
        /// <param name="displayName">The name of the job.</param>
        /// <param name="jobType">The kind of the job: downloads are the only kind.</param>
        /// <returns>The new job.</returns>
        public BitsJob CreateJob(string displayName, JobType jobType)
        {
            var core = BackgroundCopyJob.Create(displayName);
            core.AddNotification(this);
            var job = new BitsJob(core);
            Raise(OnJobAdded, job, new NotificationEventArgs(job));
            return job;
        }

        /// <summary>
        /// Lists the jobs that are neither cancelled nor completed; their notifications come to this manager too.
        /// </summary>
        /// <returns>The jobs by id.</returns>
        public BitsJobs EnumJobs()
        {
            var jobs = new BitsJobs();
            foreach (var core in BackgroundCopyJob.All())
            {
                core.AddNotification(this);
                jobs.Add(core.JobId, new BitsJob(core));
            }

            return jobs;
        }

        internal void NotifyModified(BackgroundCopyJob core)
        {
            var job = new BitsJob(core);
            Raise(OnJobModified, job, new NotificationEventArgs(job));
        }

        internal void NotifyRemoved(BackgroundCopyJob core)
        {
            var job = new BitsJob(core);
            Raise(OnJobRemoved, job, new NotificationEventArgs(job));
        }

        internal void NotifyTransferred(BackgroundCopyJob core)
        {
            var job = new BitsJob(core);
            Raise(OnJobTransferred, job, new NotificationEventArgs(job));
        }

        internal void NotifyError(BackgroundCopyJob core, BitsError error)
        {
            var job = new BitsJob(core);
            Raise(OnJobError, job, new ErrorNotificationEventArgs(job, error));
        }

        private void Raise<T>(EventHandler<T> handler, BitsJob job, T args)
            where T : EventArgs
        {
            try
            {
                handler?.Invoke(this, args);
            }
            catch (Exception)
            {
                try
                {
                    OnInterfaceError?.Invoke(this, new BitsInterfaceNotificationEventArgs(job));
                }
                catch (Exception)
                {
                    // BITS drops a callback that fails again.
                }
            }
        }
    }
}
