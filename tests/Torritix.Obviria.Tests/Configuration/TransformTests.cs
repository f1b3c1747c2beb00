/*
 * Tests that importing XML into a settings class either fully applies or, on a malformed file,
 * throws and leaves stored values alone, and that an import resets any value the file leaves out.
 * ImportedSettings and its nested Group each get their own handler, so two settings named Text
 * live in separate groups. Each test configures the class on a new in-memory storage, writes a
 * value, imports, then reads back through the properties.
 */
using System.IO;
using System.Text;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Configuration.Provider;
using Torritix.Obviria.Configuration.Storage;
using Torritix.Obviria.Configuration.Transform;
using Xunit;

namespace Torritix.Obviria.Tests.Configuration
{
    public static class ImportedSettings
    {
        private static readonly ConfigHandler _ConfigHandler = ConfigManager.GetHandler(typeof(ImportedSettings));

        /// <summary>
        /// "none" is the value read back when nothing is stored, which the reset test expects.
        /// </summary>
        public static ConfigValue<string> Text { get => _ConfigHandler.Get("none"); set => _ConfigHandler.Set(value); }

        public static class Group
        {
            private static readonly ConfigHandler _ConfigHandler = ConfigManager.GetHandler(typeof(Group));

            public static ConfigValue<string> Text { get => _ConfigHandler.Get("none"); set => _ConfigHandler.Set(value); }
        }
    }

    public class TransformTests
    {
        [Theory]
        [InlineData("<Configuration><Property Name=\"Text\"><Value>new</Value></Property></Configuration>")]
        [InlineData("<Configuration><Group Name=\"ImportedSettings\"><Setting Name=\"Text\" /></Group></Configuration>")]
        [InlineData("<Configuration><Group Name=\"ImportedSettings\"><Group Name=\"Group\"><Property Name=\"Text\"></Property></Group></Group></Configuration>")]
        public void AMalformedFileFailsTheImportAndKeepsTheSettings(string content)
        {
            ConfigManager.Configure(typeof(ImportedSettings), new WriteThroughCacheViewProvider(new InMemoryStorage()));
            // This value lives in the nested group, so a failed import that had touched that group
            // would show here.
            ImportedSettings.Group.Text = "kept";

            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(content)))
            {
                // The three inputs hold a Property outside any Group, a Setting element in place
                // of Property, and a Property with no Value.
                Assert.Throws<InvalidFormatException>(() => ConfigManager.Import(typeof(ImportedSettings), new XmlImporter(stream), null));
            }

            Assert.Equal("kept", (string)ImportedSettings.Group.Text);
        }

        [Fact]
        public void AnImportResetsAValueThatTheFileLeavesOutOfItsGroupThoughTheRootHasOneOfTheSameName()
        {
            ConfigManager.Configure(typeof(ImportedSettings), new WriteThroughCacheViewProvider(new InMemoryStorage()));
            // "old" must not survive, because the file's Group element is empty and the root's
            // Text is not matched to it by name.
            ImportedSettings.Group.Text = "old";
            const string content = "<Configuration><Group Name=\"ImportedSettings\"><Property Name=\"Text\"><Value>new</Value></Property>" +
                "<Group Name=\"Group\"></Group></Group></Configuration>";

            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(content)))
            {
                Assert.True(ConfigManager.Import(typeof(ImportedSettings), new XmlImporter(stream), null));
            }

            Assert.Equal("new", (string)ImportedSettings.Text);
            Assert.Equal("none", (string)ImportedSettings.Group.Text);
        }
    }
}
