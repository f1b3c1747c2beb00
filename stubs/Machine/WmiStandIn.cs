// Stand-in for WMI (System.Management, which Mono does not implement): serves the WMI classes that
// Torritix.Obviria.FrameworkCore.WMI reads from the stand-in machine file, and carries out their methods (reboot,
// restore point, BitLocker suspend, TPM state) on that file, logging each one there. Never touches the real computer.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Torritix.Stubs.Machine
{
    /// <summary>
    /// WMI over the stand-in machine: instances are property bags (attribute values as strings, repeated child
    /// elements as string arrays), as System.Management would hand them over before conversion.
    /// </summary>
    public static class WmiStandIn
    {
        /// <summary>
        /// The BitLocker result code of a method on a locked volume (FVE_E_LOCKED_VOLUME).
        /// </summary>
        public const uint LockedVolume = 0x80310000;

        /// <summary>
        /// Gets all instances of a WMI class.
        /// </summary>
        /// <param name="wmiNamespace">The WMI namespace (the class names served are unique, so it is only reported).</param>
        /// <param name="className">The WMI class name.</param>
        /// <param name="path">The machine file; null for the default one.</param>
        /// <returns>One property bag per instance.</returns>
        public static IList<IDictionary<string, object>> GetInstances(string wmiNamespace, string className, string path = null)
        {
            MachineFile machine = MachineFile.Load(path);
            XElement root = machine.Root;
            switch (className)
            {
                case "Win32_ComputerSystem":
                    return One(root.Element("ComputerSystem"), ComputerSystem);
                case "Win32_BIOS":
                    return One(root.Element("BIOS"), null);
                case "Win32_OperatingSystem":
                    return One(root.Element("OperatingSystem"), os => os["LocalDateTime"] = MachineFile.Now());
                case "Win32_Tpm":
                    return One(root.Element("Tpm"), null);
                case "Win32_Volume":
                    return machine.Items("Volumes").Select(volume => Properties(volume)).ToList();
                case "Win32_EncryptableVolume":
                    return machine.Items("Volumes").Where(volume => volume.Element("BitLocker") != null).Select(EncryptableVolume).ToList();
                case "SystemRestore":
                    return machine.Items("RestorePoints").Select(RestorePoint).ToList();
                default:
                    throw new NotSupportedException($"The stand-in machine has no WMI class {wmiNamespace}:{className}.");
            }
        }

        /// <summary>
        /// Runs a WMI method on the stand-in machine and logs it there.
        /// </summary>
        /// <param name="className">The WMI class name.</param>
        /// <param name="instance">The instance the method runs on (its key property is used); null for a static method.</param>
        /// <param name="methodName">The method name.</param>
        /// <param name="inParameters">The input parameters by name.</param>
        /// <param name="outParameters">Receives the output parameters by name.</param>
        /// <param name="path">The machine file; null for the default one.</param>
        /// <returns>The method's ReturnValue.</returns>
        public static uint InvokeMethod(string className, IDictionary<string, object> instance, string methodName,
            IDictionary<string, object> inParameters, IDictionary<string, object> outParameters, string path = null)
        {
            return MachineFile.Change(machine =>
            {
                uint result = Invoke(machine, className, instance, methodName, inParameters, outParameters);
                string subject = instance != null && instance.TryGetValue("DeviceID", out object id) ? " on " + id : string.Empty;
                string arguments = string.Join(", ", inParameters.Select(parameter => parameter.Key + "=" + parameter.Value));
                machine.Log($"WMI {className}.{methodName}({arguments}){subject} returned {result}");
                return result;
            }, path);
        }

        private static uint Invoke(MachineFile machine, string className, IDictionary<string, object> instance, string methodName,
            IDictionary<string, object> inParameters, IDictionary<string, object> outParameters)
        {
            switch (className + "." + methodName)
            {
                case "Win32_OperatingSystem.Reboot":
                    machine.Reboot("Win32_OperatingSystem.Reboot");
                    return 0;
                case "SystemRestore.CreateRestorePoint":
                    return CreateRestorePoint(machine, inParameters);
                case "Win32_Tpm.IsActivated":
                case "Win32_Tpm.IsEnabled":
                case "Win32_Tpm.IsOwned":
                    outParameters[methodName] = (bool?)machine.Root.Element("Tpm")?.Attribute(methodName + "_InitialValue") ?? false;
                    return 0;
                case "Win32_EncryptableVolume.GetProtectionStatus":
                case "Win32_EncryptableVolume.GetConversionStatus":
                case "Win32_EncryptableVolume.DisableKeyProtectors":
                    return BitLockerMethod(machine, (string)instance["DeviceID"], methodName, inParameters, outParameters);
                default:
                    throw new NotSupportedException($"The stand-in machine has no WMI method {className}.{methodName}.");
            }
        }

        private static uint BitLockerMethod(MachineFile machine, string deviceId, string methodName,
            IDictionary<string, object> inParameters, IDictionary<string, object> outParameters)
        {
            XElement bitLocker = machine.Items("Volumes").Single(volume => (string)volume.Attribute("DeviceID") == deviceId).Element("BitLocker");
            if ((int?)bitLocker.Attribute("LockStatus") == 1)
            {
                return LockedVolume;
            }
            switch (methodName)
            {
                case "GetProtectionStatus":
                    outParameters["ProtectionStatus"] = (uint?)bitLocker.Attribute("ProtectionStatus") ?? 0u;
                    break;
                case "GetConversionStatus":
                    outParameters["ConversionStatus"] = (uint?)bitLocker.Attribute("ConversionStatus") ?? 0u;
                    outParameters["EncryptionPercentage"] = (uint?)bitLocker.Attribute("EncryptionPercentage") ?? 0u;
                    outParameters["EncryptionFlags"] = 0u;
                    outParameters["WipingStatus"] = 0u;
                    outParameters["WipingPercentage"] = 0u;
                    break;
                case "DisableKeyProtectors":
                    // Suspended: unprotected until DisableCount reboots have passed (0: until resumed by hand).
                    bitLocker.SetAttributeValue("ProtectionStatus", 0);
                    uint disableCount = Convert.ToUInt32(inParameters["DisableCount"], CultureInfo.InvariantCulture);
                    bitLocker.SetAttributeValue("SuspendedReboots", disableCount == 0 ? null : (object)disableCount);
                    break;
            }
            return 0;
        }

        private static uint CreateRestorePoint(MachineFile machine, IDictionary<string, object> inParameters)
        {
            uint eventType = Convert.ToUInt32(inParameters["EventType"], CultureInfo.InvariantCulture);
            // BEGIN_SYSTEM_CHANGE (100) and BEGIN_NESTED_SYSTEM_CHANGE (102) make a restore point; the END events close it.
            if (eventType == 100 || eventType == 102)
            {
                XElement points = machine.Root.Element("RestorePoints");
                if (points == null)
                {
                    points = new XElement("RestorePoints");
                    machine.Root.Add(points);
                }
                int sequence = points.Elements().Select(point => (int?)point.Attribute("SequenceNumber") ?? 0).DefaultIfEmpty(0).Max() + 1;
                points.Add(new XElement("RestorePoint",
                    new XAttribute("SequenceNumber", sequence),
                    new XAttribute("Description", inParameters["Description"] ?? string.Empty),
                    new XAttribute("CreationTime", MachineFile.Now()),
                    new XAttribute("EventType", eventType),
                    new XAttribute("RestorePointType", inParameters["RestorePointType"])));
            }
            return 0;
        }

        private static IList<IDictionary<string, object>> One(XElement element, Action<IDictionary<string, object>> complete)
        {
            var instances = new List<IDictionary<string, object>>();
            if (element != null)
            {
                IDictionary<string, object> properties = Properties(element);
                complete?.Invoke(properties);
                instances.Add(properties);
            }
            return instances;
        }

        private static void ComputerSystem(IDictionary<string, object> properties)
        {
            // The system ID is the inventory collector's, not a WMI property.
            properties.Remove("SystemId");
        }

        private static IDictionary<string, object> EncryptableVolume(XElement volume)
        {
            IDictionary<string, object> properties = Properties(volume.Element("BitLocker"));
            properties.Remove("SuspendedReboots");
            properties.Remove("LockStatus");
            properties.Remove("EncryptionPercentage");
            properties["DeviceID"] = (string)volume.Attribute("DeviceID");
            properties["DriveLetter"] = (string)volume.Attribute("DriveLetter");
            return properties;
        }

        private static IDictionary<string, object> RestorePoint(XElement point)
        {
            IDictionary<string, object> properties = Properties(point);
            if (properties.TryGetValue("CreationTime", out object creationTime))
            {
                // SystemRestore.CreationTime is a DMTF datetime string in WMI.
                DateTime time = DateTime.Parse((string)creationTime, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal);
                properties["CreationTime"] = time.ToString("yyyyMMddHHmmss.ffffff", CultureInfo.InvariantCulture) + "+000";
            }
            return properties;
        }

        /// <summary>
        /// Reads an element as a WMI property bag: attributes are values, repeated leaf children are arrays.
        /// </summary>
        private static IDictionary<string, object> Properties(XElement element)
        {
            var properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (XAttribute attribute in element.Attributes())
            {
                properties[attribute.Name.LocalName] = attribute.Value;
            }
            foreach (IGrouping<string, XElement> array in element.Elements().Where(child => !child.HasElements && !child.HasAttributes).GroupBy(child => child.Name.LocalName))
            {
                properties[array.Key] = array.Select(item => item.Value).ToArray();
            }
            return properties;
        }
    }
}
