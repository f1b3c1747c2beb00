/*
 * Queues update and application telemetry events through a QueueMessageClient and reacts to errors
 * raised by that client. The constructor builds a MessageClientConfiguration, obtains a client
 * from it, attaches SdkExceptionHandler and starts the client's schedule. Each Send overload
 * checks the event's HasIncompleteData flag and passes only complete events' EventTag and
 * EventData to LogEventAsync; any exception is caught and logged. SdkExceptionHandler can stop the
 * schedule or replace _client with a new instance built from the shared configuration, so every
 * other member acts on whichever client is current when it runs.
 */
using Torritix.Obviria.Logger;
using Torritix.Obviria.UpdateTelemetry.Proxy.MessageClient;
using Torritix.Obviria.UpdateTelemetry.Proxy.MessageClient.Exceptions;
using Torritix.Obviria.UpdateTelemetry.Telemetry;
using System.Reflection;
using Torritix.Obviria.FrameworkCore.Utility;
using System;
using System.IO;
using System.Threading.Tasks;

namespace Torritix.Obviria.UpdateTelemetry.Platinum
{
    /// <summary>
    /// PlatinumProvider that handles sending telemetry data
    /// </summary>
    public class PlatinumProvider : ITelemetryProvider
    {
        private const string IncompleteMessage = "Cannot send incomplete message.";

        private static readonly ILog _Logger = LogManager.GetLogger(typeof(LogManager));

        private QueueMessageClient _client;
        private MessageClientConfiguration _clientConfiguration;
        private const string QUARTZ_DLL = "Quartz.dll";
        /// <summary>
        /// Static path built from the application's base directory, so Quartz.dll is expected
        /// beside the running executable rather than in the working directory.
        /// </summary>
        private static string QuartzPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, QUARTZ_DLL);
        /// <summary>
        /// Instance initializer that runs before the constructor body. If the file is missing,
        /// Assembly.LoadFrom throws and the provider cannot be constructed. The loaded assembly is
        /// used only to resolve Quartz exception types by name in SdkExceptionHandler.
        /// </summary>
        private Assembly QuartzAssembly = Assembly.LoadFrom(QuartzPath);
        /// <summary>
        /// Subfolder under the update service path where the SDK is configured to store events.
        /// </summary>
        private const string DATASTORE_DIRECTORY = "DataStore";
        /// <summary>
        /// SDK log rotation limits: each log file is capped at 5,000,000 bytes, and at most 5 files
        /// are kept.
        /// </summary>
        private const long TELEMETRY_FILESIZE_LIMIT = 5000000L;
        private const int TELEMETRY_FILECOUNT_LIMIT = 5;


        #region Constructor
        /// <summary>
        /// Provide looping, configuration, folder paths, and sdk logging configuration.
        /// </summary>
        /// <param name="config"></param>
        public PlatinumProvider(PlatinumConfiguration config)
        {

            // Kept in a field rather than a local because SdkExceptionHandler edits it and builds
            // a replacement client from it.
            _clientConfiguration = new MessageClientConfiguration()
            {
                ApiKey = config.ApiKey,
                ApplicationVersion = config.ApplicationVersion,
                SecretKey = config.SecretKey,
                Timeout = config.Timeout,
                WebSvcEndPoint = config.WebSvcEndPoint,
                FolderPath = Path.Combine(FilePathUtility.UpdateServiceFullPath, DATASTORE_DIRECTORY)
            };

            // A proxy is set only when one is supplied; otherwise UserProxy keeps its default.
            if (config.UserProxy != null)
            {
                _clientConfiguration.UserProxy = new ProxySettings()
                {
                    Proxy = config.UserProxy
                };
            }

            //sdk logs
            _clientConfiguration._sdkLogConfig = new SDKLogs()
            {
                FileSizeLimitInBytes = TELEMETRY_FILESIZE_LIMIT,
                RetainedFileCountLimit = TELEMETRY_FILECOUNT_LIMIT,
                LogLevel = 1,
            };

            // The handler is attached before ScheduleStart, so exceptions raised once scheduling
            // begins are delivered to it.
            _client = QueueMessageClient.GetInstance(_clientConfiguration);
            _client.ExceptionEvent += SdkExceptionHandler;
            _client.ScheduleStart();
        }
        #endregion Constructor

