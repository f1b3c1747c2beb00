using System;
using Torritix.Obviria.Configuration;

namespace Torritix.Obviria.ServiceShell.Configuration
{
    /// <summary>
    /// The settings of the service itself, kept in <see cref="REGISTRY_STORAGE_CFG_LOCATION"/>;
    /// <see cref="ConfigureConfiguration.Default"/> configures it in every AppDomain of the service.
    /// </summary>
    public static class ServiceCfg
    {
        /// <summary>
        /// The registry location of the configuration storage
        /// </summary>
        public const string REGISTRY_STORAGE_CFG_LOCATION = "HKLM\\SOFTWARE\\TORRITIX\\UpdateService\\Service";

        /// <summary>
        /// Configuration handler
        /// </summary>
        private static readonly ConfigHandler _ConfigHandler = ConfigManager.GetHandler(typeof(ServiceCfg));

        /// <summary>
        /// Whether the service loads all modules when it starts.
        /// </summary>
        public static ConfigValue<bool> RegisterAllModulesUponStartup
        {
            get { return _ConfigHandler.Get(true); }
        }

        /// <summary>
        /// The folder that the update modules' tools (e.g. the inventory collector) are installed in; empty for
        /// the service's own folder.
        /// </summary>
        public static ConfigValue<string> InstallPath
        {
            get { return _ConfigHandler.Get(string.Empty); }
        }

        /// <summary>
        /// The version of the service at its last start.
        /// </summary>
        public static ConfigValue<string> LastServiceStartVersion
        {
            get { return _ConfigHandler.Get((string)null); }
            set { _ConfigHandler.Set(value); }
        }

        /// <summary>
        /// The time of the last check for updates.
        /// </summary>
        public static ConfigValue<DateTime> LastCheckTimestamp
        {
            get { return _ConfigHandler.Get(DateTime.MinValue); }
            set { _ConfigHandler.Set(value); }
        }

        /// <summary>
        /// The time of the last applied update.
        /// </summary>
        public static ConfigValue<DateTime> LastUpdateTimestamp
        {
            get { return _ConfigHandler.Get(DateTime.MinValue); }
            set { _ConfigHandler.Set(value); }
        }

        /// <summary>
        /// Whether a download skips testing the proxy first.
        /// </summary>
        public static ConfigValue<bool> DisableProxyCheck
        {
            get { return _ConfigHandler.Get(false); }
        }

        /// <summary>
        /// Whether a download skips testing the remote host first.
        /// </summary>
        public static ConfigValue<bool> DisableHostCheck
        {
            get { return _ConfigHandler.Get(false); }
        }

        /// <summary>
        /// The download host of the vendor's catalogs and packages (host[:port]); the code's host by default.
        /// </summary>
        public static ConfigValue<string> DownloadHost
        {
            get { return _ConfigHandler.Get("downloads.vendor.example"); }
        }

        /// <summary>
        /// The protocol of the download host: HTTPS by default, HTTP for a local download server.
        /// </summary>
        public static ConfigValue<string> DownloadProtocol
        {
            get { return _ConfigHandler.Get("HTTPS"); }
        }

        /// <summary>
        /// The WCF timeouts of the module container endpoint.
        /// </summary>
        public static class ModuleContainer
        {
            /// <summary>
            /// Configuration handler
            /// </summary>
            private static readonly ConfigHandler _ConfigHandler = ConfigManager.GetHandler(typeof(ModuleContainer));

            /// <summary>The open timeout.</summary>
            public static ConfigValue<TimeSpan> OpenTimeout
            {
                get { return _ConfigHandler.Get(TimeSpan.FromMinutes(1)); }
            }

            /// <summary>The close timeout.</summary>
            public static ConfigValue<TimeSpan> CloseTimeout
            {
                get { return _ConfigHandler.Get(TimeSpan.FromMinutes(1)); }
            }

            /// <summary>The receive timeout.</summary>
            public static ConfigValue<TimeSpan> ReceiveTimeout
            {
                get { return _ConfigHandler.Get(TimeSpan.FromMinutes(10)); }
            }

            /// <summary>The send timeout.</summary>
            public static ConfigValue<TimeSpan> SendTimeout
            {
                get { return _ConfigHandler.Get(TimeSpan.FromMinutes(1)); }
            }
        }

