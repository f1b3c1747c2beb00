using System.Collections;
using System.Collections.Generic;

namespace Torritix.Obviria.FrameworkCore.Collections
{
    /// <summary>
    /// A dictionary that enumerates its items in the order they were added.
    /// </summary>
    /// <typeparam name="TKey">The key type.</typeparam>
    /// <typeparam name="TValue">The value type.</typeparam>
    public class OrderedDictionary<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>
    {
        /// <summary>
        /// Maps each key to its list node, so Remove unlinks it without scanning the list.
        /// </summary>
        private readonly Dictionary<TKey, LinkedListNode<KeyValuePair<TKey, TValue>>> _Map;
        private readonly LinkedList<KeyValuePair<TKey, TValue>> _Items = new LinkedList<KeyValuePair<TKey, TValue>>();

        /// <summary>Creates an empty dictionary with the default key comparer.</summary>
        public OrderedDictionary()
            : this(null)
        {
        }

        /// <summary>Creates an empty dictionary with the given key comparer.</summary>
        public OrderedDictionary(IEqualityComparer<TKey> comparer)
        {
            // A null comparer makes Dictionary use the default comparer for TKey.
            this._Map = new Dictionary<TKey, LinkedListNode<KeyValuePair<TKey, TValue>>>(comparer);
        }

        /// <summary>The number of items.</summary>
        public int Count => this._Map.Count;

        /// <summary>Adds an item at the end; throws if the key is already present.</summary>
        public void Add(TKey key, TValue value)
        {
            var node = new LinkedListNode<KeyValuePair<TKey, TValue>>(new KeyValuePair<TKey, TValue>(key, value));
            // The map is updated first: a duplicate or null key throws here, before the list
            // changes, so map and list keep the same items.
            this._Map.Add(key, node);
            this._Items.AddLast(node);
        }

        /// <summary>Removes the item of the key.</summary>
        /// <returns>True if the key was present.</returns>
        public bool Remove(TKey key)
        {
            if (this._Map.TryGetValue(key, out var node))
            {
                // Both structures are updated together, so Count, taken from the map, always
                // equals the list length.
                this._Map.Remove(key);
                this._Items.Remove(node);
                return true;
            }

            return false;
        }

        /// <summary>Enumerates the items in the order they were added.</summary>
        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() => this._Items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();
    }
}
