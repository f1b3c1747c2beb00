// Stand-in for the Platinum P1 MessageClient SDK's QueueMessageClient (the SDK is not served as a package): a
// store-and-forward client. Each event is written as a JSON file into the store folder and then posted to
// "<WebSvcEndPoint>/events" over HTTP (X-Api-Key header, X-Signature = HMAC-SHA256 of the body with the secret key);
// a posted event leaves the store, one that could not be posted waits there for the next attempt, which a Quartz
// job makes every minute while the schedule runs. Errors of the scheduled job reach ExceptionEvent: a missing store
// folder and a policy refusal as themselves, any other as Quartz's JobExecutionException around a SchedulerException
// around the cause (e.g. ProxySettingException).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Quartz;
using Quartz.Impl;
using Torritix.Obviria.UpdateTelemetry.Proxy.MessageClient.Exceptions;
using Torritix.Pla.P1.MessageClient;

namespace Torritix.Obviria.UpdateTelemetry.Proxy.MessageClient
{
    /// <summary>
    /// Keeps telemetry events in a local store and posts them to the endpoint.
    /// </summary>
    public sealed class QueueMessageClient : IDisposable
    {
        private const string ClientKey = "QueueMessageClient";

        private const string EventFilePattern = "*.event.json";

        private const string OneTimePingMarker = "OneTimePing.sent";

        private static readonly TimeSpan ForwardInterval = TimeSpan.FromMinutes(1);

        /// <summary>One forward at a time per process, so that no stored event is posted twice.</summary>
        private static readonly SemaphoreSlim _ForwardLock = new SemaphoreSlim(1, 1);

        private readonly MessageClientConfiguration _Configuration;

        private readonly SdkLog _Log;

        private IScheduler _Scheduler;

        private QueueMessageClient(MessageClientConfiguration configuration)
        {
            _Configuration = configuration;
            _Log = new SdkLog(Path.Combine(configuration.FolderPath, "Logs"), configuration._sdkLogConfig);
        }

        /// <summary>
        /// Raised with the errors of the scheduled work.
        /// </summary>
        public event EventHandler<ExceptionReachedEventArgs> ExceptionEvent;

        /// <summary>
        /// Creates a client with the given settings.
        /// </summary>
        /// <param name="configuration">The settings.</param>
        /// <returns>The client.</returns>
        public static QueueMessageClient GetInstance(MessageClientConfiguration configuration)
        {
            return new QueueMessageClient(configuration);
        }

        /// <summary>
        /// Starts the scheduled posting of the stored events.
        /// </summary>
        public void ScheduleStart()
        {
            try
            {
                Directory.CreateDirectory(_Configuration.FolderPath);
            }
            catch (Exception ex)
            {
                OnException(new FolderPathException($"The event store '{_Configuration.FolderPath}' cannot be created.", ex));
                return;
            }

            if (_Scheduler != null)
            {
                return;
            }

            var properties = new NameValueCollection
            {
                ["quartz.scheduler.instanceName"] = "PlatinumMessageClient-" + Guid.NewGuid().ToString("N"),
                ["quartz.threadPool.threadCount"] = "1",
            };
            IScheduler scheduler = new StdSchedulerFactory(properties).GetScheduler().GetAwaiter().GetResult();
            scheduler.Context.Put(ClientKey, this);
            scheduler.ListenerManager.AddJobListener(new ForwardJobListener(this));
            IJobDetail job = JobBuilder.Create<ForwardJob>().WithIdentity("forward").Build();
            ITrigger trigger = TriggerBuilder.Create()
                .StartAt(DateTimeOffset.UtcNow.Add(ForwardInterval))
                .WithSimpleSchedule(schedule => schedule.WithInterval(ForwardInterval).RepeatForever())
                .Build();
            scheduler.ScheduleJob(job, trigger).GetAwaiter().GetResult();
            scheduler.Start().GetAwaiter().GetResult();
            _Scheduler = scheduler;
            _Log.Write(0, "Schedule started");
        }

        /// <summary>
        /// Stops the scheduled posting; the stored events stay.
        /// </summary>
        public void ScheduleStop()
        {
            IScheduler scheduler = Interlocked.Exchange(ref _Scheduler, null);
            if (scheduler != null)
            {
                scheduler.Shutdown(false).GetAwaiter().GetResult();
                _Log.Write(0, "Schedule stopped");
            }
        }

