using System;
using System.Linq;
using Torritix.GUI.Core.Constants;
using Torritix.Obviria.Update;

namespace Torritix.RALTARIO.ViewModels.Extensions
{
    /// <summary>
    /// An update as the GUI lists it: the package (<see cref="SoftwareComponent"/>) with the values the views show
    /// and the flags the update view model filters and selects by.
    /// </summary>
    public class ComponentInfo
    {
        /// <summary>
        /// Creates the GUI model of a package.
        /// </summary>
        /// <param name="softwareComponent">The package.</param>
        public ComponentInfo(SoftwareComponent softwareComponent)
        {
            SoftwareComponent = softwareComponent ?? throw new ArgumentNullException(nameof(softwareComponent));
        }

        /// <summary>
        /// The package.
        /// </summary>
        public SoftwareComponent SoftwareComponent { get; }

        /// <summary>
        /// The dependencies of the package.
        /// </summary>
        public DependencyTreeNode Dependency { get; set; }

        /// <summary>
        /// True if the package requires other packages.
        /// </summary>
        public bool HasDependency => Dependency?.Requires?.Any() == true;

        /// <summary>
        /// True if other packages require this package.
        /// </summary>
        public bool IsDependency => Dependency?.RequiredBy?.Any() == true;

        /// <summary>
        /// The update this one is a prerequisite for, if any.
        /// </summary>
        public ComponentInfo PrerequisiteFor { get; set; }

        /// <summary>
        /// True if the package updates a dock.
        /// </summary>
        public bool IsDockUpdate { get; set; }

        /// <summary>
        /// True if the package updates this application itself.
        /// </summary>
        public bool IsSelfUpdatePackage { get; set; }

        /// <summary>
        /// True if the package updates the inventory collector.
        /// </summary>
        public bool IsInventoryComponent { get; set; }

        /// <summary>
        /// True if the system must restart after this package before other packages are installed.
        /// </summary>
        public bool RequiresRebootToContinue { get; set; }

        /// <summary>
        /// The release ID.
        /// </summary>
        public string ReleaseID => SoftwareComponent.ReleaseID;

        /// <summary>
        /// The name.
        /// </summary>
        public string Name => SoftwareComponent.Name?.Display ?? string.Empty;

        /// <summary>
        /// The description.
        /// </summary>
        public string Description => SoftwareComponent.Description?.Display ?? string.Empty;

        /// <summary>
        /// The version shown to the user (the vendor's version).
        /// </summary>
        public string DisplayVersion => SoftwareComponent.VendorVersion;

        /// <summary>
        /// The criticality shown to the user.
        /// </summary>
        public string DisplayUrgency => SoftwareComponent.Criticality?.Display ?? Urgency.ToString();

        /// <summary>
        /// The release date.
        /// </summary>
        public string Date => SoftwareComponent.ReleaseDate;

        /// <summary>
        /// The component type shown to the user.
        /// </summary>
        public string DisplayUpdateType => SoftwareComponent.ComponentType?.Display ?? UpdateType.ToString();

        /// <summary>
        /// The category shown to the user.
        /// </summary>
        public string Category => SoftwareComponent.Category?.Display ?? SoftwareComponent.Category?.Value;

        /// <summary>
        /// The size of the download in bytes.
        /// </summary>
        public long DownloadSize => SoftwareComponent.Size;

        /// <summary>
        /// The urgency, from the package's numeric criticality (the service's <see cref="Criticality"/> values).
        /// </summary>
        public ComponentUrgencyType Urgency
        {
            get
            {
                int value;
                if (int.TryParse(SoftwareComponent.Criticality?.Value, out value) && Enum.IsDefined(typeof(Criticality), value))
                {
                    switch ((Criticality)value)
                    {
                        case Criticality.Critical:
                            return ComponentUrgencyType.Critical;
                        case Criticality.Recommended:
                            return ComponentUrgencyType.Recommended;
                        case Criticality.Security:
                            return ComponentUrgencyType.Security;
                    }
                }
                return ComponentUrgencyType.Optional;
            }
        }

        /// <summary>
        /// The update type, from the package's component type code.
        /// </summary>
        public ComponentUpdateType UpdateType
        {
            get
            {
                switch (SoftwareComponent.ComponentType?.Value?.ToUpperInvariant())
                {
                    case ComponentType.APPLICATION_CODE:
                        return ComponentUpdateType.Application;
                    case ComponentType.BIOS_CODE:
                        return ComponentUpdateType.BIOS;
                    case ComponentType.DRIVER_CODE:
                    case ComponentType.ISV_DRIVER_CODE:
                        return ComponentUpdateType.Driver;
                    case ComponentType.FIRMWARE_CODE:
                        return ComponentUpdateType.Firmware;
                    case ComponentType.UTILITY_CODE:
                        return ComponentUpdateType.Utility;
                    case null:
                        return ComponentUpdateType.Unknown;
                    default:
                        return ComponentUpdateType.Software;
                }
            }
        }
    }
}
