using System;
using System.Runtime.Serialization;

namespace Torritix.Obviria.Update.Operations.Domain
{
    /// <summary>
    /// The system is not supported by the catalog an operation needs (for example no driver library for its system ID).
    /// </summary>
    [Serializable]
    public class SystemNotSupportedException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SystemNotSupportedException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public SystemNotSupportedException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SystemNotSupportedException"/> class from serialized data.
        /// </summary>
        /// <param name="info">The serialized data.</param>
        /// <param name="context">The context.</param>
        protected SystemNotSupportedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
