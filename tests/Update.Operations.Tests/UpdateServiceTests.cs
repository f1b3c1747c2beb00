using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using Torritix.Obviria.Update;
using Xunit;

namespace Torritix.Obviria.Update.Operations.Tests
{
    /// <summary>
    /// The update service's jobs as a client reaches them in the running service: scan, apply, history.
    /// </summary>
    public sealed class UpdateServiceTests : IClassFixture<UpdateServiceFixture>
    {
        /// <summary>
        /// xUnit builds this fixture once for the class, so installed versions, the history and the
        /// download folder carry over from one test here to the next.
        /// </summary>
        private readonly UpdateServiceFixture _Service;

        public UpdateServiceTests(UpdateServiceFixture service)
        {
            _Service = service;
        }

        private Uri Catalog => new Uri(_Service.CatalogFile);

        /// <summary>
        /// The nulls are passed as they are; extendedResults: true makes the service return the
        /// extended data that the cast expects.
        /// </summary>
        private ExtendedApplicableUpdatesData Scan(Uri catalog) =>
            _Service.Run<ExtendedApplicableUpdatesData>(update =>
                update.GetApplicableUpdatesData(UpdateServiceFixture.Client, null, null, catalog, null, extendedResults: true));

        /// <summary>The update history as the GUI reads it with LogEntryReader: every named value of an entry.</summary>
        private static List<Torritix.GUI.Core.Extensions.LogEntry> History()
        {
            // The channel comes from the service shell's pool, not from the fixture; the using
            // closes it after the history is read.
            using (Torritix.Obviria.ServiceShell.Core.ServiceFactoryPool.Get("Update.Principal").Create<IUpdate>(out var update))
            {
                // The GUI's own LogEntryReader reads the history here, so a change to the history
                // format fails this test just as it would break the GUI.
                return Torritix.RALTARIO.ViewModels.Extensions.LogEntryReader.Read(update.GetUpdateHistory(UpdateServiceFixture.Client));
            }
        }

        [Fact]
        public void Scan_then_apply_installs_the_applicable_updates_and_records_them()
        {
            // The scan: the updates for this system that are newer than what is installed.
            ExtendedApplicableUpdatesData scan = Scan(Catalog);
            Assert.Equal(ExtendedApplicableUpdatesData.ScanReturnCodes.Success, scan.GetReturnCode());
            // Sorted, so the check does not depend on the order in which the service lists the
            // updates.
            Assert.Equal(new[] { "AUDIO9500", "BIOS113", "DOCK110", "WIFI22250" }, scan.PdkUpdates.Select(item => item.ReleaseId).OrderBy(id => id));

            // The apply: the packages run; the failing one and the one whose hash does not match leave their component as it was.
            ExtendedUpdatesApplyResult applied = _Service.Run<ExtendedUpdatesApplyResult>(update =>
                update.ApplyUpdates(UpdateServiceFixture.Client, scan.PdkUpdates, false, null, Catalog, null, false, extendedResults: true));
            // ToDictionary throws on a repeated release ID, so a package reported twice fails the
            // test too.
            Dictionary<string, ExtensibleApplyResultCode> codes = applied.UpdateComponentApplyResultList.ToDictionary(item => item.UpdateComponent.ReleaseId, item => item.Code);
            Assert.Equal(ExtensibleApplyResultCode.Success, codes["BIOS113"]);
            Assert.Equal(ExtensibleApplyResultCode.Success, codes["WIFI22250"]);
            Assert.Equal(ExtensibleApplyResultCode.Failed, codes["AUDIO9500"]);
            Assert.Equal(ExtensibleApplyResultCode.DownloadUpdateHash, codes["DOCK110"]);
            Assert.Equal("1.13.0", _Service.Version("159"));
            Assert.Equal("22.250.0.1", _Service.Version("25393"));
            Assert.Equal("6.0.9414.1", _Service.Version("26841"));
            Assert.Equal("1.0.9", _Service.Version("31415"));
            // The package whose hash did not match leaves no line in the machine file, so it never
            // ran.
            Assert.DoesNotContain(File.ReadAllText(_Service.MachinePath), "DOCK110.exe: component");

            // A new scan no longer offers what was installed; the history lists the installs with their results.
            Assert.Equal(new[] { "AUDIO9500", "DOCK110" }, Scan(Catalog).PdkUpdates.Select(item => item.ReleaseId).OrderBy(id => id));
            List<Torritix.GUI.Core.Extensions.LogEntry> history = History();

            // Every history entry needs ReleaseID and Status, including entries that other tests
            // in this class add, and no release may appear twice; otherwise this line throws.
            Dictionary<string, string> statuses = history.ToDictionary(entry => entry.Data["ReleaseID"], entry => entry.Data["Status"]);
            Assert.Equal("1.13.0", history.Single(entry => entry.Data["ReleaseID"] == "BIOS113").Data["VendorVersion"]);
            Assert.Equal("Success", statuses["BIOS113"]);
            Assert.Equal("Success", statuses["WIFI22250"]);
            Assert.Equal("Failed", statuses["AUDIO9500"]);
            // Update results are recorded by their result code's name ("Success"); the driver
            // restore below records "Successful" instead.
            Assert.Equal("DownloadUpdateHash", statuses["DOCK110"]);
        }

