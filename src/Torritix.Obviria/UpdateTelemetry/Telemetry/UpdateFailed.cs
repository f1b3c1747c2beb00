namespace Torritix.Obviria.UpdateTelemetry.Telemetry
{
    /// <summary>
    /// The telemetry event that an update failed.
    /// </summary>
    public class UpdateFailed : TelemetryEvent
    {
    }
}
