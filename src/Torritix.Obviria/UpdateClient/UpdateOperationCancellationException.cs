using System;
using System.Runtime.Serialization;

namespace Torritix.Obviria.UpdateClient
{
    /// <summary>
    /// Thrown by <see cref="UpdateClient"/> when the operation it waits for was canceled (by this client, by
    /// another client or by the service).
    /// </summary>
    [Serializable]
    public class UpdateOperationCancellationException : OperationCanceledException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UpdateOperationCancellationException"/> class.
        /// </summary>
        /// <param name="operationId">The canceled operation.</param>
        public UpdateOperationCancellationException(Guid operationId)
            : base($"The update operation {operationId} was canceled.")
        {
            OperationId = operationId;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UpdateOperationCancellationException"/> class with serialized data.
        /// </summary>
        /// <param name="info">The serialization info.</param>
        /// <param name="context">The streaming context.</param>
        protected UpdateOperationCancellationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            OperationId = (Guid)info.GetValue(nameof(OperationId), typeof(Guid));
        }

        /// <summary>Gets the canceled operation.</summary>
        public Guid OperationId { get; }

        /// <inheritdoc />
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue(nameof(OperationId), OperationId);
        }
    }
}
