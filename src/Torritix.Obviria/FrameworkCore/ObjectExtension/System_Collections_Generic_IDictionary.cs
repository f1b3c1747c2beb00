using System.Collections.Generic;

namespace Torritix.Obviria.FrameworkCore.ObjectExtension
{
    /// <summary>
    /// Extension methods for <see cref="IDictionary{TKey,TValue}"/>.
    /// </summary>
    public static class System_Collections_Generic_IDictionary
    {
        /// <summary>
        /// Gets the value stored under <paramref name="key"/> when there is one and it is of type
        /// <typeparamref name="TResult"/>.
        /// </summary>
        /// <param name="dictionary">The dictionary to look in.</param>
        /// <param name="key">The key to look up.</param>
        /// <param name="value">The value found, or the default of <typeparamref name="TResult"/>.</param>
        /// <returns>true if a value of the type was found; otherwise, false.</returns>
        public static bool TryGetValue<TKey, TValue, TResult>(this IDictionary<TKey, TValue> dictionary, TKey key, out TResult value)
        {
            if (dictionary.TryGetValue(key, out var found) && found is TResult result)
            {
                value = result;
                return true;
            }
            if (found == null && default(TResult) == null && dictionary.ContainsKey(key))
            {
                value = default(TResult);
                return true;
            }
            value = default(TResult);
            return false;
        }
    }
}
