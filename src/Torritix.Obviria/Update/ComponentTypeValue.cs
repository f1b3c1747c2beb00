using System;
using System.Runtime.Serialization;

namespace Torritix.Obviria.Update
{
    /// <summary>
    /// The catalog code of a component type (ComponentType@value, e.g. "DRVR", "BIOS", "FRMW").
    /// </summary>
    [DataContract]
    [Serializable]
    public sealed class ComponentTypeValue : IEquatable<ComponentTypeValue>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ComponentTypeValue"/> class.
        /// </summary>
        /// <param name="code">The catalog code.</param>
        public ComponentTypeValue(string code)
        {
            Code = code ?? string.Empty;
        }

        /// <summary>Gets the catalog code.</summary>
        [DataMember]
        public string Code { get; private set; }

        /// <summary>Returns the catalog code.</summary>
        /// <param name="value">The value.</param>
        public static explicit operator string(ComponentTypeValue value) => value?.Code;

        /// <inheritdoc />
        public bool Equals(ComponentTypeValue other) => other != null && string.Equals(Code, other.Code, StringComparison.OrdinalIgnoreCase);

        /// <inheritdoc />
        public override bool Equals(object obj) => Equals(obj as ComponentTypeValue);

        /// <inheritdoc />
        public override int GetHashCode() => Code.ToUpperInvariant().GetHashCode();

        /// <inheritdoc />
        public override string ToString() => Code;
    }
}
