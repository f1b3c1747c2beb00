/*
 * A minimal HTTP proxy for the download test. It accepts one request per connection on a
 * background task and answers with Connection: close. It forwards only requests for
 * "packages.test" to the local host. When credentials are required, a request without the matching
 * header gets a 407 reply.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Torritix.Obviria.Update.Principal.Tests.Domain
{
    /// <summary>
    /// An HTTP proxy on 127.0.0.1 that resolves the name "packages.test" to the download host; given "user:password" it
    /// answers 407 to each request without them as Basic proxy authorization.
    /// </summary>
    internal sealed class DownloadProxy : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system choose a free port; the actual port is read after Start.
        /// </summary>
        private readonly TcpListener _Listener = new TcpListener(IPAddress.Loopback, 0);

        public DownloadProxy(string hostAuthority, string credentials)
        {
            _Listener.Start();
            Address = new Uri("http://127.0.0.1:" + ((IPEndPoint)_Listener.LocalEndpoint).Port + "/");
            // For example, "updater:proxy pw" is Base64-encoded from its UTF-8 bytes. The
            // resulting header line is later compared as an exact string.
            string authorization = credentials == null ? null : "Proxy-Authorization: Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(credentials));
            Task.Run(() => Serve(hostAuthority, authorization));
        }

        public Uri Address { get; }

        /// <summary>
        /// Stopping the listener makes AcceptTcpClient throw, which ends the Serve loop.
        /// </summary>
        public void Dispose() => _Listener.Stop();

        private void Serve(string hostAuthority, string authorization)
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = _Listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }

                using (client)
                using (var reader = new StreamReader(client.GetStream(), Encoding.ASCII))
                {
                    string request = reader.ReadLine();
                    bool authorized = authorization == null;
                    // The headers are read up to the blank line that ends them.
                    for (string header = reader.ReadLine(); !string.IsNullOrEmpty(header); header = reader.ReadLine())
                    {
                        authorized |= header == authorization;
                    }

                    var target = request == null ? null : new Uri(request.Split(' ')[1]);
                    byte[] body = target?.Host == "packages.test" && authorized ? new WebClient().DownloadData("http://" + hostAuthority + target.PathAndQuery) : new byte[0];
                    // A connection with no request line gets no reply. An unauthorized request
                    // gets 407, and an empty body gets 502.
                    string status = target == null ? null : !authorized ? "407 Proxy Authentication Required\r\nProxy-Authenticate: Basic realm=\"proxy\"" : body.Length > 0 ? "200 OK" : "502 Bad Gateway";
                    if (status != null)
                    {
                        byte[] head = Encoding.ASCII.GetBytes($"HTTP/1.1 {status}\r\nContent-Length: {body.Length}\r\nConnection: close\r\n\r\n");
                        client.GetStream().Write(head, 0, head.Length);
                        client.GetStream().Write(body, 0, body.Length);
                    }
                }
            }
        }
    }
}
