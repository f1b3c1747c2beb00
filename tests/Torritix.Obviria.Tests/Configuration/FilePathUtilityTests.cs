using System;
using System.IO;
using Torritix.Obviria.FrameworkCore.Utility;
using Xunit;

namespace Torritix.Obviria.Tests.Configuration
{
    public class FilePathUtilityTests
    {
        [Theory]
        [InlineData("https://downloads.example/catalog/CatalogPC.cab", "Success", true)]
        [InlineData("{existing}", "Success", false)]
        [InlineData("file://{existing}", "Success", false)]
        [InlineData("{missing}", "FileNotFound", false)]
        [InlineData("{existing}.txt", "InvalidExtension", false)]
        [InlineData("gopher://downloads.example/catalog.xml", "InvalidPath", false)]
        [InlineData(" ", "InvalidPath", false)]
        public void ACatalogLocationIsClassifiedAsTheCatalogCodeExpects(string location, string expected, bool expectedRemote)
        {
            var existing = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            File.WriteAllText(existing, "<Manifest />");
            location = location.Replace("{existing}", existing).Replace("{missing}", existing + ".missing.xml");

            var result = FilePathUtility.ValidateFilePath(location, out var pathOut, out var remote, out _, true,
                new[] { ".xml", ".cab" }, exception => { });

            Assert.Equal(expected, result.ToString());
            Assert.Equal(expectedRemote, remote);
            if (expected == "Success" && !remote)
            {
                Assert.Equal(existing, pathOut);
            }
        }
    }
}
