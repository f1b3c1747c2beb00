/*
 * Classifies a uri by its scheme so the transfer manager can choose an operation type.
 */
namespace Torritix.Obviria.Transfer
{
    using System;

    public static class ProtocolMapper
    {
        public enum ProtocolType
        {
            UNKNOWN = 0,
            HTTP,
            HTTPS,
            SMB,
            FTP,
        }

        public static ProtocolType GetProtocolType(Uri remoteUri)
        {
            if (remoteUri.Scheme == Uri.UriSchemeHttp)
            {
                return ProtocolType.HTTP;
            }
            else if (remoteUri.Scheme == Uri.UriSchemeHttps)
            {
                return ProtocolType.HTTPS;
            }
            else if (remoteUri.Scheme == Uri.UriSchemeFile)
            {
                return ProtocolType.SMB;
            }
            else if (remoteUri.Scheme == Uri.UriSchemeFtp)
            {
                return ProtocolType.FTP;
            }
            else
            {
                // Any other scheme, such as mailto, yields UNKNOWN rather than throwing.
                return ProtocolType.UNKNOWN;
            }
        }
    }
}
