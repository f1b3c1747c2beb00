using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Torritix.Obviria.WindowsManagement;

namespace Torritix.Obviria.FrameworkCore.WMI
{
    /// <summary>
    /// The strongly typed wrapper of the WMI class root\CIMV2:Win32_OperatingSystem.
    /// </summary>
    public class OperatingSystem
    {
        private const string _ClassName = "Win32_OperatingSystem";
        private const string _Namespace = @"root\CIMV2";
        private readonly ManagementInstance _Instance;

        private OperatingSystem(ManagementInstance instance)
        {
            _Instance = instance;
        }

        /// <summary>Gets the WMI class name.</summary>
        public string ManagementClassName => _Instance.ClassName;

        /// <summary>Gets the WMI namespace of the class.</summary>
        public string OriginatingNamespace => _Namespace;

        /// <summary>Gets BootDevice.</summary>
        public string BootDevice => _Instance.Value<string>("BootDevice");

        /// <summary>Gets BuildNumber.</summary>
        public string BuildNumber => _Instance.Value<string>("BuildNumber");

        /// <summary>Gets BuildType.</summary>
        public string BuildType => _Instance.Value<string>("BuildType");

        /// <summary>Gets Caption.</summary>
        public string Caption => _Instance.Value<string>("Caption");

        /// <summary>Gets CodeSet.</summary>
        public string CodeSet => _Instance.Value<string>("CodeSet");

        /// <summary>Gets CountryCode.</summary>
        public string CountryCode => _Instance.Value<string>("CountryCode");

        /// <summary>Gets CreationClassName.</summary>
        public string CreationClassName => _Instance.Value<string>("CreationClassName");

        /// <summary>Gets CSCreationClassName.</summary>
        public string CSCreationClassName => _Instance.Value<string>("CSCreationClassName");

        /// <summary>Gets CSDVersion.</summary>
        public string CSDVersion => _Instance.Value<string>("CSDVersion");

        /// <summary>Gets CSName.</summary>
        public string CSName => _Instance.Value<string>("CSName");

        /// <summary>Gets CurrentTimeZone.</summary>
        public short CurrentTimeZone => _Instance.Value<short>("CurrentTimeZone");

        /// <summary>Gets a value indicating whether WMI holds no CurrentTimeZone.</summary>
        public bool IsCurrentTimeZoneNull => _Instance.IsNull("CurrentTimeZone");

        /// <summary>Gets DataExecutionPrevention_32BitApplications.</summary>
        public bool DataExecutionPrevention_32BitApplications => _Instance.Value<bool>("DataExecutionPrevention_32BitApplications");

        /// <summary>Gets a value indicating whether WMI holds no DataExecutionPrevention_32BitApplications.</summary>
        public bool IsDataExecutionPrevention_32BitApplicationsNull => _Instance.IsNull("DataExecutionPrevention_32BitApplications");

        /// <summary>Gets DataExecutionPrevention_Available.</summary>
        public bool DataExecutionPrevention_Available => _Instance.Value<bool>("DataExecutionPrevention_Available");

        /// <summary>Gets a value indicating whether WMI holds no DataExecutionPrevention_Available.</summary>
        public bool IsDataExecutionPrevention_AvailableNull => _Instance.IsNull("DataExecutionPrevention_Available");

        /// <summary>Gets DataExecutionPrevention_Drivers.</summary>
        public bool DataExecutionPrevention_Drivers => _Instance.Value<bool>("DataExecutionPrevention_Drivers");

        /// <summary>Gets a value indicating whether WMI holds no DataExecutionPrevention_Drivers.</summary>
        public bool IsDataExecutionPrevention_DriversNull => _Instance.IsNull("DataExecutionPrevention_Drivers");

        /// <summary>Gets DataExecutionPrevention_SupportPolicy.</summary>
        public DataExecutionPrevention_SupportPolicyValues DataExecutionPrevention_SupportPolicy => _Instance.Value<DataExecutionPrevention_SupportPolicyValues>("DataExecutionPrevention_SupportPolicy");

        /// <summary>Gets a value indicating whether WMI holds no DataExecutionPrevention_SupportPolicy.</summary>
        public bool IsDataExecutionPrevention_SupportPolicyNull => _Instance.IsNull("DataExecutionPrevention_SupportPolicy");

        /// <summary>Gets Debug.</summary>
        public bool Debug => _Instance.Value<bool>("Debug");

        /// <summary>Gets a value indicating whether WMI holds no Debug.</summary>
        public bool IsDebugNull => _Instance.IsNull("Debug");

        /// <summary>Gets Description.</summary>
        public string Description => _Instance.Value<string>("Description");

