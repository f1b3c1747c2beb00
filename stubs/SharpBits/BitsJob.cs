// Stand-in for SharpBITS.Base's BitsJob (IBackgroundCopyJob): one caller's handle on a job of the stand-in BITS
// service (BackgroundCopyJob). Disposing the handle releases it, as SharpBITS releases its COM interface; the
// job itself goes on.
using System;

namespace SharpBits.Base
{
    /// <summary>
    /// A BITS job: a set of files transferred in the background.
    /// </summary>
    public class BitsJob : IDisposable
    {
        private BackgroundCopyJob _job;

        internal BitsJob(BackgroundCopyJob job)
        {
            _job = job;
        }

        /// <summary>
        /// Gets the id of the job.
        /// </summary>
        public Guid JobId => Job.JobId;

        /// <summary>
        /// Gets the name of the job.
        /// </summary>
        public string DisplayName => Job.DisplayName;

        /// <summary>
        /// Gets or sets the HTTP headers ("Name: value" lines) sent with every request of the job.
        /// </summary>
        public string CustomHeaders
        {
            get { return Job.CustomHeaders; }
            set { Job.CustomHeaders = value; }
        }

        /// <summary>
        /// Sets the priority of the job.
        /// </summary>
        public JobPriority Priority
        {
            set { Job.Priority = value; }
        }

        /// <summary>
        /// Gets the state of the job.
        /// </summary>
        public JobState State => Job.State;

        /// <summary>
        /// Gets the byte counts of the job.
        /// </summary>
        public JobProgress Progress => Job.Progress;

        /// <summary>
        /// Gets or sets the seconds BITS waits after a transient error before it retries.
        /// </summary>
        public uint MinimumRetryDelay
        {
            get { return Job.MinimumRetryDelay; }
            set { Job.MinimumRetryDelay = value; }
        }

        /// <summary>
        /// Gets or sets the seconds a job may stay without progress in transient errors before it goes into its error state.
        /// </summary>
        public uint NoProgressTimeout
        {
            get { return Job.NoProgressTimeout; }
            set { Job.NoProgressTimeout = value; }
        }

        /// <summary>
        /// Gets or sets how the job reaches servers; null uses the system's proxy settings.
        /// </summary>
        public ProxySettings ProxySettings
        {
            get { return Job.ProxySettings; }
            set { Job.ProxySettings = value; }
        }

        private BackgroundCopyJob Job
        {
            get
            {
                var job = _job;
                if (job == null)
                {
                    throw new ObjectDisposedException(nameof(BitsJob));
                }

                return job;
            }
        }

        /// <summary>
        /// Adds a file to the job.
        /// </summary>
        /// <param name="remoteName">The http, https or file URL (or UNC path) to transfer from.</param>
        /// <param name="localName">The absolute local path to transfer to.</param>
        public void AddFile(string remoteName, string localName)
        {
            Job.AddFile(remoteName, localName);
        }

        /// <summary>
        /// Lists the files of the job.
        /// </summary>
        /// <returns>The files in the order they were added.</returns>
        public BitsFiles EnumFiles()
        {
            return Job.EnumFiles();
        }

        /// <summary>
        /// Adds a credential the job presents to its server or its proxy.
        /// </summary>
        /// <param name="credentials">The credential.</param>
        public void AddCredentials(BitsCredentials credentials)
        {
            Job.AddCredentials(credentials);
        }

        /// <summary>
        /// Starts or restarts the transfer of a suspended job or of a job in an error state.
        /// </summary>
        public void Resume()
        {
            Job.Resume();
        }

        /// <summary>
        /// Stops the job and deletes its temporary files.
        /// </summary>
        public void Cancel()
        {
            Job.Cancel();
        }

        /// <summary>
        /// Makes the transferred files available under their local names and ends the job.
        /// </summary>
        public void Complete()
        {
            Job.Complete();
        }

        /// <summary>
        /// Releases this handle on the job.
        /// </summary>
        public void Dispose()
        {
            _job = null;
        }
    }
}
