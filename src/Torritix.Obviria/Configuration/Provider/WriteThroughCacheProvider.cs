/*
 * Extends the read-only cache with writes that go straight to storage and then refresh the cached
 * raw value. AddFullKey records which keys may be written. Set rejects any other key unless
 * overrideReadOnly is passed, and ResetWritableKeys removes every writable key from storage. Get
 * builds the cache on first use under the owner name WriteThroughCacheProvider. Writes and
 * removals run under both the static lock and the named mutex.
 */
using Torritix.Obviria.Configuration.Storage;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Torritix.Obviria.Configuration.Provider
{
    public class WriteThroughCacheProvider : CacheProvider
    {
        /// <summary>
        /// Keys registered with readOnly false; these are the only keys Set accepts without
        /// overrideReadOnly.
        /// </summary>
        protected readonly HashSet<string> _writableKeys = new HashSet<string>();

        public WriteThroughCacheProvider(ConfigStorage configStorage)
            : base(configStorage)
        { }

        internal override void AddFullKey(string fullKey, bool readOnly)
        {
            lock (_lock)
            {                
                base.AddFullKey(fullKey, readOnly);

                if (!readOnly)
                {
                    _writableKeys.Add(fullKey);
                }
            }
        }
        /// <summary>
        /// Returns false when no key is writable or when the storage removal throws. The caches are
        /// changed before the storage call: all memoised values are dropped and each writable raw
        /// entry becomes DEFAULT_MAGIC_STRING. Those changes stay even when removal fails.
        /// </summary>
        public override bool ResetWritableKeys()
        {
            lock (_lock)
            {
                if (_writableKeys.Count == 0) //nothing to delete
                {
                    return false;
                }

                if (_fullyResolvedValueCache != null)
                {
                    _fullyResolvedValueCache.Clear();
                }
                if (_rawValueCache != null)
                {
                    foreach (var key in _writableKeys)
                    {
                        _rawValueCache[key] = DEFAULT_MAGIC_STRING;
                    }
                }

                var ownedMutexes = false;
                try
                {
                    ownedMutexes = this.GlobalLock.WaitOne(MUTEX_TIMEOUT);

                    ConfigStorage.DoRemoveMultipleValues(_writableKeys.ToArray());

                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
                finally
                {
                    if (ownedMutexes)
                    {
                        this.GlobalLock.ReleaseMutex();
                    }
                }
            }
        }
        internal override ConfigValue<T> Get<T>(string fullKey, Func<T> getDefaultValue)
        {
            lock (_lock)
            {
                // Builds the caches only when the raw cache is null. The owner name is passed
                // explicitly so it does not depend on which member called.
                CreateCache(true, typeof(WriteThroughCacheProvider).Name);

                return base.Get<T>(fullKey, getDefaultValue);
            }
        }

        internal override void Set<T>(string fullKey, ConfigValue<T> configValue, bool overrideReadOnly = false)
        {
            lock (_lock)
            {
                // A key that was never registered as writable is treated like a read-only key.
                if (!overrideReadOnly && !_writableKeys.Contains(fullKey))
                {
                    throw new InvalidOperationException("Set of " + fullKey + " is not permitted because it is read only");
                }

                // The whole converted cache is dropped, not just this key, so every later Get
                // converts again from raw values.
                if (_fullyResolvedValueCache != null)
                {
                    _fullyResolvedValueCache.Clear();
                }

                var ownedMutexes = false;
                try
                {
                    ownedMutexes = this.GlobalLock.WaitOne(MUTEX_TIMEOUT);

                    ConfigStorage.Set<T>(fullKey, configValue);

                    if (_rawValueCache != null)
                    {
                        // Re-reads the stored raw form, so the cache holds what storage returns
                        // after the write rather than configValue itself.
                        _rawValueCache[fullKey] = ConfigStorage.GetSingleValue(fullKey);
                    }
                    else
                    {
                        // CreateCache waits on GlobalLock again. A Mutex can be re-acquired by the
                        // thread that owns it, and CreateCache releases only its own acquisition.
                        CreateCache(true, typeof(WriteThroughCacheProvider).Name);
                    }
                }
                finally
                {
                    if (ownedMutexes)
                    {
                        this.GlobalLock.ReleaseMutex();
                    }
                }
            }
        }
    }
}
