/*
 * Keeps a registry of top-level static configuration classes, each paired with its ConfigProvider,
 * and hands out ConfigHandlers for those classes or for classes nested in them. Configure must
 * register a top-level class before GetHandler is called for it or for any class nested in it.
 * Most public operations look up the exact type given and pass the call on to its provider,
 * returning false or doing nothing when the type is not registered. Export and Import use the
 * provider's own support when it has it, and otherwise fall back to the handler stored in the
 * type's static ConfigHandler field.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Torritix.Obviria.Configuration.Provider;
using Torritix.Obviria.Configuration.Transform;
using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.Logger;

[assembly: InternalsVisibleTo("Configuration.Tests.Unit")]
namespace Torritix.Obviria.Configuration
{
    public static class ConfigManager
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(ConfigManager));

        /// <summary>
        /// This registry is filled only by Configure and emptied only by RemoveConfiguredProvder,
        /// and it is keyed by top-level class.
        /// </summary>
        private static readonly Dictionary<Type, ConfigHandlerInfo> _TypeToConfigHandlerInfoMap =
            new Dictionary<Type, ConfigHandlerInfo>();

        /// <summary>
        /// Caches FindHandler lookups, including null results for types that have no handler field.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, ConfigHandler> _TypeToConfigHandlerMap =
            new ConcurrentDictionary<Type, ConfigHandler>();

        private sealed class ConfigHandlerInfo
        {
            public ConfigProvider ConfigProvider { get; }
            public bool SkipRootHandlerName { get; }

            public ConfigHandlerInfo(ConfigProvider configProvider, bool skipRootHandlerName)
            {
                ConfigProvider = configProvider;
                SkipRootHandlerName = skipRootHandlerName;
            }
        }

        /// <summary>
        /// Reads the type's one static field of type ConfigHandler. No such field yields null, and
        /// SingleOrDefault throws if there are two or more.
        /// </summary>
        internal static ConfigHandler FindHandler(Type containerType)
        {
            return _TypeToConfigHandlerMap.GetOrAdd(containerType, key =>
                (ConfigHandler)key.GetTypeInfo().DeclaredFields.
                    SingleOrDefault(field => field.FieldType == typeof(ConfigHandler))?.
                    GetValue(null));
        }

        /// <summary>
        /// Walks outward through DeclaringType until it reaches a registered top-level class, so
        /// for A.B.C it checks C, then B, then A. The new handler uses that class's provider and
        /// root-name setting.
        /// </summary>
        public static ConfigHandler GetHandler(Type containerType, string nameOverride = null)
        {
            for (var srcType = containerType; srcType != null; srcType = srcType.DeclaringType)
            {
                ConfigHandlerInfo srcHandlerInfo;
                if (_TypeToConfigHandlerInfoMap.TryGetValue(srcType, out srcHandlerInfo))
                {
                    var handler = new ConfigHandler(containerType, nameOverride, srcHandlerInfo.SkipRootHandlerName);
                    handler?.SetConfigProvider(srcHandlerInfo.ConfigProvider);
                    return handler;
                }
            }

            throw new InvalidOperationException("Cannot access settings before settings have been initialized");
        }

        /// <summary>
        /// The registry lookups below use the exact type passed in and do not walk declaring types
        /// the way GetHandler does, so a nested type returns false or does nothing.
        /// </summary>
        public static bool CreateWritableView(Type containerType)
        {
            ConfigHandlerInfo srcHandlerInfo;
            return _TypeToConfigHandlerInfoMap.TryGetValue(containerType, out srcHandlerInfo) &&
                srcHandlerInfo.ConfigProvider.CreateWritableView();
        }

        public static void PersistDirtyViewItems(Type containerType)
        {
            ConfigHandlerInfo handlerInfo;
            if (_TypeToConfigHandlerInfoMap.TryGetValue(containerType, out handlerInfo))
            {
                handlerInfo.ConfigProvider.PersistDirtyViewItems();
            }
        }

        public static bool CreateCache(Type containerType, bool whenNotExists, [CallerMemberName] string owner = null)
        {
            ConfigHandlerInfo handlerInfo;
            return _TypeToConfigHandlerInfoMap.TryGetValue(containerType, out handlerInfo) &&
                handlerInfo.ConfigProvider.CreateCache(whenNotExists, owner);
        }

        public static bool DeleteCache(Type containerType, [CallerMemberName] string requester = null)
        {
            ConfigHandlerInfo handlerInfo;
            return _TypeToConfigHandlerInfoMap.TryGetValue(containerType, out handlerInfo) &&
                handlerInfo.ConfigProvider.DeleteCache(requester);
        }

        public static void DeleteWritableView(Type containerType)
        {
            ConfigHandlerInfo handlerInfo;
            if (_TypeToConfigHandlerInfoMap.TryGetValue(containerType, out handlerInfo))
            {
                handlerInfo.ConfigProvider.DeleteWritableView();
            }
        }

        /// <summary>
        /// A type counts as static when it is both abstract and sealed, and it must not be nested.
        /// Unless forceReload is set, an existing registration is kept: the new provider is neither
        /// stored nor sent OnConfigure.
        /// </summary>
        public static void Configure(Type topContainerType, ConfigProvider configProvider,
            bool skipRootHanlderName = true, bool forceReload = false, bool handleException = false)
        {
            if (handleException)
            {
                // Recurses with handleException left at its false default, so exceptions from the
                // real configuration are logged and not rethrown.
                try { Configure(topContainerType, configProvider, skipRootHanlderName, forceReload); }
                catch (Exception exception) { _Logger.Error("Unable to configure " + topContainerType?.FullName, exception); }
                return;
            }
            var containerTypeInfo = topContainerType.GetTypeInfo();
            if ((containerTypeInfo.IsAbstract && containerTypeInfo.IsSealed) && (!topContainerType.IsNested))
            {
                if (forceReload) RemoveConfiguredProvder(topContainerType);
                if (!_TypeToConfigHandlerInfoMap.ContainsKey(topContainerType))
                {
                    _TypeToConfigHandlerInfoMap[topContainerType] =
                        new ConfigHandlerInfo(configProvider, skipRootHanlderName);
                    configProvider.OnConfigure(topContainerType);
                }
            }
            else
            {
                throw new ArgumentException("Top container type must be a not nested static class");
            }
        }

        /// <summary>
        /// The provider is disposed before its registration is removed.
        /// </summary>
        public static void RemoveConfiguredProvder(Type topContainerType)
        {
            ConfigHandlerInfo info;
            if (_TypeToConfigHandlerInfoMap.TryGetValue(topContainerType, out info))
            {
                info.ConfigProvider?.Dispose();
                _TypeToConfigHandlerInfoMap.Remove(topContainerType);
            }
        }

        public static bool ResetAll(Type containerType)
        {
            ConfigHandlerInfo handlerInfo;
            return _TypeToConfigHandlerInfoMap.TryGetValue(containerType, out handlerInfo) &&
                handlerInfo.ConfigProvider.ResetWritableKeys();
        }

        /// <summary>
        /// Without a registered provider that supports import and export, the class's own handler
        /// exports the tree and the method reports true.
        /// </summary>
        public static bool Export(Type containerType, ConfigExporter configExporter, string version)
        {
            ConfigHandlerInfo handlerInfo;
            if (_TypeToConfigHandlerInfoMap.TryGetValue(containerType, out handlerInfo) &&
                handlerInfo.ConfigProvider.SupportsImportExport)
            {
                return handlerInfo.ConfigProvider.Export(configExporter, version);
            }

            FindHandler(containerType).Export(configExporter, version);
            return true;
        }

        /// <summary>
        /// postImportAction is used only on the provider path. In the fallback the version read
        /// from the stream is discarded.
        /// </summary>
        public static bool Import(Type containerType, ConfigImporter configImporter,
            Action<ReadOnlyDictionary<string, ImportResult>, string> postImportAction)
        {
            ConfigHandlerInfo handlerInfo;
            if (_TypeToConfigHandlerInfoMap.TryGetValue(containerType, out handlerInfo) &&
                handlerInfo.ConfigProvider.SupportsImportExport)
            {
                return handlerInfo.ConfigProvider.Import(configImporter, postImportAction);
            }

            string dummy;
            FindHandler(containerType).Import(configImporter, out dummy);
            return true;
        }

        public static bool HasUnsavedChanges(Type containerType)
        {
            ConfigHandlerInfo handlerInfo;
            return _TypeToConfigHandlerInfoMap.TryGetValue(containerType, out handlerInfo) &&
                handlerInfo.ConfigProvider.SupportsImportExport && handlerInfo.ConfigProvider.HasUnsavedChanges;
        }

        public static void PerformWithSnapshot(Type containerType, Action action)
        {
            ConfigHandlerInfo handlerInfo;
            if (_TypeToConfigHandlerInfoMap.TryGetValue(containerType, out handlerInfo))
            {
                handlerInfo.ConfigProvider.PerformWithSnapshot(action);
            }
        }
    }
}
