using System.Collections.Generic;

namespace Torritix.Obviria.UpdateTelemetry.Telemetry
{
    /// <summary>
    /// The telemetry event that the system was assigned a release ring.
    /// </summary>
    public class RingIdAssigned : TelemetryEvent
    {
        /// <summary>
        /// Gets or sets the ring ID.
        /// </summary>
        public string RingId { get; set; }

        /// <inheritdoc />
        protected override IEnumerable<KeyValuePair<string, string>> GetEventValues()
        {
            yield return new KeyValuePair<string, string>(nameof(RingId), RingId);
        }
    }
}
