using System.Runtime.Serialization;

namespace Torritix.Obviria.Update
{
    /// <summary>
    /// The credential presented to a proxy server.
    /// </summary>
    [DataContract]
    public class ProxyCredential
    {
        /// <summary>
        /// Gets or sets the user name, alone or as "domain\user".
        /// </summary>
        [DataMember]
        public string UserName { get; set; }

        /// <summary>
        /// Gets or sets the password, protected as the settings store it (see <c>ProtectionUtil.Unprotect</c>).
        /// </summary>
        [DataMember]
        public string EncryptedCredential { get; set; }

        /// <summary>
        /// Gets or sets the domain of the user.
        /// </summary>
        [DataMember]
        public string Domain { get; set; }
    }
}
