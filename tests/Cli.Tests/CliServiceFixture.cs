using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Xml.Linq;
using Torritix.Stubs.Machine;
using Torritix.Tests;

namespace Torritix.RALTARIO.CLI.Tests
{
    /// <summary>
    /// Starts the built service shell with Update.Principal and WindowsManagement.Principal under mono-service, with a
    /// temporary registry (and a TCP base port of its own), data folder and copy of the stand-in machine that lists the
    /// test packages; writes the test catalog with its packages (the signed stand-in update package under each
    /// package's name). The CLI runs against it with the same registry, data folder and machine. Stops it at the end.
    /// </summary>
    public class CliServiceFixture : IDisposable
    {
        /// <summary>
        /// Counts fixtures across the test run. It is incremented with Interlocked so fixtures
        /// built in parallel still get different ports.
        /// </summary>
        private static int _Instances;

        public CliServiceFixture()
            : this(new string[0])
        {
        }

        /// <summary>Runs the CLI with <paramref name="configure"/> (when given) before the service starts.</summary>
        protected CliServiceFixture(params string[] configure)
        {
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            string root = Path.Combine(Path.GetTempPath(), "cli-service-" + Guid.NewGuid().ToString("N"));
            string machinePath = Path.Combine(root, "machine.xml");
            this._Host = new ServiceHost(root, machinePath);

            // The test catalog and its packages.
            string catalogFolder = Path.Combine(root, "catalog");
            Directory.CreateDirectory(Path.Combine(catalogFolder, "packages"));
            string package = Path.Combine(bin, "UpdatePackage.exe");
            byte[] packageBytes = File.ReadAllBytes(package);
            string hash;
            using (var sha256 = SHA256.Create())
            {
                // Lowercase hex without dashes, for example bytes 0A FF give "0aff". It is filled
                // into {HASH} next to {SIZE}, so the catalog matches the package bytes exactly.
                hash = BitConverter.ToString(sha256.ComputeHash(packageBytes)).Replace("-", string.Empty).ToLowerInvariant();
            }

            string catalog = File.ReadAllText(Path.Combine(bin, "TestData", "Catalog.xml"))
                .Replace("{SIZE}", packageBytes.Length.ToString()).Replace("{HASH}", hash);
            this.CatalogFile = Path.Combine(catalogFolder, "Catalog.xml");
            File.WriteAllText(this.CatalogFile, catalog);
            foreach (string path in XDocument.Parse(catalog).Root.Elements().Select(component => (string)component.Attribute("path")))
            {
                File.Copy(package, Path.Combine(catalogFolder, path), true);
            }

            // The machine copy, with what each package does when it runs (the BIOS needs its password and asks for a reboot).
            XDocument machine = XDocument.Load(Path.Combine(bin, "machine.xml"));
            // These file names must match the catalog's package names (compared ignoring case).
            // BIOS113.exe needs the password "bios" and exits with 2 (reboot required);
            // WIFI22250.exe exits with 0.
            machine.Root.Add(new XElement("Packages",
                Package("BIOS113.exe", "159", "1.13.0", 2, "bios"),
                Package("WIFI22250.exe", "25393", "22.250.0.1", 0)));
            // A device that only the driver restore updates.
            machine.Root.Element("Devices").Add(new XElement("Device",
                new XAttribute("componentID", "40010"), new XAttribute("componentType", "DRVR"), new XAttribute("display", "Torritix Touchpad"),
                new XAttribute("version", "1.0.0.1"), new XAttribute("vendorID", "06CB"), new XAttribute("deviceID", "CE7E")));
            // Saved before the service starts, so it sees the packages and the touchpad device
            // 40010, which has no package of its own.
            machine.Save(machinePath);

            // Each service of these tests gets ports of its own (one per module endpoint above the base port). The CLI
            // runs with the service's registry (root/registry), data folder (root/data) and machine.
            this.Cli = new CliRunner(root, 47850 + (30 * Interlocked.Increment(ref _Instances)), machinePath);
            // The runner above got base port 47850 + 30 × n, so the first fixture gets 47880 and
            // the second 47910. Its constructor already wrote that port to the registry, so the
            // configure run and the service both use it.
            if (configure.Length > 0)
            {
                this.Cli.Run(configure);
            }

            // Started last, once the catalog, the machine, the registry and any configure run are
            // in place.
            this._Host.Start();
        }

        private readonly ServiceHost _Host;

        public CliRunner Cli { get; }

        public string CatalogFile { get; }

        /// <summary>
        /// Makes a driver library CAB (with gcab) for the stand-in machine's system: its manifest and the touchpad's INF
        /// of a version, signed with the test certificate.
        /// </summary>
        public string MakeDriverLibrary(string version)
        {
            // Placed under the runner's root, so the runner's Dispose deletes it.
            string folder = Path.Combine(this.Cli.RootPath, "adr-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "Input", "Touchpad"));
            File.WriteAllText(Path.Combine(folder, "DriverLibraryManifest.xml"),
                $"<DriverLibrary systemID=\"0A2B\"><Driver path=\"Input/Touchpad\" releaseID=\"TPAD{version.Replace(".", string.Empty)}\" releaseType=\"Driver\" " +
                $"deviceDescription=\"Torritix Touchpad\" vendorVersion=\"{version}\" category=\"Input\" /></DriverLibrary>");
            // The hardware ID PCI\VEN_06CB&DEV_CE7E matches the vendorID and deviceID of device
            // 40010 added in the constructor.
            File.WriteAllText(Path.Combine(folder, "Input", "Touchpad", "touchpad.inf"),
                $"[Version]\r\nSignature=\"$WINDOWS NT$\"\r\nDriverVer=11/01/2026,{version}\r\n[Models]\r\n%Touchpad%=Install, PCI\\VEN_06CB&DEV_CE7E\r\n");
            string cab = folder + ".cab";
            // gcab runs inside the folder, so the CAB stores these relative paths.
            ServiceHost.Run("gcab", $"-c \"{cab}\" DriverLibraryManifest.xml Input/Touchpad/touchpad.inf", folder);
            string keys = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TestSigningKey");
            // The script signs the CAB in place with the keys in TestSigningKey.
            ServiceHost.Run("bash", $"\"{Path.Combine(keys, "sign-file.sh")}\" \"{keys}\" \"{cab}\"", folder);
            return cab;
        }

        /// <summary>The installed version of a device of the stand-in machine.</summary>
        public string Version(string componentId) =>
            (string)MachineFile.Load(this.Cli.MachinePath).Items("Devices").Single(device => (string)device.Attribute("componentID") == componentId).Attribute("version");

        public void Dispose()
        {
            // The host goes first, because the runner's Dispose deletes the root folder the host
            // is using.
            this._Host.Dispose();
            this.Cli.Dispose();
        }

        /// <summary>
        /// When password is null, XElement ignores the null content, so the attribute is left out
        /// and the package installs without a password.
        /// </summary>
        private static XElement Package(string file, string componentId, string version, int exitCode, string password = null) =>
            new XElement("Package", new XAttribute("file", file), new XAttribute("componentID", componentId),
                new XAttribute("version", version), new XAttribute("exitCode", exitCode), password == null ? null : new XAttribute("password", password));
    }
}
