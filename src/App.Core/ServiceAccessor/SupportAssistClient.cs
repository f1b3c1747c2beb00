using System;
using System.Diagnostics;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.Logger;
using Torritix.Obviria.ServiceShell.Core.Channels;
using Torritix.Obviria.ServiceShell.Core.Channels.WCFServiceModel;
using Torritix.Obviria.Update;
using Torritix.Obviria.UpdateClient;
using Microsoft.Win32;

namespace Torritix.App.Core.ServiceAccessor
{
    /// <summary>
    /// Handles connections to the Torritix Update Service.
    /// </summary>
    public sealed class SupportAssistClientHandler : IDisposable
    {
        /// <summary>
        /// Singleton logger
        /// </summary>
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(SupportAssistClientHandler));

        /// <summary>
        /// The service state monitor interface.
        /// </summary>
        private readonly ServiceStateMonitor _Monitor;

        /// <summary>
        /// The maximum duration to wait for a busy or restart operation to complete before failing an action requested by a client.
        /// </summary>
        public TimeSpan BusyTimeout { get; set; } = TimeSpan.FromMinutes(5);

        /// <summary>
        /// The maximum duration to wait for the service to start before failing an action requested by a client.
        /// </summary>
        public TimeSpan StartTimeout { get; set; } = TimeSpan.FromSeconds(30);

        /// <summary>
        /// The maximum duration to wait while the service is unavailable before proceeding with a client action.
        /// </summary>
        public TimeSpan UnavailableTimeout { get; set; } = TimeSpan.FromMinutes(2);

        /// <summary>
        /// The monitor polling interval in milliseconds.
        /// </summary>
        private const int POLL_INTERVAL = 50;

        /// <summary>
        /// Constructor.
        /// </summary>
        internal SupportAssistClientHandler()
        {
            _Monitor = StateMonitorFactory.CreateClientInstance();

            _Monitor.StateChangedEvent += Monitor_StateChangedEvent;
            _Monitor.ProgressChangedEvent += Monitor_ProgressChangedEvent;
            _Monitor.HeartbeatEvent += (s, e) => { _Logger.Debug($"Received heartbeat event number {e.HeartbeatCount}"); };
        }

