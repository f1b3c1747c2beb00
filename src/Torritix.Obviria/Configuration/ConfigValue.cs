/*
 * Holds a configuration value together with a three-state default flag: true means default, false
 * means explicitly set, and null means not yet known. Implicit conversions to and from T let
 * properties use it like a plain value.
 */
using System;
using System.Diagnostics;

namespace Torritix.Obviria.Configuration
{
    [DebuggerDisplay("{_Value}:({(_IsDefault != true) ? ValueGist.Custom : ValueGist.Default})")]
    public struct ConfigValue<T> : IConfigValue
    {
        /// <summary>
        /// The shared default instance holds default(T) and is flagged as default.
        /// </summary>
        public static readonly ConfigValue<T> Default = new ConfigValue<T>(default(T), true);

        private T _Value;
        private bool? _IsDefault;

        object IConfigValue.Value => _Value;

        bool? IConfigValue.IsDefault => _IsDefault;

        public Type ValueType => typeof(T);

        public ConfigValue(T value, bool? isDefault)
        {
            _Value = value;
            _IsDefault = isDefault;
        }

        /// <summary>
        /// An unknown flag is settled by comparing the value with defaultValue. A true flag
        /// replaces the stored value with defaultValue. The result is returned as a copy, since
        /// this is a struct.
        /// </summary>
        public ConfigValue<T> UpdateDefaultStatus(T defaultValue)
        {
            if (!_IsDefault.HasValue)
            {
                _IsDefault = ConfigUtil.CompareValues(_Value, defaultValue);
            }
            else if (_IsDefault == true)
            {
                _Value = defaultValue;
            }
            return this;
        }

        public override int GetHashCode()
        {
            return _Value?.GetHashCode() ?? 0;
        }

        /// <summary>
        /// Equality and the hash code use only the value and ignore the default flag.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is ConfigValue<T>)
            {
                var that = (ConfigValue<T>)obj;
                return Equals(_Value, that._Value);
            }

            return false;
        }

        public override string ToString()
        {
            return _Value?.ToString() ?? string.Empty;
        }

        public static implicit operator T(ConfigValue<T> configValue)
        {
            return configValue._Value;
        }

        /// <summary>
        /// A plain T converts with an unknown default flag, which UpdateDefaultStatus can settle
        /// later.
        /// </summary>
        public static implicit operator ConfigValue<T>(T value)
        {
            return new ConfigValue<T>(value, null);
        }
    }

    /// <summary>
    /// ConfigProperty reads these three markers: ExportImportIgnore excludes a property from both
    /// directions, ImportOnly excludes it from export only, and ImportOptional keeps it out of
    /// missing-value reporting.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ExportImportIgnoreAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ImportOnlyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ImportOptionalAttribute : Attribute
    {
    }
}