        /// <summary>Gets Distributed.</summary>
        public bool Distributed => _Instance.Value<bool>("Distributed");

        /// <summary>Gets a value indicating whether WMI holds no Distributed.</summary>
        public bool IsDistributedNull => _Instance.IsNull("Distributed");

        /// <summary>Gets EncryptionLevel.</summary>
        public EncryptionLevelValues EncryptionLevel => _Instance.Value<EncryptionLevelValues>("EncryptionLevel");

        /// <summary>Gets a value indicating whether WMI holds no EncryptionLevel.</summary>
        public bool IsEncryptionLevelNull => _Instance.IsNull("EncryptionLevel");

        /// <summary>Gets ForegroundApplicationBoost.</summary>
        public ForegroundApplicationBoostValues ForegroundApplicationBoost => _Instance.Value<ForegroundApplicationBoostValues>("ForegroundApplicationBoost");

        /// <summary>Gets a value indicating whether WMI holds no ForegroundApplicationBoost.</summary>
        public bool IsForegroundApplicationBoostNull => _Instance.IsNull("ForegroundApplicationBoost");

        /// <summary>Gets FreePhysicalMemory.</summary>
        public ulong FreePhysicalMemory => _Instance.Value<ulong>("FreePhysicalMemory");

        /// <summary>Gets a value indicating whether WMI holds no FreePhysicalMemory.</summary>
        public bool IsFreePhysicalMemoryNull => _Instance.IsNull("FreePhysicalMemory");

        /// <summary>Gets FreeSpaceInPagingFiles.</summary>
        public ulong FreeSpaceInPagingFiles => _Instance.Value<ulong>("FreeSpaceInPagingFiles");

        /// <summary>Gets a value indicating whether WMI holds no FreeSpaceInPagingFiles.</summary>
        public bool IsFreeSpaceInPagingFilesNull => _Instance.IsNull("FreeSpaceInPagingFiles");

        /// <summary>Gets FreeVirtualMemory.</summary>
        public ulong FreeVirtualMemory => _Instance.Value<ulong>("FreeVirtualMemory");

        /// <summary>Gets a value indicating whether WMI holds no FreeVirtualMemory.</summary>
        public bool IsFreeVirtualMemoryNull => _Instance.IsNull("FreeVirtualMemory");

        /// <summary>Gets InstallDate.</summary>
        public DateTime InstallDate => _Instance.Value<DateTime>("InstallDate");

        /// <summary>Gets a value indicating whether WMI holds no InstallDate.</summary>
        public bool IsInstallDateNull => _Instance.IsNull("InstallDate");

        /// <summary>Gets LargeSystemCache.</summary>
        public LargeSystemCacheValues LargeSystemCache => _Instance.Value<LargeSystemCacheValues>("LargeSystemCache");

        /// <summary>Gets a value indicating whether WMI holds no LargeSystemCache.</summary>
        public bool IsLargeSystemCacheNull => _Instance.IsNull("LargeSystemCache");

        /// <summary>Gets LastBootUpTime.</summary>
        public DateTime LastBootUpTime => _Instance.Value<DateTime>("LastBootUpTime");

        /// <summary>Gets a value indicating whether WMI holds no LastBootUpTime.</summary>
        public bool IsLastBootUpTimeNull => _Instance.IsNull("LastBootUpTime");

        /// <summary>Gets LocalDateTime.</summary>
        public DateTime LocalDateTime => _Instance.Value<DateTime>("LocalDateTime");

        /// <summary>Gets a value indicating whether WMI holds no LocalDateTime.</summary>
        public bool IsLocalDateTimeNull => _Instance.IsNull("LocalDateTime");

        /// <summary>Gets Locale.</summary>
        public string Locale => _Instance.Value<string>("Locale");

        /// <summary>Gets Manufacturer.</summary>
        public string Manufacturer => _Instance.Value<string>("Manufacturer");

        /// <summary>Gets MaxNumberOfProcesses.</summary>
        public uint MaxNumberOfProcesses => _Instance.Value<uint>("MaxNumberOfProcesses");

        /// <summary>Gets a value indicating whether WMI holds no MaxNumberOfProcesses.</summary>
        public bool IsMaxNumberOfProcessesNull => _Instance.IsNull("MaxNumberOfProcesses");

        /// <summary>Gets MaxProcessMemorySize.</summary>
        public ulong MaxProcessMemorySize => _Instance.Value<ulong>("MaxProcessMemorySize");

        /// <summary>Gets a value indicating whether WMI holds no MaxProcessMemorySize.</summary>
        public bool IsMaxProcessMemorySizeNull => _Instance.IsNull("MaxProcessMemorySize");

