using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.ServiceModel;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Configuration.Provider;
using Torritix.Obviria.Configuration.Storage;
using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.FrameworkCore.ApplicationModel;
using Torritix.Obviria.FrameworkCore.ObjectExtension;
using Torritix.Obviria.FrameworkCore.Utility;
using Torritix.Obviria.Logger;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Obviria.ServiceShell.Logger;
using Torritix.Obviria.ServiceShell.Proxy;
using Torritix.Obviria.ServiceShell.Core.Channels;
using Torritix.Obviria.ServiceShell.Core.Channels.ValidatedNamedPipe;
using Torritix.Obviria.UpdateTelemetry.Platinum;
using Torritix.Obviria.Update;
using Torritix.Obviria.Update.Operations;
using Torritix.Obviria.Update.Operations.Domain;
using Torritix.Obviria.Update.Plugin;
using Torritix.Obviria.UserSettings.Configuration;
using Serialize.Linq.Nodes;
using Settings = Torritix.Obviria.UserSettings.Configuration.Settings;
using System;
using System.Linq;

namespace Torritix.Obviria.Update
{
    /// <summary>
    /// Implements the IUpdate interface to provide update operations.
    /// </summary>
    [ServiceBehavior(
        InstanceContextMode = InstanceContextMode.Single,
        IncludeExceptionDetailInFaults = true)]
    public sealed partial class Update : IUpdate, IDisposable
    {
        /// <summary>
        /// With InstanceContextMode.Single, this one instance serves every client for the life of
        /// the host, so these fields are shared by all callers.
        /// </summary>
        private readonly PluginManager _GlobalPluginManager;

        private readonly Task _GlobalPluginLoadTask;

        private readonly OperationContainer _OperationContainer;

        private readonly UpdateScheduler _UpdateScheduler;

        /// <summary>
        /// Initializes a new instance of the <see cref="Update" /> class.
        /// </summary>
        public Update()
        {
            // Configure service configuration object.
            ConfigManager.Configure(
                typeof(ServiceCfg),
                new FirstReadLastWriteSelector(new RegistryStorage("HKLM\\SOFTWARE\\TORRITIX\\UpdateService\\Service")),
                handleException: true);

            // Determine if the service has been upgraded.
            var currentServiceVersion = typeof(Settings).Assembly.GetName().Version;
            Version lastServiceVersion = null;
            try
            {
                // The Version constructor throws if the stored value is missing or cannot be
                // parsed. The catch below then leaves lastServiceVersion null, and the constructor
                // goes on to overwrite the stored value with the current version.
                lastServiceVersion = new Version(ServiceCfg.LastServiceStartVersion);
                _Logger.Info(
                    $"Current service version is {currentServiceVersion}  The last service start version was {lastServiceVersion}");
            }
            catch (Exception ex)
            {
                _Logger.Debug(ex.Message, ex);
                _Logger.Error(
                    $"Unable to determine the last service start version. The current version is {currentServiceVersion}");
            }

            // Update the service version so we can determine next time if the service has been upgraded.
            ServiceCfg.LastServiceStartVersion = currentServiceVersion.ToString();
            // This static is set once here, before the operation container exists, so every
            // operation started later sees the configured download host.
            RemoteFile.baseDownloadLocation = ServiceCfg.DownloadHost;
            
            // Configure user settings.
            ConfigManager.Configure(
                typeof(Settings),
                new CacheProvider(SettingsStorage.SettingsRegistryStorage),
                handleException: true);

            ConfigManager.Configure(
                typeof(MiscSettings),
                new FirstReadLastWriteSelector(SettingsStorage.SettingsRegistryStorage),
                handleException: true);

            // Start monitoring the service state.
            var serviceStateMonitor =
                StateMonitorFactory.CreateServiceInstance();

            // This version comes from this assembly, while the upgrade check above reads the
            // version of the assembly that holds Settings.
            serviceStateMonitor.ServiceVersion = typeof(Update).Assembly.GetName().Version;
            serviceStateMonitor.CurrentServiceState = Configuration.ServiceStateMonitor.ServiceStates.Ready;

            // Set up the global plugin environment.
            _GlobalPluginManager = new PluginManager(PluginGroup.Global);
            // The load is not awaited, so the constructor returns while global plugins may still
            // be loading. Dispose chains the unload onto this same task.
            _GlobalPluginLoadTask = _GlobalPluginManager.LoadAsync(CancellationToken.None);

            // Set up the operation container.
            _OperationContainer = new OperationContainer();

            // The scheduler is created last and given this instance, so every other field is
            // already assigned when it is handed out.
            _UpdateScheduler = new UpdateScheduler(this);
        }

