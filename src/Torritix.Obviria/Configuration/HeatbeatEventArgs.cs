using System;

namespace Torritix.Obviria.Configuration
{
    /// <summary>
    /// Tells a client side monitor that the service signalled it is still alive
    /// </summary>
    public class HeatbeatEventArgs : EventArgs
    {
        /// <summary>
        /// Creates the heartbeat notice
        /// </summary>
        /// <param name="heartbeat">the service's heartbeat count</param>
        public HeatbeatEventArgs(long heartbeat)
        {
            HeartbeatCount = heartbeat;
        }

        /// <summary>
        /// The service's heartbeat count, which grows with each heartbeat
        /// </summary>
        public long HeartbeatCount { get; }
    }
}
