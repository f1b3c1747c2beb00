/*
 * Routes transfer requests by URI scheme: HTTP and HTTPS go to a BITS-backed manager, SMB and FTP
 * to a web-request manager, and the merged operation list puts BITS operations first. Before
 * routing, the local path is made absolute and its parent folder is created. The constructor
 * validates the appID and initializes the BITS manager at once, which cancels matching leftover
 * jobs and starts status polling.
 */
using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.Update;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Torritix.Obviria.Transfer
{
    internal class FileTransferManager : IFileTransferManager
    {
   		private BITSFileTransferManager _bitsManagers;
		private WebRequestFileTransferManager _webRequestManager;

        public FileTransferManager(string appID)
        {
            if(string.IsNullOrEmpty(appID))
            {
                throw new System.ArgumentException("Invalid argument.");
            }

			_bitsManagers = new BITSFileTransferManager(appID);
			// Initialize must run before use; it cancels this appID's leftover BITS jobs and
			// starts the one-second status timer.
			_bitsManagers.Initialize();	
			_webRequestManager = new WebRequestFileTransferManager(appID);
        }

        /// <summary>
        /// Null URIs and empty paths throw ArgumentException, and a missing parent folder is
        /// created. GetDirectoryName returns null for a root path, in which case nothing is
        /// created.
        /// </summary>
        void CheckBeforeOperationCreation(Uri remoteUri, string localPathName)
        {
            if (remoteUri == null)
            {
                throw new System.ArgumentException("The remote URI cannot be null");
            }

            if (String.IsNullOrEmpty(localPathName))
            {
                throw new System.ArgumentException("The local path cannot be empty");
            }

            var filePath = System.IO.Path.GetDirectoryName(localPathName);
            if (!System.IO.Directory.Exists(filePath) && filePath != null)
            {
                System.IO.Directory.CreateDirectory(filePath);
            }
        }


        /// <summary>
        /// Paths are compared case-insensitively via ToLower. Returns true only when an operation
        /// for the same file is still Waiting or Transferring; completed, failed or cancelled ones
        /// do not count.
        /// </summary>
        bool CheckDuplicateOperation(string localPathName)
        {
            var sameFileOperations = GetOperationListAsync().Result.Where(op =>
            {
                var fileOperation = op as IFileTransferOperation;
                return fileOperation != null ? fileOperation.LocalPathName.ToLower() == localPathName.ToLower() : false;
            });
            if (sameFileOperations.Count() > 0)
            {
                foreach (var t in sameFileOperations)
                {
                    if (t.TransferStatus == TransferOperationStatus.Transferring || t.TransferStatus == TransferOperationStatus.Waiting)
                    {
                        return true ;
                    }
                }
            }
            return false ;
        }
        public Task<IFileTransferOperation> CreateOperationAsync(Uri objRemoteUri, string strLocalPathName, IProgress<IFileTransferOperation> objProgress)
        {
            //resolve absolute paths
            string fullLocalPathName = Path.GetFullPath(strLocalPathName);

            // The path was resolved against the current directory first, so validation and the
            // chosen manager both get an absolute path.
            CheckBeforeOperationCreation(objRemoteUri, fullLocalPathName);

            switch (ProtocolMapper.GetProtocolType(objRemoteUri))
            {
                case ProtocolMapper.ProtocolType.HTTP:
                case ProtocolMapper.ProtocolType.HTTPS:
                    return _bitsManagers.CreateOperationAsync(objRemoteUri, fullLocalPathName, objProgress);
                case ProtocolMapper.ProtocolType.SMB:
                case ProtocolMapper.ProtocolType.FTP:
                    return _webRequestManager.CreateOperationAsync(objRemoteUri, fullLocalPathName, objProgress);
                case ProtocolMapper.ProtocolType.UNKNOWN:
                default:
                    // Unrecognized schemes throw NotImplementedException.
                    throw new System.NotImplementedException("Invalid schema");
            }

        }

        //Merging two lists (List of Bits jobs and a list of web requests) to single list
        public async Task<IReadOnlyList<ITransferOperation>> GetOperationListAsync()
        {
            // A new list is built on each call; BITS operations come first, newest first among
            // them.
            var returnList = new List<ITransferOperation>();
            var bitsOperations = await _bitsManagers.GetOperationListAsync();
            returnList.AddRange(bitsOperations);
            var webRequestOperations = await _webRequestManager.GetOperationListAsync();
            returnList.AddRange(webRequestOperations); 
            return returnList;
        }

        #region Dispose Methos

        /// <summary>
        /// Exceptions from either disposal are swallowed.
        /// </summary>
        public void Dispose()
        {
            try
            {
                _bitsManagers.Dispose();
                _webRequestManager.Dispose();
            }
            catch (Exception)
            {
                //ignore if the dispose method fails
            }
        }
        #endregion

    }
}
