/*
 * Declares the contracts for configuration properties. An internal property interface covers
 * naming, typing, read-only, export and import flags, resetting, value access and contributing
 * export values. A public value interface reports a value, its type and an optional default flag.
 * Enums list import outcomes, whether a value is default or custom, and where a scope occurs.
 */
using System;
using Torritix.Obviria.Configuration.Provider;
using Torritix.Obviria.Configuration.Transform;
using Torritix.Obviria.FrameworkCore;

namespace Torritix.Obviria.Configuration
{
    internal interface IConfigProperty
    {
        string Name { get; }
        void Reset();
        Type GetPropertyType();
        bool IsReadOnly { get; }
        bool IsExportable { get; }
        bool IsImportable { get; }
        bool IsImportOptional { get; }
        IConfigValue GetValue();
        void SetValue(object value);
        void SetDefaultValue();
        void AddExportValue(string fullKey, ConfigProvider configProvider, ConfigExporter configExporter);
    }

    public interface IConfigValue
    {
        object Value { get; }
        /// <summary>
        /// Being nullable, IsDefault has a third state, null, besides true and false.
        /// </summary>
        bool? IsDefault { get; }
        Type ValueType { get; }
    }

    public enum ImportResult { ValidScope, UnrecognizedScope, MissingScope, EmptyScope, UnrecognizedValue, MissingValue, DefaultValue, ExplicitValue, NotExportableValue }

    internal enum ValueGist { Default, Custom }
}

namespace Torritix.Obviria.Configuration.Transform
{
    internal enum ScopeOccurence { Beginning, Ending, Empty }
}
