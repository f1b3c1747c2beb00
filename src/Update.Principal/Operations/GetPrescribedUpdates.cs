using Torritix.Obviria.Configuration;
using Torritix.Obviria.FrameworkCore.ApplicationModel;
using Torritix.Obviria.Logger;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Torritix.Obviria.Update.Operations
{
    /// <summary>
    /// Scan operation that returns the applicable updates as ApplicableUpdatesData; the service
    /// stays marked busy with a scan while it runs.
    /// </summary>
    internal class GetPrescribedUpdates : UpdateOperation
    {
        /// <summary>The stages to perform during this operation.</summary>
        protected override StageWeight[] StagesToPerform
        {
            get
            {
                // The weights total 10, and ScanForUpdates carries 6 of them.
                return new[]
                    {
                        // Preparing OTBA data
                        new StageWeight(ProgressStage.PrepareOTBA, 3),
                        // Scanning for updates
                        new StageWeight(ProgressStage.ScanForUpdates, 6),
                        // Preparing the applicable PDK updates list
                        new StageWeight(ProgressStage.PreparePdkUpdatesList, 1)
                    };
            }
        }

        /// <summary>Initializes a new instance of the <see cref="GetPrescribedUpdates"/> class.</summary>
        /// <param name="applicationInfo">The application info.</param>
        /// <param name="proxyInfo">The proxy info.</param>
        /// <param name="invocationName">The action invoking this operation.</param>
        public GetPrescribedUpdates(
            ApplicationInfo applicationInfo,
            ProxyInfo proxyInfo,
            [CallerMemberName] string invocationName = null) : base(new OperationRequest(applicationInfo, invocationName), proxyInfo)
        {
            this._Monitor.BusyCategory = ServiceStateMonitor.OperationCategory.Scan;
        }

        /// <summary>Performs the core operation.</summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The get prescribed updates operation result.</returns>
        protected override OperationResult Main(CancellationToken cancellationToken)
        {
            var updateComponents = this.GetPrescribedUpdates(ApplicationIdentifier, false, cancellationToken);
            LogPdkUpdatesList(updateComponents);

            _Logger.Debug("Completed " + GetType().Name + " operation");
            ApplicableUpdatesData applicableUpdates = new ApplicableUpdatesData(updateComponents);
            // Completion is reported only after the result is built, so an exception while logging
            // or building leaves it unreported.
            ReportOperationComplete();
            return applicableUpdates;
        }

        private static readonly ILog _Logger = LogManager.GetLogger(typeof(GetPrescribedUpdates));
    }
}
