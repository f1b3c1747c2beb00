/*
 * Installs a caller-chosen set of ISV updates. Components are validated first, and the first
 * update of each valid component is downloaded. A restore point is then created, the downloads are
 * applied, and the per-update results are collected. Each component whose update installed is
 * added to the ISV ignore list. Once any results exist, the ISV and PDK applicability caches are
 * cleared and the inventory is archived. The returned result flags a reboot when any apply code
 * requires one.
 */
using Torritix.Obviria.ServiceShell.Logger;
using Torritix.Obviria.Update.Operations.Domain;
using Torritix.Obviria.Update.XmlModels;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Torritix.Obviria.Logger;
using static Torritix.Obviria.Configuration.ServiceStateMonitor;
using Configuration = Torritix.Obviria.Configuration;
using System.Runtime.CompilerServices;

namespace Torritix.Obviria.Update.Operations
{
    /// <summary>
    /// An operation applying a set of updates to the system
    /// </summary>
    internal class ApplyIsvUpdateOperation : UpdateOperation
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(ApplyIsvUpdateOperation));
        /// <summary>
        /// Components requested by the caller; only those that pass ValidateIsvUpdates are
        /// downloaded.
        /// </summary>
        private readonly List<IsvDevice> _UpdateComponents;

        public ApplyIsvUpdateOperation(ApplicationInfo applicationInfo,
            List<IsvDevice> updateComponents,
            ProxyInfo proxyInfo = null,
            [CallerMemberName] string invocationName = null) : base(new OperationRequest(applicationInfo, invocationName), proxyInfo)
        {
            _UpdateComponents = updateComponents;
            _Monitor.BusyCategory = OperationCategory.Install;
        }

        protected override UpdateOperation.StageWeight[] StagesToPerform
        {
            get
            {
                return new[] {
                    new StageWeight(UpdateOperation.ProgressStage.ValidateIsvUpdates, 1),
                    new StageWeight(UpdateOperation.ProgressStage.DownloadIsvUpdates, 2),
                    new StageWeight(UpdateOperation.ProgressStage.SystemRestore, 2),
                    new StageWeight(UpdateOperation.ProgressStage.ApplyIsvUpdates, 5)
                };
            }
        }

        /// <summary>
        /// Cancellation is checked before each stage, but these calls pass no cleanup callback.
        /// </summary>
        protected override OperationResult Main(CancellationToken cancellationToken)
        {
            AbortIfCanceled(cancellationToken);
            EnterStage(ProgressStage.ValidateIsvUpdates, "Scanning Isv Updates");
            List<IsvDevice> validIsvComponent =
                ValidateIsvUpdates(ApplicationIdentifier, _UpdateComponents, cancellationToken, out var missingList);
            // Each valid component must carry at least one update, because First throws on an
            // empty list. Only that first update is downloaded and applied.
            List<TorritixUpdatePackageInfo> updatePackageInfo = validIsvComponent.Select(isvComponent => isvComponent.Updates.First()).ToList();


            ExitStage(ProgressStage.ValidateIsvUpdates);

            AbortIfCanceled(cancellationToken);
            EnterStage(ProgressStage.DownloadIsvUpdates, "Downloading Isv Updates");
            List<UpdateComponentDownloadResult> downloadResultList = Download(updatePackageInfo, cancellationToken);
            ExitStage(ProgressStage.DownloadIsvUpdates);

            AbortIfCanceled(cancellationToken);
            EnterStage(ProgressStage.SystemRestore, "Creating system restore point");
            // The restore point result is ignored, so a failure does not stop the apply stage.
            CreateSystemRestore();
            ExitStage(ProgressStage.SystemRestore);

            AbortIfCanceled(cancellationToken);
            EnterStage(ProgressStage.ApplyIsvUpdates, "Applying Isv Updates");
            ExtendedUpdatesApplyResult extendedUpdatesApplyResult = Apply(downloadResultList, cancellationToken);

            List<ISVUpdateComponentApplyResult> resultList = new List<ISVUpdateComponentApplyResult>();
            int successCount = 0;
            foreach (ExtensibleUpdateComponentApplyResult result in extendedUpdatesApplyResult.UpdateComponentApplyResultList)
            {
                resultList.Add(new ISVUpdateComponentApplyResult(result.Code, result.UpdateComponent));
                if (new ApplyResultCodeUnit(result.Code).IsPackageInstalled)
                {
                    // Matches an installed update back to its component by the release ID of that
                    // component's first update. If two components share an ID, the first one in
                    // the list is used.
                    IsvDevice isvcomponent = validIsvComponent.Find(device => device.Updates[0].ReleaseId == result.UpdateComponent.ReleaseId);
                    if (isvcomponent != null)
                    {
                        IgnoreList.AddIsvLock(isvcomponent.ComponentId.ToString(), isvcomponent.Name);
                        _Logger.Info($"Id: {isvcomponent.ComponentId} Description: '{isvcomponent.Name}', added to ISV ignore list.");
                    }
                    // Counts only installed packages. resultList still holds every apply result,
                    // so the log reads like "installed 2 of 3".
                    successCount++;
                }
            }
            _Logger.Info($"Successfully installed [{successCount}] of [{resultList.Count}] ISV updates");

            // Runs whenever any apply result came back, even if none of the updates installed.
            if (resultList.Count > 0)
            {
                // Invalidate the relevant caches due to the installation of update(s)
                ApplicabilityCache cacheInstance = ApplicabilityCachesManager.GetCacheInstance(CacheCatalogType.Isv);
                if (cacheInstance != null)
                {
                    _Logger.Info("Clearing the ISV applicability cache.");
                    cacheInstance.ClearCache();
                    _Logger.ActivityNormal(ApplicationName, "Cleared the ISV applicability cache.", method: "Main");
                }

                cacheInstance = ApplicabilityCachesManager.GetCacheInstance(CacheCatalogType.Pdk);
                if (cacheInstance != null)
                {
                    _Logger.Info("Clearing the PDK applicability cache.");
                    cacheInstance.ClearCache();
                    _Logger.ActivityNormal(ApplicationName, "Cleared the PDK applicability cache.", method: "Main");
                }

                ArchiveInventoryXmlFile();
            }
            ExitStage(ProgressStage.ApplyIsvUpdates);

            ReportOperationComplete();
            // The reboot flag is true if at least one result code requires a reboot; an empty
            // result list gives false.
            return new ISVUpdatesApplyResult(resultList, resultList.Any(item => new ApplyResultCodeUnit(item.Code).IsRebootRequired));
        }
    }
}
