using System;
using System.Linq.Expressions;
using Torritix.Obviria.Update;

namespace Torritix.Obviria.UpdateClient
{
    /// <summary>
    /// The filter expressions clients combine (with And/Or) into the filter of a scan: one per criticality,
    /// component type and device category the user can select. The service evaluates the combined expression
    /// against each applicable update.
    /// </summary>
    public static class Filters
    {
        #region Criticality

        /// <summary>Selects critical updates.</summary>
        public static readonly Expression<Predicate<SoftwareComponentFilter>> CriticalCriticality =
            component => component.Criticality == Criticality.Critical;

        /// <summary>Selects optional updates.</summary>
        public static readonly Expression<Predicate<SoftwareComponentFilter>> OptionalCriticality =
            component => component.Criticality == Criticality.Optional;

        /// <summary>Selects recommended updates.</summary>
        public static readonly Expression<Predicate<SoftwareComponentFilter>> RecommendedCriticality =
            component => component.Criticality == Criticality.Recommended;

        /// <summary>Selects security updates.</summary>
        public static readonly Expression<Predicate<SoftwareComponentFilter>> SecurityCriticality =
            component => component.Criticality == Criticality.Security;

        #endregion

        #region Component Type

        /// <summary>Selects application updates.</summary>
        public static readonly Expression<Predicate<SoftwareComponentFilter>> AppComponentType =
            component => component.ComponentType == ComponentType.APPLICATION_CODE;

        /// <summary>Selects BIOS updates.</summary>
        public static readonly Expression<Predicate<SoftwareComponentFilter>> BiosComponentType =
            component => component.ComponentType == ComponentType.BIOS_CODE;

        /// <summary>Selects driver updates (including ISV drivers).</summary>
        public static readonly Expression<Predicate<SoftwareComponentFilter>> DriverComponentType =
            component => component.ComponentType == ComponentType.DRIVER_CODE || component.ComponentType == ComponentType.ISV_DRIVER_CODE;

        /// <summary>Selects firmware updates.</summary>
        public static readonly Expression<Predicate<SoftwareComponentFilter>> FirmwareComponentType =
            component => component.ComponentType == ComponentType.FIRMWARE_CODE;

        /// <summary>Selects utility updates.</summary>
        public static readonly Expression<Predicate<SoftwareComponentFilter>> UtilityComponentType =
            component => component.ComponentType == ComponentType.UTILITY_CODE;

        /// <summary>Selects updates of every other component type.</summary>
        public static readonly Expression<Predicate<SoftwareComponentFilter>> OtherComponentTypes =
            component => component.ComponentType != ComponentType.APPLICATION_CODE
                && component.ComponentType != ComponentType.BIOS_CODE
                && component.ComponentType != ComponentType.DRIVER_CODE
                && component.ComponentType != ComponentType.ISV_DRIVER_CODE
                && component.ComponentType != ComponentType.FIRMWARE_CODE
                && component.ComponentType != ComponentType.UTILITY_CODE;

        #endregion

        #region Category

        /// <summary>Selects audio updates.</summary>
        public static readonly Expression<Predicate<SoftwareComponentFilter>> AudioCategory =
            component => component.Category == Category.AUDIO_CODE;

        /// <summary>Selects chipset updates.</summary>
        public static readonly Expression<Predicate<SoftwareComponentFilter>> ChipSetCategory =
            component => component.Category == Category.CHIPSET_CODE;

        /// <summary>Selects input device updates.</summary>
        public static readonly Expression<Predicate<SoftwareComponentFilter>> InputCategory =
            component => component.Category == Category.INPUT_CODE;

        /// <summary>Selects network updates.</summary>
        public static readonly Expression<Predicate<SoftwareComponentFilter>> NetworkCategory =
            component => component.Category == Category.NETWORK_CODE;

        /// <summary>Selects storage updates.</summary>
        public static readonly Expression<Predicate<SoftwareComponentFilter>> StorageCategory =
            component => component.Category == Category.STORAGE_CODE;

        /// <summary>Selects video updates.</summary>
        public static readonly Expression<Predicate<SoftwareComponentFilter>> VideoCategory =
            component => component.Category == Category.VIDEO_CODE;

        /// <summary>Selects updates of every other category.</summary>
        public static readonly Expression<Predicate<SoftwareComponentFilter>> OtherCategories =
            component => component.Category != Category.AUDIO_CODE
                && component.Category != Category.CHIPSET_CODE
                && component.Category != Category.INPUT_CODE
                && component.Category != Category.NETWORK_CODE
                && component.Category != Category.STORAGE_CODE
                && component.Category != Category.VIDEO_CODE;

        #endregion
    }
}
