namespace Torritix.Obviria.UpdateTelemetry.Telemetry
{
    /// <summary>
    /// The telemetry event that a download started.
    /// </summary>
    public class DownloadStarted : TelemetryEvent
    {
    }
}
