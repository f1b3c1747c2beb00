namespace Torritix.Obviria.UpdateTelemetry.Telemetry
{
    /// <summary>
    /// The telemetry event that the BIOS was updated.
    /// </summary>
    public class BiosUpdated : TelemetryEvent
    {
    }
}
