using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Xml.Linq;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Obviria.ServiceShell.Core;
using Torritix.Obviria.Update;
using Torritix.Stubs.Machine;
using Torritix.Tests;

namespace Torritix.Obviria.Update.Operations.Tests
{
    /// <summary>
    /// Installs the built service shell with Update.Principal in a temporary folder and starts it under mono-service
    /// with a temporary data folder, registry and copy of the stand-in machine (which lists the test packages);
    /// writes the test catalog and its packages (the signed stand-in update package under each package's name).
    /// The service's download host is a local HTTP server on 127.0.0.1 that serves the files of
    /// <see cref="DownloadFolder"/>. Stops the service at the end.
    /// </summary>
    public sealed class UpdateServiceFixture : IDisposable
    {
        /// <summary>
        /// A free TCP base port, one for the test run: the client side keeps the port it read first; a port of its own
        /// keeps the run apart from services that other test runs start.
        /// </summary>
        public static readonly int TcpBasePort = HttpHost.FreePort();

        /// <summary>
        /// Static, so all fixtures of the run share the one registry folder.
        /// </summary>
        private static readonly string RegistryFolder = Path.Combine(Path.GetTempPath(), "update-service-registry-" + Guid.NewGuid().ToString("N"));

        public static readonly ApplicationInfo Client = new ApplicationInfo("Torritix Command | Update Tests", "1.0");

        private readonly ServiceHost _Host;

        private readonly HttpHost _DownloadHost;

        /// <summary>
        /// A root of its own for each fixture, under the temporary folder.
        /// </summary>
        private readonly string _Root = Path.Combine(Path.GetTempPath(), "update-service-" + Guid.NewGuid().ToString("N"));

        public UpdateServiceFixture()
        {
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            string machineFolder = Path.Combine(_Root, "machine");
            MachinePath = Path.Combine(machineFolder, "machine.xml");
            _Host = new ServiceHost(_Root, MachinePath, RegistryFolder);

            // The test catalog and its packages: the stand-in update package under each package's name.
            CatalogFolder = Path.Combine(_Root, "catalog");
            Directory.CreateDirectory(Path.Combine(CatalogFolder, "packages"));
            string package = Path.Combine(bin, "UpdatePackage.exe");
            byte[] packageBytes = File.ReadAllBytes(package);
            string hash;
            using (var sha256 = SHA256.Create())
            {
                // Lowercase hex with no dashes: "AB-CD-…" becomes "abcd…", 64 characters.
                hash = BitConverter.ToString(sha256.ComputeHash(packageBytes)).Replace("-", string.Empty).ToLowerInvariant();
            }

            // {SIZE} becomes the package's byte count, {HASH} its hash.
            FillIn = text => text.Replace("{SIZE}", packageBytes.Length.ToString()).Replace("{HASH}", hash);
            string catalog = FillIn(File.ReadAllText(Path.Combine(bin, "TestData", "Catalog.xml")));
            CatalogFile = Path.Combine(CatalogFolder, "Catalog.xml");
            File.WriteAllText(CatalogFile, catalog);
            // Every top-level element of the catalog needs a path attribute: without one,
            // Path.Combine throws on the null. Only "packages" is created below the catalog
            // folder, so the paths have to lie there or at the top.
            foreach (string path in XDocument.Parse(catalog).Root.Elements().Select(component => (string)component.Attribute("path")))
            {
                File.Copy(package, Path.Combine(CatalogFolder, path), true);
            }

            // The machine copy, with what each package does when it runs.
            Directory.CreateDirectory(machineFolder);
            XDocument machine = XDocument.Load(Path.Combine(bin, "machine.xml"));
            // Each package names the component it updates, the version it sets, and the exit code
            // it ends with.
            machine.Root.Add(new XElement(
                "Packages",
                Package("BIOS113.exe", "159", "1.13.0", 0),
                Package("WIFI22250.exe", "25393", "22.250.0.1", 0),
                Package("WIFI22200.exe", "25393", "22.200.0.6", 0),
                Package("AUDIO9500.exe", "26841", "6.0.9500.1", 1),
                Package("DOCK110.exe", "31415", "1.1.0", 0),
                Package("ISVDOCK120.exe", "31415", "1.2.0", 0),
                Package("ISVWIFI22220.exe", "25393", "22.220.0.1", 0)));
            // A device that only the driver restore updates.
            machine.Root.Element("Devices").Add(new XElement(
                "Device",
                new XAttribute("componentID", "40010"), new XAttribute("componentType", "DRVR"), new XAttribute("display", "Torritix Touchpad"),
                new XAttribute("version", "1.0.0.1"), new XAttribute("vendorID", "06CB"), new XAttribute("deviceID", "CE7E")));
            machine.Save(MachinePath);

            // A registry of its own with a free TCP base port of its own, apart from other services that tests start;
            // one for the test run, as Mono keeps the registry folder that it opened first.
            _Host.ShareEnvironment(TcpBasePort);

            // The download host: the files of DownloadFolder over HTTP on a free port of 127.0.0.1.
            DownloadFolder = Path.Combine(_Root, "downloads");
            Directory.CreateDirectory(DownloadFolder);
            _DownloadHost = new HttpHost(path =>
            {
                // The leading slash is trimmed so the request path stays below DownloadFolder in
                // Path.Combine.
                string file = Path.Combine(DownloadFolder, path.TrimStart('/'));
                return File.Exists(file) ? File.ReadAllBytes(file) : null;
            });
            // Written before the service starts.
            using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(ServiceCfg.REGISTRY_STORAGE_CFG_LOCATION.Substring(5)))
            {
                key.SetValue("DownloadHost", DownloadHost);
                key.SetValue("DownloadProtocol", "HTTP");
            }

