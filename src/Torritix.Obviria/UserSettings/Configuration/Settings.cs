using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Configuration.Transform;
using Torritix.Obviria.FrameworkCore.Utility;
using Torritix.Obviria.UserSettings.Configuration.Constants;

namespace Torritix.Obviria.UserSettings.Configuration
{
    /// <summary>
    /// The user settings of the update client, shared by the service, the GUI and the CLI. Each process configures
    /// it on its provider (the service reads <see cref="SettingsStorage.SettingsRegistryStorage"/>, the GUI writes
    /// through <see cref="SettingsStorage.RemoteSettingsRegistryStorage"/>); the keys are the nested class names.
    /// </summary>
    public static class Settings
    {
        /// <summary>
        /// The value of a catalog location that stands for the vendor's own catalog.
        /// </summary>
        public const string TORRITIX_CATALOG = "$TORRITIX$";

        /// <summary>
        /// Configuration handler
        /// </summary>
        private static readonly ConfigHandler _ConfigHandler = ConfigManager.GetHandler(typeof(Settings));

        #region Application launch

        /// <summary>
        /// How the service's notifications launch the client application.
        /// </summary>
        [ExportImportIgnore]
        public static ConfigValue<CodeType> ApplicationLaunchCode
        {
            get { return _ConfigHandler.Get(CodeType.JUMP); }
            set { _ConfigHandler.Set(value); }
        }

        /// <summary>
        /// The folder of the client application that a notification launches.
        /// </summary>
        [ExportImportIgnore]
        public static ConfigValue<string> ApplicationLaunchPath
        {
            get { return _ConfigHandler.Get((string)null); }
            set { _ConfigHandler.Set(value); }
        }

        /// <summary>
        /// The executable name of the client application that a notification launches.
        /// </summary>
        [ExportImportIgnore]
        public static ConfigValue<string> ApplicationLaunchExeName
        {
            get { return _ConfigHandler.Get((string)null); }
            set { _ConfigHandler.Set(value); }
        }

        #endregion

        #region Wrappers

        /// <summary>
        /// Gets a value indicating whether the writable view holds changes that are not persisted yet.
        /// </summary>
        /// <returns>true if there are unsaved changes.</returns>
        public static bool HasUnsavedChanges()
        {
            return ConfigManager.HasUnsavedChanges(typeof(Settings));
        }

        /// <summary>
        /// Writes the changes of the writable view to the storage.
        /// </summary>
        public static void PersistDirtyViewItems()
        {
            ConfigManager.PersistDirtyViewItems(typeof(Settings));
        }

        /// <summary>
        /// Starts a writable view: later changes stay in it until <see cref="PersistDirtyViewItems"/>.
        /// </summary>
        /// <returns>true if a new view was created.</returns>
        public static bool CreateWritableView()
        {
            return ConfigManager.CreateWritableView(typeof(Settings));
        }

        /// <summary>
        /// Exports the settings to an XML file.
        /// </summary>
        /// <param name="filePath">The file to write; it is replaced when it exists.</param>
        /// <param name="version">The version of the exporting application, written into the file.</param>
        /// <returns>true if the settings were exported.</returns>
        public static bool Export(string filePath, object version)
        {
            using (var exporter = new XmlExporter(File.Create(filePath)))
            {
                return ConfigManager.Export(typeof(Settings), exporter, version?.ToString());
            }
        }

        /// <summary>
        /// Imports the settings that <paramref name="importer"/> reads; settings missing from it return to their
        /// defaults.
        /// </summary>
        /// <param name="importer">The importer, e.g. an <see cref="XmlImporter"/> over a file.</param>
        /// <returns>true if the settings were imported.</returns>
        /// <exception cref="InvalidFormatException">The input is not a settings file.</exception>
        public static bool Import(ConfigImporter importer)
        {
            return ConfigManager.Import(typeof(Settings), importer, null);
        }

        /// <summary>
        /// Moves a catalog location stored by older versions under <c>General\CatalogsPath</c> (';'-separated) into
        /// <see cref="General.CustomCatalogPaths"/>, unless that is set already, and removes the old value.
        /// </summary>
        public static void RetireOldCatalogsPathSetting()
        {
            var oldPaths = (string)General.CatalogsPath;
            if (string.IsNullOrWhiteSpace(oldPaths))
            {
                return;
            }

            var customPaths = (string[])General.CustomCatalogPaths;
            if (customPaths == null || customPaths.Length == 0)
            {
                General.CustomCatalogPaths = oldPaths.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(item => item.Trim()).Where(item => item.Length > 0).ToArray();
            }
            General.CatalogsPath = ConfigValue<string>.Default;
        }