        /// <summary>
        /// Demo mode: the inventory comes from a file instead of the system.
        /// </summary>
        public static class DemoMode
        {
            /// <summary>
            /// Configuration handler
            /// </summary>
            private static readonly ConfigHandler _ConfigHandler = ConfigManager.GetHandler(typeof(DemoMode));

            /// <summary>Whether demo mode is on.</summary>
            public static ConfigValue<bool> IsEnabled
            {
                get { return _ConfigHandler.Get(false); }
            }

            /// <summary>The inventory file used in demo mode.</summary>
            public static ConfigValue<string> InventoryFile
            {
                get { return _ConfigHandler.Get((string)null); }
            }
        }

        /// <summary>
        /// Applicability of catalogs and inventories.
        /// </summary>
        public static class Applicability
        {
            /// <summary>
            /// Configuration handler
            /// </summary>
            private static readonly ConfigHandler _ConfigHandler = ConfigManager.GetHandler(typeof(Applicability));

            /// <summary>
            /// How long a downloaded catalog or a collected inventory stays current.
            /// </summary>
            public static TimeSpan CacheTimeoutPeriod
            {
                get { return _ConfigHandler.Get(TimeSpan.FromHours(1)); }
            }
        }

        /// <summary>
        /// Telemetry state.
        /// </summary>
        public static class Eventing
        {
            /// <summary>
            /// Configuration handler
            /// </summary>
            private static readonly ConfigHandler _ConfigHandler = ConfigManager.GetHandler(typeof(Eventing));

            /// <summary>The release ring assigned to the system; negative until one is assigned.</summary>
            public static ConfigValue<int> RingId
            {
                get { return _ConfigHandler.Get(-1); }
                set { _ConfigHandler.Set(value); }
            }

            /// <summary>The client applications reported so far, as a JSON list.</summary>
            public static ConfigValue<string> ClientApps
            {
                get { return _ConfigHandler.Get(string.Empty); }
                set { _ConfigHandler.Set(value); }
            }

            /// <summary>
            /// The telemetry endpoint the events are posted to: the Platinum host on Windows, none under Mono (the
            /// events then stay in the store until an endpoint is set).
            /// </summary>
            public static ConfigValue<string> WebSvcEndPoint
            {
                get { return _ConfigHandler.Get(() => Type.GetType("Mono.Runtime") != null ? string.Empty : "https://tm-sdk.platinumai.net"); }
                set { _ConfigHandler.Set(value); }
            }

            /// <summary>The key that identifies the service to the telemetry endpoint.</summary>
            public static ConfigValue<string> ApiKey
            {
                get { return _ConfigHandler.Get(string.Empty); }
                set { _ConfigHandler.Set(value); }
            }

            /// <summary>The key that signs the telemetry events.</summary>
            public static ConfigValue<string> SecretKey
            {
                get { return _ConfigHandler.Get(string.Empty); }
                set { _ConfigHandler.Set(value); }
            }
        }

        /// <summary>
        /// Service-wide update settings.
        /// </summary>
        public static class Settings
        {
            /// <summary>
            /// Configuration handler
            /// </summary>
            private static readonly ConfigHandler _ConfigHandler = ConfigManager.GetHandler(typeof(Settings));

            /// <summary>The days an update waits after its release before it is installed; negative when not set.</summary>
            public static ConfigValue<int> InstallDelayInDays
            {
                get { return _ConfigHandler.Get(-1); }
            }
        }

        /// <summary>
        /// State of the automatic update.
        /// </summary>
        public static class UpdateScheduler
        {
            /// <summary>
            /// Configuration handler
            /// </summary>
            private static readonly ConfigHandler _ConfigHandler = ConfigManager.GetHandler(typeof(UpdateScheduler));

            /// <summary>The state of the automatic update.</summary>
            public static ConfigValue<AutoUpdateState> CurrentUpdateState
            {
                get { return _ConfigHandler.Get(AutoUpdateState.Idle); }
                set { _ConfigHandler.Set(value); }
            }

            /// <summary>The release IDs of the installed updates of the service itself.</summary>
            public static ConfigValue<string[]> SelfUpdateInstalledReleaseIdArray
            {
                get { return _ConfigHandler.Get((string[])null); }
                set { _ConfigHandler.Set(value); }
            }
        }
    }
}
