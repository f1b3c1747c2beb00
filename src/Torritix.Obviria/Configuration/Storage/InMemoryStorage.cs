/*
 * Keeps configuration values in a dictionary in memory, keyed by full key, and accepts every type.
 * Each operation locks the map, and the batch methods call the single-key methods while holding
 * it, which works because C# locks are reentrant. Batch reads put the DEFAULT_VALUE marker in
 * place of missing keys. ConvertSingleValue turns that marker back into a false result, casts any
 * other value to the requested type, and on a failed cast drops the entry before rethrowing.
 */
using System;
using System.Collections.Generic;
using Torritix.Obviria.FrameworkCore;
using ObjectExtension = Torritix.Obviria.FrameworkCore.ObjectExtension;

namespace Torritix.Obviria.Configuration.Storage
{
    public sealed class InMemoryStorage : ConfigStorage
    {
        protected override bool CanStore(Type type) => true;

        protected override bool DoTryGetValue<T>(string fullKey, out T value) { lock (_Map) {
            if (ObjectExtension.System_Collections_Generic_IDictionary.TryGetValue<string, object, T>(_Map, fullKey, out value)) return true;
            // Set explicitly so that a miss always hands back default(T), whatever the helper
            // wrote to the out parameter.
            value = default(T);
            return false;
        }}

        protected override void DoSet<T>(string fullKey, T value) { lock (_Map) _Map[fullKey] = value; }

        protected override void DoRemove(string fullKey) { lock (_Map) _Map.Remove(fullKey); }
        protected sealed override object[] DoGetMultipleValues(string[] fullKeys) { lock (_Map) {
            var count = fullKeys.Length;
            var rawStorageValues = new object[count];
            for (var index = 0; index < count; index++)
            {
                // An absent key gets the marker rather than null, so a stored null stays distinct
                // from a missing entry.
                if (DoTryGetValue(fullKeys[index], out object rawStorageValue)) rawStorageValues[index] = rawStorageValue;
                else rawStorageValues[index] = DEFAULT_VALUE;
            }
            return rawStorageValues;
        }}

        protected sealed override void DoSetMultipleValues(KeyValuePair<string, object>[] keyValuePairs) { lock (_Map) {
             foreach (var keyValuePair in keyValuePairs) DoSet(keyValuePair.Key, keyValuePair.Value);
        }}

        public sealed override void DoRemoveMultipleValues(string[] fullKeys) { lock (_Map) {
                foreach (var fullKey in fullKeys) DoRemove(fullKey);
        }}

        protected override object DoGetSingleValue(string fullKey)
        {
            lock (_Map)
            {
                // Calls the inherited TryGetValue while the lock is already held, relying on
                // reentrancy.
                if (TryGetValue(fullKey, out object value)) return value;
                return DEFAULT_VALUE;
            }
        }

        internal override bool ConvertSingleValue<T>(out T convertedValue, object rawStorageValue, string fullKey)
        {
            try
            {
                // Equals is called on the marker, so a stored null raw value is compared without
                // throwing.
                if (DEFAULT_VALUE.Equals(rawStorageValue))
                {
                    convertedValue = default(T);
                    return false;
                }
                // A raw value of another type throws here, for example a stored string read as
                // int.
                convertedValue = (T)rawStorageValue;
                return true;
            }
            catch(Exception)
            {
                // Deletes the unconvertible entry, so a later read finds no entry instead of
                // failing again, then rethrows the original exception.
                DoRemove(fullKey);
                convertedValue = default(T);
                throw;
            }
        }

        private readonly Dictionary<string, object> _Map = new Dictionary<string, object>();
    }
}
