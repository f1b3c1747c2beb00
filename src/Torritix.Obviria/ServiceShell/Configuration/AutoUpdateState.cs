namespace Torritix.Obviria.ServiceShell.Configuration
{
    /// <summary>
    /// The state of the service's automatic update (<see cref="ServiceCfg.UpdateScheduler.CurrentUpdateState"/>).
    /// </summary>
    public enum AutoUpdateState
    {
        /// <summary>No automatic update is in progress.</summary>
        Idle,
    }
}
