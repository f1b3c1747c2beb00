// Stand-in for a vendor update package (Dell-style DUP installer) on the stand-in machine.
//
// Run as the update service runs a package: "<package>.exe /s /l=<log file>" (silent install with a log; a BIOS
// package also gets "/p=<BIOS password>" when the client passed one), or "/s /e=<folder>" (extract only). The package finds what it is in the stand-in machine file (TORRITIX_MACHINE):
//   <Packages><Package file="<package file name>" componentID="25393" version="22.240.0.8" exitCode="0" /></Packages>
// A package with a password="<BIOS password>" attribute (the password the stand-in machine's BIOS has) installs only
// when its /p= value is that password; otherwise it exits with 7 (wrong password) and changes nothing.
// A silent install sets the version of the device, BIOS, firmware or application with that componentID to the
// package's version (unless the exit code is a failure), logs it in the machine's log, and exits with the exit code
// (installer codes: 0 success, 1 failure, 2 reboot required, 3 not applicable, 6 reboot to continue, 7 wrong password).
// A package that is not listed fails with 1.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Torritix.Stubs.Machine;

namespace Torritix.Stubs.UpdatePackage
{
    /// <summary>The stand-in update package.</summary>
    public static class Program
    {
        /// <summary>Installer exit code: installed.</summary>
        public const int Success = 0;

        /// <summary>Installer exit code: failed.</summary>
        public const int Failure = 1;

        /// <summary>Installer exit code: installed, a reboot completes it.</summary>
        public const int RebootRequired = 2;

        /// <summary>Installer exit code: the package does not apply.</summary>
        public const int NotApplicable = 3;

        /// <summary>Installer exit code: installed its first part, continues after a reboot.</summary>
        public const int RebootToContinue = 6;

        /// <summary>Installer exit code: the BIOS password is wrong or missing.</summary>
        public const int PasswordValidationError = 7;

        /// <summary>Runs the package.</summary>
        /// <param name="args">The installer arguments.</param>
        /// <returns>The installer exit code.</returns>
        public static int Main(string[] args)
        {
            string packageFile = Path.GetFileName(typeof(Program).Assembly.Location);
            bool silent = args.Any(arg => arg.Equals("/s", StringComparison.OrdinalIgnoreCase));
            string logFile = Value(args, "/l=");
            string extractFolder = Value(args, "/e=");
            string password = Value(args, "/p=");

            // A run without /s fails with 1 in this stub, whereas a real update package without /s
            // opens its interactive installer.
            if (!silent)
            {
                Console.Error.WriteLine("Only silent runs (/s) are supported");
                return Failure;
            }

            if (extractFolder != null)
            {
                Directory.CreateDirectory(extractFolder);
                // Extraction copies only this executable into the folder, whereas a real package
                // unpacks its payload there.
                File.Copy(typeof(Program).Assembly.Location, Path.Combine(extractFolder, packageFile), true);
                WriteLog(logFile, $"Extracted {packageFile} to {extractFolder}");
                return Success;
            }

            return MachineFile.Change(machine =>
            {
                XElement package = machine.Items("Packages")
                    .FirstOrDefault(item => string.Equals((string)item.Attribute("file"), packageFile, StringComparison.OrdinalIgnoreCase));
                if (package == null)
                {
                    machine.Log($"Update package {packageFile}: not a package of this machine");
                    WriteLog(logFile, $"{packageFile} is not a package of this machine");
                    return Failure;
                }

                string requiredPassword = (string)package.Attribute("password");
                if (!string.IsNullOrEmpty(requiredPassword) && password != requiredPassword)
                {
                    machine.Log($"Update package {packageFile}: the BIOS password is wrong or missing");
                    WriteLog(logFile, $"{packageFile} exit code {PasswordValidationError}: the BIOS password is wrong or missing");
                    return PasswordValidationError;
                }

                string componentId = (string)package.Attribute("componentID");
                string version = (string)package.Attribute("version");
                int exitCode = (int?)package.Attribute("exitCode") ?? Success;

                XElement component = machine.Items("Devices")
                    .FirstOrDefault(item => (string)item.Attribute("componentID") == componentId);
                if (component == null)
                {
                    machine.Log($"Update package {packageFile}: component {componentId} is not in this machine");
                    WriteLog(logFile, $"Component {componentId} is not in this machine");
                    return NotApplicable;
                }

                if (exitCode == Success || exitCode == RebootRequired || exitCode == RebootToContinue)
                {
                    string previous = (string)component.Attribute("version");
                    component.SetAttributeValue("version", version);
                    if ((string)component.Attribute("componentType") == "BIOS")
                    {
                        machine.Root.Element("BIOS")?.SetAttributeValue("SMBIOSBIOSVersion", version);
                    }

                    machine.Log($"Update package {packageFile}: component {componentId} updated from {previous} to {version} (exit code {exitCode})");
                }
                else
                {
                    machine.Log($"Update package {packageFile}: component {componentId} not updated (exit code {exitCode})");
                }

                WriteLog(logFile, $"{packageFile} exit code {exitCode}");
                return exitCode;
            });
        }

        private static string Value(string[] args, string prefix)
        {
            return args.FirstOrDefault(item => item.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))?.Substring(prefix.Length).Trim('"');
        }

        private static void WriteLog(string logFile, string text)
        {
            if (!string.IsNullOrEmpty(logFile))
            {
                File.AppendAllText(logFile, DateTime.Now.ToString("o") + " " + text + Environment.NewLine);
            }
        }
    }
}
