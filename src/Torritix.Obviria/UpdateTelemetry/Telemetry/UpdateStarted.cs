namespace Torritix.Obviria.UpdateTelemetry.Telemetry
{
    /// <summary>
    /// The telemetry event that an update started.
    /// </summary>
    public class UpdateStarted : TelemetryEvent
    {
    }
}
