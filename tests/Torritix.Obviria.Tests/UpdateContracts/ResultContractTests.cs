using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using Torritix.Obviria.Update;
using Xunit;
using static Torritix.Obviria.Update.ExtendedApplicableUpdatesData;

namespace Torritix.Obviria.Tests.UpdateContracts
{
    public class ResultContractTests
    {
        private static OperationResult RoundTrip(OperationResult result)
        {
            // GetOperationResult returns the base type; WCF serializes it with the data contract serializer.
            var serializer = new DataContractSerializer(typeof(OperationResult));
            var stream = new MemoryStream();
            serializer.WriteObject(stream, result);
            stream.Position = 0;
            return (OperationResult)serializer.ReadObject(stream);
        }

        [Fact]
        public void ScanResult_CrossesTheContractAsOperationResult_WithUpdatesAndScanCodes()
        {
            var update = new TorritixUpdatePackageInfo(Guid.NewGuid(), "ABC12", "Network Driver", "2.1.0", "A01", "April 01, 2022",
                Criticality.Recommended, ComponentType.Bios, Category.Create(new CategoryValue("NI"), "Network"), true, false,
                new Uri("file:///tmp/x.exe"), "x.exe", 10, "AA", HashAlgorithm.SHA256, "d", null, false, false, false, false);
            var failed = new ExtendedApplicableUpdatesData();
            failed.SetScanAuxiliaryFlags(AuxiliaryScanCodes.CUSTOM_CATALOG_DOWNLOAD | AuxiliaryScanCodes.NetworkConnectionError);
            failed.AddFailedCatalog("/missing/catalog.xml");

            var found = (ExtendedApplicableUpdatesData)RoundTrip(new ExtendedApplicableUpdatesData(new List<TorritixUpdatePackageInfo> { update }));
            var none = (ExtendedApplicableUpdatesData)RoundTrip(failed);

            Assert.Equal(ScanReturnCodes.Success, found.GetReturnCode());
            Assert.Equal(("ABC12", "2.1.0"), (found.PdkUpdates[0].ReleaseId, found.PdkUpdates[0].VendorVersion));
            Assert.True(found.PdkUpdates[0].ComponentType == ComponentType.Bios);
            Assert.Equal(ScanReturnCodes.NoAvailableCatalog, none.GetReturnCode());
            Assert.True(none.TestAnyAuxiliaryFlags(AuxiliaryScanCodes.NetworkConnectionError));
            Assert.Equal(new[] { "/missing/catalog.xml" }, none.FailedCatalogs);
        }

        [Theory]
        [InlineData(AuxiliaryScanCodes.None, ScanReturnCodes.NoUpdates)]
        [InlineData(AuxiliaryScanCodes.InventoryFileMissing, ScanReturnCodes.InventoryCollectionFailed)]
        [InlineData(AuxiliaryScanCodes.SYSTEM_CATALOG_LOCATION_ISSUE, ScanReturnCodes.SystemNotSupportedByCatalogs)]
        [InlineData(AuxiliaryScanCodes.CATALOG_INVENTORY_COMPONENT_NOT_FOUND, ScanReturnCodes.ScanSystemNotSupportedByAvailableCatalogs)]
        [InlineData(AuxiliaryScanCodes.NoComponentsApplicableForSystem, ScanReturnCodes.NoUpdatesForModel)]
        [InlineData(AuxiliaryScanCodes.AllApplicableComponentsFiltered, ScanReturnCodes.AllResultRemovedByPreviousFilter)]
        public void EmptyScan_ReturnCodeFollowsTheFlags(AuxiliaryScanCodes flags, ScanReturnCodes expected)
        {
            var result = new ExtendedApplicableUpdatesData();
            result.SetScanAuxiliaryFlags(flags);

            Assert.Equal(expected, result.GetReturnCode());
        }
    }
}
