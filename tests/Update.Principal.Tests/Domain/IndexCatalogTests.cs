/*
 * Checks CatalogDomain's reading of the index catalog test data. A known system ID yields its
 * catalog's path, version, hash, base location and system IDs. An unknown one yields null and sets
 * the scan return code.
 */
using System;
using System.IO;
using System.Threading;
using Torritix.Obviria.Update.Operations.Domain;
using Torritix.Obviria.Verification;
using Xunit;

namespace Torritix.Obviria.Update.Principal.Tests.Domain
{
    /// <summary>
    /// The index catalog (CatalogIndexPC.xml, as extracted from the downloaded CatalogIndexPC.cab): where the system's
    /// catalog is and which inventory collector goes with it.
    /// </summary>
    public class IndexCatalogTests
    {
        /// <summary>
        /// The file is read from the test output folder.
        /// </summary>
        private static readonly string IndexCatalog = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Domain", "TestData", "CatalogIndexPC.xml");

        [Fact]
        public void IndexCatalog_GivesTheSystemsCatalogAndItsCollector()
        {
            var results = new ExtendedApplicableUpdatesData();

            // "0C4D" is the system ID being looked up.
            var pdkCatalog = CatalogDomain.GetCatalogInformationFromIndexCatalog(results, IndexCatalog, "IndexTests", CancellationToken.None, "0C4D");

            Assert.Equal("FOLDER02/CatalogPC_0C4D.cab", pdkCatalog.Path);
            Assert.Equal(new Version("2.0.0.1"), pdkCatalog.Version);
            Assert.Equal("6b86b273ff34fce19d6b804eff5a3f5747ada4eaa22f1d49c01e52ddb7875b4b", pdkCatalog.HashDictionary[HashType.SHA256]);
            // The base location is built from the static download location, so this test depends
            // on its current value.
            Assert.Equal(new Uri("http://" + RemoteFile.baseDownloadLocation + "/"), pdkCatalog.BaseLocationUri);
            // The catalog lists both system IDs, and the catalog found for "0C4D" is the one that
            // lists it.
            Assert.Equal(new[] { "0A2B", "0C4D" }, pdkCatalog.SystemIds);
        }

        [Fact]
        public void IndexCatalog_WithoutTheSystem_GivesTheScanErrorCode()
        {
            var results = new ExtendedApplicableUpdatesData();

            var pdkCatalog = CatalogDomain.GetCatalogInformationFromIndexCatalog(results, IndexCatalog, "IndexTests", CancellationToken.None, "0FFF");

            // No catalog matches "0FFF", so null comes back and the reason is recorded in results.
            Assert.Null(pdkCatalog);
            Assert.Equal(ExtendedApplicableUpdatesData.ScanReturnCodes.SystemNotSupportedByCatalogs, results.GetReturnCode());
        }
    }
}
