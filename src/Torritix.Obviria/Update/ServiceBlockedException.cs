using System;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace Torritix.Obviria.Update
{
    /// <summary>
    /// Thrown to a client when the service does not accept operations: it is stopping or stopped, restarting, or
    /// updating itself.
    /// </summary>
    [Serializable]
    public class ServiceBlockedException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceBlockedException"/> class.
        /// </summary>
        public ServiceBlockedException()
            : base("The service does not accept operations at this time.")
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceBlockedException"/> class with serialized data.
        /// </summary>
        /// <param name="info">The serialization info.</param>
        /// <param name="context">The streaming context.</param>
        protected ServiceBlockedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Checks whether <paramref name="exception"/> means the service could not be reached or does not accept
        /// operations: a <see cref="ServiceBlockedException"/> or an <see cref="EndpointNotFoundException"/>,
        /// itself or wrapped.
        /// </summary>
        /// <param name="exception">The exception thrown.</param>
        /// <returns>true when the service was not available.</returns>
        public static bool IsExceptionServiceInit(Exception exception)
        {
            return ExceptionUtility.CheckExceptionType<ServiceBlockedException>(exception, out _)
                || ExceptionUtility.CheckExceptionType<EndpointNotFoundException>(exception, out _);
        }
    }
}
