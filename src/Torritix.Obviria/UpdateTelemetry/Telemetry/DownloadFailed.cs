namespace Torritix.Obviria.UpdateTelemetry.Telemetry
{
    /// <summary>
    /// The telemetry event that a download failed.
    /// </summary>
    public class DownloadFailed : TelemetryEvent
    {
    }
}
