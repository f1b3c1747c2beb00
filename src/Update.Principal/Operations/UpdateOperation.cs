using System;
using System.Linq;
using System.Threading;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Logger;
using Torritix.Obviria.Update.Operations.Domain;

namespace Torritix.Obviria.Update.Operations
{
    /// <summary>
    /// The base of every operation of the update service (scan, download, apply, driver restore, ...): it holds the
    /// request, runs <see cref="Main"/> for the <see cref="OperationContainer"/>, and reports the operation's
    /// progress through its weighted stages, both to its own <see cref="Progress"/> and to the shared
    /// <see cref="ServiceStateMonitor"/>. The helpers that the operations share (scan, download, apply, restore
    /// point, inventory, reboot) are in the other parts of this class.
    /// </summary>
    internal abstract partial class UpdateOperation
    {
        #region Nested types

        /// <summary>
        /// The stages the operations go through.
        /// </summary>
        public enum ProgressStage
        {
            /// <summary>Scanning the system for updates.</summary>
            ScanForUpdates,

            /// <summary>Downloading the update packages.</summary>
            DownloadUpdates,

            /// <summary>Creating a system restore point.</summary>
            CreateRestorePoint,

            /// <summary>Installing the update packages.</summary>
            ApplyUpdates,

            /// <summary>Preparing the catalogs and the inventory.</summary>
            PrepareOTBA,

            /// <summary>Preparing the list of applicable updates.</summary>
            PreparePdkUpdatesList,

            /// <summary>Collecting the inventory for a driver restore.</summary>
            InventoryCollectionFromADR,

            /// <summary>Locating the driver library catalog.</summary>
            LocateDriverPackageCatalog,

            /// <summary>Downloading the driver package.</summary>
            DownloadDriverPackage,

            /// <summary>Verifying the driver package.</summary>
            VerifyDriverPackage,

            /// <summary>Extracting the driver package.</summary>
            ExtractDriverPackage,

            /// <summary>Creating a system restore point before a driver restore.</summary>
            SystemRestore,

            /// <summary>Installing the drivers of the driver package.</summary>
            InstallDriverPackage,

            /// <summary>Validating the requested ISV updates.</summary>
            ValidateIsvUpdates,

            /// <summary>Downloading the ISV updates.</summary>
            DownloadIsvUpdates,

            /// <summary>Installing the ISV updates.</summary>
            ApplyIsvUpdates,
        }

        /// <summary>
        /// A stage and its share of the whole operation.
        /// </summary>
        public sealed class StageWeight
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="StageWeight"/> class.
            /// </summary>
            /// <param name="stage">The stage.</param>
            /// <param name="weight">The relative weight of the stage among the operation's stages.</param>
            public StageWeight(ProgressStage stage, int weight)
            {
                this.Stage = stage;
                this.Weight = weight;
            }

            /// <summary>Gets the stage.</summary>
            public ProgressStage Stage { get; }

            /// <summary>Gets the relative weight of the stage.</summary>
            public int Weight { get; }
        }

        #endregion

        /// <summary>The service state monitor that the operation reports to.</summary>
        protected readonly ServiceStateMonitor _Monitor;

        private readonly object _ProgressSync = new object();

        private readonly OperationProgress _Progress = new OperationProgress();

        private float _StageStart;

        private float _StageShare;

        /// <summary>
        /// Initializes a new instance of the <see cref="UpdateOperation"/> class.
        /// </summary>
        /// <param name="request">The request the operation serves.</param>
        /// <param name="proxyInfo">The proxy the operation's downloads use.</param>
        protected UpdateOperation(OperationRequest request, ProxyInfo proxyInfo)
        {
            this.Request = request ?? throw new ArgumentNullException(nameof(request));
            this.ProxyInfo = proxyInfo;
            this._Monitor = StateMonitorFactory.CreateServiceInstance();
        }

        #region Properties

        /// <summary>Gets the request the operation serves.</summary>
        public OperationRequest Request { get; }

        /// <summary>Gets or sets the identifier the container gave the operation.</summary>
        public Guid OperationId
        {
            get { return this._Progress.OperationId; }
            set { this._Progress.OperationId = value; }
        }

        /// <summary>Gets the name of the method of the service that started the operation.</summary>
        public string InvocationName => this.Request.InvocationName ?? this.GetType().Name;

        /// <summary>Gets the name of the application that asked for the operation.</summary>
        public string ApplicationName => this.Request.ApplicationName;

        /// <summary>Gets the identifier of the application that asked for the operation (its name), the key of its transfers.</summary>
        public string ApplicationIdentifier => this.Request.ApplicationName;