        /// <summary>
        /// Facilitates client actions by waiting as appropriate depending on the service state.
        /// </summary>
        /// <param name="appInfo">The client application information.</param>
        /// <param name="checkForBusy">True if the client should check the state and wait until the service is not busy.</param>
        private void PrecheckServiceState(ApplicationInfo appInfo, bool checkForBusy)
        {
            // If the service is already stopping or stopped return the failed result
            var state = _Monitor.CurrentServiceState;

            if (state == ServiceStateMonitor.ServiceStates.Unavailable)
            {
                _Logger.Debug($"Execute client operation is waiting for the service to become available");
                DateTime timeoutTime = DateTime.UtcNow + UnavailableTimeout;

                while (state == ServiceStateMonitor.ServiceStates.Unavailable && DateTime.UtcNow < timeoutTime)
                {
                    Thread.Sleep(POLL_INTERVAL);
                    state = _Monitor.CurrentServiceState;
                }

                if (state == ServiceStateMonitor.ServiceStates.Unavailable)
                {
                    _Logger.Debug($"Execute client operation is proceeding because the service remains unavailable");
                    return;
                }
            }

            if (ServiceStateMonitor.IsStopping(state) || ServiceStateMonitor.IsStopped(state))
            {
                _Logger.Debug($"Execute client operation was blocked because the service is stopping or stopped");
                throw new ServiceBlockedException();
            }

            // If the service is starting then wait for up to the Start Timeout for it to complete
            if (state == ServiceStateMonitor.ServiceStates.Starting)
            {
                _Logger.Debug($"Execute client operation is waiting for the service to start");
                DateTime timeoutTime = DateTime.UtcNow + StartTimeout;

                while (state == ServiceStateMonitor.ServiceStates.Starting && DateTime.UtcNow < timeoutTime)
                {
                    Thread.Sleep(POLL_INTERVAL);
                    state = _Monitor.CurrentServiceState;
                }
            }

            // If checkForBusy is set then check for the busy category
            if (checkForBusy)
            {
                if (ServiceStateMonitor.IsSelfOrChainedUpdate(state))
                {
                    _Logger.Debug($"Execute client operation was blocked because a self update is in progress");
                    throw new ServiceBlockedException();
                }

                if (ServiceStateMonitor.IsRestart(state))
                {
                    _Logger.Debug($"Execute client operation was blocked because the service is in a restart state");
                    throw new ServiceBlockedException();
                }

                // If the service is busy check to see whether the busy category and estimated duration provide enough information for waiting
                if (ServiceStateMonitor.IsBusyState(state))
                {
                    // Check the owner of the busy state
                    string owner = _Monitor.GetBusyProperty("Owner");

                    if (appInfo.Name == null || appInfo.Name.Equals(owner))
                    {
                        throw new InvalidOperationException($"This {owner} client may not execute two simultaneous operations on the service");
                    }

                    // If the type or the duration of the busy operation can not be determined, or it is guaranteed to be less than or equal to the busy timeout then wait for the operation to complete
                    if (_Monitor.BusyCategory == ServiceStateMonitor.OperationCategory.Other || _Monitor.RemainingDuration != ServiceStateMonitor.EstimatedDuration.Long)
                    {
                        _Logger.Debug($"Execute client operation is waiting for the current operation to complete");
                        DateTime timeoutTime = DateTime.UtcNow + BusyTimeout;

                        while (ServiceStateMonitor.IsBusyState(state) && DateTime.UtcNow < timeoutTime)
                        {
                            Thread.Sleep(POLL_INTERVAL);
                            state = _Monitor.CurrentServiceState;
                        }
                    }

                    // If the service is still busy after waiting throw a ServiceBusyException
                    if (ServiceStateMonitor.IsBusyState(state))
                    {
                        _Logger.Debug($"Execute client operation was blocked because the service is busy");
                        throw new ServiceBusyException();
                    }
                }

                // No busy state (or, if previously busy, the busy state cleared before the timeout expired); now, check whether the service is available for any operation.
                // A service CurrentState may be Stopped if it has entered a stopped transition state but not yet reached the stopped state or CurrentState
                // may be Available with the IsAvailable property false if it is not able to conduct an operation at this time.
                if (!_Monitor.IsAvailable)
                {
                    _Logger.Debug($"Execute client operation was blocked because the service is not able to conduct an operation at this time");
                    throw new ServiceBusyException();
                }
            }
        }

        /// <summary>
        /// Executes service calls synchronously.
        /// </summary>
        /// <param name="appInfo">The application information.</param>
        /// <param name="action">The action.</param>
        /// <param name="checkForBusy">True if the client should check the state and wait until the service is not busy.</param>
        public void ExecuteClient(ApplicationInfo appInfo, Action<UpdateClient> action, bool checkForBusy)
        {
            PrecheckServiceState(appInfo, checkForBusy);

            try
            {
                using (UpdateClient client = new UpdateClient(appInfo))
                {
                    action.Invoke(client);
                }
            }
            catch (AggregateException ae)
            {
                // If the service is stopping or stopped by the time the exception occurs then it is common for the WCF client to throw an exception.
                // There is nothing to do and nothing more informative to report than there is in the transition messages so disable the error exception logging.
                ServiceStateMonitor.ServiceStates state = _Monitor.CurrentServiceState;

                if (ServiceStateMonitor.IsStopping(state) || ServiceStateMonitor.IsStopped(state))
                {
                    LogManager.IsExceptionEnabled = false;
                    _Logger.Debug($"The client operation ended because the service is stopping or is stopped");
                }
                else if (ae.InnerException is UpdateOperationCancellationException)
                {
                    // Operation cancellation requested by user or client timeout; no action required.			
                }
                else
                {
                    _Logger.Error(ae.Message, ae);
                }

                throw;
            }
            catch (FaultException faultException)
            {
                string cancellationMarker = Guid.Empty.ToString();
                if (!faultException.Message.Contains(cancellationMarker))
                {
                    _Logger.Error(faultException.Message, faultException);
                    throw;
                }
            }
            catch (Exception e)
            {
                _Logger.Error(e.Message, e);
                throw;
            }
        }

