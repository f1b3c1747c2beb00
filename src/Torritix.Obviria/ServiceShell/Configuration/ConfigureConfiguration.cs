using Torritix.Obviria.Configuration;
using Torritix.Obviria.Configuration.Provider;
using Torritix.Obviria.Configuration.Storage;

namespace Torritix.Obviria.ServiceShell.Configuration
{
    /// <summary>
    /// Configures the service's own settings in an AppDomain.
    /// </summary>
    public static class ConfigureConfiguration
    {
        /// <summary>
        /// Configures <see cref="ServiceCfg"/> and <see cref="CommonCfg"/> on their registry keys. It matches
        /// <see cref="System.CrossAppDomainDelegate"/>, so that the service runs it in each AppDomain it creates;
        /// a second call in one AppDomain changes nothing.
        /// </summary>
        public static void Default()
        {
            ConfigManager.Configure(typeof(ServiceCfg),
                new FirstReadLastWriteSelector(new RegistryStorage(ServiceCfg.REGISTRY_STORAGE_CFG_LOCATION)));
            ConfigManager.Configure(typeof(CommonCfg),
                new FirstReadLastWriteSelector(new RegistryStorage(CommonCfg.REGISTRY_STORAGE_CFG_LOCATION)));
        }
    }
}
