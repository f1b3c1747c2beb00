using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Serialize.Linq.Extensions;
using Torritix.Obviria.Logger;
using Torritix.Obviria.ServiceShell.Core;
using Torritix.Obviria.Update;

namespace Torritix.Obviria.UpdateClient
{
    /// <summary>
    /// The client of the update service ("Update.Principal") for one application. Each asynchronous method
    /// starts a service operation, polls its progress (reporting it to the caller) until it completes, and
    /// returns its result; cancelling the token cancels the operation on the service.
    /// </summary>
    public sealed class UpdateClient : IDisposable
    {
        /// <summary>
        /// The name of the update service module.
        /// </summary>
        public const string MODULE_NAME = "Update.Principal";

        private static readonly ILog _Logger = LogManager.GetLogger(typeof(UpdateClient));

        private readonly ApplicationInfo _ApplicationInfo;

        private readonly IDisposable _ChannelReleaser;

        private readonly IUpdate _Service;

        /// <summary>
        /// Initializes a new instance of the <see cref="UpdateClient"/> class and opens a channel to the service.
        /// </summary>
        /// <param name="applicationInfo">The calling application.</param>
        /// <exception cref="System.ServiceModel.EndpointNotFoundException">The service is not reachable.</exception>
        public UpdateClient(ApplicationInfo applicationInfo)
        {
            _ApplicationInfo = applicationInfo ?? throw new ArgumentNullException(nameof(applicationInfo));
            _ChannelReleaser = ServiceFactoryPool.Get(MODULE_NAME).Create<IUpdate>(out _Service);
        }

        /// <summary>
        /// Gets or sets the interval between two progress polls.
        /// </summary>
        public TimeSpan PollInterval { get; set; } = TimeSpan.FromMilliseconds(250);

        #region Operations

        /// <summary>
        /// Scans for the applicable updates.
        /// </summary>
        /// <param name="cancellationToken">Cancels the scan.</param>
        /// <param name="progress">Receives the progress, or null.</param>
        /// <param name="filter">Selects the updates to return (null for all).</param>
        /// <param name="proxyInfo">The proxy, or null for the configured one.</param>
        /// <param name="catalogLocation">A catalog that overrides the configured catalogs, or null.</param>
        /// <param name="extendedParameters">Optional parameters, or null.</param>
        /// <returns>The scan result.</returns>
        public Task<ExtendedApplicableUpdatesData> GetApplicableUpdatesDataAsync(
            CancellationToken cancellationToken,
            IProgress<OperationProgress> progress,
            Expression<Predicate<SoftwareComponentFilter>> filter = null,
            ProxyInfo proxyInfo = null,
            Uri catalogLocation = null,
            Dictionary<string, object> extendedParameters = null)
        {
            var filterNode = filter?.ToExpressionNode();
            return RunOperationAsync<ExtendedApplicableUpdatesData>(
                () => _Service.GetApplicableUpdatesData(_ApplicationInfo, filterNode, proxyInfo, catalogLocation, extendedParameters, extendedResults: true),
                cancellationToken,
                progress);
        }

        /// <summary>
        /// Downloads updates.
        /// </summary>
        /// <param name="updateComponents">The updates to download.</param>
        /// <param name="cancellationToken">Cancels the download.</param>
        /// <param name="progress">Receives the progress, or null.</param>
        /// <param name="proxyInfo">The proxy, or null for the configured one.</param>
        /// <param name="catalogLocation">The catalog the updates come from, or null.</param>
        /// <param name="extendedParameters">Optional parameters, or null.</param>
        /// <returns>The download result.</returns>
        public Task<UpdatesDownloadResult> DownloadUpdatesAsync(
            List<TorritixUpdatePackageInfo> updateComponents,
            CancellationToken cancellationToken,
            IProgress<OperationProgress> progress,
            ProxyInfo proxyInfo = null,
            Uri catalogLocation = null,
            Dictionary<string, object> extendedParameters = null)
        {
            return RunOperationAsync<UpdatesDownloadResult>(
                () => _Service.DownloadUpdates(_ApplicationInfo, updateComponents, proxyInfo, catalogLocation, extendedParameters),
                cancellationToken,
                progress);
        }

