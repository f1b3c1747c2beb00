using System;
using System.Runtime.Serialization;

namespace Torritix.Obviria.WindowsManagement
{
    /// <summary>
    /// The data contract of the WMI class Win32_OperatingSystem: the properties that the WindowsManagement.Principal service copies
    /// from WMI, with an Is...Null flag for each value-type property that WMI may leave empty.
    /// </summary>
    [Serializable]
    [DataContract(Name = "Win32_OperatingSystemModel")]
    public class Win32_OperatingSystemModel
    {
        /// <summary>Gets or sets the WMI class name.</summary>
        [DataMember] public string ManagementClassName { get; set; }

        /// <summary>Gets or sets the WMI namespace the values come from.</summary>
        [DataMember] public string OriginatingNamespace { get; set; }

        /// <summary>Gets or sets Win32_OperatingSystem.BootDevice.</summary>
        [DataMember] public string BootDevice { get; set; }

        /// <summary>Gets or sets Win32_OperatingSystem.BuildNumber.</summary>
        [DataMember] public string BuildNumber { get; set; }

        /// <summary>Gets or sets Win32_OperatingSystem.BuildType.</summary>
        [DataMember] public string BuildType { get; set; }

        /// <summary>Gets or sets Win32_OperatingSystem.Caption.</summary>
        [DataMember] public string Caption { get; set; }

        /// <summary>Gets or sets Win32_OperatingSystem.CodeSet.</summary>
        [DataMember] public string CodeSet { get; set; }

        /// <summary>Gets or sets Win32_OperatingSystem.CountryCode.</summary>
        [DataMember] public string CountryCode { get; set; }

        /// <summary>Gets or sets Win32_OperatingSystem.CreationClassName.</summary>
        [DataMember] public string CreationClassName { get; set; }

        /// <summary>Gets or sets Win32_OperatingSystem.CSCreationClassName.</summary>
        [DataMember] public string CSCreationClassName { get; set; }

        /// <summary>Gets or sets Win32_OperatingSystem.CSDVersion.</summary>
        [DataMember] public string CSDVersion { get; set; }

        /// <summary>Gets or sets Win32_OperatingSystem.CSName.</summary>
        [DataMember] public string CSName { get; set; }

