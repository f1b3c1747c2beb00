using System;

namespace Torritix.Obviria.Configuration
{
    /// <summary>
    /// The progress the service reported for its current operation
    /// </summary>
    public class OperationProgressChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Creates the progress report
        /// </summary>
        public OperationProgressChangedEventArgs(long sequence, string operationId, string operationName, string progressItemName, int currentItem, int totalItems,
                                                 long bytesDownloaded, long totalBytesToDownload, float stageCompletion, float completion, string stage,
                                                 ServiceStateMonitor.OperationCategory category, ServiceStateMonitor.EstimatedDuration remainingDuration,
                                                 bool completed, bool faulted, bool cancelRequested, bool canceled, string progressItemId)
        {
            Sequence = sequence;
            OperationId = operationId;
            OperationName = operationName;
            ProgressItemName = progressItemName;
            CurrentItem = currentItem;
            TotalItems = totalItems;
            BytesDownloaded = bytesDownloaded;
            TotalBytesToDownload = totalBytesToDownload;
            StageCompletion = stageCompletion;
            Completion = completion;
            Stage = stage;
            Category = category;
            RemainingDuration = remainingDuration;
            Completed = completed;
            Faulted = faulted;
            CancelRequested = cancelRequested;
            Canceled = canceled;
            ProgressItemId = progressItemId;
        }

        /// <summary>The progress sequence number</summary>
        public long Sequence { get; }

        /// <summary>The identifier of the operation</summary>
        public string OperationId { get; }

        /// <summary>The name of the operation</summary>
        public string OperationName { get; }

        /// <summary>The name of the item being processed</summary>
        public string ProgressItemName { get; }

        /// <summary>The number of the item being processed</summary>
        public int CurrentItem { get; }

        /// <summary>The number of items to process</summary>
        public int TotalItems { get; }

        /// <summary>The bytes downloaded so far</summary>
        public long BytesDownloaded { get; }

        /// <summary>The bytes to download in all</summary>
        public long TotalBytesToDownload { get; }

        /// <summary>The completion of the current stage (0 to 1)</summary>
        public float StageCompletion { get; }

        /// <summary>The completion of the whole operation (0 to 1)</summary>
        public float Completion { get; }

        /// <summary>The name of the current stage</summary>
        public string Stage { get; }

        /// <summary>The category of the operation</summary>
        public ServiceStateMonitor.OperationCategory Category { get; }

        /// <summary>The estimated remaining duration</summary>
        public ServiceStateMonitor.EstimatedDuration RemainingDuration { get; }

        /// <summary>Whether the operation completed</summary>
        public bool Completed { get; }

        /// <summary>Whether the operation faulted</summary>
        public bool Faulted { get; }

        /// <summary>Whether a client asked to cancel the operation</summary>
        public bool CancelRequested { get; }

        /// <summary>Whether the operation was canceled</summary>
        public bool Canceled { get; }

        /// <summary>The identifier of the item being processed</summary>
        public string ProgressItemId { get; }
    }
}
