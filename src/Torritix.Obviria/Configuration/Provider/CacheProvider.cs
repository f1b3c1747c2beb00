/*
 * Serves configuration values for one storage from two in-process dictionaries: raw values as read
 * from storage, and converted values per full key. When either lookup misses, it falls back to
 * storage. OnConfigure opens a named mutex for the container type and attaches this provider to
 * the container's static handlers. AddFullKey registers keys that CreateCache then loads from
 * storage in one batch. Get checks the converted cache, then the raw cache, then storage under the
 * named mutex, and uses the caller's default when conversion fails. Every entry point locks a
 * monitor shared by all instances, and the named mutex serialises storage access between
 * processes.
 */
using Torritix.Obviria.Configuration.Storage;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;

namespace Torritix.Obviria.Configuration.Provider
{
    /// <summary>
    /// Cached Provider are read only Provider backed by a cache.
    /// This cache contains the raw values that were retrieved from ConfigStorage.
    /// </summary>
    public class CacheProvider : ConfigProvider
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="configStorageArray">Should contain exactly one ConfigStorage otherwise throws exception</param>
        public CacheProvider(params ConfigStorage[] configStorageArray)
            : base(configStorageArray)
        {
            // Passing zero storages or more than one throws ArgumentException, so ConfigStorage
            // below is the only storage this provider reads.
            if (ConfigStorageArray.Length > 1)
            {
                throw new ArgumentException("Multiple ConfigStorage providers are not accepted for this constructor");
            }
            else if (ConfigStorageArray.Length == 0)
            {
                throw new ArgumentException("Exactly one ConfigStorage providers must be passed to this constructor");
            }

            // read only cacheBase config is not changed by individual process
            ConfigStorage = configStorageArray[0];
        }

