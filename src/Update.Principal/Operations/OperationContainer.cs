using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Logger;

namespace Torritix.Obviria.Update.Operations
{
    /// <summary>
    /// Runs the operations of the update service one at a time: it gives each an identifier, runs it on a thread of
    /// its own, keeps its progress and result for the clients that poll them, cancels it on request, and tells the
    /// <see cref="ServiceStateMonitor"/> that the service is busy (with start and stop notifications, the scheduled
    /// action flag and a heartbeat while it runs).
    /// </summary>
    internal sealed class OperationContainer
    {
        /// <summary>How often the heartbeat is signalled while an operation runs.</summary>
        private static readonly TimeSpan HeartbeatInterval = TimeSpan.FromSeconds(5);

        private readonly object _Sync = new object();

        private readonly Dictionary<Guid, RunningOperation> _Operations = new Dictionary<Guid, RunningOperation>();

        private readonly ServiceStateMonitor _Monitor;

        private RunningOperation _Current;

        /// <summary>
        /// Initializes a new instance of the <see cref="OperationContainer"/> class.
        /// </summary>
        public OperationContainer()
        {
            this._Monitor = StateMonitorFactory.CreateServiceInstance();
        }

        /// <summary>
        /// Starts an operation.
        /// </summary>
        /// <param name="operation">The operation.</param>
        /// <param name="overrideState">True to start even when the service state blocks operations.</param>
        /// <param name="isScheduledAction">True when the scheduler started the operation.</param>
        /// <returns>The operation's identifier.</returns>
        /// <exception cref="ServiceBusyException">Another operation runs.</exception>
        /// <exception cref="ServiceBlockedException">The service state does not allow an operation.</exception>
        public Guid Start(UpdateOperation operation, bool overrideState = false, bool isScheduledAction = false)
        {
            lock (this._Sync)
            {
                if (this._Current != null && !this._Current.Task.IsCompleted)
                {
                    _Logger.Warn($"Operation {operation.InvocationName} refused: {this._Current.Operation.InvocationName} is running");
                    throw new ServiceBusyException();
                }

                if (!overrideState && this._Monitor.IsBlocked)
                {
                    _Logger.Warn($"Operation {operation.InvocationName} refused: the service is {this._Monitor.CurrentServiceState}");
                    throw new ServiceBlockedException();
                }

                var operationId = Guid.NewGuid();
                operation.OperationId = operationId;

                this._Monitor.ScheduledAction = isScheduledAction;
                this._Monitor.SetBusy($"{ServiceStateMonitor.OPERATION_NAME}={operation.InvocationName},{ServiceStateMonitor.OWNER}={operation.ApplicationName}");
                this._Monitor.SendOperationStartNotification(operationId, operation.InvocationName);

                var running = new RunningOperation(operation);
                this._Operations[operationId] = running;
                this._Current = running;
                // An operation runs for minutes and waits on processes: it gets a thread of its own, not a pool thread.
                running.Task = Task.Factory.StartNew(() => this.Run(running), CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
                return operationId;
            }
        }

        /// <summary>Gets the progress of the current (or last) operation.</summary>
        /// <returns>The progress, or null when no operation ran.</returns>
        public OperationProgress GetProgress()
        {
            return this._Current?.Operation.Progress;
        }

        /// <summary>Gets the progress of an operation.</summary>
        /// <param name="operationId">The operation's identifier.</param>
        /// <returns>The progress, or null for an unknown identifier.</returns>
        public OperationProgress GetProgress(Guid operationId)
        {
            return this.Find(operationId)?.Operation.Progress;
        }

        /// <summary>Gets the request of the running operation.</summary>
        /// <returns>The request, or null when no operation runs.</returns>
        public OperationRequest GetRequest()
        {
            RunningOperation current = this._Current;
            return current != null && !current.Task.IsCompleted ? current.Operation.Request : null;
        }

        /// <summary>
        /// Gets the result of an operation: null while it runs, its exception again when it failed or was canceled.
        /// </summary>
        /// <param name="operationId">The operation's identifier.</param>
        /// <returns>The result.</returns>
        public OperationResult GetResult(Guid operationId)
        {
            RunningOperation running = this.Find(operationId);
            if (running == null)
            {
                throw new ArgumentException($"Unknown operation {operationId}", nameof(operationId));
            }

            // An operation whose progress reports its end only finishes its clean-up: wait for it, not null.
            OperationProgress progress = running.Operation.Progress;
            if (!running.Task.IsCompleted && !(progress.IsCompleted || progress.IsFaulted || progress.IsCanceled))
            {
                return null;
            }

            // A failed or canceled operation hands its exception to the client (as a fault).
            return running.Task.GetAwaiter().GetResult();
        }

        /// <summary>Cancels the running operation.</summary>
        /// <param name="applicationName">The application that asks.</param>
        public void Cancel(string applicationName)
        {
            RunningOperation current = this._Current;
            if (current == null || current.Task.IsCompleted)
            {
                _Logger.Info($"Cancel by '{applicationName}': no operation runs");
                return;
            }

            _Logger.Info($"Cancel of {current.Operation.InvocationName} [{current.Operation.OperationId}] by '{applicationName}'");
            current.Operation.RequestCancel();
            current.CancellationTokenSource.Cancel();
        }

        /// <summary>Sets the scheduled action flag of the service state.</summary>
        /// <param name="active">True while a scheduled action runs.</param>
        public void SetScheduledAction(bool active)
        {
            this._Monitor.ScheduledAction = active;
        }

        private RunningOperation Find(Guid operationId)
        {
            lock (this._Sync)
            {
                RunningOperation running;
                return this._Operations.TryGetValue(operationId, out running) ? running : null;
            }
        }

        private OperationResult Run(RunningOperation running)
        {
            UpdateOperation operation = running.Operation;
            using (new Timer(_ => this.SignalHeartbeat(), null, HeartbeatInterval, HeartbeatInterval))
            {
                try
                {
                    return operation.Run(running.CancellationTokenSource.Token);
                }
                finally
                {
                    try
                    {
                        if (this._Monitor.IsBusy)
                        {
                            this._Monitor.CurrentServiceState = ServiceStateMonitor.ServiceStates.Ready;
                        }

                        this._Monitor.ScheduledAction = false;
                        this._Monitor.SendOperationStopNotification(operation.OperationId, operation.InvocationName);
                    }
                    catch (Exception ex)
                    {
                        _Logger.Warn("Unable to report the end of the operation", ex);
                    }

                    _Logger.Info($"Operation {operation.InvocationName} [{operation.OperationId}] ended");
                }
            }
        }

        private void SignalHeartbeat()
        {
            try
            {
                this._Monitor.SignalHeartbeat();
            }
            catch (Exception ex)
            {
                _Logger.Debug("Unable to signal the heartbeat", ex);
            }
        }

        /// <summary>An operation with its task and cancellation.</summary>
        private sealed class RunningOperation
        {
            public RunningOperation(UpdateOperation operation)
            {
                this.Operation = operation;
            }

            public UpdateOperation Operation { get; }

            public CancellationTokenSource CancellationTokenSource { get; } = new CancellationTokenSource();

            public Task<OperationResult> Task { get; set; }
        }

        private static readonly ILog _Logger = LogManager.GetLogger(typeof(OperationContainer));
    }
}
