/*
 * Deserializes a driver pack manifest with two packages for one system and checks which package
 * the lookup by inventory returns. A match is expected only when the system ID, the architecture
 * and the OS major and minor version all agree; for example, the build 10.0.19045 should match
 * majorVersion 10, minorVersion 0.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Torritix.Obviria.Update;
using Torritix.Obviria.Update.XmlModels.ADR;
using Xunit;

namespace Torritix.Obviria.Tests.UpdateContracts
{
    public class DriverLibraryCatalogTests
    {
        private const string CATALOG = @"<DriverPackManifest baseLocation=""downloads.example"">
  <DriverPackage releaseID=""W10A"" path=""FOLDER1/0A1B-win10-A01.cab"" torritixVersion=""A01"" size=""99"">
    <SupportedSystems><Brand><Model systemID=""0A1B""/></Brand></SupportedSystems>
    <SupportedOperatingSystems><OperatingSystem osArch=""x64"" majorVersion=""10"" minorVersion=""0""/></SupportedOperatingSystems>
  </DriverPackage>
  <DriverPackage releaseID=""W6A"" path=""FOLDER2/0A1B-win81.cab"">
    <SupportedSystems><Brand><Model systemID=""0A1B""/></Brand></SupportedSystems>
    <SupportedOperatingSystems><OperatingSystem osArch=""x64"" majorVersion=""6"" minorVersion=""3""/></SupportedOperatingSystems>
  </DriverPackage>
</DriverPackManifest>";

        [Theory]
        [InlineData("0A1B", "10.0.19045", InventoryArchitecture.x64, "W10A")]
        [InlineData("0A1B", "6.3.9600", InventoryArchitecture.x64, "W6A")]
        [InlineData("0A1B", "10.0.19045", InventoryArchitecture.x86, null)]
        [InlineData("0C3D", "10.0.19045", InventoryArchitecture.x64, null)]
        public void GetDriverPackageBySystem_MatchesSystemIdAndOperatingSystem(string systemId, string osVersion, InventoryArchitecture arch, string expectedReleaseId)
        {
            var manifest = (DriverLibraryCatalogManifest)new XmlSerializer(typeof(DriverLibraryCatalogManifest)).Deserialize(new StringReader(CATALOG));
            var inventory = new Inventory(default, new InventoryOperatingSystem("Microsoft", arch, osVersion, ""), new InventorySystem(systemId), new List<InventoryDevice>());

            var package = manifest.GetDriverPackageBySystem(inventory);

            Assert.Equal(expectedReleaseId, package?.ReleaseID);
            if (package != null && expectedReleaseId == "W10A")
            {
                // For W10A, the expected file name is the path without its folder, and the size
                // comes from the size attribute as a long.
                Assert.Equal(("0A1B-win10-A01.cab", 99L), (package.DriverCabFileName, package.Size));
            }
        }
    }
}
