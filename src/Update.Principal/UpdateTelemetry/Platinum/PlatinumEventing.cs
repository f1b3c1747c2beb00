using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using Torritix.Obviria.FrameworkCore.Utility;
using Torritix.Obviria.Logger;

namespace Torritix.Obviria.UpdateTelemetry.Platinum
{
    /// <summary>
    /// The update service's telemetry events for one application: each event is queued as a JSON file in the
    /// telemetry holding directory, from which the telemetry sender posts it (with the proxy given here).
    /// </summary>
    public sealed class PlatinumEventing : IDisposable
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(PlatinumEventing));

        private readonly string _ApplicationName;

        private readonly string _ApplicationVersion;

        private readonly string _DirectoryPath;

        /// <summary>
        /// Initializes a new instance of the <see cref="PlatinumEventing"/> class.
        /// </summary>
        /// <param name="applicationName">The application the events are sent for.</param>
        /// <param name="applicationVersion">The application's version.</param>
        /// <param name="directoryPath">The holding directory of the queued events; the service's default when empty.</param>
        /// <param name="proxy">The proxy the sender uses.</param>
        /// <param name="watchRegKeys">Whether the sender follows changes of the telemetry settings.</param>
        public PlatinumEventing(string applicationName, string applicationVersion, string directoryPath, WebProxy proxy, bool watchRegKeys)
        {
            this._ApplicationName = applicationName;
            this._ApplicationVersion = applicationVersion;
            this._DirectoryPath = string.IsNullOrWhiteSpace(directoryPath)
                ? Path.Combine(FilePathUtility.UpdateServiceFullPath, "Telemetry")
                : directoryPath;
            this.Proxy = proxy;
            this.WatchRegKeys = watchRegKeys;
        }

        /// <summary>Gets the proxy the sender uses.</summary>
        public WebProxy Proxy { get; }

        /// <summary>Gets a value indicating whether the sender follows changes of the telemetry settings.</summary>
        public bool WatchRegKeys { get; }

        /// <summary>Queues the event that a ring ID was assigned to the client.</summary>
        /// <param name="ringId">The ring ID.</param>
        public void SendRingIdAssignedEvent(string ringId)
        {
            this.Queue("RingIdAssigned", ringId);
        }

        /// <summary>Queues the one-time ping of a newly seen application.</summary>
        public void SendApplicationOneTimePing()
        {
            this.Queue("ApplicationOneTimePing", null);
        }

        /// <inheritdoc />
        public void Dispose()
        {
        }

        private void Queue(string eventName, string value)
        {
            var telemetryEvent = new TelemetryEvent
            {
                EventName = eventName,
                ApplicationName = this._ApplicationName,
                ApplicationVersion = this._ApplicationVersion,
                Value = value,
                Timestamp = DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture),
            };

            Directory.CreateDirectory(this._DirectoryPath);
            string file = Path.Combine(this._DirectoryPath, $"{eventName}-{Guid.NewGuid():N}.json");
            using (var stream = File.Create(file))
            {
                new DataContractJsonSerializer(typeof(TelemetryEvent)).WriteObject(stream, telemetryEvent);
            }

            _Logger.Info($"Telemetry event {eventName} queued for '{this._ApplicationName}' in '{file}'");
        }

        /// <summary>A queued event.</summary>
        [DataContract]
        private sealed class TelemetryEvent
        {
            [DataMember] public string EventName { get; set; }

            [DataMember] public string ApplicationName { get; set; }

            [DataMember] public string ApplicationVersion { get; set; }

            [DataMember] public string Value { get; set; }

            [DataMember] public string Timestamp { get; set; }
        }
    }
}
