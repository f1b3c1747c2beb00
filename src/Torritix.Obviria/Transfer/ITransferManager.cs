/*
 * Base contract for a disposable manager that lists its transfer operations.
 */
namespace Torritix.Obviria.Transfer
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    public interface ITransferManager : IDisposable
    {
        Task<IReadOnlyList<ITransferOperation>> GetOperationListAsync();
    }
}
