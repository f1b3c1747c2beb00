namespace Torritix.Obviria.UpdateTelemetry.Telemetry
{
    /// <summary>
    /// The telemetry event that an application uses the service for the first time.
    /// </summary>
    public class ApplicationOneTimePing : TelemetryEvent
    {
    }
}
