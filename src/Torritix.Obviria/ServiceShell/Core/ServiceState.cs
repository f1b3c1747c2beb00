using System.Runtime.Serialization;

namespace Torritix.Obviria.ServiceShell.Core
{
    /// <summary>
    /// The state of a service module's hosted services.
    /// </summary>
    [DataContract]
    public enum ServiceState
    {
        /// <summary>The services are not open (before the load, or after a failed one).</summary>
        [EnumMember]
        Stopped = 0,

        /// <summary>The module is loaded and its services are being opened.</summary>
        [EnumMember]
        Starting,

        /// <summary>The services are open and no call is running.</summary>
        [EnumMember]
        Idle,

        /// <summary>The services are open and at least one call is running.</summary>
        [EnumMember]
        Busy,

        /// <summary>The services are being closed.</summary>
        [EnumMember]
        Stopping,
    }
}