        /// <summary>
        /// Encrypts a password for <see cref="General.CustomProxySettings.ProxyAuthentication.Credential"/> or
        /// <see cref="General.BiosPassword"/> with the machine's data protection key.
        /// </summary>
        /// <param name="secureString">The password.</param>
        /// <returns>The encrypted password as base64 text; empty for an empty password.</returns>
        public static string EncyptSecureString(SecureString secureString)
        {
            if (secureString == null || secureString.Length == 0)
            {
                return string.Empty;
            }

            var pointer = Marshal.SecureStringToGlobalAllocUnicode(secureString);
            try
            {
                var bytes = Encoding.UTF8.GetBytes(Marshal.PtrToStringUni(pointer));
                return Convert.ToBase64String(ProtectedData.Protect(bytes, null, DataProtectionScope.LocalMachine));
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(pointer);
            }
        }

        #endregion

        /// <summary>
        /// General settings.
        /// </summary>
        public static class General
        {
            /// <summary>
            /// Configuration handler
            /// </summary>
            private static readonly ConfigHandler _ConfigHandler = ConfigManager.GetHandler(typeof(General));

            /// <summary>
            /// Gets or sets a value set when <see cref="SettingsModifiedTime"/> receives a value (e.g. from an import).
            /// It is not stored.
            /// </summary>
            public static bool SettingsModifiedTimeChanged { get; set; }

            /// <summary>
            /// The catalog locations in use, in order; <see cref="TORRITIX_CATALOG"/> stands for the vendor's catalog.
            /// </summary>
            public static ConfigValue<string[]> CustomCatalogPaths
            {
                get { return _ConfigHandler.Get(() => new string[0]); }
                set { _ConfigHandler.Set(value); }
            }

            /// <summary>
            /// The single catalog location of older versions; see <see cref="Settings.RetireOldCatalogsPathSetting"/>.
            /// </summary>
            [ExportImportIgnore]
            internal static ConfigValue<string> CatalogsPath
            {
                get { return _ConfigHandler.Get((string)null); }
                set { _ConfigHandler.Set(value); }
            }

            /// <summary>
            /// The precedence catalog locations that the service reads first, in order.
            /// </summary>
            public static string[] PrecedencePath
            {
                get { return _ConfigHandler.Get(() => new string[0]); }
            }

            /// <summary>
            /// Whether the vendor's catalog is used.
            /// </summary>
            public static ConfigValue<bool> EnableDefaultTorritixCatalog
            {
                get { return _ConfigHandler.Get(true); }
                set { _ConfigHandler.Set(value); }
            }

            /// <summary>
            /// Whether BitLocker is suspended for a BIOS update.
            /// </summary>
            public static ConfigValue<bool> SuspendBitLocker
            {
                get { return _ConfigHandler.Get(true); }
                set { _ConfigHandler.Set(value); }
            }

            /// <summary>
            /// The BIOS password that BIOS updates run with, encrypted by <see cref="Settings.EncyptSecureString"/>;
            /// empty for none.
            /// </summary>
            public static ConfigValue<string> BiosPassword
            {
                get { return _ConfigHandler.Get(string.Empty); }
                set { _ConfigHandler.Set(value); }
            }

            /// <summary>
            /// Whether the user agreed to share usage data.
            /// </summary>
            public static ConfigValue<bool> UserConsent
            {
                get { return _ConfigHandler.Get(false); }
                set { _ConfigHandler.Set(value); }
            }

            /// <summary>
            /// The folder that downloads go to; empty for the service's own folder.
            /// </summary>
            public static ConfigValue<string> DownloadPath
            {
                get { return _ConfigHandler.Get(string.Empty); }
                set { _ConfigHandler.Set(value); }
            }

            /// <summary>
            /// The client log file.
            /// </summary>
            public static ConfigValue<string> ClientLogPathName
            {
                get { return _ConfigHandler.Get(() => Path.Combine(FilePathUtility.ClientsPath, "CommandUpdate", "Log", "Client.log")); }
            }

