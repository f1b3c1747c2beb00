namespace Torritix.Obviria.ServiceShell.Core
{
    /// <summary>
    /// The service shell's local management of the registered modules (not served over WCF).
    /// </summary>
    public interface IModuleManager
    {
        /// <summary>Unregisters every module, releasing all of their references.</summary>
        /// <param name="unregisterReason">Why the modules are unregistered.</param>
        void UnregisterAll(ModuleUnregisterReason unregisterReason);
    }
}
