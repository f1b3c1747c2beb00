/*
 * Writes a value through Settings in one fresh domain, configured as a client with a write-through
 * view on remote registry storage. A second fresh domain then reads it back twice: directly from
 * the registry, and through Settings configured as the service. Each domain starts with
 * unconfigured static settings, so nothing cached in the writer can reach the reader.
 */
using System;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Configuration.Provider;
using Torritix.Obviria.UserSettings.Configuration;
using Xunit;

namespace Torritix.Obviria.Tests.Configuration
{
    /// <summary>One process that uses <see cref="Settings"/> on the registry, as the GUI or the service does.</summary>
    public sealed class SettingsProcess : MarshalByRefObject
    {
        public void WriteAsClient(string downloadPath)
        {
            ConfigManager.Configure(typeof(Settings), new WriteThroughCacheViewProvider(SettingsStorage.RemoteSettingsRegistryStorage), true);
            Settings.General.DownloadPath = downloadPath;
        }

        public object ReadRegistry(string keyName, string valueName)
        {
            return Microsoft.Win32.Registry.GetValue(keyName, valueName, null);
        }

        public string ReadAsService()
        {
            ConfigManager.Configure(typeof(Settings), new CacheProvider(SettingsStorage.SettingsRegistryStorage), forceReload: true);
            return Settings.General.DownloadPath;
        }
    }

    public class SettingsTests
    {
        [Fact]
        public void AValueWrittenThroughSettingsReachesTheRegistryAndTheService()
        {
            // The random suffix keeps the value apart from any left in the registry by an earlier
            // run, so a match means this write reached it.
            var downloadPath = @"D:\Downloads\" + Guid.NewGuid();

            using (var gui = new FreshDomain<SettingsProcess>())
            {
                gui.Instance.WriteAsClient(downloadPath);
            }

            using (var service = new FreshDomain<SettingsProcess>())
            {
                Assert.Equal(downloadPath, service.Instance.ReadRegistry(SettingsStorage.SETTINGS_REGISTRY_KEY + @"\General", "DownloadPath"));
                Assert.Equal(downloadPath, service.Instance.ReadAsService());
            }
        }
    }
}