        /// <summary>
        /// Deletes the stored events and the one-time ping mark.
        /// </summary>
        public void Clear()
        {
            _ForwardLock.Wait();
            try
            {
                if (Directory.Exists(_Configuration.FolderPath))
                {
                    foreach (string file in Directory.GetFiles(_Configuration.FolderPath, EventFilePattern).Concat(Directory.GetFiles(_Configuration.FolderPath, OneTimePingMarker)))
                    {
                        File.Delete(file);
                    }
                }
            }
            finally
            {
                _ForwardLock.Release();
            }

            _Log.Write(1, "Store cleared");
        }

        /// <summary>
        /// Stores an event and posts the store.
        /// </summary>
        /// <param name="eventTag">The tag the endpoint filters the event by.</param>
        /// <param name="data">The event's data.</param>
        /// <returns>The posting; it fails when the store could not be posted (the event then stays stored).</returns>
        public Task LogEventAsync(string eventTag, List<KeyValuePair<string, string>> data)
        {
            Store(eventTag, data);
            return ForwardAsync();
        }

        /// <summary>
        /// Stores and posts a heartbeat of the application.
        /// </summary>
        /// <returns>The posting.</returns>
        public Task HeartbeatAsync()
        {
            return LogEventAsync("urn:platinum:heartbeat", new List<KeyValuePair<string, string>>());
        }

        /// <summary>
        /// Stores and posts the SDK's one-time ping, unless this store has sent it before.
        /// </summary>
        /// <returns>The posting.</returns>
        public Task OneTimePingAsync()
        {
            string marker = Path.Combine(_Configuration.FolderPath, OneTimePingMarker);
            if (File.Exists(marker))
            {
                return Task.FromResult(0);
            }

            Directory.CreateDirectory(_Configuration.FolderPath);
            File.WriteAllText(marker, DateTime.UtcNow.ToString("o"));
            return LogEventAsync("urn:platinum:onetimeping", new List<KeyValuePair<string, string>>());
        }

        /// <inheritdoc />
        public void Dispose()
        {
            ScheduleStop();
        }

        private void Store(string eventTag, List<KeyValuePair<string, string>> data)
        {
            try
            {
                Directory.CreateDirectory(_Configuration.FolderPath);
            }
            catch (Exception ex)
            {
                throw new FolderPathException($"The event store '{_Configuration.FolderPath}' cannot be created.", ex);
            }

            var record = new EventRecord
            {
                EventTag = eventTag,
                ApplicationVersion = _Configuration.ApplicationVersion,
                TimeStamp = DateTime.UtcNow.ToString("o"),
                Data = data ?? new List<KeyValuePair<string, string>>(),
            };
            string name = $"{DateTime.UtcNow.Ticks:D19}-{Guid.NewGuid():N}.event.json";
            using (var stream = File.Create(Path.Combine(_Configuration.FolderPath, name)))
            {
                new DataContractJsonSerializer(typeof(EventRecord)).WriteObject(stream, record);
            }

            _Log.Write(0, $"Stored {eventTag} as {name}");
        }

        /// <summary>
        /// Posts the stored events, oldest first, removing each one the endpoint accepted. It holds no thread while it
        /// waits for the endpoint: under Mono a blocking request holds a pool thread, which queued work then lacks.
        /// </summary>
        internal async Task ForwardAsync()
        {
            if (string.IsNullOrWhiteSpace(_Configuration.WebSvcEndPoint))
            {
                _Log.Write(1, "No endpoint configured; the events stay stored");
                return;
            }

            await _ForwardLock.WaitAsync().ConfigureAwait(false);
            try
            {
                if (!Directory.Exists(_Configuration.FolderPath))
                {
                    throw new FolderPathException($"The event store '{_Configuration.FolderPath}' does not exist.", null);
                }

                foreach (string file in Directory.GetFiles(_Configuration.FolderPath, EventFilePattern).OrderBy(item => item, StringComparer.Ordinal))
                {
                    await PostAsync(File.ReadAllBytes(file)).ConfigureAwait(false);
                    File.Delete(file);
                    _Log.Write(0, $"Posted {Path.GetFileName(file)}");
                }
            }
            finally
            {
                _ForwardLock.Release();
            }
        }

