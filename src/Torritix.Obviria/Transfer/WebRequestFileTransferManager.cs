/*
 * Creates, tracks and cancels file transfer operations for one appID. CreateOperationAsync picks
 * the operation type from the uri scheme on a thread-pool task, wires the operation's
 * ProgressChanged event to the caller's IProgress, and adds it to a shared list under
 * _operationsLock. The operation is returned unstarted, so the caller must call Start. Dispose
 * cancels every listed operation.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Torritix.Obviria.Transfer
{
    internal class WebRequestFileTransferManager : IFileTransferManager
    {
        /// <summary>
        /// Holds every operation this manager has created; callers see it only through
        /// GetOperationListAsync.
        /// </summary>
        List<IFileTransferOperation> _webReqOperations;
        private string _appID;

        /// <summary>
        /// Adds the file transfer operation to the file transfer operation list.
        /// </summary>
        /// <param name="op">Adds the fileTransferOperation.</param>
        private void addOperation(IFileTransferOperation op)
        {
            lock (_operationsLock)
            {
                _webReqOperations.Add(op);
            }
        }

        private Object _operationsLock = new Object();

        public WebRequestFileTransferManager(string appID)
        {
            _webReqOperations = new List<IFileTransferOperation>();
            _appID = appID;
        }

        public Task<IReadOnlyList<ITransferOperation>> GetOperationListAsync()
        {
            // AsReadOnly wraps the live list rather than copying it, so operations added later
            // also appear in a list that was already returned.
            return Task.FromResult<IReadOnlyList<ITransferOperation>>(_webReqOperations.AsReadOnly());
        }

        public Task<IFileTransferOperation> CreateOperationAsync(Uri remoteUri, string localPathName, IProgress<IFileTransferOperation> progress)
        {
            return Task<IFileTransferOperation>.Factory.StartNew(() =>
            {
                var protocolType = ProtocolMapper.GetProtocolType(remoteUri);
                try
                {
                    WebRequestFileTransferOperation webOp;
                    if (protocolType == ProtocolMapper.ProtocolType.FTP)
                    {
                        webOp = new FTPFileTransferOperation(remoteUri, localPathName, _appID);
                    }
                    else if (protocolType == ProtocolMapper.ProtocolType.SMB)
                    {
                        webOp = new SMBFileTransferOperation(remoteUri, localPathName, _appID);
                    }
                    else
                    {
                        // HTTP, HTTPS and unknown schemes are rejected; the exception faults the
                        // returned task rather than being thrown by this call.
                        throw new NotImplementedException("Invalid protocol: " + remoteUri.Scheme +
                            ", WEB-FTM-01");
                    }

                    // The handler reports the operation object itself, so progress listeners read
                    // bytes and status from it rather than from the event argument.
                    webOp.ProgressChanged += (object sender, TransferOperationStatus status) =>
                    {
                        if (progress != null)
                        {
                            progress.Report(webOp);
                        }
                    };

                    addOperation(webOp);
                    return webOp;
                }
                catch (Exception)
                {
                    throw;
                }
            });
        }

        /// <summary>
        /// Cancels all the operations in the list.
        /// </summary>
        public void Dispose()
        {
            foreach (var webOp in _webReqOperations)
            {
                webOp.Cancel();
            }
        }
    }
}
