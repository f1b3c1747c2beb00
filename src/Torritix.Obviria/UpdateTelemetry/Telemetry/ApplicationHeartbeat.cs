namespace Torritix.Obviria.UpdateTelemetry.Telemetry
{
    /// <summary>
    /// The telemetry event that the application is still in use.
    /// </summary>
    public class ApplicationHeartbeat : TelemetryEvent
    {
    }
}
