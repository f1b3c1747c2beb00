using System;
using System.IO;
using System.Linq;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Obviria.ServiceShell.Core;
using Torritix.Obviria.Update;
using Torritix.Stubs.Machine;
using Torritix.Tests;
using Xunit;

namespace Torritix.Obviria.Plugins.Tests
{
    /// <summary>
    /// The global update plugins as the running service loads them: the signed test plugin in the module's Plugins
    /// folder offers an update that the scan reports.
    /// </summary>
    public sealed class PluginServiceTests : IClassFixture<PluginServiceTests.PluginServiceFixture>
    {
        private static readonly ApplicationInfo Client = new ApplicationInfo("Torritix Command | Update Plugin Tests", "1.0");

        private readonly PluginServiceFixture _Service;

        public PluginServiceTests(PluginServiceFixture service)
        {
            _Service = service;
        }

        [Fact]
        public void The_scan_reports_the_update_of_the_signed_plugin_and_none_of_the_tampered_copy_and_the_plugin_installs_it()
        {
            Assert.True(
                PluginServiceFixture.WaitFor(() => _Service.ReadLog().Contains("Plugin 'Torritix Test Plugin' [3d6b9c20-5e41-4a8f-b7d2-91c0e4f6a835] loaded"), TimeSpan.FromSeconds(60)),
                "The plugin did not load:\n" + _Service.ReadLog());

            ExtendedApplicableUpdatesData scan;
            using (ServiceFactoryPool.Get("Update.Principal").Create<IUpdate>(out var update))
            {
                Guid operationId = update.GetApplicableUpdatesData(Client, null, null, new Uri(_Service.CatalogFile), null, extendedResults: true);
                Assert.True(PluginServiceFixture.WaitFor(() => update.GetOperationProgress(operationId).IsCompleted, TimeSpan.FromMinutes(2)), _Service.ReadLog());
                scan = (ExtendedApplicableUpdatesData)update.GetOperationResult(operationId);
            }

            Assert.Equal(ExtendedApplicableUpdatesData.ScanReturnCodes.Success, scan.GetReturnCode());
            TorritixUpdatePackageInfo pluginUpdate = Assert.Single(scan.PdkUpdates, item => item.PluginId.HasValue);
            Assert.Equal(new Guid("3d6b9c20-5e41-4a8f-b7d2-91c0e4f6a835"), pluginUpdate.PluginId.Value);
            Assert.Equal("PLUGIN200", pluginUpdate.ReleaseId);
            Assert.Equal("2.0.0.1", pluginUpdate.VendorVersion);
            Assert.Contains(scan.PdkUpdates, item => !item.PluginId.HasValue);
            Assert.Contains("Torritix.TestPlugin.Tampered.dll' is not loaded because its signature is not valid", _Service.ReadLog());

            // Applied, the update goes to its plugin, which installs it.
            ExtendedUpdatesApplyResult applied;
            using (ServiceFactoryPool.Get("Update.Principal").Create<IUpdate>(out var update))
            {
                Guid operationId = update.ApplyUpdates(Client, new[] { pluginUpdate }.ToList(), false, null, new Uri(_Service.CatalogFile), null, false, extendedResults: true);
                Assert.True(PluginServiceFixture.WaitFor(() => update.GetOperationProgress(operationId).IsCompleted, TimeSpan.FromMinutes(2)), _Service.ReadLog());
                applied = (ExtendedUpdatesApplyResult)update.GetOperationResult(operationId);
            }

            Assert.Equal(ExtensibleApplyResultCode.Success, Assert.Single(applied.UpdateComponentApplyResultList, item => item.UpdateComponent.ReleaseId == "PLUGIN200").Code);
        }

        /// <summary>
        /// Installs the built service shell in a temporary folder with the signed test plugin and its manifest in the
        /// module's Plugins folder, and a copy of the plugin changed after signing beside it, then starts it under mono-service
        /// (its own data folder, registry, TCP ports and copy of the stand-in machine). Stops it at the end.
        /// </summary>
        public sealed class PluginServiceFixture : IDisposable
        {
            public const int TcpBasePort = 47700;

            private readonly string _Root = Path.Combine(Path.GetTempPath(), "plugin-service-" + Guid.NewGuid().ToString("N"));

            private readonly ServiceHost _Host;

            public PluginServiceFixture()
            {
                string bin = AppDomain.CurrentDomain.BaseDirectory;
                string machine = Path.Combine(_Root, "machine.xml");
                _Host = new ServiceHost(_Root, machine);

                string plugins = Path.Combine(_Host.ServiceFolder, "Plugins");
                Directory.CreateDirectory(plugins);
                File.Copy(Path.Combine(bin, "TestPlugin", "Torritix.TestPlugin.dll"), Path.Combine(plugins, "Torritix.TestPlugin.dll"));

                // A copy changed after signing (its display name): its signature no longer matches.
                byte[] tampered = File.ReadAllBytes(Path.Combine(plugins, "Torritix.TestPlugin.dll"));
                System.Text.Encoding latin1 = System.Text.Encoding.GetEncoding(28591);
                string name = latin1.GetString(System.Text.Encoding.Unicode.GetBytes("Torritix Test Plugin"));
                tampered[latin1.GetString(tampered).IndexOf(name, StringComparison.Ordinal) + name.Length - 2] = (byte)'N';
                File.WriteAllBytes(Path.Combine(plugins, "Torritix.TestPlugin.Tampered.dll"), tampered);
                File.WriteAllText(Path.Combine(plugins, "TestPlugin.manifest.xml"),
                    "<Update id=\"6f1e2d3c-4b5a-4978-8695-a4b3c2d1e0f9\" releaseId=\"PLUGIN200\" name=\"Torritix Plugin Tool\" version=\"2.0.0.1\" />");

                CatalogFile = Path.Combine(_Root, "catalog", "Catalog.xml");
                Directory.CreateDirectory(Path.GetDirectoryName(CatalogFile));
                File.Copy(Path.Combine(bin, "TestData", "Catalog.xml"), CatalogFile);

                File.Copy(Path.Combine(bin, "machine.xml"), machine);

                _Host.ShareEnvironment(TcpBasePort);
                ConfigureConfiguration.Default();
                _Host.Start();
            }

            public string CatalogFile { get; }

            public static bool WaitFor(Func<bool> condition, TimeSpan timeout) => ServiceHost.WaitFor(condition, timeout);

            public string ReadLog() => _Host.ReadLog();

            public void Dispose()
            {
                _Host.Dispose();
                Environment.SetEnvironmentVariable(MachineFile.PathVariable, null);
            }
        }
    }
}