        /// <summary>
        /// Applies updates.
        /// </summary>
        /// <param name="updateComponents">The updates to apply.</param>
        /// <param name="cancellationToken">Cancels the operation.</param>
        /// <param name="rebootConsent">Whether the user consented to an immediate reboot.</param>
        /// <param name="progress">Receives the progress, or null.</param>
        /// <param name="proxyInfo">The proxy, or null for the configured one.</param>
        /// <param name="catalogLocation">The catalog the updates come from, or null.</param>
        /// <param name="extendedParameters">Optional parameters, or null.</param>
        /// <param name="overrideState">Whether an operation of the same type may be triggered.</param>
        /// <returns>The apply result.</returns>
        public Task<ExtendedUpdatesApplyResult> ApplyUpdatesAsync(
            List<TorritixUpdatePackageInfo> updateComponents,
            CancellationToken cancellationToken,
            bool rebootConsent,
            IProgress<OperationProgress> progress,
            ProxyInfo proxyInfo = null,
            Uri catalogLocation = null,
            Dictionary<string, object> extendedParameters = null,
            bool overrideState = false)
        {
            return RunOperationAsync<ExtendedUpdatesApplyResult>(
                () => _Service.ApplyUpdates(_ApplicationInfo, updateComponents, rebootConsent, proxyInfo, catalogLocation, extendedParameters, overrideState, extendedResults: true),
                cancellationToken,
                progress);
        }

        /// <summary>
        /// Runs an advanced driver restore.
        /// </summary>
        /// <param name="cancellationToken">Cancels the restore.</param>
        /// <param name="progress">Receives the progress, or null.</param>
        /// <param name="rebootConsent">Whether the user consented to an immediate reboot.</param>
        /// <param name="proxyInfo">The proxy, or null for the configured one.</param>
        /// <param name="cabLocation">The driver package (CAB), or null to locate it.</param>
        /// <returns>The restore result.</returns>
        public Task<DriverRestoreApplyResult> ApplyDriverRestoreAsync(
            CancellationToken cancellationToken,
            IProgress<OperationProgress> progress,
            bool rebootConsent,
            ProxyInfo proxyInfo,
            Uri cabLocation)
        {
            return RunOperationAsync<DriverRestoreApplyResult>(
                () => _Service.ApplyDriverRestore(_ApplicationInfo, rebootConsent, proxyInfo, cabLocation),
                cancellationToken,
                progress);
        }

        /// <summary>
        /// Collects the system inventory.
        /// </summary>
        /// <param name="cancellationToken">Cancels the collection.</param>
        /// <param name="progress">Receives the progress, or null.</param>
        /// <returns>The inventory.</returns>
        public Task<InventoryData> GetInventoryDataAsync(CancellationToken cancellationToken, IProgress<OperationProgress> progress)
        {
            return RunOperationAsync<InventoryData>(
                () => _Service.GetInventoryData(_ApplicationInfo),
                cancellationToken,
                progress);
        }

        /// <summary>
        /// Follows the operation the service currently runs (started by any client) until it completes.
        /// </summary>
        /// <typeparam name="TResult">The expected result type.</typeparam>
        /// <param name="progress">Receives the progress, or null.</param>
        /// <param name="cancellationToken">Stops following (the operation goes on).</param>
        /// <returns>The operation's result, or null when no operation runs.</returns>
        public async Task<TResult> MonitorCurrentOperationProgressAsync<TResult>(IProgress<OperationProgress> progress, CancellationToken cancellationToken)
            where TResult : OperationResult
        {
            var current = _Service.GetCurrentOperationProgress();
            if (current == null)
            {
                _Logger.Debug("No operation is in progress");
                return null;
            }

            var operationId = current.OperationId;
            _Logger.Debug($"Monitoring operation {operationId}");

            while (!IsFinished(current))
            {
                progress?.Report(current);
                if (cancellationToken.IsCancellationRequested)
                {
                    throw new UpdateOperationCancellationException(operationId);
                }

                await Task.Delay(PollInterval).ConfigureAwait(false);
                current = _Service.GetOperationProgress(operationId);
            }

            progress?.Report(current);
            return GetResult<TResult>(operationId, current);
        }

