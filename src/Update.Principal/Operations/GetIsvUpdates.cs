using Torritix.Obviria.FrameworkCore.ApplicationModel;
using Torritix.Obviria.Logger;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Torritix.Obviria.Update.Operations
{
    /// <summary>
    /// Scans for ISV updates for this application and returns the applicable ones as
    /// ApplicableIsvUpdatesData.
    /// </summary>
    internal class GetIsvUpdates : UpdateOperation
    {
        /// <summary>The stages that are performed during this operation.</summary>
        protected override StageWeight[] StagesToPerform
        {
            get
            {
                // Weights 3, 6 and 1 total 10, so scanning carries six tenths of the progress
                // weight and OTBA preparation three tenths.
                return new[]
                    {
                        // Preparing OTBA data
                        new StageWeight(ProgressStage.PrepareOTBA, 3),
                        // Scanning for updates
                        new StageWeight(ProgressStage.ScanForUpdates, 6),
                        // Preparing the applicable updates list
                        new StageWeight(ProgressStage.PreparePdkUpdatesList, 1)
                    };
            }
        }

        /// <summary>Initializes a new instance of the <see cref="GetIsvUpdates"/> class.</summary>
        /// <param name="applicationInfo">The application info.</param>
        /// <param name="proxyInfo">The proxy info.</param>
        /// <param name="invocationName">The action invoking this operation.</param>
        public GetIsvUpdates(
            ApplicationInfo applicationInfo,
            ProxyInfo proxyInfo,
            [CallerMemberName] string invocationName = null) : base(new OperationRequest(applicationInfo, invocationName), proxyInfo)
        {
        }

        /// <summary>Performs the core operation.</summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The get isv updates operation result.</returns>
        protected override OperationResult Main(CancellationToken cancellationToken)
        {
            // The token goes straight to the lookup; no separate cancellation check comes first
            // here.
            var isvDevices = GetIsvUpdatesWithCaching(ApplicationIdentifier, false, cancellationToken);
            LogIsvUpdatesList(isvDevices);

            // GetType gives the runtime type, so a derived operation logs its own name here.
            _Logger.Debug("Completed " + GetType().Name + " operation");
            ReportOperationComplete();
            return new ApplicableIsvUpdatesData(isvDevices);
        }

        private static readonly ILog _Logger = LogManager.GetLogger(typeof(GetIsvUpdates));
    }
}