        #region IDisposable

        /// <summary>
        /// Releases all resources used by the <see cref="Update" /> class.
        /// </summary>
        public void Dispose()
        {
            // The scheduler is stopped before the plugins are unloaded. The unload is chained with
            // ContinueWith, so it runs whether loading finished, faulted or was canceled. Unwrap
            // makes Wait block until the unload task itself ends, not merely until it is created.
            // A fault in the unload surfaces from Wait as an AggregateException.
            _UpdateScheduler.Dispose();
            // Tell plugin manager the service is unloading and wait till all running plugins are unloaded.
            _GlobalPluginLoadTask.ContinueWith(task => _GlobalPluginManager.UnloadAsync(ModuleUnloadReason.ServiceUnload, CancellationToken.None)).Unwrap().Wait();
        }

        #endregion

        #region IUpdate Members

        /// <summary>
        /// Gets the activity log.
        /// </summary>
        /// <param name="applicationInfo">The application information.</param>
        /// <param name="timeRange">The time range to filter log entries.</param>
        /// <param name="language">The language of the log.</param>
        /// <param name="logFormat">The log format.</param>
        /// <param name="packageType">The package type.</param>
        /// <returns>a Stream of the activity log</returns>
        public Stream GetActivityLog(
            ApplicationInfo applicationInfo,
            TimeRange timeRange,
            Language language,
            LogFormat logFormat = LogFormat.Enhanced,
            PackageType packageType = PackageType.Update)
        {
            _Logger.Debug("Getting activity log. " +
                $"application name = '{applicationInfo.Name}', time range = '{timeRange.From} - {timeRange.To}', " +
                $"language = '{language.Name}', log format = '{logFormat}', package type = '{packageType}'");

            _Logger.ActivityNormal(
                applicationInfo.Name,
                "Getting activity log...");

            // One-time events are checked here without proxy information, so proxy selection gets
            // null.
            CheckAndSendOneTimeEventsIfNeeded(applicationInfo);

            return new ActivityLog().ActivityLogGetStream(FilePathUtility.ActivityLogPathName, applicationInfo.Name, timeRange, language, logFormat, packageType);
        }

        /// <summary>
        /// Gets the inventory data.
        /// </summary>
        /// <param name="applicationInfo">The application information.</param>
        /// <returns>a GUID that uniquely identifies an individual operation request.</returns>
        public Guid GetInventoryData(ApplicationInfo applicationInfo)
        {
            CheckAndSendOneTimeEventsIfNeeded(applicationInfo);

            _Logger.Debug("Getting inventory data...");

            _Logger.ActivityNormal(
                applicationInfo.Name,
                "Getting inventory data...");

            return _OperationContainer.Start(new GetInventoryDataOperation(applicationInfo));
        }

        /// <summary>
        /// Gets the update history.
        /// </summary>
        /// <param name="applicationInfo">The application information.</param>
        /// <returns>a Stream of the update history</returns>
        public Stream GetUpdateHistory(ApplicationInfo applicationInfo)
        {
            CheckAndSendOneTimeEventsIfNeeded(applicationInfo);

            _Logger.Debug($"Getting update history. application name = '{applicationInfo.Name}'");

            _Logger.ActivityNormal(
                applicationInfo.Name,
                "Getting update history...");

            return new ActivityLog().UpdateHistoryGetStream(FilePathUtility.ActivityLogPathName, applicationInfo.Name);
        }

