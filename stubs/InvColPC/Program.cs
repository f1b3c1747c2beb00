// Stand-in for the vendor's inventory collector InvColPC.exe, which the update service runs to learn the system's
// devices and their installed versions. This one reads the stand-in machine (stubs/Machine, the file named by
// TORRITIX_MACHINE) instead of the real computer and writes the same SVMInventory XML that InventoryDomain and
// ScanInventory parse:
//   InvColPC.exe -outc=<output file> [-driverimagepath="<path>" -driverversion="<version>"]
// Exit code 0 on success; 1 for a wrong command line; 2 when the machine file cannot be read or the output not written.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Torritix.Stubs.Machine;

namespace Torritix.Stubs.InvColPC
{
    /// <summary>
    /// The inventory collector stand-in.
    /// </summary>
    public static class Program
    {
        private const string OutputArgument = "-outc=";
        private const string DriverImagePathArgument = "-driverimagepath=";
        private const string DriverVersionArgument = "-driverversion=";

        /// <summary>The device attributes that belong to the device's Application element, not to the Device.</summary>
        private static readonly string[] _ApplicationAttributes = { "componentType", "version", "packageVersion" };

        /// <summary>
        /// Writes the inventory of the stand-in machine.
        /// </summary>
        /// <param name="args">The collector's command line.</param>
        /// <returns>The exit code.</returns>
        public static int Main(string[] args)
        {
            string outputPath = null;
            foreach (string argument in args)
            {
                if (argument.StartsWith(OutputArgument, StringComparison.OrdinalIgnoreCase))
                {
                    outputPath = Unquote(argument.Substring(OutputArgument.Length));
                }
                else if (argument.StartsWith(DriverImagePathArgument, StringComparison.OrdinalIgnoreCase) ||
                         argument.StartsWith(DriverVersionArgument, StringComparison.OrdinalIgnoreCase))
                {
                    // Remediation parameters: the stand-in machine has no driver image to inspect; accepted as the real collector accepts them.
                }
                else
                {
                    Console.Error.WriteLine("Unknown argument: " + argument);
                    return 1;
                }
            }

            if (string.IsNullOrWhiteSpace(outputPath))
            {
                Console.Error.WriteLine("Usage: InvColPC.exe -outc=<output file>");
                return 1;
            }

            try
            {
                XDocument inventory = CreateInventory(MachineFile.Load());
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(outputPath)));
                inventory.Save(outputPath);
                return 0;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is System.Xml.XmlException)
            {
                Console.Error.WriteLine("Inventory collection failed: " + ex.Message);
                return 2;
            }
        }

        /// <summary>
        /// Builds the SVMInventory document of a machine: its system ID, operating system and devices, each device
        /// with one Application element that holds its component type and installed version.
        /// </summary>
        /// <param name="machine">The stand-in machine.</param>
        /// <returns>The inventory document (no namespace).</returns>
        public static XDocument CreateInventory(MachineFile machine)
        {
            XElement computer = machine.Root.Element("ComputerSystem");
            XElement os = machine.Root.Element("OperatingSystem");

            var root = new XElement("SVMInventory",
                new XAttribute("lang", "en"),
                new XAttribute("schemaVersion", "1.0"),
                new XAttribute("timeStamp", DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture)),
                new XElement("System", new XAttribute("systemID", (string)computer?.Attribute("SystemId") ?? string.Empty)),
                CreateOperatingSystem(os));

            foreach (XElement item in machine.Items("Devices"))
            {
                root.Add(CreateDevice(item));
            }

            return new XDocument(root);
        }

        private static XElement CreateOperatingSystem(XElement os)
        {
            string[] version = ((string)os?.Attribute("Version") ?? string.Empty).Split('.');
            string manufacturer = (string)os?.Attribute("Manufacturer") ?? string.Empty;
            string architecture = ((string)os?.Attribute("OSArchitecture") ?? string.Empty).StartsWith("64", StringComparison.Ordinal) ? "x64" : "x86";

            return new XElement("OperatingSystem",
                new XAttribute("osVendor", manufacturer.Split(' ').First()),
                new XAttribute("osArch", architecture),
                new XAttribute("majorVersion", version.Length > 0 ? version[0] : string.Empty),
                new XAttribute("minorVersion", version.Length > 1 ? version[1] : "0"),
                new XAttribute("spMajorVersion", (string)os?.Attribute("ServicePackMajorVersion") ?? "0"),
                new XAttribute("spMinorVersion", (string)os?.Attribute("ServicePackMinorVersion") ?? "0"),
                new XAttribute("buildNumber", (string)os?.Attribute("BuildNumber") ?? (version.Length > 2 ? version[2] : string.Empty)));
        }

        /// <summary>
        /// A machine device as the collector reports it: PCI devices by their PCI IDs (no component ID), other
        /// devices by component ID; DCH IDs (hardwareID, softwareComponentClassID, extensionID, packageFamilyName)
        /// as they are.
        /// </summary>
        private static XElement CreateDevice(XElement item)
        {
            bool isPci = item.Attribute("vendorID") != null;
            var device = new XElement("Device",
                item.Attributes().Where(attribute => !_ApplicationAttributes.Contains(attribute.Name.LocalName) &&
                                                     !(isPci && attribute.Name.LocalName == "componentID"))
                                 .Select(attribute => new XAttribute(attribute.Name.LocalName, attribute.Value)));

            if (item.Attribute("componentType") != null || item.Attribute("version") != null)
            {
                device.Add(new XElement("Application",
                    new XAttribute("componentType", (string)item.Attribute("componentType") ?? string.Empty),
                    new XAttribute("version", (string)item.Attribute("version") ?? string.Empty),
                    new XAttribute("packageVersion", (string)item.Attribute("packageVersion") ?? (string)item.Attribute("version") ?? string.Empty),
                    new XAttribute("display", (string)item.Attribute("display") ?? string.Empty)));
            }

            return device;
        }

        private static string Unquote(string value)
        {
            return value.Trim().Trim('"');
        }
    }
}
