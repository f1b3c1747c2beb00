using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Torritix.RALTARIO.CLI.Tests
{
    /// <summary>
    /// /scan and /configure against the running service with the Update module, the test catalog and the stand-in machine.
    /// The classes against a service run one after the other (each with a service of its own), not in parallel.
    /// </summary>
    [Collection("Service")]
    public sealed class ServiceScanTests : IClassFixture<CliServiceFixture>
    {
        private readonly CliServiceFixture _Service;

        public ServiceScanTests(CliServiceFixture service)
        {
            this._Service = service;
        }

        [Fact]
        public void Scan_lists_the_applicable_updates_and_writes_the_report()
        {
            // The report folder is under the fixture root, so it is deleted with the service's
            // files.
            string reportFolder = Path.Combine(this._Service.Cli.RootPath, "report");

            var result = this._Service.Cli.Run("/scan", "-catalogLocation=" + this._Service.CatalogFile, "-report=" + reportFolder);

            // The output is used as the failure message, so a failed scan shows what the CLI
            // printed.
            Assert.True(result.ExitCode == 0, result.Output);
            Assert.Contains("[1] BIOS113, Vantor 5420 System BIOS, 1.13.0", result.Output);
            Assert.Contains("[2] WIFI22250, Intel Wi-Fi 6E AX211 Driver, 22.250.0.1", result.Output);
            var report = XDocument.Load(Path.Combine(reportFolder, "ApplicableUpdates.xml"));
            // The report must list the releases in this order, matching the numbered console
            // lines.
            Assert.Equal(new[] { "BIOS113", "WIFI22250" }, report.Root.Elements("update").Select(update => (string)update.Element("release")));
        }

        [Fact]
        public void Configured_filter_is_applied_by_the_next_scan()
        {
            // The filter is stored in the service settings that this class's tests share, so
            // finally restores the defaults, whether or not the asserts pass, to keep the other
            // scan test from seeing it.
            try
            {
                // The driver type keeps the Wi-Fi driver, and the BIOS is filtered out by its
                // type.
                Assert.Equal(0, this._Service.Cli.Run("/configure", "-updateType=driver", "-updateSeverity=recommended").ExitCode);

                var result = this._Service.Cli.Run("/scan", "-catalogLocation=" + this._Service.CatalogFile);

                Assert.True(result.ExitCode == 0, result.Output);
                Assert.Contains("WIFI22250", result.Output);
                Assert.DoesNotContain("BIOS113", result.Output);
            }
            finally
            {
                this._Service.Cli.Run("/configure", "-restoreDefaults");
            }
        }
    }

    /// <summary>
    /// /applyUpdates and /driverInstall against the running service: install on the stand-in machine.
    /// </summary>
    [Collection("Service")]
    public sealed class ServiceApplyTests : IClassFixture<CliServiceFixture>
    {
        /// <summary>
        /// This is the CLI's reboot exit code. The BIOS package itself exits with 2 (reboot
        /// required), and the CLI turns that into 1.
        /// </summary>
        private const int RebootRequired = 1;

        private readonly CliServiceFixture _Service;

        public ServiceApplyTests(CliServiceFixture service)
        {
            this._Service = service;
        }

        [Fact]
        public void ApplyUpdates_installs_the_updates_and_returns_the_reboot_code()
        {
            // Without the BIOS password the BIOS package refuses to install.
            var refused = this._Service.Cli.Run("/applyUpdates", "-catalogLocation=" + this._Service.CatalogFile, "-updateType=bios");
            Assert.Contains("BIOS Update failed due to incorrect BIOS Password. Please provide correct BIOS Password and retry.", refused.Output);
            // The package exits with 7 without touching the machine, so the BIOS stays at its old
            // version.
            Assert.Equal("1.12.0", this._Service.Version("159"));

            string passwordFolder = Path.Combine(this._Service.Cli.RootPath, "password");
            // This generated password is the one the BIOS package in the machine copy requires.
            Assert.Equal(0, this._Service.Cli.Run("/generateEncryptedPassword", "-encryptionKey=Secret12", "-password=bios", "-outputPath=" + passwordFolder).ExitCode);

            var result = this._Service.Cli.Run("/applyUpdates", "-catalogLocation=" + this._Service.CatalogFile,
                "-encryptedPasswordFile=" + Path.Combine(passwordFolder, "EncryptedPasswordFile.txt"), "-encryptionKey=Secret12");

            // The -updateType filter is absent here, unlike in the refused run, so both the BIOS
            // and the Wi-Fi package are applied. The BIOS package's reboot request decides the
            // exit code.
            Assert.True(result.ExitCode == RebootRequired, result.Output);
            Assert.Contains("2 of 2 update(s) successfully installed.", result.Output);
            Assert.Contains("The system has been updated and requires a reboot to complete the process.", result.Output);
            Assert.Equal("1.13.0", this._Service.Version("159"));
            Assert.Equal("22.250.0.1", this._Service.Version("25393"));
        }

        [Fact]
        public void DriverInstall_installs_the_driver_library()
        {
            // The CAB holds a touchpad INF of a version above the device's 1.0.0.1. It is signed
            // with the test key, so the service accepts it.
            string library = this._Service.MakeDriverLibrary("1.2.0.0");

            var result = this._Service.Cli.Run("/driverInstall", "-driverLibraryLocation=" + library);

            Assert.True(result.ExitCode == 0, result.Output);
            Assert.Contains("1 of 1 successfully installed.", result.Output);
            // No catalog package targets component 40010, so only the driver library install can
            // produce this version.
            Assert.Equal("1.2.0.0", this._Service.Version("40010"));
        }
    }

    /// <summary>
    /// The service started after /configure -biosPassword stored the BIOS password.
    /// </summary>
    public sealed class StoredBiosPasswordFixture : CliServiceFixture
    {
        /// <summary>
        /// The base constructor runs this /configure before the service starts, so the service has
        /// the password stored from its first request on.
        /// </summary>
        public StoredBiosPasswordFixture()
            : base("/configure", "-biosPassword=bios")
        {
        }
    }

    /// <summary>
    /// /applyUpdates without a password on the command line: the BIOS installer gets the stored password.
    /// </summary>
    [Collection("Service")]
    public sealed class ServiceStoredBiosPasswordTests : IClassFixture<StoredBiosPasswordFixture>
    {
        private readonly StoredBiosPasswordFixture _Service;

        public ServiceStoredBiosPasswordTests(StoredBiosPasswordFixture service)
        {
            this._Service = service;
        }

        [Fact]
        public void ApplyUpdates_installs_the_BIOS_with_the_configured_password()
        {
            var result = this._Service.Cli.Run("/applyUpdates", "-catalogLocation=" + this._Service.CatalogFile, "-updateType=bios");

            // Exit code 1 is the CLI's reboot code and not a failure: the BIOS installed with the
            // stored password and asked for a reboot.
            Assert.True(result.ExitCode == 1, result.Output);
            Assert.Equal("1.13.0", this._Service.Version("159"));
        }
    }
}
