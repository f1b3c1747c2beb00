using System;

namespace Torritix.Obviria.FrameworkCore.IO
{
    /// <summary>
    /// Builds the address of a proxy server from the proxy settings (a server, with or without scheme and port,
    /// and an optional port).
    /// </summary>
    public static class ProxyUriUtility
    {
        /// <summary>
        /// The results of <see cref="MakeProxyUri"/>.
        /// </summary>
        public enum ReturnCodes
        {
            /// <summary>The address was made.</summary>
            Success,

            /// <summary>The server is empty or not a host name or address.</summary>
            InvalidMakeUriRequestBadlyFormatted,

            /// <summary>The server names a scheme other than http or https.</summary>
            InvalidMakeUriRequestInvalidScheme,

            /// <summary>The server names a port other than the port given; the address keeps the server's port.</summary>
            InvalidMakeUriRequestPortConflict,

            /// <summary>The port is out of range.</summary>
            InvalidMakeUriRequestInvalidPort,
        }

        /// <summary>
        /// Makes the address of a proxy server.
        /// </summary>
        /// <param name="server">The server: "host", "host:port" or "http://host:port".</param>
        /// <param name="port">The port, or null to keep the server's (or the scheme's default) port.</param>
        /// <param name="onError">Called with the exception when the server cannot be parsed.</param>
        /// <param name="proxyUri">The address, or null when none could be made.</param>
        /// <returns><see cref="ReturnCodes.Success"/>, or what is wrong with the settings.</returns>
        public static ReturnCodes MakeProxyUri(string server, int? port, Action<Exception> onError, out Uri proxyUri)
        {
            proxyUri = null;
            if (string.IsNullOrWhiteSpace(server))
            {
                return ReturnCodes.InvalidMakeUriRequestBadlyFormatted;
            }

            if (port.HasValue && (port.Value < 0 || port.Value > ushort.MaxValue))
            {
                return ReturnCodes.InvalidMakeUriRequestInvalidPort;
            }

            var text = server.Trim();
            if (!text.Contains(Uri.SchemeDelimiter))
            {
                text = Uri.UriSchemeHttp + Uri.SchemeDelimiter + text;
            }

            Uri uri;
            try
            {
                uri = new Uri(text, UriKind.Absolute);
            }
            catch (UriFormatException ex)
            {
                onError?.Invoke(ex);
                return ReturnCodes.InvalidMakeUriRequestBadlyFormatted;
            }

            if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
            {
                return ReturnCodes.InvalidMakeUriRequestInvalidScheme;
            }

            if (string.IsNullOrEmpty(uri.Host) || uri.UserInfo.Length > 0 || uri.PathAndQuery != "/" || uri.Fragment.Length > 0)
            {
                return ReturnCodes.InvalidMakeUriRequestBadlyFormatted;
            }

            var result = ReturnCodes.Success;
            var builder = new UriBuilder(uri.Scheme, uri.Host, uri.Port);
            if (port.HasValue)
            {
                if (!uri.IsDefaultPort && uri.Port != port.Value)
                {
                    result = ReturnCodes.InvalidMakeUriRequestPortConflict;
                }
                else
                {
                    builder.Port = port.Value;
                }
            }

            proxyUri = builder.Uri;
            return result;
        }
    }
}
