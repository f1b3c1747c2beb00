using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Torritix.Obviria.WindowsManagement;

namespace Torritix.Obviria.FrameworkCore.WMI
{
    /// <summary>
    /// The strongly typed wrapper of the WMI class root\CIMV2:Win32_Volume.
    /// </summary>
    public class Volume
    {
        private const string _ClassName = "Win32_Volume";
        private const string _Namespace = @"root\CIMV2";
        private readonly ManagementInstance _Instance;

        private Volume(ManagementInstance instance)
        {
            _Instance = instance;
        }

        /// <summary>Gets the WMI class name.</summary>
        public string ManagementClassName => _Instance.ClassName;

        /// <summary>Gets the WMI namespace of the class.</summary>
        public string OriginatingNamespace => _Namespace;

        /// <summary>Gets Access.</summary>
        public AccessValues Access => _Instance.Value<AccessValues>("Access");

        /// <summary>Gets a value indicating whether WMI holds no Access.</summary>
        public bool IsAccessNull => _Instance.IsNull("Access");

        /// <summary>Gets Automount.</summary>
        public bool Automount => _Instance.Value<bool>("Automount");

        /// <summary>Gets a value indicating whether WMI holds no Automount.</summary>
        public bool IsAutomountNull => _Instance.IsNull("Automount");

        /// <summary>Gets Availability.</summary>
        public AvailabilityValues Availability => _Instance.Value<AvailabilityValues>("Availability");

        /// <summary>Gets a value indicating whether WMI holds no Availability.</summary>
        public bool IsAvailabilityNull => _Instance.IsNull("Availability");

        /// <summary>Gets BlockSize.</summary>
        public ulong BlockSize => _Instance.Value<ulong>("BlockSize");

        /// <summary>Gets a value indicating whether WMI holds no BlockSize.</summary>
        public bool IsBlockSizeNull => _Instance.IsNull("BlockSize");

        /// <summary>Gets BootVolume.</summary>
        public bool BootVolume => _Instance.Value<bool>("BootVolume");

        /// <summary>Gets a value indicating whether WMI holds no BootVolume.</summary>
        public bool IsBootVolumeNull => _Instance.IsNull("BootVolume");

        /// <summary>Gets Capacity.</summary>
        public ulong Capacity => _Instance.Value<ulong>("Capacity");

        /// <summary>Gets a value indicating whether WMI holds no Capacity.</summary>
        public bool IsCapacityNull => _Instance.IsNull("Capacity");

        /// <summary>Gets Caption.</summary>
        public string Caption => _Instance.Value<string>("Caption");

        /// <summary>Gets Compressed.</summary>
        public bool Compressed => _Instance.Value<bool>("Compressed");

        /// <summary>Gets a value indicating whether WMI holds no Compressed.</summary>
        public bool IsCompressedNull => _Instance.IsNull("Compressed");

        /// <summary>Gets ConfigManagerErrorCode.</summary>
        public ConfigManagerErrorCodeValues ConfigManagerErrorCode => _Instance.Value<ConfigManagerErrorCodeValues>("ConfigManagerErrorCode");

        /// <summary>Gets a value indicating whether WMI holds no ConfigManagerErrorCode.</summary>
        public bool IsConfigManagerErrorCodeNull => _Instance.IsNull("ConfigManagerErrorCode");

        /// <summary>Gets ConfigManagerUserConfig.</summary>
        public bool ConfigManagerUserConfig => _Instance.Value<bool>("ConfigManagerUserConfig");

        /// <summary>Gets a value indicating whether WMI holds no ConfigManagerUserConfig.</summary>
        public bool IsConfigManagerUserConfigNull => _Instance.IsNull("ConfigManagerUserConfig");

        /// <summary>Gets CreationClassName.</summary>
        public string CreationClassName => _Instance.Value<string>("CreationClassName");

        /// <summary>Gets Description.</summary>
        public string Description => _Instance.Value<string>("Description");

        /// <summary>Gets DeviceID.</summary>
        public string DeviceID => _Instance.Value<string>("DeviceID");

        /// <summary>Gets DirtyBitSet.</summary>
        public bool DirtyBitSet => _Instance.Value<bool>("DirtyBitSet");

