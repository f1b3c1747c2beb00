using System;
using System.Collections.Generic;

namespace Torritix.Obviria.Configuration.Storage
{
    public abstract class ConfigStorage
    {
        internal ConfigStorage() { }

        internal abstract bool ConvertSingleValue<T>(out T convertedValue, object rawStorageValue, string fullKey = null);
        protected abstract bool CanStore(Type type);
        internal bool TryGetValue<T>(string fullKey, out T value) => DoTryGetValue(fullKey, out value);
        internal object GetSingleValue(string fullKey) => DoGetSingleValue(fullKey);
        internal object[] GetMultipleValues(string[] fullKeys) => DoGetMultipleValues(fullKeys);
        protected abstract bool DoTryGetValue<T>(string fullKey, out T value);
        protected abstract object DoGetSingleValue(string fullKey);
        protected abstract object[] DoGetMultipleValues(string[] fullKeys);
        internal const string DEFAULT_VALUE = "DEFAULT-D5A6142A-B230-413C-BEEF-6889DCB4B170";

        internal void Set<T>(string fullKey, ConfigValue<T> value)
        {
            if (CanStore(typeof(T)))
            {
                if (((IConfigValue)value).IsDefault != true) DoSet(fullKey, (T)value);
                else DoRemove(fullKey);
            }
            else throw new ArgumentException("Unable to store '" + typeof(T).FullName + "' type in the '" + GetType().Name + "'");
        }

        internal void SetMultipleValues(KeyValuePair<string, IConfigValue>[] keyValuePairs)
        {
            var setKeyValuePairs = new List<KeyValuePair<string, object>>();
            var removeFullKeys = new List<string>();
            foreach (var keyValue in keyValuePairs)
            {
                var type = keyValue.Value.ValueType;
                if (!CanStore(type)) throw new ArgumentException("Unable to store '" + type.FullName + "' type in the '" + GetType().Name + "'");
                if (keyValue.Value.IsDefault != true) setKeyValuePairs.Add(new KeyValuePair<string, object>(keyValue.Key, keyValue.Value.Value));
                else removeFullKeys.Add(keyValue.Key);
            }
            if (removeFullKeys.Count > 0) DoRemoveMultipleValues(removeFullKeys.ToArray());
            if (setKeyValuePairs.Count > 0) DoSetMultipleValues(setKeyValuePairs.ToArray());
        }

        protected abstract void DoRemove(string fullKey);
        protected abstract void DoSet<T>(string fullKey, T value);
        protected abstract void DoSetMultipleValues(KeyValuePair<string, object>[] keyValuePairs);
        public abstract void DoRemoveMultipleValues(string[] fullKeys);
    }
}