            /// <summary>
            /// The folder that telemetry events wait in until they are sent.
            /// </summary>
            public static ConfigValue<string> TelemetryHoldingDirectory
            {
                get { return _ConfigHandler.Get(() => Path.Combine(FilePathUtility.UpdateServiceFullPath, "Telemetry")); }
            }

            /// <summary>
            /// The time the settings were last changed, as text; setting a value also sets
            /// <see cref="SettingsModifiedTimeChanged"/>.
            /// </summary>
            public static ConfigValue<string> SettingsModifiedTime
            {
                get { return _ConfigHandler.Get(string.Empty); }
                set
                {
                    _ConfigHandler.Set(value);
                    if (((IConfigValue)value).IsDefault != true)
                    {
                        SettingsModifiedTimeChanged = true;
                    }
                }
            }

            /// <summary>
            /// Gets the folder that the service downloads plugin packages to: a folder of its own under
            /// <see cref="DownloadPath"/> when the user set one, otherwise under the service's temporary folder.
            /// </summary>
            /// <param name="isSet">true if the folder lies under the user's <see cref="DownloadPath"/>.</param>
            /// <returns>The folder.</returns>
            public static string ServiceUniquePluginDownloadPath(out bool isSet)
            {
                var downloadPath = (string)DownloadPath;
                isSet = !string.IsNullOrWhiteSpace(downloadPath);
                return Path.Combine(isSet ? downloadPath : FilePathUtility.TempPath, "ServicePlugins");
            }

            /// <summary>
            /// The proxy the service uses for downloads.
            /// </summary>
            public static class CustomProxySettings
            {
                /// <summary>
                /// Configuration handler
                /// </summary>
                private static readonly ConfigHandler _ConfigHandler = ConfigManager.GetHandler(typeof(CustomProxySettings));

                /// <summary>
                /// Whether the logged-on user's system proxy is used instead of <see cref="Server"/>.
                /// </summary>
                public static ConfigValue<bool> UseDefaultProxy
                {
                    get { return _ConfigHandler.Get(true); }
                    set { _ConfigHandler.Set(value); }
                }

                /// <summary>
                /// The proxy server (host name, address or URI).
                /// </summary>
                public static ConfigValue<string> Server
                {
                    get { return _ConfigHandler.Get(string.Empty); }
                    set { _ConfigHandler.Set(value); }
                }

                /// <summary>
                /// The proxy port; null for the scheme's default.
                /// </summary>
                public static ConfigValue<int?> Port
                {
                    get { return _ConfigHandler.Get((int?)null); }
                    set { _ConfigHandler.Set(value); }
                }

                /// <summary>
                /// Whether the proxy needs <see cref="ProxyAuthentication"/>.
                /// </summary>
                public static ConfigValue<bool> UseAuthentication
                {
                    get { return _ConfigHandler.Get(false); }
                    set { _ConfigHandler.Set(value); }
                }

                /// <summary>
                /// The proxy credentials.
                /// </summary>
                public static class ProxyAuthentication
                {
                    /// <summary>
                    /// Configuration handler
                    /// </summary>
                    private static readonly ConfigHandler _ConfigHandler = ConfigManager.GetHandler(typeof(ProxyAuthentication));

                    /// <summary>
                    /// The user name, optionally as domain\user.
                    /// </summary>
                    public static ConfigValue<string> UserName
                    {
                        get { return _ConfigHandler.Get(string.Empty); }
                        set { _ConfigHandler.Set(value); }
                    }

                    /// <summary>
                    /// The password encrypted by <see cref="Settings.EncyptSecureString"/>.
                    /// </summary>
                    public static ConfigValue<string> Credential
                    {
                        get { return _ConfigHandler.Get(string.Empty); }
                        set { _ConfigHandler.Set(value); }
                    }
                }
            }
        }

        /// <summary>
        /// Advanced driver restore: reinstalling the drivers of the system from a driver library.
        /// </summary>
        public static class AdvancedDriverRestore
        {
            /// <summary>
            /// Configuration handler
            /// </summary>
            private static readonly ConfigHandler _ConfigHandler = ConfigManager.GetHandler(typeof(AdvancedDriverRestore));

