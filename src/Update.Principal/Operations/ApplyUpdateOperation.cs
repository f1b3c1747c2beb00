/*
 * Installs a requested set of update packages in four stages: scanning, downloading, creating a
 * restore point and applying. The scan stage checks the requested list against a plug-in scan. For
 * consumer clients, prescribed updates are passed in as mandatory. The scan yields a list of valid
 * updates, which is the list that gets downloaded and applied, plus a list of invalid ones.
 * Invalid components that match installed self-updates are removed from the persisted self-update
 * and pending lists, and that step sets a flag that Main reads later when deciding whether to
 * notify. After applying, the code either schedules pending resume updates, or schedules a reboot
 * or notification depending on client type and on which results belonged to mandatory updates. The
 * static RemoteFile.baseDownloadLocation is set to the configured download host on entry and again
 * in the finally block, so any extended-parameter handling is bounded by those resets.
 */
using Constants = Torritix.Obviria.UserSettings.Configuration.Constants;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.FrameworkCore.ApplicationModel;
using Torritix.Obviria.FrameworkCore.ObjectExtension;
using Torritix.Obviria.Logger;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Obviria.ServiceShell.Logger;
using Torritix.Obviria.Update.Operations.Domain;
using Torritix.Obviria.Update.Plugin;
using Torritix.Obviria.UpdateTelemetry;
using Torritix.Obviria.UserSettings.Configuration;
using Serialize.Linq.Nodes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security;
using System.Threading;

namespace Torritix.Obviria.Update.Operations
{
    /// <summary>
    /// Holds the caller's request as given; Main replaces the requested list with the validated
    /// subset before downloading, so later stages never see the raw list.
    /// </summary>
    internal class ApplyUpdateOperation : UpdateOperation
    {
        /// <summary>The list of update components.</summary>
        private readonly List<TorritixUpdatePackageInfo> _UpdateComponents;

        /// <summary>The global plugin manager.</summary>
        private readonly PluginManager _GlobalPluginManager;

        /// <summary>A value indicating whether reboot consent is given.</summary>
        private readonly bool _RebootConsent;

        /// <summary>The extended parameters.</summary>
        private Dictionary<string, object> _ExtendedParameters;

        /// <summary>A flag indicating whether to notify installed self update packages' telemetry and installed update.</summary>
        private bool _NotifyInstalledSelfUpdatePackages;

        /// <summary>A flag indicating whether extended results are required.</summary>
        private readonly bool _ExtendedResults;

        /// <summary>
        /// Catalog override handed unchanged to ValidatePdkUpdates, stored as given even when null.
        /// </summary>
        private readonly Uri _CatalogUri;

        /// <summary>The stages that are performed during this operation.</summary>
        protected override StageWeight[] StagesToPerform
        {
            // Builds a new array on every read; the weights 1, 3, 1 and 5 total 10, so applying
            // carries five of the ten weight units.
            get
            {
                return new[]
                    {
                        // Scanning for updates
                        new StageWeight(ProgressStage.ScanForUpdates, 1),
                        // Downloading updates
                        new StageWeight(ProgressStage.DownloadUpdates, 3),
                        // Creating a system restore point
                        new StageWeight(ProgressStage.CreateRestorePoint, 1),
                        // Applying updates
                        new StageWeight(ProgressStage.ApplyUpdates, 5),
                    };
            }
        }

        /// <summary>Initializes a new instance of the <see cref="ApplyUpdateOperation"/> class.</summary>
        /// <param name="applicationInfo">The application info.</param>
        /// <param name="updateComponents">The list of update components.</param>
        /// <param name="globalPluginManager">The global plugin manager.</param>
        /// <param name="rebootConsent">A value indicating whether reboot consent is given.</param>
        /// <param name="proxyInfo">The proxy info.</param>
        /// <param name="catalogUri">The Uri of the TORRITIX Catalog to override with.</param>
        /// <param name="extendedParameters">The extended parameters.</param>
        /// <param name="extendedResults">A flag indicating whether extended results are required.</param>
        /// <param name="invocationName">The action invoking this apply operation.</param>
        public ApplyUpdateOperation(
            ApplicationInfo applicationInfo,
            List<TorritixUpdatePackageInfo> updateComponents,
            PluginManager globalPluginManager,
            bool rebootConsent = false,
            ProxyInfo proxyInfo = null,
            Uri catalogUri = null,
            Dictionary<string, object> extendedParameters = null,
            bool extendedResults = false,
            [CallerMemberName] string invocationName = null)
            : base(
            new UpdatesApplyRequest(applicationInfo, invocationName, updateComponents, rebootConsent, extendedParameters),
            proxyInfo)
        {
            // The base request above has already been built from the original argument, so only
            // this field gets the empty-list substitute; Main can then call Count and pass the
            // list on without null checks.
            if (updateComponents == null)
            {
                _Logger.Debug("The list of updates to process was null");
                _UpdateComponents = new List<TorritixUpdatePackageInfo>();
            }
            else
            {
                this._UpdateComponents = updateComponents;
            }

            this._GlobalPluginManager = globalPluginManager;
            this._RebootConsent = rebootConsent;
            this._CatalogUri = catalogUri;
            this._ExtendedParameters = extendedParameters;
            this._ExtendedResults = extendedResults;
            // Marks the shared monitor as busy with an install for the lifetime of this operation.
            _Monitor.BusyCategory = ServiceStateMonitor.OperationCategory.Install;
        }

