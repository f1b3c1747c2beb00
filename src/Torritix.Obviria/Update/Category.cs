using System;
using System.Runtime.Serialization;

namespace Torritix.Obviria.Update
{
    /// <summary>
    /// The device category of an update component: the catalog code and its display name. Two categories are
    /// equal when their codes are equal.
    /// </summary>
    [DataContract]
    [Serializable]
    public sealed class Category : IEquatable<Category>
    {
        /// <summary>Audio code.</summary>
        public const string AUDIO_CODE = "AU";

        /// <summary>Chipset code.</summary>
        public const string CHIPSET_CODE = "CS";

        /// <summary>Input code.</summary>
        public const string INPUT_CODE = "IN";

        /// <summary>Network code.</summary>
        public const string NETWORK_CODE = "NI";

        /// <summary>Storage code.</summary>
        public const string STORAGE_CODE = "SK";

        /// <summary>Video code.</summary>
        public const string VIDEO_CODE = "VI";

        private Category(CategoryValue value, string name)
        {
            Value = value;
            Name = name;
        }

        /// <summary>Gets the catalog code.</summary>
        [DataMember]
        public CategoryValue Value { get; private set; }

        /// <summary>Gets the display name.</summary>
        [DataMember]
        public string Name { get; private set; }

        /// <summary>
        /// Creates a category.
        /// </summary>
        /// <param name="value">The catalog code.</param>
        /// <param name="display">The display name; the code when not given.</param>
        /// <returns>The category.</returns>
        public static Category Create(CategoryValue value, string display = null)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            return new Category(value, string.IsNullOrEmpty(display) ? value.Code : display);
        }

        /// <summary>Compares two categories by code.</summary>
        public static bool operator ==(Category left, Category right) => ReferenceEquals(left, right) || (!(left is null) && left.Equals(right));

        /// <summary>Compares two categories by code.</summary>
        public static bool operator !=(Category left, Category right) => !(left == right);

        /// <inheritdoc />
        public bool Equals(Category other) => !(other is null) && Equals(Value, other.Value);

        /// <inheritdoc />
        public override bool Equals(object obj) => Equals(obj as Category);

        /// <inheritdoc />
        public override int GetHashCode() => Value?.GetHashCode() ?? 0;

        /// <inheritdoc />
        public override string ToString() => Name;
    }
}
