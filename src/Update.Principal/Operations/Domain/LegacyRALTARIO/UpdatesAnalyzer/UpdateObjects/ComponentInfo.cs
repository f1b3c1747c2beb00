using System;
using System.Linq;
using Torritix.Obviria.Update.XmlModels;

namespace Torritix.Obviria.Update.Operations.Domain.LegacyRALTARIO.UpdatesAnalyzer.UpdateObjects
{
    /// <summary>
    /// An applicable catalog component as the analyzers hand it on: the component, how its applicability was
    /// decided, its dependencies and its flags.
    /// </summary>
    public class ComponentInfo
    {
        /// <summary>The catalog category of dock updates.</summary>
        private const string DOCK_CATEGORY = "DK";

        /// <summary>
        /// Initializes a new instance of the <see cref="ComponentInfo"/> class.
        /// </summary>
        /// <param name="softwareComponent">The catalog component.</param>
        /// <param name="systemApplicability">How its applicability was decided.</param>
        public ComponentInfo(SoftwareComponent softwareComponent, SystemApplicabilityType systemApplicability)
        {
            SoftwareComponent = softwareComponent;
            SystemApplicability = systemApplicability;
        }

        /// <summary>Gets the catalog component.</summary>
        public SoftwareComponent SoftwareComponent { get; }

        /// <summary>Gets how the applicability was decided (from the inventory or from the catalog alone).</summary>
        public SystemApplicabilityType SystemApplicability { get; }

        /// <summary>Gets or sets the component's place in the dependency graph; null without dependencies.</summary>
        public DependencyTreeNode Dependency { get; set; }

        /// <summary>Gets or sets a value indicating whether the update is locked by an ISV lock.</summary>
        public bool IsIsvLocked { get; set; }

        /// <summary>Gets a value indicating whether the component requires other components.</summary>
        public bool HasDependency => Dependency?.ChildDependencyComponents.Count > 0;

        /// <summary>Gets a value indicating whether other components require this component.</summary>
        public bool IsDependency => Dependency?.ParentDependencyComponent.Count > 0;

        /// <summary>Gets a value indicating whether the component is a dock update.</summary>
        public bool IsDockUpdate => string.Equals(SoftwareComponent?.Category?.Value, DOCK_CATEGORY, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Gets a value indicating whether the components that require this one can only be installed after a
        /// reboot (a BIOS or firmware prerequisite).
        /// </summary>
        public bool RequiresRebootToContinue =>
            IsDependency &&
            (string.Equals(SoftwareComponent?.ComponentType?.Value, ComponentType.BIOS_CODE, StringComparison.OrdinalIgnoreCase) ||
             string.Equals(SoftwareComponent?.ComponentType?.Value, ComponentType.FIRMWARE_CODE, StringComparison.OrdinalIgnoreCase));

        /// <summary>Gets the display name.</summary>
        public string Name => (string)SoftwareComponent?.Name?.Display;

        /// <summary>Gets the release ID.</summary>
        public string ReleaseID => SoftwareComponent?.ReleaseID;

        /// <summary>Gets the ISV certifications.</summary>
        public ComponentISVCertifications ISVCertifications => SoftwareComponent?.ISVCertifications;

        /// <summary>
        /// Determines whether one of the component's supported devices (legacy or DCH) has the component ID.
        /// </summary>
        /// <param name="componentId">The device component ID.</param>
        /// <returns>true if a supported device has the component ID.</returns>
        public bool HasSupportedDeviceComponentId(string componentId)
        {
            if (string.IsNullOrWhiteSpace(componentId) || SoftwareComponent == null)
            {
                return false;
            }

            return (SoftwareComponent.SupportedDevices?.Devices?.Any(device => string.Equals(device.ComponentID, componentId, StringComparison.OrdinalIgnoreCase)) == true) ||
                   (SoftwareComponent.SupportedDCHDevices?.Devices?.Any(device => string.Equals(device.ComponentID, componentId, StringComparison.OrdinalIgnoreCase)) == true);
        }

        /// <inheritdoc/>
        public override string ToString() => SoftwareComponent?.ToString() ?? base.ToString();
    }
}
