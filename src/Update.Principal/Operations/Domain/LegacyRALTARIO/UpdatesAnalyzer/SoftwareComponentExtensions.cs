using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.Obviria.Logger;
using Torritix.Obviria.Update.Operations.Domain.LegacyRALTARIO.Common.ICObjects;
using Torritix.Obviria.Update.Operations.Domain.LegacyRALTARIO.UpdatesAnalyzer.UpdateObjects;
using Torritix.Obviria.Update.XmlModels;

namespace Torritix.Obviria.Update.Operations.Domain.LegacyRALTARIO.UpdatesAnalyzer
{
    /// <summary>
    /// Selects catalog components for a system: by system ID and by operating system.
    /// </summary>
    public static class SoftwareComponentExtensions
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(SoftwareComponentExtensions));

        /// <summary>
        /// Gets the components that support the inventory's system ID and operating system.
        /// </summary>
        /// <param name="components">The catalog components.</param>
        /// <param name="inventory">The system inventory.</param>
        /// <returns>The components for this system.</returns>
        public static List<SoftwareComponent> GetSystemComponents(this List<SoftwareComponent> components, ScanInventory inventory)
        {
            var systemIdComponents = components.GetInventorySystemIdComponents(true, inventory.GetSystemID());
            if (systemIdComponents.Count == 0)
            {
                return systemIdComponents;
            }

            return systemIdComponents.GetInventoryOsComponents(inventory.GetOperatingSystemInfo());
        }

        /// <summary>
        /// Gets the components whose supported systems include the system ID (compared ignoring case).
        /// </summary>
        /// <param name="components">The catalog components.</param>
        /// <param name="isSystemListRequired">true: a component without a supported-system list is left out; false: it supports every system.</param>
        /// <param name="systemId">The system ID.</param>
        /// <returns>The components for the system.</returns>
        public static List<SoftwareComponent> GetInventorySystemIdComponents(this List<SoftwareComponent> components, bool isSystemListRequired, string systemId)
        {
            var result = new List<SoftwareComponent>();
            if (components == null)
            {
                return result;
            }

            foreach (var component in components)
            {
                var models = component.SupportedSystems?.Brands?.Where(brand => brand.Models != null).SelectMany(brand => brand.Models).ToList();
                if (models == null || models.Count == 0)
                {
                    if (!isSystemListRequired)
                    {
                        result.Add(component);
                    }

                    continue;
                }

                if (!string.IsNullOrWhiteSpace(systemId) && models.Any(model => string.Equals(model.SystemID?.Trim(), systemId.Trim(), StringComparison.OrdinalIgnoreCase)))
                {
                    result.Add(component);
                }
            }

            _Logger.Debug($"{result.Count} of {components.Count} catalog components support the system ID {systemId}");
            return result;
        }

        /// <summary>
        /// Gets the components that support the operating system: a component without a supported-OS list supports
        /// every OS; otherwise one entry must match the architecture and the major and minor version (and the
        /// vendor when both name one).
        /// </summary>
        /// <param name="components">The catalog components.</param>
        /// <param name="operatingSystem">The inventory's operating system.</param>
        /// <returns>The components for the operating system.</returns>
        public static List<SoftwareComponent> GetInventoryOsComponents(this List<SoftwareComponent> components, InvColOperatingSystem operatingSystem)
        {
            var result = new List<SoftwareComponent>();
            if (components == null)
            {
                return result;
            }

            foreach (var component in components)
            {
                var systems = component.SupportedOperatingSystems?.OperatingSystems;
                if (systems == null || systems.Count == 0 || systems.Any(os => IsOsMatch(os, operatingSystem)))
                {
                    result.Add(component);
                }
            }

            _Logger.Debug($"{result.Count} of {components.Count} catalog components support the operating system");
            return result;
        }

        /// <summary>
        /// Turns components applicable by the inventory into <see cref="ComponentInfo"/>s.
        /// </summary>
        /// <param name="components">The applicable components.</param>
        /// <returns>One <see cref="ComponentInfo"/> per component.</returns>
        public static List<ComponentInfo> ToComponentInfo(this List<SoftwareComponent> components)
        {
            return components?.Select(component => new ComponentInfo(component, SystemApplicabilityType.Inventory)).ToList()
                   ?? new List<ComponentInfo>();
        }

        private static bool IsOsMatch(ComponentOperatingSystem catalogOs, InvColOperatingSystem inventoryOs)
        {
            if (inventoryOs == null)
            {
                return false;
            }

            return IsValueMatch(catalogOs.OsArch, inventoryOs.Arch) &&
                   IsValueMatch(catalogOs.MajorVersion, inventoryOs.MajorVersion) &&
                   IsValueMatch(catalogOs.MinorVersion, inventoryOs.MinorVersion) &&
                   (string.IsNullOrWhiteSpace(inventoryOs.Vendor) || IsValueMatch(catalogOs.OsVendor, inventoryOs.Vendor));
        }

        private static bool IsValueMatch(string catalogValue, string inventoryValue)
        {
            return string.IsNullOrWhiteSpace(catalogValue) ||
                   string.Equals(catalogValue.Trim(), inventoryValue?.Trim(), StringComparison.OrdinalIgnoreCase);
        }
    }
}
