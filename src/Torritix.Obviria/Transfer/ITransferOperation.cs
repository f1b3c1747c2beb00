/*
 * Common contract for a startable, cancellable transfer that exposes its status, failure exception
 * and retry timing settings.
 */
namespace Torritix.Obviria.Transfer
{
    using System;

    public interface ITransferOperation
    {
        Guid Guid { get; }
        void Start();
        void Cancel();
        TransferOperationStatus TransferStatus { get; }
        Exception Exception { get; }
        uint MinimumRetryDelay { get; set; }
        uint NoProgressTimeout { get; set; }
    }
}
