using System;
using System.Runtime.Serialization;

namespace Torritix.Obviria.Update
{
    /// <summary>
    /// The type of an update component: the catalog code and its display name. Two component types are equal
    /// when their codes are equal.
    /// </summary>
    [DataContract]
    [Serializable]
    public sealed class ComponentType : IEquatable<ComponentType>
    {
        /// <summary>Application code.</summary>
        public const string APPLICATION_CODE = "APAC";

        /// <summary>BIOS code.</summary>
        public const string BIOS_CODE = "BIOS";

        /// <summary>Driver code.</summary>
        public const string DRIVER_CODE = "DRVR";

        /// <summary>ISV driver code.</summary>
        public const string ISV_DRIVER_CODE = "ISVDRVR";

        /// <summary>Firmware code.</summary>
        public const string FIRMWARE_CODE = "FRMW";

        /// <summary>Utility code.</summary>
        public const string UTILITY_CODE = "UTIL";

        /// <summary>The BIOS component type.</summary>
        public static readonly ComponentType Bios = Create(new ComponentTypeValue(BIOS_CODE), "BIOS");

        /// <summary>The firmware component type.</summary>
        public static readonly ComponentType Firmware = Create(new ComponentTypeValue(FIRMWARE_CODE), "Firmware");

        private ComponentType(ComponentTypeValue value, string name)
        {
            Value = value;
            Name = name;
        }

        /// <summary>Gets the catalog code.</summary>
        [DataMember]
        public ComponentTypeValue Value { get; private set; }

        /// <summary>Gets the display name.</summary>
        [DataMember]
        public string Name { get; private set; }

        /// <summary>
        /// Creates a component type.
        /// </summary>
        /// <param name="value">The catalog code.</param>
        /// <param name="display">The display name; the code when not given.</param>
        /// <returns>The component type.</returns>
        public static ComponentType Create(ComponentTypeValue value, string display = null)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            return new ComponentType(value, string.IsNullOrEmpty(display) ? value.Code : display);
        }

        /// <summary>Compares two component types by code.</summary>
        public static bool operator ==(ComponentType left, ComponentType right) => ReferenceEquals(left, right) || (!(left is null) && left.Equals(right));

        /// <summary>Compares two component types by code.</summary>
        public static bool operator !=(ComponentType left, ComponentType right) => !(left == right);

        /// <inheritdoc />
        public bool Equals(ComponentType other) => !(other is null) && Equals(Value, other.Value);

        /// <inheritdoc />
        public override bool Equals(object obj) => Equals(obj as ComponentType);

        /// <inheritdoc />
        public override int GetHashCode() => Value?.GetHashCode() ?? 0;

        /// <inheritdoc />
        public override string ToString() => Name;
    }
}
