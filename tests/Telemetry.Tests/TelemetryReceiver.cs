using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Torritix.Obviria.Telemetry.Tests
{
    /// <summary>A telemetry endpoint on 127.0.0.1 that records the bodies posted to its "events" path.</summary>
    public sealed class TelemetryReceiver : IDisposable
    {
        private readonly HttpListener _Listener = new HttpListener();

        private readonly List<string> _Bodies = new List<string>();

        public TelemetryReceiver()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            Url = $"http://127.0.0.1:{port}/";
            _Listener.Prefixes.Add(Url);
            _Listener.Start();
            new Thread(Receive) { IsBackground = true }.Start();
        }

        public string Url { get; }

        /// <summary>Waits up to <paramref name="timeout"/> for <paramref name="count"/> posts, then returns all received.</summary>
        public List<string> WaitFor(int count, TimeSpan timeout)
        {
            DateTime end = DateTime.UtcNow + timeout;
            lock (_Bodies)
            {
                while (_Bodies.Count < count && DateTime.UtcNow < end)
                {
                    Monitor.Wait(_Bodies, TimeSpan.FromMilliseconds(100));
                }

                return new List<string>(_Bodies);
            }
        }

        public void Dispose()
        {
            _Listener.Close();
        }

        private void Receive()
        {
            while (_Listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _Listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                string body;
                using (var reader = new StreamReader(context.Request.InputStream))
                {
                    body = context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath + " " + reader.ReadToEnd();
                }

                context.Response.StatusCode = 200;
                context.Response.Close();
                lock (_Bodies)
                {
                    _Bodies.Add(body);
                    Monitor.PulseAll(_Bodies);
                }
            }
        }
    }
}
