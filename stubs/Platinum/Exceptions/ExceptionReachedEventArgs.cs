// Stand-in for the Platinum P1 MessageClient SDK's ExceptionReachedEventArgs: an error of the client's scheduled
// work, handed to QueueMessageClient.ExceptionEvent.
using System;

namespace Torritix.Obviria.UpdateTelemetry.Proxy.MessageClient.Exceptions
{
    /// <summary>
    /// An error that the message client met outside a caller's call.
    /// </summary>
    public class ExceptionReachedEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ExceptionReachedEventArgs"/> class.
        /// </summary>
        /// <param name="exceptionDetails">The error.</param>
        public ExceptionReachedEventArgs(Exception exceptionDetails)
        {
            ExceptionDetails = exceptionDetails;
        }

        /// <summary>
        /// Gets the error.
        /// </summary>
        public Exception ExceptionDetails { get; }
    }
}