        /// <summary>Gets the proxy the operation's downloads use.</summary>
        public ProxyInfo ProxyInfo { get; }

        /// <summary>Gets a copy of the operation's progress.</summary>
        public OperationProgress Progress
        {
            get
            {
                lock (this._ProgressSync)
                {
                    return new OperationProgress
                    {
                        OperationId = this._Progress.OperationId,
                        Stage = this._Progress.Stage,
                        Completion = this._Progress.Completion,
                        StageCompletion = this._Progress.StageCompletion,
                        ItemName = this._Progress.ItemName,
                        ItemId = this._Progress.ItemId,
                        CurrentItem = this._Progress.CurrentItem,
                        TotalItem = this._Progress.TotalItem,
                        BytesDownloaded = this._Progress.BytesDownloaded,
                        TotalBytesToDownload = this._Progress.TotalBytesToDownload,
                        IsCompleted = this._Progress.IsCompleted,
                        IsCancellationRequested = this._Progress.IsCancellationRequested,
                        IsCanceled = this._Progress.IsCanceled,
                        IsFaulted = this._Progress.IsFaulted,
                    };
                }
            }
        }

        /// <summary>Gets the stages the operation goes through, with their weights.</summary>
        protected abstract StageWeight[] StagesToPerform { get; }

        #endregion

        /// <summary>Performs the operation.</summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The operation's result.</returns>
        protected abstract OperationResult Main(CancellationToken cancellationToken);

        /// <summary>Runs the operation and records how it ended in its progress.</summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The operation's result.</returns>
        internal OperationResult Run(CancellationToken cancellationToken)
        {
            try
            {
                _Logger.Info($"Operation {this.InvocationName} [{this.OperationId}] started for '{this.ApplicationName}'");
                return this.Main(cancellationToken);
            }
            catch (OperationCanceledException)
            {
                _Logger.Info($"Operation {this.InvocationName} [{this.OperationId}] canceled");
                this.SetProgress(progress => progress.IsCanceled = true, monitor => monitor.ProgressCanceled = true);
                throw;
            }
            catch (Exception ex)
            {
                _Logger.Error($"Operation {this.InvocationName} [{this.OperationId}] failed", ex);
                this.SetProgress(progress => progress.IsFaulted = true, monitor => monitor.ProgressFaulted = true);
                throw;
            }
            finally
            {
                // The client's choice of the on-line catalog holds for its operation only.
                InventoryDomain.IsDefaultSourceLocationFromApi = null;
            }
        }

        /// <summary>Marks the operation as asked to cancel.</summary>
        internal void RequestCancel()
        {
            this.SetProgress(progress => progress.IsCancellationRequested = true, monitor => monitor.ProgressCancelRequested = true);
        }

        #region Flow control