        /// <summary>Performs the core operation.</summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The apply operation result.</returns>
        protected override OperationResult Main(CancellationToken cancellationToken)
        {
            try
            {
                // Abort if canceled
                AbortIfCanceled(cancellationToken);

                EnterStage(ProgressStage.ScanForUpdates, "Scanning Updates");

                _Logger.Info("Application name: " + this.ApplicationName);
                _Logger.Info(string.Format("Updates [{0}] received to process", this._UpdateComponents.Count));

                // The inventory file is archived up front only when something is still waiting in
                // the persisted pending-install list.
                if (!PersistentPendingInstallUpdate.IsEmpty)
                {
                    ArchiveInventoryXmlFile();
                }

                // Default the values
                var suppressNotification = false;
                // Starting value from settings; it is replaced below only when extended parameters
                // exist.
                var suspendBitLocker = (bool)Settings.General.SuspendBitLocker;

                // Resets the shared download base before extended parameters get a chance to touch
                // it, so a value left by an earlier operation is not reused.
                RemoteFile.baseDownloadLocation = ServiceCfg.DownloadHost;

                if (ExtendedParameters.CheckExtendedParamsExists(this._ExtendedParameters))
                {
                    LogExtendedParameters(this._ExtendedParameters);

                    // If user's intention is to suppress the notification...
                    var suppressNotificationParameter = ExtendedParameters.GetValidExtendedParameter("SUPPRESS_NOTIFICATION", this._ExtendedParameters);
                    // A missing SUPPRESS_NOTIFICATION parameter means false, whatever the earlier
                    // default was.
                    suppressNotification = suppressNotificationParameter != null ? (bool)suppressNotificationParameter : false;

                    // If user has requested to suspend BitLocker...
                    var suspendBitLockerParameter = ExtendedParameters.GetValidExtendedParameter("SUSPEND_BITLOCKER", this._ExtendedParameters);
                    // A missing SUSPEND_BITLOCKER parameter falls back to the setting again, so
                    // only an explicit parameter can override the configured value.
                    suspendBitLocker = suspendBitLockerParameter != null ? (bool)suspendBitLockerParameter : (bool)Settings.General.SuspendBitLocker;

                    // If the client chose for this operation whether the on-line catalog is used...
                    InventoryDomain.IsDefaultSourceLocationFromApi = ExtendedParameters.GetValidExtendedParameter<bool?>("IS_DEFAULT_SOURCE_LOCATION", this._ExtendedParameters);

                    // If user has specified a downloads base URI...
                    var downloadsBaseURIParameter = ExtendedParameters.GetValidExtendedParameter("BASE_DOWNLOAD_LOCATION", this._ExtendedParameters);

                    // The download location is only checked when the caller supplied one;
                    // otherwise the host set above stays in place.
                    if (downloadsBaseURIParameter != null)
                    {
                        RemoteFile.CheckBaseDownloadLocation((string)downloadsBaseURIParameter);
                    }
                }

                // This empty list is replaced in both branches below.
                var prescribedUpdates = new List<TorritixUpdatePackageInfo>();

                // This is intentionally here to support only consumer customers.
                if (Constants.Client.IsConsumerClient(ApplicationName))
                {
                    _Logger.Debug("Consumer client getting prescribed updates list");
                    prescribedUpdates = GetPrescribedUpdates(ApplicationIdentifier, true, cancellationToken);
                }
                else
                {
                    _Logger.Debug("Non consumer client ignores prescribed updates list");
                    prescribedUpdates = new List<TorritixUpdatePackageInfo>();
                }

                // Copies the prescribed updates into a set treated as mandatory; later checks look
                // entries up by ReleaseId rather than by set membership, so a result counts as
                // mandatory whenever its ReleaseId matches.
                var mandatoryPdkUpdates = new HashSet<TorritixUpdatePackageInfo>(prescribedUpdates);
                // Returns the valid requested updates and also yields the invalid ones and the
                // scan result; from here on the local list, not _UpdateComponents, is what is
                // downloaded and applied.
                var updateComponents = ValidatePdkUpdates(
                        this.ApplicationIdentifier,
                        mandatoryPdkUpdates,
                        this._UpdateComponents,
                        this._GlobalPluginManager,
                        this._CatalogUri,
                        cancellationToken,
                        out var invalidUpdateComponents,
                        out var pdkScanResult);

                _Logger.Info(string.Format("Valid Updates [{0}]", updateComponents.Count));
                for (int i = 0; i < updateComponents.Count; i++)
                {
                    _Logger.Info(string.Format("[{0}] {1}, {2}, {3}", i + 1, updateComponents[i].ReleaseId, updateComponents[i].Name, updateComponents[i].VendorVersion));
                }

                // Invalid components are logged and matched against installed self-updates only
                // when the scan succeeded; whatever the scan result, they are still appended as
                // NoLongerApplicable after applying.
                if (pdkScanResult.GetReturnCode() == ExtendedApplicableUpdatesData.ScanReturnCodes.Success)
                {
                    _Logger.Info(string.Format("Invalid Updates [{0}]", invalidUpdateComponents.Count));
                    if (invalidUpdateComponents.Count > 0)
                    {
                        for (int i = 0; i < invalidUpdateComponents.Count; i++)
                        {
                            _Logger.Info(string.Format("[{0}] {1}, {2}, {3}", i + 1, invalidUpdateComponents[i].ReleaseId, invalidUpdateComponents[i].Name, invalidUpdateComponents[i].VendorVersion));
                        }

                        // Process Invalidated Installed Self-Updates
                        ProcessInvalidatedInstalledSelfUpdates(invalidUpdateComponents);
                    }
                }
                else
                {
                    _Logger.Info("Requested updates could not be validated, due to scan errors.");
                }

                ExitStage(ProgressStage.ScanForUpdates);

                // Abort if canceled
                AbortIfCanceled(cancellationToken);

                EnterStage(ProgressStage.DownloadUpdates, "Downloading Updates");

                // Yields one result per component handed in, each carrying its download code and
                // the component it belongs to.
                var results = Download(updateComponents, cancellationToken);

                ExitStage(ProgressStage.DownloadUpdates);

                // A restore point needs at least one successful download. The inner test then
                // looks at every result, whatever its code. For example, a successful BIOS
                // download alongside a failed driver download still creates a restore point.
                if (results.Any(result => result.Code == DownloadResultCode.Success))
                {
                    if (results.Any(
                        result => (!result.UpdateComponent.ComponentType.Equals(ComponentType.Bios))
                                && (!result.UpdateComponent.ComponentType.Equals(ComponentType.Firmware))))
                    {
                        // Abort if canceled
                        AbortIfCanceled(cancellationToken);

                        EnterStage(ProgressStage.CreateRestorePoint, "Creating system restore point");

                        CreateSystemRestore();

                        ExitStage(ProgressStage.CreateRestorePoint);
                    }
                    else
                    {
                        _Logger.Info("Skipping restore point creation, as the applicable updates contain BIOS or Firmware updates");
                    }
                }
                else
                {
                    _Logger.Info("Skipping restore point creation as no packages downloaded/found");
                }

                // Abort if canceled
                AbortIfCanceled(cancellationToken);

                EnterStage(ProgressStage.ApplyUpdates, "Applying Updates");

                // Applies the downloaded results, passing along the scan result, the plug-in
                // manager and the resolved BitLocker choice.
                var applyOperationResult = Apply(results, cancellationToken, pdkScanResult, _GlobalPluginManager, suspendBitLocker);
                // Adds invalid components to the result list so the caller sees them; they are
                // also included in the counts and cache decision that follow.
                if (invalidUpdateComponents?.Count > 0)
                {
                    foreach (var item in invalidUpdateComponents)
                    {
                        applyOperationResult.UpdateComponentApplyResultList.Add(new ExtensibleUpdateComponentApplyResult(ExtensibleApplyResultCode.NoLongerApplicable, item));
                    }
                }

                // Results without a PluginId are counted as DUP updates. For example, three
                // results where two lack a PluginId and one of those two installed produce "1 of 2
                // DUP".
                var succeededDupInstallCount = 0;
                var dupInstallCount = 0;
                foreach (var item in applyOperationResult.UpdateComponentApplyResultList.Where(result => !result.UpdateComponent.PluginId.HasValue))
                {
                    dupInstallCount++;
                    if (new ApplyResultCodeUnit(item.Code).IsPackageInstalled)
                    {
                        succeededDupInstallCount++;
                    }
                }

                var succeededPluginInstallCount = 0;
                var pluginInstallCount = 0;
                foreach (var item in applyOperationResult.UpdateComponentApplyResultList.Where(result => result.UpdateComponent.PluginId.HasValue))
                {
                    pluginInstallCount++;
                    if (new ApplyResultCodeUnit(item.Code).IsPackageInstalled)
                    {
                        succeededPluginInstallCount++;
                    }
                }

                _Logger.Info(string.Format("Successfully installed [{0}] of [{1}] DUP updates", succeededDupInstallCount, dupInstallCount));
                _Logger.Info(string.Format("Successfully installed [{0}] of [{1}] plugin updates", succeededPluginInstallCount, pluginInstallCount));

                // The last-update timestamp moves forward only when at least one package of either
                // kind actually installed.
                if (succeededDupInstallCount > 0 || succeededPluginInstallCount > 0)
                {
                    ServiceCfg.LastUpdateTimestamp = DateTime.Now;
                }

                // Only DUP packages that installed are collected here; plug-in results never enter
                // the pending-list cleanup.
                var installedUpdates = applyOperationResult.UpdateComponentApplyResultList.Where(result => new ApplyResultCodeUnit(result.Code).IsPackageInstalled
                && !result.UpdateComponent.PluginId.HasValue).Select(item => item.UpdateComponent).ToList();

                // Installed DUP packages are dropped from the persisted pending-install list only
                // when that list still has entries.
                if (!PersistentPendingInstallUpdate.IsEmpty)
                {
                    PersistentPendingInstallUpdate.Remove(installedUpdates);
                    foreach (var item in installedUpdates)
                    {
                        _Logger.Info("Installed successfully, removing from pending install list: " + item.ReleaseId + ", " + item.Name + ", " + item.VendorVersion);
                    }
                }

                // A plug-in counts as applicable if it appears in either the valid or the invalid
                // list, even if nothing was applied.
                var atLeastOnPluginWasApplicable = updateComponents.Where(x => x.PluginId.HasValue).Any() || invalidUpdateComponents.Where(x => x.PluginId.HasValue).Any();

            // The PDK applicability cache is cleared whenever anything was applied or reported, or
            // a plug-in was involved, so the next scan does not reuse pre-install applicability.
            if (applyOperationResult.UpdateComponentApplyResultList.Count > 0 || atLeastOnPluginWasApplicable)
            {
                ApplicabilityCache applicabilityCacheInstance = ApplicabilityCachesManager.GetCacheInstance(CacheCatalogType.Pdk);
                if (applicabilityCacheInstance != null)
                {
                    _Logger.Info("Clearing the PDK applicability cache.");
                    // The unload task is started without being awaited, so ClearCache runs
                    // immediately after it is started.
                    applicabilityCacheInstance.GetData().LocalPluginManager?.UnloadAsync(ModuleUnloadReason.Shutdown, CancellationToken.None).ConfigureAwait(false);
                    applicabilityCacheInstance.ClearCache();
                    _Logger.ActivityNormal(applicationName: this.ApplicationName, messageComponents: "Cleared the PDK applicability cache.");
                }

                // Archives the inventory file after the cache is cleared, on the same condition.
                this.ArchiveInventoryXmlFile();
            }

            _Logger.Info($"Reboot required [{applyOperationResult.IsRebootRequired}]");
            // Any result still pending a reboot switches the operation into the resume path
            // instead of the notify path.
            bool isThereAnyPendingResumeUpdate = applyOperationResult.UpdateComponentApplyResultList.Any(result => result.Code == ExtensibleApplyResultCode.PendingReboot);
            _Logger.Info($"Resume pending updates [{isThereAnyPendingResumeUpdate}]");
            if (isThereAnyPendingResumeUpdate)
            {
                    // Rebuilds the result so every entry whose code needs a reboot is reported as
                    // Success. For example, a SuccessRebootRequired entry becomes Success, while
                    // Failed entries pass through unchanged; the third argument is false for the
                    // rebuilt result.
                    applyOperationResult = new ExtendedUpdatesApplyResult(applyOperationResult.UpdateComponentApplyResultList.Select(item => new ApplyResultCodeUnit(item.Code).IsRebootRequired ? new ExtensibleUpdateComponentApplyResult(ExtensibleApplyResultCode.Success, item.UpdateComponent) : item).ToList(), pdkScanResult, false);
                    // Puts the service into the pending-apply state before scheduling the
                    // remaining updates.
                    this._Monitor.CurrentServiceState = ServiceStateMonitor.ServiceStates.ApplyPendingUpdates;
                    SchedulePendingUpdates();
                }
                else
                {
                    var notifyUser = false;
                    // reboot is required if any of the updates being applied required reboot.
                    var rebootRequired = false;

                    // For this client, mandatory updates never trigger a notification or reboot
                    // request. Only non-mandatory results set notifyUser and contribute to
                    // rebootRequired.
                    if (Constants.Client.IsSupportAssistClient(ApplicationName) && mandatoryPdkUpdates.Count > 0)
                    {
                        foreach (ExtensibleUpdateComponentApplyResult item in applyOperationResult.UpdateComponentApplyResultList)
                        {
                            if (mandatoryPdkUpdates.FirstOrDefault(mandatoryUpdate => mandatoryUpdate.ReleaseId == item.UpdateComponent.ReleaseId) == null)
                            {
                                rebootRequired |= new ApplyResultCodeUnit(item.Code).IsRebootRequired;
                                notifyUser = true;
                            }
                        }
                    }
                    else if (Constants.Client.IsConsumerClient(ApplicationName) && mandatoryPdkUpdates.Count > 0)
                    {
                        foreach (ExtensibleUpdateComponentApplyResult item in applyOperationResult.UpdateComponentApplyResultList)
                        {
                            // For consumer clients, the first mandatory result that needs a reboot
                            // schedules it at once and stops the loop. That also clears any
                            // notifyUser set by earlier non-mandatory results, so no second
                            // notification follows.
                            if ((mandatoryPdkUpdates.FirstOrDefault(mandatoryUpdate => mandatoryUpdate.ReleaseId == item.UpdateComponent.ReleaseId) != null) && item.Code == ExtensibleApplyResultCode.SuccessRebootRequired)
                            {
                                ScheduleARebootOrNotifyIfNeeded(true, true, false, true);
                                notifyUser = false;
                                break;
                            }
                            else if (mandatoryPdkUpdates.FirstOrDefault(mandatoryUpdate => mandatoryUpdate.ReleaseId == item.UpdateComponent.ReleaseId) == null)
                            {
                                // Non-mandatory results build up the reboot flag: one result
                                // needing a reboot is enough to make rebootRequired true.
                                rebootRequired |= new ApplyResultCodeUnit(item.Code).IsRebootRequired;
                                notifyUser = true;
                            }
                        }
                    }
                    else if (applyOperationResult.UpdateComponentApplyResultList.Any()
                        && (succeededDupInstallCount > 0 || succeededPluginInstallCount > 0))
                    {
                        // The general case uses the aggregate reboot flag of the whole result and
                        // notifies only if at least one package installed.
                        rebootRequired = applyOperationResult.IsRebootRequired;
                        notifyUser = true;
                    }
                    else if (this._NotifyInstalledSelfUpdatePackages)
                    {
                        // Reached when nothing installed but invalidated self-updates were handled
                        // during the scan stage.
                        notifyUser = true;
                    }

                    if (notifyUser)
                    {
                        // Notification is suppressed for this client whatever the extended
                        // parameter said.
                        ScheduleARebootOrNotifyIfNeeded(
                                    this._RebootConsent,
                                    rebootRequired,
                                    suppressNotification || Constants.Client.IsSupportAssistClient(ApplicationName));
                    }

                    // Once a self or chained update run finishes, the service goes back to Ready
                    // so later operations are not treated as part of it.
                    if (ServiceStateMonitor.IsSelfOrChainedUpdate(this._Monitor.CurrentServiceState))
                    {
                        _Logger.Debug("Reset to ready state because self update has completed");
                        this._Monitor.CurrentServiceState = ServiceStateMonitor.ServiceStates.Ready;
                    }
                }

                // set the schedule status to Idle
                ServiceCfg.UpdateScheduler.CurrentUpdateState = AutoUpdateState.Idle;

                ExitStage(ProgressStage.ApplyUpdates);
                ReportOperationComplete();
                // Callers that did not ask for extended results get the legacy shape of the same
                // data.
                return this._ExtendedResults ? applyOperationResult : (OperationResult)applyOperationResult.ConvertToLegacyResults();
            }
            finally
            {
                // Runs on success, cancellation and errors alike, so the shared download base
                // never keeps a caller-supplied value after this operation.
                RemoteFile.baseDownloadLocation = ServiceCfg.DownloadHost;
            }
        }

