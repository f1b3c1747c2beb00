using System;

namespace Torritix.Obviria.Configuration
{
    /// <summary>
    /// Carries an arbitrary notification the service sent to its clients
    /// </summary>
    public class NotificationEventArgs : EventArgs
    {
        /// <summary>
        /// Creates the notification
        /// </summary>
        /// <param name="sequence">the notification sequence number</param>
        /// <param name="content">the notification content</param>
        public NotificationEventArgs(long sequence, string content)
        {
            Sequence = sequence;
            Content = content;
        }

        /// <summary>
        /// The notification sequence number
        /// </summary>
        public long Sequence { get; }

        /// <summary>
        /// The notification content, in a form the service and its clients agreed on
        /// </summary>
        public string Content { get; }
    }
}
