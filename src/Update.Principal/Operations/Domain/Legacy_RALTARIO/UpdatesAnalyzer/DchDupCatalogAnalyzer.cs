using System.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using XmlModels = Torritix.Obviria.Update.XmlModels;
using Domain = Torritix.Obviria.Update.Operations.Domain;
using ICObjects = Torritix.Obviria.Update.Operations.Domain.LegacyRALTARIO.Common.ICObjects;
using Torritix.Obviria.Update.Operations.Domain.LegacyRALTARIO.Common;
using Torritix.Obviria.Update.Operations.Domain.LegacyRALTARIO.UpdatesAnalyzer;

namespace Torritix.Obviria.Update.Operations.Domain.Legacy_RALTARIO.UpdatesAnalyzer
{
    /// <summary>
    /// Determines whether DCH component is already exists on the system or not.
    /// </summary>
    public class DchDupCatalogAnalyzer
    {
        /// <summary>
        /// For Logging
        /// </summary>
        private static readonly Torritix.Obviria.Logger.ILog _Logger = Torritix.Obviria.Logger.LogManager.GetLogger(typeof(DchDupCatalogAnalyzer));

        ///<summary>
        /// Device with INF type Base.
        ///</summary>
        private const string INF_TYPE_BASE = "Base";

        /// <summary>
        /// Device with INF type Component.
        ///</summary>
        private const string INF_TYPE_COMPONENT = "Component";

        /// <summary>
        /// Device with INF type Extension.
        ///</summary>
        private const string INF_TYPE_EXTENSION = "Extension";

        /// <summary>
        /// Device with INF type App.
        ///</summary>
        private const string INF_TYPE_APP = "App";

        /// <summary>
        /// Time stamp format.
        /// </summary>
        private const string TIME_STAMP_FORMAT = "yyyy-MM-ddTHH:mm:sszzz";

        /// <summary>
        /// Determines DCH component update in the catalog has already lesser or equal version as compared to available installed version on inventory.
        /// </summary>
        /// <param name="catalogComponent">DCH Component</param>
        /// <param name="inventoryDevices">List of Inventory devices.</param>
        /// <returns>If true then removes the catalog component from list of updates else continues.</returns>
        internal static bool IsInventoryNewerThanDCHCatalog(XmlModels.SoftwareComponent catalogComponent, List<ICObjects.InvColDevice> inventoryDevices)
        {
            Trace.WriteLine("Determining if " + catalogComponent.ReleaseID + " is already installed or "
                            + "not.");
            // Returns true at the first catalog device and inventory device pair that both matches
            // and passes IsDCHComponentNotApplicable. Empty device lists on either side give
            // false.
            foreach (XmlModels.ComponentDCHDevice cmpSupportedDevice in catalogComponent.SupportedDCHDevices.Devices)
            {
                foreach (ICObjects.InvColDevice invDevice in inventoryDevices)
                {
                    if (cmpSupportedDevice.InfType.Equals(INF_TYPE_BASE,
                        StringComparison.OrdinalIgnoreCase) && cmpSupportedDevice?.PCI != null && cmpSupportedDevice.PCI.Any())
                    {
                        foreach (XmlModels.ComponentDevicePciInfo pciInfo in cmpSupportedDevice.PCI)
                        {
                            if (CommonCatalogAnalyzer.IsPciMatch(invDevice, pciInfo))
                            {
                                Trace.WriteLine("PCI device match found for device id:" + invDevice.DeviceID +
                                                " vendor id:" + invDevice.VendorID + ".");
                                if (IsDCHComponentNotApplicable(cmpSupportedDevice, invDevice))
                                {
                                    Trace.WriteLine("Component type and version match found.");
                                    return true;
                                }
                            }
                        }

                        // A Base device that lists PCI entries is judged by PCI only. It never
                        // falls through to the generic hardware ID check below, even when none of
                        // its PCI entries matched this inventory device.
                        continue;
                    }

                    if (IsInfTypeDeviceIdMatch(cmpSupportedDevice, invDevice) &&
                        IsDCHComponentNotApplicable(cmpSupportedDevice, invDevice))
                    {
                        Trace.WriteLine("Component type and version match found.");
                        return true;
                    }
                }
            }

            Trace.WriteLine("Inf type match not found or higher version found for " + catalogComponent.ReleaseID +
                            ".");
            return false;
        }

