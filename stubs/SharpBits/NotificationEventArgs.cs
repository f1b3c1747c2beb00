// Stand-in for SharpBITS.Base's notification event arguments (what IBackgroundCopyCallback hands over).
using System;

namespace SharpBits.Base
{
    /// <summary>
    /// Arguments of a notification about a job.
    /// </summary>
    public class NotificationEventArgs : EventArgs
    {
        internal NotificationEventArgs(BitsJob job)
        {
            Job = job;
        }

        /// <summary>
        /// Gets the job the notification is about.
        /// </summary>
        public BitsJob Job { get; }
    }

    /// <summary>
    /// Arguments of the notification that a job went into its error state.
    /// </summary>
    public class ErrorNotificationEventArgs : NotificationEventArgs
    {
        internal ErrorNotificationEventArgs(BitsJob job, BitsError error)
            : base(job)
        {
            Error = error;
        }

        /// <summary>
        /// Gets the error of the job.
        /// </summary>
        public BitsError Error { get; }
    }

    /// <summary>
    /// Arguments of the notification that a handler of another notification failed.
    /// </summary>
    public class BitsInterfaceNotificationEventArgs : NotificationEventArgs
    {
        internal BitsInterfaceNotificationEventArgs(BitsJob job)
            : base(job)
        {
        }
    }
}
