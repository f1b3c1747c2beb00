using System;
using System.Collections.Generic;

namespace Torritix.Obviria.FrameworkCore.ObjectExtension
{
    /// <summary>
    /// Extension methods for <see cref="IEnumerable{T}"/>.
    /// </summary>
    public static class System_Collections_Generic_IEnumerable
    {
        /// <summary>
        /// Calls <paramref name="action"/> for each item, in order.
        /// </summary>
        /// <param name="items">The items.</param>
        /// <param name="action">The action to call.</param>
        public static void Execute<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items) action(item);
        }

        /// <summary>
        /// Joins the text of the items with <paramref name="separator"/>; a null sequence gives an empty text.
        /// </summary>
        /// <param name="items">The items.</param>
        /// <param name="separator">The text between two items.</param>
        /// <returns>The joined text.</returns>
        public static string ToListString<T>(this IEnumerable<T> items, string separator)
        {
            return items == null ? string.Empty : string.Join(separator, items);
        }
    }
}