        /// <summary>Gets a value indicating whether WMI holds no DirtyBitSet.</summary>
        public bool IsDirtyBitSetNull => _Instance.IsNull("DirtyBitSet");

        /// <summary>Gets DriveLetter.</summary>
        public string DriveLetter => _Instance.Value<string>("DriveLetter");

        /// <summary>Gets DriveType.</summary>
        public DriveTypeValues DriveType => _Instance.Value<DriveTypeValues>("DriveType");

        /// <summary>Gets a value indicating whether WMI holds no DriveType.</summary>
        public bool IsDriveTypeNull => _Instance.IsNull("DriveType");

        /// <summary>Gets ErrorCleared.</summary>
        public bool ErrorCleared => _Instance.Value<bool>("ErrorCleared");

        /// <summary>Gets a value indicating whether WMI holds no ErrorCleared.</summary>
        public bool IsErrorClearedNull => _Instance.IsNull("ErrorCleared");

        /// <summary>Gets ErrorDescription.</summary>
        public string ErrorDescription => _Instance.Value<string>("ErrorDescription");

        /// <summary>Gets ErrorMethodology.</summary>
        public string ErrorMethodology => _Instance.Value<string>("ErrorMethodology");

        /// <summary>Gets FileSystem.</summary>
        public string FileSystem => _Instance.Value<string>("FileSystem");

        /// <summary>Gets FreeSpace.</summary>
        public ulong FreeSpace => _Instance.Value<ulong>("FreeSpace");

        /// <summary>Gets a value indicating whether WMI holds no FreeSpace.</summary>
        public bool IsFreeSpaceNull => _Instance.IsNull("FreeSpace");

        /// <summary>Gets IndexingEnabled.</summary>
        public bool IndexingEnabled => _Instance.Value<bool>("IndexingEnabled");

        /// <summary>Gets a value indicating whether WMI holds no IndexingEnabled.</summary>
        public bool IsIndexingEnabledNull => _Instance.IsNull("IndexingEnabled");

        /// <summary>Gets InstallDate.</summary>
        public DateTime InstallDate => _Instance.Value<DateTime>("InstallDate");

        /// <summary>Gets a value indicating whether WMI holds no InstallDate.</summary>
        public bool IsInstallDateNull => _Instance.IsNull("InstallDate");

        /// <summary>Gets Label.</summary>
        public string Label => _Instance.Value<string>("Label");

        /// <summary>Gets LastErrorCode.</summary>
        public uint LastErrorCode => _Instance.Value<uint>("LastErrorCode");

        /// <summary>Gets a value indicating whether WMI holds no LastErrorCode.</summary>
        public bool IsLastErrorCodeNull => _Instance.IsNull("LastErrorCode");

        /// <summary>Gets MaximumFileNameLength.</summary>
        public uint MaximumFileNameLength => _Instance.Value<uint>("MaximumFileNameLength");

        /// <summary>Gets a value indicating whether WMI holds no MaximumFileNameLength.</summary>
        public bool IsMaximumFileNameLengthNull => _Instance.IsNull("MaximumFileNameLength");

        /// <summary>Gets Name.</summary>
        public string Name => _Instance.Value<string>("Name");

        /// <summary>Gets NumberOfBlocks.</summary>
        public ulong NumberOfBlocks => _Instance.Value<ulong>("NumberOfBlocks");

        /// <summary>Gets a value indicating whether WMI holds no NumberOfBlocks.</summary>
        public bool IsNumberOfBlocksNull => _Instance.IsNull("NumberOfBlocks");

        /// <summary>Gets PageFilePresent.</summary>
        public bool PageFilePresent => _Instance.Value<bool>("PageFilePresent");

        /// <summary>Gets a value indicating whether WMI holds no PageFilePresent.</summary>
        public bool IsPageFilePresentNull => _Instance.IsNull("PageFilePresent");

        /// <summary>Gets PNPDeviceID.</summary>
        public string PNPDeviceID => _Instance.Value<string>("PNPDeviceID");

        /// <summary>Gets PowerManagementCapabilities.</summary>
        public PowerManagementCapabilitiesValues[] PowerManagementCapabilities => _Instance.Value<PowerManagementCapabilitiesValues[]>("PowerManagementCapabilities");

