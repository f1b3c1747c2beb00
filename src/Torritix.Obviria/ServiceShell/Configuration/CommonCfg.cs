using System;
using Torritix.Obviria.Configuration;

namespace Torritix.Obviria.ServiceShell.Configuration
{
    /// <summary>
    /// The settings that the service and its clients share, kept in <see cref="REGISTRY_STORAGE_CFG_LOCATION"/>.
    /// </summary>
    public static class CommonCfg
    {
        /// <summary>
        /// The registry location of the configuration storage
        /// </summary>
        public const string REGISTRY_STORAGE_CFG_LOCATION = "HKLM\\SOFTWARE\\TORRITIX\\UpdateService\\Common";

        /// <summary>
        /// Configuration handler
        /// </summary>
        private static readonly ConfigHandler _ConfigHandler = ConfigManager.GetHandler(typeof(CommonCfg));

        /// <summary>
        /// The transport between the service and its clients: named pipes on Windows, TCP under Mono, which has no
        /// named pipes.
        /// </summary>
        public static ConfigValue<BindingMode> BindingMode
        {
            get { return _ConfigHandler.Get(() => Type.GetType("Mono.Runtime") != null ? Configuration.BindingMode.Tcp : Configuration.BindingMode.NamedPipe); }
        }

        /// <summary>
        /// The first TCP port of the service's endpoints on 127.0.0.1 when <see cref="BindingMode"/> is TCP.
        /// </summary>
        public static ConfigValue<int> TcpBasePort
        {
            get { return _ConfigHandler.Get(47100); }
        }
    }
}
