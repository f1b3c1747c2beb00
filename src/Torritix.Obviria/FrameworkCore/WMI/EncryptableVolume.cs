using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Torritix.Obviria.WindowsManagement;

namespace Torritix.Obviria.FrameworkCore.WMI
{
    /// <summary>
    /// The strongly typed wrapper of the WMI class root\CIMV2\Security\MicrosoftVolumeEncryption:Win32_EncryptableVolume.
    /// </summary>
    public class EncryptableVolume
    {
        private const string _ClassName = "Win32_EncryptableVolume";
        private const string _Namespace = @"root\CIMV2\Security\MicrosoftVolumeEncryption";
        private readonly ManagementInstance _Instance;

        private EncryptableVolume(ManagementInstance instance)
        {
            _Instance = instance;
        }

        /// <summary>Gets the WMI class name.</summary>
        public string ManagementClassName => _Instance.ClassName;

        /// <summary>Gets the WMI namespace of the class.</summary>
        public string OriginatingNamespace => _Namespace;

        /// <summary>Gets ConversionStatus.</summary>
        public uint ConversionStatus => _Instance.Value<uint>("ConversionStatus");

        /// <summary>Gets a value indicating whether WMI holds no ConversionStatus.</summary>
        public bool IsConversionStatusNull => _Instance.IsNull("ConversionStatus");

        /// <summary>Gets DeviceID.</summary>
        public string DeviceID => _Instance.Value<string>("DeviceID");

        /// <summary>Gets DriveLetter.</summary>
        public string DriveLetter => _Instance.Value<string>("DriveLetter");

        /// <summary>Gets EncryptionMethod.</summary>
        public uint EncryptionMethod => _Instance.Value<uint>("EncryptionMethod");

        /// <summary>Gets a value indicating whether WMI holds no EncryptionMethod.</summary>
        public bool IsEncryptionMethodNull => _Instance.IsNull("EncryptionMethod");

        /// <summary>Gets IsVolumeInitializedForProtection.</summary>
        public bool IsVolumeInitializedForProtection => _Instance.Value<bool>("IsVolumeInitializedForProtection");

        /// <summary>Gets a value indicating whether WMI holds no IsVolumeInitializedForProtection.</summary>
        public bool IsIsVolumeInitializedForProtectionNull => _Instance.IsNull("IsVolumeInitializedForProtection");

        /// <summary>Gets PersistentVolumeID.</summary>
        public string PersistentVolumeID => _Instance.Value<string>("PersistentVolumeID");

        /// <summary>Gets ProtectionStatus.</summary>
        public uint ProtectionStatus => _Instance.Value<uint>("ProtectionStatus");

        /// <summary>Gets a value indicating whether WMI holds no ProtectionStatus.</summary>
        public bool IsProtectionStatusNull => _Instance.IsNull("ProtectionStatus");

        /// <summary>Gets VolumeType.</summary>
        public VolumeTypeValues VolumeType => _Instance.Value<VolumeTypeValues>("VolumeType");

        /// <summary>Gets a value indicating whether WMI holds no VolumeType.</summary>
        public bool IsVolumeTypeNull => _Instance.IsNull("VolumeType");

        /// <summary>
        /// Gets all instances of the class.
        /// </summary>
        /// <returns>The instances.</returns>
        public static EncryptableVolumeCollection GetInstances()
        {
            return new EncryptableVolumeCollection(ManagementInstance.GetInstances(_Namespace, _ClassName).Select(instance => new EncryptableVolume(instance)).ToList());
        }

        /// <summary>
        /// Gets the protection status of the volume.
        /// </summary>
        /// <param name="protectionStatus">Receives a <see cref="ProtectionStatusValues"/> value.</param>
        /// <returns>A <see cref="BitLockerMethodStatus"/> code.</returns>
        public uint GetProtectionStatus(out uint protectionStatus)
        {
            var outParameters = new Dictionary<string, object>();
            uint result = _Instance.Invoke("GetProtectionStatus", new Dictionary<string, object>(), outParameters);
            protectionStatus = result == BitLockerMethodStatus.Success ? OutValue(outParameters, "ProtectionStatus") : 0;
            return result;
        }

        /// <summary>
        /// Gets the encryption or decryption state of the volume.
        /// </summary>
        /// <param name="precisionFactor">The number of decimal places of the percentages.</param>
        /// <param name="conversionStatus">Receives a <see cref="ConversionStatusValues"/> value.</param>
        /// <param name="encryptionPercentage">Receives the share of the volume that is encrypted.</param>
        /// <param name="encryptionFlags">Receives the encryption flags.</param>
        /// <param name="wipingStatus">Receives the free-space wiping status.</param>
        /// <param name="wipingPercentage">Receives the share of free space wiped.</param>
        /// <returns>A <see cref="BitLockerMethodStatus"/> code.</returns>
        public uint GetConversionStatus(byte precisionFactor, out uint conversionStatus, out uint encryptionPercentage,
            out uint encryptionFlags, out uint wipingStatus, out uint wipingPercentage)
        {
            var outParameters = new Dictionary<string, object>();
            uint result = _Instance.Invoke("GetConversionStatus", new Dictionary<string, object> { { "PrecisionFactor", precisionFactor } }, outParameters);
            bool success = result == BitLockerMethodStatus.Success;
            conversionStatus = success ? OutValue(outParameters, "ConversionStatus") : 0;
            encryptionPercentage = success ? OutValue(outParameters, "EncryptionPercentage") : 0;
            encryptionFlags = success ? OutValue(outParameters, "EncryptionFlags") : 0;
            wipingStatus = success ? OutValue(outParameters, "WipingStatus") : 0;
            wipingPercentage = success ? OutValue(outParameters, "WipingPercentage") : 0;
            return result;
        }

        /// <summary>
        /// Suspends BitLocker protection of the volume (the key is stored in the clear) until the given number of reboots
        /// has passed, after which Windows resumes the protection; 0 suspends it until it is resumed.
        /// </summary>
        /// <param name="disableCount">The number of reboots.</param>
        /// <returns>A <see cref="BitLockerMethodStatus"/> code.</returns>
        public uint DisableKeyProtectors(uint disableCount)
        {
            return _Instance.Invoke("DisableKeyProtectors", new Dictionary<string, object> { { "DisableCount", disableCount } }, new Dictionary<string, object>());
        }

        private static uint OutValue(IDictionary<string, object> outParameters, string name)
        {
            return (uint)ManagementInstance.Convert(outParameters[name], typeof(uint));
        }

        /// <summary>
        /// The protection status of a volume.
        /// </summary>
        public enum ProtectionStatusValues
        {
            Protected = 1,
            Indeterminate = 2
        }

        /// <summary>
        /// The encryption state of a volume.
        /// </summary>
        public enum ConversionStatusValues
        {
            EncryptionInProgress = 2,
            DecryptionInProgress = 3
        }

        /// <summary>
        /// The result codes of the BitLocker methods.
        /// </summary>
        public static class BitLockerMethodStatus
        {
            /// <summary>The method succeeded (S_OK).</summary>
            public const uint Success = 0;

            /// <summary>The volume is locked (FVE_E_LOCKED_VOLUME).</summary>
            public const uint VolumeLocked = 0x80310000;
        }

        /// <summary>
        /// The instances of the class.
        /// </summary>
        public class EncryptableVolumeCollection : ReadOnlyCollection<EncryptableVolume>
        {
            internal EncryptableVolumeCollection(IList<EncryptableVolume> instances)
                : base(instances)
            {
            }
        }
    }
}