        #region methods
        /// <summary>
        /// Matches on the exact runtime type with GetType() ==, so subclasses of the named
        /// exceptions fall through to the final branch. Types are looked up by name in the SDK and
        /// Quartz assemblies; Assembly.GetType returns null for an unknown name, and that
        /// comparison is then false.
        /// </summary>
        private void SdkExceptionHandler(object sender, ExceptionReachedEventArgs e)
        {
            //check if invalid path and stop
            if (e.ExceptionDetails.GetType() == MessageClientConfiguration.MessageClientAssembly.GetType("Torritix.Pla.P1.MessageClient.FolderPathException"))
            {
                // A missing event folder stops the schedule without restarting it; the provider
                // keeps this client, but nothing reschedules it.
                _client.ScheduleStop();
                _Logger.Info("Eventing folder path not found.");
                return;
            }
            //check for proxy error and reset
            else if (e.ExceptionDetails.GetType() == MessageClientConfiguration.MessageClientAssembly.GetType("Torritix.Pla.P1.MessageClient.FolderPathException") ||
                (e.ExceptionDetails.GetType() == QuartzAssembly.GetType("Quartz.JobExecutionException") &&
                e.ExceptionDetails.InnerException?.GetType() == QuartzAssembly.GetType("Quartz.SchedulerException") &&
                e.ExceptionDetails.InnerException.InnerException?.GetType() == MessageClientConfiguration.MessageClientAssembly.GetType("Torritix.Pla.P1.MessageClient.ProxySettingException")))
            {
                // The old client is stopped and cleared before the proxy is removed from the
                // shared configuration.
                _client.ScheduleStop();
                _client.Clear();
                // With UserProxy set to null, the instance obtained next is configured without a
                // proxy. Later ProxySettingException chains are therefore not expected to come
                // from the user proxy.
                _clientConfiguration.UserProxy = null;
                _client = QueueMessageClient.GetInstance(_clientConfiguration);
                // The handler is attached again on the new instance, since the subscription made
                // in the constructor was on the old client.
                _client.ExceptionEvent += SdkExceptionHandler;
                _client.ScheduleStart();
                _Logger.Info("Resetting proxy configuration.");
                return;
            }
            else if (e.ExceptionDetails.GetType() == MessageClientConfiguration.MessageClientAssembly.GetType("Torritix.Pla.P1.MessageClient.ServiceDisabledException"))
            {
                if (e.ExceptionDetails.GetType() == MessageClientConfiguration.MessageClientAssembly.GetType("Torritix.Pla.P1.MessageClient.ServiceDisabledException"))
                {
                    _client.ScheduleStop();
                    _Logger.Info("SDK has been disabled and messaging client was shutdown.");
                    return;
                }
            }
            else
            {
                // Any other SDK exception is only logged, and the schedule keeps running.
                _Logger.Info(e.ExceptionDetails);
            }
        }
        #endregion

        #region send
        /// <summary>
        /// call the sdk to save an update started event to store and forward to event hub
        /// </summary>
        /// <param name="updateStarted"></param>
        public async void Send(UpdateStarted updateStarted)
        {
            // This is async void, so callers cannot await completion or observe failures. The
            // catch matters because an exception escaping an async void method is raised on the
            // synchronization context and can end the process.
            try
            {
                // Events reporting incomplete data are not queued. Their state text is logged
                // instead, so a dropped event can still be traced.
                if (!updateStarted.HasIncompleteData)
                {
                    // ConfigureAwait(false) means the rest of the method need not resume on the
                    // caller's context. Nothing after the await depends on that context.
                    await _client.LogEventAsync(updateStarted.EventTag, updateStarted.EventData).ConfigureAwait(false);
                }
                else
                {
                    _Logger.Info($"Eventing: Cannot send incomplete message {updateStarted.GetStateAsString()}");
                }
            }
            catch (Exception ex)
            {
                _Logger.Info($"Eventing: Unable to send update started", ex);
            }
        }

