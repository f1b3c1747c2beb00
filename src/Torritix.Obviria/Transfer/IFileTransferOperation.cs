/*
 * Adds file-specific details to a transfer operation: source, target, byte counts, and an optional
 * credential and proxy.
 */
namespace Torritix.Obviria.Transfer
{
    using System;
    using System.Net;

    public interface IFileTransferOperation : ITransferOperation
    {
        Uri RemoteUri { get; }
        string LocalPathName { get; }
        long TotalBytesToTransfer { get; }
        long BytesTransferred { get; }
        NetworkCredential ServerCredential { get; set; }
        WebProxy Proxy { get; set; }
    }
}
