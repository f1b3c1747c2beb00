using System;
using System.Net;

namespace Torritix.Obviria.UpdateTelemetry.Platinum
{
    /// <summary>
    /// What <see cref="PlatinumProvider"/> hands to the message client: the endpoint, its keys and the proxy.
    /// </summary>
    public class PlatinumConfiguration
    {
        /// <summary>
        /// Gets or sets the key that identifies the sender to the endpoint.
        /// </summary>
        public string ApiKey { get; set; }

        /// <summary>
        /// Gets or sets the key that signs the events.
        /// </summary>
        public string SecretKey { get; set; }

        /// <summary>
        /// Gets or sets the version of the sending application.
        /// </summary>
        public string ApplicationVersion { get; set; }

        /// <summary>
        /// Gets or sets the telemetry endpoint.
        /// </summary>
        public string WebSvcEndPoint { get; set; }

        /// <summary>
        /// Gets or sets how long one post may take.
        /// </summary>
        public TimeSpan Timeout { get; set; }

        /// <summary>
        /// Gets or sets the proxy of the posts; null for a direct connection.
        /// </summary>
        public IWebProxy UserProxy { get; set; }
    }
}