        [Fact]
        public void Driver_restore_installs_the_drivers_of_a_signed_library_for_this_system()
        {
            // The library given as an http URL: pass 1 downloads it and logs the download.
            string library = _Service.MakeDriverLibrary("0A2B", "1.2.0.0", signed: true);
            // The download host serves the fixture's download folder, so the URL below names the
            // library by its file name only.
            File.Copy(library, Path.Combine(_Service.DownloadFolder, Path.GetFileName(library)));

            DriverRestoreApplyResult restored = _Service.Run<DriverRestoreApplyResult>(update =>
                update.ApplyDriverRestore(UpdateServiceFixture.Client, false, null, new Uri($"http://{_Service.DownloadHost}/{Path.GetFileName(library)}")));

            // Exactly one driver is expected; Assert.Single also fails if the refresh is reported
            // as an updated driver.
            DriverInstallResult touchpad = Assert.Single(restored.UpdatedDriverList);
            Assert.Equal("Torritix Touchpad", touchpad.DeviceDescription);
            Assert.True(touchpad.IsInstalled);
            Assert.False(touchpad.IsRebootRequired);
            Assert.False(restored.IsRebootRequired);
            Assert.Equal("1.2.0.0", _Service.Version("40010"));

            // The history lists the driver as the GUI's history view reads it; the library's download and the refresh
            // of all drivers stay out.
            List<Torritix.GUI.Core.Extensions.LogEntry> history = History();

            // The GUI's history view needs Name on every entry, not only on the driver restore's.
            Assert.All(history, entry => Assert.Contains("Name", entry.Data.Keys));
            // TryGetValue, because entries that are not from a driver restore may have no Process
            // value.
            var restoredDriver = Assert.Single(history, entry =>
                entry.Data.TryGetValue("Process", out string process) && process == Torritix.GUI.Core.Constants.LogDataProcess.AdvDrvRestore.ToString());
            Assert.Equal(new[] { "TPAD1200", "Torritix Touchpad", "1.2.0.0", "Driver", "Successful" },
                new[] { "ReleaseID", "Name", "VendorVersion", "UpdateType", "Status" }.Select(name => restoredDriver.Data[name]));
        }

        [Theory]
        [InlineData("0B3C", true, "made for system 0B3C")]
        [InlineData("0A2B", false, "not signed")]
        public void Driver_restore_refuses_a_library_for_another_system_or_unsigned(string systemId, bool signed, string error)
        {
            // Given as a local file URI, so the refusal here cannot come from the download.
            string library = _Service.MakeDriverLibrary(systemId, "9.9.0.0", signed);

            // The refusal reaches the client as a WCF fault that carries the service's exception
            // detail.
            var fault = Assert.Throws<FaultException<ExceptionDetail>>(() => _Service.Run<DriverRestoreApplyResult>(update =>
                update.ApplyDriverRestore(UpdateServiceFixture.Client, false, null, new Uri(library))));

            // Contains, not Equal: the message may hold more than the reason.
            Assert.Contains(error, fault.Detail.Message);
            Assert.NotEqual("9.9.0.0", _Service.Version("40010"));
        }
    }
}
