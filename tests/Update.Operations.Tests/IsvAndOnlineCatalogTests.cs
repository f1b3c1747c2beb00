/*
 * Drives the running update service against catalogs served by the fixture's local HTTP download
 * host. ISV updates are scanned, applied and locked; locks change what the plain scan offers; a
 * per-operation setting turns the online catalog off for one scan; and an online scan and apply
 * fetch the index, the system catalog and a package over HTTP. Each test first writes its files
 * into the download folder with a helper, then starts operations through the fixture's Run, which
 * polls each operation until it ends. All tests share one fixture, so installed versions and ISV
 * locks carry over from one test to the next.
 */
using System.IO;
using System.Linq;
using Torritix.Obviria.ServiceShell.Core;
using Xunit;

// Each test class starts a service of its own on the same TCP base port: one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Torritix.Obviria.Update.Operations.Tests
{
    /// <summary>
    /// The update service's jobs that take their catalogs from the download host (the fixture's local HTTP server):
    /// ISV updates with their locks, and the scan and apply of the online catalog.
    /// </summary>
    public sealed class IsvAndOnlineCatalogTests : IClassFixture<UpdateServiceFixture>
    {
        /// <summary>
        /// One service and one download host are shared by every test in this class.
        /// </summary>
        private readonly UpdateServiceFixture _Service;

        public IsvAndOnlineCatalogTests(UpdateServiceFixture service)
        {
            _Service = service;
        }

        [Fact]
        public void Isv_update_applied_and_locked_shows_in_the_locks_and_is_unlocked_again()
        {
            // The ISV catalog must be on the host before the scan, because the scan reads it from
            // there.
            ServeIsvCatalog("ISVCatalogPC.xml", "ISVDOCK120.exe");
            ApplicableIsvUpdatesData scan = _Service.Run<ApplicableIsvUpdatesData>(update => update.GetApplicableISVUpdatesData(UpdateServiceFixture.Client));
            IsvDevice dock = Assert.Single(scan.IsvDevices);
            // 31415 is the dock's component ID in the fixture's machine copy.
            Assert.Equal(31415u, dock.ComponentId);
            Assert.Equal("ISVDOCK120", Assert.Single(dock.Updates).ReleaseId);

            // The devices from the scan are passed back as they are, to be applied and locked.
            ISVUpdatesApplyResult applied = _Service.Run<ISVUpdatesApplyResult>(update => update.ApplyAndLockISVUpdates(UpdateServiceFixture.Client, scan.IsvDevices));
            Assert.Equal(ExtensibleApplyResultCode.Success, Assert.Single(applied.UpdateComponentApplyResultList).Code);
            // The machine file now holds the version that the ISV dock package installs.
            Assert.Equal("1.2.0", _Service.Version("31415"));

            // The scan that includes the ISV-locked components: the dock has what the ISV update installed.
            ApplicableUpdatesData withLocked = _Service.Run<ApplicableUpdatesData>(update =>
                update.GetApplicableUpdatesIncludeIsvIgnoreData(UpdateServiceFixture.Client, null, null, new System.Uri(_Service.CatalogFile)));
            // DOCK110 is not expected here: the dock now holds 1.2.0, which is newer than
            // DOCK110's 1.1.0.
            Assert.Equal(new[] { "AUDIO9500", "BIOS113", "WIFI22250" }, withLocked.PdkUpdates.Select(item => item.ReleaseId).OrderBy(id => id));

            // A direct client is used rather than Run, because reading and clearing locks are
            // plain calls that return no operation ID.
            using (ServiceFactoryPool.Get("Update.Principal").Create<IUpdate>(out var update))
            {
                ISVComponent locked = Assert.Single(update.GetISVLocks());
                Assert.Equal("31415", locked.Id);

                // Unlocking the only lock must leave the lock list empty.
                update.UnlockISVComponent(locked);
                Assert.Empty(update.GetISVLocks());
            }
        }

        [Fact]
        public void Isv_locked_driver_is_left_out_of_the_scan_until_unlocked_and_the_scan_including_isv_locks_keeps_it()
        {
            // An ISV-certified Wi-Fi driver older than the catalog's: installed, it locks the Wi-Fi.
            ServeIsvCatalog("ISVCatalogWiFi.xml", "ISVWIFI22220.exe");
            ApplicableIsvUpdatesData isv = _Service.Run<ApplicableIsvUpdatesData>(update => update.GetApplicableISVUpdatesData(UpdateServiceFixture.Client));
            ISVUpdatesApplyResult applied = _Service.Run<ISVUpdatesApplyResult>(update => update.ApplyAndLockISVUpdates(UpdateServiceFixture.Client, isv.IsvDevices));
            Assert.Equal(ExtensibleApplyResultCode.Success, Assert.Single(applied.UpdateComponentApplyResultList).Code);
            Assert.Equal("22.220.0.1", _Service.Version("25393"));

            // This local helper runs either the plain scan or the scan that keeps ISV-locked
            // components, both against the local catalog file, and returns the offered release
            // IDs.
            string[] Scan(bool includeLocked) => _Service.Run<ApplicableUpdatesData>(update => includeLocked
                    ? update.GetApplicableUpdatesIncludeIsvIgnoreData(UpdateServiceFixture.Client, null, null, new System.Uri(_Service.CatalogFile))
                    : update.GetApplicableUpdatesData(UpdateServiceFixture.Client, null, null, new System.Uri(_Service.CatalogFile)))
                .PdkUpdates.Select(item => item.ReleaseId).ToArray();
            // While the Wi-Fi is locked, the plain scan leaves WIFI22250 out even though it is
            // newer, but the scan that includes ISV locks still offers it.
            Assert.DoesNotContain("WIFI22250", Scan(false));
            Assert.Contains("WIFI22250", Scan(true));

            using (ServiceFactoryPool.Get("Update.Principal").Create<IUpdate>(out var update))
            {
                // Single throws if the lock for 25393 is missing, so the test fails at this point
                // rather than later.
                update.UnlockISVComponent(update.GetISVLocks().Single(item => item.Id == "25393"));
            }

            // Once the lock is gone, the plain scan offers WIFI22250 again.
            Assert.Contains("WIFI22250", Scan(false));
        }

        [Fact]
        public void Scan_that_disables_the_online_catalog_does_without_it_for_that_scan_only()
        {
            // The online catalog is made available first, so that the scan below reports no
            // catalog only because of the per-scan setting.
            PublishOnlineCatalog();
            // Setting this value to false for one operation turns off the default source, and
            // since the scan gets no catalog URI, it is left with no source at all.
            var disabled = new System.Collections.Generic.Dictionary<string, object> { { "IS_DEFAULT_SOURCE_LOCATION", false } };

            ExtendedApplicableUpdatesData scan = _Service.Run<ExtendedApplicableUpdatesData>(update =>
                update.GetApplicableUpdatesData(UpdateServiceFixture.Client, null, null, null, disabled, extendedResults: true));
            Assert.Equal(ExtendedApplicableUpdatesData.ScanReturnCodes.NoAvailableCatalog, scan.GetReturnCode());

            // The next operation takes the stored setting again: the online catalog.
            Assert.NotEmpty(_Service.Run<ApplicableUpdatesData>(update => update.GetApplicableUpdatesIncludeIsvIgnoreData(UpdateServiceFixture.Client)).PdkUpdates);
        }

        [Fact]
        public void Online_scan_apply_and_a_second_scan_take_the_catalogs_and_the_package_from_the_download_host()
        {
            // The catalogs must be on the host before a scan that passes no catalog URI and so
            // uses the default source.
            PublishOnlineCatalog();

            ExtendedApplicableUpdatesData scan = _Service.Run<ExtendedApplicableUpdatesData>(update =>
                update.GetApplicableUpdatesData(UpdateServiceFixture.Client, null, null, null, null, extendedResults: true));

            Assert.Equal(ExtendedApplicableUpdatesData.ScanReturnCodes.Success, scan.GetReturnCode());
            // The same four updates are expected as from the local catalog, since the published
            // system catalog is that catalog with only its base location and package hash changed.
            Assert.Equal(new[] { "AUDIO9500", "BIOS113", "DOCK110", "WIFI22250" }, scan.PdkUpdates.Select(item => item.ReleaseId).OrderBy(id => id));
            // DownloadRequests lists request paths, so these checks hold however often each file
            // was fetched.
            Assert.Contains("/catalog/CatalogIndexPC.cab", _Service.DownloadRequests);
            Assert.Contains("/FOLDER01/CatalogPC_0A2B.cab", _Service.DownloadRequests);

            // An apply takes its package from the download host, and the next scan still names that host.
            ExtendedUpdatesApplyResult applied = _Service.Run<ExtendedUpdatesApplyResult>(update => update.ApplyUpdates(
                UpdateServiceFixture.Client, scan.PdkUpdates.Where(item => item.ReleaseId == "DOCK110").ToList(), false, null, null, null, false, extendedResults: true));
            // DOCK110 succeeds only because PublishOnlineCatalog wrote the real package hash into
            // the system catalog.
            Assert.Equal(ExtensibleApplyResultCode.Success, Assert.Single(applied.UpdateComponentApplyResultList).Code);
            Assert.Contains("/packages/DOCK110.exe", _Service.DownloadRequests);
            ExtendedApplicableUpdatesData again = _Service.Run<ExtendedApplicableUpdatesData>(update =>
                update.GetApplicableUpdatesData(UpdateServiceFixture.Client, null, null, null, null, extendedResults: true));
            Assert.Equal(ExtendedApplicableUpdatesData.ScanReturnCodes.Success, again.GetReturnCode());
            // Every offered update must point at the fixture's host, even though the catalog names
            // another base location.
            Assert.All(again.PdkUpdates, item => Assert.Equal(_Service.DownloadHost, item.DownloadUri.Authority));
        }

        /// <summary>Serves an ISV catalog of TestData as the download host's ISV catalog, with its package.</summary>
        private void ServeIsvCatalog(string testData, string package)
        {
            // ISV catalogs go under catalog/ in the download folder and their packages under isv/,
            // which are the paths the host serves.
            string folder = Path.Combine(_Service.DownloadFolder, "catalog");
            Directory.CreateDirectory(folder);
            Directory.CreateDirectory(Path.Combine(_Service.DownloadFolder, "isv"));
            // File.Copy without overwrite throws if the target exists, so each package name can be
            // served only once per fixture.
            File.Copy(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "UpdatePackage.exe"), Path.Combine(_Service.DownloadFolder, "isv", package));
            // The catalog is always written as ISVCatalogPC.xml, whatever the test data file is
            // called, with {HOST} set to the download host and {SIZE} and {HASH} set to the update
            // package's values.
            File.WriteAllText(Path.Combine(folder, "ISVCatalogPC.xml"), _Service.FillIn(File.ReadAllText(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "TestData", testData))
                .Replace("{HOST}", _Service.DownloadHost)));
            // This CAB is packed unsigned, unlike the online catalogs.
            _Service.MakeCab(Path.Combine(folder, "ISVCatalogPC.cab"), folder, false, "ISVCatalogPC.xml");
        }

        /// <summary>
        /// Puts the index and the system catalog (the test catalog), signed, on the download host; the system catalog names
        /// the vendor's host, as the online one does, and the dock firmware with its package's hash.
        /// </summary>
        private void PublishOnlineCatalog()
        {
            string source = Path.Combine(_Service.DownloadFolder, "source");
            Directory.CreateDirectory(source);
            Directory.CreateDirectory(Path.Combine(_Service.DownloadFolder, "packages"));
            // Overwriting copies let more than one test on the same fixture call this helper.
            File.Copy(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "UpdatePackage.exe"), Path.Combine(_Service.DownloadFolder, "packages", "DOCK110.exe"), true);
            File.Copy(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "TestData", "CatalogIndexPC.xml"), Path.Combine(source, "CatalogIndexPC.xml"), true);
            // The system catalog is the local test catalog rewritten from a FILE base location to
            // an HTTP one, with the package's hash filled in through FillIn.
            File.WriteAllText(Path.Combine(source, "CatalogPC_0A2B.xml"), _Service.CatalogText
                .Replace("baseLocation=\"\" baseLocationAccessProtocols=\"FILE\"", "baseLocation=\"downloads.vendor.example\" baseLocationAccessProtocols=\"HTTP\"")
                .Replace(new string('0', 64), _Service.FillIn("{HASH}")));
            // Both CABs are signed, with the index placed under catalog/ and the system catalog
            // under FOLDER01/, the paths the online scan is expected to request.
            _Service.MakeCab(Path.Combine(_Service.DownloadFolder, "catalog", "CatalogIndexPC.cab"), source, true, "CatalogIndexPC.xml");
            _Service.MakeCab(Path.Combine(_Service.DownloadFolder, "FOLDER01", "CatalogPC_0A2B.cab"), source, true, "CatalogPC_0A2B.xml");
        }
    }
}