        /// <summary>
        /// Gets the last check.
        /// </summary>
        /// <param name="applicationInfo">The application information.</param>
        /// <returns>a DateTime of the last check timestamp</returns>
        public DateTime GetLastCheck(ApplicationInfo applicationInfo)
        {
            CheckAndSendOneTimeEventsIfNeeded(applicationInfo);

            _Logger.Debug("Checking last update...");

            _Logger.ActivityNormal(
                applicationInfo.Name,
                "Checking last update...");

            var lastCheck = ServiceCfg.LastCheckTimestamp;
            _Logger.Debug("Last update check time: " + lastCheck);

            _Logger.ActivityNormal(
                applicationInfo.Name,
                "Last update check time: " + lastCheck);

            return lastCheck;
        }

        /// <summary>
        /// Gets the last update.
        /// </summary>
        /// <param name="applicationInfo">The application information.</param>
        /// <returns>a DateTime of the last update timestamp</returns>
        public DateTime GetLastUpdate(ApplicationInfo applicationInfo)
        {
            _Logger.Debug("Checking last successful update operation...");

            _Logger.ActivityNormal(
                applicationInfo.Name,
                "Checking last successful update operation...");

            var lastUpdate = ServiceCfg.LastUpdateTimestamp;
            _Logger.Debug("Last successful update perform time: " + lastUpdate);

            _Logger.ActivityNormal(
                applicationInfo.Name,
                "Last update performed time: " + lastUpdate);

            return lastUpdate;
        }

        /// <summary>
        /// Gets the applicable updates.
        /// </summary>
        /// <param name="filter">The update filter.</param>
        /// <param name="applicationInfo">The application information.</param>
        /// <param name="proxyInfo">The proxy information.</param>
        /// <param name="catalogLocation">The catalog location.</param>
        /// <param name="extendedParameters">Optional parameters.</param>
        /// <param name="extendedResults">to use extended dcat and get ExtendedResults back</param>
        /// <returns>
        /// A Guid that uniquely identifies individual operation request.
        /// </returns>
        public Guid GetApplicableUpdatesData(ApplicationInfo applicationInfo, ExpressionNode filter = null, ProxyInfo proxyInfo = null, Uri catalogLocation = null, Dictionary<string, object> extendedParameters = null, bool extendedResults = false)
        {
            CheckAndSendOneTimeEventsIfNeeded(applicationInfo, proxyInfo);

            // Only an explicit true marks a scheduled action. A missing key, null or false all
            // give false.
            bool isScheduledAction = ExtendedParameters.GetValidExtendedParameter<bool?>("IS_SCHEDULED_ACTION", extendedParameters) == true;

            // The returned Guid is the handle for GetOperationProgress and GetOperationResult.
            return _OperationContainer.Start(new GetPdkUpdates(_GlobalPluginManager, applicationInfo, catalogLocation, filter, proxyInfo, extendedParameters, extendedResults), isScheduledAction: isScheduledAction);
        }

        /// <summary>
        /// Gets the applicable updates.
        /// </summary>
        /// <param name="applicationInfo">The application information.</param>
        /// <param name="proxyInfo">The proxy information.</param>
        /// <param name="extendedParameters">Optional parameters.</param>
        /// <returns>
        /// A Guid that uniquely identifies individual operation request.
        /// </returns>
        public Guid GetMandatoryUpdatesData(ApplicationInfo applicationInfo, ProxyInfo proxyInfo = null, Dictionary<string, object> extendedParameters = null)
        {
            CheckAndSendOneTimeEventsIfNeeded(applicationInfo, proxyInfo);

            bool isScheduledAction = ExtendedParameters.GetValidExtendedParameter<bool?>("IS_SCHEDULED_ACTION", extendedParameters) == true;

            return _OperationContainer.Start(new GetPrescribedUpdates(applicationInfo, proxyInfo), isScheduledAction: isScheduledAction);
        }

