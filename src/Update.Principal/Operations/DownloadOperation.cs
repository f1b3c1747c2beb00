using Torritix.Obviria.Configuration;
using Torritix.Obviria.FrameworkCore.ApplicationModel;
using Torritix.Obviria.Logger;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Torritix.Obviria.Update.Operations
{
    /// <summary>
    /// Downloads the given update components as a single progress stage and wraps the outcome in an
    /// UpdatesDownloadResult.
    /// </summary>
    internal class DownloadOperation : UpdateOperation
    {
        /// <summary>The list of update components.</summary>
        private readonly List<TorritixUpdatePackageInfo> _UpdateComponents;

        /// <summary>The stages that are performed during this operation.</summary>
        protected override StageWeight[] StagesToPerform
        {
            get
            {
                // One stage holds the full weight of 100, so all progress for this operation is
                // download progress.
                return new[]
                    {
                        // Downloading updates
                        new StageWeight(ProgressStage.DownloadUpdates, 100)
                    };
            }
        }

        /// <summary>Initializes a new instance of the <see cref="DownloadOperation" /> class.</summary>
        /// <param name="applicationInfo">The application info.</param>
        /// <param name="updateComponents">The update components.</param>
        /// <param name="proxyInfo">The proxy info.</param>
        /// <param name="invocationName">The action invoking this download operation.</param>
        public DownloadOperation(
            ApplicationInfo applicationInfo,
            List<TorritixUpdatePackageInfo> updateComponents,
            ProxyInfo proxyInfo = null,
            [CallerMemberName] string invocationName = null)
            : base(new OperationRequest(applicationInfo, invocationName), proxyInfo)
        {
            // The caller's list reference is kept as is, so changes made to it before Main runs
            // are what gets downloaded.
            this._UpdateComponents = updateComponents;
            this._Monitor.BusyCategory = ServiceStateMonitor.OperationCategory.Download;
        }

        /// <summary>Performs the core operation.</summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The download operation result.</returns>
        protected override OperationResult Main(CancellationToken cancellationToken)
        {
            // Abort if canceled
            AbortIfCanceled(cancellationToken);

            // Cancellation has already been checked, so a canceled request never enters this
            // stage.
            EnterStage(ProgressStage.DownloadUpdates, "Downloading Updates");

            var results = Download(_UpdateComponents, cancellationToken);

            ExitStage(ProgressStage.DownloadUpdates);

            var operationResult = new UpdatesDownloadResult(results);

            ReportOperationComplete();
            return operationResult;
        }

        private static readonly ILog _Logger = LogManager.GetLogger(typeof(DownloadOperation));
    }
}