        #endregion

        #region Calls

        /// <summary>
        /// Gets the request of the operation the service currently runs.
        /// </summary>
        /// <returns>The request, or null when no operation runs.</returns>
        public OperationRequest GetCurrentOperationRequest()
        {
            return _Service.GetCurrentOperationRequest();
        }

        /// <summary>
        /// Cancels the operation the service currently runs.
        /// </summary>
        public void CancelCurrentOperation()
        {
            _Service.CancelCurrentOperation(_ApplicationInfo);
        }

        /// <summary>
        /// Gets the time of the last check for updates.
        /// </summary>
        /// <returns>The time.</returns>
        public DateTime GetLastCheck()
        {
            return _Service.GetLastCheck(_ApplicationInfo);
        }

        #endregion

        /// <summary>
        /// Closes the channel to the service.
        /// </summary>
        public void Dispose()
        {
            _ChannelReleaser?.Dispose();
        }

        /// <summary>
        /// Starts an operation, polls its progress until it completes (cancelling it on the service when the
        /// token is canceled) and returns its result.
        /// </summary>
        private async Task<TResult> RunOperationAsync<TResult>(Func<Guid> start, CancellationToken cancellationToken, IProgress<OperationProgress> progress)
            where TResult : OperationResult
        {
            cancellationToken.ThrowIfCancellationRequested();

            var operationId = start();
            _Logger.Debug($"Started operation {operationId} for {_ApplicationInfo.Name}");

            var cancelRequested = false;
            var current = _Service.GetOperationProgress(operationId);
            while (!IsFinished(current))
            {
                progress?.Report(current);
                if (cancellationToken.IsCancellationRequested && !cancelRequested)
                {
                    _Logger.Info($"Cancelling operation {operationId}");
                    _Service.CancelCurrentOperation(_ApplicationInfo);
                    cancelRequested = true;
                }

                await Task.Delay(PollInterval).ConfigureAwait(false);
                current = _Service.GetOperationProgress(operationId);
            }

            if (current != null)
            {
                progress?.Report(current);
            }

            return GetResult<TResult>(operationId, current);
        }

        /// <summary>
        /// Fetches the result of a finished operation. A faulted operation's exception comes back from the
        /// service as a fault; a canceled operation throws <see cref="UpdateOperationCancellationException"/>.
        /// </summary>
        private TResult GetResult<TResult>(Guid operationId, OperationProgress last)
            where TResult : OperationResult
        {
            if (last != null && last.IsCanceled)
            {
                throw new UpdateOperationCancellationException(operationId);
            }

            var result = _Service.GetOperationResult(operationId);
            if (result == null && last != null && last.IsFaulted)
            {
                throw new InvalidOperationException($"The update operation {operationId} failed.");
            }

            if (result != null && !(result is TResult))
            {
                throw new InvalidOperationException($"The update operation {operationId} returned a {result.GetType().Name}, not a {typeof(TResult).Name}.");
            }

            _Logger.Debug($"Operation {operationId} completed with {result?.GetType().Name ?? "no result"}");
            return (TResult)result;
        }

        /// <summary>
        /// Whether the progress reports a finished operation (or the service no longer knows it).
        /// </summary>
        private static bool IsFinished(OperationProgress progress)
        {
            return progress == null || progress.IsCompleted || progress.IsCanceled || progress.IsFaulted;
        }
    }
}
