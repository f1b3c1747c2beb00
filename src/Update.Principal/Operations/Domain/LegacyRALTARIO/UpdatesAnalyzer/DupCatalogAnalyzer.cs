using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using Torritix.Obviria.Logger;
using Torritix.Obviria.Update.Operations.Domain.Legacy_RALTARIO.UpdatesAnalyzer;
using Torritix.Obviria.Update.Operations.Domain.LegacyRALTARIO.Common;
using Torritix.Obviria.Update.Operations.Domain.LegacyRALTARIO.Common.ICObjects;
using Torritix.Obviria.Update.Operations.Domain.LegacyRALTARIO.UpdatesAnalyzer.UpdateObjects;
using Torritix.Obviria.Update.XmlModels;

namespace Torritix.Obviria.Update.Operations.Domain.LegacyRALTARIO.UpdatesAnalyzer
{
    /// <summary>
    /// Decides which components of a DUP catalog apply to a system inventory: by system ID, operating system,
    /// device (component ID, PCI IDs, DCH INF IDs) and version; then checks their security and dependencies.
    /// </summary>
    public class DupCatalogAnalyzer
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(DupCatalogAnalyzer));

        private const string MD5_ALGORITHM = "MD5";

        private readonly ScanInventory _inventory;
        private readonly CatalogInfo _catalog;
        private readonly ClientCatalogType _catalogType;
        private readonly List<SoftwareComponent> _candidates;

        /// <summary>
        /// Initializes a new instance of the <see cref="DupCatalogAnalyzer"/> class.
        /// </summary>
        /// <param name="inventory">The system inventory.</param>
        /// <param name="catalog">The catalog; its components are the candidates.</param>
        /// <param name="catalogType">The catalog type.</param>
        public DupCatalogAnalyzer(ScanInventory inventory, CatalogInfo catalog, ClientCatalogType catalogType)
        {
            _inventory = inventory;
            _catalog = catalog;
            _catalogType = catalogType;
            // ToList copies the manifest's components, so the green and block lists change only
            // this analyzer's candidates, not the catalog. A null catalog or manifest gives no
            // candidates.
            _candidates = catalog?.Manifest?.SoftwareComponents?.ToList() ?? new List<SoftwareComponent>();
        }

        /// <summary>
        /// Gets the components of a list (e.g. the precedence block list) that apply to the system.
        /// </summary>
        /// <param name="results">The scan results.</param>
        /// <param name="components">The components.</param>
        /// <param name="inventoryPath">The inventory file (for the log).</param>
        /// <returns>The applicable components.</returns>
        public List<SoftwareComponent> GetApplicableSoftwareComponents(ExtendedApplicableUpdatesData results, List<SoftwareComponent> components, string inventoryPath)
        {
            if (components == null || components.Count == 0)
            {
                return new List<SoftwareComponent>();
            }

            _Logger.Debug($"Checking {components.Count} components against the inventory [{inventoryPath}]");
            // Versions are compared and installed components dropped, the same settings
            // GetSystemUpdates uses.
            return ApplicableSystemUpdates(components.GetSystemComponents(_inventory), true, false);
        }

        /// <summary>
        /// Adds the green-list (promoted) components to the candidates, unless the catalog has them already.
        /// </summary>
        /// <param name="greenListComponents">The green-list components.</param>
        public void AddGreenListUpdates(List<SoftwareComponent> greenListComponents)
        {
            foreach (var component in greenListComponents ?? new List<SoftwareComponent>())
            {
                // Matching is by release ID, ignoring case. A duplicate within the green list
                // itself is added only once, since its first copy is already a candidate.
                if (!_candidates.Any(candidate => string.Equals(candidate.ReleaseID, component.ReleaseID, StringComparison.OrdinalIgnoreCase)))
                {
                    _Logger.Info($"Adding green list update [{component.ReleaseID}]");
                    _candidates.Add(component);
                }
            }
        }

        /// <summary>
        /// Removes the block-list (demoted) components from the candidates.
        /// </summary>
        /// <param name="blockListComponents">The applicable block-list components.</param>
        /// <returns>true if candidates existed and every one of them was blocked.</returns>
        public bool RemoveDemotedUpdates(List<SoftwareComponent> blockListComponents)
        {
            if (blockListComponents == null || blockListComponents.Count == 0 || _candidates.Count == 0)
            {
                return false;
            }

            var blockedIds = new HashSet<string>(blockListComponents.Select(component => component.ReleaseID), StringComparer.OrdinalIgnoreCase);
            int removed = _candidates.RemoveAll(candidate => blockedIds.Contains(candidate.ReleaseID));
            _Logger.Info($"{removed} catalog components were blocked by the precedence catalog");
            // Returns true only when the block list emptied a non-empty candidate list. Removing
            // some or none returns false.
            return removed > 0 && _candidates.Count == 0;
        }

        /// <summary>
        /// Gets the candidates that update this system: those for its system ID and operating system whose device
        /// is in the inventory with a lower installed version.
        /// </summary>
        /// <param name="results">The scan results.</param>
        /// <param name="forceSingleUpdateId">When set, only the component with this release ID is considered.</param>
        /// <param name="greenListComponents">The green-list components (already among the candidates).</param>
        /// <param name="blockListComponents">The block-list components (already removed from the candidates).</param>
        /// <returns>The applicable components.</returns>
        public List<ComponentInfo> GetSystemUpdates(ExtendedApplicableUpdatesData results, string forceSingleUpdateId, List<SoftwareComponent> greenListComponents, List<SoftwareComponent> blockListComponents)
        {
            var candidates = _candidates;
            if (!string.IsNullOrWhiteSpace(forceSingleUpdateId))
            {
                // This filters a copy, so the candidates kept for later calls are unchanged.
                candidates = candidates.Where(candidate => string.Equals(candidate.ReleaseID, forceSingleUpdateId, StringComparison.OrdinalIgnoreCase)).ToList();
                _Logger.Info($"Only the update [{forceSingleUpdateId}] is considered; found {candidates.Count}");
            }

            // The green and block lists are only counted here, because they were applied to the
            // candidates beforehand.
            _Logger.Info($"Analyzing {candidates.Count} components of [{_catalog?.LocalCatalogPath}] ({_catalogType}), " +
                         $"{greenListComponents?.Count ?? 0} green list and {blockListComponents?.Count ?? 0} block list entries");

            var systemComponents = candidates.GetSystemComponents(_inventory);
            if (systemComponents.Count == 0)
            {
                // GetSystemID throws when the inventory has no System node.
                _Logger.Info($"No catalog component supports the system {_inventory.GetSystemID()}");
                return new List<ComponentInfo>();
            }

            return ApplicableSystemUpdates(systemComponents, true, false).ToComponentInfo();
        }

        /// <summary>
        /// Matches components against the inventory devices. A legacy component applies when one of its devices is
        /// in the inventory (by component ID or PCI IDs) with a version lower than the component's; a DCH component
        /// when <see cref="DchDupCatalogAnalyzer"/> finds a device it updates and the inventory is not already at
        /// its version; of overlapping DCH components only the latest is kept.
        /// </summary>
        /// <param name="components">The components for the system.</param>
        /// <param name="compareVersion">false: a device match is enough, the versions are not compared.</param>
        /// <param name="keepInstalled">true: components whose installed version is equal or newer are kept, marked installed.</param>
        /// <returns>The applicable components, with the matched inventory component ID and version set.</returns>
        public List<SoftwareComponent> ApplicableSystemUpdates(List<SoftwareComponent> components, bool compareVersion, bool keepInstalled)
        {
            var applicable = new List<SoftwareComponent>();
            var dchApplicable = new List<SoftwareComponent>();
            var devices = _inventory.GetSystemDevices();

            foreach (var component in components ?? new List<SoftwareComponent>())
            {
                // DCH components are collected apart so that older versions of overlapping DCH
                // components can be dropped as a group. They are then appended after the legacy
                // ones, so the result lists legacy components in input order, then DCH.
                if (component.SupportedDeviceType == SupportedDeviceType.DCH)
                {
                    if (IsDchComponentApplicable(component, devices, compareVersion, keepInstalled))
                    {
                        dchApplicable.Add(component);
                    }

                    continue;
                }

                if (IsLegacyComponentApplicable(component, devices, compareVersion, keepInstalled))
                {
                    applicable.Add(component);
                }
            }

            if (dchApplicable.Count > 1)
            {
                // This step is only needed with two or more DCH matches, and the method writes its
                // result back into dchApplicable.
                DchDupCatalogAnalyzer.RemoveDCHCompsPrevVersions(dchApplicable, true, out dchApplicable);
            }

            applicable.AddRange(dchApplicable);
            _Logger.Info($"{applicable.Count} of {components?.Count ?? 0} components apply to the system's devices");
            return applicable;
        }

        /// <summary>
        /// Keeps the components that carry a hash the service can check (a non-MD5 hash when MD5 is not allowed).
        /// </summary>
        /// <param name="components">The applicable components.</param>
        /// <returns>The components with a usable hash.</returns>
        public List<ComponentInfo> RemoveInsecureComponents(List<ComponentInfo> components)
        {
            // The probe runs once per call, not once per component.
            bool md5Supported = IsMd5Supported();
            return components.Where(component =>
            {
                var software = component.SoftwareComponent;
                // Blank hash values never count. With MD5 unavailable, neither an MD5 entry nor
                // Md5HashValue counts, so a component carrying only MD5 is dropped.
                bool hasStrongHash = software?.Cryptography?.Hashes?.Any(hash => !string.IsNullOrWhiteSpace(hash.Hash) &&
                                                                                 (md5Supported || !MD5_ALGORITHM.Equals(hash.Algorithm, StringComparison.OrdinalIgnoreCase))) == true;
                bool hasMd5 = md5Supported && !string.IsNullOrWhiteSpace(software?.Md5HashValue);
                if (!hasStrongHash && !hasMd5)
                {
                    _Logger.Warn($"[{component.ReleaseID}] has no usable hash and is not offered");
                    return false;
                }

                return true;
            }).ToList();
        }

        /// <summary>
        /// Builds the dependency graph of the applicable components: a component requires the components named by
        /// the Dependency entries of its supported devices (by identifier).
        /// </summary>
        /// <param name="components">The applicable components.</param>
        /// <returns>The same components; those in a graph have <see cref="ComponentInfo.Dependency"/> set.</returns>
        public List<ComponentInfo> GetDependencyInformation(List<ComponentInfo> components)
        {
            // Components sharing an identifier, ignoring case, share one node. Components without
            // an identifier take no part in the graph.
            var nodes = components
                .Where(component => !string.IsNullOrWhiteSpace(component.SoftwareComponent?.Identifier))
                .GroupBy(component => component.SoftwareComponent.Identifier, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(group => group.Key, group => new DependencyTreeNode(group.Key), StringComparer.OrdinalIgnoreCase);

            foreach (var component in components)
            {
                if (!nodes.TryGetValue(component.SoftwareComponent?.Identifier ?? string.Empty, out var node))
                {
                    continue;
                }

                // Edges link only components in this list. A requirement on any other identifier
                // adds no edge here, and self-references were already dropped.
                foreach (var requiredId in GetRequiredIdentifiers(component.SoftwareComponent))
                {
                    // For example, if A requires B, A gets child B and B gets parent A, so B's
                    // root is A.
                    if (nodes.TryGetValue(requiredId, out var requiredNode) && requiredNode != node && !node.ChildDependencyComponents.Contains(requiredNode))
                    {
                        node.ChildDependencyComponents.Add(requiredNode);
                        requiredNode.ParentDependencyComponent.Add(node);
                    }
                }
            }

            foreach (var node in nodes.Values)
            {
                // The visited set stops the walk on cycles. A node with no parents is its own
                // root, and a cycle with no outside parent yields no root at all.
                node.RootComponentNode.AddRange(FindRoots(node, new HashSet<DependencyTreeNode>()).Distinct());
            }

            foreach (var component in components)
            {
                if (nodes.TryGetValue(component.SoftwareComponent?.Identifier ?? string.Empty, out var node) &&
                    (node.ChildDependencyComponents.Count > 0 || node.ParentDependencyComponent.Count > 0))
                {
                    // Components without any edge keep a null Dependency.
                    component.Dependency = node;
                }
            }

            return components;
        }

        /// <summary>
        /// Removes the components that require a component which is neither applicable nor in the catalog, and the
        /// components that require those.
        /// </summary>
        /// <param name="components">The applicable components.</param>
        /// <returns>The components whose dependencies can be met.</returns>
        public List<ComponentInfo> RemoveComponentsWithMissingDependencies(List<ComponentInfo> components)
        {
            var catalogIds = new HashSet<string>(
                (_catalog?.Manifest?.SoftwareComponents ?? new List<SoftwareComponent>()).Select(component => component.Identifier).Where(id => id != null),
                StringComparer.OrdinalIgnoreCase);
            var applicableIds = new HashSet<string>(components.Select(component => component.SoftwareComponent?.Identifier).Where(id => id != null), StringComparer.OrdinalIgnoreCase);
            var remaining = components.ToList();
            bool removed;
            // Loop until a pass removes nothing, because removing one component can leave the
            // components that require it unmet. For example, if C requires B and B requires X,
            // which the catalog lacks, the first pass removes B and the second removes C. A
            // requirement that is in the catalog but not applicable counts as met.
            do
            {
                var remainingIds = new HashSet<string>(remaining.Select(component => component.SoftwareComponent?.Identifier).Where(id => id != null), StringComparer.OrdinalIgnoreCase);

                // Missing: not offered now, and either unknown to the catalog or applicable but removed (so not installed).
                var missing = remaining.Where(component => GetRequiredIdentifiers(component.SoftwareComponent)
                    .Any(requiredId => !remainingIds.Contains(requiredId) && (!catalogIds.Contains(requiredId) || applicableIds.Contains(requiredId)))).ToList();
                foreach (var component in missing)
                {
                    _Logger.Warn($"[{component.ReleaseID}] requires a component that is not available and is not offered");
                    remaining.Remove(component);
                }

                removed = missing.Count > 0;
            }
            while (removed);

            return remaining;
        }

        /// <summary>
        /// Orders the components so that each comes after the components it requires.
        /// </summary>
        /// <param name="components">The applicable components.</param>
        /// <returns>The components in install order.</returns>
        public List<ComponentInfo> GetPrerequisiteComponents(List<ComponentInfo> components)
        {
            var ordered = new List<ComponentInfo>();
            var visiting = new HashSet<ComponentInfo>();
            foreach (var component in components)
            {
                // This is depth-first, so each required component is placed before the component
                // requiring it.
                AddWithPrerequisites(component, components, ordered, visiting);
            }

            return ordered;
        }

        /// <summary>
        /// Removes the graphs that start at the given components: each listed component that no other component
        /// requires, and every component of its graph.
        /// </summary>
        /// <param name="components">The components.</param>
        /// <param name="releaseIds">The release IDs of the roots to remove.</param>
        public static void RemoveNodesStartingAtRoot(List<ComponentInfo> components, List<string> releaseIds)
        {
            if (components == null || releaseIds == null || releaseIds.Count == 0)
            {
                return;
            }

            // A listed component that another component requires is not a root, so it stays along
            // with its graph.
            var roots = components.Where(component => releaseIds.Contains(component.ReleaseID, StringComparer.OrdinalIgnoreCase) &&
                                                      (component.Dependency == null || component.Dependency.ParentDependencyComponent.Count == 0))
                                  .ToList();
            var rootIds = new HashSet<string>(roots.Select(root => root.SoftwareComponent?.Identifier).Where(id => id != null), StringComparer.OrdinalIgnoreCase);
            // Every component with a removed root among its roots is removed, even if it also has
            // a root that stays.
            components.RemoveAll(component => roots.Contains(component) ||
                                              (component.Dependency != null && component.Dependency.RootComponentNode.Any(root => rootIds.Contains(root.ComponentID))));
        }

        #region Private methods

        private bool IsLegacyComponentApplicable(SoftwareComponent component, List<InvColDevice> devices, bool compareVersion, bool keepInstalled)
        {
            foreach (var catalogDevice in component.SupportedDevices?.Devices ?? new List<ComponentDevice>())
            {
                // The first inventory device is taken for each catalog device, matched by
                // component ID ignoring case or else by any PCI entry.
                var inventoryDevice = devices.FirstOrDefault(device =>
                    (!string.IsNullOrWhiteSpace(catalogDevice.ComponentID) &&
                     string.Equals(device.ComponentID, catalogDevice.ComponentID, StringComparison.OrdinalIgnoreCase)) ||
                    catalogDevice.PCI.Any(pci => CommonCatalogAnalyzer.IsPciMatch(device, pci)));
                if (inventoryDevice == null)
                {
                    continue;
                }

                // The application with the component's type is preferred, otherwise the device's
                // first application. A device with no application at all counts as needing the
                // update.
                var application = inventoryDevice.DeviceApplications?.FirstOrDefault(app => string.Equals(app.ComponentType, component.ComponentType?.Value, StringComparison.OrdinalIgnoreCase))
                                  ?? inventoryDevice.DeviceApplications?.FirstOrDefault();
                string inventoryVersion = CommonCatalogAnalyzer.GetIcAppVersion(application, true);
                // These are written on the catalog component for each matched device, so after a
                // false result they describe the last device checked.
                component.MatchedIcComponentId = inventoryDevice.ComponentID;
                component.InventoryVersion = inventoryVersion;

                // The component applies only when its version compares greater, so a device
                // already at the same version is not updated.
                if (!compareVersion || application == null ||
                    Versioning.VersionCompare(component.VendorVersion, inventoryVersion) == VersionCompareResult.VersionGreater)
                {
                    _Logger.Debug($"[{component.ReleaseID}] {component.VendorVersion} updates device {inventoryDevice.ComponentID} at {inventoryVersion}");
                    return true;
                }

                _Logger.Debug($"[{component.ReleaseID}] {component.VendorVersion}: device {inventoryDevice.ComponentID} is already at {inventoryVersion}");
                // Without keepInstalled the next catalog device is tried, so another matched
                // device with an older version can still make the component apply.
                if (keepInstalled)
                {
                    component.IsInstalled = true;
                    return true;
                }
            }

            return false;
        }

        private bool IsDchComponentApplicable(SoftwareComponent component, List<InvColDevice> devices, bool compareVersion, bool keepInstalled)
        {
            foreach (var inventoryDevice in devices)
            {
                var result = DchDupCatalogAnalyzer.IsComponentADchDeviceUpdate(inventoryDevice, component, compareVersion);
                if (!result.IsUpdate)
                {
                    continue;
                }

                // Only the first inventory device that the component updates is used. The
                // newer-inventory check below is given all devices, not only this one.
                component.MatchedIcComponentId = result.ICComponentID;
                component.InventoryVersion = result.ICVersion;

                // A device match at the same version also counts as a match; the inventory must not be at the catalog's version already.
                if (compareVersion && DchDupCatalogAnalyzer.IsInventoryNewerThanDCHCatalog(component, devices))
                {
                    _Logger.Debug($"[{component.ReleaseID}] the inventory is already at the DCH component's version");
                    if (keepInstalled)
                    {
                        component.IsInstalled = true;
                        return true;
                    }

                    return false;
                }

                return true;
            }

            return false;
        }

        private static IEnumerable<string> GetRequiredIdentifiers(SoftwareComponent component)
        {
            if (component == null)
            {
                return Enumerable.Empty<string>();
            }

            var legacy = component.SupportedDevices?.Devices?.SelectMany(device => device.Dependencies ?? new List<ComponentDependency>()) ?? Enumerable.Empty<ComponentDependency>();
            var dch = component.SupportedDCHDevices?.Devices?.SelectMany(device => device.Dependencies ?? new List<ComponentDependency>()) ?? Enumerable.Empty<ComponentDependency>();
            // Legacy and DCH dependency IDs are merged, with blanks and the component's own
            // identifier dropped and duplicates removed ignoring case.
            return legacy.Concat(dch)
                         .Select(dependency => dependency.ComponentID)
                         .Where(id => !string.IsNullOrWhiteSpace(id) && !string.Equals(id, component.Identifier, StringComparison.OrdinalIgnoreCase))
                         .Distinct(StringComparer.OrdinalIgnoreCase);
        }

        private static IEnumerable<DependencyTreeNode> FindRoots(DependencyTreeNode node, HashSet<DependencyTreeNode> visited)
        {
            if (!visited.Add(node))
            {
                return Enumerable.Empty<DependencyTreeNode>();
            }

            if (node.ParentDependencyComponent.Count == 0)
            {
                return new[] { node };
            }

            return node.ParentDependencyComponent.SelectMany(parent => FindRoots(parent, visited)).ToList();
        }

        private static void AddWithPrerequisites(ComponentInfo component, List<ComponentInfo> components, List<ComponentInfo> ordered, HashSet<ComponentInfo> visiting)
        {
            // The visiting set guards against cycles. When A and B require each other, starting at
            // A places B first, then A.
            if (ordered.Contains(component) || !visiting.Add(component))
            {
                return;
            }

            foreach (var requiredNode in component.Dependency?.ChildDependencyComponents ?? new List<DependencyTreeNode>())
            {
                // The first component with the required identifier, ignoring case, is used.
                var required = components.FirstOrDefault(candidate => string.Equals(candidate.SoftwareComponent?.Identifier, requiredNode.ComponentID, StringComparison.OrdinalIgnoreCase));
                if (required != null)
                {
                    AddWithPrerequisites(required, components, ordered, visiting);
                }
            }

            ordered.Add(component);
        }

        private static bool IsMd5Supported()
        {
            try
            {
                // MD5.Create throws where MD5 is disallowed, so creating and disposing one
                // instance serves as the probe.
                using (MD5.Create())
                {
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        #endregion Private methods
    }
}
