using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Torritix.Obviria.WindowsManagement;

namespace Torritix.Obviria.FrameworkCore.WMI
{
    /// <summary>
    /// The strongly typed wrapper of the WMI class root\CIMV2:Win32_ComputerSystem.
    /// </summary>
    public class ComputerSystem
    {
        private const string _ClassName = "Win32_ComputerSystem";
        private const string _Namespace = @"root\CIMV2";
        private readonly ManagementInstance _Instance;

        private ComputerSystem(ManagementInstance instance)
        {
            _Instance = instance;
        }

        /// <summary>Gets AdminPasswordStatus.</summary>
        public ushort AdminPasswordStatus => _Instance.Value<ushort>("AdminPasswordStatus");

        /// <summary>Gets a value indicating whether WMI holds no AdminPasswordStatus.</summary>
        public bool IsAdminPasswordStatusNull => _Instance.IsNull("AdminPasswordStatus");

        /// <summary>Gets AutomaticManagedPagefile.</summary>
        public bool AutomaticManagedPagefile => _Instance.Value<bool>("AutomaticManagedPagefile");

        /// <summary>Gets a value indicating whether WMI holds no AutomaticManagedPagefile.</summary>
        public bool IsAutomaticManagedPagefileNull => _Instance.IsNull("AutomaticManagedPagefile");

        /// <summary>Gets AutomaticResetBootOption.</summary>
        public bool AutomaticResetBootOption => _Instance.Value<bool>("AutomaticResetBootOption");

        /// <summary>Gets a value indicating whether WMI holds no AutomaticResetBootOption.</summary>
        public bool IsAutomaticResetBootOptionNull => _Instance.IsNull("AutomaticResetBootOption");

        /// <summary>Gets AutomaticResetCapability.</summary>
        public bool AutomaticResetCapability => _Instance.Value<bool>("AutomaticResetCapability");

        /// <summary>Gets a value indicating whether WMI holds no AutomaticResetCapability.</summary>
        public bool IsAutomaticResetCapabilityNull => _Instance.IsNull("AutomaticResetCapability");

        /// <summary>Gets BootOptionOnLimit.</summary>
        public ushort BootOptionOnLimit => _Instance.Value<ushort>("BootOptionOnLimit");

        /// <summary>Gets a value indicating whether WMI holds no BootOptionOnLimit.</summary>
        public bool IsBootOptionOnLimitNull => _Instance.IsNull("BootOptionOnLimit");

        /// <summary>Gets BootOptionOnWatchDog.</summary>
        public ushort BootOptionOnWatchDog => _Instance.Value<ushort>("BootOptionOnWatchDog");

        /// <summary>Gets a value indicating whether WMI holds no BootOptionOnWatchDog.</summary>
        public bool IsBootOptionOnWatchDogNull => _Instance.IsNull("BootOptionOnWatchDog");

        /// <summary>Gets BootROMSupported.</summary>
        public bool BootROMSupported => _Instance.Value<bool>("BootROMSupported");

        /// <summary>Gets a value indicating whether WMI holds no BootROMSupported.</summary>
        public bool IsBootROMSupportedNull => _Instance.IsNull("BootROMSupported");

        /// <summary>Gets BootStatus.</summary>
        public ushort[] BootStatus => _Instance.Value<ushort[]>("BootStatus");

        /// <summary>Gets BootupState.</summary>
        public string BootupState => _Instance.Value<string>("BootupState");

        /// <summary>Gets Caption.</summary>
        public string Caption => _Instance.Value<string>("Caption");

        /// <summary>Gets ChassisBootupState.</summary>
        public ushort ChassisBootupState => _Instance.Value<ushort>("ChassisBootupState");

        /// <summary>Gets a value indicating whether WMI holds no ChassisBootupState.</summary>
        public bool IsChassisBootupStateNull => _Instance.IsNull("ChassisBootupState");

        /// <summary>Gets ChassisSKUNumber.</summary>
        public string ChassisSKUNumber => _Instance.Value<string>("ChassisSKUNumber");

        /// <summary>Gets CreationClassName.</summary>
        public string CreationClassName => _Instance.Value<string>("CreationClassName");

        /// <summary>Gets CurrentTimeZone.</summary>
        public short CurrentTimeZone => _Instance.Value<short>("CurrentTimeZone");

        /// <summary>Gets a value indicating whether WMI holds no CurrentTimeZone.</summary>
        public bool IsCurrentTimeZoneNull => _Instance.IsNull("CurrentTimeZone");