        /// <summary>
        /// This must run before Get, CreateCache or PerformWithSnapshot can reach storage, because
        /// they wait on GlobalLock, which is only assigned here. The access rule lets authenticated
        /// users open the named mutex and wait on it, so processes under other accounts share it.
        /// </summary>
        internal override void OnConfigure(System.Type containerType) 
        {
            lock (_lock)
            {
                MutexSecurity mutexSecurity = new MutexSecurity();
                mutexSecurity.AddAccessRule(
                    new MutexAccessRule(
                        new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null),
                        MutexRights.Synchronize | MutexRights.Modify, 
                        AccessControlType.Allow));

                bool createdMutex = false;
                // The name joins the Global prefix with the container's full type name. For a
                // container A.B it is Global\ConfigProviderA.B, so each container type gets one
                // mutex shared by every process that configures it.
                GlobalLock = new Mutex(false, GLOBAL_LOCK + containerType.FullName, out createdMutex, mutexSecurity);

                bool owned = false;
                try
                {
                    // This is a zero-timeout probe. If nobody holds the mutex, it is taken and
                    // released at once; if another process holds it, WaitOne returns false and
                    // nothing is released. AbandonedMutexException means a previous owner ended
                    // without releasing, and the waiter then owns the mutex, so owned is set and
                    // the finally releases it before any later wait.
                    owned = GlobalLock.WaitOne(0);
                }
                catch (AbandonedMutexException)
                {
                    owned = true;
                }
                finally
                {
                    if (owned)
                    {
                        GlobalLock.ReleaseMutex();
                    }
                }

                // Handlers are attached before the top-level handler for the container is looked
                // up; the result is kept for subclasses.
                InitHandlers(containerType);
                TopLevelHandler = ConfigManager.FindHandler(containerType);
            }
        }

        /// <summary>
        /// Holds every full key registered through AddFullKey. CreateCache loads exactly this set
        /// from storage, and registering a key twice has no effect.
        /// </summary>
        protected readonly HashSet<string> _allKeys = new HashSet<string>();
        /// <summary>
        /// Holds the handlers attached by InitHandlers, so Dispose can detach each one.
        /// </summary>
        private readonly List<ConfigHandler> _handlersForProvider = new List<ConfigHandler>();

        /// <summary>
        /// Matches static fields, public or not, declared on this type itself whose field type is
        /// exactly ConfigHandler; fields typed as a subclass are not matched. It then recurses into
        /// public nested types, so handlers in nested classes at any depth are found.
        /// </summary>
        private void InitHandlers(Type containerType)
        {
            // Find all the fields of the ConfigHandler type and remember them

            var handlerFields = containerType
                .GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.DeclaredOnly)
                .Where(f => f.FieldType.Equals(typeof(ConfigHandler)));

            foreach (var f in handlerFields)
            {
                // Static fields are read with a null target, and a field still holding null is
                // skipped.
                var thisHandler = f.GetValue(null) as ConfigHandler;
                if (thisHandler != null)
                {
                    thisHandler.SetConfigProvider(this);
                    _handlersForProvider.Add(thisHandler);
                }
            }

            foreach (var nestedType in containerType.GetNestedTypes(BindingFlags.Static | BindingFlags.Public))
            {
                this.InitHandlers(nestedType);
            }
        }

        /// <summary>
        /// Only records the key for the next CreateCache; the readOnly flag is not used here but is
        /// used by WriteThroughCacheProvider.
        /// </summary>
        internal override void AddFullKey(string fullKey, bool readOnly)
        {
            lock (_lock)
            {
                _allKeys.Add(fullKey);
            }
        }
            
        /// <summary>
        /// The lookup order is snapshot bypass, converted cache, raw cache, then storage. The flag
        /// passed to ConfigValue is true whenever getDefaultValue supplied the value.
        /// </summary>
        internal override ConfigValue<T> Get<T>(string fullKey, Func<T> getDefaultValue)
        {
            lock (_lock)
            {            

            // While PerformWithSnapshot runs its action, reads skip both caches and nothing is
            // memoised.
            if (_bypassCache)
            {
                return DirectFromStorage<T>(fullKey, getDefaultValue);
            }

            IConfigValue baseValue = null;            
            // Both caches are null until CreateCache runs, and again after DeleteCache or Dispose;
            // in that state every read takes the storage path.
            if (_fullyResolvedValueCache != null && _fullyResolvedValueCache.TryGetValue(fullKey, out baseValue))
            {
                // The cast relies on each key always being read with the same T. A key memoised as
                // one type and then read as another throws InvalidCastException.
                return (ConfigValue<T>) baseValue;                
            }
            
            ConfigValue<T> cachedValue;
            // A raw hit is converted and memoised even when the result is the default, so a failed
            // conversion is not retried until CreateCache rebuilds the caches.
            if (_rawValueCache != null && GetConvertedCacheValue<T>(fullKey, out cachedValue, getDefaultValue))
            {
                if (_fullyResolvedValueCache != null)
                {
                    _fullyResolvedValueCache[fullKey] = cachedValue;
                }
                
                return cachedValue;
            }
            else
            {
                // This path is taken when there is no raw cache or the key was not loaded; storage
                // is read under the named mutex.
                return GetCacheMissedValue<T>(fullKey, getDefaultValue);                
            }

                }
        }

        protected ConfigHandler TopLevelHandler { get; private set; }
        /// <summary>
        /// This is the named mutex from OnConfigure; every wait on it uses MUTEX_TIMEOUT.
        /// </summary>
        protected System.Threading.Mutex GlobalLock { get; private set; }
        /// <summary>
        /// Milliseconds, so 30 seconds. When a wait times out, the code carries on without the
        /// mutex and skips the release.
        /// </summary>
        protected const int MUTEX_TIMEOUT = 30000;
        /// <summary>
        /// Holds the caller name recorded by CreateCache; DeleteCache clears the caches only for
        /// the same name.
        /// </summary>
        protected string _cacheOwner;
        /// <summary>
        /// Raw storage values keyed by full key; null means no cache has been built.
        /// </summary>
        protected Dictionary<string, object> _rawValueCache;
        /// <summary>
        /// Converted ConfigValue&lt;T&gt; per key, stored as IConfigValue so values of different T
        /// share one dictionary.
        /// </summary>
        protected Dictionary<string, IConfigValue> _fullyResolvedValueCache;
        /// <summary>
        /// Set to true only for the duration of PerformWithSnapshot.
        /// </summary>
        protected bool _bypassCache = false;

        /// <summary>
        /// The Global\ prefix puts the mutex in the global kernel namespace, which is visible
        /// across sessions.
        /// </summary>
        private const string GLOBAL_LOCK = "Global\\ConfigProvider";

        /// <summary>
        /// With whenNotExist false the caches are always rebuilt. With true they are built only
        /// when the raw cache is null; otherwise the method returns false and changes nothing. The
        /// owner parameter defaults, through CallerMemberName, to the name of the calling member.
        /// </summary>
        internal override bool CreateCache(bool whenNotExist, [CallerMemberName] string owner = null)
        {
            lock (_lock)
            {
            bool ownedMutexs = false;

            try
            {
                if(!whenNotExist || _rawValueCache == null)
                    {
                        ownedMutexs = GlobalLock.WaitOne(MUTEX_TIMEOUT);

                        _cacheOwner = owner;
                    // Both dictionaries are replaced, so every earlier memoised value is dropped
                    // before the batch load.
                    _rawValueCache = new Dictionary<string, object>();
                    _fullyResolvedValueCache = new Dictionary<string, IConfigValue>();         

                    var keysArray = _allKeys.ToArray();
                    // Keys and values are paired by index, so GetMultipleValues must return values
                    // in the order of keysArray; for keys [a, b] and values [1, 2], a maps to 1
                    // and b to 2.
                    var valuesArray = ConfigStorage.GetMultipleValues(keysArray);
                    var count = valuesArray.Length;
                    for (var i = 0; i < count; i++)
                    {
                        _rawValueCache[keysArray[i]] = valuesArray[i];
                    }
                        return true;
                    }
                    else
                    {
                        return false;
                    }
             }
              
            finally
            {
                if (ownedMutexs)
                {
                    GlobalLock.ReleaseMutex();
                }
            }
            }
        }

        /// <summary>
        /// Clears both caches only when requester equals the owner recorded by CreateCache. The
        /// requester defaults to the caller's member name, so a call from a differently named
        /// member returns false unless the name is passed explicitly.
        /// </summary>
        internal override bool DeleteCache([CallerMemberName] string requester = null)
        {
            lock (_lock)
            {
            if(_cacheOwner.Equals(requester))
            {
                _rawValueCache = null;
                _fullyResolvedValueCache = null;
                return true;
            }
            else
            {
                return false;
            }
        }
        }

        /// <summary>
        /// Returns true on any raw-cache hit, even when conversion fails; in that case the value
        /// comes from getDefaultValue and is flagged as default. It returns false only when the key
        /// is absent from the raw cache, leaving ConfigValue&lt;T&gt;.Default in the out parameter.
        /// </summary>
        private bool GetConvertedCacheValue<T>(string fullKey, out ConfigValue<T> baseValue, Func<T> getDefaultValue)
        {
            object rawValue;
            if (_rawValueCache != null && _rawValueCache.TryGetValue(fullKey, out rawValue))
            {
                // cache entry hit

                var conversionSuccess = false;
                T typedValue = default(T);
                try
                {
                    conversionSuccess = ConfigStorage.ConvertSingleValue<T>(out typedValue, rawValue, fullKey);
                }
                catch (Exception)
                {
                    // A conversion that throws overwrites the raw entry with DEFAULT_MAGIC_STRING,
                    // so later reads of this key convert that marker instead of the stored value.
                    // conversionSuccess stays false, so this read returns the default.
                    _rawValueCache[fullKey] = DEFAULT_MAGIC_STRING;
                }

                if (conversionSuccess)
                {
                    baseValue = new ConfigValue<T>(typedValue, false);
                }
                else
                {
                    baseValue = new ConfigValue<T>(getDefaultValue(), true);
                }

                return true;
            }
            else
            {
                // cache entry miss
                baseValue = ConfigValue<T>.Default;
                return false;
            }
        }

        /// <summary>
        /// Called from Get while _lock is held; it adds the named mutex around the single storage
        /// read and the cache updates.
        /// </summary>
        private ConfigValue<T> GetCacheMissedValue<T>(string fullKey, Func<T> getDefaultValue)
        {
            var ownedMutexes = false;

            try
            {
                ownedMutexes = this.GlobalLock.WaitOne(MUTEX_TIMEOUT);

                var rawValue = ConfigStorage.GetSingleValue(fullKey);

                if (_rawValueCache != null)
            {
                    // The raw value is cached before conversion, so the next read of this key is a
                    // raw hit even when conversion fails.
                    _rawValueCache[fullKey] = rawValue;
                }

                ConfigValue<T> baseValue;
                var conversionSuccess = false;
                T typedValue = default(T);
                try
                {
                    conversionSuccess = ConfigStorage.ConvertSingleValue<T>(out typedValue, rawValue, fullKey);
                }
                catch (System.Exception)
                {
                    if (_rawValueCache != null)
                    {
                        _rawValueCache[fullKey] = DEFAULT_MAGIC_STRING;
                    }
                }
                    
                if (conversionSuccess)
                {
                        baseValue = new ConfigValue<T>(typedValue, false);
                    }
                    else
                    {
                        baseValue = new ConfigValue<T>(getDefaultValue(), true);
                }

                // The result, default or not, is memoised, so later reads return it from the
                // converted cache.
                if (_fullyResolvedValueCache != null)
                {
                    _fullyResolvedValueCache[fullKey] = baseValue;
                }

                return baseValue;
                    }
            finally
            {
                if (ownedMutexes)
                {
                    this.GlobalLock.ReleaseMutex();
                }
            }
            }
        
        /// <summary>
        /// Reads a value for export without defaults and without using or filling the converted
        /// cache. A raw hit is converted and false is returned if conversion fails. A conversion
        /// that throws gives default(T) and false, and marks the raw entry with
        /// DEFAULT_MAGIC_STRING. Without a cache, or for a key that is not cached, storage is asked
        /// directly and nothing is cached.
        /// </summary>
        internal override bool GetExportValue<T>(string fullKey, out T value)
        {
            lock (_lock)
            {
            if (_rawValueCache != null)
            {
                object valueAsObj;
                if (_rawValueCache.TryGetValue(fullKey, out valueAsObj))
                {
                    var conversionSuccess = false;
                    try
                    {
                        conversionSuccess = ConfigStorage.ConvertSingleValue<T>(out value, valueAsObj, fullKey);
                    }
                    catch (Exception)
                    {
                        value = default(T);
                        _rawValueCache[fullKey] = DEFAULT_MAGIC_STRING;
                    }
                    return conversionSuccess;
                }
            }

            return ConfigStorage.TryGetValue<T>(fullKey, out value);
        }
        }

        /// <summary>
        /// Marker written over a raw entry whose conversion threw; WriteThroughCacheProvider also
        /// writes it over reset keys.
        /// </summary>
        protected const string DEFAULT_MAGIC_STRING = "DEFAULT-D5A6142A-B230-413C-BEEF-6889DCB4B170";
        /// <summary>
        /// Used by the snapshot path: storage's TryGetValue decides between the stored value and
        /// the default, and nothing is cached.
        /// </summary>
        private ConfigValue<T> DirectFromStorage<T>(string fullKey, Func<T> getDefaultValue)
        {
            T value;
            ConfigValue<T> configValue;
            if (ConfigStorage.TryGetValue<T>(fullKey, out value))
            {
                configValue = new ConfigValue<T>(value, false);
            }
            else
            {
                configValue = new ConfigValue<T>(getDefaultValue(), true);
            }

            return configValue;
        }

        /// <summary>
        /// Always throws, so this provider never writes to storage.
        /// </summary>
        internal override void Set<T>(string fullKey, ConfigValue<T> configValue, bool overrideReadOnly = false)
        {
            throw new InvalidOperationException("Set of " + fullKey + " is not permitted for a read only cache provider");
        }

        /// <summary>
        /// Runs the action while holding _lock and the named mutex, with _bypassCache set so every
        /// Get inside reads storage directly. Monitor locks are reentrant, so the action may call
        /// Get on the same thread while other threads wait. The finally clears the flag even if the
        /// action throws.
        /// </summary>
        internal override void PerformWithSnapshot(Action action)
        {
            lock (_lock)
            {
                var ownedMutexes = false;
                try
                {
                    ownedMutexes = this.GlobalLock.WaitOne(MUTEX_TIMEOUT);
                    _bypassCache = true;
                    action();
                }
                finally
                {
                    _bypassCache = false;
                    if (ownedMutexes)
                    {
                        this.GlobalLock.ReleaseMutex();
                    }
                }
            }
        }

        /// <summary>
        /// Drops the caches and keys, detaches every handler by giving it a null provider, and
        /// disposes the mutex. Because GlobalLock is set to null, a second call does not dispose
        /// the mutex again.
        /// </summary>
        public override void Dispose()
        {
            lock (_lock)
            {
            base.Dispose();
            _cacheOwner = null;
            _rawValueCache = null;
            _fullyResolvedValueCache = null;

            if (_allKeys != null)
            {
                _allKeys.Clear();
            }
            
            foreach (var handler in _handlersForProvider)
            {
                handler.SetConfigProvider(null);
            }
            _handlersForProvider.Clear();
            this.TopLevelHandler = null;

            if (this.GlobalLock != null)
            {
                this.GlobalLock.Dispose();
                this.GlobalLock = null;
            }
        }
        }

        /// <summary>
        /// The finalizer runs the same Dispose, which takes the static _lock on the finalizer
        /// thread.
        /// </summary>
        ~CacheProvider()
        {
            Dispose();
        }

        /// <summary>
        /// Static, so one monitor covers every instance and subclass in the process, and operations
        /// on different providers also run one at a time.
        /// </summary>
        protected static readonly object _lock = new object();
    }
}
