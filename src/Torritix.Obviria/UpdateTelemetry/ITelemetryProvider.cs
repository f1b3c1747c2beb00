using System;
using Torritix.Obviria.UpdateTelemetry.Telemetry;

namespace Torritix.Obviria.UpdateTelemetry
{
    /// <summary>
    /// Telemetry provider interface
    /// </summary>
    public interface ITelemetryProvider : IDisposable
    {
        /// <summary>
        /// Send update start telemetry request
        /// </summary>
        /// <param name="updateStarted"></param>
        void Send(UpdateStarted updateStarted);

        /// <summary>
        /// Send update failed telemetry request
        /// </summary>
        /// <param name="updateFailed"></param>
        void Send(UpdateFailed updateFailed);

        /// <summary>
        /// Send update completed telemetry request
        /// </summary>
        /// <param name="updateCompleted"></param>
        void Send(UpdateCompleted updateCompleted);

        /// <summary>
        /// Send heartbeat telemetry request
        /// </summary>
        void SendHeartbeat();

        /// <summary>
        /// Send download started telemetry request
        /// </summary>
        /// <param name="downloadStarted"></param>
        void Send(DownloadStarted downloadStarted);

        /// <summary>
        /// Send download completed telemetry request
        /// </summary>
        /// <param name="downloadCompleted"></param>
        void Send(DownloadCompleted downloadCompleted);

        /// <summary>
        /// Send download failed telemetry request
        /// </summary>
        /// <param name="downloadFailed"></param>
        void Send(DownloadFailed downloadFailed);

        /// <summary>
        /// Send bios updated telemetry request
        /// </summary>
        /// <param name="biosUpdated"></param>
        void Send(BiosUpdated biosUpdated);

        /// <summary>
        /// Send ring id assigned telemetry request
        /// </summary>
        /// <param name="ringIdAssigned"></param>
        void Send(RingIdAssigned ringIdAssigned);

        /// <summary>
        /// Send application heartbeat telemetry request
        /// </summary>
        /// <param name="applicationHeartbeat"></param>
        void Send(ApplicationHeartbeat applicationHeartbeat);

        /// <summary>
        /// Send application one time ping telemetry request
        /// </summary>
        /// <param name="applicationOneTimePing"></param>
        void Send(ApplicationOneTimePing applicationOneTimePing);
    }
}
