/*
 * Stores configuration values in the Windows registry. RegistryStorageBase turns typed values into
 * registry kinds and back, and RegistryStorage does the raw reads, writes and deletes through the
 * FrameworkCore Registry helper. Every path is the root key given to the constructor with the
 * caller's full key appended. Writes run DoSet or DoSetMultipleValues, then
 * ConvertAndEncapsulateParameters, then SetRegistryValue or SetMultipleRegistryValues. Reads run
 * GetRegistryValue or GetMultipleRegistryValues, then ConvertSingleValue, which reverses the
 * encoding and deletes a value it cannot convert before rethrowing. Nulls are written as a fixed
 * marker string, and float and double values are kept as raw bits in DWORD and QWORD slots.
 */
namespace Torritix.Obviria.Configuration.Storage
{
    using Torritix.Obviria.FrameworkCore;
    using Torritix.Obviria.FrameworkCore.IO;
    using Torritix.Obviria.FrameworkCore.Storage;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using Microsoft.Win32;
    using global::Torritix.Obviria.Configuration;

    /// <summary>
    /// ConfigStorage implementation that reads from and writes to the
    /// Microsoft Windows registry.  The values are persisted in the registry
    /// as strongly typed values.
    /// </summary>
    public sealed class RegistryStorage : RegistryStorageBase
    {
        #region Fields
        /// <summary>
        /// First segment a path passed to CreateServiceRegistryKeys must have; the comparison is
        /// ordinal and case-sensitive, so "hklm" is rejected.
        /// </summary>
        private const string HKLM = "HKLM";
        /// <summary>
        /// Required second segment of the path; creation always starts under LocalMachine's
        /// SOFTWARE key.
        /// </summary>
        private const string SOFTWARE = "SOFTWARE";
        #endregion

        #region Constructors

        static RegistryStorage()
        {
        }

        /// <summary>
        /// Initializes a new instance of the RegistryStorage class. This will
        /// throw an ArgumentNullException if the specified root key is null or empty.
        /// </summary>
        /// <param name="rootKey">Composite registry path. Must not be null or empty.</param>
        public RegistryStorage(string rootKey)
            : base(rootKey)
        {            
        }
        #endregion