        /// <summary>Gets DaylightInEffect.</summary>
        public bool DaylightInEffect => _Instance.Value<bool>("DaylightInEffect");

        /// <summary>Gets a value indicating whether WMI holds no DaylightInEffect.</summary>
        public bool IsDaylightInEffectNull => _Instance.IsNull("DaylightInEffect");

        /// <summary>Gets Description.</summary>
        public string Description => _Instance.Value<string>("Description");

        /// <summary>Gets DNSHostName.</summary>
        public string DNSHostName => _Instance.Value<string>("DNSHostName");

        /// <summary>Gets Domain.</summary>
        public string Domain => _Instance.Value<string>("Domain");

        /// <summary>Gets DomainRole.</summary>
        public ushort DomainRole => _Instance.Value<ushort>("DomainRole");

        /// <summary>Gets a value indicating whether WMI holds no DomainRole.</summary>
        public bool IsDomainRoleNull => _Instance.IsNull("DomainRole");

        /// <summary>Gets EnableDaylightSavingsTime.</summary>
        public bool EnableDaylightSavingsTime => _Instance.Value<bool>("EnableDaylightSavingsTime");

        /// <summary>Gets a value indicating whether WMI holds no EnableDaylightSavingsTime.</summary>
        public bool IsEnableDaylightSavingsTimeNull => _Instance.IsNull("EnableDaylightSavingsTime");

        /// <summary>Gets FrontPanelResetStatus.</summary>
        public ushort FrontPanelResetStatus => _Instance.Value<ushort>("FrontPanelResetStatus");

        /// <summary>Gets a value indicating whether WMI holds no FrontPanelResetStatus.</summary>
        public bool IsFrontPanelResetStatusNull => _Instance.IsNull("FrontPanelResetStatus");

        /// <summary>Gets HypervisorPresent.</summary>
        public bool HypervisorPresent => _Instance.Value<bool>("HypervisorPresent");

        /// <summary>Gets a value indicating whether WMI holds no HypervisorPresent.</summary>
        public bool IsHypervisorPresentNull => _Instance.IsNull("HypervisorPresent");

        /// <summary>Gets InfraredSupported.</summary>
        public bool InfraredSupported => _Instance.Value<bool>("InfraredSupported");

        /// <summary>Gets a value indicating whether WMI holds no InfraredSupported.</summary>
        public bool IsInfraredSupportedNull => _Instance.IsNull("InfraredSupported");

        /// <summary>Gets InitialLoadInfo.</summary>
        public string[] InitialLoadInfo => _Instance.Value<string[]>("InitialLoadInfo");

        /// <summary>Gets InstallDate.</summary>
        public DateTime InstallDate => _Instance.Value<DateTime>("InstallDate");

        /// <summary>Gets a value indicating whether WMI holds no InstallDate.</summary>
        public bool IsInstallDateNull => _Instance.IsNull("InstallDate");

        /// <summary>Gets KeyboardPasswordStatus.</summary>
        public ushort KeyboardPasswordStatus => _Instance.Value<ushort>("KeyboardPasswordStatus");

        /// <summary>Gets a value indicating whether WMI holds no KeyboardPasswordStatus.</summary>
        public bool IsKeyboardPasswordStatusNull => _Instance.IsNull("KeyboardPasswordStatus");

        /// <summary>Gets LastLoadInfo.</summary>
        public string LastLoadInfo => _Instance.Value<string>("LastLoadInfo");

        /// <summary>Gets Manufacturer.</summary>
        public string Manufacturer => _Instance.Value<string>("Manufacturer");

        /// <summary>Gets Model.</summary>
        public string Model => _Instance.Value<string>("Model");

        /// <summary>Gets Name.</summary>
        public string Name => _Instance.Value<string>("Name");

        /// <summary>Gets NameFormat.</summary>
        public string NameFormat => _Instance.Value<string>("NameFormat");

        /// <summary>Gets NetworkServerModeEnabled.</summary>
        public bool NetworkServerModeEnabled => _Instance.Value<bool>("NetworkServerModeEnabled");

        /// <summary>Gets a value indicating whether WMI holds no NetworkServerModeEnabled.</summary>
        public bool IsNetworkServerModeEnabledNull => _Instance.IsNull("NetworkServerModeEnabled");

        /// <summary>Gets NumberOfLogicalProcessors.</summary>
        public uint NumberOfLogicalProcessors => _Instance.Value<uint>("NumberOfLogicalProcessors");

