// Stand-in for a job of the BITS service itself (the object behind IBackgroundCopyJob): it keeps the job list,
// the job's state, files, settings and credentials, and transfers the files on a background thread, over HTTP(S)
// with HttpWebRequest and from file URLs or UNC paths with FileStream, into a temporary file beside the target
// that Complete renames. It goes through the states BITS reports: Suspended, Queued, Connecting, Transferring,
// TransientError (retried after MinimumRetryDelay), Error (a permanent error, or NoProgressTimeout passed without
// progress), Transferred, Acknowledged, Cancelled. An interrupted HTTP transfer resumes with a Range request.
// Every resumed job transfers at once, as BITS does with ForeGround jobs (the only priority the callers set).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace SharpBits.Base
{
    internal sealed class BackgroundCopyJob
    {
        private const int BufferSize = 64 * 1024;
        private const uint DefaultMinimumRetryDelay = 600;
        private const uint DefaultNoProgressTimeout = 1209600;
        private const int HttpErrorBase = unchecked((int)0x80190000);
        private const int InvalidStateError = unchecked((int)0x80200002);
        private const int EmptyJobError = unchecked((int)0x80200003);

        /// <summary>
        /// Jobs live only in this process's memory and are lost when it exits, unlike BITS, whose
        /// service keeps a job across restarts of the application and of the machine until the job
        /// is completed or cancelled.
        /// </summary>
        private static readonly List<BackgroundCopyJob> Jobs = new List<BackgroundCopyJob>();
        private static readonly Random TempNameRandom = new Random();

        private readonly object _lock = new object();
        private readonly List<FileEntry> _files = new List<FileEntry>();
        private readonly List<BitsManager> _managers = new List<BitsManager>();
        private readonly Dictionary<Tuple<AuthenticationTarget, AuthenticationScheme>, BitsCredentials> _credentials =
            new Dictionary<Tuple<AuthenticationTarget, AuthenticationScheme>, BitsCredentials>();
        private readonly ManualResetEvent _cancelled = new ManualResetEvent(false);

        private JobState _state = JobState.Suspended;
        private Thread _worker;
        private WebRequest _request;
        private DateTime _lastProgress;
        private string _customHeaders;
        private uint _minimumRetryDelay = DefaultMinimumRetryDelay;
        private uint _noProgressTimeout = DefaultNoProgressTimeout;
        private ProxySettings _proxySettings;
        private Task _notifications = Task.FromResult(0);

        private BackgroundCopyJob(string displayName)
        {
            JobId = Guid.NewGuid();
            DisplayName = displayName;
            Priority = JobPriority.Normal;
        }

        internal Guid JobId { get; }

        internal string DisplayName { get; }

        internal JobPriority Priority { get; set; }

        internal string CustomHeaders
        {
            get { lock (_lock) return _customHeaders; }
            set { lock (_lock) _customHeaders = value; }
        }

        internal uint MinimumRetryDelay
        {
            get { lock (_lock) return _minimumRetryDelay; }
            set { lock (_lock) _minimumRetryDelay = value; }
        }

        internal uint NoProgressTimeout
        {
            get { lock (_lock) return _noProgressTimeout; }
            set { lock (_lock) _noProgressTimeout = value; }
        }

        internal ProxySettings ProxySettings
        {
            get { lock (_lock) return _proxySettings; }
            set { lock (_lock) _proxySettings = value; }
        }

        internal JobState State
        {
            get { lock (_lock) return _state; }
        }

        internal JobProgress Progress
        {
            get
            {
                lock (_lock)
                {
                    var total = _files.Any(f => f.BytesTotal < 0) ? ulong.MaxValue : (ulong)_files.Sum(f => f.BytesTotal);
                    return new JobProgress(total, (ulong)_files.Sum(f => f.BytesTransferred));
                }
            }
        }

        internal static BackgroundCopyJob Create(string displayName)
        {
            var job = new BackgroundCopyJob(displayName);
            lock (Jobs)
            {
                Jobs.Add(job);
            }

            return job;
        }

        internal static List<BackgroundCopyJob> All()
        {
            lock (Jobs)
            {
                return Jobs.ToList();
            }
        }

        internal void AddNotification(BitsManager manager)
        {
            lock (_lock)
            {
                if (!_managers.Contains(manager))
                {
                    _managers.Add(manager);
                }
            }
        }

        internal void AddFile(string remoteName, string localName)
        {
            Uri remote;
            if (!Uri.TryCreate(remoteName, UriKind.Absolute, out remote) ||
                (remote.Scheme != Uri.UriSchemeHttp && remote.Scheme != Uri.UriSchemeHttps && !remote.IsFile))
            {
                throw new ArgumentException("The remote name is not an http, https or file URL: " + remoteName, nameof(remoteName));
            }

            if (string.IsNullOrEmpty(localName) || !Path.IsPathRooted(localName))
            {
                throw new ArgumentException("The local name is not an absolute path: " + localName, nameof(localName));
            }

            lock (_lock)
            {
                ThrowIfFinal();
                var directory = Path.GetDirectoryName(Path.GetFullPath(localName));
                string temp;
                lock (TempNameRandom)
                {
                    temp = Path.Combine(directory, "BIT" + TempNameRandom.Next(0x10000).ToString("X4") + ".tmp");
                }

                _files.Add(new FileEntry(remoteName, remote, localName, temp));
            }
        }

        internal BitsFiles EnumFiles()
        {
            lock (_lock)
            {
                var files = new BitsFiles();
                files.AddRange(_files.Select(f => new BitsFile(f.RemoteName, f.LocalName)));
                return files;
            }
        }

        internal void AddCredentials(BitsCredentials credentials)
        {
            lock (_lock)
            {
                ThrowIfFinal();
                _credentials[Tuple.Create(credentials.AuthenticationTarget, credentials.AuthenticationScheme)] = credentials;
            }
        }

        internal void Resume()
        {
            lock (_lock)
            {
                ThrowIfFinal();
                if (_files.Count == 0)
                {
                    throw new COMException("The job has no files (BG_E_EMPTY).", EmptyJobError);
                }

                if (_worker != null || _state == JobState.Transferred)
                {
                    return;
                }

                _state = JobState.Queued;
                _lastProgress = DateTime.UtcNow;
                // The transfer runs on a background thread of this process and stops when the
                // process exits, whereas BITS goes on transferring in its own service after the
                // application that resumed the job has ended.
                _worker = new Thread(Run) { IsBackground = true, Name = "BITS " + DisplayName };
                _worker.Start();
            }

            Notify(m => m.NotifyModified(this));
        }

        internal void Cancel()
        {
            WebRequest request;
            bool running;
            lock (_lock)
            {
                ThrowIfFinal();
                _state = JobState.Cancelled;
                _cancelled.Set();
                request = _request;
                running = _worker != null;
            }

            Remove();
            request?.Abort();
            if (!running)
            {
                DeleteTemporaryFiles();
            }

            Notify(m => m.NotifyRemoved(this));
        }

        internal void Complete()
        {
            lock (_lock)
            {
                if (_state != JobState.Transferred)
                {
                    throw new COMException("The job is not transferred (BG_E_INVALID_STATE).", InvalidStateError);
                }

                foreach (var file in _files)
                {
                    if (File.Exists(file.LocalName))
                    {
                        File.Delete(file.LocalName);
                    }

                    File.Move(file.TempName, file.LocalName);
                }

                _state = JobState.Acknowledged;
            }

            Remove();
            Notify(m => m.NotifyRemoved(this));
        }

        private void ThrowIfFinal()
        {
            if (_state == JobState.Cancelled || _state == JobState.Acknowledged)
            {
                throw new COMException("The job is cancelled or completed (BG_E_INVALID_STATE).", InvalidStateError);
            }
        }

        private void Remove()
        {
            lock (Jobs)
            {
                Jobs.Remove(this);
            }
        }

        /// <summary>
        /// Queues a notification to every manager that wrapped the job. As BITS calls back on threads of its own,
        /// notifications arrive in order but never inside the caller's own call (e.g. Complete).
        /// </summary>
        private void Notify(Action<BitsManager> notification)
        {
            lock (_lock)
            {
                var managers = _managers.ToList();
                _notifications = _notifications.ContinueWith(_ => managers.ForEach(notification), TaskScheduler.Default);
            }
        }

        /// <summary>
        /// Sets the state unless the job was cancelled meanwhile; returns whether it changed.
        /// </summary>
        private bool SetState(JobState state)
        {
            lock (_lock)
            {
                if (_state == JobState.Cancelled || _state == state)
                {
                    return false;
                }

                _state = state;
            }

            Notify(m => m.NotifyModified(this));
            return true;
        }

        private void Run()
        {
            while (true)
            {
                FileEntry file;
                lock (_lock)
                {
                    if (_state == JobState.Cancelled)
                    {
                        break;
                    }

                    file = _files.FirstOrDefault(f => !f.Done);
                    if (file == null)
                    {
                        _state = JobState.Transferred;
                        _worker = null;
                    }
                }

                if (file == null)
                {
                    Notify(m => m.NotifyTransferred(this));
                    return;
                }

                try
                {
                    SetState(JobState.Connecting);
                    Transfer(file);
                }
                catch (Exception ex)
                {
                    if (_cancelled.WaitOne(0))
                    {
                        break;
                    }

                    bool transient;
                    var error = ToError(ex, out transient);
                    if (transient && WaitToRetry())
                    {
                        continue;
                    }

                    if (_cancelled.WaitOne(0))
                    {
                        break;
                    }

                    lock (_lock)
                    {
                        if (_state != JobState.Cancelled)
                        {
                            _state = JobState.Error;
                        }

                        _worker = null;
                    }

                    Notify(m => m.NotifyError(this, error));
                    Notify(m => m.NotifyModified(this));
                    return;
                }
            }

            lock (_lock)
            {
                _worker = null;
            }

            DeleteTemporaryFiles();
        }

        /// <summary>
        /// After a transient error: waits the minimum retry delay, unless the no-progress timeout ends first.
        /// Returns true to retry, false when the job goes into its error state (or was cancelled).
        /// </summary>
        private bool WaitToRetry()
        {
            TimeSpan left;
            TimeSpan delay;
            lock (_lock)
            {
                left = _lastProgress.AddSeconds(_noProgressTimeout) - DateTime.UtcNow;
                delay = TimeSpan.FromSeconds(_minimumRetryDelay);
            }

            if (left <= TimeSpan.Zero)
            {
                return false;
            }

            SetState(JobState.TransientError);
            if (_cancelled.WaitOne(delay < left ? delay : left))
            {
                return false;
            }

            return delay < left;
        }

        private void Transfer(FileEntry file)
        {
            if (file.Remote.IsFile)
            {
                using (var source = new FileStream(file.Remote.LocalPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    var offset = Math.Min(file.BytesTransferred, source.Length);
                    source.Seek(offset, SeekOrigin.Begin);
                    Copy(source, file, offset, source.Length);
                }

                return;
            }

            var request = (HttpWebRequest)WebRequest.Create(file.Remote);
            Prepare(request);
            if (file.BytesTransferred > 0)
            {
                request.AddRange(file.BytesTransferred);
            }

            lock (_lock)
            {
                if (_state == JobState.Cancelled)
                {
                    throw new OperationCanceledException();
                }

                _request = request;
            }

            try
            {
                using (var response = (HttpWebResponse)request.GetResponse())
                using (var stream = response.GetResponseStream())
                {
                    // A server that ignores the range sends the whole file again.
                    var offset = response.StatusCode == HttpStatusCode.PartialContent ? file.BytesTransferred : 0;
                    var total = response.ContentLength < 0 ? -1 : offset + response.ContentLength;
                    Copy(stream, file, offset, total);
                }
            }
            finally
            {
                lock (_lock)
                {
                    _request = null;
                }
            }
        }

        private void Copy(Stream source, FileEntry file, long offset, long total)
        {
            lock (_lock)
            {
                file.BytesTotal = total;
                file.BytesTransferred = offset;
            }

            SetState(JobState.Transferring);
            using (var target = new FileStream(file.TempName, FileMode.OpenOrCreate, FileAccess.Write, FileShare.None))
            {
                target.SetLength(offset);
                target.Seek(offset, SeekOrigin.Begin);
                var buffer = new byte[BufferSize];
                int read;
                while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
                {
                    if (_cancelled.WaitOne(0))
                    {
                        throw new OperationCanceledException();
                    }

                    target.Write(buffer, 0, read);
                    lock (_lock)
                    {
                        file.BytesTransferred += read;
                        _lastProgress = DateTime.UtcNow;
                    }

                    Notify(m => m.NotifyModified(this));
                }
            }

            lock (_lock)
            {
                if (file.BytesTotal >= 0 && file.BytesTransferred != file.BytesTotal)
                {
                    throw new IOException($"The connection closed after {file.BytesTransferred} of {file.BytesTotal} bytes.");
                }

                file.BytesTotal = file.BytesTransferred;
                file.Done = true;
            }
        }

        /// <summary>
        /// Applies the job's headers, credentials and proxy settings to a request.
        /// </summary>
        private void Prepare(HttpWebRequest request)
        {
            lock (_lock)
            {
                var lines = (_customHeaders ?? string.Empty).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var line in lines)
                {
                    var colon = line.IndexOf(':');
                    if (colon <= 0)
                    {
                        continue;
                    }

                    var name = line.Substring(0, colon).Trim();
                    var value = line.Substring(colon + 1).Trim();
                    if (string.Equals(name, "User-Agent", StringComparison.OrdinalIgnoreCase))
                    {
                        request.UserAgent = value;
                    }
                    else
                    {
                        request.Headers.Add(name, value);
                    }
                }

                var server = new Uri(request.RequestUri.GetLeftPart(UriPartial.Authority));
                request.Credentials = MakeCredentials(AuthenticationTarget.Server, server);

                if (_proxySettings?.ProxyUsage == ProxyUsage.NoProxy)
                {
                    request.Proxy = null;
                }
                else if (_proxySettings?.ProxyUsage == ProxyUsage.Override)
                {
                    var separators = new[] { ' ', ';' };
                    var proxy = (_proxySettings.ProxyList ?? string.Empty).Split(separators, StringSplitOptions.RemoveEmptyEntries).First();
                    var bypass = (_proxySettings.ProxyBypass ?? string.Empty).Split(separators, StringSplitOptions.RemoveEmptyEntries);
                    // A bypass entry of <local> becomes only localhost here, whereas in a Windows
                    // proxy bypass list it stands for every host name without a dot.
                    var webProxy = new WebProxy(proxy.Contains("://") ? proxy : "http://" + proxy)
                    {
                        BypassList = bypass.Select(b => b == "<local>" ? "localhost" : System.Text.RegularExpressions.Regex.Escape(b).Replace("\\*", ".*")).ToArray(),
                    };
                    // HttpWebRequest looks the proxy's credentials up by the request's address, as the server's.
                    webProxy.Credentials = MakeCredentials(AuthenticationTarget.Proxy, server);
                    request.Proxy = webProxy;
                }
            }
        }

        private CredentialCache MakeCredentials(AuthenticationTarget target, Uri prefix)
        {
            CredentialCache cache = null;
            foreach (var credentials in _credentials.Values.Where(c => c.AuthenticationTarget == target))
            {
                NetworkCredential credential;
                if (credentials.UserName == null)
                {
                    // The logged-on user's own credentials (NTLM, Negotiate), which Mono cannot supply: the request
                    // goes without them, as to a proxy or server that asks for none.
                    continue;
                }
                else
                {
                    var parts = credentials.UserName.Split('\\');
                    credential = parts.Length == 2
                        ? new NetworkCredential(parts[1], credentials.Credential, parts[0])
                        : new NetworkCredential(credentials.UserName, credentials.Credential);
                }

                cache = cache ?? new CredentialCache();
                cache.Add(prefix, SchemeName(credentials.AuthenticationScheme), credential);
            }

            return cache;
        }

        private static string SchemeName(AuthenticationScheme scheme)
        {
            switch (scheme)
            {
                case AuthenticationScheme.Ntlm:
                    return "NTLM";
                default:
                    return scheme.ToString();
            }
        }

        /// <summary>
        /// Turns a failure into the error BITS reports, and tells whether BITS retries it (a transient error).
        /// </summary>
        private static BitsError ToError(Exception ex, out bool transient)
        {
            var webEx = ex as WebException;
            var response = webEx?.Response as HttpWebResponse;
            if (response != null)
            {
                var code = (int)response.StatusCode;
                transient = code >= 500 && code != 501 && code != 505;
                return new BitsError($"HTTP status {code}: {response.StatusDescription}", HttpErrorBase + code);
            }

            if (webEx != null)
            {
                transient = webEx.Status != WebExceptionStatus.TrustFailure && webEx.Status != WebExceptionStatus.SecureChannelFailure;
                return new BitsError(webEx.Message, webEx.HResult);
            }

            transient = ex is IOException && !(ex is FileNotFoundException) && !(ex is DirectoryNotFoundException);
            return new BitsError(ex.Message, ex.HResult);
        }

        private void DeleteTemporaryFiles()
        {
            List<FileEntry> files;
            lock (_lock)
            {
                files = _files.ToList();
            }

            foreach (var file in files)
            {
                try
                {
                    File.Delete(file.TempName);
                }
                catch (Exception)
                {
                    // BITS leaves a temporary file it cannot delete.
                }
            }
        }

        private sealed class FileEntry
        {
            public FileEntry(string remoteName, Uri remote, string localName, string tempName)
            {
                RemoteName = remoteName;
                Remote = remote;
                LocalName = localName;
                TempName = tempName;
                BytesTotal = -1;
            }

            public string RemoteName { get; }

            public Uri Remote { get; }

            public string LocalName { get; }

            public string TempName { get; }

            public long BytesTotal { get; set; }

            public long BytesTransferred { get; set; }

            public bool Done { get; set; }
        }
    }
}
