using System.Collections.Generic;
using System.Linq;
using Torritix.App.Core.ServiceAccessor;
using Torritix.Obviria.FrameworkCore.WMI;
using Torritix.Obviria.Logger;
using Torritix.Obviria.WindowsManagement;

namespace Torritix.App.Core.Utilities
{
    /// <summary>
    /// The BitLocker state of the operating system volumes, asked of the WindowsManagement service
    /// (<see cref="ServiceAccessor.WindowsManagement"/>).
    /// </summary>
    public static class BitLocker
    {
        /// <summary>
        /// Singleton logger.
        /// </summary>
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(BitLocker));

        /// <summary>
        /// Determines whether BitLocker is enabled on at least one operating system (boot) volume: its protection
        /// status is protected or indeterminate.
        /// </summary>
        /// <returns>True when BitLocker protects an operating system volume.</returns>
        public static bool IsBitLockerEnabled()
        {
            var enabledVolumes = GetOSEncryptableVolumes()
                .Where(volume => volume.ProtectionStatus == (uint)EncryptableVolume.ProtectionStatusValues.Protected ||
                                 volume.ProtectionStatus == (uint)EncryptableVolume.ProtectionStatusValues.Indeterminate)
                .ToList();

            _Logger.Info(enabledVolumes.Any()
                ? $"BitLocker is enabled on at least [{enabledVolumes.Count}] OS volume(s)"
                : "BitLocker is not enabled on any OS volume");
            return enabledVolumes.Any();
        }

        /// <summary>
        /// Determines whether BitLocker is encrypting or decrypting an operating system (boot) volume.
        /// </summary>
        /// <returns>True when an encryption or decryption of an operating system volume is in progress.</returns>
        public static bool IsBitLockerOperationInProgress()
        {
            bool inProgress = false;
            foreach (var volume in GetOSEncryptableVolumes())
            {
                if (volume.ConversionStatus == (uint)EncryptableVolume.ConversionStatusValues.EncryptionInProgress ||
                    volume.ConversionStatus == (uint)EncryptableVolume.ConversionStatusValues.DecryptionInProgress)
                {
                    _Logger.Info($"BitLocker activity is detected for [{(string.IsNullOrEmpty(volume.DriveLetter) ? volume.DeviceID : volume.DriveLetter)}]");
                    inProgress = true;
                }
            }

            return inProgress;
        }

        /// <summary>
        /// The encryptable volumes that are boot volumes.
        /// </summary>
        private static IEnumerable<Win32_EncryptableVolumeModel> GetOSEncryptableVolumes()
        {
            var osVolumes = ServiceAccessor.WindowsManagement.GetVolumes().Where(volume => volume.BootVolume);
            return ServiceAccessor.WindowsManagement.GetEncryptableVolumes()
                .Join(osVolumes,
                      encryptableVolume => encryptableVolume.DeviceID,
                      osVolume => osVolume.DeviceID,
                      (encryptableVolume, osVolume) => encryptableVolume);
        }
    }
}
