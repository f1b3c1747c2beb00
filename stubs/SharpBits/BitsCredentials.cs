// Stand-in for SharpBITS.Base's BitsCredentials (BG_AUTH_CREDENTIALS): a credential that a job presents to its
// server or its proxy.
namespace SharpBits.Base
{
    /// <summary>
    /// A credential added to a BITS job.
    /// </summary>
    public class BitsCredentials
    {
        /// <summary>
        /// Gets or sets the user name; null for the credentials of the current user.
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        public string Credential { get; set; }

        /// <summary>
        /// Gets or sets the authentication scheme the credential is used for.
        /// </summary>
        public AuthenticationScheme AuthenticationScheme { get; set; }

        /// <summary>
        /// Gets or sets whether the credential goes to the server or to the proxy.
        /// </summary>
        public AuthenticationTarget AuthenticationTarget { get; set; }
    }
}
