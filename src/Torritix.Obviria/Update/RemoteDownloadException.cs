using System;
using System.Runtime.Serialization;

namespace Torritix.Obviria.Update
{
    /// <summary>
    /// Thrown when a remote file (catalog or package) cannot be downloaded.
    /// </summary>
    [Serializable]
    public class RemoteDownloadException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RemoteDownloadException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="innerException">The cause.</param>
        public RemoteDownloadException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RemoteDownloadException"/> class with serialized data.
        /// </summary>
        /// <param name="info">The serialization info.</param>
        /// <param name="context">The streaming context.</param>
        protected RemoteDownloadException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Checks whether <paramref name="exception"/> is or wraps a <see cref="RemoteDownloadException"/>
        /// (also when the service reported it in a fault).
        /// </summary>
        /// <param name="exception">The exception thrown.</param>
        /// <param name="errorMessage">The message of the download exception, or an empty string.</param>
        /// <returns>true when a download failed.</returns>
        public static bool IsRemoteDownloadException(Exception exception, out string errorMessage)
        {
            return ExceptionUtility.CheckExceptionType<RemoteDownloadException>(exception, out errorMessage);
        }
    }
}
