using System;
using System.Runtime.Serialization;

namespace Torritix.Obviria.Update
{
    /// <summary>
    /// The progress of a service operation as clients see it.
    /// </summary>
    [DataContract]
    [Serializable]
    public sealed class OperationProgress
    {
        /// <summary>Gets or sets the operation identifier.</summary>
        [DataMember] public Guid OperationId { get; set; }

        /// <summary>Gets or sets the current stage.</summary>
        [DataMember] public ProgressStage Stage { get; set; }

        /// <summary>Gets or sets the overall completion (0 to 1).</summary>
        [DataMember] public float Completion { get; set; }

        /// <summary>Gets or sets the completion of the current stage (0 to 1).</summary>
        [DataMember] public float StageCompletion { get; set; }

        /// <summary>Gets or sets the name of the current item.</summary>
        [DataMember] public string ItemName { get; set; }

        /// <summary>Gets or sets the identifier of the current item.</summary>
        [DataMember] public string ItemId { get; set; }

        /// <summary>Gets or sets the number of the current item (1-based).</summary>
        [DataMember] public int CurrentItem { get; set; }

        /// <summary>Gets or sets the number of items.</summary>
        [DataMember] public int TotalItem { get; set; }

        /// <summary>Gets or sets the bytes downloaded so far.</summary>
        [DataMember] public long BytesDownloaded { get; set; }

        /// <summary>Gets or sets the bytes to download.</summary>
        [DataMember] public long TotalBytesToDownload { get; set; }

        /// <summary>Gets or sets whether the operation has completed (successfully, faulted or canceled).</summary>
        [DataMember] public bool IsCompleted { get; set; }

        /// <summary>Gets or sets whether a cancellation was requested.</summary>
        [DataMember] public bool IsCancellationRequested { get; set; }

        /// <summary>Gets or sets whether the operation was canceled.</summary>
        [DataMember] public bool IsCanceled { get; set; }

        /// <summary>Gets or sets whether the operation ended with a fault.</summary>
        [DataMember] public bool IsFaulted { get; set; }

        /// <inheritdoc />
        public override string ToString() =>
            $"{Stage} {StageCompletion * 100f:0}% (overall {Completion * 100f:0}%), item {CurrentItem}/{TotalItem} {ItemName}";
    }
}
