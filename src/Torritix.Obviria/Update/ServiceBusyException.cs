using System;
using System.Runtime.Serialization;

namespace Torritix.Obviria.Update
{
    /// <summary>
    /// Thrown to a client when the service is busy with another operation and the client may not start one.
    /// </summary>
    [Serializable]
    public class ServiceBusyException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceBusyException"/> class.
        /// </summary>
        public ServiceBusyException()
            : base("The service is busy with another operation.")
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceBusyException"/> class with serialized data.
        /// </summary>
        /// <param name="info">The serialization info.</param>
        /// <param name="context">The streaming context.</param>
        protected ServiceBusyException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Checks whether <paramref name="exception"/> is or wraps a <see cref="ServiceBusyException"/>.
        /// </summary>
        /// <param name="exception">The exception thrown.</param>
        /// <param name="errorMessage">The message of the busy exception, or an empty string.</param>
        /// <returns>true when the service was busy.</returns>
        public static bool IsServiceBusyException(Exception exception, out string errorMessage)
        {
            return ExceptionUtility.CheckExceptionType<ServiceBusyException>(exception, out errorMessage);
        }
    }
}
