using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Torritix.Obviria.Tests.Transfer
{
    /// <summary>
    /// Serves one file on a free 127.0.0.1 port, honouring "Range: bytes=a-b" requests; other paths get 404.
    /// </summary>
    internal sealed class LoopbackFileServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly byte[] _content;

        public LoopbackFileServer(string path, byte[] content)
        {
            _content = content;
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            _listener.Start();
            FileUri = new Uri($"http://127.0.0.1:{port}/{path}");
            Task.Run(Serve);
        }

        public Uri FileUri { get; }

        public int RangeRequests { get; private set; }

        public string UserAgent { get; private set; }

        public void Dispose() => _listener.Close();

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }

                _ = Task.Run(() => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var response = context.Response;
            UserAgent = context.Request.UserAgent;
            try
            {
                if (context.Request.Url.AbsolutePath != FileUri.AbsolutePath)
                {
                    response.StatusCode = 404;
                    return;
                }

                long start = 0, end = _content.Length - 1;
                var range = context.Request.Headers["Range"];
                response.AddHeader("Accept-Ranges", "bytes");
                if (range != null)
                {
                    RangeRequests++;
                    var bounds = range.Substring("bytes=".Length).Split('-');
                    start = long.Parse(bounds[0]);
                    end = bounds[1].Length > 0 ? Math.Min(long.Parse(bounds[1]), end) : end;
                    response.StatusCode = 206;
                    response.AddHeader("Content-Range", $"bytes {start}-{end}/{_content.Length}");
                }

                response.ContentLength64 = end - start + 1;
                response.OutputStream.Write(_content, (int)start, (int)(end - start + 1));
            }
            catch (Exception)
            {
                // The client closed the connection early.
            }
            finally
            {
                try { response.Close(); } catch (Exception) { }
            }
        }
    }
}
