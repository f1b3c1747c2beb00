using System;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Logger;
using Torritix.Obviria.Update;
using Torritix.Obviria.UpdateClient;

namespace Torritix.App.Core.ServiceAccessor
{
    /// <summary>
    /// Runs the GUI's calls on the update service: checks the service state first (as the service state monitor
    /// shows it), then runs the call on a new <see cref="UpdateClient"/> for the application.
    /// </summary>
    public sealed class InstanceHandler
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(InstanceHandler));

        /// <summary>
        /// How long a call waits for a starting service.
        /// </summary>
        private static readonly TimeSpan START_TIMEOUT = TimeSpan.FromSeconds(30);

        private const int POLL_INTERVAL = 50;

        private readonly ApplicationInfo _ApplicationInfo;

        /// <summary>
        /// Creates the handler of an application's calls.
        /// </summary>
        /// <param name="applicationInfo">The application that makes the calls (it owns the operations it starts).</param>
        public InstanceHandler(ApplicationInfo applicationInfo)
        {
            _ApplicationInfo = applicationInfo ?? throw new ArgumentNullException(nameof(applicationInfo));
        }

        /// <summary>
        /// Runs a call on the update service.
        /// </summary>
        /// <param name="action">The call.</param>
        /// <param name="checkForBusy">True to refuse the call while the service runs an operation or updates itself.</param>
        /// <exception cref="ServiceBlockedException">The service stops, restarts or updates itself.</exception>
        /// <exception cref="ServiceBusyException">The service runs another client's operation.</exception>
        public void ExecuteClient(Action<UpdateClient> action, bool checkForBusy)
        {
            PrecheckServiceState(checkForBusy);
            Run(action);
        }

        /// <summary>
        /// Runs a call on the update service on a worker thread.
        /// </summary>
        /// <param name="action">The call.</param>
        /// <param name="checkForBusy">True to refuse the call while the service runs an operation or updates itself.</param>
        /// <returns>The task of the call.</returns>
        public Task ExecuteClientTask(Action<UpdateClient> action, bool checkForBusy = true)
        {
            PrecheckServiceState(checkForBusy);
            return Task.Run(() => Run(action));
        }

        private void Run(Action<UpdateClient> action)
        {
            try
            {
                using (var client = new UpdateClient(_ApplicationInfo))
                {
                    action(client);
                }
            }
            catch (AggregateException ae) when (ae.InnerException is UpdateOperationCancellationException)
            {
                // Cancelled by the user or the service: the caller handles it.
                throw;
            }
            catch (Exception e) when (IsServiceGone())
            {
                // A stopping service breaks the channel; the state change is logged already.
                LogManager.IsExceptionEnabled = false;
                _Logger.Debug("The client operation ended because the service is stopping or is stopped: " + e.Message);
                throw;
            }
            catch (FaultException e)
            {
                _Logger.Error(e.Message, e);
                throw;
            }
        }

        private static bool IsServiceGone()
        {
            ServiceStateMonitor monitor = StateMonitorFactory.GetInstance();
            if (monitor == null)
            {
                return false;
            }
            ServiceStateMonitor.ServiceStates state = monitor.CurrentServiceState;
            return ServiceStateMonitor.IsStopping(state) || ServiceStateMonitor.IsStopped(state);
        }

        private void PrecheckServiceState(bool checkForBusy)
        {
            ServiceStateMonitor monitor = StateMonitorFactory.GetInstance();
            if (monitor == null)
            {
                // No state monitor in this process: the call itself reports an unreachable service.
                return;
            }

            ServiceStateMonitor.ServiceStates state = monitor.CurrentServiceState;
            if (ServiceStateMonitor.IsStopping(state) || ServiceStateMonitor.IsStopped(state))
            {
                _Logger.Debug("Client operation blocked: the service is stopping or stopped");
                throw new ServiceBlockedException();
            }

            DateTime startTimeout = DateTime.UtcNow + START_TIMEOUT;
            while (ServiceStateMonitor.IsStarting(state) && DateTime.UtcNow < startTimeout)
            {
                Thread.Sleep(POLL_INTERVAL);
                state = monitor.CurrentServiceState;
            }

            if (!checkForBusy)
            {
                return;
            }

            if (ServiceStateMonitor.IsSelfOrChainedUpdate(state) || ServiceStateMonitor.IsRestart(state))
            {
                _Logger.Debug("Client operation blocked: the service updates itself or restarts");
                throw new ServiceBlockedException();
            }

            if (ServiceStateMonitor.IsBusyState(state))
            {
                string owner = monitor.GetBusyProperty("Owner");
                if (_ApplicationInfo.Name == null || _ApplicationInfo.Name.Equals(owner))
                {
                    throw new InvalidOperationException($"This {owner} client may not execute two simultaneous operations on the service");
                }

                _Logger.Debug("Client operation blocked: the service is busy with an operation of " + owner);
                throw new ServiceBusyException();
            }
        }
    }
}
