using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Management;
using Torritix.Obviria.Logger;
using Torritix.Stubs.Machine;

namespace Torritix.Obviria.FrameworkCore.WMI
{
    /// <summary>
    /// One WMI instance as the strongly typed wrappers read it. This is the wrappers' one seam: on Windows the instance
    /// comes from System.Management; where System.Management is not implemented (Mono), or when the environment
    /// variable TORRITIX_MACHINE names a stand-in machine file, it comes from the stand-in machine (stubs/Machine).
    /// </summary>
    internal sealed class ManagementInstance
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(ManagementInstance));

        private readonly ManagementObject _Object;
        private readonly IDictionary<string, object> _StandIn;

        private ManagementInstance(string className, ManagementObject managementObject, IDictionary<string, object> standIn)
        {
            ClassName = className;
            _Object = managementObject;
            _StandIn = standIn;
        }

        /// <summary>
        /// Gets a value indicating whether WMI is served by the stand-in machine.
        /// </summary>
        internal static bool UsesStandIn => Type.GetType("Mono.Runtime") != null
            || !string.IsNullOrEmpty(Environment.GetEnvironmentVariable(MachineFile.PathVariable));

        /// <summary>
        /// Gets the WMI class name of the instance.
        /// </summary>
        internal string ClassName { get; }

        /// <summary>
        /// Gets the raw value of a property, null when WMI holds none.
        /// </summary>
        /// <param name="name">The property name.</param>
        internal object this[string name]
        {
            get
            {
                if (_Object != null)
                {
                    return _Object[name];
                }
                return _StandIn.TryGetValue(name, out object value) ? value : null;
            }
        }

        /// <summary>
        /// Gets all instances of a WMI class.
        /// </summary>
        /// <param name="wmiNamespace">The WMI namespace.</param>
        /// <param name="className">The WMI class name.</param>
        /// <param name="selectedProperties">The properties to read; null for all.</param>
        /// <returns>The instances.</returns>
        internal static List<ManagementInstance> GetInstances(string wmiNamespace, string className, string[] selectedProperties = null)
        {
            if (UsesStandIn)
            {
                return WmiStandIn.GetInstances(wmiNamespace, className)
                    .Select(properties => new ManagementInstance(className, null, properties)).ToList();
            }
            return QueryWmi(wmiNamespace, className, selectedProperties);
        }

        /// <summary>
        /// Runs a static method of a WMI class.
        /// </summary>
        /// <param name="wmiNamespace">The WMI namespace.</param>
        /// <param name="className">The WMI class name.</param>
        /// <param name="methodName">The method name.</param>
        /// <param name="inParameters">The input parameters by name.</param>
        /// <returns>The method's ReturnValue.</returns>
        internal static uint InvokeStatic(string wmiNamespace, string className, string methodName, IDictionary<string, object> inParameters)
        {
            var outParameters = new Dictionary<string, object>();
            uint result = UsesStandIn
                ? WmiStandIn.InvokeMethod(className, null, methodName, inParameters, outParameters)
                : InvokeWmiStatic(wmiNamespace, className, methodName, inParameters);
            _Logger.Info($"WMI {className}.{methodName} returned {result}");
            return result;
        }

        /// <summary>
        /// Runs a method of this instance.
        /// </summary>
        /// <param name="methodName">The method name.</param>
        /// <param name="inParameters">The input parameters by name.</param>
        /// <param name="outParameters">Receives the output parameters by name.</param>
        /// <returns>The method's ReturnValue.</returns>
        internal uint Invoke(string methodName, IDictionary<string, object> inParameters, IDictionary<string, object> outParameters)
        {
            uint result = _Object == null
                ? WmiStandIn.InvokeMethod(ClassName, _StandIn, methodName, inParameters, outParameters)
                : InvokeWmi(_Object, methodName, inParameters, outParameters);
            _Logger.Info($"WMI {ClassName}.{methodName} returned {result}");
            return result;
        }

        /// <summary>
        /// Gets a value indicating whether WMI holds no value for a property.
        /// </summary>
        /// <param name="name">The property name.</param>
        /// <returns>True when the property is null.</returns>
        internal bool IsNull(string name)
        {
            return this[name] == null;
        }

        /// <summary>
        /// Gets a property converted to the wrapper's type (the type's default when WMI holds no value).
        /// </summary>
        /// <typeparam name="T">The wrapper's property type: a string, number, bool, DateTime, enum or an array of these.</typeparam>
        /// <param name="name">The property name.</param>
        /// <returns>The value.</returns>
        internal T Value<T>(string name)
        {
            return (T)Convert(this[name], typeof(T));
        }

        /// <summary>
        /// Converts a raw WMI value (as System.Management or the stand-in machine hands it over) to a wrapper type.
        /// </summary>
        internal static object Convert(object value, Type type)
        {
            if (value == null)
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            if (type.IsArray)
            {
                Type elementType = type.GetElementType();
                var source = (Array)value;
                Array result = Array.CreateInstance(elementType, source.Length);
                for (int index = 0; index < source.Length; index++)
                {
                    result.SetValue(Convert(source.GetValue(index), elementType), index);
                }
                return result;
            }
            if (type.IsEnum)
            {
                return Enum.ToObject(type, System.Convert.ToInt64(value, CultureInfo.InvariantCulture));
            }
            if (type == typeof(DateTime))
            {
                return ToDateTime((string)value);
            }
            return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Converts a WMI datetime (DMTF "yyyyMMddHHmmss.ffffff+UUU", or ISO 8601 from the stand-in machine) to local time.
        /// </summary>
        /// <param name="value">The datetime text.</param>
        /// <returns>The local time.</returns>
        internal static DateTime ToDateTime(string value)
        {
            if (value.Length == 25 && value[14] == '.' && (value[21] == '+' || value[21] == '-'))
            {
                DateTime time = DateTime.ParseExact(value.Substring(0, 21), "yyyyMMddHHmmss.ffffff", CultureInfo.InvariantCulture);
                int offsetMinutes = int.Parse(value.Substring(22, 3), CultureInfo.InvariantCulture) * (value[21] == '-' ? -1 : 1);
                return DateTime.SpecifyKind(time.AddMinutes(-offsetMinutes), DateTimeKind.Utc).ToLocalTime();
            }
            return DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal).ToLocalTime();
        }

        private static ManagementScope Scope(string wmiNamespace)
        {
            return new ManagementScope(wmiNamespace, new ConnectionOptions { EnablePrivileges = true });
        }

        private static List<ManagementInstance> QueryWmi(string wmiNamespace, string className, string[] selectedProperties)
        {
            using (var searcher = new ManagementObjectSearcher(Scope(wmiNamespace), new SelectQuery(className, null, selectedProperties)))
            {
                return searcher.Get().Cast<ManagementObject>()
                    .Select(managementObject => new ManagementInstance(className, managementObject, null)).ToList();
            }
        }

        private static uint InvokeWmiStatic(string wmiNamespace, string className, string methodName, IDictionary<string, object> inParameters)
        {
            using (var managementClass = new ManagementClass(Scope(wmiNamespace), new ManagementPath(className), null))
            {
                ManagementBaseObject parameters = managementClass.GetMethodParameters(methodName);
                foreach (KeyValuePair<string, object> parameter in inParameters)
                {
                    parameters[parameter.Key] = parameter.Value;
                }
                ManagementBaseObject result = managementClass.InvokeMethod(methodName, parameters, null);
                return System.Convert.ToUInt32(result["ReturnValue"], CultureInfo.InvariantCulture);
            }
        }

        private static uint InvokeWmi(ManagementObject managementObject, string methodName, IDictionary<string, object> inParameters, IDictionary<string, object> outParameters)
        {
            ManagementBaseObject parameters = inParameters.Count == 0 ? null : managementObject.GetMethodParameters(methodName);
            foreach (KeyValuePair<string, object> parameter in inParameters)
            {
                parameters[parameter.Key] = parameter.Value;
            }
            ManagementBaseObject result = managementObject.InvokeMethod(methodName, parameters, null);
            foreach (PropertyData property in result.Properties)
            {
                outParameters[property.Name] = property.Value;
            }
            return System.Convert.ToUInt32(result["ReturnValue"], CultureInfo.InvariantCulture);
        }
    }
}