        /// <summary>
        /// Gets the applicable updates including ignored ISV updates.
        /// </summary>
        /// <param name="filter">The update filter.</param>
        /// <param name="applicationInfo">The application information.</param>
        /// <param name="proxyInfo">The proxy information.</param>
        /// <param name="catalogLocation">The catalog location.</param>
        /// <returns>
        /// A Guid that uniquely identifies individual operation request.
        /// </returns>
        public Guid GetApplicableUpdatesIncludeIsvIgnoreData(ApplicationInfo applicationInfo, ExpressionNode filter = null, ProxyInfo proxyInfo = null, Uri catalogLocation = null)
        {
            CheckAndSendOneTimeEventsIfNeeded(applicationInfo, proxyInfo);

            return _OperationContainer.Start(new GetUpdatesIncludingIsvIgnore(_GlobalPluginManager, applicationInfo, catalogLocation, filter, proxyInfo));
        }

        /// <summary>
        /// Gets the ISV updates.
        /// </summary>
        /// <param name="applicationInfo">The application information.</param>
        /// <param name="proxyInfo">The proxy information.</param>
        /// <returns>
        /// a Guid that uniquely identifies an individual operation request.
        /// </returns>
        public Guid GetApplicableISVUpdatesData(ApplicationInfo applicationInfo, ProxyInfo proxyInfo = null)
        {
            CheckAndSendOneTimeEventsIfNeeded(applicationInfo, proxyInfo);

            return _OperationContainer.Start(new GetIsvUpdates(applicationInfo, proxyInfo));
        }

        /// <summary>
        /// Downloads the updates.
        /// </summary>
        /// <param name="applicationInfo">The application information.</param>
        /// <param name="updateComponents">The update candidates to download.</param>
        /// <param name="proxyInfo">The proxy information.</param>
        /// <param name="catalogLocation">The catalog location.</param>
        /// <param name="extendedParameters">Optional parameters.</param>
        /// <returns>
        /// a Guid that uniquely identifies an individual operation request.
        /// </returns>
        public Guid DownloadUpdates(ApplicationInfo applicationInfo,
                                    List<TorritixUpdatePackageInfo> updateComponents,
                                    ProxyInfo proxyInfo = null,
                                    Uri catalogLocation = null,
                                    Dictionary<string, object> extendedParameters = null)
        {
            _Logger.ActivityNormal(
                applicationInfo.Name,
                "Downloading updates...");

            CheckAndSendOneTimeEventsIfNeeded(applicationInfo, proxyInfo);

            bool isScheduledAction = ExtendedParameters.GetValidExtendedParameter<bool?>("IS_SCHEDULED_ACTION", extendedParameters) == true;

            return _OperationContainer.Start(new DownloadOperation(applicationInfo, updateComponents, proxyInfo), isScheduledAction: isScheduledAction);
        }

        /// <summary>
        /// Applies the updates.
        /// </summary>
        /// <param name="applicationInfo">The application information.</param>
        /// <param name="updateComponents">The update candidates to apply.</param>
        /// <param name="rebootConsent">
        /// Specifies whether the user has given consent for the system to reboot.
        /// <code>true</code> means the user has specified to reboot immediately;
        /// <code>false</code> means the user did not explicitly specify to reboot immediately.
        /// </param>
        /// <param name="proxyInfo">The proxy information.</param>
        /// <param name="catalogLocation">The catalog location.</param>
        /// <param name="extendedParameters">Optional parameters.</param>
        /// <param name="overrideState">Whether an operation with the same type can be triggered.</param>
        /// <param name="extendedResults">to use extended dcat and get ExtendedResults back</param>
        /// <returns>
        /// A GUID that uniquely identifies an individual operation request.
        /// </returns>
        public Guid ApplyUpdates(
            ApplicationInfo applicationInfo, 
            List<TorritixUpdatePackageInfo> updateComponents, 
            bool rebootConsent = false, 
            ProxyInfo proxyInfo = null, 
            Uri catalogLocation = null, 
            Dictionary<string, object> extendedParameters = null, 
            bool overrideState = false,
            bool extendedResults = false)
        {
            _Logger.ActivityNormal(
                applicationInfo.Name,
                $"Applying updates with reboot consent = {rebootConsent}...");

            CheckAndSendOneTimeEventsIfNeeded(applicationInfo, proxyInfo);

            bool isScheduledAction = ExtendedParameters.GetValidExtendedParameter<bool?>("IS_SCHEDULED_ACTION", extendedParameters) == true;

            // This is the only entry point that passes overrideState through to the container.
            return _OperationContainer.Start(
                new ApplyUpdateOperation(
                    applicationInfo, 
                    updateComponents,
                    _GlobalPluginManager, 
                    rebootConsent, 
                    proxyInfo, 
                    catalogLocation,
                    extendedParameters,
                    extendedResults), overrideState, isScheduledAction: isScheduledAction);
        }

