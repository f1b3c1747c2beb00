using System;
using System.Collections.Generic;
using Torritix.Obviria.Logger;
using Torritix.Obviria.Update.Plugin;

namespace Torritix.Obviria.Update.Operations.Domain
{
    /// <summary>
    /// Holds one applicability cache per catalog type (PDK, ISV): the last scan result, so that an apply validates
    /// against the scan the client saw without scanning again. An apply clears the caches.
    /// </summary>
    internal static class ApplicabilityCachesManager
    {
        private static readonly Dictionary<CacheCatalogType, ApplicabilityCache> _Caches = new Dictionary<CacheCatalogType, ApplicabilityCache>();

        /// <summary>Gets the cache of a catalog type.</summary>
        /// <param name="catalogType">The catalog type.</param>
        /// <returns>The cache.</returns>
        public static ApplicabilityCache GetCacheInstance(CacheCatalogType catalogType)
        {
            lock (_Caches)
            {
                ApplicabilityCache cache;
                if (!_Caches.TryGetValue(catalogType, out cache))
                {
                    cache = new ApplicabilityCache(catalogType);
                    _Caches[catalogType] = cache;
                }

                return cache;
            }
        }
    }

    /// <summary>
    /// The cached scan of one catalog type.
    /// </summary>
    internal sealed class ApplicabilityCache
    {
        /// <summary>How long a cached scan stays valid.</summary>
        public static readonly TimeSpan Lifetime = TimeSpan.FromHours(1);

        private readonly object _Sync = new object();

        private ApplicabilityCacheData _Data;

        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicabilityCache"/> class.
        /// </summary>
        /// <param name="catalogType">The catalog type.</param>
        public ApplicabilityCache(CacheCatalogType catalogType)
        {
            this.CatalogType = catalogType;
        }

        /// <summary>Gets the catalog type.</summary>
        public CacheCatalogType CatalogType { get; }

        /// <summary>Gets the cached scan, or null when there is none or it expired.</summary>
        /// <returns>The cached scan.</returns>
        public ApplicabilityCacheData GetData()
        {
            lock (this._Sync)
            {
                return this._Data != null && DateTime.Now - this._Data.Timestamp < Lifetime ? this._Data : null;
            }
        }

        /// <summary>Keeps a scan.</summary>
        /// <param name="data">The scan.</param>
        public void SetData(ApplicabilityCacheData data)
        {
            lock (this._Sync)
            {
                this._Data = data;
            }
        }

        /// <summary>Forgets the cached scan.</summary>
        public void ClearCache()
        {
            lock (this._Sync)
            {
                _Logger.Debug($"{this.CatalogType} applicability cache cleared");
                this._Data = null;
            }
        }

        private static readonly ILog _Logger = LogManager.GetLogger(typeof(ApplicabilityCache));
    }

    /// <summary>
    /// A cached scan.
    /// </summary>
    internal sealed class ApplicabilityCacheData
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicabilityCacheData"/> class.
        /// </summary>
        /// <param name="key">What the scan was made with (operation type and catalog).</param>
        /// <param name="pdkResults">The scan result.</param>
        /// <param name="localPluginManager">The local plugins that the scan loaded.</param>
        public ApplicabilityCacheData(string key, ExtendedApplicableUpdatesData pdkResults, PluginManager localPluginManager)
        {
            this.Key = key;
            this.PdkResults = pdkResults;
            this.LocalPluginManager = localPluginManager;
            this.Timestamp = DateTime.Now;
        }

        /// <summary>Gets what the scan was made with.</summary>
        public string Key { get; }

        /// <summary>Gets the time of the scan.</summary>
        public DateTime Timestamp { get; }

        /// <summary>Gets the scan result.</summary>
        public ExtendedApplicableUpdatesData PdkResults { get; }

        /// <summary>Gets or sets the devices with their ISV updates (ISV scans).</summary>
        public List<IsvDevice> IsvDevices { get; set; }

        /// <summary>Gets the local plugins that the scan loaded.</summary>
        public PluginManager LocalPluginManager { get; }
    }
}
