/*
 * Parses an inventory XML document once at construction and exposes its System, OperatingSystem
 * and Device sections as InvCol objects. The constructor requires the SVMInventory root. Each
 * section getter checks for its own node, builds its object on the first successful call under a
 * shared lock, caches it, and returns that same cached instance afterwards. GetSystemID, GetDevice
 * and IsComponentID build on these getters, so they can throw the same wrapped
 * ApplicationException when a section is missing. The static IsICDataInvalid checks a file for the
 * same four parts without building any objects.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Logger = Torritix.Obviria.Logger.LogManager;

namespace Torritix.Obviria.Update.Operations.Domain.LegacyRALTARIO.Common.ICObjects
{
    public class ScanInventory
    {
        /// <summary>
        /// Fallback architecture used when the OperatingSystem node has no osArch attribute or an
        /// empty one.
        /// </summary>
        const string X86 = "x86";

        const string X64 = "x64";

        // Attributes
        const string ATTR_COMPONENT_ID = "componentID";

        const string ATTR_APP_COMPONENT_TYPE = "componentType";

        const string ATTR_APP_VERSION = "version";

        const string ATTR_APP_PACKAGE_VERSION = "packageVersion";

        const string ATTR_VENDOR_ID = "vendorID";

        const string ATTR_SUBVENDOR_ID = "subVendorID";

        const string ATTR_DEVICE_ID = "deviceID";

        const string ATTR_SUBDEVICE_ID = "subDeviceID";

        const string ATTR_DISPLAY = "display";

        const string ATTR_SYSTEM_ID = "systemID";

        const string ATTR_OS_VENDER = "osVendor";

        const string ATTR_OS_ARCHITECTURE = "osArch";

        const string ATTR_OS_VER_MAJOR = "majorVersion";

        const string ATTR_OS_VER_MINOR = "minorVersion";

        const string ATTR_OS_SP_VER_MAJOR = "spMajorVersion";

        const string ATTR_OS_SP_VER_MINOR = "spMinorVersion";

        const string ATTR_OS_BUILD_NUMBER = "buildNumber";

        const string ATTR_TIMESTAMP = "timeStamp";

        const string ATTR_SERVICE_TAG = "serviceTag";

        const string ATTR_PNP_ID = "pnpID";

        const string ATTR_ACPI_ID = "acpiID";

        const string ATTR_PNP_PRODUCT_ID = "pnpProductID";

        const string ATTR_HARDWARE_ID = "hardwareID";

        const string ATTR_SOFTWARE_COMPONENT_CLASS_ID = "softwareComponentClassID";

        const string ATTR_PACKAGE_FAMILY_NAME = "packageFamilyName";

        /// <summary>
        ///   Device Extension ID
        /// </summary>
        const string ATTR_EXTENSION_ID = "extensionID";
        // Elements
        const string ELM_DOC_ROOT = "SVMInventory";

        const string ELM_DISPLAY = "Display";

        const string ELM_DEVICE = "Device";

        const string ELM_SYSTEM = "System";

        const string ELM_APPLICATION = "Application";

        const string ELM_OS = "OperatingSystem";

        /// <summary>
        /// Parsed once in the constructor and only read afterwards; the getters and GetTimeStamp
        /// rely on its root node existing because the constructor rejects documents without it.
        /// </summary>
        readonly XDocument _inventoryXDoc;

        /// <summary>
        /// These three caches are filled by the matching getters. Null means not built yet, so a
        /// build that throws leaves them null and the next call tries again.
        /// </summary>
        private InvColOperatingSystem _operatingSystemInfo;

        private InvColSystem _systemInfo;

        private List<InvColDevice> _systemDevices;

        /// <summary>
        /// One lock shared by all three getters, so building any section blocks the others until it
        /// finishes.
        /// </summary>
        private object _sync = new object();

        private static readonly Torritix.Obviria.Logger.ILog Logger = Torritix.Obviria.Logger.LogManager.GetLogger(typeof(ScanInventory));

        /// <summary>
        /// Both a parse failure and a missing root are rethrown as a new ApplicationException
        /// wrapping the original, so callers see one exception type for bad input.
        /// </summary>
        public ScanInventory(string inventoryXml)
        {
            try
            {
                _inventoryXDoc = XDocument.Parse(inventoryXml);
            
                if (_inventoryXDoc.Element(ELM_DOC_ROOT) == null)
                {
                    throw new ApplicationException("Inventory missing or incorrect root node");
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex);
                throw new ApplicationException("Inventory XML data is invalid or corrupt", ex);
            }
        }

        public InvColSystem GetSystemInfo()
        {
            try
            {
                lock (_sync)
                {
                    if (_systemInfo != null)
                    {
                        return _systemInfo;
                    }

                    // The root is guaranteed by the constructor, so only the System child can be
                    // missing here; only the first System child is read.
                    var sysElm = _inventoryXDoc.Element(ELM_DOC_ROOT).Element(ELM_SYSTEM);
                    if (sysElm == null)
                    {
                        throw new ApplicationException($"Missing {ELM_SYSTEM} node");
                    }

                    // The string cast yields null, not an empty string, when systemID is absent,
                    // so SystemID can be null.
                    var sys = new InvColSystem { SystemID = (string) sysElm.Attribute(ATTR_SYSTEM_ID) };
                    _systemInfo = sys;
                    return sys;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex);
                // The missing-node exception thrown inside the lock is caught here too and wrapped
                // again; the inner exception tells which case occurred.
                throw new ApplicationException("Inventory missing or corrupt system info data", ex);
            }
        }

        public InvColOperatingSystem GetOperatingSystemInfo()
        {
            try
            {
                lock (_sync)
                {
                    if (_operatingSystemInfo != null)
                    {
                        return _operatingSystemInfo;
                    }

                    XElement osElm = _inventoryXDoc.Element(ELM_DOC_ROOT).Element(ELM_OS);
                    if (osElm == null)
                    {
                        throw new ApplicationException($"Missing {ELM_OS} node");
                    }

                    var os = new InvColOperatingSystem();
                    os.Vendor = (string) osElm.Attribute(ATTR_OS_VENDER);
                    var arch = (string) osElm.Attribute(ATTR_OS_ARCHITECTURE);
                    // Example: osArch="" or no osArch attribute gives Arch "x86", while
                    // osArch="x64" is kept as is.
                    if (string.IsNullOrEmpty(arch))
                    {
                        arch = X86;
                    }

                    os.Arch = arch;
                    // Unlike the device fields, these casts leave a missing attribute as null
                    // rather than an empty string.
                    os.MajorVersion = (string) osElm.Attribute(ATTR_OS_VER_MAJOR);
                    os.MinorVersion = (string) osElm.Attribute(ATTR_OS_VER_MINOR);
                    os.SPMajorVersion = (string) osElm.Attribute(ATTR_OS_SP_VER_MAJOR);
                    os.SPMinorVersion = (string) osElm.Attribute(ATTR_OS_SP_VER_MINOR);
                    os.BuildNumber = (string) osElm.Attribute(ATTR_OS_BUILD_NUMBER);
                    _operatingSystemInfo = os;
                    return os;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex);
                throw new ApplicationException("Inventory missing or corrupt OS data", ex);
            }
        }

        public List<InvColDevice> GetSystemDevices()
        {
            try
            {
                lock (_sync)
                {
                    if (_systemDevices != null)
                    {
                        return _systemDevices;
                    }

                    // Elements returns an empty sequence when there are no Device children, so
                    // that case is caught by the Count check below and reported as missing nodes.
                    var deviceElements = _inventoryXDoc.Element(ELM_DOC_ROOT).Elements(ELM_DEVICE);
                    if (deviceElements == null)
                    {
                        throw new ApplicationException($"Missing {ELM_DEVICE} nodes");
                    }

                    if (deviceElements.Count() == 0)
                    {
                        throw new ApplicationException($"Missing {ELM_DEVICE} nodes");
                    }

                    // Each Device element becomes one InvColDevice, in document order. Values read
                    // through GetAttributeValue come back as empty strings when the attribute is
                    // absent.
                    var devices = new List<InvColDevice>();
                    foreach (XElement deviceElm in deviceElements)
                    {
                        var device = new InvColDevice();
                        device.DeviceApplications = new List<InvColApplication>();
                        device.ComponentID = GetAttributeValue(deviceElm, ATTR_COMPONENT_ID);
                        device.VendorID = GetAttributeValue(deviceElm, ATTR_VENDOR_ID);
                        device.SubVendorID = GetAttributeValue(deviceElm, ATTR_SUBVENDOR_ID);
                        device.DeviceID = GetAttributeValue(deviceElm, ATTR_DEVICE_ID);
                        device.SubDeviceID = GetAttributeValue(deviceElm, ATTR_SUBDEVICE_ID);
                        device.Display = GetAttributeValue(deviceElm, ATTR_DISPLAY);
                        device.ServiceTag = GetAttributeValue(deviceElm, ATTR_SERVICE_TAG);
                        device.PnpID = GetAttributeValue(deviceElm, ATTR_PNP_ID);
                        device.AcpiID = GetAttributeValue(deviceElm, ATTR_ACPI_ID);
                        device.PnpProductID = GetAttributeValue(deviceElm, ATTR_PNP_PRODUCT_ID);
                        device.HardwareID = GetAttributeValue(deviceElm, ATTR_HARDWARE_ID);
                        device.SoftwareComponentClassID = GetAttributeValue(deviceElm, ATTR_SOFTWARE_COMPONENT_CLASS_ID);
                        device.PackageFamilyName = GetAttributeValue(deviceElm, ATTR_PACKAGE_FAMILY_NAME);
                        device.ExtensionID = GetAttributeValue(deviceElm, ATTR_EXTENSION_ID);

                        // Only direct Application children are read; a device with none keeps an
                        // empty, non-null DeviceApplications list.
                        IEnumerable<XElement> appElements = deviceElm.Elements(ELM_APPLICATION);
                        if (appElements != null)
                        {
                            foreach (XElement appElm in appElements)
                            {
                                var app = new InvColApplication();
                                app.ComponentType = GetAttributeValue(appElm, ATTR_APP_COMPONENT_TYPE);
                                app.PackageVersion = GetAttributeValue(
                                    appElm, 
                                    ATTR_APP_PACKAGE_VERSION);
                                app.Version = GetAttributeValue(appElm, ATTR_APP_VERSION);
                                app.Display = GetAttributeValue(appElm, ATTR_DISPLAY);
                                device.DeviceApplications.Add(app);
                            }
                        }

                        devices.Add(device);
                    }

                    // The same list instance is cached and returned on later calls, so changes a
                    // caller makes to it are seen by every later caller.
                    _systemDevices = devices;
                    return devices;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex);
                throw new ApplicationException("Inventory missing or corrupt system device data", ex);
            }
        }

        public string GetSystemID()
        {
            // Fills the cache through GetSystemInfo when needed, and exceptions from that call
            // propagate. The result is null if the System node has no systemID attribute.
            if (_systemInfo == null)
            {
                GetSystemInfo();
            }

            return _systemInfo.SystemID;
        }

        public DateTime GetTimeStamp()
        {
            // A missing or unparsable timeStamp attribute falls back to the current local time
            // instead of failing. For example, timeStamp="abc" or no attribute at all returns
            // DateTime.Now.
            XElement invroot = _inventoryXDoc.Element(ELM_DOC_ROOT);
            DateTime timeStamp;
            return DateTime.TryParse(
                GetAttributeValue(invroot, ATTR_TIMESTAMP), 
                out timeStamp)
                       ? timeStamp
                       : DateTime.Now;
        }

        /// <summary>
        /// Serializes the parsed document itself; the cached section objects play no part in the
        /// output.
        /// </summary>
        public override string ToString()
        {
            return _inventoryXDoc.ToString(SaveOptions.None);
        }

        /// <summary>
        /// Matches in two passes over GetSystemDevices and returns the first device in document
        /// order, or null. The first pass compares componentID exactly and case-sensitively; the
        /// second compares vendor and device IDs case-insensitively.
        /// </summary>
        public InvColDevice GetDevice(
            string deviceID, 
            string subDeviceID, 
            string subVendorID, 
            string vendorID,
            string componentID)
        {
            // check if devices has component id first.
            if (!string.IsNullOrWhiteSpace(componentID))
            {
                foreach (InvColDevice d in GetSystemDevices())
                {
                    if (!string.IsNullOrWhiteSpace(d.ComponentID))
                    {
                        if (string.Equals(d.ComponentID, componentID))
                        {
                            return d;
                        }
                    }
                }
            }

            // Without both deviceID and vendorID the second pass cannot match, so a failed
            // componentID lookup ends here with null.
            if (string.IsNullOrWhiteSpace(deviceID) ||
                string.IsNullOrWhiteSpace(vendorID))
            {
                return null;
            }

            foreach (InvColDevice d in GetSystemDevices())
            {
                // Null, empty or "*" sub IDs act as wildcards. Example: vendorID "V1", deviceID
                // "D1", subVendorID "*" and subDeviceID "" match any device with vendor V1 and
                // device D1, whatever its sub IDs.
                if (d.SubVendorID != null && d.SubDeviceID != null
                    && d.VendorID.Equals(vendorID, StringComparison.OrdinalIgnoreCase)
                    && d.DeviceID.Equals(deviceID, StringComparison.OrdinalIgnoreCase)
                    && (d.SubVendorID.Equals(subVendorID, StringComparison.OrdinalIgnoreCase)
                        || string.IsNullOrEmpty(subVendorID) || subVendorID == "*")
                    && (d.SubDeviceID.Equals(subDeviceID, StringComparison.OrdinalIgnoreCase)
                        || string.IsNullOrEmpty(subDeviceID) || subDeviceID == "*"))
                {
                    return d;
                }
            }

            return null;
        }

        /// <summary>
        /// Compares case-insensitively by lower-casing both sides. Null or empty input returns
        /// false without loading devices. Otherwise GetSystemDevices runs if needed, and its
        /// exception, such as for an inventory without Device nodes, is rethrown.
        /// </summary>
        public bool IsComponentID(string cID)
        {
            try
            {
                bool isComponentId = false;
                if (string.IsNullOrEmpty(cID))
                {
                    return isComponentId;
                }

                if (_systemDevices == null)
                {
                    GetSystemDevices();
                }
            
                foreach (InvColDevice device in _systemDevices)
                {
                    if (device.ComponentID.ToLower() == cID.ToLower())
                    {
                        isComponentId = true;
                        break;
                    }
                }

                return isComponentId;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex);
                throw;
            }
        }

        /// <summary>
        /// Loads the file with XmlDocument with external resolution disabled, then reparses its
        /// markup as an XDocument. Returns true at the first missing part, checked in the order
        /// root, System, OperatingSystem, Device, and logs which one. A file that cannot be read or
        /// parsed throws an ApplicationException naming the file rather than returning true.
        /// </summary>
        public static bool IsICDataInvalid(string inventoryXmlFile)
        {
            XmlDocument xmlDoc = new XmlDocument { XmlResolver = null };
            try
            {
                xmlDoc.Load(inventoryXmlFile);
                XDocument inventoryXml = XDocument.Parse(xmlDoc.InnerXml);

                if (inventoryXml.Element(ELM_DOC_ROOT) == null)
                {
                    Logger.Info("Inventory missing or incorrect root node");
                    return true;
                }

                if (inventoryXml.Element(ELM_DOC_ROOT)?.Element(ELM_SYSTEM) == null)
                {
                    Logger.Info("Missing System node");
                    return true;
                }

                if (inventoryXml.Element(ELM_DOC_ROOT)?.Element(ELM_OS) == null)
                {
                    Logger.Info("Missing OperatingSystem node");
                    return true;
                }

                if (inventoryXml.Element(ELM_DOC_ROOT)?.Elements(ELM_DEVICE) == null ||
                    !(inventoryXml.Element(ELM_DOC_ROOT)?.Elements(ELM_DEVICE)).Any())
                {
                    Logger.Info("Missing Device nodes");
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex);
                throw new ApplicationException("Invalid inventory data found " + inventoryXmlFile, ex);
            }
        }

        /// <summary>
        /// Returns the attribute's text, or an empty string when the attribute name is null or
        /// empty, the element is null, or the attribute is absent, so callers can store the result
        /// without null checks.
        /// </summary>
        private string GetAttributeValue(XElement elem, string attribute)
        {
            try
            {
                var attrValue = string.Empty;

                if (attribute == null || string.IsNullOrEmpty(attribute.ToString()))
                {
                    return attrValue;
                }

                if ((elem != null) && (elem.HasAttributes) && (elem.Attribute(attribute) != null))
                {
                    attrValue = elem.Attribute(attribute).Value;
                }

                return attrValue;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex);
                throw;
            }
        }
    }
}
