using Torritix.Obviria.Configuration;
using Torritix.Obviria.FrameworkCore.ApplicationModel;
using System.Threading;

namespace Torritix.Obviria.Update.Operations
{
    /// <summary>
    /// Answers whether this system's ID is in the index catalog; it is marked as a short scan while
    /// it runs.
    /// </summary>
    internal class IsTorritixCatalogSupported : UpdateOperation
    {
        /// <summary>Initializes a new instance of the <see cref="IsTorritixCatalogSupported"/> class.</summary>
        /// <param name="applicationInfo">The application info.</param>
        /// <param name="proxyInfo">The proxy info.</param>
        /// <param name="invocationName">The action invoking this Is Torritix Catalog Supported operation.</param>
        public IsTorritixCatalogSupported(ApplicationInfo applicationInfo, ProxyInfo proxyInfo, [System.Runtime.CompilerServices.CallerMemberName] string invocationName = null)
            : base(new OperationRequest(applicationInfo, invocationName), proxyInfo)
        {
            _Monitor.BusyCategory = ServiceStateMonitor.OperationCategory.Scan;
            _Monitor.RemainingDuration = ServiceStateMonitor.EstimatedDuration.Short;
        }

        /// <summary>Gets the stages to perform during this operation.</summary>
        protected override UpdateOperation.StageWeight[] StagesToPerform
        {
            get
            {
                // The weights total 4, and DownloadUpdates carries 3 of them.
                return new[]
                    {
                        // Downloading progress
                        new UpdateOperation.StageWeight(ProgressStage.ScanForUpdates, 1),
                        // Checking system's Catalog
                        new UpdateOperation.StageWeight(ProgressStage.DownloadUpdates, 3)
                    };
            }
        }

        /// <summary>Performs the core operation.</summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The IsTorritixCatalogSupported operation result.</returns>
        protected override OperationResult Main(CancellationToken cancellationToken)
        {
            // Completion is reported only when the check returns without throwing.
            IsTorritixCatalogSupportedResult operationResult = new IsTorritixCatalogSupportedResult(this.IsSystemIdInIndexCatalog(this.ApplicationName, cancellationToken));
            this.ReportOperationComplete();
            return operationResult;
        }
    }
}