        /// <summary>
        /// Determines whether the dch component is not applicable as catalog component has lesser or equal version as compared to inventory one.
        /// </summary>
        /// <param name="supportedComponent">Catalog supported component information.</param>
        /// <param name="invDevice">Inventory device.</param>
        /// <returns>True if update is not required else false.</returns>
        private static bool IsDCHComponentNotApplicable(XmlModels.ComponentDCHDevice supportedComponent, ICObjects.InvColDevice invDevice)
        {
            foreach (ICObjects.InvColApplication application in invDevice.DeviceApplications)
            {
                // Unlike IsDCHComponentApplicable, every application of the matching type is
                // tried, and any one passing the version test is enough. Applications with an
                // empty ComponentType never match, even against an empty catalog type. A device
                // with no applications gives false.
                if (!string.IsNullOrEmpty(application.ComponentType) &&
                    string.Equals(application.ComponentType, supportedComponent.ComponentType,
                        StringComparison.OrdinalIgnoreCase))
                {
                    if (CommonCatalogAnalyzer.IsComponentVersionLowerOrEqual(
                        supportedComponent.Version, application, true))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Determines if inventory device matches the inf type devices based on its inf type.
        /// </summary>
        /// <param name="componentSupportedDCHDevice">DCH device supported for catalog component.</param>
        /// <param name="invDevice">Inventory device instance.</param>
        /// <returns>True if the device instance matches InfType instance.</returns>
        private static bool IsInfTypeDeviceIdMatch(XmlModels.ComponentDCHDevice componentSupportedDCHDevice,
            ICObjects.InvColDevice invDevice)
        {
            // Compare the inf type device's with inventory device instances.
            if (BaseDeviceMatchCheck(componentSupportedDCHDevice, invDevice)
                || ComponentDeviceMatchCheck(componentSupportedDCHDevice, invDevice)
                || ExtensionDeviceMatchCheck(componentSupportedDCHDevice, invDevice)
                || AppDeviceMatchCheck(componentSupportedDCHDevice, invDevice))
            {
                // Each check is gated by its own InfType, so at most one of the four can succeed.
                return true;
            }

            return false;
        }

        //Base device match check
        internal static bool BaseDeviceMatchCheck(XmlModels.ComponentDCHDevice componentSupportedDCHDevice, ICObjects.InvColDevice invDevice)
        {
            if (componentSupportedDCHDevice.InfType.Equals(INF_TYPE_BASE,
                        StringComparison.OrdinalIgnoreCase))
            {
                if (componentSupportedDCHDevice?.Generic != null)
                {
                    // string.Equals without a comparison type is ordinal and case-sensitive, so a
                    // generic ID must equal the hardware ID exactly. Extension and app IDs below
                    // are compared ignoring case. A null HardwareID or a null Generic list never
                    // matches.
                    if (invDevice?.HardwareID != null && componentSupportedDCHDevice.Generic.Any(item =>
                       string.Equals(item, invDevice.HardwareID)))
                    {
                        Trace.WriteLine("Base device match found with inventory HardwareID " +
                                        invDevice.HardwareID + ".");
                        return true;
                    }
                }
            }
            return false;
        }

        //Component device match check
        internal static bool ComponentDeviceMatchCheck(XmlModels.ComponentDCHDevice componentSupportedDCHDevice, ICObjects.InvColDevice invDevice)
        {
            if (componentSupportedDCHDevice.InfType.Equals(INF_TYPE_COMPONENT,
               StringComparison.OrdinalIgnoreCase))
            {
                if (componentSupportedDCHDevice?.Generic != null)
                {
                    // As with the base check, the class ID must equal a generic ID exactly, case
                    // included. A null class ID never matches.
                    if (invDevice?.SoftwareComponentClassID != null && componentSupportedDCHDevice.Generic.Any(item =>
                                      string.Equals(item, invDevice.SoftwareComponentClassID)))
                    {
                        Trace.WriteLine("Component device match found with inventory SoftwareComponentClassID "
                                        + invDevice.SoftwareComponentClassID + ".");
                        return true;
                    }
                }
            }
            return false;
        }

        //Extension device match check
        internal static bool ExtensionDeviceMatchCheck(XmlModels.ComponentDCHDevice componentSupportedDCHDevice, ICObjects.InvColDevice invDevice)
        {
            if ((componentSupportedDCHDevice.InfType.Equals(INF_TYPE_EXTENSION,
                StringComparison.OrdinalIgnoreCase))
                && componentSupportedDCHDevice != null && componentSupportedDCHDevice.Id != null &&
                invDevice?.ExtensionID != null && componentSupportedDCHDevice.Id.Equals(invDevice.ExtensionID,
                    StringComparison.OrdinalIgnoreCase))
            {
                Trace.WriteLine("Extension device match found with inventory ExtensionID " +
                                invDevice.ExtensionID + ".");
                return true;
            }
            return false;
        }

        //App device match check
        internal static bool AppDeviceMatchCheck(XmlModels.ComponentDCHDevice componentSupportedDCHDevice, ICObjects.InvColDevice invDevice)
        {
            if (componentSupportedDCHDevice.InfType.Equals(INF_TYPE_APP,
                       StringComparison.OrdinalIgnoreCase) && componentSupportedDCHDevice != null &&
                       componentSupportedDCHDevice.Id != null && invDevice?.PackageFamilyName != null &&
                       componentSupportedDCHDevice.Id.Equals(invDevice.PackageFamilyName,
                           StringComparison.OrdinalIgnoreCase))
            {
                Trace.WriteLine("Application match found with inventory PackageFamilyName " +
                                invDevice.PackageFamilyName + ".");
                return true;
            }
            return false;
        }

        /// <summary>
        /// Determines if the inventory device is a DCH component device update with respect to softwareComponent.
        /// </summary>
        /// <param name="inventoryDevice">Instance of inventory device.</param>
        /// <param name="softwareComponent">DCH component.</param>
        /// <param name="compareVersion">Flag to compare version of inventory and semcomponent device.</param>
        /// <returns>DCHUpdateResult instance containing update status ,match type and individual device info.</returns>
        internal static ComponentDeviceUpdateResult IsComponentADchDeviceUpdate(
            ICObjects.InvColDevice inventoryDevice, XmlModels.SoftwareComponent softwareComponent,
            bool compareVersion = true)
        {
            try
            {
                bool isInventoryEqualNotApplicable = false;
                // The result starts as a non-update, so returning it unchanged means no update was
                // found.
                ComponentDeviceUpdateResult result = new ComponentDeviceUpdateResult();
                // Iterate through each catalog component's supported devices parsing for PCI, generic & extn match.
                foreach (XmlModels.ComponentDCHDevice componentDchDevice in softwareComponent.SupportedDCHDevices
                    .Devices)
                {
                    if (componentDchDevice
                            .InfType.Equals(INF_TYPE_BASE, StringComparison.OrdinalIgnoreCase) &&
                        componentDchDevice != null && componentDchDevice.PCI.Any())
                    {
                        // Each PCI-bearing Base device replaces result, and the loop stops only on
                        // an update. A PCI device that does not match leaves an empty non-update
                        // result, and a Base device with PCI entries is never retried by generic
                        // ID.
                        result = FindPCIDeviceMatch(softwareComponent, componentDchDevice, inventoryDevice,
                            compareVersion);
                        if (result.IsUpdate)
                        {
                            break;
                        }

                        continue;
                    }

                    if (FindInfTypeDeviceMatch(componentDchDevice, inventoryDevice, out DchDeviceMatchType dchInfType))
                    {
                        // Found a device match, check if the device's applicability based on version.
                        switch (dchInfType)
                        {
                            // Handle switch as per legacy design (stop evaluating further devices)
                            case DchDeviceMatchType.BasePCI:
                                _Logger.Info("[" + softwareComponent.ReleaseID +
                                                    "] is encountered an error.");
                                return result;

                            // Handle switch as per legacy design (Device match found but devices are not lesser - break)
                            case DchDeviceMatchType.BaseGeneric:
                                // Equal versions count as well. The out flag makes an inventory
                                // version equal to the catalog one produce a result with IsUpdate
                                // set, just like an older one. With compareVersion false, a
                                // component type match alone is enough.
                                if (IsDCHComponentApplicable(componentDchDevice, inventoryDevice, compareVersion, out isInventoryEqualNotApplicable) || isInventoryEqualNotApplicable)
                                {
                                    result = SetComponentDeviceUpdateResultValues(softwareComponent, componentDchDevice, inventoryDevice, compareVersion);
                                    result.DchDeviceMatchType = DchDeviceMatchType.BaseGeneric;
                                    result.ICHardwareID = inventoryDevice.HardwareID;
                                    // HardwareID is non-null here because BaseDeviceMatchCheck
                                    // required it. This case-sensitive Equals mirrors that check,
                                    // so it finds the generic ID that produced the match.
                                    result.CatalogDchBaseDeviceGenericID = componentDchDevice.Generic
                                                       .FirstOrDefault(generic =>
                                                        inventoryDevice.HardwareID
                                                            .Equals(generic));
                                    Trace.WriteLine("[" + softwareComponent.ReleaseID +
                                                            "] found a base generic device match.");
                                    // The first matching, applicable device wins. A device that
                                    // matched but is not applicable is logged, and the next device
                                    // is tried.
                                    return result;
                                }

                                break;

                            // Handle switch as per legacy design (Device match found but devices are not lesser - break)
                            case DchDeviceMatchType.Component:
                                if (IsDCHComponentApplicable(componentDchDevice, inventoryDevice, compareVersion, out isInventoryEqualNotApplicable) || isInventoryEqualNotApplicable)
                                {
                                    result = SetComponentDeviceUpdateResultValues(softwareComponent, componentDchDevice, inventoryDevice, compareVersion);
                                    result.DchDeviceMatchType = DchDeviceMatchType.Component;
                                    result.ICSoftwareComponentClassID = inventoryDevice.SoftwareComponentClassID;
                                    // SoftwareComponentClassID is non-null here, and the exact
                                    // comparison mirrors ComponentDeviceMatchCheck, so this finds
                                    // the generic ID that matched.
                                    result.CatalogDchComponentDeviceGenericID =
                                        componentDchDevice
                                            .Generic.FirstOrDefault(generic =>
                                                inventoryDevice.
                                                    SoftwareComponentClassID.Equals(
                                                        generic));
                                    Trace.WriteLine("[" + softwareComponent.ReleaseID +
                                                    "] found a component device match.");
                                    return result;
                                }

                                break;

                            // Handle switch as per legacy design (Device match found but devices are not lesser - break)
                            case DchDeviceMatchType.Extension:
                                if (IsDCHComponentApplicable(componentDchDevice, inventoryDevice, compareVersion, out isInventoryEqualNotApplicable) || isInventoryEqualNotApplicable)
                                {
                                    result = SetComponentDeviceUpdateResultValues(softwareComponent, componentDchDevice, inventoryDevice,
                                        compareVersion);
                                    result.DchDeviceMatchType = DchDeviceMatchType.Extension;
                                    result.ICExtensionID = inventoryDevice.ExtensionID;
                                    result.CatalogDchExtensionID = componentDchDevice.Id;
                                    Trace.WriteLine("[" + softwareComponent.ReleaseID +
                                                    "] found a extension device match.");
                                    return result;
                                }

                                break;

                            // Handle switch as per legacy design (Device match found but devices are not lesser - break)
                            case DchDeviceMatchType.Appx:
                                if (IsDCHComponentApplicable(componentDchDevice, inventoryDevice, compareVersion, out isInventoryEqualNotApplicable) || isInventoryEqualNotApplicable)
                                {
                                    result = SetComponentDeviceUpdateResultValues(softwareComponent, componentDchDevice, inventoryDevice,
                                        compareVersion);
                                    result.DchDeviceMatchType = DchDeviceMatchType.Appx;
                                    result.ICPackageFamilyName = inventoryDevice.PackageFamilyName;
                                    result.CatalogDchAppxID = componentDchDevice.Id;
                                    Trace.WriteLine("[" + softwareComponent.ReleaseID +
                                                    "] found a appx device match.");
                                    return result;
                                }

                                break;

                            default:
                                break;
                        }

                        // The component with unknown type or without a lesser version is not a DCH update.
                        _Logger.Info(string.Format("{0} in [{1}] is not a DCH device update.", dchInfType,
                            softwareComponent.ReleaseID));
                    }
                }

                // Reached when no generic, component, extension or app match returned early.
                // IsUpdate is true here only when a PCI match broke the loop.
                return result;
            }
            catch (Exception e)
            {
                // throw; rethrows after tracing and keeps the original stack trace.
                Trace.WriteLine(e);
                throw;
            }
        }

        /// <summary>
        /// Finds PCI device match between catalog and inventory device instances.
        /// </summary>
        /// <param name="softwareComponent">Instance of DCH component.</param>
        /// <param name="componentDchDevice">DCH application instance.</param>
        /// <param name="inventoryDevice">Inventory device instance.</param>
        /// <param name="compareVersion">True if evaluation of component applicability depends on version of the components else false.</param>
        /// <returns>DchUpdateResult instance containing PCI device match and individual device information.</returns>
        private static ComponentDeviceUpdateResult FindPCIDeviceMatch(XmlModels.SoftwareComponent softwareComponent,
            XmlModels.ComponentDCHDevice componentDchDevice, ICObjects.InvColDevice inventoryDevice, bool compareVersion)
        {
            bool isInventoryEqualNotApplicable = false;
            ComponentDeviceUpdateResult result = new ComponentDeviceUpdateResult();
            // The loop does not stop at the first matching entry. Each match rewrites result, but
            // its fields depend on the component, the DCH device and the inventory device rather
            // than on pciInfo, so repeated matches give the same values. With no matching entry,
            // the fresh result with IsUpdate false is returned.
            foreach (XmlModels.ComponentDevicePciInfo pciInfo in componentDchDevice.PCI)
            {
                //Check for PCI match
                if (CommonCatalogAnalyzer.IsPciMatch(inventoryDevice, pciInfo)
                    && (IsDCHComponentApplicable(componentDchDevice, inventoryDevice, compareVersion, out isInventoryEqualNotApplicable) || isInventoryEqualNotApplicable))
                {
                    result = SetComponentDeviceUpdateResultValues(softwareComponent, componentDchDevice, inventoryDevice, compareVersion);
                    result.IsPciInfoMatch = true;
                    result.DchDeviceMatchType = DchDeviceMatchType.BasePCI;
                    result.ICPCIInfo = string.Format(@"PCI device ID:"
                                                     + inventoryDevice.DeviceID + @", Vendor ID:"
                                                     + inventoryDevice.VendorID + @", Sub device ID:"
                                                     + inventoryDevice.SubDeviceID + @", Sub vendor ID:"
                                                     + inventoryDevice.SubVendorID + @"");
                    Trace.WriteLine("[" + softwareComponent.ReleaseID +
                                    "] found a PCI device match. " + result.ICPCIInfo);
                }
            }

            return result;
        }

        /// <summary>
        /// Determines if an component is applicable to install on inventory.
        /// </summary>
        /// <param name="componentDchDevice">Instance of DCH Device.</param>
        /// <param name="inventoryDevice">Instance of inventory device.</param>
        /// <param name="isVersionConsidered">True if version match is required else false for only match check.</param>
        /// <returns>True if version of DCH is lesser, false if version of DCH is higher.</returns>
        private static bool IsDCHComponentApplicable(XmlModels.ComponentDCHDevice componentDchDevice,
            ICObjects.InvColDevice inventoryDevice, bool isVersionConsidered, out bool isInventoryEqualVersion)
        {
            // The out flag is cleared first so no value from an earlier call survives. It is set
            // only when versions are compared and found equal.
            isInventoryEqualVersion = false;
            foreach (ICObjects.InvColApplication deviceApplication in inventoryDevice.DeviceApplications)
            {
                if (!string.IsNullOrEmpty(deviceApplication.ComponentType))
                {
                    string icVersion =
                        CommonCatalogAnalyzer.GetIcAppVersion(deviceApplication, true);
                    bool isTypeMatch = string.Equals(deviceApplication.ComponentType,
                                               componentDchDevice.ComponentType,
                                               StringComparison.OrdinalIgnoreCase);
                    if (!isTypeMatch)
                    {
                        continue;
                    }

                    if (!isVersionConsidered)
                    {
                        // Without version comparison, a type match alone makes the component
                        // applicable, and the equal flag stays false.
                        return isTypeMatch;
                    }

                    // Only the first application whose component type matches decides; later
                    // applications of the same type are never looked at. If VersionCompare reports
                    // the inventory version lesser, this returns true. If it reports equal, this
                    // returns false but sets the out flag. If it reports greater, both stay false.
                    bool isInventoryOlder = ((Versioning.VersionCompare(icVersion, componentDchDevice.Version)) ==
                                           VersionCompareResult.VersionLesser);
                    isInventoryEqualVersion = (Versioning.VersionCompare(icVersion, componentDchDevice.Version) ==
                                          VersionCompareResult.VersionEqual) && isTypeMatch;
                    return (isTypeMatch && isInventoryOlder);
                }
            }

            return false;
        }

        /// <summary>
        /// Determines the match type of INF device type by evaluating the catalog ans inventory device instances.
        /// </summary>
        /// <param name="componentDchDevice">Supported DCH device instance.</param>
        /// <param name="inventoryDevice">COntains inventory device instance.</param>
        /// <param name="dchInfType">Outputs the match type.</param>
        /// <returns>True if a inf type match is found else false.</returns> 
        private static bool FindInfTypeDeviceMatch(XmlModels.ComponentDCHDevice componentDchDevice, ICObjects.InvColDevice inventoryDevice, out DchDeviceMatchType dchInfType)
        {

            // Evaluate base devices
            if (BaseDeviceMatchCheck(componentDchDevice, inventoryDevice))
            {
                // Each check tests a different InfType, so at most one branch can succeed and the
                // order only affects how many checks run.
                dchInfType = DchDeviceMatchType.BaseGeneric;
            }

            // Evaluate component devices
            else if (ComponentDeviceMatchCheck(componentDchDevice, inventoryDevice))
            {
                dchInfType = DchDeviceMatchType.Component;
            }

            // Evaluate extension devices
            else if (ExtensionDeviceMatchCheck(componentDchDevice, inventoryDevice))
            {
                dchInfType = DchDeviceMatchType.Extension;
            }

            // Evaluate app devices
            else if (AppDeviceMatchCheck(componentDchDevice, inventoryDevice))
            {
                dchInfType = DchDeviceMatchType.Appx;
            }
            else
            {
                // Unknown goes with false; callers read the match type only when true is returned.
                dchInfType = DchDeviceMatchType.Unknown;
                return false;
            }

            return true;
        }


        /// <summary>
        /// Sets the DCH update result values to report after a device match is found.
        /// </summary>
        /// <param name="softwareComponent">SoftwareComponent instance in catalog.</param>
        /// <param name="componentDchDevice">ComponentDchDevice instance in catalog.</param>
        /// <param name="inventoryDevice">Inventory device instance.</param>
        /// <param name="compareVersion">True if version or time stamp of DCH is to be compared.</param>
        /// <returns>DchUpdateResult instance containing common update result info for all device type eval.</returns>
        private static ComponentDeviceUpdateResult SetComponentDeviceUpdateResultValues(XmlModels.SoftwareComponent softwareComponent, XmlModels.ComponentDCHDevice componentDchDevice, ICObjects.InvColDevice inventoryDevice, bool compareVersion)
        {
            ComponentDeviceUpdateResult result = new ComponentDeviceUpdateResult();

            // DeviceApplications is not empty here. Every caller first got true or the
            // equal-version flag from IsDCHComponentApplicable, and that needs at least one
            // application, so FirstOrDefault never yields null. Name and version come from the
            // first application, not necessarily the one whose component type matched.
            string icVersion = CommonCatalogAnalyzer.GetIcAppVersion(inventoryDevice.DeviceApplications.FirstOrDefault(), true);

            // IsUpdate is always true here; callers decide beforehand whether a match qualifies.
            result.IsUpdate = true;
            result.CatalogDeviceComponentID = componentDchDevice.ComponentID;
            result.ICDevName = inventoryDevice.DeviceApplications
                .FirstOrDefault()
                .Display;
            result.ICVersion = icVersion;
            result.CatalogName = (string)softwareComponent.Name.Display;
            result.CatalogVersion = componentDchDevice.Version;
            result.ICComponentID = inventoryDevice.ComponentID;

            return result;
        }

        /// <summary>
        /// Determines if timestamp of a component is later than other comparison component.
        /// </summary>
        /// <param name="firstCompTimeStamp">Time stamp of primary component.</param>
        /// <param name="secondCompTimeStamp">Time stamp of comparison component.</param>
        /// <returns>True if time stamp of primary component is higher.</returns>
        private static bool IsTimeStampLatest(string firstCompTimeStamp, string secondCompTimeStamp)
        {
            DateTime timestamp1;
            DateTime timestamp2;

            try
            {
                // The stamps carry an offset (zzz). ParseExact with default styles converts them
                // to local time, so two stamps written with different offsets still compare by
                // instant. A null argument throws ArgumentNullException, which is not caught here.
                timestamp1 = DateTime.ParseExact(firstCompTimeStamp, TIME_STAMP_FORMAT, CultureInfo.InvariantCulture);
            }
            catch (FormatException)
            {
                // An unreadable first stamp is never treated as later, even when the second one is
                // unreadable too.
                return false;
            }
            try
            {
                timestamp2 = DateTime.ParseExact(secondCompTimeStamp, TIME_STAMP_FORMAT, CultureInfo.InvariantCulture);
            }
            catch (FormatException)
            {
                // A readable first stamp counts as later than an unreadable second one.
                return true;
            }
            // Equal instants give false, so GetComponentForRemoval then removes the first
            // component.
            return (DateTime.Compare(timestamp1, timestamp2) > 0);
        }


        /// <summary>
        /// Gets the component for removal.
        /// </summary>
        /// <param name="firstDchComponent">The first DCH component.</param>
        /// <param name="secondDchComponent">The second DCH component.</param>
        /// <param name="compareResult">Version comparision result.</param>
        /// <param name="isMatchFound">Flag Returns is Match Found.</param>
        /// <returns></returns>
        internal static XmlModels.SoftwareComponent GetComponentForRemoval(
            XmlModels.SoftwareComponent firstDchComponent, XmlModels.SoftwareComponent secondDchComponent,
            Domain.LegacyRALTARIO.Common.VersionCompareResult compareResult, bool isMatchFound)
        {
            if (isMatchFound)
            {
                // compareResult compares first against second. Lesser marks the first as older and
                // removes it; Greater removes the second.
                if (compareResult == VersionCompareResult.VersionLesser)
                {
                    return firstDchComponent;
                }

                if (compareResult == VersionCompareResult.VersionGreater)
                {
                    return secondDchComponent;
                }

                // If comparison of versions is not conclusive then evaluate the timestamp of component.
                if (IsTimeStampLatest(firstDchComponent.Timestamp, secondDchComponent.Timestamp))
                {
                    // On a version tie, the component with the later timestamp is kept. If the
                    // timestamps are equal or the first one is unreadable, the first component is
                    // removed.
                    return secondDchComponent;
                }

                return firstDchComponent;
            }

            // Without a device match neither component is removed, and null tells the caller to
            // skip the pair.
            return default(XmlModels.SoftwareComponent);
        }

        /// <summary>
        /// Removes the superceded/obsolete DCH components.
        /// </summary>
        /// <param name="dchComponents">DCH components list.</param>
        /// <param name="report">Do we need to report.</param>
        /// <param name="updatedDCHComponents">Updated DCH components.</param>
        internal static void RemoveDCHCompsPrevVersions(List<XmlModels.SoftwareComponent> dchComponents, bool report,
            out List<XmlModels.SoftwareComponent> updatedDCHComponents)
        {
            string message = string.Empty;

            if (report)
            {
                message = "Eliminating redundant/obsolete DCH package versions ...";
                // AddReportMessage treats message as a format string, so any braces added to it
                // must be doubled.
                AddReportMessage(message);
                _Logger.Info(message);
            }

            updatedDCHComponents = new List<XmlModels.SoftwareComponent>();
            List<XmlModels.SoftwareComponent> removeComponents = new List<XmlModels.SoftwareComponent>();

            // This compares components pairwise, so n components cost up to n(n-1)/2
            // IsLatestDchComponent calls, plus linear Contains scans. A component already marked
            // is skipped on either side. Removal waits until after the loops so the indices stay
            // valid while iterating.
            for (int i = 0; i < dchComponents.Count; i++)
            {
                if (!removeComponents.Contains(dchComponents[i]))
                {
                    for (int j = i + 1; j < dchComponents.Count; j++)
                    {
                        if (!removeComponents.Contains(dchComponents[j]))
                        {
                            bool isMatchFlag = false;
                            VersionCompareResult result = IsLatestDchComponent(dchComponents[i], dchComponents[j],
                                out isMatchFlag);

                            // Gets the Component which shall be removed.
                            XmlModels.SoftwareComponent removeComponent = GetComponentForRemoval(dchComponents[i],
                                dchComponents[j], result, isMatchFlag);

                            if (removeComponent != null)
                            {
                                removeComponents.Add(removeComponent);

                                // If the removal component came from the DCH to remove the item from the list also break.
                                if (removeComponent.Equals(dchComponents[i]))
                                {
                                    // Once component i loses, it stops competing; later components
                                    // meet each other when they become i. Example with A, B, C,
                                    // where B is older than A and C newer than A: A against B
                                    // marks B, and A against C marks A and breaks. B is skipped as
                                    // i, so C is the only one left.
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            // List.Remove deletes the first element Equals to each marked component. dchComponents
            // is changed in place, and updatedDCHComponents ends up as that same list instance.
            removeComponents.ForEach(component => dchComponents.Remove(component));
            updatedDCHComponents = dchComponents;
        }

        /// <summary>
        /// Compares the DCH devices of two DCH supported instances and determines if there is a match between embedded device instances.
        /// </summary>
        /// <param name="firstComponentDevice">First DCH device instance</param>
        /// <param name="secondComponentDevice">second second DCH device instance</param>
        /// <param name="isMatchFlag">will be true if devices are matching else false</param>
        /// <returns>return the result of version comparison</returns>
        private static VersionCompareResult CompareDCHDevices(XmlModels.ComponentDCHDevice firstComponentDevice,
            XmlModels.ComponentDCHDevice secondComponentDevice, out bool isMatchFlag)
        {
            VersionCompareResult result = VersionCompareResult.VersionEqual;

            // Happy path is to check if two DCH devices are matching between 2 DCH components( firstComponentDevice vs secondComponentDevice).
            isMatchFlag = false;

            // Check if the inf types of the DCH device instances are identical.
            if (firstComponentDevice.InfType == secondComponentDevice.InfType &&
                firstComponentDevice.ComponentType == secondComponentDevice.ComponentType)
            {
                // Even best case scenario of match of DCH devices is avoided if the DCH are of different version(s).
                result = Versioning.VersionCompare(firstComponentDevice.Version,
                    secondComponentDevice.Version);

                // If versions are identical check using pciInfo.
                if (string.Equals(firstComponentDevice.InfType, INF_TYPE_BASE,
                        StringComparison.OrdinalIgnoreCase) &&
                    firstComponentDevice.PCI.Count != 0 && secondComponentDevice.PCI.Count != 0)
                {
                    // A PCI overlap with differing versions returns at once. With equal versions,
                    // the generic and Id checks still run even though the flag is already set.
                    if (CommonCatalogAnalyzer.IsComponentPciMatch(firstComponentDevice.PCI,
                        secondComponentDevice.PCI))
                    {
                        isMatchFlag = true;
                        if (result != VersionCompareResult.VersionEqual)
                        {
                            return result;
                        }
                    }
                }

                // If versions are identical check using generic.
                if (firstComponentDevice.Generic.Any(genericID => secondComponentDevice.Generic.Contains(genericID)))
                {
                    // Contains uses the default string comparer, so generic IDs must match
                    // exactly, including case.
                    isMatchFlag = true;
                    if (result != VersionCompareResult.VersionEqual)
                    {
                        return result;
                    }
                }

                // Happy path for extension check.
                if (!string.IsNullOrEmpty(firstComponentDevice.Id) && !string.IsNullOrEmpty(secondComponentDevice.Id) &&
                     string.Equals(firstComponentDevice.Id, secondComponentDevice.Id, StringComparison.OrdinalIgnoreCase))
                {
                    // Ids are compared ignoring case, and an empty Id on either side never
                    // matches.
                    isMatchFlag = true;
                    return result;
                }
            }

            // When nothing matched, result may still hold a version difference. Callers must read
            // it only together with isMatchFlag.
            return result;
        }

        /// <summary>
        /// Determines if a first component is latest than second component.
        /// </summary>
        /// <param name="firstComponent">Instance of DCH component 1.</param>
        /// <param name="secondComponent">Instance of catalog component 2.</param>
        /// <param name="isMatchFound">Returns if device match is found.</param>
        /// <returns>True if component 1 is latest else false.</returns>
        internal static VersionCompareResult IsLatestDchComponent(XmlModels.SoftwareComponent firstComponent,
            XmlModels.SoftwareComponent secondComponent, out bool isMatchFound)
        {
            VersionCompareResult result;
            isMatchFound = false;

            // Match components by sequentially comparing DCH devices for PCI,Generic,Extension match and eval version.
            foreach (XmlModels.ComponentDCHDevice firstComponentDevice in firstComponent.SupportedDCHDevices.Devices)
            {
                foreach (XmlModels.ComponentDCHDevice secondComponentDevice in
                    secondComponent.SupportedDCHDevices.Devices)
                {
                    result = CompareDCHDevices(firstComponentDevice, secondComponentDevice,
                        out bool outIsMatchFlag);

                    // The first matching device pair whose versions differ decides for the whole
                    // component. Later pairs and VendorVersion are then ignored.
                    if (outIsMatchFlag && result != VersionCompareResult.VersionEqual)
                    {
                        isMatchFound = true;
                        return result;
                    }

                    if (outIsMatchFlag)
                    {
                        isMatchFound = true;
                    }
                }
            }

            // With no matching pair, this returns VersionEqual with isMatchFound false, which
            // GetComponentForRemoval turns into null. When every matching pair has equal device
            // versions, the components' VendorVersion values break the tie.
            if (!isMatchFound)
            {
                return VersionCompareResult.VersionEqual;
            }

            // Get the actual result of versions when DCH devices are matching. 
            return Versioning.VersionCompare(firstComponent.VendorVersion,
                secondComponent.VendorVersion);
        }

        /// <summary>
        /// Adds a message to the reporting system and outputs it to file logs.
        /// </summary>
        /// <remarks>
        /// Use this method to add messages to the report for client and for logging purposes, instead of calling
        /// Trace.WriteLine directly.
        /// </remarks>
        /// <param name="message"></param>
        /// <param name="values"></param>
        private static void AddReportMessage(string message, params object[] values)
        {
            // message is a composite format even when values is empty, so unescaped braces throw
            // FormatException.
            Trace.WriteLine(string.Format(message, values));
        }
    }
}
