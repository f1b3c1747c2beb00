using System;
using System.Runtime.Serialization;

namespace Torritix.Obviria.WindowsManagement
{
    /// <summary>
    /// The data contract of the WMI class Win32_Volume: the properties that the WindowsManagement.Principal service copies
    /// from WMI, with an Is...Null flag for each value-type property that WMI may leave empty.
    /// </summary>
    [Serializable]
    [DataContract(Name = "Win32_VolumeModel")]
    public class Win32_VolumeModel
    {
        /// <summary>Gets or sets the WMI class name.</summary>
        [DataMember] public string ManagementClassName { get; set; }

        /// <summary>Gets or sets the WMI namespace the values come from.</summary>
        [DataMember] public string OriginatingNamespace { get; set; }

        /// <summary>Gets or sets Win32_Volume.Access.</summary>
        [DataMember] public AccessValues Access { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no Access.</summary>
        [DataMember] public bool IsAccessNull { get; set; }

        /// <summary>Gets or sets Win32_Volume.Automount.</summary>
        [DataMember] public bool Automount { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no Automount.</summary>
        [DataMember] public bool IsAutomountNull { get; set; }

        /// <summary>Gets or sets Win32_Volume.Availability.</summary>
        [DataMember] public AvailabilityValues Availability { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no Availability.</summary>
        [DataMember] public bool IsAvailabilityNull { get; set; }

        /// <summary>Gets or sets Win32_Volume.BlockSize.</summary>
        [DataMember] public ulong BlockSize { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no BlockSize.</summary>
        [DataMember] public bool IsBlockSizeNull { get; set; }

        /// <summary>Gets or sets Win32_Volume.BootVolume.</summary>
        [DataMember] public bool BootVolume { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no BootVolume.</summary>
        [DataMember] public bool IsBootVolumeNull { get; set; }

        /// <summary>Gets or sets Win32_Volume.Capacity.</summary>
        [DataMember] public ulong Capacity { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no Capacity.</summary>
        [DataMember] public bool IsCapacityNull { get; set; }

        /// <summary>Gets or sets Win32_Volume.Caption.</summary>
        [DataMember] public string Caption { get; set; }

        /// <summary>Gets or sets Win32_Volume.Compressed.</summary>
        [DataMember] public bool Compressed { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no Compressed.</summary>
        [DataMember] public bool IsCompressedNull { get; set; }

        /// <summary>Gets or sets Win32_Volume.ConfigManagerErrorCode.</summary>
        [DataMember] public ConfigManagerErrorCodeValues ConfigManagerErrorCode { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no ConfigManagerErrorCode.</summary>
        [DataMember] public bool IsConfigManagerErrorCodeNull { get; set; }

        /// <summary>Gets or sets Win32_Volume.ConfigManagerUserConfig.</summary>
        [DataMember] public bool ConfigManagerUserConfig { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no ConfigManagerUserConfig.</summary>
        [DataMember] public bool IsConfigManagerUserConfigNull { get; set; }

        /// <summary>Gets or sets Win32_Volume.CreationClassName.</summary>
        [DataMember] public string CreationClassName { get; set; }

        /// <summary>Gets or sets Win32_Volume.Description.</summary>
        [DataMember] public string Description { get; set; }

        /// <summary>Gets or sets Win32_Volume.DeviceID.</summary>
        [DataMember] public string DeviceID { get; set; }

        /// <summary>Gets or sets Win32_Volume.DirtyBitSet.</summary>
        [DataMember] public bool DirtyBitSet { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no DirtyBitSet.</summary>
        [DataMember] public bool IsDirtyBitSetNull { get; set; }

        /// <summary>Gets or sets Win32_Volume.DriveLetter.</summary>
        [DataMember] public string DriveLetter { get; set; }

        /// <summary>Gets or sets Win32_Volume.DriveType.</summary>
        [DataMember] public DriveTypeValues DriveType { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no DriveType.</summary>
        [DataMember] public bool IsDriveTypeNull { get; set; }

        /// <summary>Gets or sets Win32_Volume.ErrorCleared.</summary>
        [DataMember] public bool ErrorCleared { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no ErrorCleared.</summary>
        [DataMember] public bool IsErrorClearedNull { get; set; }

        /// <summary>Gets or sets Win32_Volume.ErrorDescription.</summary>
        [DataMember] public string ErrorDescription { get; set; }

        /// <summary>Gets or sets Win32_Volume.ErrorMethodology.</summary>
        [DataMember] public string ErrorMethodology { get; set; }

        /// <summary>Gets or sets Win32_Volume.FileSystem.</summary>
        [DataMember] public string FileSystem { get; set; }

        /// <summary>Gets or sets Win32_Volume.FreeSpace.</summary>
        [DataMember] public ulong FreeSpace { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no FreeSpace.</summary>
        [DataMember] public bool IsFreeSpaceNull { get; set; }

        /// <summary>Gets or sets Win32_Volume.IndexingEnabled.</summary>
        [DataMember] public bool IndexingEnabled { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no IndexingEnabled.</summary>
        [DataMember] public bool IsIndexingEnabledNull { get; set; }

        /// <summary>Gets or sets Win32_Volume.InstallDate.</summary>
        [DataMember] public DateTime InstallDate { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no InstallDate.</summary>
        [DataMember] public bool IsInstallDateNull { get; set; }

        /// <summary>Gets or sets Win32_Volume.Label.</summary>
        [DataMember] public string Label { get; set; }

        /// <summary>Gets or sets Win32_Volume.LastErrorCode.</summary>
        [DataMember] public uint LastErrorCode { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no LastErrorCode.</summary>
        [DataMember] public bool IsLastErrorCodeNull { get; set; }

        /// <summary>Gets or sets Win32_Volume.MaximumFileNameLength.</summary>
        [DataMember] public uint MaximumFileNameLength { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no MaximumFileNameLength.</summary>
        [DataMember] public bool IsMaximumFileNameLengthNull { get; set; }

        /// <summary>Gets or sets Win32_Volume.Name.</summary>
        [DataMember] public string Name { get; set; }

        /// <summary>Gets or sets Win32_Volume.NumberOfBlocks.</summary>
        [DataMember] public ulong NumberOfBlocks { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no NumberOfBlocks.</summary>
        [DataMember] public bool IsNumberOfBlocksNull { get; set; }

        /// <summary>Gets or sets Win32_Volume.PageFilePresent.</summary>
        [DataMember] public bool PageFilePresent { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no PageFilePresent.</summary>
        [DataMember] public bool IsPageFilePresentNull { get; set; }

        /// <summary>Gets or sets Win32_Volume.PNPDeviceID.</summary>
        [DataMember] public string PNPDeviceID { get; set; }

        /// <summary>Gets or sets Win32_Volume.PowerManagementCapabilities.</summary>
        [DataMember] public PowerManagementCapabilitiesValues[] PowerManagementCapabilities { get; set; }

        /// <summary>Gets or sets Win32_Volume.PowerManagementSupported.</summary>
        [DataMember] public bool PowerManagementSupported { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no PowerManagementSupported.</summary>
        [DataMember] public bool IsPowerManagementSupportedNull { get; set; }

        /// <summary>Gets or sets Win32_Volume.Purpose.</summary>
        [DataMember] public string Purpose { get; set; }

        /// <summary>Gets or sets Win32_Volume.QuotasEnabled.</summary>
        [DataMember] public bool QuotasEnabled { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no QuotasEnabled.</summary>
        [DataMember] public bool IsQuotasEnabledNull { get; set; }

        /// <summary>Gets or sets Win32_Volume.QuotasIncomplete.</summary>
        [DataMember] public bool QuotasIncomplete { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no QuotasIncomplete.</summary>
        [DataMember] public bool IsQuotasIncompleteNull { get; set; }

        /// <summary>Gets or sets Win32_Volume.QuotasRebuilding.</summary>
        [DataMember] public bool QuotasRebuilding { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no QuotasRebuilding.</summary>
        [DataMember] public bool IsQuotasRebuildingNull { get; set; }

        /// <summary>Gets or sets Win32_Volume.SerialNumber.</summary>
        [DataMember] public uint SerialNumber { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no SerialNumber.</summary>
        [DataMember] public bool IsSerialNumberNull { get; set; }

        /// <summary>Gets or sets Win32_Volume.Status.</summary>
        [DataMember] public string Status { get; set; }

        /// <summary>Gets or sets Win32_Volume.StatusInfo.</summary>
        [DataMember] public StatusInfoValues StatusInfo { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no StatusInfo.</summary>
        [DataMember] public bool IsStatusInfoNull { get; set; }

        /// <summary>Gets or sets Win32_Volume.SupportsDiskQuotas.</summary>
        [DataMember] public bool SupportsDiskQuotas { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no SupportsDiskQuotas.</summary>
        [DataMember] public bool IsSupportsDiskQuotasNull { get; set; }

        /// <summary>Gets or sets Win32_Volume.SupportsFileBasedCompression.</summary>
        [DataMember] public bool SupportsFileBasedCompression { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no SupportsFileBasedCompression.</summary>
        [DataMember] public bool IsSupportsFileBasedCompressionNull { get; set; }

        /// <summary>Gets or sets Win32_Volume.SystemCreationClassName.</summary>
        [DataMember] public string SystemCreationClassName { get; set; }

        /// <summary>Gets or sets Win32_Volume.SystemName.</summary>
        [DataMember] public string SystemName { get; set; }

        /// <summary>Gets or sets Win32_Volume.SystemVolume.</summary>
        [DataMember] public bool SystemVolume { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no SystemVolume.</summary>
        [DataMember] public bool IsSystemVolumeNull { get; set; }
    }

    /// <summary>
    /// Gives the WMI values of Win32_Volume.Access.
    /// </summary>
    public enum AccessValues
    {
        Unknown = 0,
        Readable = 1,
        Writeable = 2,
        Read_Write_Supported = 3,
        Write_Once = 4
    }

    /// <summary>
    /// Gives the WMI values of Win32_Volume.Availability (NULL_ENUM_VALUE: none read).
    /// </summary>
    public enum AvailabilityValues
    {
        NULL_ENUM_VALUE = 0,
        Other = 1,
        Unknown = 2,
        Running_Full_Power = 3,
        Warning = 4,
        In_Test = 5,
        Not_Applicable = 6,
        Power_Off = 7,
        Off_Line = 8,
        Off_Duty = 9,
        Degraded = 10,
        Not_Installed = 11,
        Install_Error = 12,
        Power_Save_Unknown = 13,
        Power_Save_Low_Power_Mode = 14,
        Power_Save_Standby = 15,
        Power_Cycle = 16,
        Power_Save_Warning = 17,
        Paused = 18,
        Not_Ready = 19,
        Not_Configured = 20,
        Quiesced = 21
    }

    /// <summary>
    /// Gives the WMI values of Win32_Volume.ConfigManagerErrorCode.
    /// </summary>
    public enum ConfigManagerErrorCodeValues
    {
        Working_Properly = 0,
        Not_Configured_Correctly = 1,
        Cannot_Load_Driver = 2,
        Driver_Corrupted_Or_Low_Resources = 3,
        Device_Not_Working_Properly = 4,
        Driver_Needs_Resource = 5,
        Boot_Configuration_Conflict = 6,
        Cannot_Filter = 7,
        Driver_Loader_Missing = 8,
        Firmware_Reporting_Resources_Incorrectly = 9,
        Cannot_Start = 10,
        Failed = 11,
        Not_Enough_Free_Resources = 12,
        Cannot_Verify_Resources = 13,
        Restart_Required = 14,
        Reenumeration_Problem = 15,
        Cannot_Identify_All_Resources = 16,
        Unknown_Resource_Type = 17,
        Reinstall_Drivers = 18,
        Failure_Using_VxD_Loader = 19,
        Registry_Corrupted = 20,
        System_Failure_Removing_Device = 21,
        Disabled = 22,
        System_Failure = 23,
        Not_Present = 24,
        Still_Setting_Up = 25,
        Still_Setting_Up_Later = 26,
        Invalid_Log_Configuration = 27,
        Drivers_Not_Installed = 28,
        Disabled_By_Firmware = 29,
        IRQ_Conflict = 30,
        Cannot_Load_Required_Drivers = 31
    }

    /// <summary>
    /// Gives the WMI values of Win32_Volume.DriveType.
    /// </summary>
    public enum DriveTypeValues
    {
        Unknown = 0,
        No_Root_Directory = 1,
        Removable_Disk = 2,
        Local_Disk = 3,
        Network_Drive = 4,
        Compact_Disc = 5,
        RAM_Disk = 6
    }

    /// <summary>
    /// Gives the WMI values of Win32_Volume.StatusInfo (NULL_ENUM_VALUE: none read).
    /// </summary>
    public enum StatusInfoValues
    {
        NULL_ENUM_VALUE = 0,
        Other = 1,
        Unknown = 2,
        Enabled = 3,
        Disabled = 4,
        Not_Applicable = 5
    }

    /// <summary>
    /// Gives the WMI values of PowerManagementCapabilities (Win32_Volume, Win32_ComputerSystem).
    /// </summary>
    public enum PowerManagementCapabilitiesValues
    {
        Unknown = 0,
        Not_Supported = 1,
        Disabled = 2,
        Enabled = 3,
        Power_Saving_Modes_Entered_Automatically = 4,
        Power_State_Settable = 5,
        Power_Cycling_Supported = 6,
        Timed_Power_On_Supported = 7
    }
}
