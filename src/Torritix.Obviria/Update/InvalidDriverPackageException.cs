using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Torritix.Obviria.Update
{
    /// <summary>
    /// Thrown when a driver package of an advanced driver restore does not fit the system.
    /// </summary>
    [Serializable]
    public class InvalidDriverPackageException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidDriverPackageException"/> class.
        /// </summary>
        /// <param name="errors">What is wrong with the package.</param>
        public InvalidDriverPackageException(IEnumerable<string> errors)
            : base("The driver package is not valid for this system: " + string.Join("; ", errors ?? Enumerable.Empty<string>()))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidDriverPackageException"/> class with serialized data.
        /// </summary>
        /// <param name="info">The serialization info.</param>
        /// <param name="context">The streaming context.</param>
        protected InvalidDriverPackageException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Checks whether <paramref name="exception"/> is or wraps an <see cref="InvalidDriverPackageException"/>
        /// (also when the service reported it in a fault).
        /// </summary>
        /// <param name="exception">The exception thrown.</param>
        /// <param name="errorMessage">The message of the exception, or an empty string.</param>
        /// <returns>true when the driver package was invalid.</returns>
        public static bool IsInvalidDriverPackageException(Exception exception, out string errorMessage)
        {
            return ExceptionUtility.CheckExceptionType<InvalidDriverPackageException>(exception, out errorMessage);
        }
    }
}