        /// <summary>Throws <see cref="OperationCanceledException"/> after the clean-up when the operation is canceled.</summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <param name="cleanup">What to undo before leaving.</param>
        protected void AbortIfCanceled(CancellationToken cancellationToken, Action cleanup = null)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                cleanup?.Invoke();
                throw new OperationCanceledException(cancellationToken);
            }
        }

        /// <summary>Ends the operation with an exception after the clean-up.</summary>
        /// <param name="exception">The reason.</param>
        /// <param name="cleanup">What to undo before leaving.</param>
        protected void AbortWithException(Exception exception, Action cleanup = null)
        {
            _Logger.Error($"Operation {this.InvocationName} aborted: {exception.Message}");
            cleanup?.Invoke();
            throw exception;
        }

        /// <summary>Reports that the operation completed.</summary>
        protected void ReportOperationComplete()
        {
            this.SetProgress(
                progress =>
                {
                    progress.Completion = 1f;
                    progress.StageCompletion = 1f;
                    progress.IsCompleted = true;
                },
                monitor =>
                {
                    monitor.ProgressCompletion = 1f;
                    monitor.ProgressStageCompletion = 1f;
                    monitor.ProgressCompleted = true;
                });
        }

        #endregion

        #region Progress

        /// <summary>Enters a stage of the operation.</summary>
        /// <param name="stage">The stage.</param>
        /// <param name="itemName">What the stage works on.</param>
        protected void EnterStage(ProgressStage stage, string itemName = null)
        {
            StageWeight[] stages = this.StagesToPerform;
            int total = Math.Max(1, stages.Sum(item => item.Weight));
            int index = Array.FindIndex(stages, item => item.Stage == stage);

            this._StageStart = index < 0 ? this._Progress.Completion : (float)stages.Take(index).Sum(item => item.Weight) / total;
            this._StageShare = index < 0 ? 0f : (float)stages[index].Weight / total;

            var contractStage = (Torritix.Obviria.Update.ProgressStage)Enum.Parse(typeof(Torritix.Obviria.Update.ProgressStage), stage.ToString());
            _Logger.Debug($"Operation {this.InvocationName} enters stage {stage} {itemName}");

            this.SetProgress(
                progress =>
                {
                    progress.Stage = contractStage;
                    progress.ItemName = itemName;
                    progress.StageCompletion = 0f;
                    progress.Completion = this._StageStart;
                    progress.CurrentItem = 0;
                    progress.TotalItem = 0;
                    progress.BytesDownloaded = 0;
                    progress.TotalBytesToDownload = 0;
                },
                monitor =>
                {
                    monitor.ProgressStage = stage.ToString();
                    monitor.ProgressItemName = itemName ?? string.Empty;
                    monitor.ProgressStageCompletion = 0f;
                    monitor.ProgressCompletion = this._StageStart;
                    monitor.ProgressCurrentItem = 0;
                    monitor.ProgressTotalItems = 0;
                });
        }

        /// <summary>Reports the bytes transferred by the stage.</summary>
        /// <param name="bytesTransferred">The bytes transferred so far.</param>
        /// <param name="totalBytes">The bytes to transfer.</param>
        protected void UpdateStage(long bytesTransferred, long totalBytes)
        {
            float completion = totalBytes > 0 ? (float)bytesTransferred / totalBytes : 0f;
            this.SetStageCompletion(completion, progress =>
            {
                progress.BytesDownloaded = bytesTransferred;
                progress.TotalBytesToDownload = totalBytes;
            },
            monitor =>
            {
                monitor.ProgressBytesDownlaoded = bytesTransferred;
                monitor.ProgressTotalBytesToDownlaod = totalBytes;
            });
        }

        /// <summary>Reports the completion of the stage.</summary>
        /// <param name="completion">The completion of the stage, 0 to 1.</param>
        protected void UpdateStage(float completion)
        {
            this.SetStageCompletion(completion, null, null);
        }

        /// <summary>Reports the item the stage works on.</summary>
        /// <param name="currentItem">The item's number, from 1.</param>
        /// <param name="totalItems">The number of items.</param>
        /// <param name="itemName">The item's name.</param>
        /// <param name="itemCompletion">The completion of the item, 0 to 1.</param>
        /// <param name="isLastTask">True when this is the stage's last task: the item count is complete with it.</param>
        protected void UpdateStage(int currentItem, int totalItems, string itemName, float itemCompletion = 0, bool isLastTask = false)
        {
            float done = isLastTask ? currentItem + 1 : Math.Max(0, currentItem - 1) + itemCompletion;
            float completion = totalItems > 0 ? done / totalItems : 0f;
            this.SetStageCompletion(completion, progress =>
            {
                progress.CurrentItem = currentItem;
                progress.TotalItem = totalItems;
                progress.ItemName = itemName;
            },
            monitor =>
            {
                monitor.ProgressCurrentItem = currentItem;
                monitor.ProgressTotalItems = totalItems;
                monitor.ProgressItemName = itemName ?? string.Empty;
            });
        }

        /// <summary>Leaves a stage of the operation.</summary>
        /// <param name="stage">The stage.</param>
        protected void ExitStage(ProgressStage stage)
        {
            _Logger.Debug($"Operation {this.InvocationName} exits stage {stage}");
            this.SetStageCompletion(1f, null, null);
        }

        private void SetStageCompletion(float stageCompletion, Action<OperationProgress> progressChange, Action<ServiceStateMonitor> monitorChange)
        {
            stageCompletion = Math.Max(0f, Math.Min(1f, stageCompletion));
            float completion = this._StageStart + (this._StageShare * stageCompletion);
            this.SetProgress(
                progress =>
                {
                    progress.StageCompletion = stageCompletion;
                    progress.Completion = completion;
                    progressChange?.Invoke(progress);
                },
                monitor =>
                {
                    monitor.ProgressStageCompletion = stageCompletion;
                    monitor.ProgressCompletion = completion;
                    monitorChange?.Invoke(monitor);
                });
        }

        private void SetProgress(Action<OperationProgress> progressChange, Action<ServiceStateMonitor> monitorChange)
        {
            lock (this._ProgressSync)
            {
                progressChange(this._Progress);
            }

            try
            {
                monitorChange(this._Monitor);
                this._Monitor.UpdateProgressSequence();
            }
            catch (Exception ex)
            {
                _Logger.Warn("Unable to report the progress to the service state monitor", ex);
            }
        }

        #endregion

        private static readonly ILog _Logger = LogManager.GetLogger(typeof(UpdateOperation));
    }
}
