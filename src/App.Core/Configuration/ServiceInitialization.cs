using Torritix.Obviria.Configuration.RemoteStorage;
using Torritix.Obviria.ServiceShell.Core;
using Torritix.Obviria.ServiceShell.Core.Channels.ValidatedNamedPipe;
using Torritix.Obviria.ServiceShell.Core.Channels.WCFServiceModel;

namespace Torritix.App.Core.Configuration
{
    public static class ServiceInitialization
    {
        /// <summary>
        /// The order matters: the same key goes to configuration storage and to both second-level
        /// services before Initialized is set. If any call throws, Initialized stays false.
        /// </summary>
        public static void InitService()
        {
            // Get the unique security key for the service
            long securityKey = ValidatedNamedPipeSecurity.InitSecurity();

            // Get the process name
            string processName = System.Diagnostics.Process.GetCurrentProcess().MainModule.ModuleName;

            // Initialize the configuration
            RemoteRegistryStorage.InitSecurity(processName, securityKey);

            // The sedcond-level services do not have this convenience library for their own use, so call the contract instead
            using (ServiceFactoryPool.Get("Update.Principal").Create<Torritix.Obviria.Update.IUpdate>(out var service))
            {
                // The using block disposes whatever Create returns once the key is handed over.
                service.InitSecurity(processName, securityKey);
            }

            // The sedcond-level services do not have this convenience library for their own use, so call the contract instead
            using (ServiceFactoryPool.Get("WindowsManagement.Principal").Create<Torritix.Obviria.WindowsManagement.IWin32_OperatingSystem>(out var service))
            {
                service.InitSecurity(processName, securityKey);
            }

            // Overwrite the security key in memory with 0
            ValidatedNamedPipeSecurity.Initialized = true;
            // Clears only this local copy; long is a value type, so copies already passed on are
            // unaffected.
            securityKey = 0;
        }
    }
}
