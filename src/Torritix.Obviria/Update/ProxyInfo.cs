using System;
using System.Runtime.Serialization;

namespace Torritix.Obviria.Update
{
    /// <summary>
    /// The proxy a download goes through: passed by the callers of the update service, or chosen from the
    /// settings by <c>ProxySelector</c>.
    /// </summary>
    [DataContract]
    public class ProxyInfo
    {
        /// <summary>
        /// Gets or sets the address of the proxy server.
        /// </summary>
        [DataMember]
        public Uri Address { get; set; }

        /// <summary>
        /// Gets or sets the credential presented to the proxy; null when the proxy needs none.
        /// </summary>
        [DataMember]
        public ProxyCredential Credential { get; set; }
    }
}