        /// <summary>Gets MUILanguages.</summary>
        public string[] MUILanguages => _Instance.Value<string[]>("MUILanguages");

        /// <summary>Gets Name.</summary>
        public string Name => _Instance.Value<string>("Name");

        /// <summary>Gets NumberOfLicensedUsers.</summary>
        public uint NumberOfLicensedUsers => _Instance.Value<uint>("NumberOfLicensedUsers");

        /// <summary>Gets a value indicating whether WMI holds no NumberOfLicensedUsers.</summary>
        public bool IsNumberOfLicensedUsersNull => _Instance.IsNull("NumberOfLicensedUsers");

        /// <summary>Gets NumberOfProcesses.</summary>
        public uint NumberOfProcesses => _Instance.Value<uint>("NumberOfProcesses");

        /// <summary>Gets a value indicating whether WMI holds no NumberOfProcesses.</summary>
        public bool IsNumberOfProcessesNull => _Instance.IsNull("NumberOfProcesses");

        /// <summary>Gets NumberOfUsers.</summary>
        public uint NumberOfUsers => _Instance.Value<uint>("NumberOfUsers");

        /// <summary>Gets a value indicating whether WMI holds no NumberOfUsers.</summary>
        public bool IsNumberOfUsersNull => _Instance.IsNull("NumberOfUsers");

        /// <summary>Gets OperatingSystemSKU.</summary>
        public uint OperatingSystemSKU => _Instance.Value<uint>("OperatingSystemSKU");

        /// <summary>Gets a value indicating whether WMI holds no OperatingSystemSKU.</summary>
        public bool IsOperatingSystemSKUNull => _Instance.IsNull("OperatingSystemSKU");

        /// <summary>Gets Organization.</summary>
        public string Organization => _Instance.Value<string>("Organization");

        /// <summary>Gets OSArchitecture.</summary>
        public string OSArchitecture => _Instance.Value<string>("OSArchitecture");

        /// <summary>Gets OSLanguage.</summary>
        public uint OSLanguage => _Instance.Value<uint>("OSLanguage");

        /// <summary>Gets a value indicating whether WMI holds no OSLanguage.</summary>
        public bool IsOSLanguageNull => _Instance.IsNull("OSLanguage");

        /// <summary>Gets OSProductSuite.</summary>
        public OSProductSuiteValues OSProductSuite => _Instance.Value<OSProductSuiteValues>("OSProductSuite");

        /// <summary>Gets a value indicating whether WMI holds no OSProductSuite.</summary>
        public bool IsOSProductSuiteNull => _Instance.IsNull("OSProductSuite");

        /// <summary>Gets OSType.</summary>
        public OSTypeValues OSType => _Instance.Value<OSTypeValues>("OSType");

        /// <summary>Gets a value indicating whether WMI holds no OSType.</summary>
        public bool IsOSTypeNull => _Instance.IsNull("OSType");

        /// <summary>Gets OtherTypeDescription.</summary>
        public string OtherTypeDescription => _Instance.Value<string>("OtherTypeDescription");

        /// <summary>Gets PAEEnabled.</summary>
        public bool PAEEnabled => _Instance.Value<bool>("PAEEnabled");

        /// <summary>Gets a value indicating whether WMI holds no PAEEnabled.</summary>
        public bool IsPAEEnabledNull => _Instance.IsNull("PAEEnabled");

        /// <summary>Gets PlusProductID.</summary>
        public string PlusProductID => _Instance.Value<string>("PlusProductID");

        /// <summary>Gets PlusVersionNumber.</summary>
        public string PlusVersionNumber => _Instance.Value<string>("PlusVersionNumber");

        /// <summary>Gets PortableOperatingSystem.</summary>
        public bool PortableOperatingSystem => _Instance.Value<bool>("PortableOperatingSystem");

        /// <summary>Gets a value indicating whether WMI holds no PortableOperatingSystem.</summary>
        public bool IsPortableOperatingSystemNull => _Instance.IsNull("PortableOperatingSystem");

        /// <summary>Gets Primary.</summary>
        public bool Primary => _Instance.Value<bool>("Primary");

        /// <summary>Gets a value indicating whether WMI holds no Primary.</summary>
        public bool IsPrimaryNull => _Instance.IsNull("Primary");

        /// <summary>Gets ProductType.</summary>
        public ProductTypeValues ProductType => _Instance.Value<ProductTypeValues>("ProductType");

        /// <summary>Gets a value indicating whether WMI holds no ProductType.</summary>
        public bool IsProductTypeNull => _Instance.IsNull("ProductType");

