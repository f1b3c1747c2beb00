/*
 * Downloads remote files and unpacks downloaded archives. Download checks that the proxy or host
 * is reachable, then runs DownloadWithBITS, which polls a transfer-manager operation. For catalog
 * downloads only, it falls back to DownloadWithHttpWebRequest when that first path fails. The
 * extraction helpers run expand.exe, or run the downloaded package itself, as a child process and
 * wait for it to finish. The static baseDownloadLocation is shared state:
 * CheckBaseDownloadLocation writes it and CompareBaseDownloadLocation reads it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Obviria.Logger;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Obviria.ServiceShell.Proxy;
using Torritix.Obviria.Transfer;
using Torritix.Obviria.Execution;
using Interop = Torritix.Obviria.Interop;

namespace Torritix.Obviria.Update.Operations.Domain
{
    internal class RemoteFile
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(RemoteFile));

        /// <summary>
        ///     Use a 10s delay in between retries when downloading in the foreground so QA isn't stuck waiting for 10mins
        ///     when something is invalid and won't be downloadable.
        /// </summary>
        protected static uint ForegroundDownloadRetryDelay = 10;

        protected static uint BackgroundDownloadRetryDelay = 600;

        /// <summary>
        /// Passed to Task.Delay, so the value is in milliseconds; it sets how often the CAB
        /// extraction progress loop counts the files extracted so far.
        /// </summary>
        protected static readonly int FileExtractionProgressReportInterval = 5000; // 5 seconds

        /// <summary>
        /// These default ports are used by TestRemoteHost only when the URI carries no usable port
        /// or is a file URI.
        /// </summary>
        private const int HTTP_PORT = 80;
        private const int HTTPS_PORT = 443;
        private const int SMB_PORT = 445;
        private const int FTP_PORT = 21;

        private const string HTTPS = "HTTPS";
        /// <summary>
        /// GetDefaultProtocol returns this when the location is a non-empty local path rather than
        /// a URL.
        /// </summary>
        private const string FILE = "FILE";

        /// <summary>
        /// DownloadWithBITS uses one of these two values as NoProgressTimeout, chosen by its
        /// useLongTimeOut flag.
        /// </summary>
        protected const uint ShortJobTimeout = 30; // sec
        protected const uint LongJobTimeout = 3600; // sec.
        public const string DEFAULT_BASE_DOWNLOAD_LOCATION = "downloads.vendor.example";
        /// <summary>
        /// Mutable process-wide value; CheckBaseDownloadLocation replaces it or resets it to the
        /// default, and CompareBaseDownloadLocation tests it against the default.
        /// </summary>
        public static string baseDownloadLocation = DEFAULT_BASE_DOWNLOAD_LOCATION;
        /// <summary>
        /// Rebuilt from the Windows system directory on every access, so the call does not depend
        /// on PATH or the working directory.
        /// </summary>
        private static string ExpandExePath { get { return System.IO.Path.Combine(Environment.SystemDirectory, "expand.exe"); } }

        /// <summary>
        /// Returns true only when a transfer reports success. A non-catalog failure returns false,
        /// or rethrows if the transfer threw. A catalog download gets one retry through
        /// DownloadWithHttpWebRequest, both when the first path returns false and when it throws.
        /// </summary>
        public static bool Download(string appName, Uri remote, string local, ProxyInfo proxyInfo = null,
            CancellationToken? cancellationToken = null, bool useLongTimeOut = false, Action<IFileTransferOperation> interruptFunction = null, bool isCatalog = false)
        {
            // The proxy that is actually used can differ from the argument, because the selector
            // may replace or fill in proxyInfo for this URI.
            proxyInfo = ProxySelector.AutoSelectProxy(remote, proxyInfo);
            // A proxy that cannot be reached raises RemoteDownloadException here, before any
            // transfer starts.
            if (proxyInfo?.Address != null && !ServiceCfg.DisableProxyCheck)
                TestProxy(proxyInfo);
            // The target host is tested only when no proxy is in use, because with a proxy the
            // direct connection would not be made.
            if (proxyInfo?.Address == null && !string.IsNullOrEmpty(remote.Host) && !ServiceCfg.DisableHostCheck)
                TestRemoteHost(remote);

            var downloadStatus = false;
            // Records whether the fallback has already run, so the catch block can tell a fallback
            // failure from a first-path failure and report the right one.
            var isFallback = false;

            try
            {
                downloadStatus = DownloadWithBITS(appName, remote, local, proxyInfo, cancellationToken, useLongTimeOut, interruptFunction);


                if (downloadStatus == false)
                {
                    if (isCatalog == true)
                    {
                        _Logger.Info("BITSDownload Failed. Falling Back to HttpWebRequest Download.");
                        isFallback = true;
                        downloadStatus = DownloadWithHttpWebRequest(appName, remote, local, proxyInfo, cancellationToken);
                    }
                }
            }
            catch (Exception ex)
            {
                try
                {
                    // When the exception came from the fallback at the earlier call, isFallback is
                    // already true. The else branch then rethrows it into the inner catch, which
                    // logs it as the HttpWebRequest failure.
                    if (isCatalog == true && isFallback == false)
                    {
                        _Logger.Info("Error in BITS Download. Falling Back to HttpWebRequest Download.");
                        isFallback = true;
                        downloadStatus = DownloadWithHttpWebRequest(appName, remote, local, proxyInfo, cancellationToken);
                    }
                    else
                    {
                        throw ex;
                    }
                }
                catch (Exception fallbackException)
                {
                    // Chooses which exception to log and rethrow: the fallback's own error, or the
                    // original error from the first path.
                    if ( isFallback == true )
                    {
                        _Logger.Info("HttpWebRequest Download failed with the error: " + fallbackException.Message);
                        throw fallbackException;
                    }
                    else
                    {
                        _Logger.Info("BITS Download failed with the error: " + ex.Message);
                        throw ex;
                    }
                }
            
            }
            return downloadStatus;
        }

        /// <summary>
        /// Creates an operation from the app's transfer manager and sets its proxy and timeouts. It
        /// then polls once per second until the status is Completed, Failed or Canceled. It returns
        /// true only for Completed; errors are logged, not thrown.
        /// </summary>
        public static bool DownloadWithBITS(string appName, Uri remote, string local, ProxyInfo proxyInfo = null,
            CancellationToken? cancellationToken = null, bool useLongTimeOut = false, Action<IFileTransferOperation> interruptFunction = null)
        {
            // Result blocks until the operation is created. A fault during creation surfaces here
            // as an exception that Download catches.
            var fileTransferOperation = FileTransferManagerFactory.GetTransferManager(appName)
                                                        .CreateOperationAsync(remote, local, null).Result;

            if (proxyInfo?.Address != null)
            {
                fileTransferOperation.Proxy = new WebProxy(proxyInfo.Address);
                if (proxyInfo.Credential != null)
                {
                    // The proxy password is stored encrypted and is unprotected only to build the
                    // credential for this operation.
                    fileTransferOperation.Proxy.Credentials = new NetworkCredential(
                        proxyInfo.Credential.UserName,
                        Protection.ProtectionUtil.Unprotect(proxyInfo.Credential.EncryptedCredential),
                        proxyInfo.Credential.Domain);
                }
            }

            // The foreground delay is applied here whatever the caller, so retries on this path
            // are spaced 10 seconds apart.
            fileTransferOperation.MinimumRetryDelay = ForegroundDownloadRetryDelay;
            // For example, useLongTimeOut true gives 3600 seconds without progress before the
            // operation gives up; false gives 30.
            fileTransferOperation.NoProgressTimeout = useLongTimeOut ? LongJobTimeout : ShortJobTimeout;

            _Logger.Debug($"Downloading [{remote}] to [{local}]. NoProgressTimeout [{fileTransferOperation.NoProgressTimeout}] MinimumRetryDelay [{fileTransferOperation.MinimumRetryDelay}]");

            fileTransferOperation.Start();

            while (fileTransferOperation.TransferStatus != TransferOperationStatus.Completed &&
                   fileTransferOperation.TransferStatus != TransferOperationStatus.Failed &&
                   fileTransferOperation.TransferStatus != TransferOperationStatus.Canceled)
            {
                // Cancellation stops the operation and leaves the loop at once. The method then
                // returns false unless the status already reads Completed.
                if (cancellationToken.HasValue && cancellationToken.Value.IsCancellationRequested)
                {
                    fileTransferOperation.Cancel();
                    break;
                }

                // Called once per poll with the live operation, so the caller can inspect it or
                // act on it about every second.
                interruptFunction?.Invoke(fileTransferOperation);

                // The one-second sleep bounds how quickly cancellation and terminal states are
                // noticed.
                Thread.Sleep(1000);
            }

            // The operation's exception is only logged, so the caller sees a plain false with no
            // cause attached.
            if (fileTransferOperation.Exception != null)
            {
                _Logger.Error(fileTransferOperation.Exception.Message ?? "");
            }

            if (fileTransferOperation.TransferStatus == TransferOperationStatus.Completed)
            {
                _Logger.Info("Download complete.");
                return true;
            }

            _Logger.Info("Download incomplete.");
            return false;
        }

        /// <summary>
        /// Maps the HttpWebRequest manager's result to a bool: WebExceptionStatus.Success gives
        /// true, and every other status gives false.
        /// </summary>
        public static bool DownloadWithHttpWebRequest(string appName, Uri remote, string local, ProxyInfo proxyInfo = null,
            CancellationToken? cancellationToken = null)
        {
            var httpTransferManager = new HttpWebRequestFileTransferManager();
            var result = httpTransferManager.DownLoad(appName, remote, local, proxyInfo, cancellationToken, false, null);

            if( result == WebExceptionStatus.Success )
            {
                _Logger.Info("Download complete.");
                return true;
            }
            else
            {
                _Logger.Info("Download incomplete.");
                return false;
            }
        }

        /// <summary>
        /// Opens a TCP connection to the proxy host and port and closes it at once. Any failure
        /// becomes a RemoteDownloadException, and socket errors get their own message.
        /// </summary>
        private static void TestProxy(ProxyInfo proxyInfo)
        {
            try
            {
                using (new TcpClient(proxyInfo.Address.Host, proxyInfo.Address.Port))
                {
                    _Logger.Info($"The proxy specified [{proxyInfo.Address.ToString()}] is valid");
                }
            }
            catch (SocketException se)
            {
                throw new RemoteDownloadException(
                    $"Unable to reach the proxy specified [{proxyInfo.Address.ToString()}]",
                    se);
            }
            catch (Exception e)
            {
                throw new RemoteDownloadException(
                    $"The proxy specified [{proxyInfo.Address.ToString()}] is invalid",
                    e);
            }
        }

        /// <summary>
        /// Checks that the host accepts a TCP connection on the URI's port, or on a protocol
        /// default port. Failures are raised as RemoteDownloadException.
        /// </summary>
        public static void TestRemoteHost(Uri remoteUri)
        {
            var port = remoteUri.Port;

            // Uri.Port is -1 when the scheme has no default port. File URIs always go through the
            // protocol mapping, so only the mapped protocols get a default port.
            if (port <= 0 || remoteUri.IsFile)
            {
                switch(Torritix.Obviria.Transfer.ProtocolMapper.GetProtocolType(remoteUri))
                {
                    case ProtocolMapper.ProtocolType.HTTP:
                        port = HTTP_PORT;
                        break;
                    case ProtocolMapper.ProtocolType.HTTPS:
                        port = HTTPS_PORT;
                        break;
                    case ProtocolMapper.ProtocolType.SMB:
                        port = SMB_PORT;
                        break;
                    case ProtocolMapper.ProtocolType.FTP:
                        port = FTP_PORT;
                        break;
                    // Protocols without a default port here skip the reachability test entirely.
                    default:
                        // probably file, no need to test
                        return;
                }
            }

            try
            {
                // Only the connect step matters: the client is disposed right away and no data is
                // exchanged.
                using (new TcpClient(remoteUri.Host, port))
                {
                    _Logger.Debug($"The remote URI [{remoteUri.ToString()}] specified is valid");
                }
            }
            catch (SocketException se)
            {
                throw new RemoteDownloadException($"Communication with the remote host {remoteUri.Host}:{port} failed, maybe there is no network", se);
            }
            catch (Exception e)
            {
                throw new RemoteDownloadException($"The remote URI specified [{remoteUri.ToString()}] is invalid - {e.Message}", e);
            }
        }

        /// <summary>
        /// Extracts every file from a CAB with expand.exe and blocks until it finishes. When a
        /// progress callback is given, it first lists the CAB with expand -d to learn the file
        /// count. A background task then reports extracted/total on a timer until the extraction
        /// sets isFileTransferComplete.
        /// </summary>
        public static bool ExtractAllFilesFromCab(string sourceCabFilePath, string targetDirectory, Action<float> progress = null)
        {
            _Logger.Debug($"Extracting [{sourceCabFilePath}] to [{targetDirectory}]");

            //Create directory if it doesn't exist
            if (!Directory.Exists(targetDirectory))
            {
                Directory.CreateDirectory(targetDirectory);
            }

            // Captured by the progress task as its stop signal; both the success and exception
            // paths below set it to true.
            bool isFileTransferComplete = false;

            if (progress != null)
            {
                try
                {
                    // -1 means the total is unknown; progress is then never reported, though
                    // extraction still runs.
                    int allcount = -1;
                    string expandCheckArguments = $"-d \"{sourceCabFilePath}\"";
                    IExecutionOperation expandCheck = ExecutionFactory.CreateExecution(ExpandExePath, expandCheckArguments, doHideWindow: true, redirectOutput: true, runningPath: null);
                    if (expandCheck.StartAsync().Result == ExecutionStatus.Complete)
                    {
                        allcount = GetExpandedFileCount(expandCheck.StandardExecutionOutput, sourceCabFilePath);
                        _Logger.Debug(String.Format("All Count {0}", allcount));
                    }

                    if (allcount != -1)
                    {
                        // Started without being awaited; its only exit is isFileTransferComplete
                        // becoming true.
                        Task.Run(async () =>
                        {
                            while (!isFileTransferComplete)
                            {
                                try
                                {
                                    // Counts every file under targetDirectory recursively. For
                                    // example, 30 files found out of 120 reports 0.25.
                                    int extractedcount = Directory.GetFiles(targetDirectory, "*", SearchOption.AllDirectories).Count();
                                    progress?.Invoke((float)extractedcount / (float)allcount);
                                }
                                catch (Exception e)
                                {
                                    _Logger.Warn("Unhandled exception while reporting progress", e);
                                }
                                await Task.Delay(FileExtractionProgressReportInterval).ConfigureAwait(false);
                            }
                        });
                    }
                }
                catch (Exception e)
                {
                    _Logger.Error(e.ToString(), e);
                }
            }

            try
            {
                // -r keeps the archive's file names and -f:* selects every file; the CAB path and
                // target directory are quoted so paths with spaces work.
                var arguments = $"-r -f:* \"{sourceCabFilePath}\" \"{targetDirectory}\"";
                var status = ExecutionFactory.CreateExecution(ExpandExePath, arguments,
                    doHideWindow: true, redirectOutput: true, runningPath: null).StartAsync().Result;
                // Set only after Result returns, so the progress loop keeps polling for the whole
                // extraction.
                isFileTransferComplete = true;
                return status == ExecutionStatus.Complete;
            }
            catch (Exception ex)
            {
                _Logger.Error(ex.ToString(), ex);
                isFileTransferComplete = true;
                return false;
            }
        }

        /// <summary>
        /// Extracts a DUP package by running the package itself with silent-extract arguments. The
        /// result is true when that process completes.
        /// </summary>
        public static bool ExtractAllFilesFromDup(string sourceDupFilePath, string targetDirectory, Action<float> progress = null)
        {
            _Logger.Debug($"Extracting [{sourceDupFilePath}] to [{targetDirectory}]");

            //Create directory if it doesn't exist
            if (!Directory.Exists(targetDirectory))
            {
                Directory.CreateDirectory(targetDirectory);
            }
            try
            {
                var arguments = $"/s /e=\"{targetDirectory}\"";
                return ExecutionFactory.CreateExecution(sourceDupFilePath, arguments, doHideWindow: true, redirectOutput: true, runningPath: null).StartAsync().Result == ExecutionStatus.Complete; //Synchronous
            }
            catch (Exception ex)
            {
                _Logger.Error(ex.ToString(), ex);
                return false;
            }
        }

        /// <summary>
        /// Extracts one file, chosen by targetFilePath's file name, into its directory. It succeeds
        /// only if expand completes and the file then exists. On success it stamps the file's
        /// last-write time with the extraction start time.
        /// </summary>
        public static bool ExtractSingleFileFromCab(string sourceCabFilePath, string targetFilePath)
        {
            _Logger.Debug($"Extracting [{sourceCabFilePath}] to [{targetFilePath}]");

            string targetDirectory = Path.GetDirectoryName(targetFilePath);

            //Create directory if it doesn't exist
            if (!Directory.Exists(targetDirectory))
            {
                Directory.CreateDirectory(targetDirectory);
            }

            try
            {
                var fileName = Path.GetFileName(targetFilePath);
                var arguments = $"-r -f:\"{fileName}\" \"{sourceCabFilePath}\" \"{targetDirectory}\"";
                var execution = ExecutionFactory.CreateExecution(ExpandExePath, arguments, doHideWindow: true,
                    redirectOutput: true, runningPath: null, shouldIncludeAdminParams: true, shouldWaitForOutputBufferEOF: false);
                // Taken before Start, so both the logged duration and the stamped last-write time
                // refer to when extraction began.
                DateTime fileStartDate = DateTime.Now;
                if (execution.Start() != ExecutionStatus.Complete ||
                    !File.Exists(targetFilePath))
                {
                    _Logger.Debug($"Extraction failed.");
                    return false;
                }
                _Logger.Debug($"Extraction duration: {DateTime.Now - fileStartDate}");
                File.SetLastWriteTime(targetFilePath, fileStartDate);
                return true;
            }
            catch (Exception e)
            {
                _Logger.Error(e.Message, e);
                return false;
            }
        }

        /// <summary>
        /// Starts from the configured download protocol, and returns FILE when a non-empty location
        /// is not a URL. For example, a local folder path gives FILE, while an http URL or a null
        /// location keeps the configured value.
        /// </summary>
        public static String GetDefaultProtocol(String location = null)
        {
            var protocol = (string)ServiceCfg.DownloadProtocol;

            if (!String.IsNullOrEmpty(location)
                && !Interop.Shell.PathIsURL(location))
                protocol = FILE;

                _Logger.Info($"Using default protocol: {protocol}"); 

            return protocol;
        }

        /// <summary>
        /// Reads the file count from expand -d output. The first line containing "files total." is
        /// used, with its leading token parsed; for example, "12 files total." gives 12. Otherwise
        /// it counts lines that start with "&lt;cabFile&gt;: ", ignoring case. It returns -1 only
        /// for empty output.
        /// </summary>
        private static int GetExpandedFileCount(string standardExecutionOutput, string cabFile)
        {
            int count = -1;
            if (string.IsNullOrEmpty(standardExecutionOutput))
            {
                return count;
            }

            var lines = standardExecutionOutput.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);

            if (standardExecutionOutput.Contains("files total."))
            {
                if (int.TryParse(lines.First(o => o.Contains("files total.")).Split(' ')[0], out count))
                {
                    return count;
                }
            }

            // lineCount can never be negative, so past this point the result is the number of
            // matching lines, which can be 0.
            var lineHeader = cabFile + ": ";
            int lineCount = lines.Count(o => o.StartsWith(lineHeader, StringComparison.InvariantCultureIgnoreCase));
            if (lineCount >= 0)
            {
                count = lineCount;
            }
            return count;
        }

        public static bool IsValidUri(String path)
        {
            bool isAbsoluteUri;
            Uri uriResult;
            bool result;
            _Logger.Info("Checking URI validity.");
            isAbsoluteUri = Uri.TryCreate(path, UriKind.Absolute, out uriResult);

            var scheme = uriResult?.Scheme;
            bool isKnownSchema = (scheme == Uri.UriSchemeFtp) || (scheme == Uri.UriSchemeHttp) || (scheme == Uri.UriSchemeHttps);

            result = isAbsoluteUri && isKnownSchema;

            _Logger.Info($"{path} is URI: {isAbsoluteUri} and is schema " +
                 $"supported: {isKnownSchema}.");

            return result;
        }
        /// <summary>
        /// Checks whether the passed BaseDownloadLocation is a valid FQDN
        /// </summary>
        public static void CheckBaseDownloadLocation(String baseDownloadLocationByAPI)
        {
            if (baseDownloadLocationByAPI != null)
            {
                _Logger.Debug("Current downloadLocation value :" + baseDownloadLocation);
                _Logger.Debug("downloadLocation provided by API :" + baseDownloadLocationByAPI);
                if (Uri.CheckHostName(baseDownloadLocationByAPI).Equals(UriHostNameType.Dns))
                {
                    if (!baseDownloadLocation.Equals(baseDownloadLocationByAPI))
                    {
                        _Logger.Debug("downloadLocation set to :" + baseDownloadLocationByAPI);
                        baseDownloadLocation = baseDownloadLocationByAPI;
                    }
                    else
                    {
                        _Logger.Debug("downloadLocation set to :" + baseDownloadLocation);
                    }
                }
                else
                {
                    _Logger.Debug("download location passed by API is not a FQDN. Setting back to default");
                    baseDownloadLocation = DEFAULT_BASE_DOWNLOAD_LOCATION;
                }

            }
            else
            {
                _Logger.Debug("download location passed by API is null. BASE_DOWNLOAD_LOCATION set to " + baseDownloadLocation);
            }
        }


        /// <summary>
        /// Ordinal, case-sensitive comparison: a location that differs from the default only in
        /// letter case counts as non-default.
        /// </summary>
        public static bool CompareBaseDownloadLocation()
        {
            return baseDownloadLocation.Equals(DEFAULT_BASE_DOWNLOAD_LOCATION);
        }
    }
}