        /// <summary>
        /// Start software driver restore operation.
        /// </summary>
        /// <param name="applicationInfo">The application information.</param>
        /// <param name="rebootConsent">
        /// Specifies whether the user has given consent for the system to reboot.
        /// <code>true</code> means the user has specified to reboot immediately;
        /// <code>false</code> means the user did not explicitly specify to reboot immediately.
        /// </param>
        /// <param name="proxyInfo">The proxy information.</param>
        /// <param name="cabFilePath">The CAB (a.k.a. compress file) path.</param>
        /// <returns>
        /// A Guid that uniquely identifies an individual operation request.
        /// </returns>
        public Guid ApplyDriverRestore(ApplicationInfo applicationInfo, 
            bool rebootConsent = false, 
            ProxyInfo proxyInfo = null, 
            Uri cabFilePath = null)
        {
            CheckAndSendOneTimeEventsIfNeeded(applicationInfo, proxyInfo);

            return _OperationContainer.Start(new AdrOperation(applicationInfo, rebootConsent, proxyInfo, cabFilePath));
        }

        /// <summary>
        /// Start software driver restore operation with extended parameters
        /// </summary>
        /// <param name="applicationInfo">The application information.</param>
        /// <param name="rebootConsent">
        /// Specifies whether the user has given consent for the system to reboot.
        /// <code>true</code> means the user has specified to reboot immediately;
        /// <code>false</code> means the user did not explicitly specify to reboot immediately.
        /// </param>
        /// <param name="proxyInfo">The proxy information.</param>
        /// <param name="cabFilePath">The CAB (a.k.a. compress file) path.</param>
        /// <param name="extendedParameters">Optional extended driver restore parameters specified Name/Value Pairs.</param>
        /// <returns>
        /// A Guid that uniquely identifies an individual operation request.
        /// </returns>
        public Guid ApplyDriverRestoreExtParams(ApplicationInfo applicationInfo,
            bool rebootConsent = false,
            ProxyInfo proxyInfo = null,
            Uri cabFilePath = null,
            Dictionary<string, object> extendedParameters = null)
        {
            CheckAndSendOneTimeEventsIfNeeded(applicationInfo, proxyInfo);

            return _OperationContainer.Start(new AdrOperation(applicationInfo, rebootConsent, extendedParameters, proxyInfo, cabFilePath));
        }

        /// <summary>
        /// Applies and locks ISV updates.
        /// </summary>
        /// <param name="applicationInfo">The application information.</param>
        /// <param name="updateComponents">The update candidates to apply.</param>
        /// <param name="rebootConsent">
        /// Specifies whether the user has given consent for the system to reboot.
        /// <code>true</code> means the user has specified to reboot immediately;
        /// <code>false</code> means the user did not explicitly specify to reboot immediately.
        /// </param>
        /// <param name="proxyInfo">The proxy information.</param>
        /// <returns>
        /// A Guid that uniquely identifies an individual operation request.
        /// </returns>
        public Guid ApplyAndLockISVUpdates(
            ApplicationInfo applicationInfo, 
            List<IsvDevice> updateComponents, 
            bool rebootConsent = false, 
            ProxyInfo proxyInfo = null)
        {
            _Logger.ActivityNormal(
                applicationInfo.Name,
                "Applying and locking ISV updates...");

            CheckAndSendOneTimeEventsIfNeeded(applicationInfo, proxyInfo);

            return _OperationContainer.Start(
                new ApplyIsvUpdateOperation(applicationInfo, updateComponents, proxyInfo));
        }

