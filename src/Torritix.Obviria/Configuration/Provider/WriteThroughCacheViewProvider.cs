namespace Torritix.Obviria.Configuration.Provider
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Collections.ObjectModel;
    using global::Torritix.Obviria.Configuration.Storage;
    using global::Torritix.Obviria.Configuration.Transform;

    /// <summary>
    /// Specialized implementation of an IConfigSelector that provides write through caching to a number of
    /// underlying persistent ConfigStorages with an editable view layer on top.  The view layer permits chages
    /// to be batched and a synchronous call to PersistViewItems will write the changes to the most
    /// persistent ConfigStorage.
    /// </summary>
    public sealed class WriteThroughCacheViewProvider : WriteThroughCacheProvider
    {
        #region Variables
        /// <summary>
        /// Dictionary representing the view layer of dirty config values.  If non-null
        /// the ConfigSelector is in edit mode and changes will be kept in this dictionary instead of being
        /// persisted to the backing store immediately.  Otherwise changes will be written through to the backing
        /// persistence layer immediately.
        /// </summary>
        private Dictionary<string, IConfigValue> _dirtyValues;
        #endregion

        #region Properties
        /// <inheritdoc/>
        public override bool SupportsImportExport { get { return true; } }
        #endregion

        /// <inheritdoc/>
        public override bool HasUnsavedChanges { get { return (_dirtyValues != null) && (_dirtyValues.Count > 0); } }
        #region Constructors
        /// <summary>
        /// Passes a single storage up; ConfigProvider's single-storage constructor leaves
        /// ConfigStorageArray unset on this path.
        /// </summary>
        public WriteThroughCacheViewProvider(ConfigStorage configStorage) : base(configStorage) {}
        #endregion
        #region View Methods
        /// <summary>
        /// Gets the value stored under the specified key as type T.  A changed value in the view layer
        /// takes precedence over the cached and persisted values.
        /// </summary>
        /// <inheritdoc/>
        internal override ConfigValue<T> Get<T>(string fullKey, Func<T> getDefaultValue)
        {
            // All view reads and writes share the base cache lock, so a Get never sees the dirty
            // dictionary half-updated by a Set, Persist or Import on another thread.
            lock (CacheProvider._lock)
            {
                // Ensures the cache exists before either the view or the base lookup is consulted.
                CreateCache(true, typeof(WriteThroughCacheViewProvider).Name);

                IConfigValue configValue;
                // A pending edit wins over cached and stored values. The view is null outside edit
                // mode, so this lookup is skipped there.
                if (_dirtyValues != null && _dirtyValues.TryGetValue(fullKey, out configValue))
                {
                    // The entry must have been set with the same T. Reading a key as a different
                    // type than it was set with throws InvalidCastException.
                    return (ConfigValue<T>) configValue;
                }

                return base.Get(fullKey, getDefaultValue);
            }
        }

        /// <summary>
        /// Saves the new value under the specified key.  This will fail if the value is read only.  The storage
        /// will save the new value to cache and pass it on to the underlying persistent layer.
        /// </summary>
        /// <inheritdoc />
        internal override void Set<T>(string fullKey, ConfigValue<T> configValue, bool overrideReadOnly)
        {
            lock (CacheProvider._lock)
            {
                // Override writes go straight through. They skip both the writable-key check and
                // the view, so they are never batched or discarded with the view.
                if (overrideReadOnly)
                {
                    base.Set(fullKey, configValue, true);
                    return;
                }

                // The cache must exist before the writable-key check and the comparisons below,
                // which read its contents.
                CreateCache(true, typeof (WriteThroughCacheViewProvider).Name);
                if (!_writableKeys.Contains(fullKey))
                {
                    // Without overrideReadOnly, only keys in _writableKeys may change; any other
                    // key throws InvalidOperationException.
                    throw new InvalidOperationException("Set of " + fullKey + " is not permitted because it is read only");
                }

                // With no view open, the value is written through immediately.
                if (_dirtyValues == null)
                {
                    base.Set(fullKey, configValue, false);
                    return;
                }

                // The comparisons below need the plain value. The cast throws if the stored object
                // is not a T.
                var newValue = (T)((IConfigValue)configValue).Value;

                IConfigValue cachedValue;
                // First check for fully resolved value
                object rawValue;
                // In edit mode the view holds only values that differ from what is cached. E.g.
                // with 5 cached, setting 7 adds a dirty entry; setting 5 again removes it, and
                // HasUnsavedChanges becomes false again.
                if (_fullyResolvedValueCache != null && _fullyResolvedValueCache.TryGetValue(fullKey, out cachedValue))
                {
                    // Default status is compared first. When it settles the outcome, the value
                    // comparison is skipped.
                    if (CompareByDefaultStatus(fullKey, configValue, cachedValue.IsDefault))
                    {
                        return;
                    }

                    var resultValue = (T)cachedValue.Value;
                    if (ConfigUtil.CompareValues(newValue, resultValue))
                    {
                        _dirtyValues.Remove(fullKey);
                    }
                    else
                    {
                        _dirtyValues[fullKey] = configValue;
                    }
                }
                // Second check for cached raw value
                else if (_rawValueCache != null && _rawValueCache.TryGetValue(fullKey, out rawValue))
                {
                    // Only a raw value is cached for this key, so it is converted to T before
                    // comparing.
                    var success = false;
                    var resultValue = default(T);
                    try
                    {
                        success = ConfigStorage.ConvertSingleValue(out resultValue, rawValue, fullKey);
                    }
                    catch (Exception)
                    {
                        // A raw value that throws during conversion is replaced in the cache by
                        // DEFAULT_MAGIC_STRING. success stays false, so the default-status path
                        // below decides.
                        _rawValueCache[fullKey] = DEFAULT_MAGIC_STRING;
                    }
                    // A failed conversion, whether thrown or returned, falls to the default-status
                    // check with the cache assumed to hold a default.
                    if (success)
                    {
                        if (ConfigUtil.CompareValues(newValue, resultValue))
                        {
                            _dirtyValues.Remove(fullKey);
                        }
                        else
                        {
                            _dirtyValues[fullKey] = configValue;
                        }
                    }
                    else if (CompareByDefaultStatus(fullKey, configValue, true))
                    {
                        return;
                    }
                    else
                    {
                        _dirtyValues[fullKey] = configValue;
                    }
                }
                else
                {
                    // Nothing is cached for the key, so there is nothing to compare against and
                    // the edit is always kept.
                    _dirtyValues[fullKey] = configValue;
                }
            }
        }

        /// <summary>
        /// Settles dirty state from the IsDefault flags alone. Returns true when it has added or
        /// removed the view entry, false when the caller must compare values. If either flag is
        /// unknown, the result is false. Differing flags mark the key dirty. Both default removes
        /// the entry. Both non-default removes the entry for bool values without comparing them,
        /// and otherwise returns false.
        /// </summary>
        private bool CompareByDefaultStatus<T>(string fullKey, ConfigValue<T> configValue,
            bool? cacheDefaultStatus)
        {
            // Compare 'IsDefault' values
            if (!((IConfigValue)configValue).IsDefault.HasValue || !cacheDefaultStatus.HasValue)
            {
                return false;
            }
            if (((IConfigValue)configValue).IsDefault != cacheDefaultStatus)
            {
                _dirtyValues[fullKey] = configValue;
                return true;
            }

            // Compare value to default
            if (cacheDefaultStatus.Value)
            {
                _dirtyValues.Remove(fullKey);
                return true;
            }

            // Special conditions for booleans
            if (configValue.ValueType.Equals(typeof(bool)))
            {
                _dirtyValues.Remove(fullKey);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Creates an editable view layer on top of the storage if one isn't already present.
        /// </summary>
        /// <inheritdoc />
        internal override bool CreateWritableView()
        {
            lock (CacheProvider._lock)
            {
                // An existing view is left as is, pending edits included. false tells the caller
                // nothing new was opened.
                if (_dirtyValues != null)
                {
                    return false;
                }

                _dirtyValues = new Dictionary<string, IConfigValue>();
                return true;
            }
        }

        /// <summary>
        /// Persists the dirty items in the view layer into the underlying storage.
        /// </summary>
        internal override void PersistDirtyViewItems()
        {
            lock (CacheProvider._lock)
            {
                // Requires an open view: with _dirtyValues null, Count throws
                // NullReferenceException.
                var dirtyValueCount = _dirtyValues.Count;
                if (dirtyValueCount == 0)
                {
                    // With nothing to write, the view is simply closed.
                    _dirtyValues = null;
                    return;
                }

                // The cache is dropped before the write and rebuilt after it, so later reads come
                // from storage and include the persisted values.
                DeleteCache(typeof (WriteThroughCacheViewProvider).Name);
                // The edits are copied into an array for a single batch write.
                var handoffKeyValuePairs = new KeyValuePair<string, IConfigValue>[dirtyValueCount];
                var i = 0;
                foreach (var kv in _dirtyValues)
                {
                    handoffKeyValuePairs[i] = kv;
                    ++i;
                }

                var hasMutex = false;
                try
                {
                    hasMutex = GlobalLock.WaitOne(MUTEX_TIMEOUT);
                    ConfigStorage.SetMultipleValues(handoffKeyValuePairs);
                    CreateCache(false, typeof (WriteThroughCacheViewProvider).Name);
                }
                finally
                {

                    // ReleaseMutex is called only when WaitOne returned true, because releasing a
                    // mutex this thread does not own throws.
                    if (hasMutex)
                    {
                        GlobalLock.ReleaseMutex();
                    }
                }

                // Reached only when the write succeeded. If SetMultipleValues throws, the view and
                // its edits stay in place.
                _dirtyValues = null;
            }
        }

        /// <summary>
        /// Discards changes in the view layer and sets the view layer back to the last persisted value.
        /// </summary>
        internal override void DeleteWritableView()
        {
            lock (CacheProvider._lock)
            {
                // Pending edits are dropped; later Gets fall back to the cache and storage.
                _dirtyValues = null;
            }
        }

        /// <summary>
        /// Returns true if the selector supports import and export operations.
        /// </summary>
        /// <inheritdoc />
        public override bool Export(ConfigExporter configExporter, string version)
        {
            lock (CacheProvider._lock)
            {
                // Export runs under the cache lock, so no Set or Persist interleaves with it.
                TopLevelHandler.Export(configExporter, version);
                return true;
            }
        }

        /// <summary>
        /// Returns true if the selector supports import and export operations.
        /// </summary>
        /// <inheritdoc />
        public override bool Import(ConfigImporter configImporter,
            Action<ReadOnlyDictionary<string, ImportResult>, string> postImportAction)
        {
            lock (CacheProvider._lock)
            {
                // Import runs in a fresh view of its own so that only imported values are
                // persisted. The caller's view is set aside first.
                var originalDirtyValues = _dirtyValues;
                DeleteWritableView();
                CreateWritableView();
                try
                {
                    string version;
                    var result = TopLevelHandler.Import(configImporter, out version);
                    if (postImportAction != null)
                    {
                        // postImportAction runs before anything is persisted. If it throws, the
                        // import is dropped exactly like an import failure.
                        postImportAction(result, version);
                    }
                }
                catch (Exception)
                {
                    // On failure the caller's view comes back unchanged and nothing is written.
                    _dirtyValues = originalDirtyValues;
                    throw;
                }

                // The imported values are written to storage and the import view is closed.
                PersistDirtyViewItems();

                if (originalDirtyValues != null)
                {
                    // A caller that was in edit mode gets an empty view back; its earlier pending
                    // edits are not restored.
                    CreateWritableView();
                }

                return true;
            }
        }

        /// <summary>
        /// Resets the writable keys of the selector and discards any pending changes in the view layer.
        /// Returns false if there are no writable keys.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2201:DoNotRaiseReservedExceptionTypes")]
        public override bool ResetWritableKeys()
        {
            // With no writable keys, returns false without touching the view.
            if (_writableKeys.Count == 0)
            {
                return false;
            }

            // Discard pending changes in the view layer.
            if (_dirtyValues != null)
            {
                // The view stays open but empty, so edit mode continues after the reset.
                _dirtyValues.Clear();
            }

            return base.ResetWritableKeys();
        }
        #endregion
    }

    /// <summary>
    /// The base class for all IConfigSelector implementations defined in this library.  Each ConfigSelector
    /// implementation defines a reliability scheme that is used to optimize from performance, coherency and
    /// resiliency to failure.  The semantics of the Get and Set operations are defined by the implementing
    /// classes.
    /// </summary>
    public abstract class ConfigProvider : IDisposable
    {
        #region Fields

        /// <summary>
        /// The semantics of Get and Set are defined by each implementation.
        /// </summary>
        internal abstract ConfigValue<T> Get<T>(string fullKey, Func<T> getDefaultValue);
        internal abstract void Set<T>(string fullKey, ConfigValue<T> value, bool overrideReadOnly = false);

        #endregion

        #region Properties

        /// <summary>
        /// Gets all the storages.
        /// </summary>
        public ConfigStorage[] ConfigStorageArray { get; private set; }

        protected ConfigStorage ConfigStorage { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Abstract class constructor to be called by derived classes.
        /// </summary>
        /// <param name="configStorageArray"></param>
        public ConfigProvider(params ConfigStorage[] configStorageArray)
        {
            // Only this constructor sets ConfigStorageArray. A call with no arguments yields an
            // empty array, not null.
            ConfigStorageArray = configStorageArray;
        }

        /// <summary>
        /// Abstract class constructor to be called by derived classes.
        /// </summary>
        /// <param name="configStorage"></param>
        public ConfigProvider(ConfigStorage configStorage)
        {
            // Only this constructor sets ConfigStorage; ConfigStorageArray stays null on this
            // path.
            ConfigStorage = configStorage;
        }

        #endregion


        #region 'Internal' Methods

        /// <summary>
        /// Invoked during Configure
        /// </summary>
        /// <param name="topContainerType">The top-level container type</param>
        internal virtual void OnConfigure(Type topContainerType)
        {
        }

        /// <summary>
        /// Adds the specified fully-qualified location and readOnly specification
        /// to the selector.
        /// </summary>
        /// <param name="fullKey"></param>
        /// <param name="readOnly"></param>
        internal virtual void AddFullKey(string fullKey, bool readOnly)
        {
        }

        /// <summary>
        /// Used to undo changes made by ConfigureSelector
        /// </summary>
        public virtual bool ResetWritableKeys()
        {
            return false;
        }

        /// <summary>
        /// Creates writable cache containing raw values from the 
        /// underlying config storage in backing file storage if it does not already exist. 
        /// It's useful for ensuring the same underlying data is read throughout a session
        /// and has no concurrency issues.
        /// </summary>
        /// <param name="whenNotExists">Specifies to create the snapshot when the cache does not exist</param>
        /// <returns>true if the snapshot is created; otherwise, false.</returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "owner")]
        internal virtual bool CreateCache(bool whenNotExists, [CallerMemberName] string owner = null)
        {
            // The base class has no cache and reports that none was created.
            return false;
        }

        /// <summary>
        /// Deletes the cache created by calling CreateSnapshot. If cache does not exist, it simply returns.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "owner")]
        internal virtual bool DeleteCache([CallerMemberName] string owner = null)
        {
            return false;
        }

        /// <summary>
        /// Creates an editable view layer on top of the storage.
        /// </summary>
        /// <returns>true if the view is created; otherwise, false.</returns>
        internal virtual bool CreateWritableView()
        {
            return false;
        }

        /// <summary>
        /// Persists the view layer internal state to storage.
        /// </summary>
        internal virtual void PersistDirtyViewItems()
        {
        }

        /// <summary>
        /// Rolls back the view to the last persisted value
        /// </summary>
        internal virtual void DeleteWritableView()
        {
        }

        /// <summary>
        /// Create a snapshot, do work with it and then delete it.
        /// </summary>
        /// <param name="action"></param>
        internal virtual void PerformWithSnapshot(Action action)
        {
        }

        /// <summary>
        /// Gets the underlying value for a single property for export. Returns false if not writable.
        /// </summary>
        /// <param name="fullKey"></param>
        /// <param name="value"></param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        internal virtual bool GetExportValue<T>(string fullKey, out T value)
        {
            value = default(T);
            // Base providers report every key as not exportable and leave value at default(T).
            return false;
        }

        #endregion

        #region Read/Write Methods

        /// <summary>
        /// Gets whether or not a given selector supports import/export.
        /// </summary>
        public virtual bool SupportsImportExport
        {
            get { return false; }
        }

        /// <summary>
        /// Gets a value indicating whether the selector has unsvaed changers.
        /// </summary>
        public virtual bool HasUnsavedChanges
        {
            get { return false; }
        }

        /// <summary>
        /// Exports the given selector. Returns true if the selector supports import/export.
        /// </summary>
        /// <inheritdoc />
        public virtual bool Export(ConfigExporter configExporter, string version)
        {
            return false;
        }

        /// <summary>
        /// Imports the given selector. Returns true if the selector supports import/export.
        /// </summary>
        /// <inheritdoc />
        public virtual bool Import(ConfigImporter configImporter, Action<ReadOnlyDictionary<string, ImportResult>, string> postImportAction)
        {
            return false;
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// Default no-op implementation of dispose.
        /// </summary>
        public virtual void Dispose()
        {
            // Only the references are dropped; the storages themselves are not disposed here.
            ConfigStorageArray = null;
            ConfigStorage = null;
        }

        #endregion
    }

    /// <summary>
    /// Provides a read through cache ConfigProvider for storages of differing reliability. The first
    /// read storage provides the value and updates to values are written to all storages.
    /// </summary>
    /// <remarks>For example, if you have a registry and a file storage, the first config reads would
    /// be handled by the registry and updates would be assigned to the file and registry.
    /// </remarks>
    [SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible")]
    public sealed class FirstReadLastWriteSelector : ConfigProvider
    {
        #region Constructors

        public FirstReadLastWriteSelector(params ConfigStorage[] configStorageArray) : base(configStorageArray)
        {
        }

        /// <summary>
        /// Gets the value stored under the specified key as type T from the first storage that holds it.
        /// If no storage holds a value, the value from getDefaultValue is returned.
        /// </summary>
        /// <inheritdoc/>
        internal override ConfigValue<T> Get<T>(string fullKey, Func<T> getDefaultValue)
        {
            // Storages are tried in array order. The first hit wins and is marked non-default;
            // later storages are not consulted.
            foreach (var configStorage in ConfigStorageArray)
            {
                T value;
                if (configStorage.TryGetValue(fullKey, out value))
                {
                    return new ConfigValue<T>(value, false);
                }
            }

            // getDefaultValue is invoked only when no storage holds the key. An empty array always
            // ends here.
            return new ConfigValue<T>(getDefaultValue(), true);
        }

        /// <summary>
        /// Saves the new value under the specified key.  This will fail if the value is read only.  The storage
        /// will save the new value through the first storage to the rest of the storages.
        /// </summary>
        /// <inheritdoc />
        internal override void Set<T>(string fullKey, ConfigValue<T> value, bool overrideReadOnly = false)
        {
            // Only the last storage in the array is written, and overrideReadOnly is not used. An
            // empty array throws IndexOutOfRangeException.
            ConfigStorageArray[ConfigStorageArray.Length - 1].Set(fullKey, value);
        }

        #endregion
    }
}
