using System;
using System.Runtime.Serialization;

namespace Torritix.Obviria.WindowsManagement
{
    /// <summary>
    /// The data contract of the WMI class Win32_EncryptableVolume: the properties that the WindowsManagement.Principal service copies
    /// from WMI, with an Is...Null flag for each value-type property that WMI may leave empty.
    /// </summary>
    [Serializable]
    [DataContract(Name = "Win32_EncryptableVolumeModel")]
    public class Win32_EncryptableVolumeModel
    {
        /// <summary>Gets or sets the WMI class name.</summary>
        [DataMember] public string ManagementClassName { get; set; }

        /// <summary>Gets or sets the WMI namespace the values come from.</summary>
        [DataMember] public string OriginatingNamespace { get; set; }

        /// <summary>Gets or sets Win32_EncryptableVolume.ConversionStatus.</summary>
        [DataMember] public uint ConversionStatus { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no ConversionStatus.</summary>
        [DataMember] public bool IsConversionStatusNull { get; set; }

        /// <summary>Gets or sets Win32_EncryptableVolume.DeviceID.</summary>
        [DataMember] public string DeviceID { get; set; }

        /// <summary>Gets or sets Win32_EncryptableVolume.DriveLetter.</summary>
        [DataMember] public string DriveLetter { get; set; }

        /// <summary>Gets or sets Win32_EncryptableVolume.EncryptionMethod.</summary>
        [DataMember] public uint EncryptionMethod { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no EncryptionMethod.</summary>
        [DataMember] public bool IsEncryptionMethodNull { get; set; }

        /// <summary>Gets or sets Win32_EncryptableVolume.IsVolumeInitializedForProtection.</summary>
        [DataMember] public bool IsVolumeInitializedForProtection { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no IsVolumeInitializedForProtection.</summary>
        [DataMember] public bool IsIsVolumeInitializedForProtectionNull { get; set; }

        /// <summary>Gets or sets Win32_EncryptableVolume.PersistentVolumeID.</summary>
        [DataMember] public string PersistentVolumeID { get; set; }

        /// <summary>Gets or sets Win32_EncryptableVolume.ProtectionStatus.</summary>
        [DataMember] public uint ProtectionStatus { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no ProtectionStatus.</summary>
        [DataMember] public bool IsProtectionStatusNull { get; set; }

        /// <summary>Gets or sets Win32_EncryptableVolume.VolumeType.</summary>
        [DataMember] public VolumeTypeValues VolumeType { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no VolumeType.</summary>
        [DataMember] public bool IsVolumeTypeNull { get; set; }
    }

    /// <summary>
    /// Gives the WMI values of Win32_EncryptableVolume.VolumeType (Unknown: none read).
    /// </summary>
    public enum VolumeTypeValues
    {
        Unknown = -1,
        OperatingSystemVolume = 0,
        FixedDataVolume = 1,
        PortableDataVolume = 2
    }
}
