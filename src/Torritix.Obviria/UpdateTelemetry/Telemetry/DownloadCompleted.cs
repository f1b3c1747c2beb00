namespace Torritix.Obviria.UpdateTelemetry.Telemetry
{
    /// <summary>
    /// The telemetry event that a download completed.
    /// </summary>
    public class DownloadCompleted : TelemetryEvent
    {
    }
}
