using System.Collections.Generic;

namespace Torritix.Obviria.FrameworkCore
{
    /// <summary>
    /// Maps each of a fixed list of values to its position in the list, so that a <c>switch</c> can branch on
    /// values that are not constants (types, for example).
    /// </summary>
    /// <typeparam name="T">The type of the values.</typeparam>
    public sealed class CaseMap<T>
    {
        /// <summary>The value that the indexer returns for a value outside the list.</summary>
        public const int NoCase = -1;

        private readonly Dictionary<T, int> _Cases;

        /// <summary>
        /// Initializes a new instance with the cases in order; the first has the position 0.
        /// </summary>
        /// <param name="cases">The values to map.</param>
        public CaseMap(params T[] cases)
        {
            _Cases = new Dictionary<T, int>(cases.Length);
            for (var index = 0; index < cases.Length; index++)
            {
                if (!_Cases.ContainsKey(cases[index])) _Cases.Add(cases[index], index);
            }
        }

        /// <summary>
        /// Gets the 0-based position of <paramref name="key"/> in the list, or <see cref="NoCase"/> when it is not in it.
        /// </summary>
        /// <param name="key">The value to look up.</param>
        public int this[T key] => key != null && _Cases.TryGetValue(key, out var index) ? index : NoCase;
    }
}
