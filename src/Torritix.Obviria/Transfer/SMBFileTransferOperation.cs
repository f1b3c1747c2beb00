/*
 * Reads a file-scheme uri, covering local paths and network shares, through FileWebRequest, so the
 * base download loop can copy it like any other response stream.
 */
namespace Torritix.Obviria.Transfer
{
    using System;
    using System.IO;
    using System.Net;
    using System.Threading.Tasks;

    /// <summary>
    /// File transfer operation for file and SMB share uris.
    /// </summary>
    internal class SMBFileTransferOperation : WebRequestFileTransferOperation
    {
        public SMBFileTransferOperation(Uri remoteUri, string localPathName, string appID)
            : base(remoteUri, localPathName, appID)
        {
            // Checked after the base constructor has already run, so an invalid uri throws only
            // after the temp path has been computed.
            if (remoteUri.Scheme != Uri.UriSchemeFile)
            {
                throw new ArgumentException("Invalid uri parameter! SMB-FTO-01");
            }
        }

        protected async override Task<Stream> OpenResponseStreamAsync()
        {
            FileWebRequest webRequest = _request as FileWebRequest;
            if (webRequest != null)
            {
                _request.Method = "GET";
            }
            else
            {
                TransferStatus = TransferOperationStatus.Failed;
                return null;
            }

            var response = await webRequest.GetResponseAsync().ConfigureAwait(false);
            if (response == null)
            {
                TransferStatus = TransferOperationStatus.Failed;
                return null;
            }

            // The base class compares BytesTransferred with this value to decide whether the copy
            // completed.
            TotalBytesToTransfer = response.ContentLength;

            return response.GetResponseStream();
        }
    }
}
