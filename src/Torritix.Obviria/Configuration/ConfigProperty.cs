/*
 * Binds one static ConfigValue<T> property to the IConfigProperty operations the handler uses.
 * Attributes on the property decide whether it can be exported, imported, or left out of an
 * import. Values coming from an import are converted to T, or element by element to T's element
 * type, before being written. Writes to properties without a setter are ignored.
 */
using System;
using System.Linq;
using System.Reflection;
using Torritix.Obviria.Configuration.Provider;
using Torritix.Obviria.Configuration.Transform;
using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.FrameworkCore.Reflection;

namespace Torritix.Obviria.Configuration
{
    internal sealed class ConfigProperty<T> : StaticPropertyAccessor<ConfigValue<T>>, IConfigProperty
    {
        private readonly bool _ExportImportIgnore;
        private readonly bool _ImportOnly;

        public string Name => PropertyInfo.Name;
        public bool IsReadOnly => !PropertyInfo.CanWrite;
        /// <summary>
        /// ImportOnly blocks export but not import. Read-only and ExportImportIgnore properties are
        /// excluded from both.
        /// </summary>
        public bool IsExportable => PropertyInfo.CanWrite && !_ExportImportIgnore && !_ImportOnly;
        public bool IsImportable => PropertyInfo.CanWrite && !_ExportImportIgnore;
        public bool IsImportOptional { get; private set; }

        public ConfigProperty(PropertyInfo propertyInfo)
            : base(propertyInfo)
        {
            _ExportImportIgnore =
                propertyInfo
                    .GetCustomAttributes(false)
                    .OfType<ExportImportIgnoreAttribute>()
                    .Any();

            _ImportOnly =
                propertyInfo
                    .GetCustomAttributes(false)
                    .OfType<ImportOnlyAttribute>()
                    .Any();

            IsImportOptional =
                propertyInfo
                    .GetCustomAttributes(false)
                    .OfType<ImportOptionalAttribute>()
                    .Any();
        }

        void IConfigProperty.Reset()
        {
            SetValue(ConfigValue<T>.Default);
        }

        Type IConfigProperty.GetPropertyType()
        {
            return typeof(T);
        }

        /// <summary>
        /// Ignored properties report the default value instead of their current one.
        /// </summary>
        IConfigValue IConfigProperty.GetValue()
        {
            return (_ExportImportIgnore ? ConfigValue<T>.Default : GetValue());
        }

        /// <summary>
        /// Imported values are stored as explicit values (isDefault false), and null becomes the
        /// default. For T = int[], a source array is copied into a new int[] of the same length
        /// with each element converted by ConvertEx.ChangeType. A non-array source for an array T,
        /// or an array source for a non-array T, throws ArgumentException.
        /// </summary>
        void IConfigProperty.SetValue(object value)
        {
            if (value != null)
            {
                var propertyType = typeof(T);
                var valueType = value.GetType();
                if (propertyType.IsArray && propertyType.HasElementType)
                {
                    var elementType = propertyType.GetElementType();
                    if (valueType.IsArray)
                    {
                        var srcArray = (Array)value;
                        var length = srcArray.Length;
                        var dstArray = Array.CreateInstance(elementType, length);
                        var index = 0;
                        foreach (var item in srcArray)
                        {
                            dstArray.SetValue(ConvertEx.ChangeType(item, elementType), index++);
                        }
                        SetValue(new ConfigValue<T>((T)(object)dstArray, false));
                    }
                    else
                    {
                        throw new ArgumentException("Value for the property of '" + propertyType.FullName + "' type is expected to be an array");
                    }
                }
                else if (valueType.IsArray)
                {
                    throw new ArgumentException("Value for the property of '" + propertyType.FullName + "' type is expected to be a non-array");
                }
                else
                {
                    SetValue(new ConfigValue<T>((T)ConvertEx.ChangeType(value, propertyType), false));
                }
            }
            else
            {
                SetValue(ConfigValue<T>.Default);
            }
        }

        void IConfigProperty.SetDefaultValue()
        {
            SetValue(ConfigValue<T>.Default);
        }

        /// <summary>
        /// Every write goes through this override, so Reset, SetDefaultValue and imports all
        /// silently leave read-only properties unchanged.
        /// </summary>
        protected override void SetValue(ConfigValue<T> value)
        {
            if (CanWrite)
            {
                base.SetValue(value);
            }
        }

        /// <summary>
        /// When the provider has no export value for the key, a default marker is written in place
        /// of a value.
        /// </summary>
        public void AddExportValue(string fullKey, ConfigProvider configProvider, ConfigExporter configExporter)
        {
            if (IsExportable)
            {
                T configValue;
                if (configProvider.GetExportValue(fullKey, out configValue))
                {
                    configExporter.Add(Name, typeof(T), configValue);
                }
                else
                {
                    configExporter.AddDefault(Name);
                }
            }
        }
    }
}
