namespace Torritix.Obviria.ServiceShell.Core
{
    /// <summary>
    /// Why a module is unregistered from the service shell. The values equal those of
    /// <see cref="FrameworkCore.ApplicationModel.ModuleUnloadReason"/>, since the last release hands the reason on as
    /// the module's unload reason.
    /// </summary>
    public enum ModuleUnregisterReason
    {
        /// <summary>The module is no longer used, or the service stops.</summary>
        Stop = 0,

        /// <summary>The computer shuts down.</summary>
        Shutdown = 1,
    }
}
