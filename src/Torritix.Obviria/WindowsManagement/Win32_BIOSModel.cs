using System;
using System.Runtime.Serialization;

namespace Torritix.Obviria.WindowsManagement
{
    /// <summary>
    /// The data contract of the WMI class Win32_BIOS: the properties that the WindowsManagement.Principal service copies
    /// from WMI, with an Is...Null flag for each value-type property that WMI may leave empty.
    /// </summary>
    [Serializable]
    [DataContract(Name = "Win32_BIOSModel")]
    public class Win32_BIOSModel
    {
        /// <summary>Gets or sets the WMI class name.</summary>
        [DataMember] public string ManagementClassName { get; set; }

        /// <summary>Gets or sets the WMI namespace the values come from.</summary>
        [DataMember] public string OriginatingNamespace { get; set; }

        /// <summary>Gets or sets Win32_BIOS.BIOSVersion.</summary>
        [DataMember] public string[] BIOSVersion { get; set; }

        /// <summary>Gets or sets Win32_BIOS.Caption.</summary>
        [DataMember] public string Caption { get; set; }

        /// <summary>Gets or sets Win32_BIOS.Description.</summary>
        [DataMember] public string Description { get; set; }

        /// <summary>Gets or sets Win32_BIOS.Manufacturer.</summary>
        [DataMember] public string Manufacturer { get; set; }

        /// <summary>Gets or sets Win32_BIOS.Name.</summary>
        [DataMember] public string Name { get; set; }

        /// <summary>Gets or sets Win32_BIOS.PrimaryBIOS.</summary>
        [DataMember] public bool PrimaryBIOS { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no PrimaryBIOS.</summary>
        [DataMember] public bool IsPrimaryBIOSNull { get; set; }

        /// <summary>Gets or sets Win32_BIOS.ReleaseDate.</summary>
        [DataMember] public DateTime ReleaseDate { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no ReleaseDate.</summary>
        [DataMember] public bool IsReleaseDateNull { get; set; }

        /// <summary>Gets or sets Win32_BIOS.SerialNumber.</summary>
        [DataMember] public string SerialNumber { get; set; }

        /// <summary>Gets or sets Win32_BIOS.SMBIOSBIOSVersion.</summary>
        [DataMember] public string SMBIOSBIOSVersion { get; set; }

        /// <summary>Gets or sets Win32_BIOS.SMBIOSMajorVersion.</summary>
        [DataMember] public ushort SMBIOSMajorVersion { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no SMBIOSMajorVersion.</summary>
        [DataMember] public bool IsSMBIOSMajorVersionNull { get; set; }

        /// <summary>Gets or sets Win32_BIOS.SMBIOSMinorVersion.</summary>
        [DataMember] public ushort SMBIOSMinorVersion { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no SMBIOSMinorVersion.</summary>
        [DataMember] public bool IsSMBIOSMinorVersionNull { get; set; }

        /// <summary>Gets or sets Win32_BIOS.SMBIOSPresent.</summary>
        [DataMember] public bool SMBIOSPresent { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no SMBIOSPresent.</summary>
        [DataMember] public bool IsSMBIOSPresentNull { get; set; }

        /// <summary>Gets or sets Win32_BIOS.SoftwareElementID.</summary>
        [DataMember] public string SoftwareElementID { get; set; }

        /// <summary>Gets or sets Win32_BIOS.Status.</summary>
        [DataMember] public string Status { get; set; }

        /// <summary>Gets or sets Win32_BIOS.SystemBiosMajorVersion.</summary>
        [DataMember] public byte SystemBiosMajorVersion { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no SystemBiosMajorVersion.</summary>
        [DataMember] public bool IsSystemBiosMajorVersionNull { get; set; }

        /// <summary>Gets or sets Win32_BIOS.SystemBiosMinorVersion.</summary>
        [DataMember] public byte SystemBiosMinorVersion { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no SystemBiosMinorVersion.</summary>
        [DataMember] public bool IsSystemBiosMinorVersionNull { get; set; }

        /// <summary>Gets or sets Win32_BIOS.Version.</summary>
        [DataMember] public string Version { get; set; }
    }
}