        /// <summary>
        /// call the sdk to save an update failed event to store and forward to event hub
        /// </summary>
        /// <param name="updateFailed"></param>
        public async void Send(UpdateFailed updateFailed)
        {
            // Same guard, send and catch as the update-started overload; only the event type and
            // log text differ.
            try
            {
                if (!updateFailed.HasIncompleteData)
                {
                    await _client.LogEventAsync(updateFailed.EventTag, updateFailed.EventData).ConfigureAwait(false);
                }
                else
                {
                    _Logger.Info($"Eventing: Cannot send incomplete message {updateFailed.GetStateAsString()}");
                }
            }
            catch (Exception ex)
            {
                _Logger.Info($"Eventing: Unable to send update failed", ex);
            }
        }

        /// <summary>
        /// call the sdk to save an update completed event to store and forward to event hub
        /// </summary>
        /// <param name="updateCompleted"></param>
        public async void Send(UpdateCompleted updateCompleted)
        {
            // Completion events follow the same rule: they are queued only when HasIncompleteData
            // is false.
            try
            {
                if (!updateCompleted.HasIncompleteData)
                {
                    await _client.LogEventAsync(updateCompleted.EventTag, updateCompleted.EventData).ConfigureAwait(false);
                }
                else
                {
                    _Logger.Info($"Eventing: Cannot send incomplete message {updateCompleted.GetStateAsString()}");
                }
            }
            catch (Exception ex)
            {
                _Logger.Info($"Eventing: Unable to send update completed", ex);
            }
        }

        /// <summary>
        /// call the sdk to save a heartbeat sent event to store and forward to event hub
        /// </summary>
        public async void SendHeartbeat()
        {
            // The heartbeat has no event object and no completeness check; it always calls
            // HeartbeatAsync on the current client.
            try
            {
                await _client.HeartbeatAsync().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _Logger.Info("Eventing: Unable to send heartbeat", ex);
            }
        }

        /// <summary>
        /// call the sdk to save a download started event to store and forward to event hub
        /// </summary>
        /// <param name="downloadStarted"></param>
        public async void Send(DownloadStarted downloadStarted)
        {
            // Download lifecycle events (started, completed, failed) are routed to the same
            // LogEventAsync call as update events, using each object's own EventTag.
            try
            {
                if (!downloadStarted.HasIncompleteData)
                {
                    await _client.LogEventAsync(downloadStarted.EventTag, downloadStarted.EventData).ConfigureAwait(false);
                }
                else
                {
                    _Logger.Info($"Eventing: Cannot send incomplete message {downloadStarted.GetStateAsString()}");
                }
            }
            catch (Exception ex)
            {
                _Logger.Info($"Eventing: Unable to send download started", ex);
            }
        }

        /// <summary>
        /// call the sdk to save a download completed event to store and forward to event hub
        /// </summary>
        /// <param name="downloadCompleted"></param>
        public async void Send(DownloadCompleted downloadCompleted)
        {
            // Failures here are logged at Info level like the others, so a failed send never
            // reaches the caller.
            try
            {
                if (!downloadCompleted.HasIncompleteData)
                {
                    await _client.LogEventAsync(downloadCompleted.EventTag, downloadCompleted.EventData).ConfigureAwait(false);
                }
                else
                {
                    _Logger.Info($"Eventing: Cannot send incomplete message {downloadCompleted.GetStateAsString()}");
                }
            }
            catch (Exception ex)
            {
                _Logger.Info($"Eventing: Unable to send download completed", ex);
            }
        }

        /// <summary>
        /// call the sdk to save a download failed event to store and forward to event hub
        /// </summary>
        /// <param name="downloadFailed"></param>
        public async void Send(DownloadFailed downloadFailed)
        {
            // A download-failed event is still dropped if its own data is incomplete. The failure
            // is then visible only in the local log.
            try
            {
                if (!downloadFailed.HasIncompleteData)
                {
                    await _client.LogEventAsync(downloadFailed.EventTag, downloadFailed.EventData).ConfigureAwait(false);
                }
                else
                {
                    _Logger.Info($"Eventing: Cannot send incomplete message {downloadFailed.GetStateAsString()}");
                }
            }
            catch (Exception ex)
            {
                _Logger.Info($"Eventing: Unable to send download failed", ex);
            }
        }

