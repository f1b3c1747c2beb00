using System;
using System.Runtime.Serialization;

namespace Torritix.Obviria.WindowsManagement
{
    /// <summary>
    /// The data contract of the WMI class Win32_Tpm: the properties that the WindowsManagement.Principal service copies
    /// from WMI, with an Is...Null flag for each value-type property that WMI may leave empty.
    /// </summary>
    [Serializable]
    [DataContract(Name = "Win32_TpmModel")]
    public class Win32_TpmModel
    {
        /// <summary>Gets or sets the WMI class name.</summary>
        [DataMember] public string ManagementClassName { get; set; }

        /// <summary>Gets or sets the WMI namespace the values come from.</summary>
        [DataMember] public string OriginatingNamespace { get; set; }

        /// <summary>Gets or sets Win32_Tpm.IsActivated_InitialValue.</summary>
        [DataMember] public bool IsActivated_InitialValue { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no IsActivated_InitialValue.</summary>
        [DataMember] public bool IsIsActivated_InitialValueNull { get; set; }

        /// <summary>Gets or sets Win32_Tpm.IsEnabled_InitialValue.</summary>
        [DataMember] public bool IsEnabled_InitialValue { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no IsEnabled_InitialValue.</summary>
        [DataMember] public bool IsIsEnabled_InitialValueNull { get; set; }

        /// <summary>Gets or sets Win32_Tpm.IsOwned_InitialValue.</summary>
        [DataMember] public bool IsOwned_InitialValue { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no IsOwned_InitialValue.</summary>
        [DataMember] public bool IsIsOwned_InitialValueNull { get; set; }

        /// <summary>Gets or sets Win32_Tpm.ManufacturerId.</summary>
        [DataMember] public uint ManufacturerId { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no ManufacturerId.</summary>
        [DataMember] public bool IsManufacturerIdNull { get; set; }

        /// <summary>Gets or sets Win32_Tpm.ManufacturerVersion.</summary>
        [DataMember] public string ManufacturerVersion { get; set; }

        /// <summary>Gets or sets Win32_Tpm.ManufacturerVersionInfo.</summary>
        [DataMember] public string ManufacturerVersionInfo { get; set; }

        /// <summary>Gets or sets Win32_Tpm.PhysicalPresenceVersionInfo.</summary>
        [DataMember] public string PhysicalPresenceVersionInfo { get; set; }

        /// <summary>Gets or sets Win32_Tpm.SpecVersion.</summary>
        [DataMember] public string SpecVersion { get; set; }
    }
}