            /// <summary>
            /// Whether advanced driver restore is offered.
            /// </summary>
            public static ConfigValue<bool> IsAdvancedDriverRestoreEnabled
            {
                get { return _ConfigHandler.Get(true); }
                set { _ConfigHandler.Set(value); }
            }

            /// <summary>
            /// Whether the driver library comes from the vendor rather than from <see cref="CabPath"/>.
            /// </summary>
            public static ConfigValue<bool> IsCabSourceTorritix
            {
                get { return _ConfigHandler.Get(true); }
                set { _ConfigHandler.Set(value); }
            }

            /// <summary>
            /// The driver library (CAB) location; <see cref="TORRITIX_CATALOG"/> for the vendor's.
            /// </summary>
            public static ConfigValue<string> CabPath
            {
                get { return _ConfigHandler.Get(TORRITIX_CATALOG); }
                set { _ConfigHandler.Set(value); }
            }
        }

        /// <summary>
        /// The schedule of automatic updates.
        /// </summary>
        public static class Schedule
        {
            /// <summary>
            /// Configuration handler
            /// </summary>
            private static readonly ConfigHandler _ConfigHandler = ConfigManager.GetHandler(typeof(Schedule));

            /// <summary>
            /// How often the automatic update runs.
            /// </summary>
            public static ConfigValue<ScheduleModeOption> ScheduleMode
            {
                get { return _ConfigHandler.Get(ScheduleModeOption.Auto); }
                set { _ConfigHandler.Set(value); }
            }

            /// <summary>
            /// The time of day of the automatic update (the date part is not used).
            /// </summary>
            public static ConfigValue<DateTime> Time
            {
                get { return _ConfigHandler.Get(() => DateTime.Today.AddHours(12)); }
                set { _ConfigHandler.Set(value); }
            }

            /// <summary>
            /// The day of a weekly update.
            /// </summary>
            public static ConfigValue<DayOfWeek> DayOfWeek
            {
                get { return _ConfigHandler.Get(System.DayOfWeek.Monday); }
                set { _ConfigHandler.Set(value); }
            }

            /// <summary>
            /// The day of a monthly update (1-31, as text).
            /// </summary>
            public static ConfigValue<string> DayOfMonth
            {
                get { return _ConfigHandler.Get("1"); }
                set { _ConfigHandler.Set(value); }
            }

            /// <summary>
            /// What the automatic update does with the updates it finds.
            /// </summary>
            public static ConfigValue<AutomationModes> AutomationMode
            {
                get { return _ConfigHandler.Get(AutomationModes.DownloadAndNotify); }
                set { _ConfigHandler.Set(value); }
            }

            /// <summary>
            /// How long the system waits before an automatic restart.
            /// </summary>
            public static ConfigValue<RebootWaitOption> RebootWait
            {
                get { return _ConfigHandler.Get(RebootWaitOption.Fifteen); }
                set { _ConfigHandler.Set(value); }
            }
        }

        /// <summary>
        /// Which updates are shown and applied.
        /// </summary>
        public static class UpdateFilter
        {
            /// <summary>
            /// Configuration handler
            /// </summary>
            private static readonly ConfigHandler _ConfigHandler = ConfigManager.GetHandler(typeof(UpdateFilter));

            /// <summary>
            /// Whether updates are limited to the system's applicable updates or to its inventory components.
            /// </summary>
            public static ConfigValue<FilterApplicableModes> FilterApplicableMode
            {
                get { return _ConfigHandler.Get(FilterApplicableModes.FilterApplicable); }
                set { _ConfigHandler.Set(value); }
            }

            /// <summary>
            /// The urgencies that are included.
            /// </summary>
            public static class RecommendedLevel
            {
                /// <summary>
                /// Configuration handler
                /// </summary>
                private static readonly ConfigHandler _ConfigHandler = ConfigManager.GetHandler(typeof(RecommendedLevel));

                /// <summary>Whether critical updates are included.</summary>
                public static ConfigValue<bool> IsCriticalUpdatesSelected
                {
                    get { return _ConfigHandler.Get(true); }
                    set { _ConfigHandler.Set(value); }
                }

                /// <summary>Whether security updates are included.</summary>
                public static ConfigValue<bool> IsSecurityUpdatesSelected
                {
                    get { return _ConfigHandler.Get(true); }
                    set { _ConfigHandler.Set(value); }
                }

