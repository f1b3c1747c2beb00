using Torritix.Obviria.Configuration.RemoteStorage;
using Torritix.Obviria.Configuration.Storage;

namespace Torritix.Obviria.UserSettings.Configuration
{
    /// <summary>
    /// The storages of <see cref="Settings"/> and <see cref="MiscSettings"/>: both name the same registry key.
    /// </summary>
    public static class SettingsStorage
    {
        /// <summary>
        /// The registry key under which the settings are kept, one subkey per settings group.
        /// </summary>
        public const string SETTINGS_REGISTRY_KEY = @"HKEY_LOCAL_MACHINE\SOFTWARE\Torritix\UpdateService\Clients\CommandUpdate\Preferences\Settings";

        /// <summary>
        /// The storage that the service reads the settings from.
        /// </summary>
        public static ConfigStorage SettingsRegistryStorage { get; } = new RegistryStorage(SETTINGS_REGISTRY_KEY);

        /// <summary>
        /// The storage that client applications write the settings through.
        /// </summary>
        public static ConfigStorage RemoteSettingsRegistryStorage { get; } = new RemoteRegistryStorage(SETTINGS_REGISTRY_KEY);
    }
}
