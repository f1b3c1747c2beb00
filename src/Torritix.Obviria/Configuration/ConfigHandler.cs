/*
 * Maps the ConfigValue<T> properties of a container type and its nested types onto
 * backslash-separated keys held by a ConfigProvider, and walks that tree to export or import
 * values. The constructor reflects over the type to build the property list and to compute base
 * keys for this handler and its enclosing handlers. SetConfigProvider then registers each
 * property's full key, and Get and Set pass values to the provider under the same keys. Export
 * writes one scope per handler that has exportable content, recursing through nested handlers
 * found with ConfigManager.FindHandler. Import reads the importer's items in the same nesting,
 * applies values or defaults, and records each outcome under a full property key or under "scope:"
 * plus a scope name.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using Torritix.Obviria.Configuration.Provider;
using Torritix.Obviria.Configuration.Transform;
using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.FrameworkCore.ObjectExtension;

[assembly: InternalsVisibleTo("Configuration.Tests.Unit")]
namespace Torritix.Obviria.Configuration
{
    public sealed class ConfigHandler
    {
        /// <summary>
        /// The string and char forms of the delimiter must stay equal, because keys built with the
        /// char in the constructor are joined with the string in GetFullKey.
        /// </summary>
        internal const string STRING_KEY_DELIMITER = @"\";
        internal const char CHAR_KEY_DELIMITER = '\\';

        private readonly Type _ContainerType;
        private readonly string _NameOverride;

        /// <summary>
        /// Full path of every enclosing handler name, root included; it is used only in the import
        /// error message.
        /// </summary>
        private string _UnabridgedBaseKey;
        /// <summary>
        /// Same path as the unabridged key, but the root name is dropped when the handler was built
        /// with skipRootHandlerName. Full property keys are built from this one.
        /// </summary>
        private string _BaseKey;
        private readonly List<IConfigProperty> _PropertyList;

        private ConfigProvider _ConfigProvider;

        /// <summary>
        /// Built lazily from _PropertyList on first use and keyed by the C# property name.
        /// </summary>
        private Dictionary<string, IConfigProperty> _PropertyMap;
        /// <summary>
        /// Maps a C# property name to the key name used in its place; it stays null until
        /// SetKeyNameForProperty is first called.
        /// </summary>
        private Dictionary<string, string> _NameOverrideMap;

        private List<ConfigHandler> _NestedHandlerList;
        private Dictionary<string, ConfigHandler> _NestedHandlerMap;

        private Dictionary<string, IConfigProperty> PropertyMap
        {
            get
            {
                return _PropertyMap ?? (_PropertyMap =
                    _PropertyList.ToDictionary(item => item.Name, item => item));
            }
        }

        /// <summary>
        /// Only nested types for which ConfigManager.FindHandler returns a handler are kept. The
        /// list is computed once and then cached.
        /// </summary>
        private List<ConfigHandler> NestedHandlerList
        {
            get
            {
                return _NestedHandlerList ?? (_NestedHandlerList =
                    _ContainerType.GetTypeInfo().DeclaredNestedTypes.Select(typeInfo => typeInfo.AsType()).
                        Select(ConfigManager.FindHandler).
                        Where(handler => handler != null).
                        ToList());
            }
        }

        /// <summary>
        /// Keyed by the nested type's own name, which is the scope name that ExportTree writes, so
        /// imported scope names match even when a handler has a name override.
        /// </summary>
        private Dictionary<string, ConfigHandler> NestedHandlerMap
        {
            get
            {
                return _NestedHandlerMap ??
                       (_NestedHandlerMap = NestedHandlerList.ToDictionary(item => item._ContainerType.Name,
                           item => item));
            }
        }

        internal ConfigHandler(Type containerType, string nameOverride, bool skipRootHandlerName)
        {
            _ContainerType = containerType;
            _NameOverride = nameOverride;

            // Only properties typed exactly as a closed ConfigValue<T> are kept. Each one is
            // wrapped in a ConfigProperty<T> built from its PropertyInfo, and every other property
            // is mapped to null and filtered out.
            _PropertyList = containerType.GetTypeInfo().DeclaredProperties.
                Select(propertyInfo =>
                    {
                        var propertyDefinitionType = typeof(ConfigProperty<>);
                        var propertyType = propertyInfo.PropertyType;
                        var propertyTypeInfo = propertyType.GetTypeInfo();
                        if (propertyTypeInfo.IsGenericType && propertyType.GetGenericTypeDefinition() == typeof(ConfigValue<>))
                        {
                            var valueType = propertyType.GenericTypeArguments[0];
                            return
                               (IConfigProperty)
                               Activator.CreateInstance(propertyDefinitionType.MakeGenericType(valueType), propertyInfo);
                        }
                        return null;
                    }).
                Where(configProperty => configProperty != null).
                ToList();

            // This handler comes first in the sequence and is followed by the handlers of the
            // declaring types.
            var declaringHandlers =
                Enumerable.Repeat(this, 1).Concat(containerType.DeclaringTypes().Select(ConfigManager.FindHandler));
            var keyBuilder = new StringBuilder();
            var trimmedKeyBuilder = new StringBuilder();
            var isRootHandler = true;
            // The sequence is reversed, so this handler is visited last and its keys end with its
            // own name. Each handler's name is its override or, failing that, its type name.
            foreach (var handler in declaringHandlers.Reverse())
            {
                var name = handler._NameOverride ?? handler._ContainerType.Name;

                keyBuilder.Append(CHAR_KEY_DELIMITER);
                keyBuilder.Append(name);

                // A base key is assigned only while it is still null, so a handler whose keys were
                // already computed keeps them.
                if (handler._UnabridgedBaseKey == null)
                {
                    handler._UnabridgedBaseKey = keyBuilder.ToString();
                }

                // Only the first name visited is skipped. For example, Outer containing Inner with
                // skipRootHandlerName gives Inner the unabridged key "\Outer\Inner", the base key
                // "\Inner", and an empty base key for Outer.
                if (!isRootHandler || !skipRootHandlerName)
                {
                    trimmedKeyBuilder.Append(CHAR_KEY_DELIMITER);
                    trimmedKeyBuilder.Append(name);
                }

                if (handler._BaseKey == null)
                {
                    handler._BaseKey = trimmedKeyBuilder.ToString();
                }

                isRootHandler = false;
            }
        }

        /// <summary>
        /// Keys are registered using the name overrides present at call time, so
        /// SetKeyNameForProperty should be called before this. A null provider is stored without
        /// registering anything.
        /// </summary>
        public void SetConfigProvider(ConfigProvider provider)
        {
            _ConfigProvider = provider;

            if (provider != null)
            {
                foreach (var item in _PropertyList)
                {
                    _ConfigProvider.AddFullKey(GetFullKey(item.Name), item.IsReadOnly);
                }
            }
        }

        public ConfigValue<T> Get<T>(T defaultValue, [CallerMemberName] string propertyName = null)
        {
            return Get(() => defaultValue, propertyName);
        }

        /// <summary>
        /// The default is passed as a factory, so the provider can decide whether to evaluate it.
        /// The property name defaults to the calling member through CallerMemberName.
        /// </summary>
        public ConfigValue<T> Get<T>(Func<T> getDefaultValue, [CallerMemberName] string propertyName = null)
        {
            return _ConfigProvider.Get(GetFullKey(propertyName), getDefaultValue);
        }

        public void Set<T>(ConfigValue<T> value, bool overrideReadOnly = false, [CallerMemberName] string propertyName = null)
        {
            _ConfigProvider.Set(GetFullKey(propertyName), value, overrideReadOnly);
        }

        /// <summary>
        /// Finish runs even when ExportTree throws. Only the root scope receives the version;
        /// nested scopes get null.
        /// </summary>
        public void Export(ConfigExporter configExporter, string version)
        {
            configExporter.Start();
            try
            {
                ExportTree(configExporter, version);
            }
            finally
            {
                configExporter.Finish();
            }
        }

        public ReadOnlyDictionary<string, ImportResult> Import(ConfigImporter configImporter, out string version)
        {
            version = string.Empty;

            // The stream must open with this handler's scope item, which carries the version;
            // anything else raises InvalidFormatException.
            var scopeItem = configImporter.Read() as ScopeItem;
            if (scopeItem == null)
            {
                throw new InvalidFormatException("ScopeItem was expected for '" + _UnabridgedBaseKey + "' handler");
            }

            version = scopeItem.Version;

            var results = new Dictionary<string, ImportResult>();
            // Reading continues from the item after the opening scope, and ImportTree consumes
            // items up to the matching end.
            ImportTree(configImporter.Read(), configImporter, ref results);
            results["scope:" + _ContainerType.Name] = ImportResult.ValidScope;

            // The root scope has already been marked valid here, so only nested scopes that never
            // appeared are marked missing.
            RecordMissingScopeItems(_ContainerType.Name, results);

            return new ReadOnlyDictionary<string, ImportResult>(results);
        }

        private void ExportTree(ConfigExporter configExporter, string version = null)
        {
            var exportableProperties = _PropertyList.Where(p => p.IsExportable);
            // A scope is written only for handlers with exportable properties or nested handlers.
            // Handlers with neither are left out of the output entirely.
            if (exportableProperties.Any() || NestedHandlerList.Any())
            {
                var name = _ContainerType.Name;
                configExporter.EnterScope(name, version);
                try
                {
                    exportableProperties.Execute(property =>
                    {
                        property.AddExportValue(GetFullKey(property.Name), _ConfigProvider, configExporter);
                    });
                    NestedHandlerList.Execute(handler =>
                    {
                        handler.ExportTree(configExporter);
                    });
                }
                finally
                {
                    configExporter.ExitScope(name);
                }
            }
        }

        /// <summary>
        /// Consumes items until the Ending that closes the bad scope. Nested Beginnings recurse so
        /// their own Endings are not taken as the outer one. For example, the items P, Begin, P,
        /// End, End are consumed through the second End. A null read ends the loop.
        /// </summary>
        private void SkipBadScope(ImportItem badItem, ConfigImporter configImporter)
        {
            do
            {
                var badScope = badItem as ScopeItem;
                if (badScope != null)
                {
                    switch (badScope.Occurence)
                    {
                        case ScopeOccurence.Empty:
                            break;
                        case ScopeOccurence.Beginning:
                            SkipBadScope(configImporter.Read(), configImporter);
                            break;
                        case ScopeOccurence.Ending:
                            return;
                        default:
                            throw new ArgumentOutOfRangeException("Occurence");
                    }
                }
                badItem = configImporter.Read();
            } while (badItem != null);
        }

        /// <summary>
        /// Marks a handler's scope missing when it has importable properties but no "scope:" entry,
        /// marks its required values missing and resets them to defaults, and then repeats this for
        /// nested handlers under their type names.
        /// </summary>
        private void RecordMissingScopeItems(string name, Dictionary<string, ImportResult> results)
        {
            ImportResult dummy;
            if (_PropertyList.Any(p => p.IsImportable) && !results.TryGetValue("scope:" + name, out dummy))
            {
                results["scope:" + name] = ImportResult.MissingScope;
                RecordMissingScopeValues(results);
            }
            if (NestedHandlerMap != null)
            {
                foreach (var pair in NestedHandlerMap)
                {
                    pair.Value.RecordMissingScopeItems(pair.Key, results);
                }
            }
        }

        /// <summary>
        /// Required means importable and not optional. Only keys with no result yet are marked
        /// missing and reset, so values already imported keep their outcomes.
        /// </summary>
        private void RecordMissingValues(Dictionary<string, ImportResult> results)
        {
            var missingValues =
                PropertyMap?.Where(p => p.Value.IsImportable && !p.Value.IsImportOptional);
            foreach (var missingValue in missingValues)
            {
                ImportResult dummy;
                if (!results.TryGetValue(GetFullKey(missingValue.Key), out dummy))
                {
                    results.Add(GetFullKey(missingValue.Key), ImportResult.MissingValue);
                    missingValue.Value.SetDefaultValue();
                }
            }
        }

        /// <summary>
        /// Unlike RecordMissingValues, this overwrites any existing result for each required key,
        /// because the whole scope was absent.
        /// </summary>
        private void RecordMissingScopeValues(Dictionary<string, ImportResult> results)
        {
            var missingValues =
                PropertyMap?.Where(p => p.Value.IsImportable && !p.Value.IsImportOptional);
            foreach (var missingValue in missingValues)
            {
                results[GetFullKey(missingValue.Key)] = ImportResult.MissingValue;
                missingValue.Value.SetDefaultValue();
            }
        }

        /// <summary>
        /// Processes the items of one scope, starting with the given item, until its Ending or a
        /// null read. The ref parameter lets a null dictionary be replaced with a new one that the
        /// caller can see.
        /// </summary>
        private void ImportTree(ImportItem importItem, ConfigImporter configImporter, ref Dictionary<string, ImportResult> results)
        {
            if (results == null)
            {
                results = new Dictionary<string, ImportResult>();
            }

            do
            {
                IConfigProperty property;

                var scopeItem = importItem as ScopeItem;
                if (scopeItem != null)
                {
                    switch (scopeItem.Occurence)
                    {
                        case ScopeOccurence.Beginning:
                            ConfigHandler nestedHandler;
                            // A known nested scope is handed to its handler, which reads up to and
                            // including its own Ending. An unknown scope is skipped as a whole, so
                            // its items are not applied to this handler.
                            if (NestedHandlerMap.TryGetValue(scopeItem.Name, out nestedHandler))
                            {
                                nestedHandler.ImportTree(configImporter.Read(), configImporter, ref results);
                                results["scope:" + scopeItem.Name] = ImportResult.ValidScope;
                            }
                            else
                            {
                                results["scope:" + scopeItem.Name] = ImportResult.UnrecognizedScope;
                                SkipBadScope(configImporter.Read(), configImporter);
                            }
                            break;
                        // When the scope closes, every required property that did not appear in it
                        // is marked missing and reset to its default.
                        case ScopeOccurence.Ending:
                            RecordMissingValues(results);
                            return;
                        // An empty scope for a known handler still leaves that handler's required
                        // values missing, so they are recorded and reset.
                        case ScopeOccurence.Empty:
                            ConfigHandler emptyHandler;
                            if (NestedHandlerMap.TryGetValue(scopeItem.Name, out emptyHandler))
                            {
                                results["scope:" + scopeItem.Name] = ImportResult.EmptyScope;
                                emptyHandler.RecordMissingValues(results);
                            }
                            else
                            {
                                results["scope:" + scopeItem.Name] = ImportResult.UnrecognizedScope;
                            }
                            break;
                        default:
                            throw new ArgumentOutOfRangeException("Occurence");
                    }
                }
                else
                {
                    var propertyItem = importItem as PropertyItem;
                    if (propertyItem != null)
                    {
                        // Results are keyed by full key, including keys for names this handler
                        // does not recognize. A property that is not importable is recorded but
                        // left unchanged.
                        if (PropertyMap.TryGetValue(propertyItem.Name, out property))
                        {
                            if (!property.IsImportable)
                            {
                                results[GetFullKey(propertyItem.Name)] = ImportResult.NotExportableValue;
                            }
                            else if (propertyItem.IsDefault)
                            {
                                property.SetDefaultValue();
                                results[GetFullKey(propertyItem.Name)] = ImportResult.DefaultValue;
                            }
                            else
                            {
                                property.SetValue(propertyItem.Value);
                                results[GetFullKey(propertyItem.Name)] = ImportResult.ExplicitValue;
                            }
                        }
                        else
                        {
                            results[GetFullKey(propertyItem.Name)] = ImportResult.UnrecognizedValue;
                        }
                    }
                    else
                    {
                        throw new InvalidOperationException("Unexpected '" + importItem.GetType().Name + "' import item");
                    }
                }

                importItem = configImporter.Read();
            } while (importItem != null);
        }

        private string GetFullKey(string lastKeyPart)
        {
            var propertyKeyName = lastKeyPart;
            // A failed TryGetValue sets propertyKeyName to null, which is why the fallback joins
            // lastKeyPart instead. For example, base "\Inner" with "Timeout" overridden to "T"
            // gives "\Inner\T".
            if (_NameOverrideMap?.TryGetValue(lastKeyPart, out propertyKeyName) ?? false)
            {
                return string.Join(STRING_KEY_DELIMITER, _BaseKey, propertyKeyName);
            }

            return string.Join(STRING_KEY_DELIMITER, _BaseKey, lastKeyPart);
        }

        /// <summary>
        /// A later call for the same property replaces the earlier key name.
        /// </summary>
        public void SetKeyNameForProperty(string propertyName, string keyName)
        {
            if (_NameOverrideMap == null)
            {
                _NameOverrideMap = new Dictionary<string, string>();
            }
            _NameOverrideMap[propertyName] = keyName;
        }
    }
}
