namespace Torritix.Obviria.Configuration
{
    /// <summary>
    /// Holds the one service state monitor of the application domain: the service creates a service side instance,
    /// clients a client side one
    /// </summary>
    public static class StateMonitorFactory
    {
        private static readonly object _Lock = new object();

        private static ServiceStateMonitor _Instance;

        /// <summary>
        /// True while this thread builds the instance (whose constructor logs, and a log layout may ask for the instance)
        /// </summary>
        private static bool _Creating;

        /// <summary>
        /// Creates the service side monitor, which owns and writes the shared state, or returns the existing instance
        /// </summary>
        public static ServiceStateMonitor CreateServiceInstance()
        {
            return Create(true);
        }

        /// <summary>
        /// Creates a client side monitor, which reads the shared state and raises its events, or returns the existing instance
        /// </summary>
        public static ServiceStateMonitor CreateClientInstance()
        {
            return Create(false);
        }

        /// <summary>
        /// The monitor of this application domain; a client side monitor is created when there is none yet.
        /// Returns null only when asked while the monitor is being built on this thread
        /// </summary>
        public static ServiceStateMonitor GetInstance()
        {
            return Create(false);
        }

        /// <summary>
        /// Disposes the monitor of this application domain; the next request creates a new one
        /// </summary>
        public static void Dispose()
        {
            lock (_Lock)
            {
                _Instance?.Dispose();
                _Instance = null;
            }
        }

        private static ServiceStateMonitor Create(bool isServiceSide)
        {
            lock (_Lock)
            {
                if (_Instance == null && !_Creating)
                {
                    _Creating = true;

                    try
                    {
                        _Instance = new ServiceStateMonitor(isServiceSide);
                    }
                    finally
                    {
                        _Creating = false;
                    }
                }

                return _Instance;
            }
        }
    }
}
