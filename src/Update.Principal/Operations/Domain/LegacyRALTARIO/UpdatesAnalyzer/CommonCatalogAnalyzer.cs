using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.Obviria.Update.Operations.Domain.LegacyRALTARIO.Common;
using Torritix.Obviria.Update.Operations.Domain.LegacyRALTARIO.Common.ICObjects;
using Torritix.Obviria.Update.XmlModels;

namespace Torritix.Obviria.Update.Operations.Domain.LegacyRALTARIO.UpdatesAnalyzer
{
    /// <summary>
    /// Device and version matching shared by the legacy and the DCH catalog analyzers.
    /// </summary>
    public static class CommonCatalogAnalyzer
    {
        /// <summary>The wildcard of catalog PCI sub-IDs.</summary>
        private const string WILDCARD = "*";

        /// <summary>
        /// Determines whether an inventory device matches catalog PCI IDs: vendor and device IDs equal (ignoring
        /// case, not empty); the sub-vendor and sub-device IDs equal unless the catalog leaves them empty or "*".
        /// </summary>
        /// <param name="inventoryDevice">The inventory device.</param>
        /// <param name="pciInfo">The catalog PCI IDs.</param>
        /// <returns>true on a match.</returns>
        public static bool IsPciMatch(InvColDevice inventoryDevice, ComponentDevicePciInfo pciInfo)
        {
            if (inventoryDevice == null || pciInfo == null)
            {
                return false;
            }

            return IsIdMatch(inventoryDevice.VendorID, pciInfo.VendorID, false) &&
                   IsIdMatch(inventoryDevice.DeviceID, pciInfo.DeviceID, false) &&
                   IsIdMatch(inventoryDevice.SubVendorID, pciInfo.SubVendorID, true) &&
                   IsIdMatch(inventoryDevice.SubDeviceID, pciInfo.SubDeviceID, true);
        }

        /// <summary>
        /// Determines whether two catalog PCI ID lists share a device (all four IDs equal, ignoring case).
        /// </summary>
        /// <param name="firstPciList">The first list.</param>
        /// <param name="secondPciList">The second list.</param>
        /// <returns>true if one entry is in both lists.</returns>
        public static bool IsComponentPciMatch(List<ComponentDevicePciInfo> firstPciList, List<ComponentDevicePciInfo> secondPciList)
        {
            if (firstPciList == null || secondPciList == null)
            {
                return false;
            }

            return firstPciList.Any(first => secondPciList.Any(second =>
                string.Equals(first.VendorID, second.VendorID, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(first.DeviceID, second.DeviceID, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(first.SubVendorID ?? string.Empty, second.SubVendorID ?? string.Empty, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(first.SubDeviceID ?? string.Empty, second.SubDeviceID ?? string.Empty, StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>
        /// Gets the installed version of an inventory application.
        /// </summary>
        /// <param name="application">The inventory application.</param>
        /// <param name="isDriverVersion">true for the driver (file) version; false for the package version when the inventory has one.</param>
        /// <returns>The version; empty when there is no application.</returns>
        public static string GetIcAppVersion(InvColApplication application, bool isDriverVersion)
        {
            if (application == null)
            {
                return string.Empty;
            }

            if (!isDriverVersion && !string.IsNullOrWhiteSpace(application.PackageVersion))
            {
                return application.PackageVersion;
            }

            return application.Version ?? string.Empty;
        }

        /// <summary>
        /// Determines whether the catalog version is lower than or equal to the installed one, so that the
        /// catalog component is no update.
        /// </summary>
        /// <param name="catalogVersion">The catalog version.</param>
        /// <param name="application">The inventory application.</param>
        /// <param name="isDriverVersion">Which inventory version to compare (see <see cref="GetIcAppVersion"/>).</param>
        /// <returns>true if the catalog version is not newer than the installed one.</returns>
        public static bool IsComponentVersionLowerOrEqual(string catalogVersion, InvColApplication application, bool isDriverVersion)
        {
            if (application == null)
            {
                return false;
            }

            return Versioning.VersionCompare(catalogVersion, GetIcAppVersion(application, isDriverVersion)) != VersionCompareResult.VersionGreater;
        }

        private static bool IsIdMatch(string inventoryId, string catalogId, bool isWildcardAllowed)
        {
            if (isWildcardAllowed && (string.IsNullOrWhiteSpace(catalogId) || catalogId == WILDCARD))
            {
                return true;
            }

            return !string.IsNullOrWhiteSpace(inventoryId) && !string.IsNullOrWhiteSpace(catalogId) &&
                   string.Equals(inventoryId.Trim(), catalogId.Trim(), StringComparison.OrdinalIgnoreCase);
        }
    }
}
