/*
 * Keeps configuration values in an XML document that is loaded from a file at construction, or
 * started as an empty Configuration root, and then held in memory. Each full key becomes path
 * segments: every segment except the last names a nested Group element, and the last names a
 * Property element with a single Value or ValueList child. Reads and writes take a lock on the
 * document. Each change then starts a background Save without waiting for it. Save copies the
 * document, writes it to a temporary file and moves that file over the target. Values are stored
 * as text and parsed back according to the requested type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.FrameworkCore.IO;
using Torritix.Obviria.FrameworkCore.Threading;

namespace Torritix.Obviria.Configuration.Storage
{
    public sealed class XmlFileStorage : ConfigStorage
    {
        public XmlFileStorage(string filePathName)
        {
            if (filePathName == null) throw new ArgumentNullException(nameof(filePathName));
            // Only null and empty paths are rejected here; any other problem with the path
            // surfaces from the file calls below.
            if (filePathName == string.Empty) throw new ArgumentException("Path and name must not be empty", nameof(filePathName));
            _FilePathName = filePathName;
            // The temporary file sits beside the target, so the final move stays within one
            // directory.
            _TemporaryPathName = filePathName + ".tmp";
            // An existing file is parsed right away, so malformed XML makes the constructor throw.
            if (File.Exists(filePathName)) _Document = XDocument.Load(filePathName);
            else _Document = new XDocument(new XElement("Configuration"));
        }

        /// <summary>
        /// Accepts primitives, enums, string, DateTime and TimeSpan, arrays whose element type is
        /// one of those, and Nullable of one of those. For example, int[] and int? pass, while
        /// List&lt;int&gt; and int?[] fail, because Nullable&lt;int&gt; is neither primitive nor in
        /// the list.
        /// </summary>
        protected override bool CanStore(Type type)
        {
            bool IsValid(Type argType)
            {
                var typeInfo = argType.GetTypeInfo();
                return typeInfo.IsPrimitive || typeInfo.IsEnum || argType == typeof(string) || argType == typeof(DateTime) || argType == typeof(TimeSpan);
            }

            if (!IsValid(type)) // not a straight type
            {
                if (!type.IsArray || !type.HasElementType || !IsValid(type.GetElementType())) // not a single-dimensional array of valid types
                {
                    if (type.GetTypeInfo().IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
                    {
                        var types = type.GetGenericArguments();
                        if (types.Length == 1) return IsValid(types[0]);
                    }
                    return false; // neither nullable
                }
            }
            return true;
        }

        protected override bool DoTryGetValue<T>(string fullKey, out T value)
        {
            var path = new Path<BackSlash>(fullKey);

            object GetValue(XElement valueElement, Type valueType)
            {
                // An empty element such as <Value/> yields null text, which is how a stored null
                // comes back through ChangeType.
                var text = valueElement.IsEmpty ? null : valueElement.Value;
                switch (valueElement.Name.LocalName)
                {
                    case "Value":
                        // TimeSpan, IntPtr and UIntPtr get their own parsing; every other type
                        // goes through ConvertEx.ChangeType.
                        switch (_ValueTypeCaseMap[valueType])
                        {
                            case _TimeSpanCase:
                                return TimeSpan.Parse(valueElement.Value);
                            case _IntPtrCase:
                                // Parses with int or long to match the pointer width of the
                                // running process; on a 64-bit process long.Parse is used.
                                switch (IntPtr.Size)
                                {
                                    case 4: return new IntPtr(int.Parse(valueElement.Value));
                                    case 8: return new IntPtr(long.Parse(valueElement.Value));
                                    default: throw new InvalidOperationException($"Unexpected {nameof(IntPtr)}.{nameof(IntPtr.Size)} of {IntPtr.Size}");
                                }
                            case _UIntPtrCase:
                                switch (UIntPtr.Size)
                                {
                                    case 4: return new UIntPtr(uint.Parse(valueElement.Value));
                                    case 8: return new UIntPtr(ulong.Parse(valueElement.Value));
                                    default: throw new InvalidOperationException($"Unexpected {nameof(UIntPtr)}.{nameof(UIntPtr.Size)} of {UIntPtr.Size}");
                                }
                            default: return ConvertEx.ChangeType(text, valueType);
                        }
                    default:
                        // Only Value is valid as a scalar tag; any other name means the file does
                        // not follow this layout.
                        throw new StorageIntegrityException($"Unexpected value tag name '{valueElement.Name.LocalName}' for '{path}' property");
                }
            }

            lock(_Document)
            {
                // With ensure set to false the finder returns null when any Group or the Property
                // is missing, so a read never adds elements.
                var propertyElement = new PropertyElementFinder((string[])path, false).Execute(_Document.Root);
                if (propertyElement != null)
                {
                    // SingleOrDefault throws if a Property has more than one child element, so
                    // each property must hold exactly one value node.
                    var valueListOrValueElement = propertyElement.Elements().SingleOrDefault();
                    if (valueListOrValueElement != null)
                    {
                        var type = typeof(T);
                        switch (valueListOrValueElement.Name.LocalName)
                        {
                            case "ValueList":
                                // Because && binds tighter than ||, this accepts either an array
                                // type with an element type or object; for object, the items are
                                // read as strings, so two Value children become a string[2].
                                if (type.IsArray && type.HasElementType || type == typeof(object))
                                {
                                    // A self-closing <ValueList/>, written for a null array, reads
                                    // back as null. A zero-length array is written with empty text
                                    // content, so it reaches the else branch and yields an array
                                    // of length 0.
                                    if (valueListOrValueElement.IsEmpty) value = (T)(object)null;
                                    else
                                    {
                                        var list = valueListOrValueElement.Elements().ToList();
                                        var elementType = type == typeof(object) ? typeof(string) : type.GetElementType();
                                        var array = Array.CreateInstance(elementType, list.Count);
                                        var index = 0;
                                        foreach (var valueElement in list) array.SetValue(GetValue(valueElement, elementType), index++);
                                        value = (T)(object)array;
                                    }
                                }
                                else throw new StorageIntegrityException($"Value type at '{path}' property is expected to be an array");
                                break;
                            default:
                                // Any child other than ValueList goes to GetValue, which throws
                                // for names other than Value; the cast throws if the parsed value
                                // is not a T.
                                value = (T)GetValue(valueListOrValueElement,type);
                                break;
                        }
                    }
                    else throw new StorageIntegrityException($"Unable to find value tag for '{path}' property");
                    // Returns true whenever the Property exists, even if its value is null.
                    return true;
                }
                value = default(T);
                return false;
            }
        }

        protected override void DoSet<T>(string fullKey, T value)
        {
            DoSetValue(fullKey, value);
            // The save task is passed to TaskEx.GoOn instead of awaited, so DoSet returns before
            // the file is written.
            TaskEx.GoOn(Save());
        }

        private void DoSetValue<T>(string fullKey, T value)
        {
            XElement CreateValue(object argValue)
            {
                switch (argValue)
                {
                    // TimeSpan uses an explicit format because XElement would otherwise write an
                    // XML duration that TimeSpan.Parse cannot read; 1 day 2 h 3 min 4.5 s becomes
                    // 1.02:03:04.5000000.
                    case TimeSpan timeSpan: return new XElement("Value", timeSpan.ToString(_ValueTimeSpanFormat));
                    case IntPtr intPtr: return new XElement("Value", intPtr);
                    case UIntPtr uintPtr: return new XElement("Value", uintPtr);
                    // A null value becomes an empty <Value/>, which the reader turns back into
                    // null text.
                    case null: return new XElement("Value");
                    default: return new XElement("Value", argValue);
                }
            }

            lock (_Document)
            {
                // With ensure set to true, missing Group and Property elements are created on the
                // way down.
                var element = new PropertyElementFinder((string[])new Path<BackSlash>(fullKey), true).Execute(_Document.Root);
                // Checks both the static type and the runtime value, so an array passed as object
                // by DoSetMultipleValues is still written as a ValueList.
                if (typeof(T).IsArray || value is Array)
                {
                    var valueListElement = new XElement("ValueList");
                    var arrayValue = (Array)(object)value;
                    if (arrayValue != null)
                    {
                        foreach (var arrayValueItem in arrayValue) valueListElement.Add(CreateValue(arrayValueItem));
                        // Gives a zero-length array explicit empty content, so it stays distinct
                        // from the self-closing element written for a null array.
                        if (valueListElement.IsEmpty) valueListElement.SetValue(string.Empty);
                    }
                    // Clearing first leaves the Property with one child, which the SingleOrDefault
                    // on the read path requires.
                    element.RemoveNodes();
                    element.Add(valueListElement);
                }
                else
                {
                    element.RemoveNodes();
                    element.Add(CreateValue(value));
                }
            }
        }

        protected override void DoRemove(string fullKey)
        {
            lock (_Document)
            {
                var element = new PropertyElementFinder((string[])new Path<BackSlash>(fullKey), false).Execute(_Document.Root);
                // Only the Property element is removed; its enclosing Group elements stay in the
                // document.
                element?.Remove();
            }
            TaskEx.GoOn(Save());
        }

        private async Task Save()
        {
            // Awaits ThreadPoolEx.Yield before doing any file work.
            await ThreadPoolEx.Yield();
            try
            {
            // At most two saves get past this check at a time: one writing and one waiting on
            // _SaveSync. Further calls skip, because the waiting save copies the document only
            // after it gets the lock, so it picks up their changes. With three quick changes the
            // counter reads 1, 2, 3, and the third call does nothing.
            if (Interlocked.Increment(ref _SaveCounter) <= 2)
            {
                using (await _SaveSync.EnterAsync().ConfigureAwait(false))
                {
                    XDocument copy;
                    // The copy is made under the document lock, so serialization never sees a
                    // half-applied change and the lock is not held during file I/O.
                    lock (_Document) copy = new XDocument(_Document);

                    // FileMode.Create truncates any temporary file left from an earlier attempt.
                    using (var stream = File.Open(_TemporaryPathName, FileMode.Create, FileAccess.Write, FileShare.None)) copy.Save(stream);

                    // The target is deleted first because File.Move does not overwrite an existing
                    // file by default.
                    File.Delete(_FilePathName);
                    File.Move(_TemporaryPathName, _FilePathName);
                }
            }
            }
            finally
            {
                // Runs for skipped saves too, so every increment is matched by a decrement.
                Interlocked.Decrement(ref _SaveCounter);
            }
        }

        protected sealed override object[] DoGetMultipleValues(string[] fullKeys) { lock(_Document) {
             var count = fullKeys.Length;
             var rawStorageValues = new object[count];
             for(var index = 0; index < count; index++)
             {
                // Reading as object fills the array with loosely typed values; ConvertSingleValue
                // later re-reads any entry that is not already of the wanted type.
                if (DoTryGetValue(fullKeys[index], out object rawStorageValue)) rawStorageValues[index] = rawStorageValue;
                else rawStorageValues[index] = DEFAULT_VALUE;
            }
            return rawStorageValues;
        }}

        protected sealed override void DoSetMultipleValues(KeyValuePair<string, object>[] keyValuePairs) { lock (_Document) {
                // All pairs are applied under a single lock, and then one save covers the whole
                // batch.
                foreach (var keyValuePair in keyValuePairs) DoSetValue(keyValuePair.Key, keyValuePair.Value);
             }
            if (keyValuePairs.Length > 0) TaskEx.GoOn(Save());
        }

        public sealed override void DoRemoveMultipleValues(string[] fullKeys) { lock (_Document) {
            // Missing keys are ignored through the null-conditional operator; one save follows
            // only when the batch is not empty.
            foreach (var fullKey in fullKeys) new PropertyElementFinder((string[])new Path<BackSlash>(fullKey), false).Execute(_Document.Root)?.Remove();
            }
            if (fullKeys.Length > 0) TaskEx.GoOn(Save());
        }

        protected override object DoGetSingleValue(string fullKey)
        {
            lock (_Document)
            {
                // Calls the inherited TryGetValue while holding the document lock, which is
                // reentrant.
                if (TryGetValue(fullKey, out object value)) return value;
                return DEFAULT_VALUE;
            }
        }

        internal override bool ConvertSingleValue<T>(out T convertedValue, object rawStorageValue, string fullKey)
        {
            try
            {
                if (DEFAULT_VALUE.Equals(rawStorageValue))
                {
                    convertedValue = default(T);
                    return false;
                }
                // A value that is already a T is used as it is. Otherwise the element is parsed
                // again with the exact type, because a batch read as object may have produced, for
                // example, a string where an int is wanted.
                if (rawStorageValue is T typedValue)
                {
                    convertedValue = typedValue;
                    return true;
                }
                return DoTryGetValue(fullKey, out convertedValue);
            }
            catch (Exception)
            {
                // Removes the property that could not be converted, which also schedules a save,
                // and then rethrows.
                DoRemove(fullKey);
                convertedValue = default(T);
                throw;
            }
        }

        private const string _ValueTimeSpanFormat = @"d\.hh\:mm\:ss\.fffffff";
        private const int _TimeSpanCase = 0;
        private const int _IntPtrCase = 1;
        private const int _UIntPtrCase = 2;
        /// <summary>
        /// The switch in DoTryGetValue compares lookups in this map for TimeSpan, IntPtr and
        /// UIntPtr against the three case constants above.
        /// </summary>
        private static readonly CaseMap<Type> _ValueTypeCaseMap = new CaseMap<Type>(typeof(TimeSpan), typeof(IntPtr), typeof(UIntPtr));

        /// <summary>
        /// Counts Save calls in progress, skipped ones included; it is changed only through
        /// Interlocked.
        /// </summary>
        private int _SaveCounter;
        private readonly string _FilePathName;
        private readonly string _TemporaryPathName;
        private readonly XDocument _Document;
        private readonly LockAsync _SaveSync = new LockAsync();

        /// <summary>
        /// Walks or builds the element chain for one path. The path ["A","B","C"] resolves to Group
        /// A, then Group B, then Property C, each found as the first child whose Name attribute
        /// matches. A one-segment path resolves to a Property directly under the root, and an empty
        /// path throws on _Path[0].
        /// </summary>
        private struct PropertyElementFinder
        {
            public PropertyElementFinder(string[] path, bool ensure)
            {
                _Path = path;
                _LastIndex = path.Length - 1;
                _Ensure = ensure;
            }

            public XElement Execute(XElement root) => Execute(0, root);

            private XElement Execute(int index, XElement element)
            {
                var pathPart = _Path[index];
                if (index < _LastIndex)
                {
                    XElement found = element.Elements("Group").FirstOrDefault(item => (string)item.Attribute("Name") == pathPart);
                    if (found != null) return Execute(index + 1, found);
                    // In ensure mode a missing Group is appended and the walk goes on inside it;
                    // otherwise the lookup fails with null.
                    if (_Ensure)
                    {
                        var group = new XElement("Group", new XAttribute("Name", pathPart));
                        element.Add(group);
                        return Execute(index + 1, group);
                    }
                    return null;
                }
                else
                {
                    XElement found = element.Elements("Property").FirstOrDefault(item => (string)item.Attribute("Name") == pathPart);
                    if (found != null) return found;
                    if (_Ensure)
                    {
                        var property = new XElement("Property", new XAttribute("Name", pathPart));
                        element.Add(property);
                        return property;
                    }
                    return null;
                }
            }

            private readonly string[] _Path;
            private readonly int _LastIndex;
            private readonly bool _Ensure;
        }
    }
}
