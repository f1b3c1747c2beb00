// Stand-in for the enums of SharpBITS.Base (BG_JOB_TYPE, BG_JOB_PRIORITY, BG_JOB_STATE, BG_JOB_PROXY_USAGE,
// BG_AUTH_SCHEME, BG_AUTH_TARGET of the BITS API), with the values BITS gives them.
namespace SharpBits.Base
{
    /// <summary>
    /// The kind of a BITS job.
    /// </summary>
    public enum JobType
    {
        /// <summary>The job downloads files to the client.</summary>
        Download = 0,
    }

    /// <summary>
    /// The priority of a BITS job.
    /// </summary>
    public enum JobPriority
    {
        /// <summary>Transfers the job in the foreground.</summary>
        ForeGround = 0,

        /// <summary>The priority that a new job gets.</summary>
        Normal = 2,
    }

    /// <summary>
    /// The states a BITS job goes through.
    /// </summary>
    public enum JobState
    {
        /// <summary>The job waits to run.</summary>
        Queued = 0,

        /// <summary>BITS is contacting the server.</summary>
        Connecting = 1,

        /// <summary>BITS is transferring data.</summary>
        Transferring = 2,

        /// <summary>The job is suspended (a new job starts suspended).</summary>
        Suspended = 3,

        /// <summary>An unrecoverable error occurred; the job can be resumed or cancelled.</summary>
        Error = 4,

        /// <summary>A recoverable error occurred; BITS retries after the minimum retry delay.</summary>
        TransientError = 5,

        /// <summary>All files were transferred; call Complete to make them available.</summary>
        Transferred = 6,

        /// <summary>The job was completed.</summary>
        Acknowledged = 7,

        /// <summary>The job was cancelled.</summary>
        Cancelled = 8,
    }

    /// <summary>
    /// How a BITS job reaches the servers.
    /// </summary>
    public enum ProxyUsage
    {
        /// <summary>Directly, without a proxy.</summary>
        NoProxy = 1,

        /// <summary>Through the proxies of the job's proxy list.</summary>
        Override = 2,
    }

    /// <summary>
    /// The authentication scheme of a credential.
    /// </summary>
    public enum AuthenticationScheme
    {
        /// <summary>Basic authentication.</summary>
        Basic = 1,

        /// <summary>Digest authentication.</summary>
        Digest = 2,

        /// <summary>NTLM authentication.</summary>
        Ntlm = 3,

        /// <summary>Negotiate (Kerberos or NTLM) authentication.</summary>
        Negotiate = 4,
    }

    /// <summary>
    /// Whom a credential is presented to.
    /// </summary>
    public enum AuthenticationTarget
    {
        /// <summary>The server that holds the files.</summary>
        Server = 1,

        /// <summary>The proxy server.</summary>
        Proxy = 2,
    }
}