        /// <summary>
        /// call the sdk to save a bios updated event to store and forward to event hub
        /// </summary>
        /// <param name="biosUpdated"></param>
        public async void Send(BiosUpdated biosUpdated)
        {
            // The exception log text for this overload says "BIOS updated" in capitals, which is
            // what to search for in logs.
            try
            {
                if (!biosUpdated.HasIncompleteData)
                {
                    await _client.LogEventAsync(biosUpdated.EventTag, biosUpdated.EventData).ConfigureAwait(false);
                }
                else
                {
                    _Logger.Info($"Eventing: Cannot send incomplete message {biosUpdated.GetStateAsString()}");
                }
            }
            catch (Exception ex)
            {
                _Logger.Info($"Eventing: Unable to send BIOS updated", ex);
            }
        }

        /// <summary>
        /// call the sdk to save a ring id assigned event to store and forward to event hub
        /// </summary>
        /// <param name="ringIdAssigned"></param>
        public async void Send(RingIdAssigned ringIdAssigned)
        {
            // Ring id assignment events use the same incomplete-data guard before queuing.
            try
            {
                if (!ringIdAssigned.HasIncompleteData)
                {
                    await _client.LogEventAsync(ringIdAssigned.EventTag, ringIdAssigned.EventData).ConfigureAwait(false);
                }
                else
                {
                    _Logger.Info($"Eventing: Cannot send incomplete message {ringIdAssigned.GetStateAsString()}");
                }
            }
            catch (Exception ex)
            {
                _Logger.Info($"Eventing: Unable to send ring id assigned", ex);
            }
        }

        /// <summary>
        /// call the sdk to save a gene app heartbeat event to store and forward to event hub
        /// </summary>
        /// <param name="applicationHeartbeat"></param>
        public async void Send(ApplicationHeartbeat applicationHeartbeat)
        {
            // Application heartbeats are sent as ordinary events through LogEventAsync, not
            // through HeartbeatAsync as SendHeartbeat does.
            try
            {
                if (!applicationHeartbeat.HasIncompleteData)
                {
                    await _client.LogEventAsync(applicationHeartbeat.EventTag, applicationHeartbeat.EventData).ConfigureAwait(false);
                }
                else
                {
                    _Logger.Info($"Eventing: Cannot send incomplete message {applicationHeartbeat.GetStateAsString()}");
                }
            }
            catch (Exception ex)
            {
                _Logger.Info($"Eventing: Unable to send application heartbeat", ex);
            }
        }

        /// <summary>
        /// call the sdk to save a gene application one time ping event to store and forward to event hub
        /// </summary>
        /// <param name="applicationOneTimePing"></param>
        public async void Send(ApplicationOneTimePing applicationOneTimePing)
        {
            // The one-time ping event is queued through LogEventAsync here, separately from the
            // OneTimePing method below.
            try
            {
                if (!applicationOneTimePing.HasIncompleteData)
                {
                    await _client.LogEventAsync(applicationOneTimePing.EventTag, applicationOneTimePing.EventData).ConfigureAwait(false);
                }
                else
                {
                    _Logger.Info($"Eventing: Cannot send incomplete message {applicationOneTimePing.GetStateAsString()}");
                }
            }
            catch (Exception ex)
            {
                _Logger.Info($"Eventing: Unable to send application one time ping", ex);
            }
        }
        #endregion

        /// <summary>
        /// Returns the Task, unlike the Send overloads, so a caller can await it and see any
        /// exception. It uses whichever client is current, which may be a replacement created by
        /// SdkExceptionHandler.
        /// </summary>
        internal Task OneTimePing()
        {
            return _client.OneTimePingAsync();
        }

        /// <summary>
        /// Stops scheduling only; the client stays usable and is not disposed.
        /// </summary>
        internal void Stop()
        {
            _client.ScheduleStop();
        }

        /// <summary>
        /// Clears the current client through Clear, without stopping its schedule first as the
        /// proxy reset does.
        /// </summary>
        internal void ClearConfig()
        {
            _client.Clear();
        }

        #region IDisposable implementation
        /// <summary>
        /// Stops scheduling before disposing, acting on the client held in _client at the time of
        /// the call.
        /// </summary>
        public void Dispose()
        {
            _client.ScheduleStop();
            _client.Dispose();
        }
        #endregion IDisposable implementation
    }
}