        /// <summary>
        /// Executes service calls asynchronously.
        /// </summary>
        /// <param name="appInfo">The application information.</param>
        /// <param name="action">The asynchronous action.</param>
        /// <param name="checkForBusy">True if the client should check the state and wait until the service is not busy.</param>
        public async Task ExecuteClientTask(ApplicationInfo appInfo, Action<UpdateClient> action, bool checkForBusy)
        {
            PrecheckServiceState(appInfo, checkForBusy);

            try
            {
                using (UpdateClient updateClient = new UpdateClient(appInfo))
                {
                    await Task.Run(() => { action.Invoke(updateClient); }).ConfigureAwait(false);
                }
            }
            catch (AggregateException ae)
            {
                // If the service is stopping or stopped by the time the exception occurs then it is common for the WCF client to throw an exception.
                // There is nothing to do and nothing more informative to report than there is in the transition messages so disable the error exception logging.
                ServiceStateMonitor.ServiceStates state = _Monitor.CurrentServiceState;

                if (ServiceStateMonitor.IsStopping(state) || ServiceStateMonitor.IsStopped(state))
                {
                    LogManager.IsExceptionEnabled = false;
                    _Logger.Debug($"The client operation ended because the service is stopping or is stopped");
                }
                else if (ae.InnerException is UpdateOperationCancellationException)
                {
                    // Operation cancellation requested by user or client timeout; no action required.
                }
                else
                {
                    _Logger.Error(ae.Message, ae);
                }

                throw;
            }
            catch (FaultException faultException)
            {
                string cancellationMarker = Guid.Empty.ToString();
                if (!faultException.Message.Contains(cancellationMarker))
                {
                    _Logger.Error(faultException.Message, faultException);
                    throw;
                }
            }
            catch (Exception e)
            {
                _Logger.Error(e.Message, e);
                throw;
            }
        }

        /// <summary>
        /// Event handler for the ServiceStateMonitor StateChangedEvent.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arguments.</param>
        private void Monitor_StateChangedEvent(object sender, ServiceStateChangedEventArgs e)
        {
            _Logger.Debug($"[{e.Sequence}] Service state changed from {e.PriorState} to {e.NewState} at {e.TransitionTime}");

            // If the new state indicates the service has just started, record the service update module version.
            if (e.NewState == ServiceStateMonitor.ServiceStates.Ready)
            {
                _Logger.Info($"The service Update module version is {StateMonitorFactory.GetInstance().ServiceVersion}");
            }
            // If the state transition was to a busy state record the state and expected duration, as well as the owner.
            else if (ServiceStateMonitor.IsBusyState(e.NewState))
            {
                ServiceStateMonitor monitor = sender as ServiceStateMonitor;

                // Log the time of busy state entry with the information provided to the Service State Monitor by the Update module.
                _Logger.Info($"[{e.Sequence}] [{e.TransitionTime}] The service started {monitor.BusyStateInfo}, category = {monitor.BusyCategory}, expected duration = {monitor.RemainingDuration}");

                // Log the busy state owner.
                _Logger.Info($"The operation owner is {monitor.GetBusyProperty("Owner")}");
            }
        }

        /// <summary>
        /// Event handler for the ServiceStateMonitor ProgressChangedEvent.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The progress update</param>
        private void Monitor_ProgressChangedEvent(object sender, OperationProgressChangedEventArgs e)
        {
            if (e.Canceled)
            {
                _Logger.Info("The operation was canceled");
            }
            else if (e.Faulted && !e.CancelRequested)
            {
                _Logger.Error($"The operation had a fault");
            }
            else if (e.Completed)
            {
                _Logger.Info($"The operation has completed");
            }
            else
            {
                string activity = e.CancelRequested ? "Cancel requested for operation" : "Operation progress";
                _Logger.Info($"{activity}: Item {e.ProgressItemName} number {e.CurrentItem} of {e.TotalItems}: Bytes downloaded {e.BytesDownloaded} of {e.TotalBytesToDownload}: Stage {e.Stage} is {e.StageCompletion * 100f} percent completed: Overall completion {e.Completion * 100f} percent");
            }
        }

        /// <summary>
        /// Disposes the client.
        /// </summary>
        public void Dispose()
        {
            StateMonitorFactory.Dispose();
        }
    }
}
