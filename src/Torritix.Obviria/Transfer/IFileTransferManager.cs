/*
 * Contract for a manager that creates file transfer operations and reports their progress through
 * IProgress.
 */
namespace Torritix.Obviria.Transfer
{
    using System;
    using System.Threading.Tasks;

    public interface IFileTransferManager : ITransferManager, IDisposable
    {
        Task<IFileTransferOperation> CreateOperationAsync(Uri remoteUri, string localPathName, IProgress<IFileTransferOperation> progress);
    }
}
