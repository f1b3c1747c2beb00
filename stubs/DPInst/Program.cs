// Stand-in for the Windows Driver Package Installer (DPInst.exe) on the stand-in machine (TORRITIX_MACHINE).
//   DPInst.exe /S /SE /SW /PATH "<driver folder>"
// installs the driver packages (.inf files) under the folder: for each INF, the hardware IDs of its models
// (PCI\VEN_xxxx&DEV_yyyy) pick the machine's devices (vendorID, deviceID) and its DriverVer version becomes their
// version when newer. An INF whose install section holds a "Reboot" directive needs a reboot.
// It writes its log to standard output and exits with DPInst's result code 0xWWXXYYZZ: WW flags (0x80 a driver package
// could not be installed, 0x40 a reboot is needed), XX packages failed, YY packages copied to the driver store,
// ZZ packages installed on a device.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Torritix.Stubs.Machine;

namespace Torritix.Stubs.DPInst
{
    /// <summary>The DPInst stand-in.</summary>
    public static class Program
    {
        /// <summary>Result flag: a driver package could not be installed.</summary>
        public const int DriverPackageFailed = 0x80;

        /// <summary>Result flag: a reboot is needed.</summary>
        public const int RebootRequired = 0x40;

        private static readonly Regex HardwareId = new Regex(@"PCI\\VEN_([0-9A-Fa-f]{4})&DEV_([0-9A-Fa-f]{4})", RegexOptions.IgnoreCase);

        private static readonly Regex DriverVer = new Regex(@"^\s*DriverVer\s*=\s*[^,]*,\s*([0-9.]+)", RegexOptions.IgnoreCase | RegexOptions.Multiline);

        private static readonly Regex RebootDirective = new Regex(@"^\s*Reboot\s*$", RegexOptions.IgnoreCase | RegexOptions.Multiline);

        /// <summary>Runs DPInst.</summary>
        /// <param name="args">The DPInst arguments.</param>
        /// <returns>The DPInst result code.</returns>
        public static int Main(string[] args)
        {
            int pathIndex = Array.FindIndex(args, arg => arg.Equals("/PATH", StringComparison.OrdinalIgnoreCase));
            string folder = pathIndex >= 0 && pathIndex + 1 < args.Length ? args[pathIndex + 1].Trim('"') : Directory.GetCurrentDirectory();
            if (!Directory.Exists(folder))
            {
                Console.WriteLine($"DPInst: folder {folder} not found");
                return DriverPackageFailed << 24 | 1 << 16;
            }

            int installed = 0, copied = 0, failed = 0;
            bool reboot = false;
            MachineFile.Change(machine =>
            {
                foreach (string inf in Directory.GetFiles(folder, "*.inf", SearchOption.AllDirectories))
                {
                    string text = File.ReadAllText(inf);
                    Match version = DriverVer.Match(text);
                    List<Match> ids = HardwareId.Matches(text).Cast<Match>().ToList();
                    if (!version.Success || ids.Count == 0)
                    {
                        Console.WriteLine($"DPInst: {inf} is not a valid driver package");
                        failed++;
                        continue;
                    }

                    copied++;
                    string newVersion = version.Groups[1].Value;
                    List<XElement> devices = machine.Items("Devices").Where(device => ids.Any(id =>
                        string.Equals((string)device.Attribute("vendorID"), id.Groups[1].Value, StringComparison.OrdinalIgnoreCase) &&
                        string.Equals((string)device.Attribute("deviceID"), id.Groups[2].Value, StringComparison.OrdinalIgnoreCase))).ToList();

                    bool installedHere = false;
                    foreach (XElement device in devices)
                    {
                        string current = (string)device.Attribute("version");
                        if (IsNewer(newVersion, current))
                        {
                            device.SetAttributeValue("version", newVersion);
                            machine.Log($"DPInst: {Path.GetFileName(inf)} installed on {(string)device.Attribute("display")} ({current} to {newVersion})");
                            Console.WriteLine($"DPInst: {inf} installed on {(string)device.Attribute("display")}, {current} -> {newVersion}");
                            installedHere = true;
                        }
                        else
                        {
                            Console.WriteLine($"DPInst: {inf} is not newer than {current} on {(string)device.Attribute("display")}");
                        }
                    }

                    if (installedHere)
                    {
                        installed++;
                        reboot |= RebootDirective.IsMatch(text);
                    }
                    else if (devices.Count == 0)
                    {
                        Console.WriteLine($"DPInst: {inf} matches no device; copied to the driver store");
                    }
                }

                return 0;
            });

            int flags = (failed > 0 ? DriverPackageFailed : 0) | (reboot ? RebootRequired : 0);
            return flags << 24 | Math.Min(failed, 255) << 16 | Math.Min(copied, 255) << 8 | Math.Min(installed, 255);
        }

        private static bool IsNewer(string candidate, string current)
        {
            Version a, b;
            if (Version.TryParse(candidate, out a) && Version.TryParse(current ?? string.Empty, out b))
            {
                return a > b;
            }

            return !string.Equals(candidate, current, StringComparison.OrdinalIgnoreCase);
        }
    }
}
