using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Torritix.RALTARIO.CLI.Tests
{
    /// <summary>
    /// Runs the built raltario-cli.exe under Mono with its own temporary registry and data folder (or those of a
    /// running service).
    /// </summary>
    public sealed class CliRunner : IDisposable
    {
        /// <summary>The TCP base port of the runs without a service: one that no test service listens on.</summary>
        public const int UnusedTcpBasePort = 47990;

        /// <summary>
        /// Each default runner gets a fresh temporary root, so runs never share a registry or data
        /// folder. The base port is one no test service uses, so the CLI finds no service.
        /// </summary>
        public CliRunner()
            : this(Path.Combine(Path.GetTempPath(), "cli-test-" + Guid.NewGuid().ToString("N")), UnusedTcpBasePort)
        {
        }

        /// <summary>
        /// The machine path may be null; TORRITIX_MACHINE is then left unset. The registry folder
        /// is created here, so the root need not exist yet.
        /// </summary>
        public CliRunner(string rootPath, int tcpBasePort, string machinePath = null)
        {
            this.RootPath = rootPath;
            this.MachinePath = machinePath;

            // The common settings of service and clients in the (Mono, file-backed) registry: the TCP base port, apart
            // from the services that other tests start.
            string commonKey = Path.Combine(this.RegistryPath, "LocalMachine", "software", "torritix", "updateservice", "common");
            Directory.CreateDirectory(commonKey);
            // Writing values.xml directly fixes the base port before the first run and replaces
            // any values already stored under that key.
            File.WriteAllText(Path.Combine(commonKey, "values.xml"),
                $"<values>\n<value name=\"TcpBasePort\"\ntype=\"int\">{tcpBasePort}</value>\n</values>\n");
        }

        public string RootPath { get; }

        public string RegistryPath => Path.Combine(this.RootPath, "registry");

        public string DataPath => Path.Combine(this.RootPath, "data");

        /// <summary>The stand-in machine file, or null for the one beside the CLI.</summary>
        public string MachinePath { get; }

        /// <summary>Runs the CLI; returns its exit code and its console output.</summary>
        public (int ExitCode, string Output) Run(params string[] args)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "raltario-cli", "raltario-cli.exe");
            // Each argument is wrapped in double quotes so one with spaces stays a single
            // argument.
            var start = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", args.Select(arg => "\"" + arg + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = this.RegistryPath;
            start.EnvironmentVariables["TORRITIX_DATA_PATH"] = this.DataPath;
            if (this.MachinePath != null)
            {
                start.EnvironmentVariables["TORRITIX_MACHINE"] = this.MachinePath;
            }

            using (Process process = Process.Start(start))
            {
                // The output is all of stdout followed by all of stderr, not interleaved in the
                // order they were written.
                string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                // Waiting after both streams reach their end makes ExitCode readable.
                process.WaitForExit();
                return (process.ExitCode, output);
            }
        }

        /// <summary>Exports the stored settings through the CLI and returns them without the export time.</summary>
        public XDocument ExportSettings()
        {
            // A new folder per export keeps a second export from reading the Settings.xml of an
            // earlier one.
            string folder = Path.Combine(this.RootPath, "export-" + Guid.NewGuid().ToString("N"));
            var result = this.Run("/configure", "-exportSettings=" + folder);
            if (result.ExitCode != 0)
            {
                throw new InvalidOperationException("Export failed: " + result.Output);
            }

            XDocument settings = XDocument.Load(Path.Combine(folder, "Settings.xml"));
            // Dropping TimeSaved lets two exports of the same settings compare equal.
            settings.Root.Elements().Attributes("TimeSaved").Remove();
            return settings;
        }

        /// <summary>The stored value of a setting in an export, or null when it is at its default.</summary>
        public static string Value(XDocument settings, string group, string property)
        {
            // Single throws when the property is absent or appears twice in the matching groups; a
            // property without a Value element gives null.
            return settings.Descendants("Group").Where(item => (string)item.Attribute("Name") == group)
                .Elements("Property").Single(item => (string)item.Attribute("Name") == property)
                .Element("Value")?.Value;
        }

        public void Dispose()
        {
            try
            {
                // Only IOException is swallowed, which includes DirectoryNotFoundException for a
                // root already gone; other exceptions still propagate.
                Directory.Delete(this.RootPath, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
