using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using Serialize.Linq.Nodes;

namespace Torritix.Obviria.Update
{
    /// <summary>
    /// The contract of the update service (module "Update.Principal"). Long operations (scan, download, apply,
    /// driver restore) return an operation ID at once; clients poll <see cref="GetOperationProgress"/> and fetch
    /// <see cref="GetOperationResult"/> when the progress reports completion.
    /// </summary>
    [ServiceContract]
    public interface IUpdate
    {
        /// <summary>
        /// Gets the activity log.
        /// </summary>
        /// <param name="applicationInfo">The application information.</param>
        /// <param name="timeRange">The time range to filter log entries.</param>
        /// <param name="language">The language of the log.</param>
        /// <param name="logFormat">The log format.</param>
        /// <param name="packageType">The package type.</param>
        /// <returns>a Stream of the activity log</returns>
        [OperationContract]
        Stream GetActivityLog(
            ApplicationInfo applicationInfo,
            TimeRange timeRange,
            Language language,
            LogFormat logFormat = LogFormat.Enhanced,
            PackageType packageType = PackageType.Update);

        /// <summary>
        /// Starts collecting the inventory data.
        /// </summary>
        /// <param name="applicationInfo">The application information.</param>
        /// <returns>a GUID that uniquely identifies an individual operation request.</returns>
        [OperationContract]
        Guid GetInventoryData(ApplicationInfo applicationInfo);

        /// <summary>
        /// Starts a scan for the applicable updates.
        /// </summary>
        /// <param name="applicationInfo">The application information.</param>
        /// <param name="filter">The update filter (an <c>Expression&lt;Predicate&lt;SoftwareComponentFilter&gt;&gt;</c>).</param>
        /// <param name="proxyInfo">The proxy information.</param>
        /// <param name="catalogLocation">The catalog location that overrides the configured catalogs.</param>
        /// <param name="extendedParameters">Optional parameters.</param>
        /// <param name="extendedResults">true to get an <see cref="ExtendedApplicableUpdatesData"/> back.</param>
        /// <returns>A Guid that uniquely identifies individual operation request.</returns>
        [OperationContract]
        Guid GetApplicableUpdatesData(ApplicationInfo applicationInfo, ExpressionNode filter = null, ProxyInfo proxyInfo = null, Uri catalogLocation = null, Dictionary<string, object> extendedParameters = null, bool extendedResults = false);

        /// <summary>
        /// Starts a scan for the mandatory (prescribed) updates.
        /// </summary>
        /// <param name="applicationInfo">The application information.</param>
        /// <param name="proxyInfo">The proxy information.</param>
        /// <param name="extendedParameters">Optional parameters.</param>
        /// <returns>A Guid that uniquely identifies individual operation request.</returns>
        [OperationContract]
        Guid GetMandatoryUpdatesData(ApplicationInfo applicationInfo, ProxyInfo proxyInfo = null, Dictionary<string, object> extendedParameters = null);

        /// <summary>
        /// Starts a scan for the applicable updates including ignored ISV updates.
        /// </summary>
        /// <param name="applicationInfo">The application information.</param>
        /// <param name="filter">The update filter.</param>
        /// <param name="proxyInfo">The proxy information.</param>
        /// <param name="catalogLocation">The catalog location.</param>
        /// <returns>A Guid that uniquely identifies individual operation request.</returns>
        [OperationContract]
        Guid GetApplicableUpdatesIncludeIsvIgnoreData(ApplicationInfo applicationInfo, ExpressionNode filter = null, ProxyInfo proxyInfo = null, Uri catalogLocation = null);

        /// <summary>
        /// Starts a scan for the ISV updates.
        /// </summary>
        /// <param name="applicationInfo">The application information.</param>
        /// <param name="proxyInfo">The proxy information.</param>
        /// <returns>a Guid that uniquely identifies an individual operation request.</returns>
        [OperationContract]
        Guid GetApplicableISVUpdatesData(ApplicationInfo applicationInfo, ProxyInfo proxyInfo = null);

