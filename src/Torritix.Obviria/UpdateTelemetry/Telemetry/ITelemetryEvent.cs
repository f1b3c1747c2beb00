using System.Collections.Generic;

namespace Torritix.Obviria.UpdateTelemetry.Telemetry
{
    /// <summary>
    /// Interface to define an event that gets sent to telemetry.
    /// </summary>
    public interface ITelemetryEvent
    {
        /// <summary>
        /// This is actually a URI used to filter the event on the other end.
        /// </summary>
        string EventTag { get; }

        /// <summary>
        /// Indicates if this event can actually be sent or not.
        /// </summary>
        bool HasIncompleteData { get; }

        /// <summary>
        /// The actual data that gets sent.
        /// </summary>
        List<KeyValuePair<string, string>> EventData { get; }

        /// <summary>
        /// Application name
        /// </summary>
        string AppName { get; set; }

        /// <summary>
        /// Application Version
        /// </summary>
        string AppVersion { get; set; }
    }
}
