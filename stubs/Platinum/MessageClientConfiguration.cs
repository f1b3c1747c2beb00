// Stand-in for the Platinum P1 MessageClient SDK's client configuration (MessageClientConfiguration, ProxySettings,
// SDKLogs).
using System;
using System.Net;
using System.Reflection;

namespace Torritix.Obviria.UpdateTelemetry.Proxy.MessageClient
{
    /// <summary>
    /// The settings of a <see cref="QueueMessageClient"/>.
    /// </summary>
    public class MessageClientConfiguration
    {
        /// <summary>
        /// The SDK's own log settings.
        /// </summary>
        public SDKLogs _sdkLogConfig = new SDKLogs();

        /// <summary>
        /// Gets the assembly that holds the SDK's types (its exceptions are looked up by name in it).
        /// </summary>
        public static Assembly MessageClientAssembly => typeof(MessageClientConfiguration).Assembly;

        /// <summary>
        /// Gets or sets the key that identifies the sender to the endpoint (sent as the X-Api-Key header).
        /// </summary>
        public string ApiKey { get; set; }

        /// <summary>
        /// Gets or sets the key that signs each posted event (HMAC-SHA256 of the body, sent as X-Signature).
        /// </summary>
        public string SecretKey { get; set; }

        /// <summary>
        /// Gets or sets the version of the sending application.
        /// </summary>
        public string ApplicationVersion { get; set; }

        /// <summary>
        /// Gets or sets how long one post may take.
        /// </summary>
        public TimeSpan Timeout { get; set; }

        /// <summary>
        /// Gets or sets the endpoint that the events are posted to (its path "events"); empty to keep them stored.
        /// </summary>
        public string WebSvcEndPoint { get; set; }

        /// <summary>
        /// Gets or sets the folder of the local event store.
        /// </summary>
        public string FolderPath { get; set; }

        /// <summary>
        /// Gets or sets the proxy of the posts; null for a direct connection.
        /// </summary>
        public ProxySettings UserProxy { get; set; }
    }

    /// <summary>
    /// The proxy a <see cref="QueueMessageClient"/> posts through.
    /// </summary>
    public class ProxySettings
    {
        /// <summary>
        /// Gets or sets the proxy.
        /// </summary>
        public IWebProxy Proxy { get; set; }
    }

    /// <summary>
    /// The settings of the SDK's log, kept in the store folder's "Logs" folder.
    /// </summary>
    public class SDKLogs
    {
        /// <summary>
        /// Gets or sets the size at which a log file is rolled over.
        /// </summary>
        public long FileSizeLimitInBytes { get; set; } = 1000000L;

        /// <summary>
        /// Gets or sets how many log files are kept.
        /// </summary>
        public int RetainedFileCountLimit { get; set; } = 1;

        /// <summary>
        /// Gets or sets the lowest level written: 0 debug, 1 information, 2 warning, 3 error.
        /// </summary>
        public int LogLevel { get; set; } = 1;
    }
}
