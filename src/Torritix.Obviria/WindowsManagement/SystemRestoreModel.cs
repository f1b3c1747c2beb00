using System;
using System.Runtime.Serialization;

namespace Torritix.Obviria.WindowsManagement
{
    /// <summary>
    /// The data contract of the WMI class SystemRestore: the properties that the WindowsManagement.Principal service copies
    /// from WMI, with an Is...Null flag for each value-type property that WMI may leave empty.
    /// </summary>
    [Serializable]
    [DataContract(Name = "SystemRestoreModel")]
    public class SystemRestoreModel
    {
        /// <summary>Gets or sets the WMI class name.</summary>
        [DataMember] public string ManagementClassName { get; set; }

        /// <summary>Gets or sets the WMI namespace the values come from.</summary>
        [DataMember] public string OriginatingNamespace { get; set; }

        /// <summary>Gets or sets SystemRestore.CreationTime.</summary>
        [DataMember] public string CreationTime { get; set; }

        /// <summary>Gets or sets SystemRestore.Description.</summary>
        [DataMember] public string Description { get; set; }

        /// <summary>Gets or sets SystemRestore.EventType.</summary>
        [DataMember] public uint EventType { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no EventType.</summary>
        [DataMember] public bool IsEventTypeNull { get; set; }

        /// <summary>Gets or sets SystemRestore.RestorePointType.</summary>
        [DataMember] public uint RestorePointType { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no RestorePointType.</summary>
        [DataMember] public bool IsRestorePointTypeNull { get; set; }

        /// <summary>Gets or sets SystemRestore.SequenceNumber.</summary>
        [DataMember] public uint SequenceNumber { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no SequenceNumber.</summary>
        [DataMember] public bool IsSequenceNumberNull { get; set; }
    }
}