        private async Task PostAsync(byte[] body)
        {
            var request = (HttpWebRequest)WebRequest.Create(_Configuration.WebSvcEndPoint.TrimEnd('/') + "/events");
            request.Method = "POST";
            request.ContentType = "application/json";
            request.Proxy = _Configuration.UserProxy?.Proxy;
            if (_Configuration.Timeout > TimeSpan.Zero)
            {
                request.Timeout = (int)_Configuration.Timeout.TotalMilliseconds;
            }

            request.Headers["X-Api-Key"] = _Configuration.ApiKey ?? string.Empty;
            if (!string.IsNullOrEmpty(_Configuration.SecretKey))
            {
                using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(_Configuration.SecretKey)))
                {
                    request.Headers["X-Signature"] = Convert.ToBase64String(hmac.ComputeHash(body));
                }
            }

            try
            {
                using (Stream stream = await request.GetRequestStreamAsync().ConfigureAwait(false))
                {
                    await stream.WriteAsync(body, 0, body.Length).ConfigureAwait(false);
                }

                using (await request.GetResponseAsync().ConfigureAwait(false))
                {
                }
            }
            catch (WebException ex)
            {
                var status = (ex.Response as HttpWebResponse)?.StatusCode;
                _Log.Write(2, $"Posting failed: {ex.Status} {status}");
                switch (status)
                {
                    case HttpStatusCode.Forbidden:
                        throw new ServicePolicyException("The endpoint refused the event by its policy.", ex);
                    case HttpStatusCode.Gone:
                        throw new ServiceDisabledException("The endpoint has disabled this client.", ex);
                    case HttpStatusCode.ProxyAuthenticationRequired:
                        throw new ProxySettingException("The proxy refused the credentials.", ex);
                }

                if (ex.Status == WebExceptionStatus.ProxyNameResolutionFailure)
                {
                    throw new ProxySettingException("The proxy cannot be found.", ex);
                }

                throw;
            }
        }

        private void OnException(Exception exception)
        {
            _Log.Write(3, exception.ToString());
            ExceptionEvent?.Invoke(this, new ExceptionReachedEventArgs(exception));
        }

        /// <summary>An event as stored and posted.</summary>
        [DataContract]
        private sealed class EventRecord
        {
            [DataMember(Order = 0)]
            public string EventTag { get; set; }

            [DataMember(Order = 1)]
            public string ApplicationVersion { get; set; }

            [DataMember(Order = 2)]
            public string TimeStamp { get; set; }

            [DataMember(Order = 3)]
            public List<KeyValuePair<string, string>> Data { get; set; }
        }

        /// <summary>The scheduled posting of the store.</summary>
        [DisallowConcurrentExecution]
        private sealed class ForwardJob : IJob
        {
            public async Task Execute(IJobExecutionContext context)
            {
                var client = (QueueMessageClient)context.Scheduler.Context.Get(ClientKey);
                try
                {
                    await client.ForwardAsync().ConfigureAwait(false);
                }
                catch (Exception ex) when (ex is FolderPathException || ex is ServicePolicyException)
                {
                    client.OnException(ex);
                }
                catch (Exception ex)
                {
                    throw new JobExecutionException(new SchedulerException("Posting the stored events failed.", ex));
                }
            }
        }

        /// <summary>Hands the errors of the scheduled posting to <see cref="ExceptionEvent"/>.</summary>
        private sealed class ForwardJobListener : IJobListener
        {
            private readonly QueueMessageClient _Client;

            public ForwardJobListener(QueueMessageClient client)
            {
                _Client = client;
            }

            public string Name => "PlatinumForwardJobListener";

            public Task JobToBeExecuted(IJobExecutionContext context, CancellationToken cancellationToken = default(CancellationToken))
            {
                return Task.FromResult(0);
            }

            public Task JobExecutionVetoed(IJobExecutionContext context, CancellationToken cancellationToken = default(CancellationToken))
            {
                return Task.FromResult(0);
            }

            public Task JobWasExecuted(IJobExecutionContext context, JobExecutionException jobException, CancellationToken cancellationToken = default(CancellationToken))
            {
                if (jobException != null)
                {
                    _Client.OnException(jobException);
                }

                return Task.FromResult(0);
            }
        }
    }
}
