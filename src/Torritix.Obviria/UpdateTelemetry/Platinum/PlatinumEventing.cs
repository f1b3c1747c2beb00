using System;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using Torritix.Obviria.Logger;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Obviria.UpdateTelemetry.Telemetry;

namespace Torritix.Obviria.UpdateTelemetry.Platinum
{
    /// <summary>
    /// The update service's telemetry for one application: sends its events through a <see cref="PlatinumProvider"/>
    /// configured from <see cref="ServiceCfg.Eventing"/> (endpoint and keys) and the given proxy.
    /// Events that cannot be handed to the provider (it could not be created) wait as files in the holding
    /// directory and go with the next <see cref="PlatinumEventing"/> whose provider works.
    /// </summary>
    public sealed class PlatinumEventing : IDisposable
    {
        private const string HeldEventPattern = "*.held.json";

        private static readonly TimeSpan PostTimeout = TimeSpan.FromSeconds(30);

        private static readonly ILog _Logger = LogManager.GetLogger(typeof(PlatinumEventing));

        private readonly string _ApplicationName;

        private readonly string _ApplicationVersion;

        private readonly string _DirectoryPath;

        private readonly bool _WatchRegKeys;

        private readonly PlatinumProvider _Provider;

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="PlatinumEventing"/> class.
        /// </summary>
        /// <param name="applicationName">The application the events are sent for.</param>
        /// <param name="applicationVersion">The application's version.</param>
        /// <param name="directoryPath">The holding directory of the events that could not be handed on yet.</param>
        /// <param name="proxy">The proxy of the posts; null for a direct connection.</param>
        /// <param name="watchRegKeys">Whether each send checks the endpoint setting again, and stops the client and
        /// clears its store instead of sending once telemetry is switched off there (the endpoint emptied).</param>
        public PlatinumEventing(string applicationName, string applicationVersion, string directoryPath, IWebProxy proxy, bool watchRegKeys)
        {
            _ApplicationName = applicationName;
            _ApplicationVersion = applicationVersion;
            _DirectoryPath = directoryPath;
            _WatchRegKeys = watchRegKeys;

            try
            {
                _Provider = new PlatinumProvider(new PlatinumConfiguration
                {
                    ApiKey = ServiceCfg.Eventing.ApiKey,
                    SecretKey = ServiceCfg.Eventing.SecretKey,
                    ApplicationVersion = applicationVersion,
                    WebSvcEndPoint = ServiceCfg.Eventing.WebSvcEndPoint,
                    Timeout = PostTimeout,
                    UserProxy = proxy,
                });
            }
            catch (Exception ex)
            {
                _Logger.Warn("Eventing: the telemetry client cannot be created; events are held in " + _DirectoryPath, ex);
                return;
            }

            SendHeldEvents();
        }

        #endregion Constructor

        #region Send

        /// <summary>
        /// Sends the event that the system was assigned a release ring.
        /// </summary>
        /// <param name="ringId">The ring ID.</param>
        public void SendRingIdAssignedEvent(string ringId)
        {
            Send(new RingIdAssigned { AppName = _ApplicationName, AppVersion = _ApplicationVersion, RingId = ringId });
        }

        /// <summary>
        /// Sends the one-time ping of an application that uses the service for the first time.
        /// </summary>
        public void SendApplicationOneTimePing()
        {
            Send(new ApplicationOneTimePing { AppName = _ApplicationName, AppVersion = _ApplicationVersion });
        }

        private void Send(TelemetryEvent telemetryEvent)
        {
            if (_Provider == null)
            {
                Hold(telemetryEvent);
                return;
            }

            if (_WatchRegKeys && string.IsNullOrWhiteSpace(ServiceCfg.Eventing.WebSvcEndPoint))
            {
                _Logger.Info("Eventing: telemetry is switched off; the client is stopped and its store cleared.");
                _Provider.Stop();
                _Provider.ClearConfig();
                return;
            }

            switch (telemetryEvent)
            {
                case RingIdAssigned ringIdAssigned:
                    _Provider.Send(ringIdAssigned);
                    break;
                case ApplicationOneTimePing applicationOneTimePing:
                    _Provider.Send(applicationOneTimePing);
                    break;
            }
        }

        #endregion Send

        #region Holding directory

        private void Hold(TelemetryEvent telemetryEvent)
        {
            var held = new HeldEvent
            {
                Kind = telemetryEvent.GetType().Name,
                AppName = telemetryEvent.AppName,
                AppVersion = telemetryEvent.AppVersion,
                RingId = (telemetryEvent as RingIdAssigned)?.RingId,
            };

            try
            {
                Directory.CreateDirectory(_DirectoryPath);
                using (var stream = File.Create(Path.Combine(_DirectoryPath, $"{DateTime.UtcNow.Ticks:D19}-{Guid.NewGuid():N}.held.json")))
                {
                    new DataContractJsonSerializer(typeof(HeldEvent)).WriteObject(stream, held);
                }
            }
            catch (Exception ex)
            {
                _Logger.Info($"Eventing: Unable to hold {telemetryEvent.GetStateAsString()}", ex);
            }
        }

        private void SendHeldEvents()
        {
            if (string.IsNullOrWhiteSpace(_DirectoryPath) || !Directory.Exists(_DirectoryPath))
            {
                return;
            }

            foreach (string file in Directory.GetFiles(_DirectoryPath, HeldEventPattern))
            {
                try
                {
                    HeldEvent held;
                    using (var stream = File.OpenRead(file))
                    {
                        held = (HeldEvent)new DataContractJsonSerializer(typeof(HeldEvent)).ReadObject(stream);
                    }

                    File.Delete(file);
                    if (held.Kind == nameof(RingIdAssigned))
                    {
                        Send(new RingIdAssigned { AppName = held.AppName, AppVersion = held.AppVersion, RingId = held.RingId });
                    }
                    else if (held.Kind == nameof(ApplicationOneTimePing))
                    {
                        Send(new ApplicationOneTimePing { AppName = held.AppName, AppVersion = held.AppVersion });
                    }
                }
                catch (Exception ex)
                {
                    _Logger.Info("Eventing: Unable to send the held event " + file, ex);
                }
            }
        }

        /// <summary>An event waiting in the holding directory.</summary>
        [DataContract]
        private sealed class HeldEvent
        {
            [DataMember]
            public string Kind { get; set; }

            [DataMember]
            public string AppName { get; set; }

            [DataMember]
            public string AppVersion { get; set; }

            [DataMember]
            public string RingId { get; set; }
        }

        #endregion Holding directory

        #region IDisposable implementation

        /// <summary>
        /// Stops the telemetry client; events it could not post yet stay in its store.
        /// </summary>
        public void Dispose()
        {
            _Provider?.Dispose();
        }

        #endregion IDisposable implementation
    }
}
