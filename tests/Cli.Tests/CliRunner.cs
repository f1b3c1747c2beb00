using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Torritix.RALTARIO.CLI.Tests
{
    /// <summary>
    /// Runs the built raltario-cli.exe under Mono with its own temporary registry and data folder.
    /// </summary>
    public sealed class CliRunner : IDisposable
    {
        public CliRunner()
        {
            this.RootPath = Path.Combine(Path.GetTempPath(), "cli-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(this.RootPath);
        }

        public string RootPath { get; }

        /// <summary>Runs the CLI; returns its exit code and its console output.</summary>
        public (int ExitCode, string Output) Run(params string[] args)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "raltario-cli", "raltario-cli.exe");
            var start = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", args.Select(arg => "\"" + arg + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(this.RootPath, "registry");
            start.EnvironmentVariables["TORRITIX_DATA_PATH"] = Path.Combine(this.RootPath, "data");

            using (Process process = Process.Start(start))
            {
                string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                process.WaitForExit();
                return (process.ExitCode, output);
            }
        }

        /// <summary>Exports the stored settings through the CLI and returns them without the export time.</summary>
        public XDocument ExportSettings()
        {
            string folder = Path.Combine(this.RootPath, "export-" + Guid.NewGuid().ToString("N"));
            var result = this.Run("/configure", "-exportSettings=" + folder);
            if (result.ExitCode != 0)
            {
                throw new InvalidOperationException("Export failed: " + result.Output);
            }

            XDocument settings = XDocument.Load(Path.Combine(folder, "Settings.xml"));
            settings.Root.Elements().Attributes("TimeSaved").Remove();
            return settings;
        }

        /// <summary>The stored value of a setting in an export, or null when it is at its default.</summary>
        public static string Value(XDocument settings, string group, string property)
        {
            return settings.Descendants("Group").Where(item => (string)item.Attribute("Name") == group)
                .Elements("Property").Single(item => (string)item.Attribute("Name") == property)
                .Element("Value")?.Value;
        }

        public void Dispose()
        {
            try
            {
                Directory.Delete(this.RootPath, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
