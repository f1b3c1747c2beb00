/*
 * States a transfer moves through; Waiting also marks the pauses between retry attempts.
 */
namespace Torritix.Obviria.Transfer
{
    public enum TransferOperationStatus
    {
        Waiting,
        Transferring,
        Completed,
        Canceled,
        Failed,
    }
}