        /// <summary>
        /// Create a registry key for a service.
        /// </summary>
        /// <param name="keyPath"></param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
        public static void CreateServiceRegistryKeys(string keyPath)
        {
            RegistryKey parentKey = null;

            // Registry key path of form HKLM/SOFTWARE/String1/String2/String3...
            // Create subkeys for these substrings
            try
            {
                // The split uses the platform directory separator, so on Windows
                // "HKLM\SOFTWARE\A\B" gives four segments, and segments 2 onward become nested
                // keys.
                var keys = keyPath.Split(Path.DirectorySeparatorChar);
                // Paths with fewer than three segments or a different hive or top key are ignored
                // without any error, so a caller cannot tell a skipped path from a created one.
                if (keys.Length < 3 || !HKLM.Equals(keys[0]) || !SOFTWARE.Equals(keys[1]))
                {
                    return;
                }

                // The key is opened writable because each loop pass creates a subkey beneath the
                // currently open key.
                parentKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(SOFTWARE, true);
                // Each pass creates (or opens, if it exists) the next segment under the current
                // key, then disposes the parent and moves down one level. For "HKLM\SOFTWARE\A\B",
                // A is made under SOFTWARE and B under A.
                for (var i = 2; i < keys.Length; i++)
                {
                    var newKey = parentKey.CreateSubKey(keys[i], RegistryKeyPermissionCheck.ReadWriteSubTree);
                    // Only one key handle is held at a time; the parent is released as soon as its
                    // child is open.
                    parentKey.Dispose();
                    parentKey = newKey;
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Whichever key is open when the loop ends or an exception is swallowed is
                // released here, so no handle outlives the call.
                if (parentKey != null)
                {
                    parentKey.Dispose();
                }
            }
        }

        #region Abstract Base Class Implmentation

        /// <summary>
        /// Gets the value for the registry key.
        /// </summary>
        /// <param name="compositePath"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        protected override object GetRegistryValue(string compositePath, object defaultValue)
        {
            // Delegates to the FrameworkCore Registry helper, passing the default through so that
            // a missing value comes back as that default rather than as an error.
            return Torritix.Obviria.FrameworkCore.Storage.Registry.GetValue(compositePath, defaultValue);
        }

        /// <summary>
        /// Gets the value for the registry key.
        /// </summary>
        /// <param name="compositePaths"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        protected override object[] GetMultipleRegistryValues(string[] compositePaths, object defaultValue)
        {
            // Reads each path with its own call and returns the results in input order, with the
            // same default used for every missing entry.
            var size = compositePaths.Length;
            var valueArray = new object[size];
            for (var i = 0; i < size; ++i)
            {
                valueArray[i] = Torritix.Obviria.FrameworkCore.Storage.Registry.GetValue(compositePaths[i], defaultValue);
            }
            return valueArray;
        }

        /// <summary>
        /// Sets the specified registry key's value if already existing. Otherwise, the key is first created and then set.
        /// </summary>
        /// <param name="compositePath"></param>
        /// <param name="value"></param>
        /// <param name="valueType"></param>
        protected override void SetRegistryValue(string compositePath, object value, LocalRegistryValueKind valueType)
        {
            // The local kind is cast straight to RegistryValueKind, which relies on
            // LocalRegistryValueKind using the same numbers as the members of that name.
            Torritix.Obviria.FrameworkCore.Storage.Registry.SetValue(compositePath, value, (RegistryValueKind)valueType);
        }

        /// <summary>
        /// Sets multiple provided encapsulated registry keys' values already existing. Otherwise, the keys are first created and then set.
        /// </summary>
        /// <param name="encapsulatedValues">Collection to be encapsulated as a dictionary of key value pairs to be set</param>
        protected override void SetMultipleRegistryValues(SetValuesEncapsulation[] encapsulatedValues)
        {
            // Values are written one by one in array order, so an exception partway leaves the
            // earlier values written and the later ones untouched.
            foreach (var encapsulatedValue in encapsulatedValues)
            {
                Torritix.Obviria.FrameworkCore.Storage.Registry.SetValue(encapsulatedValue.CompositePath, encapsulatedValue.Value,
                    (RegistryValueKind) encapsulatedValue.ValueType);
            }
        }

        /// <summary>
        /// Deletes the specified registry key.
        /// </summary>
        /// <param name="compositePath"></param>
        protected override void DeleteRegistryValue(string compositePath)
        {
            // Removes one value at the composite path built by the base class from the root key
            // and the full key.
            Torritix.Obviria.FrameworkCore.Storage.Registry.DeleteValue(compositePath);
        }

        /// <summary>
        /// Deletes the specified registry keys.
        /// </summary>
        /// <param name="compositePaths"></param>
        protected override void DeleteMultipleRegistryValues(string[] compositePaths)
        {
            // Deletes each path in turn; like the batch write, this is not atomic if one deletion
            // fails.
            foreach (var compositePath in compositePaths)
            {
                Torritix.Obviria.FrameworkCore.Storage.Registry.DeleteValue(compositePath);
            }
        }

        #endregion
    }

    /// <summary>
    /// ConfigStorage abstract base class which reads from and writes to a winodws registry.  The values are persisted
    /// in the registry as strongly typed values.
    /// </summary>
    public abstract class RegistryStorageBase : ConfigStorage
    {
        #region Fields
        /// <summary>
        /// Marker stored in place of null, both for a whole array and for single items or values.
        /// On read it is compared exactly and mapped back to null.
        /// </summary>
        private const string NULL_VALUE = "NULL-B27CDAF2-8694-4580-90EE-C1D6FB311A96";
        #endregion

        #region Properties

        /// <summary>
        /// Root path fixed at construction; every read, write and delete concatenates it with the
        /// caller's full key and adds no separator here.
        /// </summary>
        private readonly string _RootKey;
        #endregion

        #region Protected enums

        /// <summary>
        /// Mirror of Microsoft.Win32.RegistryValueKind kept local so that derived classes can be
        /// written against it; the numbers must match that enum because values are cast across
        /// directly.
        /// </summary>
        protected enum LocalRegistryValueKind
        {
            None = -1,
            Unknown = 0,
            String = 1,
            ExpandString = 2,
            Binary = 3,
            DWord = 4,
            MultiString = 7,
            QWord = 11,
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the RegistryStorage class. This will
        /// throw an ArgumentNullException if the specified root key is null or empty.
        /// </summary>
        /// <param name="rootKey">Composite registry path. Must not be null or empty.</param>
        protected RegistryStorageBase(string rootKey)
        {
            // The root is normalised once through Path<BackSlash> and TrimEnd, and the resulting
            // string is what every later access path starts with.
            _RootKey = (string)new Path<BackSlash>(rootKey).TrimEnd();
        }
        #endregion

