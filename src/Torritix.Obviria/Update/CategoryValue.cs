using System;
using System.Runtime.Serialization;

namespace Torritix.Obviria.Update
{
    /// <summary>
    /// The catalog code of a device category (Category@value, e.g. "AU", "NI", "VI").
    /// </summary>
    [DataContract]
    [Serializable]
    public sealed class CategoryValue : IEquatable<CategoryValue>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CategoryValue"/> class.
        /// </summary>
        /// <param name="code">The catalog code.</param>
        public CategoryValue(string code)
        {
            Code = code ?? string.Empty;
        }

        /// <summary>Gets the catalog code.</summary>
        [DataMember]
        public string Code { get; private set; }

        /// <summary>Returns the catalog code.</summary>
        /// <param name="value">The value.</param>
        public static explicit operator string(CategoryValue value) => value?.Code;

        /// <inheritdoc />
        public bool Equals(CategoryValue other) => other != null && string.Equals(Code, other.Code, StringComparison.OrdinalIgnoreCase);

        /// <inheritdoc />
        public override bool Equals(object obj) => Equals(obj as CategoryValue);

        /// <inheritdoc />
        public override int GetHashCode() => Code.ToUpperInvariant().GetHashCode();

        /// <inheritdoc />
        public override string ToString() => Code;
    }
}
