using System;
using System.IO;
using System.Text;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Configuration.Provider;
using Torritix.Obviria.Configuration.Storage;
using Torritix.Obviria.Configuration.Transform;
using Torritix.Obviria.UserSettings.Configuration;
using Torritix.Obviria.UserSettings.Configuration.Constants;
using Xunit;

namespace Torritix.Obviria.Tests.Configuration
{
    /// <summary>One GUI process whose <see cref="Settings"/> live in memory.</summary>
    public sealed class ExportImportProcess : MarshalByRefObject
    {
        public ExportImportProcess()
        {
            ConfigManager.Configure(typeof(Settings), new WriteThroughCacheViewProvider(new InMemoryStorage()), true);
        }

        public bool WriteAndExport(string file)
        {
            Settings.General.DownloadPath = @"D:\Updates";
            Settings.General.CustomCatalogPaths = new[] { Settings.TORRITIX_CATALOG, @"\\server\catalog.xml" };
            Settings.General.CustomProxySettings.Port = 3128;
            Settings.Schedule.RebootWait = RebootWaitOption.Thirty;
            Settings.General.SettingsModifiedTime = "2026-01-02 03:04:05";
            return Settings.Export(file, new Version(5, 4, 0));
        }

        public string ImportAndRead(string file)
        {
            bool imported;
            Settings.General.SettingsModifiedTimeChanged = false;
            using (var stream = File.OpenRead(file))
            {
                imported = Settings.Import(new XmlImporter(stream));
            }
            return string.Join("|", imported, (string)Settings.General.DownloadPath, string.Join(",", (string[])Settings.General.CustomCatalogPaths),
                (int?)Settings.General.CustomProxySettings.Port, (RebootWaitOption)Settings.Schedule.RebootWait,
                Settings.General.SettingsModifiedTimeChanged, (bool)Settings.General.SuspendBitLocker);
        }
    }

    public static class ImportedSettings
    {
        private static readonly ConfigHandler _ConfigHandler = ConfigManager.GetHandler(typeof(ImportedSettings));

        public static class Group
        {
            private static readonly ConfigHandler _ConfigHandler = ConfigManager.GetHandler(typeof(Group));

            public static ConfigValue<string> Text { get => _ConfigHandler.Get("none"); set => _ConfigHandler.Set(value); }
        }
    }

    public class TransformTests
    {
        [Fact]
        public void ExportedSettingsAreImportedIntoAFreshStore()
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");

            using (var gui = new FreshDomain<ExportImportProcess>())
            {
                Assert.True(gui.Instance.WriteAndExport(file));
            }
            Assert.Contains("Version=\"5.4.0\"", File.ReadAllText(file));

            using (var gui = new FreshDomain<ExportImportProcess>())
            {
                Assert.Equal(@"True|D:\Updates|$TORRITIX$,\\server\catalog.xml|3128|Thirty|True|True", gui.Instance.ImportAndRead(file));
            }
        }

        [Theory]
        [InlineData("<Configuration><Property Name=\"Text\"><Value>new</Value></Property></Configuration>")]
        [InlineData("<Configuration><Group Name=\"ImportedSettings\"><Setting Name=\"Text\" /></Group></Configuration>")]
        [InlineData("<Configuration><Group Name=\"ImportedSettings\"><Group Name=\"Group\"><Property Name=\"Text\"></Property></Group></Group></Configuration>")]
        public void AMalformedFileFailsTheImportAndKeepsTheSettings(string content)
        {
            ConfigManager.Configure(typeof(ImportedSettings), new WriteThroughCacheViewProvider(new InMemoryStorage()));
            ImportedSettings.Group.Text = "kept";

            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(content)))
            {
                Assert.Throws<InvalidFormatException>(() => ConfigManager.Import(typeof(ImportedSettings), new XmlImporter(stream), null));
            }

            Assert.Equal("kept", (string)ImportedSettings.Group.Text);
        }
    }
}