        #region Storage Concrete Implementation

        /// <summary>
        /// Can this type be serialized to the storage?
        /// </summary>
        protected sealed override bool CanStore(Type type)
        {
            // A type is storable when it is a primitive, enum, string, DateTime or TimeSpan, an
            // array of one of these, or a Nullable of one of these. For example, int?[] is refused
            // because its element type is Nullable, and decimal is refused because it is not
            // primitive.
            return IsValid(type)
                || IsValidArray(type)
                || IsValidNullable(type);
        }

        private static bool IsValid(Type type)
        {
            var info = type.GetTypeInfo();
            // IsPrimitive also covers bool, char, IntPtr, UIntPtr, float and double, which the
            // conversion tables below handle individually.
            return info.IsPrimitive || info.IsEnum || type == typeof(string) || type == typeof(DateTime)
                || type == typeof(TimeSpan);
        }

        private static bool IsValidArray(Type type)
        {
            // Only single-level arrays whose element passes IsValid are accepted, so arrays of
            // arrays and arrays of nullables are rejected.
            return type.IsArray && type.HasElementType && IsValid(type.GetElementType());
        }

        private static bool IsValidNullable(Type type)
        {
            var typeInfo = type.GetTypeInfo();
            // Checks for exactly Nullable<X>, and then the inner X must itself pass IsValid.
            if (typeInfo.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
            {
                var typeArguments = type.GetGenericArguments();
                if (typeArguments.Length == 1)
                {
                    return IsValid(typeArguments[0]);
                }
            }
            return false;
        }

        /// <summary>
        /// Gets the Registry value locally.
        /// </summary>
        /// <param name="fullKey"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        protected sealed override bool DoTryGetValue<T>(string fullKey, out T value)
        {
            // Any failure in reading or converting is reported as a missing value. Because
            // ConvertSingleValue deletes the stored value before rethrowing, an unreadable entry
            // is removed and the next read sees it as absent.
            try
            {
                var registryValue = GetRegistryValue(_RootKey + fullKey, DEFAULT_VALUE);
                return ConvertSingleValue(out value, registryValue, fullKey);
            }
            catch (Exception)
            {
                // Probably the registry key is corrupt
                value = default(T);
                return false;
            }
        }

        /// <summary>
        /// Gets the Registry value locally.
        /// </summary>
        /// <param name="fullKey"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        protected sealed override object DoGetSingleValue(string fullKey)
        {
            // Returns the raw registry object without conversion, so callers get the stored
            // encoding, such as float bits as an int or the null marker as a string.
            return GetRegistryValue(_RootKey + fullKey, DEFAULT_VALUE);
        }

        /// <summary>
        /// Gets multiple Registry values locally.
        /// </summary>
        /// <param name="fullKeys"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        protected sealed override object[] DoGetMultipleValues(string[] fullKeys)
        {
            // Builds the composite paths in the same order as fullKeys, so result i belongs to
            // fullKeys[i].
            var size = fullKeys.Length;

            // We must prepend the full key with the rootkey here
            var compositeKeys = new string[size];
            for (var i = 0; i < size; ++i)
            {
                compositeKeys[i] = _RootKey + fullKeys[i];
            }
            return GetMultipleRegistryValues(compositeKeys, DEFAULT_VALUE);
        }

        /// <summary>
        /// Exported for testing. This is a helper method that converts the specified generic value to the specified
        /// type.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="value"></param>
        /// <param name="registryValue"></param>
        /// <param name="fullKey"></param>
        /// <returns></returns>
        internal override bool ConvertSingleValue<T>(out T value, object registryValue, string fullKey = null)
        {
            try
            {
                var type = typeof(T);
                // When T is object, no decoding is done and the raw registry object is handed back
                // as is.
                if (type.Equals(typeof(Object)))
                {
                    value = (T) registryValue;
                    return true;
                }

                // The default placed by the read when nothing is stored signals that the key is
                // absent, and that yields false rather than a value.
                if (registryValue.Equals(DEFAULT_VALUE))
                {
                    value = default(T);
                    return false;
                }

                // Arrays are stored as MULTI_SZ string arrays, and a null array as the single
                // marker string; any other stored shape is treated as corrupt.
                if (type.IsArray && type.HasElementType)
                {
                    var elementType = type.GetElementType();
                    var registryValueString = registryValue as string;
                    if (registryValueString != null)
                    {
                        // Only the null marker is allowed as a plain string for an array type; any
                        // other string raises StorageIntegrityException, which the catch below
                        // turns into deletion of the value.
                        if (registryValueString.Equals(NULL_VALUE))
                        {
                            value = (T) (object) null;
                        }
                        else
                        {
                            throw new StorageIntegrityException("Unexpected string value '" + registryValueString +
                                                                "' for the array of '" +
                                                                elementType.FullName + "' types");
                        }
                    }
                    else
                    {
                        var registryValueArray = registryValue as string[];
                        if (registryValueArray != null)
                        {
                            // An empty stored array yields an empty typed array, and the converter
                            // is never chosen in that case.
                            var realValues = Array.CreateInstance(elementType, registryValueArray.Length);
                            if (registryValueArray.Length > 0)
                            {
                                Func<string, object> converter;
                                // Enum elements are routed through the string case, so an enum
                                // array is read back through ConvertEx.ChangeType from the names
                                // written by Convert.ToString.
                                var typeCase = _ArrayValueTypeCaseMap[elementType.GetTypeInfo().IsEnum ? typeof(string) : elementType];
                                // Case numbers follow the order of types listed in
                                // _ArrayValueTypeCaseMap, 0 for bool through 16 for TimeSpan; a
                                // type added there needs a matching case here.
                                switch (typeCase)
                                {
                                    case 0:
                                        converter = item => bool.Parse(item);
                                        break;
                                    case 1:
                                        converter = item => byte.Parse(item);
                                        break;
                                    case 2:
                                        converter = item => sbyte.Parse(item);
                                        break;
                                    case 3:
                                        converter = item => short.Parse(item);
                                        break;
                                    case 4:
                                        converter = item => ushort.Parse(item);
                                        break;
                                    case 5:
                                        converter = item => int.Parse(item);
                                        break;
                                    case 6:
                                        converter = item => char.Parse(item);
                                        break;
                                    case 7:
                                        converter = item => float.Parse(item);
                                        break;
                                    case 8:
                                        converter = item => uint.Parse(item);
                                        break;
                                    case 9:
                                        converter = item => long.Parse(item);
                                        break;
                                    case 10:
                                        converter = item => ulong.Parse(item);
                                        break;
                                    case 11:
                                        converter = item => double.Parse(item);
                                        break;
                                    case 12:
                                        // IntPtr elements are always parsed as int before
                                        // wrapping, whatever the process bitness.
                                        converter = item => new IntPtr(int.Parse(item));
                                        break;
                                    case 13:
                                        converter = item => new UIntPtr(uint.Parse(item));
                                        break;
                                    case 14:
                                        // String and enum elements may hold the null marker for a
                                        // null item; other items are converted to the element type
                                        // by ConvertEx.
                                        converter = item =>
                                        {
                                            if (item == NULL_VALUE)
                                            {
                                                return null;
                                            }

                                            return ConvertEx.ChangeType(item, elementType);
                                        };
                                        break;
                                    case 15:
                                        // Pairs with the sortable "s" format used when DateTime
                                        // items are written.
                                        converter = item => DateTime.Parse(item);
                                        break;
                                    case 16:
                                        // Pairs with the d.hh:mm:ss.fffffff format used on write;
                                        // for example, one day, two hours, three minutes and 4.5
                                        // seconds is stored as "1.02:03:04.5000000".
                                        converter = item => TimeSpan.Parse(item);
                                        break;
                                    default:
                                        throw new ArgumentOutOfRangeException("elementType");
                                }

                                for (var j = 0; j < registryValueArray.Length; j++)
                                {
                                    // Each item is converted and placed at the same index. A parse
                                    // failure throws out to the catch below, which deletes the
                                    // whole stored array.
                                    realValues.SetValue(converter(registryValueArray[j]), j);
                                }
                            }

                            value = (T) (object) realValues;
                        }
                        else
                        {
                            // A stored value that is neither a string nor a string array cannot be
                            // an array written by this class, so it is flagged as corrupt.
                            throw new StorageIntegrityException("Unexpected '" + registryValue.GetType().FullName +
                                                                "' registry type");
                        }
                    }
                }
                else
                {
                    object caseValue;
                    // Case numbers follow the order of _SingleValueTypeCaseMap, 0 for uint through
                    // 7 for TimeSpan; the default branch passes the raw value on to ConvertEx.
                    var typeCase = _SingleValueTypeCaseMap[type];
                    switch (typeCase)
                    {
                        case 0:
                            // A uint is written as the int with the same bits, so it is read back
                            // the same way. For example, 4000000000 is stored as -294967296, and
                            // the unchecked cast restores 4000000000.
                            caseValue = (uint) (int) registryValue;
                            break;
                        case 1:
                            // A ulong is written as the long with the same bits, so a stored -1
                            // reads back as 18446744073709551615.
                            caseValue = (ulong) (long) registryValue;
                            break;
                        case 2:
                            // The write side picks DWORD or QWORD by IntPtr.Size, so the read
                            // unboxes int or long to match. A value written by a process of the
                            // other bitness has the other boxed type and fails the unbox.
                            switch (IntPtr.Size)
                            {
                                case 4:
                                    caseValue = new IntPtr((int) registryValue);
                                    break;
                                case 8:
                                    caseValue = new IntPtr((long) registryValue);
                                    break;
                                default:
                                    throw new InvalidOperationException(
                                        string.Format("Unexpected IntPtr.Size of {0}", UIntPtr.Size));
                            }
                            break;
                        case 3:
                            // This mirrors the IntPtr case: a stored int or long is reinterpreted
                            // as unsigned before wrapping.
                            switch (UIntPtr.Size)
                            {
                                case 4:
                                    caseValue = new UIntPtr((uint)(int)registryValue);
                                    break;
                                case 8:
                                    caseValue = new UIntPtr((ulong) (long) registryValue);
                                    break;
                                default:
                                    throw new InvalidOperationException(
                                        string.Format("Unexpected UIntPtr.Size of {0}", UIntPtr.Size));
                            }
                            break;
                        case 4:
                            // A float is stored as its 32 IEEE bits in a DWORD, so the int is
                            // turned back into bytes and reread. For example, 1.0f is stored as
                            // 1065353216.
                            caseValue = BitConverter.ToSingle(BitConverter.GetBytes((int) registryValue), 0);
                            break;
                        case 5:
                            // A double is stored as its 64 IEEE bits in a QWORD and decoded the
                            // same way from the long.
                            caseValue = BitConverter.ToDouble(BitConverter.GetBytes((long) registryValue), 0);
                            break;
                        case 6:
                            // DateTime values are written as strings in the "s" format, which
                            // DateTime.Parse accepts.
                            caseValue = DateTime.Parse((string) registryValue);
                            break;
                        case 7:
                            caseValue = TimeSpan.Parse((string) registryValue);
                            break;
                        default:
                            // Strings, enums and DWORD-stored small types reach here raw; only the
                            // null marker is changed, to null, before ConvertEx brings the value
                            // to T.
                            caseValue = registryValue.Equals(NULL_VALUE) ? null : registryValue;
                            break;
                    }

                    value = (T) ConvertEx.ChangeType(caseValue, typeof(T));
                }

                return true;
            }
            catch (Exception)
            {
                // On any conversion failure the stored value is deleted before the exception
                // propagates, so a corrupt entry is read only once and later reads see it as
                // absent.
                DoRemove(fullKey);
                value = default(T);
                throw;
            }
        }

        // If you add a value type, add it to the tables
        private static readonly CaseMap<Type> _SingleValueTypeCaseMap = new CaseMap<Type>(
            // 4
            typeof(uint), 

            // 11
            typeof(ulong),

            // Special case
            typeof(IntPtr),

            // Special case
            typeof(UIntPtr),
            
            // Float for REG_DWORD
            typeof(float),

            // Double for REG_QWORD
            typeof(double),

            // DateTime for REG_SZ
            typeof(DateTime),

            // TimeSpan for REG_SZ
            typeof(TimeSpan)
            );

        /// <summary>
        /// Table for array elements; the switch in ConvertSingleValue relies on the order of its
        /// entries, and the comments give each entry's case number.
        /// </summary>
        private static readonly CaseMap<Type> _ArrayValueTypeCaseMap = new CaseMap<Type>(
            // 0
            typeof(bool),

            // 1
            typeof(byte),

            // 2
            typeof(sbyte),
            
            // 3
            typeof(short), 
            
            // 4
            typeof(ushort),
 	        
            // 5
            typeof(int),
 
            // 6
            typeof(char),

            // 7
            typeof(float),

            // 8
            typeof(uint), 

            // 9
            typeof(long),

            // 10
            typeof(ulong),

            // 11
            typeof(double),
            
            // 12
            typeof(IntPtr),

            // 13
            typeof(UIntPtr),

            // 14
            typeof(string),

            // 15
            typeof(DateTime),

            // 16
            typeof(TimeSpan)
            );

        /// <summary>
        /// Sets the Registry value locally.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="fullKey"></param>
        /// <param name="value"></param>
        protected sealed override void DoSet<T>(string fullKey, T value)
        {
            // The declared T decides the encoding, so a null int[] passed here is still recognised
            // as an array and stored as the null marker string.
            var encapsulatedValue = ConvertAndEncapsulateParameters(_RootKey + fullKey, typeof(T), value);
            SetRegistryValue(encapsulatedValue.CompositePath, encapsulatedValue.Value, encapsulatedValue.ValueType);
        }

        /// <summary>
        /// Sets multiple registry values locally.
        /// </summary>
        /// <param name="keyValuePairs"></param>
        protected sealed override void DoSetMultipleValues(KeyValuePair<string,object>[] keyValuePairs)
        {
            // Batch writes have no static type, so each value's runtime type picks the encoding,
            // and a null value is encoded as if typed object.
            var size = keyValuePairs.Length;
            var encapsulatedValues = new SetValuesEncapsulation[size];
            for (var i = 0; i < size; ++i)
            {
                var keyValuePair = keyValuePairs[i];
                // We must prepend the full key with the rootkey here
                encapsulatedValues[i] = ConvertAndEncapsulateParameters(_RootKey + keyValuePair.Key,
                    keyValuePair.Value == null ? typeof(object) : keyValuePair.Value.GetType(), keyValuePair.Value);
            }
            // All conversions finish before any registry write, so an unsupported value type
            // throws with nothing written.
            SetMultipleRegistryValues(encapsulatedValues);
        }

        /// <summary>
        /// Wraps up the parameters to SetRegistryValue for a single registry value.
        /// </summary>
        protected class SetValuesEncapsulation
        {
            /// <summary>
            /// Full registry path, already prefixed with the root key.
            /// </summary>
            public string CompositePath { get; private set; }
            /// <summary>
            /// Value already converted to its stored form, such as a string array, an int bit
            /// pattern or the null marker.
            /// </summary>
            public Object Value { get; private set; }
            /// <summary>
            /// Registry kind the value is written as; it is cast to RegistryValueKind by
            /// RegistryStorage.
            /// </summary>
            public LocalRegistryValueKind ValueType { get; private set; }

            /// <summary>
            /// Representation of a given registry key and value combination.
            /// </summary>
            /// <param name="compositePath"></param>
            /// <param name="value"></param>
            /// <param name="valueType"></param>
            internal SetValuesEncapsulation(string compositePath, object value, LocalRegistryValueKind valueType)
            {
                CompositePath = compositePath;
                Value = value;
                ValueType = valueType;
            }
        }
        #endregion

        /// <summary>
        /// A helper method for converting a value to a registry entry and creating
        /// a data structure for wrapping up the parameters to SetRegistryValue.
        /// </summary>
        /// <param name="compositePath"></param>
        /// <param name="type"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        private static SetValuesEncapsulation ConvertAndEncapsulateParameters(string compositePath, Type type, object value)
        {
            Object convertedValue = value;
            // Arrays are checked by the declared type first, so a null array still takes this
            // branch and is written as the marker.
            if (type.IsArray && type.HasElementType)
            {
                if (convertedValue != null)
                {
                    var array = (Array)convertedValue;
                    // Each element becomes one string of a MULTI_SZ entry, and the read side
                    // parses these strings back to the element type.
                    var valueArray = new string[array.Length];
                    for (var i = 0; i < array.Length; ++i)
                    {
                        var item = array.GetValue(i);
                        if (item is DateTime) // handle DateTime serialization specially
                        {
                            valueArray[i] = ((DateTime)item).ToString("s");
                        }
                        else if (item is TimeSpan) // handle TimeSpan serialization specially
                        {
                            valueArray[i] = ((TimeSpan)item).ToString(@"d\.hh\:mm\:ss\.fffffff");
                        }
                        else if (item == null)
                        {
                            valueArray[i] = NULL_VALUE;
                        }
                        else
                        {
                            // Uses the current culture to keep the original behaviour of System.Convert.ToString
                            valueArray[i] = System.Convert.ToString(item);
                        }
                    }

                    return new SetValuesEncapsulation(compositePath, valueArray, LocalRegistryValueKind.MultiString);
                }

                // A null array is stored as a single null-marker string, which ConvertSingleValue
                // accepts for any array type and maps back to null.
                return new SetValuesEncapsulation(compositePath, NULL_VALUE, LocalRegistryValueKind.String);
            }

            LocalRegistryValueKind valueType;

            // Store bool, byte, sbyte, short, ushort, int, and char as DWORD
            if (convertedValue is bool)
            {
                // For these small types only the kind is fixed to DWORD; the boxed value is passed
                // on with its own type to the registry writer.
                convertedValue = (bool) convertedValue;
                valueType = LocalRegistryValueKind.DWord;
            }
            else if (convertedValue is byte)
            {
                convertedValue = (byte) convertedValue;
                valueType = LocalRegistryValueKind.DWord;
            }
            else if (convertedValue is sbyte)
            {
                convertedValue = (sbyte) convertedValue;
                valueType = LocalRegistryValueKind.DWord;
            }
            else if (convertedValue is short)
            {
                convertedValue = (short) convertedValue;
                valueType = LocalRegistryValueKind.DWord;
            }
            else if (convertedValue is ushort)
            {
                convertedValue = (ushort) convertedValue;
                valueType = LocalRegistryValueKind.DWord;
            }
            else if (convertedValue is int)
            {
                convertedValue = (int) convertedValue;
                valueType = LocalRegistryValueKind.DWord;
            }
            else if (convertedValue is char)
            {
                convertedValue = (char) convertedValue;
                valueType = LocalRegistryValueKind.DWord;
            }
            // Convert float to int32 ...
            else if (convertedValue is float)
            {
                // The float's IEEE bits are reinterpreted as an int so that they fit a DWORD
                // without loss, which the float case of ConvertSingleValue undoes.
                convertedValue = BitConverter.ToInt32(BitConverter.GetBytes((float) convertedValue), 0);
                valueType = LocalRegistryValueKind.DWord;
            }
            // ... and uint to int32
            else if (convertedValue is uint)
            {
                // The unchecked cast keeps the bits of a uint, for example 4000000000 becomes
                // -294967296, so the value fits the signed DWORD slot.
                convertedValue = (int) (uint) convertedValue;
                valueType = LocalRegistryValueKind.DWord;
            }
            // Ensure long is int64
            else if (convertedValue is long)
            {
                // Long goes to QWORD as is; this branch exists only to pick the kind.
                convertedValue = (long) convertedValue;
                valueType = LocalRegistryValueKind.QWord;
            }
            // Convert ulong to int64
            else if (convertedValue is ulong)
            {
                // Same bit-keeping reinterpretation as uint, but to 64 bits; ulong.MaxValue is
                // stored as -1.
                convertedValue = (long) (ulong) convertedValue;
                valueType = LocalRegistryValueKind.QWord;
            }
            // Convert double to int64...
            else if (convertedValue is double)
            {
                convertedValue = BitConverter.ToInt64(BitConverter.GetBytes((double) convertedValue), 0);
                valueType = LocalRegistryValueKind.QWord;
            }
            // ... and IntPtr to int64
            else if (convertedValue is IntPtr)
            {
                // Pointer-sized values use DWORD in a 32-bit process and QWORD in a 64-bit one,
                // which the read side matches by checking the same size.
                switch (IntPtr.Size)
                {
                    case 4:
                        convertedValue = ((IntPtr) convertedValue).ToInt32();
                        valueType = LocalRegistryValueKind.DWord;
                        break;
                    case 8:
                        convertedValue = ((IntPtr) convertedValue).ToInt64();
                        valueType = LocalRegistryValueKind.QWord;
                        break;
                    default:
                        throw new InvalidOperationException(string.Format("Unexpected IntPtr.Size of {0}",
                            IntPtr.Size));
                }
            }
            // Convert UIntPtr to int64...
            else if (convertedValue is UIntPtr)
            {
                switch (UIntPtr.Size)
                {
                    case 4:
                        // The unsigned value is reinterpreted to a signed int or long of the same
                        // width so that it fits the signed registry slot.
                        convertedValue = (int) ((UIntPtr) convertedValue).ToUInt32();
                        valueType = LocalRegistryValueKind.DWord;
                        break;
                    case 8:
                        convertedValue = (long) ((UIntPtr) convertedValue).ToUInt64();
                        valueType = LocalRegistryValueKind.QWord;
                        break;
                    default:
                        throw new InvalidOperationException(string.Format("Unexpected UIntPtr.Size of {0}",
                            UIntPtr.Size));
                }
            }

            // Leave string alone...
            else if (convertedValue is string)
            {
                // Strings are stored as REG_SZ unchanged. A string equal to the null marker would
                // read back as null.
                valueType = LocalRegistryValueKind.String;
            }
            // ... as well as DateTime
            else if (convertedValue is DateTime)
            {
                // The sortable "s" format has no fractional seconds, so sub-second precision of a
                // DateTime is not kept.
                convertedValue = ((DateTime) convertedValue).ToString("s");
                valueType = LocalRegistryValueKind.String;
            }
            // ... as well as TimeSpan
            else if (convertedValue is TimeSpan)
            {
                // TimeSpan keeps ticks through the seven-digit fraction, matching the
                // TimeSpan.Parse on read.
                convertedValue = ((TimeSpan) convertedValue).ToString(@"d\.hh\:mm\:ss\.fffffff");
                valueType = LocalRegistryValueKind.String;
            }
            // ... and when you get down to it, any Enum
            else if (convertedValue is Enum)
            {
                // Enums are stored by name, and the default read branch hands the name to
                // ConvertEx to rebuild the enum.
                convertedValue = convertedValue.ToString();
                valueType = LocalRegistryValueKind.String;
            }
            else if (convertedValue == null)
            {
                // A null value is checked after every type test, because `is` fails for null in
                // each earlier branch.
                convertedValue = NULL_VALUE;
                valueType = LocalRegistryValueKind.String;
            }
            else
            {
                // Any other runtime type, such as decimal or a Nullable of it, cannot be encoded
                // and stops the whole write.
                throw new StorageIntegrityException("Unexpected value type '" + type.FullName + "'");
            }

            return new SetValuesEncapsulation(compositePath, convertedValue, valueType);
        }

        #region Storage Deletion Methods

        /// <summary>
        /// Deletes the regsitry value locally.
        /// </summary>
        /// <param name="fullKey"></param>
        protected sealed override void DoRemove(string fullKey)
        {
            // Called both for explicit removal and by ConvertSingleValue after a failed
            // conversion.
            DeleteRegistryValue(_RootKey + fullKey);
        }

        /// <summary>
        /// Deletes the multiple regsitry value locally.
        /// </summary>
        /// <param name="fullKeys"></param>
        public sealed override void DoRemoveMultipleValues(string[] fullKeys)
        {
            var size = fullKeys.Length;

            // We must prepend the full key with the rootkey here
            var compositeKeys = new string[size];
            for (var i = 0; i < size; ++i)
            {
                // Each key gets the root prefix here because DeleteMultipleRegistryValues works on
                // full registry paths.
                compositeKeys[i] = _RootKey + fullKeys[i];
            }
            DeleteMultipleRegistryValues(compositeKeys);                
        }
        #endregion

        #region Protected abstract methods

        /// <summary>
        /// Raw registry access supplied by derived classes: paths arrive already prefixed with the
        /// root key and values already encoded, and reads return the stored object or the given
        /// default.
        /// </summary>
        protected abstract object GetRegistryValue(string compositePath, object defaultValue);
        protected abstract object[] GetMultipleRegistryValues(string[] compositePath, object defaultValue);
        protected abstract void SetRegistryValue(string compositePath, object value, LocalRegistryValueKind valueType);
        protected abstract void DeleteRegistryValue(string compositePath);
        protected abstract void SetMultipleRegistryValues(SetValuesEncapsulation[] encapsulatedValues);
        protected abstract void DeleteMultipleRegistryValues(string[] compositePaths);
        #endregion
    }
}
