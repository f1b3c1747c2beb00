using System.Runtime.CompilerServices;
using System.Threading;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Logger;

namespace Torritix.Obviria.Update.Operations
{
    /// <summary>
    /// Collects the system inventory (system, operating system, devices and their installed versions).
    /// </summary>
    internal class GetInventoryDataOperation : UpdateOperation
    {
        /// <summary>Initializes a new instance of the <see cref="GetInventoryDataOperation"/> class.</summary>
        /// <param name="applicationInfo">The application info.</param>
        /// <param name="invocationName">The action invoking this operation.</param>
        public GetInventoryDataOperation(ApplicationInfo applicationInfo, [CallerMemberName] string invocationName = null)
            : base(new OperationRequest(applicationInfo, invocationName), null)
        {
            this._Monitor.BusyCategory = ServiceStateMonitor.OperationCategory.Scan;
        }

        /// <summary>Gets the stages that are performed during this operation.</summary>
        protected override StageWeight[] StagesToPerform
        {
            get
            {
                return new[]
                    {
                        new StageWeight(ProgressStage.ScanForUpdates, 1),
                    };
            }
        }

        /// <summary>Collects the inventory.</summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The inventory data.</returns>
        protected override OperationResult Main(CancellationToken cancellationToken)
        {
            this.AbortIfCanceled(cancellationToken);
            this.EnterStage(ProgressStage.ScanForUpdates, "Collecting the inventory");
            Inventory inventory = this.GetSystemInventory(cancellationToken);
            this.ExitStage(ProgressStage.ScanForUpdates);

            if (inventory == null)
            {
                this.AbortWithException(new System.InvalidOperationException("The inventory could not be collected"));
            }

            _Logger.Info($"Inventory of system [{inventory.System?.SystemId}] with [{inventory.DeviceList?.Count ?? 0}] devices");
            this.ReportOperationComplete();
            return new InventoryData(inventory);
        }

        private static readonly ILog _Logger = LogManager.GetLogger(typeof(GetInventoryDataOperation));
    }
}
