using System.IO;
using System.Linq;
using Torritix.Obviria.Update.Operations.Domain.LegacyRALTARIO.Common;
using Torritix.Obviria.Update.Operations.Domain.LegacyRALTARIO.UpdatesAnalyzer;
using Torritix.Obviria.Update.XmlModels;
using Xunit;

namespace Torritix.Obviria.Tests.UpdateContracts
{
    public class CatalogModelTests
    {
        private const string CATALOG = @"<?xml version=""1.0"" encoding=""utf-8""?>
<Manifest xmlns=""openmanage/cm/dm"" baseLocation="""" baseLocationAccessProtocols=""HTTP HTTPS"">
  <InventoryComponent inventoryCollectorType=""COMPACT"" vendorVersion=""11.0.4.1"" path=""FOLDER1/InvColPC.exe"" size=""1200"">
    <Cryptography><Hash algorithm=""SHA256"">AA11</Hash></Cryptography>
  </InventoryComponent>
  <SoftwareComponent identifier=""5a7d8e2c-0000-4000-8000-000000000001"" releaseID=""ABC12"" vendorVersion=""2.1.0"" torritixVersion=""A01""
                     releaseDate=""April 01, 2022"" dateTime=""2022-04-01T10:00:00+00:00"" path=""FOLDER2/Net_ABC12.exe"" size=""4096"" hashMD5=""0F0F"">
    <Name><Display lang=""en""><![CDATA[Network Driver]]></Display></Name>
    <Description><Display lang=""en"">Fixes things</Display></Description>
    <ComponentType value=""DRVR""><Display lang=""en"">Driver</Display></ComponentType>
    <Category value=""NI""><Display lang=""en"">Network</Display></Category>
    <Criticality value=""2""><Display lang=""en"">Recommended</Display></Criticality>
    <SupportedDevices>
      <Device componentID=""1234""><PCIInfo vendorID=""8086"" deviceID=""15BB"" subVendorID=""*"" subDeviceID=""""/></Device>
    </SupportedDevices>
    <SupportedSystems><Brand><Model systemID=""0A1B""/><Model systemID=""0A1C""/></Brand></SupportedSystems>
    <Cryptography><Hash algorithm=""SHA256"">BB22</Hash></Cryptography>
  </SoftwareComponent>
  <SoftwareComponent identifier=""5a7d8e2c-0000-4000-8000-000000000002"" releaseID=""DEF34"" vendorVersion=""31.0.1"">
    <ComponentType value=""DRVR""/>
    <SupportedDCHDevices>
      <Device componentID=""99"" version=""31.0.1"" infType=""Base"" componentType=""DRVR""><Generic>PCI\VEN_10DE</Generic></Device>
    </SupportedDCHDevices>
  </SoftwareComponent>
</Manifest>";

        [Fact]
        public void LoadCatalogFile_ReadsTheFieldsTheDomainUses()
        {
            var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xml");
            File.WriteAllText(path, CATALOG);
            try
            {
                var manifest = CatalogInfo.LoadCatalogFile(path, string.Empty, ClientCatalogType.CustomPdk);

                Assert.Equal(path, manifest.FilePath);
                Assert.Equal("HTTP HTTPS", manifest.BaseLocationAccessProtocols);
                var collector = manifest.InventoryComponents.Single();
                Assert.Equal(("COMPACT", "FOLDER1/InvColPC.exe", 1200L), (collector.InventoryCollectorType, collector.ManifestPath, collector.Size));
                Assert.Equal("AA11", collector.Cryptography.Hashes.Single().Hash);

                var legacy = manifest.SoftwareComponents[0];
                Assert.Equal(("ABC12", "2.1.0", "A01", "FOLDER2/Net_ABC12.exe", 4096L, "0F0F"),
                    (legacy.ReleaseID, legacy.VendorVersion, legacy.TorritixVersion, legacy.ManifestPath, legacy.Size, legacy.Md5HashValue));
                Assert.Equal("Network Driver", (string)legacy.Name.Display);
                Assert.Equal(("DRVR", "Driver", "NI", "2"), (legacy.ComponentType.Value, legacy.ComponentType.Display.Value, legacy.Category.Value, legacy.Criticality.Value));
                Assert.Equal(new[] { "0A1B", "0A1C" }, legacy.SupportedSystems.Brands.SelectMany(brand => brand.Models).Select(model => model.SystemID));
                var pci = legacy.SupportedDevices.Devices.Single().PCI.Single();
                Assert.Equal(("8086", "15BB", "*", ""), (pci.VendorID, pci.DeviceID, pci.SubVendorID, pci.SubDeviceID));
                Assert.Equal(("SHA256", "BB22"), (legacy.Cryptography.Hashes[0].Algorithm, legacy.Cryptography.Hashes[0].Hash));
                Assert.Equal(SupportedDeviceType.Legacy, legacy.SupportedDeviceType);

                var dch = manifest.SoftwareComponents[1];
                Assert.Equal(SupportedDeviceType.DCH, dch.SupportedDeviceType);
                var dchDevice = dch.SupportedDCHDevices.Devices.Single();
                Assert.Equal(("Base", "31.0.1", @"PCI\VEN_10DE"), (dchDevice.InfType, dchDevice.Version, dchDevice.Generic.Single()));
            }
            finally
            {
                File.Delete(path);
            }

            Assert.Null(CatalogInfo.LoadCatalogFile(path, string.Empty, ClientCatalogType.CustomPdk));
        }
    }
}
