using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Security;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Serialize.Linq.Extensions;
using Serialize.Linq.Nodes;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Configuration.Provider;
using Torritix.Obviria.FrameworkCore.Utility;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Obviria.Update;
using Torritix.Obviria.UserSettings.Configuration;
using Torritix.Obviria.Update.Operations.Domain;
using Torritix.Obviria.Update.Operations.Domain.LegacyRALTARIO.Common;
using Torritix.Obviria.Update.Operations.Domain.Models;
using Torritix.Obviria.UpdateClient;
using Torritix.Tests;
using Xunit;

namespace Torritix.Obviria.Update.Principal.Tests.Domain
{
    /// <summary>
    /// A temporary service data folder and a copy of the stand-in machine, named by the environment variables that
    /// the service's paths and the stand-ins read (the inventory collector is a child process and inherits them).
    /// </summary>
    public sealed class DomainFixture : IDisposable
    {
        public DomainFixture()
        {
            // A space in the path, as in many Windows folders: the inventory collector gets its output path quoted.
            Root = Path.Combine(Path.GetTempPath(), "update domain-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
            MachinePath = Path.Combine(Root, "machine.xml");
            // File.Copy without overwrite would throw on an existing file, but the folder was
            // created empty just above.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "machine.xml"), MachinePath);

            // A DCH device (matched by its hardware ID) besides the stand-in machine's legacy devices.
            var machine = XDocument.Load(MachinePath);
            // Requires a Devices element in machine.xml, or this line throws. The change goes only
            // to the copy at MachinePath; the file in the output folder stays as it is.
            machine.Root.Element("Devices").Add(new XElement("Device", new XAttribute("componentID", "40001"), new XAttribute("componentType", "DRVR"),
                new XAttribute("display", "Integrated Webcam"), new XAttribute("version", "2.0.1.0"), new XAttribute("hardwareID", @"USB\VID_0BDA&PID_5634")));
            machine.Save(MachinePath);
            // Every scan that uses CatalogPath takes this folder as its base location, so
            // BIOS113.exe resolves to Root/catalog/packages/BIOS113.exe, as the first test
            // asserts.
            CatalogPath = Path.Combine(Root, "catalog", "Catalog.xml");
            Directory.CreateDirectory(Path.GetDirectoryName(CatalogPath));
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Domain", "TestData", "Catalog.xml"), CatalogPath);

            // Set before any scan and before the collector is started, because the child process
            // gets its environment from these values.
            Environment.SetEnvironmentVariable("TORRITIX_DATA_PATH", Path.Combine(Root, "data"));
            Environment.SetEnvironmentVariable("TORRITIX_MACHINE", MachinePath);

            // The settings as the service configures them, on a registry of their own (Mono's lives in a folder); the
            // tools (the inventory collector) installed in a folder of their own, as ServiceCfg.InstallPath names it.
            if (Type.GetType("Mono.Runtime") != null && Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH") == null)
            {
                Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "registry"));
            }

            // expand.exe (the stand-in) is found on the PATH, as Windows finds it in System32.
            ToolsPath = Path.Combine(Root, "tools");
            Directory.CreateDirectory(ToolsPath);
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "expand.exe"), Path.Combine(ToolsPath, "expand.exe"));
            if (Type.GetType("Mono.Runtime") != null)
            {
                // WaitForExit makes sure the permission is set before a scan can start the tool.
                System.Diagnostics.Process.Start("chmod", "+x \"" + Path.Combine(ToolsPath, "expand.exe") + "\"").WaitForExit();
            }