        /// <summary>
        /// Gets the pending install updates.
        /// </summary>
        /// <param name="applicationInfo">The application information.</param>
        /// <returns>pending updates</returns>
        public PendingInstallUpdatesData GetPendingInstallUpdates(ApplicationInfo applicationInfo)
        {
            const string GET_PENDING_UPDATE_TEXT = "Get pending install updates";
            _Logger.ActivityNormal(
                applicationInfo.Name,
                GET_PENDING_UPDATE_TEXT);

            _Logger.Info(GET_PENDING_UPDATE_TEXT);

            var pendingUpdates = PersistentPendingInstallUpdate.Get();

            // A null result from Get is reported as 0 updates and is still returned as null.
            var resultText = $"found [{pendingUpdates?.PendingInstallUpdates.Count ?? 0}] updates";
            _Logger.ActivityNormal(
                applicationInfo.Name,
                resultText);
            
            _Logger.Info(resultText);

            return pendingUpdates;
        }

        /// <summary>
        /// Gets a list of the ISV Locks.
        /// </summary>
        /// <returns>a List of ISVComponent objects that are locked</returns>
        public List<ISVComponent> GetISVLocks()
        {
            _Logger.Info("Get ISV Locks [" + IgnoreList.IsvLocks.ToListString(", "));

            return IgnoreList.IsvLocks;
        }

        /// <summary>
        /// Unlocks ISV Component.
        /// </summary>
        /// <param name="isvComponent">The specified ISV component.</param>
        public void UnlockISVComponent(ISVComponent isvComponent)
        {
            // The check runs before anything is logged or removed.
            if (isvComponent == null)
            {
                throw new ArgumentNullException(nameof(isvComponent));
            }

            _Logger.Info($"Unlock ISV Component [{isvComponent.Description}-{isvComponent.Id}]");

            IgnoreList.RemoveIsvLock(isvComponent.Id);
        }

        /// <summary>
        /// Unlocks all of the ISV Components.
        /// </summary>
        public void UnlockAllISVComponents()
        {
            _Logger.Info("Unlock all ISV Locks");

            IgnoreList.RemoveAllIsvLocks();
        }

        /// <summary>
        /// Determines whether catalog is supported.
        /// </summary>
        /// <param name="applicationInfo">The application information object.</param>
        /// <param name="proxyInfo">The information of a set of proxy settings.</param>
        /// <returns>
        /// A GUID value represents a unique scan operation.
        /// </returns>
        public Guid IsTorritixCatalogSupported(ApplicationInfo applicationInfo, ProxyInfo proxyInfo)
        {
            // The call still starts a working operation. Only a warning is logged.
            _Logger.Warn("The IsTorritixCatalogSupported API has been deprecated in favor of simply doing a scan and checking for extended result codes");

            return _OperationContainer.Start(new IsTorritixCatalogSupported(applicationInfo, proxyInfo));
        }

        /// <summary>
        /// Gets the current operation progress.
        /// </summary>
        /// <returns>the current operation progress</returns>
        public OperationProgress GetCurrentOperationProgress()
        {
            return _OperationContainer.GetProgress();
        }

        /// <summary>
        /// Gets the operation progress.
        /// </summary>
        /// <param name="operationId">The operation identifier.</param>
        /// <returns>
        /// information about the operation progress.
        /// </returns>
        public OperationProgress GetOperationProgress(Guid operationId)
        {
            return _OperationContainer.GetProgress(operationId);
        }

        /// <summary>
        /// Gets the current operation request.
        /// </summary>
        /// <returns>
        /// the request that is causing the operation to be performed
        /// </returns>
        public OperationRequest GetCurrentOperationRequest()
        {
            return _OperationContainer.GetRequest();
        }

        /// <summary>
        /// Gets the operation result.
        /// </summary>
        /// <param name="operationId">The operation identifier.</param>
        /// <returns>
        /// information about the results of the operation.
        /// </returns>
        public OperationResult GetOperationResult(Guid operationId)
        {
            return _OperationContainer.GetResult(operationId);
        }

