using System;

namespace Torritix.Obviria.Configuration
{
    /// <summary>
    /// Describes a transition of the service from one state to another, as seen by a client side monitor
    /// </summary>
    public class ServiceStateChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Creates the description of a transition
        /// </summary>
        /// <param name="priorState">the state the monitor saw before</param>
        /// <param name="newState">the state the service moved to</param>
        /// <param name="sequence">the transition sequence number of the move</param>
        /// <param name="transitionTime">when the service moved (local time)</param>
        /// <param name="scheduledAction">whether the service acts on a schedule rather than on a client's request</param>
        public ServiceStateChangedEventArgs(ServiceStateMonitor.ServiceStates priorState, ServiceStateMonitor.ServiceStates newState, long sequence, DateTime transitionTime, bool scheduledAction)
        {
            PriorState = priorState;
            NewState = newState;
            Sequence = sequence;
            TransitionTime = transitionTime;
            ScheduledAction = scheduledAction;
        }

        /// <summary>
        /// The state the monitor saw before
        /// </summary>
        public ServiceStateMonitor.ServiceStates PriorState { get; }

        /// <summary>
        /// The state the service moved to
        /// </summary>
        public ServiceStateMonitor.ServiceStates NewState { get; }

        /// <summary>
        /// The transition sequence number of the move
        /// </summary>
        public long Sequence { get; }

        /// <summary>
        /// When the service moved (local time)
        /// </summary>
        public DateTime TransitionTime { get; }

        /// <summary>
        /// Whether the service acts on a schedule rather than on a client's request
        /// </summary>
        public bool ScheduledAction { get; }
    }
}
