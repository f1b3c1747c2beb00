using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Torritix.Obviria.Update.Principal.Tests.Domain
{
    /// <summary>
    /// The vendor's download host as the tests run it: an HTTP server on 127.0.0.1 that serves what
    /// <see cref="_Content"/> gives for a path (404 for null).
    /// </summary>
    internal sealed class DownloadHost : IDisposable
    {
        private readonly HttpListener _Listener = new HttpListener();
        private readonly Func<string, byte[]> _Content;
        private readonly Task _Serving;
        private int _Requests;

        public DownloadHost(Func<string, byte[]> content)
        {
            _Content = content;
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            Authority = "127.0.0.1:" + port;
            _Listener.Prefixes.Add("http://" + Authority + "/");
            _Listener.Start();
            _Serving = Task.Run(Serve);
        }

        /// <summary>Gets the host and port, as the download location names them.</summary>
        public string Authority { get; }

        /// <summary>Gets the number of file requests answered with content.</summary>
        public int Requests => _Requests;

        public void Dispose()
        {
            _Listener.Close();
        }

        private void Serve()
        {
            while (_Listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _Listener.GetContext();
                }
                catch (Exception ex) when (ex is HttpListenerException || ex is ObjectDisposedException || ex is InvalidOperationException)
                {
                    return;
                }

                byte[] body = _Content(context.Request.Url.AbsolutePath);
                if (body == null)
                {
                    context.Response.StatusCode = 404;
                }
                else
                {
                    if (context.Request.HttpMethod == "GET")
                    {
                        Interlocked.Increment(ref _Requests);
                    }

                    context.Response.ContentType = "application/vnd.ms-cab-compressed";
                    context.Response.ContentLength64 = body.Length;
                    if (context.Request.HttpMethod != "HEAD")
                    {
                        context.Response.OutputStream.Write(body, 0, body.Length);
                    }
                }

                context.Response.Close();
            }
        }
    }
}