        /// <summary>Process invalidated installed self-updates.</summary>
        /// <param name="invalidComponents">Invalid components.</param>
        private void ProcessInvalidatedInstalledSelfUpdates(List<TorritixUpdatePackageInfo> invalidComponents)
        {
            // Reads the persisted array of installed self-update IDs; a null value becomes an
            // empty set, so the lookups below still work.
            var selfUpdateInstalledReleaseIdSet = ServiceCfg.UpdateScheduler.SelfUpdateInstalledReleaseIdArray
                .Pipe(item => (string[])item)
                .Pipe(item => item != null ? new HashSet<string>(item) : new HashSet<string>());

            // Keeps only invalid components whose ReleaseId is in the installed self-update set;
            // ToList never returns null, so only the count matters below.
            var installedUpdatesInvalidated = invalidComponents.Where(item => selfUpdateInstalledReleaseIdSet.Contains(item.ReleaseId)).ToList();
            if (installedUpdatesInvalidated != null && installedUpdatesInvalidated.Count() > 0)
            {
                string updateString = string.Join(",", installedUpdatesInvalidated.Select(item => item.ReleaseId).ToArray());

                // Remove them from the installed self-update list.
                installedUpdatesInvalidated.ForEach(item => selfUpdateInstalledReleaseIdSet.Remove(item.ReleaseId));
                _Logger.Info($"The update(s) [{updateString}] will be removed from installed self-update list");
                // Writes the reduced set back, so these IDs are no longer treated as installed
                // self-updates.
                ServiceCfg.UpdateScheduler.SelfUpdateInstalledReleaseIdArray = selfUpdateInstalledReleaseIdSet.ToArray();

                _Logger.Info($"The update(s) [{updateString}] will be removed from pending updates list.");
                // Also removes them from the persisted pending-install list.
                Domain.PersistentPendingInstallUpdate.Remove(installedUpdatesInvalidated);

                // SendTelemetryEventsForInstalledSelfUpdates for update that has at least on of verification failed
                _Logger.Debug($"Install completed event will be sent for self-update package(s): [{updateString}].");
                SendTelemetryEventsForInstalledSelfUpdates(installedUpdatesInvalidated);

                foreach (TorritixUpdatePackageInfo invalidateSelfUpdatePackage in installedUpdatesInvalidated)
                {
                    // Each invalidated package is recorded as installed with the current time.
                    IgnoreList.RememberInstalledUpdate(invalidateSelfUpdatePackage.ReleaseId, true, DateTime.Now, null);
                    _Logger.Info("Remember installed updates: '" + invalidateSelfUpdatePackage.ReleaseId.ToString() + "' for '" + invalidateSelfUpdatePackage.Name + "'");
                }

                _Logger.Info("Updates applied notification, will be sent to the client for installed  self-update package(s).");
                // Read at the end of Main, where it allows a notification even when nothing
                // installed in this run.
                this._NotifyInstalledSelfUpdatePackages = true;
            }
        }

        /// <summary>Logs the extended parameters.</summary>
        /// <param name="extendedParameters">A dictionary of all extended parameters.</param>
        public static void LogExtendedParameters(Dictionary<string, object> extendedParameters)
        {
            // Logs parameter keys only, not their values.
            foreach (KeyValuePair<string, object> extendedParam in ExtendedParameters.EnumerateExtendedParameters(extendedParameters))
            {
                _Logger.Debug("Extended parameter [" + extendedParam.Key + "]");
            }
        }

        /// <summary>
        /// Static so that the static LogExtendedParameters can use it as well as the instance code.
        /// </summary>
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(ApplyUpdateOperation));
    }
}