        /// <summary>Gets PowerManagementSupported.</summary>
        public bool PowerManagementSupported => _Instance.Value<bool>("PowerManagementSupported");

        /// <summary>Gets a value indicating whether WMI holds no PowerManagementSupported.</summary>
        public bool IsPowerManagementSupportedNull => _Instance.IsNull("PowerManagementSupported");

        /// <summary>Gets Purpose.</summary>
        public string Purpose => _Instance.Value<string>("Purpose");

        /// <summary>Gets QuotasEnabled.</summary>
        public bool QuotasEnabled => _Instance.Value<bool>("QuotasEnabled");

        /// <summary>Gets a value indicating whether WMI holds no QuotasEnabled.</summary>
        public bool IsQuotasEnabledNull => _Instance.IsNull("QuotasEnabled");

        /// <summary>Gets QuotasIncomplete.</summary>
        public bool QuotasIncomplete => _Instance.Value<bool>("QuotasIncomplete");

        /// <summary>Gets a value indicating whether WMI holds no QuotasIncomplete.</summary>
        public bool IsQuotasIncompleteNull => _Instance.IsNull("QuotasIncomplete");

        /// <summary>Gets QuotasRebuilding.</summary>
        public bool QuotasRebuilding => _Instance.Value<bool>("QuotasRebuilding");

        /// <summary>Gets a value indicating whether WMI holds no QuotasRebuilding.</summary>
        public bool IsQuotasRebuildingNull => _Instance.IsNull("QuotasRebuilding");

        /// <summary>Gets SerialNumber.</summary>
        public uint SerialNumber => _Instance.Value<uint>("SerialNumber");

        /// <summary>Gets a value indicating whether WMI holds no SerialNumber.</summary>
        public bool IsSerialNumberNull => _Instance.IsNull("SerialNumber");

        /// <summary>Gets Status.</summary>
        public string Status => _Instance.Value<string>("Status");

        /// <summary>Gets StatusInfo.</summary>
        public StatusInfoValues StatusInfo => _Instance.Value<StatusInfoValues>("StatusInfo");

        /// <summary>Gets a value indicating whether WMI holds no StatusInfo.</summary>
        public bool IsStatusInfoNull => _Instance.IsNull("StatusInfo");

        /// <summary>Gets SupportsDiskQuotas.</summary>
        public bool SupportsDiskQuotas => _Instance.Value<bool>("SupportsDiskQuotas");

        /// <summary>Gets a value indicating whether WMI holds no SupportsDiskQuotas.</summary>
        public bool IsSupportsDiskQuotasNull => _Instance.IsNull("SupportsDiskQuotas");

        /// <summary>Gets SupportsFileBasedCompression.</summary>
        public bool SupportsFileBasedCompression => _Instance.Value<bool>("SupportsFileBasedCompression");

        /// <summary>Gets a value indicating whether WMI holds no SupportsFileBasedCompression.</summary>
        public bool IsSupportsFileBasedCompressionNull => _Instance.IsNull("SupportsFileBasedCompression");

        /// <summary>Gets SystemCreationClassName.</summary>
        public string SystemCreationClassName => _Instance.Value<string>("SystemCreationClassName");

        /// <summary>Gets SystemName.</summary>
        public string SystemName => _Instance.Value<string>("SystemName");

        /// <summary>Gets SystemVolume.</summary>
        public bool SystemVolume => _Instance.Value<bool>("SystemVolume");

        /// <summary>Gets a value indicating whether WMI holds no SystemVolume.</summary>
        public bool IsSystemVolumeNull => _Instance.IsNull("SystemVolume");

        /// <summary>
        /// Gets all instances of the class.
        /// </summary>
        /// <returns>The instances.</returns>
        public static VolumeCollection GetInstances()
        {
            return new VolumeCollection(ManagementInstance.GetInstances(_Namespace, _ClassName).Select(instance => new Volume(instance)).ToList());
        }

        /// <summary>
        /// The instances of the class.
        /// </summary>
        public class VolumeCollection : ReadOnlyCollection<Volume>
        {
            internal VolumeCollection(IList<Volume> instances)
                : base(instances)
            {
            }
        }
    }
}