        /// <summary>Gets or sets Win32_OperatingSystem.CurrentTimeZone.</summary>
        [DataMember] public short CurrentTimeZone { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no CurrentTimeZone.</summary>
        [DataMember] public bool IsCurrentTimeZoneNull { get; set; }

        /// <summary>Gets or sets Win32_OperatingSystem.DataExecutionPrevention_32BitApplications.</summary>
        [DataMember] public bool DataExecutionPrevention_32BitApplications { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no DataExecutionPrevention_32BitApplications.</summary>
        [DataMember] public bool IsDataExecutionPrevention_32BitApplicationsNull { get; set; }

        /// <summary>Gets or sets Win32_OperatingSystem.DataExecutionPrevention_Available.</summary>
        [DataMember] public bool DataExecutionPrevention_Available { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no DataExecutionPrevention_Available.</summary>
        [DataMember] public bool IsDataExecutionPrevention_AvailableNull { get; set; }

        /// <summary>Gets or sets Win32_OperatingSystem.DataExecutionPrevention_Drivers.</summary>
        [DataMember] public bool DataExecutionPrevention_Drivers { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no DataExecutionPrevention_Drivers.</summary>
        [DataMember] public bool IsDataExecutionPrevention_DriversNull { get; set; }

        /// <summary>Gets or sets Win32_OperatingSystem.DataExecutionPrevention_SupportPolicy.</summary>
        [DataMember] public DataExecutionPrevention_SupportPolicyValues DataExecutionPrevention_SupportPolicy { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no DataExecutionPrevention_SupportPolicy.</summary>
        [DataMember] public bool IsDataExecutionPrevention_SupportPolicyNull { get; set; }

        /// <summary>Gets or sets Win32_OperatingSystem.Debug.</summary>
        [DataMember] public bool Debug { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no Debug.</summary>
        [DataMember] public bool IsDebugNull { get; set; }

        /// <summary>Gets or sets Win32_OperatingSystem.Description.</summary>
        [DataMember] public string Description { get; set; }

        /// <summary>Gets or sets Win32_OperatingSystem.Distributed.</summary>
        [DataMember] public bool Distributed { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no Distributed.</summary>
        [DataMember] public bool IsDistributedNull { get; set; }

        /// <summary>Gets or sets Win32_OperatingSystem.EncryptionLevel.</summary>
        [DataMember] public EncryptionLevelValues EncryptionLevel { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no EncryptionLevel.</summary>
        [DataMember] public bool IsEncryptionLevelNull { get; set; }

        /// <summary>Gets or sets Win32_OperatingSystem.ForegroundApplicationBoost.</summary>
        [DataMember] public ForegroundApplicationBoostValues ForegroundApplicationBoost { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no ForegroundApplicationBoost.</summary>
        [DataMember] public bool IsForegroundApplicationBoostNull { get; set; }

        /// <summary>Gets or sets Win32_OperatingSystem.FreePhysicalMemory.</summary>
        [DataMember] public ulong FreePhysicalMemory { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no FreePhysicalMemory.</summary>
        [DataMember] public bool IsFreePhysicalMemoryNull { get; set; }

        /// <summary>Gets or sets Win32_OperatingSystem.FreeSpaceInPagingFiles.</summary>
        [DataMember] public ulong FreeSpaceInPagingFiles { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no FreeSpaceInPagingFiles.</summary>
        [DataMember] public bool IsFreeSpaceInPagingFilesNull { get; set; }

        /// <summary>Gets or sets Win32_OperatingSystem.FreeVirtualMemory.</summary>
        [DataMember] public ulong FreeVirtualMemory { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no FreeVirtualMemory.</summary>
        [DataMember] public bool IsFreeVirtualMemoryNull { get; set; }

        /// <summary>Gets or sets Win32_OperatingSystem.InstallDate.</summary>
        [DataMember] public DateTime InstallDate { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no InstallDate.</summary>
        [DataMember] public bool IsInstallDateNull { get; set; }

        /// <summary>Gets or sets Win32_OperatingSystem.LargeSystemCache.</summary>
        [DataMember] public LargeSystemCacheValues LargeSystemCache { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no LargeSystemCache.</summary>
        [DataMember] public bool IsLargeSystemCacheNull { get; set; }

        /// <summary>Gets or sets Win32_OperatingSystem.LastBootUpTime.</summary>
        [DataMember] public DateTime LastBootUpTime { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no LastBootUpTime.</summary>
        [DataMember] public bool IsLastBootUpTimeNull { get; set; }

        /// <summary>Gets or sets Win32_OperatingSystem.LocalDateTime.</summary>
        [DataMember] public DateTime LocalDateTime { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no LocalDateTime.</summary>
        [DataMember] public bool IsLocalDateTimeNull { get; set; }

        /// <summary>Gets or sets Win32_OperatingSystem.Locale.</summary>
        [DataMember] public string Locale { get; set; }

        /// <summary>Gets or sets Win32_OperatingSystem.Manufacturer.</summary>
        [DataMember] public string Manufacturer { get; set; }

        /// <summary>Gets or sets Win32_OperatingSystem.MaxNumberOfProcesses.</summary>
        [DataMember] public uint MaxNumberOfProcesses { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no MaxNumberOfProcesses.</summary>
        [DataMember] public bool IsMaxNumberOfProcessesNull { get; set; }

        /// <summary>Gets or sets Win32_OperatingSystem.MaxProcessMemorySize.</summary>
        [DataMember] public ulong MaxProcessMemorySize { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no MaxProcessMemorySize.</summary>
        [DataMember] public bool IsMaxProcessMemorySizeNull { get; set; }

        /// <summary>Gets or sets Win32_OperatingSystem.MUILanguages.</summary>
        [DataMember] public string[] MUILanguages { get; set; }

        /// <summary>Gets or sets Win32_OperatingSystem.Name.</summary>
        [DataMember] public string Name { get; set; }

        /// <summary>Gets or sets Win32_OperatingSystem.NumberOfLicensedUsers.</summary>
        [DataMember] public uint NumberOfLicensedUsers { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no NumberOfLicensedUsers.</summary>
        [DataMember] public bool IsNumberOfLicensedUsersNull { get; set; }

        /// <summary>Gets or sets Win32_OperatingSystem.NumberOfProcesses.</summary>
        [DataMember] public uint NumberOfProcesses { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no NumberOfProcesses.</summary>
        [DataMember] public bool IsNumberOfProcessesNull { get; set; }

        /// <summary>Gets or sets Win32_OperatingSystem.NumberOfUsers.</summary>
        [DataMember] public uint NumberOfUsers { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no NumberOfUsers.</summary>
        [DataMember] public bool IsNumberOfUsersNull { get; set; }

        /// <summary>Gets or sets Win32_OperatingSystem.OperatingSystemSKU.</summary>
        [DataMember] public uint OperatingSystemSKU { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no OperatingSystemSKU.</summary>
        [DataMember] public bool IsOperatingSystemSKUNull { get; set; }

        /// <summary>Gets or sets Win32_OperatingSystem.Organization.</summary>
        [DataMember] public string Organization { get; set; }

        /// <summary>Gets or sets Win32_OperatingSystem.OSArchitecture.</summary>
        [DataMember] public string OSArchitecture { get; set; }

        /// <summary>Gets or sets Win32_OperatingSystem.OSLanguage.</summary>
        [DataMember] public uint OSLanguage { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no OSLanguage.</summary>
        [DataMember] public bool IsOSLanguageNull { get; set; }

        /// <summary>Gets or sets Win32_OperatingSystem.OSProductSuite.</summary>
        [DataMember] public OSProductSuiteValues OSProductSuite { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no OSProductSuite.</summary>
        [DataMember] public bool IsOSProductSuiteNull { get; set; }

        /// <summary>Gets or sets Win32_OperatingSystem.OSType.</summary>
        [DataMember] public OSTypeValues OSType { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no OSType.</summary>
        [DataMember] public bool IsOSTypeNull { get; set; }

        /// <summary>Gets or sets Win32_OperatingSystem.OtherTypeDescription.</summary>
        [DataMember] public string OtherTypeDescription { get; set; }

        /// <summary>Gets or sets Win32_OperatingSystem.PAEEnabled.</summary>
        [DataMember] public bool PAEEnabled { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no PAEEnabled.</summary>
        [DataMember] public bool IsPAEEnabledNull { get; set; }

        /// <summary>Gets or sets Win32_OperatingSystem.PlusProductID.</summary>
        [DataMember] public string PlusProductID { get; set; }

        /// <summary>Gets or sets Win32_OperatingSystem.PlusVersionNumber.</summary>
        [DataMember] public string PlusVersionNumber { get; set; }

        /// <summary>Gets or sets Win32_OperatingSystem.PortableOperatingSystem.</summary>
        [DataMember] public bool PortableOperatingSystem { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no PortableOperatingSystem.</summary>
        [DataMember] public bool IsPortableOperatingSystemNull { get; set; }

        /// <summary>Gets or sets Win32_OperatingSystem.Primary.</summary>
        [DataMember] public bool Primary { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no Primary.</summary>
        [DataMember] public bool IsPrimaryNull { get; set; }

        /// <summary>Gets or sets Win32_OperatingSystem.ProductType.</summary>
        [DataMember] public ProductTypeValues ProductType { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no ProductType.</summary>
        [DataMember] public bool IsProductTypeNull { get; set; }

        /// <summary>Gets or sets Win32_OperatingSystem.RegisteredUser.</summary>
        [DataMember] public string RegisteredUser { get; set; }

        /// <summary>Gets or sets Win32_OperatingSystem.SerialNumber.</summary>
        [DataMember] public string SerialNumber { get; set; }

        /// <summary>Gets or sets Win32_OperatingSystem.ServicePackMajorVersion.</summary>
        [DataMember] public ushort ServicePackMajorVersion { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no ServicePackMajorVersion.</summary>
        [DataMember] public bool IsServicePackMajorVersionNull { get; set; }

        /// <summary>Gets or sets Win32_OperatingSystem.ServicePackMinorVersion.</summary>
        [DataMember] public ushort ServicePackMinorVersion { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no ServicePackMinorVersion.</summary>
        [DataMember] public bool IsServicePackMinorVersionNull { get; set; }

        /// <summary>Gets or sets Win32_OperatingSystem.SizeStoredInPagingFiles.</summary>
        [DataMember] public ulong SizeStoredInPagingFiles { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no SizeStoredInPagingFiles.</summary>
        [DataMember] public bool IsSizeStoredInPagingFilesNull { get; set; }

        /// <summary>Gets or sets Win32_OperatingSystem.Status.</summary>
        [DataMember] public string Status { get; set; }

        /// <summary>Gets or sets Win32_OperatingSystem.SuiteMask.</summary>
        [DataMember] public SuiteMaskValues SuiteMask { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no SuiteMask.</summary>
        [DataMember] public bool IsSuiteMaskNull { get; set; }

        /// <summary>Gets or sets Win32_OperatingSystem.SystemDevice.</summary>
        [DataMember] public string SystemDevice { get; set; }

        /// <summary>Gets or sets Win32_OperatingSystem.SystemDirectory.</summary>
        [DataMember] public string SystemDirectory { get; set; }

        /// <summary>Gets or sets Win32_OperatingSystem.SystemDrive.</summary>
        [DataMember] public string SystemDrive { get; set; }

        /// <summary>Gets or sets Win32_OperatingSystem.TotalSwapSpaceSize.</summary>
        [DataMember] public ulong TotalSwapSpaceSize { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no TotalSwapSpaceSize.</summary>
        [DataMember] public bool IsTotalSwapSpaceSizeNull { get; set; }

        /// <summary>Gets or sets Win32_OperatingSystem.TotalVirtualMemorySize.</summary>
        [DataMember] public ulong TotalVirtualMemorySize { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no TotalVirtualMemorySize.</summary>
        [DataMember] public bool IsTotalVirtualMemorySizeNull { get; set; }

        /// <summary>Gets or sets Win32_OperatingSystem.TotalVisibleMemorySize.</summary>
        [DataMember] public ulong TotalVisibleMemorySize { get; set; }

        /// <summary>Gets or sets a value indicating whether WMI holds no TotalVisibleMemorySize.</summary>
        [DataMember] public bool IsTotalVisibleMemorySizeNull { get; set; }

        /// <summary>Gets or sets Win32_OperatingSystem.Version.</summary>
        [DataMember] public string Version { get; set; }

        /// <summary>Gets or sets Win32_OperatingSystem.WindowsDirectory.</summary>
        [DataMember] public string WindowsDirectory { get; set; }
    }

    /// <summary>
    /// Gives the WMI values of Win32_OperatingSystem.DataExecutionPrevention_SupportPolicy.
    /// </summary>
    public enum DataExecutionPrevention_SupportPolicyValues
    {
        Off = 0,
        On = 1,
        OptIn = 2,
        OptOut = 3
    }

    /// <summary>
    /// Gives the WMI values of Win32_OperatingSystem.EncryptionLevel.
    /// </summary>
    public enum EncryptionLevelValues
    {
        _40bitEncryption = 0,
        _128bitEncryption = 1,
        _nbitEncryption = 2
    }

    /// <summary>
    /// Gives the WMI values of Win32_OperatingSystem.ForegroundApplicationBoost.
    /// </summary>
    public enum ForegroundApplicationBoostValues
    {
        None = 0,
        Minimum = 1,
        Maximum = 2
    }

    /// <summary>
    /// Gives the WMI values of Win32_OperatingSystem.LargeSystemCache.
    /// </summary>
    public enum LargeSystemCacheValues
    {
        ApplicationsRunFaster = 0,
        SystemPerformanceImproved = 1
    }

    /// <summary>
    /// Gives the WMI values of Win32_OperatingSystem.OSProductSuite.
    /// </summary>
    public enum OSProductSuiteValues
    {
        No_additional_information_available = 0,
        SmallBusinessServer = 1,
        Server2008Enterprise = 2,
        BackOfficeComponents = 4,
        CommunicationsServer = 8,
        TerminalServices = 16,
        SmallBusinessServerRestricted = 32,
        WindowsEmbedded = 64,
        DatacenterEdition = 128,
        TerminalServicesSingleSession = 256,
        HomeEdition = 512,
        WebServerEdition = 1024
    }

    /// <summary>
    /// Gives the WMI values of Win32_OperatingSystem.OSType.
    /// </summary>
    public enum OSTypeValues
    {
        Unknown = 0,
        Other = 1,
        MACOS = 2,
        ATTUNIX = 3,
        DGUX = 4,
        DECNT = 5,
        Digital_Unix = 6,
        OpenVMS = 7,
        HPUX = 8,
        AIX = 9,
        MVS = 10,
        OS400 = 11,
        OS_2 = 12,
        JavaVM = 13,
        MSDOS = 14,
        WIN3x = 15,
        WIN95 = 16,
        WIN98 = 17,
        WINNT = 18,
        WINCE = 19,
        NCR3000 = 20,
        NetWare = 21,
        OSF = 22,
        DC_OS = 23,
        Reliant_UNIX = 24,
        SCO_UnixWare = 25,
        SCO_OpenServer = 26,
        Sequent = 27,
        IRIX = 28,
        Solaris = 29,
        SunOS = 30,
        U6000 = 31,
        ASERIES = 32,
        TandemNSK = 33,
        TandemNT = 34,
        BS2000 = 35,
        LINUX = 36,
        Lynx = 37,
        XENIX = 38,
        VM_ESA = 39,
        Interactive_UNIX = 40,
        BSDUNIX = 41,
        FreeBSD = 42,
        NetBSD = 43,
        GNU_Hurd = 44,
        OS9 = 45,
        MACH_Kernel = 46,
        Inferno = 47,
        QNX = 48,
        EPOC = 49,
        IxWorks = 50,
        VxWorks = 51,
        MiNT = 52,
        BeOS = 53,
        HP_MPE = 54,
        NextStep = 55,
        PalmPilot = 56,
        Rhapsody = 57,
        Windows_2000 = 58,
        Dedicated = 59,
        OS_390 = 60,
        VSE = 61,
        TPF = 62
    }

    /// <summary>
    /// Gives the WMI values of Win32_OperatingSystem.ProductType.
    /// </summary>
    public enum ProductTypeValues
    {
        Unknownproduct = 0,
        WorkStation = 1,
        DomainController = 2,
        Server = 3
    }

    /// <summary>
    /// Gives the WMI values of Win32_OperatingSystem.SuiteMask.
    /// </summary>
    public enum SuiteMaskValues
    {
        Unknownsuitemask = 0,
        SmallBusiness = 1,
        Enterprise = 2,
        BackOffice = 4,
        Communications = 8,
        TerminalServices = 16,
        SmallBusinessRestricted = 32,
        EmbeddedNT = 64,
        DataCenter = 128,
        SingleUser = 256,
        Personal = 512,
        Blade = 1024
    }
}