                /// <summary>Whether recommended updates are included.</summary>
                public static ConfigValue<bool> IsRecommendedUpdatesSelected
                {
                    get { return _ConfigHandler.Get(true); }
                    set { _ConfigHandler.Set(value); }
                }

                /// <summary>Whether optional updates are included.</summary>
                public static ConfigValue<bool> IsOptionalUpdatesSelected
                {
                    get { return _ConfigHandler.Get(true); }
                    set { _ConfigHandler.Set(value); }
                }
            }

            /// <summary>
            /// The update types that are included.
            /// </summary>
            public static class UpdateType
            {
                /// <summary>
                /// Configuration handler
                /// </summary>
                private static readonly ConfigHandler _ConfigHandler = ConfigManager.GetHandler(typeof(UpdateType));

                /// <summary>Whether application updates are included.</summary>
                public static ConfigValue<bool> IsApplicationSelected
                {
                    get { return _ConfigHandler.Get(true); }
                    set { _ConfigHandler.Set(value); }
                }

                /// <summary>Whether BIOS updates are included.</summary>
                public static ConfigValue<bool> IsBiosSelected
                {
                    get { return _ConfigHandler.Get(true); }
                    set { _ConfigHandler.Set(value); }
                }

                /// <summary>Whether driver updates are included.</summary>
                public static ConfigValue<bool> IsDriverSelected
                {
                    get { return _ConfigHandler.Get(true); }
                    set { _ConfigHandler.Set(value); }
                }

                /// <summary>Whether firmware updates are included.</summary>
                public static ConfigValue<bool> IsFirmwareSelected
                {
                    get { return _ConfigHandler.Get(true); }
                    set { _ConfigHandler.Set(value); }
                }

                /// <summary>Whether updates of other types are included.</summary>
                public static ConfigValue<bool> IsUpdateTypeOtherSelected
                {
                    get { return _ConfigHandler.Get(true); }
                    set { _ConfigHandler.Set(value); }
                }

                /// <summary>Whether utility updates are included.</summary>
                public static ConfigValue<bool> IsUtilitySelected
                {
                    get { return _ConfigHandler.Get(true); }
                    set { _ConfigHandler.Set(value); }
                }
            }

            /// <summary>
            /// The device categories that are included.
            /// </summary>
            public static class DeviceCategory
            {
                /// <summary>
                /// Configuration handler
                /// </summary>
                private static readonly ConfigHandler _ConfigHandler = ConfigManager.GetHandler(typeof(DeviceCategory));

                /// <summary>Whether audio devices are included.</summary>
                public static ConfigValue<bool> IsAudioSelected
                {
                    get { return _ConfigHandler.Get(true); }
                    set { _ConfigHandler.Set(value); }
                }

                /// <summary>Whether chipset devices are included.</summary>
                public static ConfigValue<bool> IsChipsetSelected
                {
                    get { return _ConfigHandler.Get(true); }
                    set { _ConfigHandler.Set(value); }
                }

                /// <summary>Whether input devices are included.</summary>
                public static ConfigValue<bool> IsInputSelected
                {
                    get { return _ConfigHandler.Get(true); }
                    set { _ConfigHandler.Set(value); }
                }

                /// <summary>Whether network devices are included.</summary>
                public static ConfigValue<bool> IsNetworkSelected
                {
                    get { return _ConfigHandler.Get(true); }
                    set { _ConfigHandler.Set(value); }
                }

                /// <summary>Whether storage devices are included.</summary>
                public static ConfigValue<bool> IsStorageSelected
                {
                    get { return _ConfigHandler.Get(true); }
                    set { _ConfigHandler.Set(value); }
                }

                /// <summary>Whether video devices are included.</summary>
                public static ConfigValue<bool> IsVideoSelected
                {
                    get { return _ConfigHandler.Get(true); }
                    set { _ConfigHandler.Set(value); }
                }

                /// <summary>Whether devices of other categories are included.</summary>
                public static ConfigValue<bool> IsDeviceCategoryOtherSelected
                {
                    get { return _ConfigHandler.Get(true); }
                    set { _ConfigHandler.Set(value); }
                }
            }
        }
    }
}