        /// <summary>Gets a value indicating whether WMI holds no NumberOfLogicalProcessors.</summary>
        public bool IsNumberOfLogicalProcessorsNull => _Instance.IsNull("NumberOfLogicalProcessors");

        /// <summary>Gets NumberOfProcessors.</summary>
        public uint NumberOfProcessors => _Instance.Value<uint>("NumberOfProcessors");

        /// <summary>Gets a value indicating whether WMI holds no NumberOfProcessors.</summary>
        public bool IsNumberOfProcessorsNull => _Instance.IsNull("NumberOfProcessors");

        /// <summary>Gets OEMLogoBitmap.</summary>
        public byte[] OEMLogoBitmap => _Instance.Value<byte[]>("OEMLogoBitmap");

        /// <summary>Gets OEMStringArray.</summary>
        public string[] OEMStringArray => _Instance.Value<string[]>("OEMStringArray");

        /// <summary>Gets PartOfDomain.</summary>
        public bool PartOfDomain => _Instance.Value<bool>("PartOfDomain");

        /// <summary>Gets a value indicating whether WMI holds no PartOfDomain.</summary>
        public bool IsPartOfDomainNull => _Instance.IsNull("PartOfDomain");

        /// <summary>Gets PauseAfterReset.</summary>
        public long PauseAfterReset => _Instance.Value<long>("PauseAfterReset");

        /// <summary>Gets a value indicating whether WMI holds no PauseAfterReset.</summary>
        public bool IsPauseAfterResetNull => _Instance.IsNull("PauseAfterReset");

        /// <summary>Gets PCSystemType.</summary>
        public ushort PCSystemType => _Instance.Value<ushort>("PCSystemType");

        /// <summary>Gets a value indicating whether WMI holds no PCSystemType.</summary>
        public bool IsPCSystemTypeNull => _Instance.IsNull("PCSystemType");

        /// <summary>Gets PCSystemTypeEx.</summary>
        public ushort PCSystemTypeEx => _Instance.Value<ushort>("PCSystemTypeEx");

        /// <summary>Gets a value indicating whether WMI holds no PCSystemTypeEx.</summary>
        public bool IsPCSystemTypeExNull => _Instance.IsNull("PCSystemTypeEx");

        /// <summary>Gets PowerManagementSupported.</summary>
        public bool PowerManagementSupported => _Instance.Value<bool>("PowerManagementSupported");

        /// <summary>Gets a value indicating whether WMI holds no PowerManagementSupported.</summary>
        public bool IsPowerManagementSupportedNull => _Instance.IsNull("PowerManagementSupported");

        /// <summary>Gets PowerOnPasswordStatus.</summary>
        public ushort PowerOnPasswordStatus => _Instance.Value<ushort>("PowerOnPasswordStatus");

        /// <summary>Gets a value indicating whether WMI holds no PowerOnPasswordStatus.</summary>
        public bool IsPowerOnPasswordStatusNull => _Instance.IsNull("PowerOnPasswordStatus");

        /// <summary>Gets PowerState.</summary>
        public ushort PowerState => _Instance.Value<ushort>("PowerState");

        /// <summary>Gets a value indicating whether WMI holds no PowerState.</summary>
        public bool IsPowerStateNull => _Instance.IsNull("PowerState");

        /// <summary>Gets PowerSupplyState.</summary>
        public ushort PowerSupplyState => _Instance.Value<ushort>("PowerSupplyState");

        /// <summary>Gets a value indicating whether WMI holds no PowerSupplyState.</summary>
        public bool IsPowerSupplyStateNull => _Instance.IsNull("PowerSupplyState");

        /// <summary>Gets PrimaryOwnerContact.</summary>
        public string PrimaryOwnerContact => _Instance.Value<string>("PrimaryOwnerContact");

        /// <summary>Gets PrimaryOwnerName.</summary>
        public string PrimaryOwnerName => _Instance.Value<string>("PrimaryOwnerName");

        /// <summary>Gets ResetCapability.</summary>
        public ushort ResetCapability => _Instance.Value<ushort>("ResetCapability");

        /// <summary>Gets a value indicating whether WMI holds no ResetCapability.</summary>
        public bool IsResetCapabilityNull => _Instance.IsNull("ResetCapability");

        /// <summary>Gets ResetCount.</summary>
        public short ResetCount => _Instance.Value<short>("ResetCount");

        /// <summary>Gets a value indicating whether WMI holds no ResetCount.</summary>
        public bool IsResetCountNull => _Instance.IsNull("ResetCount");

        /// <summary>Gets ResetLimit.</summary>
        public short ResetLimit => _Instance.Value<short>("ResetLimit");

