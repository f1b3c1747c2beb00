using System;
using System.Runtime.Serialization;

namespace Torritix.Obviria.WindowsManagement
{
    /// <summary>
    /// The data contract of the WMI class Win32_ComputerSystem: the properties that the WindowsManagement.Principal service copies
    /// from WMI, with an Is...Null flag for each value-type property that WMI may leave empty.
    /// </summary>
    [Serializable]
    [DataContract(Name = "ComputerSystemModel")]
    public class ComputerSystemModel
    {
        /// <summary>Gets or sets the WMI class name.</summary>
        [DataMember] public string ManagementClassName { get; set; }

        /// <summary>Gets or sets the WMI namespace the values come from.</summary>
        [DataMember] public string OriginatingNamespace { get; set; }

        /// <summary>Gets or sets Win32_ComputerSystem.AdminPasswordStatus.</summary>
        [DataMember] public ushort AdminPasswordStatus { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no AdminPasswordStatus.</summary>
        [DataMember] public bool IsAdminPasswordStatusNull { get; set; }

        /// <summary>Gets or sets Win32_ComputerSystem.AutomaticManagedPagefile.</summary>
        [DataMember] public bool AutomaticManagedPagefile { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no AutomaticManagedPagefile.</summary>
        [DataMember] public bool IsAutomaticManagedPagefileNull { get; set; }

        /// <summary>Gets or sets Win32_ComputerSystem.AutomaticResetBootOption.</summary>
        [DataMember] public bool AutomaticResetBootOption { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no AutomaticResetBootOption.</summary>
        [DataMember] public bool IsAutomaticResetBootOptionNull { get; set; }

        /// <summary>Gets or sets Win32_ComputerSystem.AutomaticResetCapability.</summary>
        [DataMember] public bool AutomaticResetCapability { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no AutomaticResetCapability.</summary>
        [DataMember] public bool IsAutomaticResetCapabilityNull { get; set; }

        /// <summary>Gets or sets Win32_ComputerSystem.BootOptionOnLimit.</summary>
        [DataMember] public ushort BootOptionOnLimit { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no BootOptionOnLimit.</summary>
        [DataMember] public bool IsBootOptionOnLimitNull { get; set; }

        /// <summary>Gets or sets Win32_ComputerSystem.BootOptionOnWatchDog.</summary>
        [DataMember] public ushort BootOptionOnWatchDog { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no BootOptionOnWatchDog.</summary>
        [DataMember] public bool IsBootOptionOnWatchDogNull { get; set; }

        /// <summary>Gets or sets Win32_ComputerSystem.BootROMSupported.</summary>
        [DataMember] public bool BootROMSupported { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no BootROMSupported.</summary>
        [DataMember] public bool IsBootROMSupportedNull { get; set; }

        /// <summary>Gets or sets Win32_ComputerSystem.BootStatus.</summary>
        [DataMember] public ushort[] BootStatus { get; set; }

        /// <summary>Gets or sets Win32_ComputerSystem.BootupState.</summary>
        [DataMember] public string BootupState { get; set; }

        /// <summary>Gets or sets Win32_ComputerSystem.Caption.</summary>
        [DataMember] public string Caption { get; set; }

        /// <summary>Gets or sets Win32_ComputerSystem.ChassisBootupState.</summary>
        [DataMember] public ushort ChassisBootupState { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no ChassisBootupState.</summary>
        [DataMember] public bool IsChassisBootupStateNull { get; set; }

        /// <summary>Gets or sets Win32_ComputerSystem.ChassisSKUNumber.</summary>
        [DataMember] public string ChassisSKUNumber { get; set; }

        /// <summary>Gets or sets Win32_ComputerSystem.CreationClassName.</summary>
        [DataMember] public string CreationClassName { get; set; }

        /// <summary>Gets or sets Win32_ComputerSystem.CurrentTimeZone.</summary>
        [DataMember] public short CurrentTimeZone { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no CurrentTimeZone.</summary>
        [DataMember] public bool IsCurrentTimeZoneNull { get; set; }

        /// <summary>Gets or sets Win32_ComputerSystem.DaylightInEffect.</summary>
        [DataMember] public bool DaylightInEffect { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no DaylightInEffect.</summary>
        [DataMember] public bool IsDaylightInEffectNull { get; set; }

        /// <summary>Gets or sets Win32_ComputerSystem.Description.</summary>
        [DataMember] public string Description { get; set; }

        /// <summary>Gets or sets Win32_ComputerSystem.DNSHostName.</summary>
        [DataMember] public string DNSHostName { get; set; }

        /// <summary>Gets or sets Win32_ComputerSystem.Domain.</summary>
        [DataMember] public string Domain { get; set; }

        /// <summary>Gets or sets Win32_ComputerSystem.DomainRole.</summary>
        [DataMember] public ushort DomainRole { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no DomainRole.</summary>
        [DataMember] public bool IsDomainRoleNull { get; set; }

        /// <summary>Gets or sets Win32_ComputerSystem.EnableDaylightSavingsTime.</summary>
        [DataMember] public bool EnableDaylightSavingsTime { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no EnableDaylightSavingsTime.</summary>
        [DataMember] public bool IsEnableDaylightSavingsTimeNull { get; set; }

        /// <summary>Gets or sets Win32_ComputerSystem.FrontPanelResetStatus.</summary>
        [DataMember] public ushort FrontPanelResetStatus { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no FrontPanelResetStatus.</summary>
        [DataMember] public bool IsFrontPanelResetStatusNull { get; set; }

        /// <summary>Gets or sets Win32_ComputerSystem.HypervisorPresent.</summary>
        [DataMember] public bool HypervisorPresent { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no HypervisorPresent.</summary>
        [DataMember] public bool IsHypervisorPresentNull { get; set; }

        /// <summary>Gets or sets Win32_ComputerSystem.InfraredSupported.</summary>
        [DataMember] public bool InfraredSupported { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no InfraredSupported.</summary>
        [DataMember] public bool IsInfraredSupportedNull { get; set; }

        /// <summary>Gets or sets Win32_ComputerSystem.InitialLoadInfo.</summary>
        [DataMember] public string[] InitialLoadInfo { get; set; }

        /// <summary>Gets or sets Win32_ComputerSystem.InstallDate.</summary>
        [DataMember] public DateTime InstallDate { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no InstallDate.</summary>
        [DataMember] public bool IsInstallDateNull { get; set; }

        /// <summary>Gets or sets Win32_ComputerSystem.KeyboardPasswordStatus.</summary>
        [DataMember] public ushort KeyboardPasswordStatus { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no KeyboardPasswordStatus.</summary>
        [DataMember] public bool IsKeyboardPasswordStatusNull { get; set; }

        /// <summary>Gets or sets Win32_ComputerSystem.LastLoadInfo.</summary>
        [DataMember] public string LastLoadInfo { get; set; }

        /// <summary>Gets or sets Win32_ComputerSystem.Manufacturer.</summary>
        [DataMember] public string Manufacturer { get; set; }

        /// <summary>Gets or sets Win32_ComputerSystem.Model.</summary>
        [DataMember] public string Model { get; set; }

        /// <summary>Gets or sets Win32_ComputerSystem.Name.</summary>
        [DataMember] public string Name { get; set; }

        /// <summary>Gets or sets Win32_ComputerSystem.NameFormat.</summary>
        [DataMember] public string NameFormat { get; set; }

        /// <summary>Gets or sets Win32_ComputerSystem.NetworkServerModeEnabled.</summary>
        [DataMember] public bool NetworkServerModeEnabled { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no NetworkServerModeEnabled.</summary>
        [DataMember] public bool IsNetworkServerModeEnabledNull { get; set; }

        /// <summary>Gets or sets Win32_ComputerSystem.NumberOfLogicalProcessors.</summary>
        [DataMember] public uint NumberOfLogicalProcessors { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no NumberOfLogicalProcessors.</summary>
        [DataMember] public bool IsNumberOfLogicalProcessorsNull { get; set; }

        /// <summary>Gets or sets Win32_ComputerSystem.NumberOfProcessors.</summary>
        [DataMember] public uint NumberOfProcessors { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no NumberOfProcessors.</summary>
        [DataMember] public bool IsNumberOfProcessorsNull { get; set; }

        /// <summary>Gets or sets Win32_ComputerSystem.OEMLogoBitmap.</summary>
        [DataMember] public byte[] OEMLogoBitmap { get; set; }

        /// <summary>Gets or sets Win32_ComputerSystem.OEMStringArray.</summary>
        [DataMember] public string[] OEMStringArray { get; set; }

        /// <summary>Gets or sets Win32_ComputerSystem.PartOfDomain.</summary>
        [DataMember] public bool PartOfDomain { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no PartOfDomain.</summary>
        [DataMember] public bool IsPartOfDomainNull { get; set; }

        /// <summary>Gets or sets Win32_ComputerSystem.PauseAfterReset.</summary>
        [DataMember] public long PauseAfterReset { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no PauseAfterReset.</summary>
        [DataMember] public bool IsPauseAfterResetNull { get; set; }

        /// <summary>Gets or sets Win32_ComputerSystem.PCSystemType.</summary>
        [DataMember] public ushort PCSystemType { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no PCSystemType.</summary>
        [DataMember] public bool IsPCSystemTypeNull { get; set; }

        /// <summary>Gets or sets Win32_ComputerSystem.PCSystemTypeEx.</summary>
        [DataMember] public ushort PCSystemTypeEx { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no PCSystemTypeEx.</summary>
        [DataMember] public bool IsPCSystemTypeExNull { get; set; }

        /// <summary>Gets or sets Win32_ComputerSystem.PowerManagementCapabilities.</summary>
        [DataMember] public PowerManagementCapabilitiesValues[] PowerManagementCapabilities { get; set; }

        /// <summary>Gets or sets Win32_ComputerSystem.PowerManagementSupported.</summary>
        [DataMember] public bool PowerManagementSupported { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no PowerManagementSupported.</summary>
        [DataMember] public bool IsPowerManagementSupportedNull { get; set; }

        /// <summary>Gets or sets Win32_ComputerSystem.PowerOnPasswordStatus.</summary>
        [DataMember] public ushort PowerOnPasswordStatus { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no PowerOnPasswordStatus.</summary>
        [DataMember] public bool IsPowerOnPasswordStatusNull { get; set; }

        /// <summary>Gets or sets Win32_ComputerSystem.PowerState.</summary>
        [DataMember] public ushort PowerState { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no PowerState.</summary>
        [DataMember] public bool IsPowerStateNull { get; set; }

        /// <summary>Gets or sets Win32_ComputerSystem.PowerSupplyState.</summary>
        [DataMember] public ushort PowerSupplyState { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no PowerSupplyState.</summary>
        [DataMember] public bool IsPowerSupplyStateNull { get; set; }

        /// <summary>Gets or sets Win32_ComputerSystem.PrimaryOwnerContact.</summary>
        [DataMember] public string PrimaryOwnerContact { get; set; }

        /// <summary>Gets or sets Win32_ComputerSystem.PrimaryOwnerName.</summary>
        [DataMember] public string PrimaryOwnerName { get; set; }

        /// <summary>Gets or sets Win32_ComputerSystem.ResetCapability.</summary>
        [DataMember] public ushort ResetCapability { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no ResetCapability.</summary>
        [DataMember] public bool IsResetCapabilityNull { get; set; }

        /// <summary>Gets or sets Win32_ComputerSystem.ResetCount.</summary>
        [DataMember] public short ResetCount { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no ResetCount.</summary>
        [DataMember] public bool IsResetCountNull { get; set; }

        /// <summary>Gets or sets Win32_ComputerSystem.ResetLimit.</summary>
        [DataMember] public short ResetLimit { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no ResetLimit.</summary>
        [DataMember] public bool IsResetLimitNull { get; set; }

        /// <summary>Gets or sets Win32_ComputerSystem.Roles.</summary>
        [DataMember] public string[] Roles { get; set; }

        /// <summary>Gets or sets Win32_ComputerSystem.Status.</summary>
        [DataMember] public string Status { get; set; }

        /// <summary>Gets or sets Win32_ComputerSystem.SupportContactDescription.</summary>
        [DataMember] public string[] SupportContactDescription { get; set; }

        /// <summary>Gets or sets Win32_ComputerSystem.SystemFamily.</summary>
        [DataMember] public string SystemFamily { get; set; }

        /// <summary>Gets or sets Win32_ComputerSystem.SystemSKUNumber.</summary>
        [DataMember] public string SystemSKUNumber { get; set; }

        /// <summary>Gets or sets Win32_ComputerSystem.SystemStartupDelay.</summary>
        [DataMember] public ushort SystemStartupDelay { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no SystemStartupDelay.</summary>
        [DataMember] public bool IsSystemStartupDelayNull { get; set; }

        /// <summary>Gets or sets Win32_ComputerSystem.SystemStartupOptions.</summary>
        [DataMember] public string[] SystemStartupOptions { get; set; }

        /// <summary>Gets or sets Win32_ComputerSystem.SystemStartupSetting.</summary>
        [DataMember] public byte SystemStartupSetting { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no SystemStartupSetting.</summary>
        [DataMember] public bool IsSystemStartupSettingNull { get; set; }

        /// <summary>Gets or sets Win32_ComputerSystem.SystemType.</summary>
        [DataMember] public string SystemType { get; set; }

        /// <summary>Gets or sets Win32_ComputerSystem.ThermalState.</summary>
        [DataMember] public ushort ThermalState { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no ThermalState.</summary>
        [DataMember] public bool IsThermalStateNull { get; set; }

        /// <summary>Gets or sets Win32_ComputerSystem.TotalPhysicalMemory.</summary>
        [DataMember] public ulong TotalPhysicalMemory { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no TotalPhysicalMemory.</summary>
        [DataMember] public bool IsTotalPhysicalMemoryNull { get; set; }

        /// <summary>Gets or sets Win32_ComputerSystem.UserName.</summary>
        [DataMember] public string UserName { get; set; }

        /// <summary>Gets or sets Win32_ComputerSystem.WakeUpType.</summary>
        [DataMember] public ushort WakeUpType { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no WakeUpType.</summary>
        [DataMember] public bool IsWakeUpTypeNull { get; set; }

        /// <summary>Gets or sets Win32_ComputerSystem.Workgroup.</summary>
        [DataMember] public string Workgroup { get; set; }
    }
}