        /// <summary>
        /// Starts downloading updates.
        /// </summary>
        /// <param name="applicationInfo">The application information.</param>
        /// <param name="updateComponents">The updates to download.</param>
        /// <param name="proxyInfo">The proxy information.</param>
        /// <param name="catalogLocation">The catalog location.</param>
        /// <param name="extendedParameters">Optional parameters.</param>
        /// <returns>a Guid that uniquely identifies an individual operation request.</returns>
        [OperationContract]
        Guid DownloadUpdates(ApplicationInfo applicationInfo, List<TorritixUpdatePackageInfo> updateComponents, ProxyInfo proxyInfo = null, Uri catalogLocation = null, Dictionary<string, object> extendedParameters = null);

        /// <summary>
        /// Starts applying updates.
        /// </summary>
        /// <param name="applicationInfo">The application information.</param>
        /// <param name="updateComponents">The updates to apply.</param>
        /// <param name="rebootConsent">Whether the user consented to an immediate reboot.</param>
        /// <param name="proxyInfo">The proxy information.</param>
        /// <param name="catalogLocation">The catalog location.</param>
        /// <param name="extendedParameters">Optional parameters.</param>
        /// <param name="overrideState">Whether an operation with the same type can be triggered.</param>
        /// <param name="extendedResults">true to get an <see cref="ExtendedUpdatesApplyResult"/> back.</param>
        /// <returns>A GUID that uniquely identifies an individual operation request.</returns>
        [OperationContract]
        Guid ApplyUpdates(ApplicationInfo applicationInfo, List<TorritixUpdatePackageInfo> updateComponents, bool rebootConsent = false, ProxyInfo proxyInfo = null, Uri catalogLocation = null, Dictionary<string, object> extendedParameters = null, bool overrideState = false, bool extendedResults = false);

        /// <summary>
        /// Starts an advanced driver restore.
        /// </summary>
        /// <param name="applicationInfo">The application information.</param>
        /// <param name="rebootConsent">Whether the user consented to an immediate reboot.</param>
        /// <param name="proxyInfo">The proxy information.</param>
        /// <param name="cabFilePath">The driver package (CAB) location.</param>
        /// <returns>A Guid that uniquely identifies an individual operation request.</returns>
        [OperationContract]
        Guid ApplyDriverRestore(ApplicationInfo applicationInfo, bool rebootConsent = false, ProxyInfo proxyInfo = null, Uri cabFilePath = null);

        /// <summary>
        /// Starts an advanced driver restore with extended parameters.
        /// </summary>
        /// <param name="applicationInfo">The application information.</param>
        /// <param name="rebootConsent">Whether the user consented to an immediate reboot.</param>
        /// <param name="proxyInfo">The proxy information.</param>
        /// <param name="cabFilePath">The driver package (CAB) location.</param>
        /// <param name="extendedParameters">Optional extended parameters.</param>
        /// <returns>A Guid that uniquely identifies an individual operation request.</returns>
        [OperationContract]
        Guid ApplyDriverRestoreExtParams(ApplicationInfo applicationInfo, bool rebootConsent = false, ProxyInfo proxyInfo = null, Uri cabFilePath = null, Dictionary<string, object> extendedParameters = null);

        /// <summary>
        /// Starts applying and locking ISV updates.
        /// </summary>
        /// <param name="applicationInfo">The application information.</param>
        /// <param name="updateComponents">The ISV devices and their updates.</param>
        /// <param name="rebootConsent">Whether the user consented to an immediate reboot.</param>
        /// <param name="proxyInfo">The proxy information.</param>
        /// <returns>A Guid that uniquely identifies an individual operation request.</returns>
        [OperationContract]
        Guid ApplyAndLockISVUpdates(ApplicationInfo applicationInfo, List<IsvDevice> updateComponents, bool rebootConsent = false, ProxyInfo proxyInfo = null);

