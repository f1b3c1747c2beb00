using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Torritix.Obviria.FrameworkCore.WMI
{
    /// <summary>
    /// The strongly typed wrapper of the WMI class root\default:SystemRestore.
    /// </summary>
    public class SystemRestore
    {
        private const string _ClassName = "SystemRestore";
        private const string _Namespace = @"root\default";
        private readonly ManagementInstance _Instance;

        private SystemRestore(ManagementInstance instance)
        {
            _Instance = instance;
        }

        /// <summary>Gets the WMI class name.</summary>
        public string ManagementClassName => _Instance.ClassName;

        /// <summary>Gets the WMI namespace of the class.</summary>
        public string OriginatingNamespace => _Namespace;

        /// <summary>Gets CreationTime.</summary>
        public string CreationTime => _Instance.Value<string>("CreationTime");

        /// <summary>Gets Description.</summary>
        public string Description => _Instance.Value<string>("Description");

        /// <summary>Gets EventType.</summary>
        public uint EventType => _Instance.Value<uint>("EventType");

        /// <summary>Gets a value indicating whether WMI holds no EventType.</summary>
        public bool IsEventTypeNull => _Instance.IsNull("EventType");

        /// <summary>Gets RestorePointType.</summary>
        public uint RestorePointType => _Instance.Value<uint>("RestorePointType");

        /// <summary>Gets a value indicating whether WMI holds no RestorePointType.</summary>
        public bool IsRestorePointTypeNull => _Instance.IsNull("RestorePointType");

        /// <summary>Gets SequenceNumber.</summary>
        public uint SequenceNumber => _Instance.Value<uint>("SequenceNumber");

        /// <summary>Gets a value indicating whether WMI holds no SequenceNumber.</summary>
        public bool IsSequenceNumberNull => _Instance.IsNull("SequenceNumber");

        /// <summary>
        /// Gets all instances of the class.
        /// </summary>
        /// <returns>The instances.</returns>
        public static SystemRestoreCollection GetInstances()
        {
            return new SystemRestoreCollection(ManagementInstance.GetInstances(_Namespace, _ClassName).Select(instance => new SystemRestore(instance)).ToList());
        }

        /// <summary>
        /// Creates (BEGIN events) or completes (END events) a system restore point.
        /// </summary>
        /// <param name="description">The restore point's name.</param>
        /// <param name="eventType">The event type.</param>
        /// <param name="restorePointType">The restore point type.</param>
        /// <returns>True if Windows accepted the request.</returns>
        public static bool CreateRestorePoint(string description, SystemRestoreEventType eventType, SystemRestorePointType restorePointType)
        {
            var inParameters = new Dictionary<string, object>
            {
                { "Description", description },
                { "EventType", (uint)eventType },
                { "RestorePointType", (uint)restorePointType }
            };
            return ManagementInstance.InvokeStatic(_Namespace, _ClassName, "CreateRestorePoint", inParameters) == 0;
        }

        /// <summary>
        /// The event types of a restore point request.
        /// </summary>
        public enum SystemRestoreEventType
        {
            BEGIN_SYSTEM_CHANGE = 100,
            END_SYSTEM_CHANGE = 101
        }

        /// <summary>
        /// The types of restore point.
        /// </summary>
        public enum SystemRestorePointType
        {
            DEVICE_DRIVER_INSTALL = 10
        }

        /// <summary>
        /// The instances of the class.
        /// </summary>
        public class SystemRestoreCollection : ReadOnlyCollection<SystemRestore>
        {
            internal SystemRestoreCollection(IList<SystemRestore> instances)
                : base(instances)
            {
            }
        }
    }
}