        /// <summary>Gets a value indicating whether WMI holds no ResetLimit.</summary>
        public bool IsResetLimitNull => _Instance.IsNull("ResetLimit");

        /// <summary>Gets Roles.</summary>
        public string[] Roles => _Instance.Value<string[]>("Roles");

        /// <summary>Gets Status.</summary>
        public string Status => _Instance.Value<string>("Status");

        /// <summary>Gets SupportContactDescription.</summary>
        public string[] SupportContactDescription => _Instance.Value<string[]>("SupportContactDescription");

        /// <summary>Gets SystemFamily.</summary>
        public string SystemFamily => _Instance.Value<string>("SystemFamily");

        /// <summary>Gets SystemSKUNumber.</summary>
        public string SystemSKUNumber => _Instance.Value<string>("SystemSKUNumber");

        /// <summary>Gets SystemStartupDelay.</summary>
        public ushort SystemStartupDelay => _Instance.Value<ushort>("SystemStartupDelay");

        /// <summary>Gets a value indicating whether WMI holds no SystemStartupDelay.</summary>
        public bool IsSystemStartupDelayNull => _Instance.IsNull("SystemStartupDelay");

        /// <summary>Gets SystemStartupOptions.</summary>
        public string[] SystemStartupOptions => _Instance.Value<string[]>("SystemStartupOptions");

        /// <summary>Gets SystemStartupSetting.</summary>
        public byte SystemStartupSetting => _Instance.Value<byte>("SystemStartupSetting");

        /// <summary>Gets a value indicating whether WMI holds no SystemStartupSetting.</summary>
        public bool IsSystemStartupSettingNull => _Instance.IsNull("SystemStartupSetting");

        /// <summary>Gets SystemType.</summary>
        public string SystemType => _Instance.Value<string>("SystemType");

        /// <summary>Gets ThermalState.</summary>
        public ushort ThermalState => _Instance.Value<ushort>("ThermalState");

        /// <summary>Gets a value indicating whether WMI holds no ThermalState.</summary>
        public bool IsThermalStateNull => _Instance.IsNull("ThermalState");

        /// <summary>Gets TotalPhysicalMemory.</summary>
        public ulong TotalPhysicalMemory => _Instance.Value<ulong>("TotalPhysicalMemory");

        /// <summary>Gets a value indicating whether WMI holds no TotalPhysicalMemory.</summary>
        public bool IsTotalPhysicalMemoryNull => _Instance.IsNull("TotalPhysicalMemory");

        /// <summary>Gets UserName.</summary>
        public string UserName => _Instance.Value<string>("UserName");

        /// <summary>Gets WakeUpType.</summary>
        public ushort WakeUpType => _Instance.Value<ushort>("WakeUpType");

        /// <summary>Gets a value indicating whether WMI holds no WakeUpType.</summary>
        public bool IsWakeUpTypeNull => _Instance.IsNull("WakeUpType");

        /// <summary>Gets Workgroup.</summary>
        public string Workgroup => _Instance.Value<string>("Workgroup");

        /// <summary>
        /// Gets all instances of the class.
        /// </summary>
        /// <returns>The instances.</returns>
        public static ComputerSystemCollection GetInstances()
        {
            return new ComputerSystemCollection(ManagementInstance.GetInstances(_Namespace, _ClassName).Select(instance => new ComputerSystem(instance)).ToList());
        }

        /// <summary>
        /// Gets all instances of the class, reading only the selected properties.
        /// </summary>
        /// <param name="selectedProperties">The property names.</param>
        /// <returns>The instances.</returns>
        public static ComputerSystemCollection GetInstances(string[] selectedProperties)
        {
            return new ComputerSystemCollection(ManagementInstance.GetInstances(_Namespace, _ClassName, selectedProperties).Select(instance => new ComputerSystem(instance)).ToList());
        }

        /// <summary>
        /// Gets the power management capabilities.
        /// </summary>
        /// <returns>The capabilities; null when WMI holds none.</returns>
        public PowerManagementCapabilitiesValues[] GetPowerManagementCapabilities()
        {
            return _Instance.Value<PowerManagementCapabilitiesValues[]>("PowerManagementCapabilities");
        }

        /// <summary>
        /// The instances of the class.
        /// </summary>
        public class ComputerSystemCollection : ReadOnlyCollection<ComputerSystem>
        {
            internal ComputerSystemCollection(IList<ComputerSystem> instances)
                : base(instances)
            {
            }
        }
    }
}
