namespace Torritix.Obviria.FrameworkCore.ApplicationModel
{
    /// <summary>
    /// Why a module is unloaded. The first values equal those of
    /// <c>Torritix.Obviria.ServiceShell.Core.ModuleUnregisterReason</c>, which the shell hands on as an unload reason.
    /// </summary>
    public enum ModuleUnloadReason
    {
        /// <summary>The module is no longer used, or the service stops.</summary>
        Stop = 0,

        /// <summary>The computer shuts down.</summary>
        Shutdown = 1,

        /// <summary>The service that loaded the module unloads.</summary>
        ServiceUnload = 2,
    }
}
