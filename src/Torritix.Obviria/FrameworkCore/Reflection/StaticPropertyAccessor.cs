using System;
using System.Reflection;

namespace Torritix.Obviria.FrameworkCore.Reflection
{
    /// <summary>
    /// Reads and writes one static property through reflection.
    /// </summary>
    /// <typeparam name="TValue">The type of the property.</typeparam>
    public abstract class StaticPropertyAccessor<TValue>
    {
        /// <summary>
        /// Initializes a new instance for a static property of type <typeparamref name="TValue"/>.
        /// </summary>
        /// <param name="propertyInfo">The static property.</param>
        protected StaticPropertyAccessor(PropertyInfo propertyInfo)
        {
            if (propertyInfo == null) throw new ArgumentNullException(nameof(propertyInfo));
            if (propertyInfo.PropertyType != typeof(TValue))
            {
                throw new ArgumentException("Property '" + propertyInfo.Name + "' is not of '" + typeof(TValue).FullName + "' type", nameof(propertyInfo));
            }
            PropertyInfo = propertyInfo;
        }

        /// <summary>Gets the property.</summary>
        public PropertyInfo PropertyInfo { get; }

        /// <summary>Gets a value indicating whether the property has a setter.</summary>
        public bool CanWrite => PropertyInfo.CanWrite;

        /// <summary>
        /// Gets the current value of the property.
        /// </summary>
        /// <returns>The value.</returns>
        public TValue GetValue()
        {
            return (TValue)PropertyInfo.GetValue(null);
        }

        /// <summary>
        /// Sets the property to <paramref name="value"/>.
        /// </summary>
        /// <param name="value">The new value.</param>
        protected virtual void SetValue(TValue value)
        {
            PropertyInfo.SetValue(null, value);
        }
    }
}