        /// <summary>
        /// Starts the (deprecated) check whether the Torritix catalog supports the system.
        /// </summary>
        /// <param name="applicationInfo">The application information.</param>
        /// <param name="proxyInfo">The proxy information.</param>
        /// <returns>A GUID value represents a unique scan operation.</returns>
        [OperationContract]
        Guid IsTorritixCatalogSupported(ApplicationInfo applicationInfo, ProxyInfo proxyInfo);

        /// <summary>
        /// Gets the update history.
        /// </summary>
        /// <param name="applicationInfo">The application information.</param>
        /// <returns>a Stream of the update history</returns>
        [OperationContract]
        Stream GetUpdateHistory(ApplicationInfo applicationInfo);

        /// <summary>
        /// Gets the time of the last check for updates.
        /// </summary>
        /// <param name="applicationInfo">The application information.</param>
        /// <returns>the last check timestamp</returns>
        [OperationContract]
        DateTime GetLastCheck(ApplicationInfo applicationInfo);

        /// <summary>
        /// Gets the time of the last successful update.
        /// </summary>
        /// <param name="applicationInfo">The application information.</param>
        /// <returns>the last update timestamp</returns>
        [OperationContract]
        DateTime GetLastUpdate(ApplicationInfo applicationInfo);

        /// <summary>
        /// Gets the updates that wait to be installed.
        /// </summary>
        /// <param name="applicationInfo">The application information.</param>
        /// <returns>pending updates</returns>
        [OperationContract]
        PendingInstallUpdatesData GetPendingInstallUpdates(ApplicationInfo applicationInfo);

        /// <summary>
        /// Gets the ISV locks.
        /// </summary>
        /// <returns>the locked ISV components</returns>
        [OperationContract]
        List<ISVComponent> GetISVLocks();

        /// <summary>
        /// Unlocks an ISV component.
        /// </summary>
        /// <param name="isvComponent">The ISV component.</param>
        [OperationContract]
        void UnlockISVComponent(ISVComponent isvComponent);

        /// <summary>
        /// Unlocks all ISV components.
        /// </summary>
        [OperationContract]
        void UnlockAllISVComponents();

        /// <summary>
        /// Gets the progress of the current operation.
        /// </summary>
        /// <returns>the current operation progress, or null when no operation runs</returns>
        [OperationContract]
        OperationProgress GetCurrentOperationProgress();

        /// <summary>
        /// Gets the progress of an operation.
        /// </summary>
        /// <param name="operationId">The operation identifier.</param>
        /// <returns>the operation progress</returns>
        [OperationContract]
        OperationProgress GetOperationProgress(Guid operationId);

        /// <summary>
        /// Gets the request of the current operation.
        /// </summary>
        /// <returns>the request that is causing the operation to be performed</returns>
        [OperationContract]
        OperationRequest GetCurrentOperationRequest();

        /// <summary>
        /// Gets the result of an operation.
        /// </summary>
        /// <param name="operationId">The operation identifier.</param>
        /// <returns>the operation result</returns>
        [OperationContract]
        OperationResult GetOperationResult(Guid operationId);

        /// <summary>
        /// Cancels the current operation.
        /// </summary>
        /// <param name="applicationInfo">The application information.</param>
        [OperationContract]
        void CancelCurrentOperation(ApplicationInfo applicationInfo);

        /// <summary>
        /// Sets whether the running operations are scheduled actions.
        /// </summary>
        /// <param name="active">true when a scheduled action is active.</param>
        [OperationContract]
        void SetScheduledActionState(bool active);

        /// <summary>
        /// Initializes the security of the calling process with the service.
        /// </summary>
        /// <param name="mainModuleName">The main module name.</param>
        /// <param name="initialSequence">The initial sequence from the level 2 call.</param>
        [OperationContract]
        void InitSecurity(string mainModuleName, long initialSequence);
    }
}
