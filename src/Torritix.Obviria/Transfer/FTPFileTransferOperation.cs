/*
 * Downloads a file over FTP on top of WebRequestFileTransferOperation, sharing one keep-alive
 * connection group per appID. Before opening the download stream it learns the total size, from a
 * separate GetFileSize request when no proxy is set or from the download response's ContentLength
 * when one is, and it starts the download at BytesTransferred. Cancel also aborts a pending size
 * request.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace Torritix.Obviria.Transfer
{
    internal class FTPFileTransferOperation : WebRequestFileTransferOperation
    {
        private const int DEFAULT_READWRITE_TIMEOUT = 30000;
        private const string CONNECTION_GROUP_FORMAT = "{0}.{1}";

        FtpWebRequest reqFileSize;
        string _connectionGroup;

        public FTPFileTransferOperation(Uri remoteUri, string localPathName, string appID)
         : base(remoteUri, localPathName, appID)
        {
            // Only the ftp scheme is accepted; any other scheme throws at construction.
            if (remoteUri.Scheme != Uri.UriSchemeFtp)
            {
                throw new ArgumentException(@"Invalid uri parameter! FTP-FTO-01");
            }

            // Requests with the same ConnectionGroupName share connections, so operations with the
            // same appID can reuse an open FTP session.
            _connectionGroup = string.Format(CONNECTION_GROUP_FORMAT, Literals.ASIMOV_LITERAL, appID);
        }

        public override void Cancel()
        {
            base.Cancel();
            if (reqFileSize != null)
            {
                reqFileSize.Abort();
            }
        }

        protected override WebRequest CreateRequest()
        {
            WebRequest req = base.CreateRequest();
            FtpWebRequest ftpReq = req as FtpWebRequest;
            if (ftpReq != null)
            {
                ftpReq.ConnectionGroupName = _connectionGroup;
                ftpReq.KeepAlive = true;
                return req;
            }
            else
            {
                // A non-FTP request yields null, which getFileSizeAsync turns into -1.
                Debug.WriteLine("ERROR: CreateRequest - FTP - started with non-FTP request? [FTP-FTO-02 ; {0}", req.ToString());
                return null;
            }
        }

        protected async override Task<Stream> OpenResponseStreamAsync()
        {
            // The size query is made only without a proxy; with a proxy the size is taken from the
            // response further down.
            if (Proxy == null)
            {
                var bytes = await this.getFileSizeAsync().ConfigureAwait(false);
                this.TotalBytesToTransfer = bytes;

                // A negative size, including the -1 from getFileSizeAsync, marks the operation
                // Failed and returns a null stream.
                if (this.TotalBytesToTransfer < 0)
                {
                    this.TransferStatus = TransferOperationStatus.Failed;
                    return null;
                }
            }

            var ftpReq = this._request as FtpWebRequest;

            if (ftpReq != null)
            {
                this._request.Method = WebRequestMethods.Ftp.DownloadFile;
                ftpReq.ReadWriteTimeout = DEFAULT_READWRITE_TIMEOUT;
                // Starting at the bytes already received lets a resumed transfer continue rather
                // than restart; ReadWriteTimeout is 30,000 ms.
                ftpReq.ContentOffset = this.BytesTransferred;
            }
            else
            {
                this.TransferStatus = TransferOperationStatus.Failed;

                return null;
            }

            var resp = await ftpReq.GetResponseAsync().ConfigureAwait(false) as FtpWebResponse;

            if (resp == null)
            {
                this.TransferStatus = TransferOperationStatus.Failed;

                return null;
            }

            if (Proxy != null)
            {
                this.TotalBytesToTransfer = resp.ContentLength;
            }

            return resp.GetResponseStream();
        }

        private async Task<long> getFileSizeAsync()
        {
            // Kept in a field so Cancel can abort it while pending; the response is closed right
            // after ContentLength is read.
            this.reqFileSize = this.CreateRequest() as FtpWebRequest;
            if (this.reqFileSize == null)
            {
                return -1;
            }

            this.reqFileSize.Method = WebRequestMethods.Ftp.GetFileSize;
            var fileSizeResp = await this.reqFileSize.GetResponseAsync().ConfigureAwait(false);
            var size = fileSizeResp.ContentLength;
            fileSizeResp.Close();

            return size;
        }
    }
}