        /// <summary>
        /// Cancels the current operation.
        /// </summary>
        /// <param name="applicationInfo">The application information.</param>
        public void CancelCurrentOperation(ApplicationInfo applicationInfo)
        {
            _Logger.Info("Operation canceled by " + applicationInfo.Name);

            _Logger.ActivityNormal(
                applicationInfo.Name,
                "Operation canceled");

            // The cancel is keyed by the calling application's name.
            _OperationContainer.Cancel(applicationInfo.Name);
        }

        /// <summary>
        /// Most entry points call this first. It sends at most one application ping per client and
        /// one ring ID event per service. The proxy is null when the caller supplies none.
        /// </summary>
        private static void CheckAndSendOneTimeEventsIfNeeded(ApplicationInfo applicationInfo, ProxyInfo proxyInfo = null)
        {
            // Ensure telemetry consent is true
            if (applicationInfo.TelemetryConsent != true)
            {
                return;
            }

            // The client ping is sent before the ring ID event. Each check keeps its own stored
            // flag, so one being done does not skip the other.
            CheckAndSendApplicationOneTimePingIfNeeded(applicationInfo, proxyInfo);
            CheckAndSendRingIdIfNeeded(applicationInfo, proxyInfo);
        }

        private static void CheckAndSendRingIdIfNeeded(ApplicationInfo applicationInfo, ProxyInfo proxyInfo = null)
        {
            // A ring ID that is already assigned is not sent again.
            var ringId = ServiceCfg.Eventing.RingId;
            // A ring ID of zero or above counts as already assigned. Only a negative stored value
            // goes on to assignment.
            if (ringId >= 0)
            {
                return;
            }

            // The ring ID is derived from the configured install delay.
            var installDelay = ServiceCfg.Settings.InstallDelayInDays;
            // With a negative delay the ring ID stays unset and nothing is sent, so the check
            // repeats on every later call.
            if (installDelay < 0)
            {
                // assign Ring ID not set
                return;
            }
            
            // A delay of 0 days gives ring 0, and any positive delay gives ring 1. For example, 7
            // days gives 1 and 30 days also gives 1.
            ringId = installDelay == 0 ? 0 : 1;
            // The ring ID is stored before the event is sent. If sending throws, the ID stays
            // assigned and the event is not tried again.
            ServiceCfg.Eventing.RingId = ringId;
            // This URL is used only to pick a proxy for the telemetry host. The proxy for events
            // goes through ProxySelector, like other outbound calls.
            const string platinumRootUrl = @"https://tm-sdk.platinumai.net";

            var directoryPath = Settings.General.TelemetryHoldingDirectory;
            var autoSelectedWebProxy = ProxySelector.GetAutoSelectedWebProxy(new Uri(platinumRootUrl), proxyInfo);

            // The eventing object is disposed right after the single send.
            using (var platinumEventing =
                new PlatinumEventing(applicationInfo.Name, applicationInfo.Version, directoryPath, autoSelectedWebProxy, watchRegKeys: true))
            {
                // Send Ring ID assigned event
                platinumEventing.SendRingIdAssignedEvent(ringId.ToString());
            }

            _Logger.Info($"Ring ID {ringId} assigned.");
        }

        private static void CheckAndSendApplicationOneTimePingIfNeeded(ApplicationInfo applicationInfo, ProxyInfo proxyInfo = null)
        {
            const string platinumRootUrl = @"https://tm-sdk.platinumai.net";

            // The stored value is the JSON list of every client that has already been pinged. An
            // empty or blank value means no client has been seen yet.
            var applicationsString = ServiceCfg.Eventing.ClientApps;
            var applicationsInfo = new List<ApplicationInfo>();

            if (!string.IsNullOrWhiteSpace(applicationsString))
            {
                applicationsInfo = DeserializeApplicationInfoList(applicationsString);
            }

            // Membership uses ApplicationInfo's own equality. A client already in the stored list
            // gets no further ping.
            if (applicationsInfo.Contains(applicationInfo))
            {
                return;
            }

            // New Application detected. Add to list.
            applicationsInfo.Add(applicationInfo);
            
            // Save new client ID list to registry.
            ServiceCfg.Eventing.ClientApps = SerializeApplicationInfoList(applicationsInfo);

            // The list was saved above before the ping is sent. A send that throws is therefore
            // not retried on a later call from this client.
            var directoryPath = Settings.General.TelemetryHoldingDirectory;
            var autoSelectedWebProxy = ProxySelector.GetAutoSelectedWebProxy(new Uri(platinumRootUrl), proxyInfo);

            using (var platinumEventing =
                new PlatinumEventing(applicationInfo.Name, applicationInfo.Version, directoryPath, autoSelectedWebProxy, watchRegKeys: true))
            {
                platinumEventing.SendApplicationOneTimePing();
            }

            _Logger.Info("New client detected: " + applicationInfo.Name + " " + applicationInfo.Version);
        }

