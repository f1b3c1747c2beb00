using System.Collections.Generic;
using System.Linq;

namespace Torritix.Obviria.UpdateTelemetry.Telemetry
{
    /// <summary>
    /// The common part of the telemetry events: the application that sends the event, the tag the event is
    /// filtered by ("urn:torritix:update:" and the event's class name) and the data sent.
    /// </summary>
    public abstract class TelemetryEvent : ITelemetryEvent
    {
        private const string EventTagPrefix = "urn:torritix:update:";

        /// <summary>
        /// Gets the URI the event is filtered by on the other end.
        /// </summary>
        public string EventTag => EventTagPrefix + GetType().Name;

        /// <summary>
        /// Gets or sets the application name.
        /// </summary>
        public string AppName { get; set; }

        /// <summary>
        /// Gets or sets the application version.
        /// </summary>
        public string AppVersion { get; set; }

        /// <summary>
        /// Gets a value indicating whether a value the event needs is missing, so that it cannot be sent.
        /// </summary>
        public bool HasIncompleteData => EventData.Any(item => string.IsNullOrWhiteSpace(item.Value));

        /// <summary>
        /// Gets the data sent: the application name and version and the event's own values.
        /// </summary>
        public List<KeyValuePair<string, string>> EventData
        {
            get
            {
                var data = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>(nameof(AppName), AppName),
                    new KeyValuePair<string, string>(nameof(AppVersion), AppVersion),
                };
                data.AddRange(GetEventValues());
                return data;
            }
        }

        /// <summary>
        /// Describes the event and its values, for the log.
        /// </summary>
        /// <returns>The event's tag and its values.</returns>
        public string GetStateAsString()
        {
            return EventTag + " {" + string.Join(", ", EventData.Select(item => item.Key + "=" + (item.Value ?? "<null>"))) + "}";
        }

        /// <summary>
        /// Gets the event's own values, all of which must be set for the event to be sent.
        /// </summary>
        /// <returns>The values.</returns>
        protected virtual IEnumerable<KeyValuePair<string, string>> GetEventValues()
        {
            return Enumerable.Empty<KeyValuePair<string, string>>();
        }
    }
}
