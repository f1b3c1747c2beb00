namespace Torritix.Obviria.Transfer
{
    using System;
    using Torritix.Obviria.Update;
    using System.Net;
    using System.Threading;

    /// <summary>
    /// Http manager interface to hold abstract methods.
    /// Http Manager responsible for managing file downloads. like download, pause, resume and cancel.
    /// </summary>
    public interface IHttpWebRequestFileTransferManager
    {
        /// <summary>
        /// Method to download file from remote URL to local and to notify the caller if any progress present
        /// </summary>
        /// <param name="appName">Custom name which triggered this method.</param>
        /// <param name="remote">Uri object holds the remote file url.</param>
        /// <param name="local">Output location along with output file name.</param>
        /// <param name="proxyInfo">Proxy Info to support the edge case.</param>
        /// <param name="cancellationToken">Token source to cancel download at any time.</param>
        /// <param name="useLongTimeOut">Boolish to allow long timeout for http request</param>
        /// <param name="interruptFunction">Interrupt Function called by the Manager to be able to pause and resume - based on the events that came in the main service thread</param>
        /// <returns>HttpRequest download status.</returns>
        WebExceptionStatus DownLoad(string appName, Uri remote, string local, ProxyInfo proxyInfo = null, CancellationToken? cancellationToken = null, bool useLongTimeOut = false, Action<IFileTransferOperation> interruptFunction = null);
    }
}