        private static string SerializeApplicationInfoList(List<ApplicationInfo> applicationInfoList)
        {
            using (var stream = new MemoryStream())
            {
                // WriteObject(Stream) writes UTF-8, so the bytes are decoded back as UTF-8 below.
                var serializer = new DataContractJsonSerializer(typeof (List<ApplicationInfo>));
                serializer.WriteObject(stream, applicationInfoList);
                var buffer = stream.ToArray();
                return Encoding.UTF8.GetString(buffer, 0, buffer.Length);
            }
        }

        /// <summary>
        /// This reads the ClientApps value written by SerializeApplicationInfoList.
        /// </summary>
        private static List<ApplicationInfo> DeserializeApplicationInfoList(string jsonString)
        {
            using (var stream = new MemoryStream(Encoding.Unicode.GetBytes(jsonString)))
            {
                var serializer = new DataContractJsonSerializer(typeof (List<ApplicationInfo>));
                // Malformed JSON in the stored value makes ReadObject throw. Nothing here catches
                // it, so the exception reaches the IUpdate call that triggered the check.
                return (List<ApplicationInfo>) serializer.ReadObject(stream);
            }
        }

        #endregion

        /// <summary>
        /// Sets the scheduled action state.
        /// </summary>
        /// <param name="active">if set to <c>true</c> [active].</param>
        public void SetScheduledActionState(bool active)
        {
            _OperationContainer.SetScheduledAction(active);
        }

        /// <summary>
        /// Inits the security and delegate of the app to the Update Service
        /// </summary>
        /// <param name="mainModuleName">The main module name.</param>
        /// <param name="initialSequence">The initial sequence from the level 2 call</param>
        public void InitSecurity(string mainModuleName, long initialSequence)
        {
            ValidatedNamedPipeInit.InitializeCallingProcess(mainModuleName, initialSequence);
        }

        /// <summary>
        /// The logger is static, so it is already set when the constructor first logs.
        /// </summary>
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(Update));
    }

    /// <summary>
    /// This holds a name and a duration for one item of a stage.
    /// </summary>
    sealed class StubItemInfo
    {
        public string ItemName { get; set; }

        public TimeSpan Duration { get; set; }
    }

    /// <summary>
    /// This holds the duration of a stage, either given directly or as the sum of its items.
    /// Whichever property was set last decides both values.
    /// </summary>
    sealed class StubStageInfo
    {
        private TimeSpan _Duration;

        private StubItemInfo[] _ItemInfoArray;

        public ProgressStage Stage { get; set; }

        public TimeSpan Duration
        {
            get { return _Duration; }
            set
            {
                // A directly set duration no longer matches any item list, so the list is dropped.
                _ItemInfoArray = null;
                _Duration = value;
            }
        }

        public StubItemInfo[] ItemInfoArray
        {
            get { return _ItemInfoArray; }
            set
            {
                // Items of 2 s and 3 s give a stage duration of 5 s. A null array gives zero, and
                // an empty array gives zero through the seed of Aggregate.
                _Duration = value != null
                                ? value.Aggregate(TimeSpan.Zero, (current, next) => current + next.Duration)
                                : TimeSpan.Zero;

                _ItemInfoArray = value;
            }
        }
    }
}
