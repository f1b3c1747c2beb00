namespace Torritix.Obviria.UpdateTelemetry.Telemetry
{
    /// <summary>
    /// The telemetry event that an update completed.
    /// </summary>
    public class UpdateCompleted : TelemetryEvent
    {
    }
}
