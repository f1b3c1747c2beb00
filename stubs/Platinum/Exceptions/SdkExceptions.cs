// Stand-in for the exceptions of the Platinum P1 MessageClient SDK (Torritix.Pla.P1.MessageClient), which the
// telemetry provider recognises by name in MessageClientConfiguration.MessageClientAssembly.
using System;

namespace Torritix.Pla.P1.MessageClient
{
    /// <summary>
    /// The event store folder cannot be found or created.
    /// </summary>
    public class FolderPathException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FolderPathException"/> class.
        /// </summary>
        public FolderPathException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// The configured proxy could not carry a request to the endpoint.
    /// </summary>
    public class ProxySettingException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ProxySettingException"/> class.
        /// </summary>
        public ProxySettingException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// The endpoint refused the events by its policy (HTTP 403).
    /// </summary>
    public class ServicePolicyException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ServicePolicyException"/> class.
        /// </summary>
        public ServicePolicyException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// The endpoint has switched this client off (HTTP 410).
    /// </summary>
    public class ServiceDisabledException : ServicePolicyException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceDisabledException"/> class.
        /// </summary>
        public ServiceDisabledException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