            // The configuration and the settings above have to be in place before the start.
            ConfigureConfiguration.Default();
            _Host.Start();
        }

        public string CatalogFolder { get; }

        /// <summary>Gets the folder whose files the download host serves (by their path below it).</summary>
        public string DownloadFolder { get; }

        /// <summary>Gets the download host (127.0.0.1:port), as the service's DownloadHost setting names it.</summary>
        public string DownloadHost => _DownloadHost.Authority;

        /// <summary>Gets the paths that the download host was asked for.</summary>
        public IEnumerable<string> DownloadRequests => _DownloadHost.Requests.Select(request => request.Path);

        /// <summary>Gets the test catalog's text with the stand-in update package's size and hash.</summary>
        public string CatalogText => File.ReadAllText(CatalogFile);

        /// <summary>Fills in the stand-in update package's size and hash ({SIZE}, {HASH}) in a test catalog.</summary>
        public Func<string, string> FillIn { get; }

        public string CatalogFile { get; }

        public string MachinePath { get; }

        /// <summary>
        /// Makes a driver library CAB (with gcab): its manifest for a system and one driver, the touchpad's INF of a
        /// version; signed with the test certificate when asked.
        /// </summary>
        public string MakeDriverLibrary(string systemId, string version, bool signed)
        {
            string folder = Path.Combine(_Root, "adr-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "Input", "Touchpad"));
            File.WriteAllText(Path.Combine(folder, "DriverLibraryManifest.xml"),
                $"<DriverLibrary systemID=\"{systemId}\"><Driver path=\"Input/Touchpad\" releaseID=\"TPAD{version.Replace(".", string.Empty)}\" releaseType=\"Driver\" " +
                $"deviceDescription=\"Torritix Touchpad\" vendorVersion=\"{version}\" category=\"Input\" /></DriverLibrary>");
            File.WriteAllText(Path.Combine(folder, "Input", "Touchpad", "touchpad.inf"),
                $"[Version]\r\nSignature=\"$WINDOWS NT$\"\r\nDriverVer=11/01/2026,{version}\r\n[Models]\r\n%Touchpad%=Install, PCI\\VEN_06CB&DEV_CE7E\r\n");
            return MakeCab(folder + ".cab", folder, signed, "DriverLibraryManifest.xml", "Input/Touchpad/touchpad.inf");
        }

        /// <summary>Makes a CAB (with gcab) of files of a folder; signed with the test certificate when asked.</summary>
        public string MakeCab(string cab, string folder, bool signed, params string[] files)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(cab));
            // Run in the folder, so the cab stores the files under the relative paths given.
            ServiceHost.Run("gcab", $"-c \"{cab}\" " + string.Join(" ", files.Select(file => $"\"{file}\"")), folder);
            if (signed)
            {
                string keys = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TestSigningKey");
                // Signing comes after the cab is made.
                ServiceHost.Run("bash", $"\"{Path.Combine(keys, "sign-file.sh")}\" \"{keys}\" \"{cab}\"", folder);
            }

            return cab;
        }

        /// <summary>
        /// Single throws when the machine copy has no such device, or more than one.
        /// </summary>
        public string Version(string componentId) =>
            (string)MachineFile.Load(MachinePath).Items("Devices").Single(device => (string)device.Attribute("componentID") == componentId).Attribute("version");

        /// <summary>Runs an operation of the update service to its end and returns its result.</summary>
        public T Run<T>(Func<IUpdate, Guid> start)
            where T : OperationResult
        {
            using (ServiceFactoryPool.Get("Update.Principal").Create<IUpdate>(out var update))
            {
                Guid operationId = start(update);
                Stopwatch waited = Stopwatch.StartNew();
                while (true)
                {
                    OperationProgress progress = update.GetOperationProgress(operationId);
                    if (progress.IsCompleted || progress.IsFaulted || progress.IsCanceled)
                    {
                        // Any end, faulted and canceled included, returns the result; a result of
                        // another type than T throws on the cast.
                        return (T)update.GetOperationResult(operationId);
                    }

                    if (waited.Elapsed > TimeSpan.FromMinutes(2))
                    {
                        // The service log is added so a hanging operation can be seen in the
                        // failure.
                        throw new TimeoutException("The operation did not end:\n" + _Host.ReadLog());
                    }

                    // As the clients poll: once a second.
                    Thread.Sleep(1000);
                }
            }
        }

        public void Dispose()
        {
            _Host.Dispose();
            _DownloadHost.Dispose();
            // The machine-file variable is cleared once the service is stopped.
            Environment.SetEnvironmentVariable(MachineFile.PathVariable, null);
        }

        private static XElement Package(string file, string componentId, string version, int exitCode) =>
            new XElement("Package", new XAttribute("file", file), new XAttribute("componentID", componentId), new XAttribute("version", version), new XAttribute("exitCode", exitCode));
    }
}