            // Prepended, so this copy is found before any other expand.exe on the PATH.
            Environment.SetEnvironmentVariable("PATH", ToolsPath + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));

            InstallPath = Path.Combine(Root, "install");
            Directory.CreateDirectory(InstallPath);
            InstallCollector(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "InvColPC.exe"));
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Torritix.Stubs.Machine.dll"), Path.Combine(InstallPath, "Torritix.Stubs.Machine.dll"));
            // The configured location begins with "HKLM\", and Registry.SetValue needs the full
            // hive name, so the prefix is swapped; for example "HKLM\X" becomes
            // "HKEY_LOCAL_MACHINE\X".
            Microsoft.Win32.Registry.SetValue(@"HKEY_LOCAL_MACHINE\" + ServiceCfg.REGISTRY_STORAGE_CFG_LOCATION.Substring("HKLM\\".Length), "InstallPath", InstallPath);
            // The download host is a local HTTP server (the online catalog test sets its address).
            Microsoft.Win32.Registry.SetValue(@"HKEY_LOCAL_MACHINE\" + ServiceCfg.REGISTRY_STORAGE_CFG_LOCATION.Substring("HKLM\\".Length), "DownloadProtocol", "HTTP");

            // Configuration is set up only after the registry values are written, so the settings
            // providers can find InstallPath and DownloadProtocol.
            ConfigureConfiguration.Default();
            ConfigManager.Configure(typeof(Settings), new CacheProvider(SettingsStorage.SettingsRegistryStorage));
            ConfigManager.Configure(typeof(MiscSettings), new FirstReadLastWriteSelector(SettingsStorage.SettingsRegistryStorage));
        }

        public string Root { get; }

        public string MachinePath { get; }

        public string CatalogPath { get; }

        public string InstallPath { get; }

        public string ToolsPath { get; }

        /// <summary>
        /// Computed on each read from InstallPath, so it always names the collector that the
        /// service runs.
        /// </summary>
        public string CollectorPath => Path.Combine(InstallPath, "InvColPC.exe");

        /// <summary>
        /// Overwrites the existing file, which lets a test swap in a different collector and
        /// restore the real one afterwards.
        /// </summary>
        public void InstallCollector(string sourcePath)
        {
            File.Copy(sourcePath, CollectorPath, true);
        }

        public void Dispose()
        {
            // Only an IOException is swallowed, for example a file still in use; the folder is
            // then left behind. Any other exception propagates. The environment variables are not
            // reset here.
            try
            {
                Directory.Delete(Root, true);
            }
            catch (IOException)
            {
            }
        }
    }

    /// <summary>
    /// The applicability scan through the domain in the order the service's scan joins it: system ID (WMI on the
    /// stand-in machine), catalog (given as the custom catalog location), collector check, inventory (the stand-in
    /// collector), analysis, mapping to the contract's update packages, the client's filter; and the download of a
    /// package through a proxy.
    /// </summary>
    public class DomainScanTests : IClassFixture<DomainFixture>
    {
        /// <summary>
        /// The caller name passed to each domain call.
        /// </summary>
        private const string AppName = "DomainTests";

        private readonly DomainFixture _Fixture;

        public DomainScanTests(DomainFixture fixture)
        {
            _Fixture = fixture;
        }

        /// <summary>
        /// The steps run in a fixed order: system ID, catalog, collector update, inventory,
        /// analysis, mapping, then the filter. A null catalog returns early; results then carries
        /// only the return code from the catalog step, and PdkUpdates may still be null. A null
        /// filter passes a null expression node to ApplyFilter. An empty location with
        /// isDefaultSourceLocation set to true selects the online source.
        /// </summary>
        internal static ExtendedApplicableUpdatesData Scan(string catalogLocation, Expression<Predicate<SoftwareComponentFilter>> filter = null, bool isDefaultSourceLocation = false)
        {
            var results = new ExtendedApplicableUpdatesData();
            var cancellationToken = CancellationToken.None;

            // The system ID is read first because the catalog step picks the catalog that covers
            // it.
            string systemId = InventoryDomain.GetSystemId();
            // The out value describes the catalog's inventory collector and is used by the next
            // step.
            var catalog = CatalogDomain.GetSystemCatalogInfo(results, AppName, null, cancellationToken, catalogLocation, isDefaultSourceLocation, systemId, out PdkCatalog inventoryComponent);
            if (catalog == null)
            {
                return results;
            }

            // Runs before the inventory is read, so a newer collector offered by the catalog is
            // the one that produces the inventory.
            InventoryDomain.UpdateInventoryCollectorFromCatalog(AppName, null, cancellationToken, inventoryComponent);
            string inventoryFile = InventoryDomain.GetLatestInventoryXmlFile(AppName, cancellationToken);
            // Greenlist and Blocklist are set, but the precedence path is empty and no IDs are
            // ignored. Results is the same object, so analysis errors are reported where
            // GetReturnCode reads them.
            var config = new LegacyRaltarioConfig
            {
                InventoryFilePath = inventoryFile,
                PdkCatalogFilePath = catalog.LocalCatalogPath,
                SelectedCatalog = catalog,
                BaseLocationUri = CatalogDomain.ComputeBaseLocationURI(catalog),
                PrecedenceFlags = PrecedenceFlags.Greenlist | PrecedenceFlags.Blocklist,
                PrecedenceCatalogFilePath = string.Empty,
                IgnoredComponentIds = new List<string>(),
                Results = results,
            };

            var updates = Applicability.MapToTorritixUpdateComponentInfos(Applicability.GetPdkUpdates(config), config.BaseLocationUri, config);
            // The predicate is turned into a serialized expression node, which is the form
            // ApplyFilter accepts.
            results.PdkUpdates = Applicability.ApplyFilter(updates, filter?.ToExpressionNode());
            return results;
        }

        [Fact]
        public void Scan_OffersTheNewerUpdatesForThisSystemsDevicesOnly()
        {
            var results = Scan(_Fixture.CatalogPath);

            Assert.Equal(ExtendedApplicableUpdatesData.ScanReturnCodes.Success, results.GetReturnCode());
            Assert.Equal(new[] { "BIOS113", "CAM2100", "WIFI22250" }, results.PdkUpdates.Select(update => update.ReleaseId).OrderBy(id => id));
            var bios = results.PdkUpdates.Single(update => update.ReleaseId == "BIOS113");
            // The expected URI is the catalog's folder plus "packages", so a local catalog's base
            // location is the folder that holds it.
            Assert.Equal(new Uri(Path.Combine(Path.GetDirectoryName(_Fixture.CatalogPath), "packages", "BIOS113.exe")), bios.DownloadUri);
        }

        [Fact]
        public void Scan_WithATypeFilter_OffersOnlyThatType()
        {
            // The driver filter drops BIOS113 and leaves the two driver updates.
            var results = Scan(_Fixture.CatalogPath, Filters.DriverComponentType);

            Assert.Equal(new[] { "CAM2100", "WIFI22250" }, results.PdkUpdates.Select(update => update.ReleaseId).OrderBy(id => id));
        }

        [Fact]
        public void Scan_AfterAFailedInstall_NoLongerOffersThatUpdate()
        {
            // The false flag records a failed install. The entry goes to the ignore list file, and
            // the scan then leaves WIFI22250 out.
            IgnoreList.RememberInstalledUpdate("WIFI22250", false, DateTime.Now);
            try
            {
                var results = Scan(_Fixture.CatalogPath);

                Assert.Equal(new[] { "BIOS113", "CAM2100" }, results.PdkUpdates.Select(update => update.ReleaseId).OrderBy(id => id));
            }
            finally
            {
                // Deleting the file restores the full list of three updates for the other tests
                // that share the fixture.
                File.Delete(IgnoreList.FilePathName);
            }
        }

        /// <summary>
        /// The cases are: signed with the right hash, installed; signed with the wrong hash, not
        /// installed; unsigned with the right hash, not installed.
        /// </summary>
        [Theory]
        [InlineData(true, true, true)]
        [InlineData(true, false, false)]
        [InlineData(false, true, false)]
        public void Scan_WithANewerCollectorInTheCatalog_InstallsItOnlyWhenHashAndSignatureHold(bool isSigned, bool isHashRight, bool isInstalled)
        {
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            string catalogFolder = Path.Combine(_Fixture.Root, "collector-catalog");
            string offered = Path.Combine(catalogFolder, "tools", "InvColPC.exe");
            Directory.CreateDirectory(Path.GetDirectoryName(offered));
            // For the unsigned case the stubs DLL is copied under the collector's file name.
            File.Copy(Path.Combine(bin, isSigned ? "InvColPC.exe" : "Torritix.Stubs.Machine.dll"), offered, true);
            string hash;
            // For the wrong-hash case, the hash is taken from an unrelated file. BitConverter
            // gives text like "AB-01", and removing the dashes makes it "AB01".
            using (var sha256 = System.Security.Cryptography.SHA256.Create())
            using (var stream = File.OpenRead(isHashRight ? offered : Path.Combine(bin, "xunit.core.dll")))
            {
                hash = BitConverter.ToString(sha256.ComputeHash(stream)).Replace("-", string.Empty);
            }

            var catalog = XDocument.Load(_Fixture.CatalogPath);
            XNamespace ns = catalog.Root.Name.Namespace;
            // Added in the catalog's own namespace so it is found like the other elements. The
            // path is relative to catalogFolder, which is where the catalog is saved, and the size
            // is the real length of the offered file.
            catalog.Root.AddFirst(new XElement(ns + "InventoryComponent",
                new XAttribute("inventoryCollectorType", "COMPACT"), new XAttribute("vendorVersion", "9.0.0.0"),
                new XAttribute("path", "tools/InvColPC.exe"), new XAttribute("size", new FileInfo(offered).Length),
                new XElement(ns + "Cryptography", new XElement(ns + "Hash", new XAttribute("algorithm", "SHA256"), hash))));
            string catalogPath = Path.Combine(catalogFolder, "Catalog.xml");
            catalog.Save(catalogPath);

            // An unrelated file is installed first, so the installed file can match the offered
            // one only if the scan installs it.
            File.Copy(Path.Combine(bin, "xunit.assert.dll"), _Fixture.CollectorPath, true);
            try
            {
                // The scan's result is ignored; only the installed collector file is checked.
                Scan(catalogPath);

                Assert.Equal(isInstalled, File.ReadAllBytes(_Fixture.CollectorPath).SequenceEqual(File.ReadAllBytes(offered)));
            }
            finally
            {
                // The real collector is put back even when the assertion fails.
                _Fixture.InstallCollector(Path.Combine(bin, "InvColPC.exe"));
            }
        }

        // The signed online catalog: Update.Operations.Tests, through the service.
        [Fact]
        public void Scan_OfTheOnlineCatalog_RefusesAnUnsignedSystemCatalogFromTheDownloadHost()
        {
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            // The folder the downloaded cabinet files go to; it is created in case it does not
            // exist yet.
            string temp = FilePathUtility.TempPath;
            Directory.CreateDirectory(temp);

            // The location is a static field, so it is saved here and restored in finally.
            string oldLocation = RemoteFile.baseDownloadLocation;
            // The host serves the index cabinet and an unsigned system catalog; for any other path
            // the callback returns null.
            using (var host = new HttpHost(path =>
                path == "/catalog/CatalogIndexPC.cab" ? File.ReadAllBytes(Path.Combine(bin, "Domain", "Online", "CatalogIndexPC.cab")) :
                path == "/FOLDER01/CatalogPC_0A2B.cab" ? File.ReadAllBytes(Path.Combine(bin, "Domain", "Online", "CatalogPC_0A2B.unsigned.cab")) : null))
            {
                // The host's authority replaces the host part of the download URLs.
                RemoteFile.baseDownloadLocation = host.Authority;
                try
                {
                    var results = Scan(string.Empty, isDefaultSourceLocation: true);

                    Assert.Equal(ExtendedApplicableUpdatesData.ScanReturnCodes.NoAvailableCatalog, results.GetReturnCode());
                    // PdkUpdates can be null because Scan returns before setting it.
                    Assert.Equal(0, results.PdkUpdates?.Count ?? 0);
                    // The system catalog was fetched, so it is refused after the download and not
                    // for lack of a download.
                    Assert.Contains(host.Requests, request => request.Method == "GET" && request.Path == "/FOLDER01/CatalogPC_0A2B.cab");
                }
                finally
                {
                    RemoteFile.baseDownloadLocation = oldLocation;
                    // File.Delete does not throw for a missing file, so the loop also works when
                    // only some of the files were written.
                    foreach (string file in new[] { "CatalogIndexPC.cab", "CatalogIndexPC.xml", "CatalogPC_0A2B.cab", "CatalogPC_0A2B.xml" })
                    {
                        File.Delete(Path.Combine(temp, file));
                    }
                }
            }
        }

        [Theory]
        [InlineData(null, null)]
        [InlineData("updater", "proxy pw")]
        public void Download_GoesThroughTheProxy_WithItsCredentials(string userName, string password)
        {
            byte[] package = Encoding.ASCII.GetBytes("stand-in package");
            string local = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "BIOS113.exe");
            var secure = new SecureString();
            // A null password gives an empty SecureString.
            foreach (char c in password ?? string.Empty)
            {
                secure.AppendChar(c);
            }

            using (var host = new HttpHost(path => path == "/FOLDER01/BIOS113.exe" ? package : null))
            using (var proxy = new DownloadProxy(host.Authority, userName == null ? null : userName + ":" + password))
            {
                // With no user name, the proxy info carries no credential. Otherwise the password
                // goes in encrypted and the domain is empty.
                var proxyInfo = new ProxyInfo
                {
                    Address = proxy.Address,
                    Credential = userName == null ? null : new ProxyCredential { UserName = userName, EncryptedCredential = Settings.EncyptSecureString(secure), Domain = string.Empty },
                };

                // WebProxy never proxies 127.0.0.1: the package's host is a name that only the proxy resolves.
                Assert.True(RemoteFile.Download("ProxyTests", new Uri("http://packages.test/FOLDER01/BIOS113.exe"), local, proxyInfo));
            }

            // The bytes on disk are the host's package, which only the proxy could have fetched.
            Assert.Equal(package, File.ReadAllBytes(local));
        }

        [Fact]
        public void Scan_OfAMissingCatalogFile_GivesTheScanErrorCode()
        {
            // This path is in the existing catalog folder, but no file is ever created there.
            string missing = Path.Combine(_Fixture.Root, "catalog", "Missing.xml");

            var results = Scan(missing);

            Assert.Equal(ExtendedApplicableUpdatesData.ScanReturnCodes.ScanSystemNotSupportedByAvailableCatalogs, results.GetReturnCode());
            // The missing path is also listed among the failed catalogs.
            Assert.Contains(missing, results.FailedCatalogs);
        }
    }
}