        /// <summary>Gets RegisteredUser.</summary>
        public string RegisteredUser => _Instance.Value<string>("RegisteredUser");

        /// <summary>Gets SerialNumber.</summary>
        public string SerialNumber => _Instance.Value<string>("SerialNumber");

        /// <summary>Gets ServicePackMajorVersion.</summary>
        public ushort ServicePackMajorVersion => _Instance.Value<ushort>("ServicePackMajorVersion");

        /// <summary>Gets a value indicating whether WMI holds no ServicePackMajorVersion.</summary>
        public bool IsServicePackMajorVersionNull => _Instance.IsNull("ServicePackMajorVersion");

        /// <summary>Gets ServicePackMinorVersion.</summary>
        public ushort ServicePackMinorVersion => _Instance.Value<ushort>("ServicePackMinorVersion");

        /// <summary>Gets a value indicating whether WMI holds no ServicePackMinorVersion.</summary>
        public bool IsServicePackMinorVersionNull => _Instance.IsNull("ServicePackMinorVersion");

        /// <summary>Gets SizeStoredInPagingFiles.</summary>
        public ulong SizeStoredInPagingFiles => _Instance.Value<ulong>("SizeStoredInPagingFiles");

        /// <summary>Gets a value indicating whether WMI holds no SizeStoredInPagingFiles.</summary>
        public bool IsSizeStoredInPagingFilesNull => _Instance.IsNull("SizeStoredInPagingFiles");

        /// <summary>Gets Status.</summary>
        public string Status => _Instance.Value<string>("Status");

        /// <summary>Gets SuiteMask.</summary>
        public SuiteMaskValues SuiteMask => _Instance.Value<SuiteMaskValues>("SuiteMask");

        /// <summary>Gets a value indicating whether WMI holds no SuiteMask.</summary>
        public bool IsSuiteMaskNull => _Instance.IsNull("SuiteMask");

        /// <summary>Gets SystemDevice.</summary>
        public string SystemDevice => _Instance.Value<string>("SystemDevice");

        /// <summary>Gets SystemDirectory.</summary>
        public string SystemDirectory => _Instance.Value<string>("SystemDirectory");

        /// <summary>Gets SystemDrive.</summary>
        public string SystemDrive => _Instance.Value<string>("SystemDrive");

        /// <summary>Gets TotalSwapSpaceSize.</summary>
        public ulong TotalSwapSpaceSize => _Instance.Value<ulong>("TotalSwapSpaceSize");

        /// <summary>Gets a value indicating whether WMI holds no TotalSwapSpaceSize.</summary>
        public bool IsTotalSwapSpaceSizeNull => _Instance.IsNull("TotalSwapSpaceSize");

        /// <summary>Gets TotalVirtualMemorySize.</summary>
        public ulong TotalVirtualMemorySize => _Instance.Value<ulong>("TotalVirtualMemorySize");

        /// <summary>Gets a value indicating whether WMI holds no TotalVirtualMemorySize.</summary>
        public bool IsTotalVirtualMemorySizeNull => _Instance.IsNull("TotalVirtualMemorySize");

        /// <summary>Gets TotalVisibleMemorySize.</summary>
        public ulong TotalVisibleMemorySize => _Instance.Value<ulong>("TotalVisibleMemorySize");

        /// <summary>Gets a value indicating whether WMI holds no TotalVisibleMemorySize.</summary>
        public bool IsTotalVisibleMemorySizeNull => _Instance.IsNull("TotalVisibleMemorySize");

        /// <summary>Gets Version.</summary>
        public string Version => _Instance.Value<string>("Version");

        /// <summary>Gets WindowsDirectory.</summary>
        public string WindowsDirectory => _Instance.Value<string>("WindowsDirectory");

        /// <summary>
        /// Gets all instances of the class.
        /// </summary>
        /// <returns>The instances.</returns>
        public static OperatingSystemCollection GetInstances()
        {
            return new OperatingSystemCollection(ManagementInstance.GetInstances(_Namespace, _ClassName).Select(instance => new OperatingSystem(instance)).ToList());
        }

        /// <summary>
        /// Restarts the computer (on the stand-in machine: records a reboot).
        /// </summary>
        /// <returns>The WMI result code (0: success).</returns>
        public uint Reboot()
        {
            return _Instance.Invoke("Reboot", new Dictionary<string, object>(), new Dictionary<string, object>());
        }

        /// <summary>
        /// The instances of the class.
        /// </summary>
        public class OperatingSystemCollection : ReadOnlyCollection<OperatingSystem>
        {
            internal OperatingSystemCollection(IList<OperatingSystem> instances)
                : base(instances)
            {
            }
        }
    }
}
