using System;
using System.Collections.Generic;

namespace Torritix.Obviria.FrameworkCore.ObjectExtension
{
    /// <summary>
    /// Extension methods for <see cref="Type"/>.
    /// </summary>
    public static class System_Type
    {
        /// <summary>
        /// Yields the types that <paramref name="type"/> is nested in, from the innermost outward; the type itself is
        /// not included.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns>The declaring types.</returns>
        public static IEnumerable<Type> DeclaringTypes(this Type type)
        {
            for (var declaringType = type.DeclaringType; declaringType != null; declaringType = declaringType.DeclaringType)
            {
                yield return declaringType;
            }
        }
    }
}
