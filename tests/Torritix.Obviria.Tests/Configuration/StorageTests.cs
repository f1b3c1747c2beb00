/*
 * Writes every kind of StoredSettings value in one fresh domain backed by an XML settings file and
 * waits until the file is saved. A second fresh domain, configured on the same file, then reads
 * all the values back. The reader compares a single joined string, so any value lost or converted
 * wrongly on its way through the file shows up as a mismatch.
 */
using System;
using System.IO;
using System.Threading;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Configuration.Provider;
using Torritix.Obviria.Configuration.Storage;
using Xunit;

namespace Torritix.Obviria.Tests.Configuration
{
    public static class StoredSettings
    {
        private static readonly ConfigHandler _ConfigHandler = ConfigManager.GetHandler(typeof(StoredSettings));

        public static class Group
        {
            private static readonly ConfigHandler _ConfigHandler = ConfigManager.GetHandler(typeof(Group));

            /// <summary>
            /// Each getter passes the default used while nothing is stored, such as "none" for Text
            /// or null for Port and List; each setter stores through the Group handler.
            /// </summary>
            public static ConfigValue<string> Text { get => _ConfigHandler.Get("none"); set => _ConfigHandler.Set(value); }
            public static ConfigValue<bool> Flag { get => _ConfigHandler.Get(false); set => _ConfigHandler.Set(value); }
            public static ConfigValue<int?> Port { get => _ConfigHandler.Get((int?)null); set => _ConfigHandler.Set(value); }
            public static ConfigValue<DayOfWeek> Day { get => _ConfigHandler.Get(DayOfWeek.Monday); set => _ConfigHandler.Set(value); }
            public static ConfigValue<TimeSpan> Wait { get => _ConfigHandler.Get(TimeSpan.Zero); set => _ConfigHandler.Set(value); }
            public static ConfigValue<string[]> List { get => _ConfigHandler.Get((string[])null); set => _ConfigHandler.Set(value); }
        }
    }

    /// <summary>One process that configures <see cref="StoredSettings"/> on a settings file.</summary>
    public sealed class StoredSettingsProcess : MarshalByRefObject
    {
        public void Configure(string location)
        {
            ConfigManager.Configure(typeof(StoredSettings), new FirstReadLastWriteSelector(new XmlFileStorage(location)));
        }

        public void Write()
        {
            StoredSettings.Group.Flag = true;
            StoredSettings.Group.Port = 8080;
            StoredSettings.Group.Day = DayOfWeek.Friday;
            StoredSettings.Group.Wait = TimeSpan.FromMinutes(90);
            StoredSettings.Group.List = new[] { "a", "b" };
            StoredSettings.Group.Text = "written";
        }

        public string Read()
        {
            // Values are joined with "|" and List with ","; a Wait of 90 minutes prints as
            // 01:30:00 and the bool as True, which gives the test's expected string.
            return string.Join("|", (string)StoredSettings.Group.Text, (bool)StoredSettings.Group.Flag, (int?)StoredSettings.Group.Port,
                (DayOfWeek)StoredSettings.Group.Day, (TimeSpan)StoredSettings.Group.Wait, string.Join(",", (string[])StoredSettings.Group.List));
        }
    }

    public class StorageTests
    {
        /// <summary>
        /// True only when the file holds the written text and no temporary file remains beside it;
        /// an IOException, as while the file is being replaced, counts as not yet saved.
        /// </summary>
        private static bool Saved(string location)
        {
            try
            {
                return File.ReadAllText(location).Contains("written") && !File.Exists(location + ".tmp");
            }
            catch (IOException)
            {
                return false;
            }
        }

        [Fact]
        public void AWrittenValueIsReadBackByAFreshConfiguration()
        {
            var location = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".cfg");

            using (var writer = new FreshDomain<StoredSettingsProcess>())
            {
                writer.Instance.Configure(location);
                writer.Instance.Write();

                // The file storage saves on the thread pool, replacing the file through a temporary one.
                Assert.True(SpinWait.SpinUntil(() => Saved(location), 10000));
                // After a pause the check runs again, so a save still under way after the first
                // match must also end with the file complete and the temporary file gone.
                Thread.Sleep(500);
                Assert.True(SpinWait.SpinUntil(() => Saved(location), 10000));
            }

            using (var reader = new FreshDomain<StoredSettingsProcess>())
            {
                reader.Instance.Configure(location);
                Assert.Equal("written|True|8080|Friday|01:30:00|a,b", reader.Instance.Read());
            }
        }
    }
}
