/*
 * Queries and adjusts the local machine for update work: it creates a System Restore point,
 * reports the system model and whether mains power is connected, inspects and suspends BitLocker
 * on boot volumes, and checks TPM state. Restore point creation first checks the enabled flag in
 * the registry. It then forces the creation-frequency value to zero, sends a begin and end restore
 * event pair, and puts the frequency back. The BitLocker methods share one pattern: list boot
 * volumes through WMI, join them to encryptable volumes by DeviceID, and examine each match. Model
 * lookups read a ComputerSystem instance loaded once per process, which SetClassForTest can clear.
 */
using Torritix.Obviria.Logger;
using System;
using System.Linq;
using RestorePointType = Torritix.Obviria.FrameworkCore.WMI.SystemRestore.SystemRestorePointType;
using RestoreEventType = Torritix.Obviria.FrameworkCore.WMI.SystemRestore.SystemRestoreEventType;
using System.Text.RegularExpressions;
using Torritix.Obviria.FrameworkCore.WMI;
using Torritix.Obviria.FrameworkCore.Storage;
using RegistryValueKind = Microsoft.Win32.RegistryValueKind;
using System.Collections.Generic;
using Torritix.Obviria.Interop;

namespace Torritix.Obviria.Update.Operations.Domain
{
    class LocalSystem
    {
        static readonly ILog _Logger = LogManager.GetLogger(typeof(LocalSystem));
        /// <summary>
        /// Evaluated once when the class is first used. Single() throws unless exactly one
        /// ComputerSystem instance comes back, and that makes the type fail to initialize. The
        /// field becomes null only through SetClassForTest.
        /// </summary>
        private static ComputerSystem _System = ComputerSystem.GetInstances().Cast<ComputerSystem>().Single();
        /// <summary>
        /// The hive, key and value name are joined into one string. The same path is read,
        /// overwritten, written back or deleted by the three restore-frequency helpers.
        /// </summary>
        private const string _SystemRestoreFrequencyValuePath = "HKLM\\Software\\Microsoft\\Windows NT\\CurrentVersion\\SystemRestore\\SystemRestorePointCreationFrequency";
        /// <summary>
        /// The value read here is RPSessionInterval. IsSystemRestoreEnabled treats a stored 1 as
        /// enabled.
        /// </summary>
        private const string _SystemRestoreEnabledValuePath = "HKLM\\SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\SystemRestore\\RPSessionInterval";
        /// <summary>
        /// Set only by SetClassForTest. It matters only while _System is null, where it chooses
        /// which fallback model string GetModel returns.
        /// </summary>
        private static bool _isServer = false;

        /// <summary>
        /// The CreateSystemRestore method creates a system restore point.
        /// </summary>
        /// <param name="restorePointName">A descriptive name for the restore point
        /// specified as a string</param>
        /// <returns>
        /// True if succeeded, otherwise false.
        /// </returns>
        public static bool CreateSystemRestore(string restorePointName)
        {
            bool isSaved = false;

            try
            {
                // Check if SR is actually enabled
                if (!IsSystemRestoreEnabled())
                {
                    _Logger.Info("System Restore is disabled");
                    return isSaved;
                }

                // Whether the frequency value existed before decides how it is put back later. If
                // it existed, its old number is written back. If not, it is deleted rather than
                // left at zero.
                bool hasSysRestoreValue = Registry.GetValue(_SystemRestoreFrequencyValuePath, null) != null;
                // Save the current restore point frequency and set it to zero.
                int oldRestoreFrequency = SaveCurrentRestoreFrequency(hasSysRestoreValue);

                // The begin event has to succeed before the matching end event is sent. Both use
                // the same name and point type, so together they form one restore point.
                isSaved = SystemRestore.CreateRestorePoint(restorePointName,
                            RestoreEventType.BEGIN_SYSTEM_CHANGE,
                            RestorePointType.DEVICE_DRIVER_INSTALL);
                if (!isSaved)
                {
                    return isSaved;
                }

                isSaved = SystemRestore.CreateRestorePoint(restorePointName,
                                             RestoreEventType.END_SYSTEM_CHANGE,
                                             RestorePointType.DEVICE_DRIVER_INSTALL);
                if (!isSaved)
                {
                    return isSaved;
                }

                // Reached only when both the begin and end calls returned true.
                RestoreCurrentRestoreFrequency(hasSysRestoreValue, oldRestoreFrequency);

            }
            catch (Exception e)
            {
                // Any exception is logged and reported as false, including one from a registry
                // read, a cast or a WMI call.
                _Logger.Error(e.ToString(), e);
                isSaved = false;
            }
            return isSaved;

        }

        /// <summary>
        /// SaveCurrentRestoreFrequency
        /// </summary>
        private static int SaveCurrentRestoreFrequency(bool hasRestoreFrequencyValue)
        {
            // Stays 0 when no value existed. In that case RestoreCurrentRestoreFrequency deletes
            // the value and never writes this number.
            int previoueFREQvalue = 0;
            if (hasRestoreFrequencyValue)
            {
                // The cast expects the stored value to come back as an int. Any other type throws,
                // and CreateSystemRestore's catch turns that into a false result.
                previoueFREQvalue = (int)Registry.GetValue(_SystemRestoreFrequencyValuePath, 0x00);
                // Both branches write DWORD 0, so the frequency is zero whether or not a value was
                // there before.
                Registry.SetValue(_SystemRestoreFrequencyValuePath, 0x00, RegistryValueKind.DWord);
            }
            else
            {
                Registry.SetValue(_SystemRestoreFrequencyValuePath, 0x00, RegistryValueKind.DWord);
            }

            return previoueFREQvalue;
        }

        private static bool IsSystemRestoreEnabled()
        {
            // A missing value falls back to 0 and counts as disabled. For example, a stored 1
            // gives true, while 0 or 2 gives false. A stored value that is not an int makes the
            // cast throw.
            return (int)(Registry.GetValue(_SystemRestoreEnabledValuePath, null) ?? 0) == 1;
        }

        private static void RestoreCurrentRestoreFrequency(bool hasRestoreFrequencyValue, int oldRestoreFrequency)
        {
            // Example: a frequency of 1440 read before the restore point is written back as 1440.
            // If no value existed at first, the value created by SaveCurrentRestoreFrequency is
            // removed instead.
            if (hasRestoreFrequencyValue)
            {
                Registry.SetValue(_SystemRestoreFrequencyValuePath, oldRestoreFrequency, RegistryValueKind.DWord);
                return;
            }

            Registry.DeleteValue(_SystemRestoreFrequencyValuePath);
        }

        /// <summary>
        /// This System Model Number property returns the name
        /// </summary>
        public static string SystemModel()
        {
            // GetModel returns the WMI model when _System is set, and a fixed fallback string
            // otherwise. The value is logged on every call.
            var systemModel = GetModel();
            _Logger.Info($"SystemModelNumber [{systemModel}]");
            return systemModel;
        }
        /// <summary>
        /// This IsServer is boolean property verifies the system model and returns true or false
        /// </summary>
        public static bool IsServer()
        {
            // Matches "poweredge" anywhere in the model string, ignoring case. For example, the
            // test fallback "PoweredgeTestModel" matches and gives true, while "TestModel" gives
            // false. Each call queries and logs the model again.
            return Regex.IsMatch(SystemModel(), "poweredge", RegexOptions.IgnoreCase);
        }
        /// <summary>
        /// This is boolean property to check the power source is plugged or not
        /// </summary>
        public static bool IsPowerAdapterConnected()
        {
            bool isConnected = false;
            // A false result covers both an offline and an unknown power state, as the log text
            // below reflects.
            isConnected = PlatformAPI.IsSystemPluggedIn();
            _Logger.Info(isConnected ? "Power Adapter Status [Online]" : "Power Adapter Status [Offline or Unknown]");
            return isConnected;
        }
        /// <summary>
        /// This IsBitLockerEnabledOnAnyVolume method checks if BitLocker is enabled on any drives or not.
        /// A drive counts as enabled when its protection status is Protected(1) or Unknown(2).
        /// </summary>
        public static bool IsBitLockerEnabledOnAnyVolume()
        {
            bool bitlockerEnabled = false;
            uint protectionStatus;

            // With no encryptable volumes the loop never runs, and the method returns false.
            var encryptableVolumes = EncryptableVolume.GetInstances().Cast<EncryptableVolume>();
            foreach (var encryptableVolume in encryptableVolumes)
            {
                // Only the out parameter is used. The method's own return code is not checked
                // here, unlike the BitLocker methods further down.
                encryptableVolume.GetProtectionStatus(out protectionStatus);

                if (protectionStatus == (uint)EncryptableVolume.ProtectionStatusValues.Protected ||
                    protectionStatus == (uint)EncryptableVolume.ProtectionStatusValues.Indeterminate)
                {
                    bitlockerEnabled = true;
                    // The loop stops at the first qualifying volume, so volumes after it are never
                    // queried.
                    break;
                }
            }
            _Logger.Info(bitlockerEnabled ? "BitLocker is Enabled on at least one drive" : "BitLocker is Disabled");
            return bitlockerEnabled;
        }
        /// <summary>
        /// This IsBitLockerEnabledOnAnyOSVolume method checks if BitLocker is enabled on any OS boot drives.
        /// </summary>
        public static bool IsBitLockerEnabledOnAnyOSVolume()
        {
            List<EncryptableVolume> encryptableVolumesList = new List<EncryptableVolume>();

            // Only volumes whose BootVolume flag is true are kept. The query is deferred and runs
            // when the join below is enumerated.
            var osVolumes = Volume.GetInstances().Cast<Volume>()
                .Where(volume => volume.BootVolume.Equals(true));
            uint protectionStatus;

            // The inner join keeps only encryptable volumes whose DeviceID matches a boot volume.
            // Non-boot encrypted drives drop out, and an encryptable volume matching two boot
            // entries would appear twice.
            var encryptableVolumes = EncryptableVolume.GetInstances()
                .Cast<EncryptableVolume>()
                .Join(osVolumes, 
                        encryptedvolume => encryptedvolume.DeviceID,
                        osVolume => osVolume.DeviceID,
                        (encryptedvolume, osVolume) => encryptedvolume);
            
            foreach (var encryptableVolume in encryptableVolumes)
            {
                encryptableVolume.GetProtectionStatus(out protectionStatus);
                if (protectionStatus == (uint)EncryptableVolume.ProtectionStatusValues.Protected ||
                        protectionStatus == (uint)EncryptableVolume.ProtectionStatusValues.Indeterminate)
                {
                    // Unlike IsBitLockerEnabledOnAnyVolume, this checks every boot volume instead
                    // of stopping early. That way the log can report how many are protected.
                    encryptableVolumesList.Add(encryptableVolume);
                }                
            }

            // validate and return result
            _Logger.Info(encryptableVolumesList.Any() ? string.Format("BitLocker is enabled on at least [{0}] OS volume(s)", encryptableVolumesList.Count) : "Bitlocker in not enabled on any OS volume");          
            // The list serves only the logged count and this emptiness test. Any qualifying boot
            // volume makes the result true.
            return encryptableVolumesList.Any();
        }
        /// <summary>
        /// This IsBitlockerOperationInProgress method checks if bitlocker is decrypting or encrypting an OS volume
        /// Verify the conversion status:https://msdn.microsoft.com/en-us/library/windows/desktop/aa376484(v=vs.85).aspx
        /// </summary>
        public static bool IsBitLockerOperationInProgress()
        {
            List<EncryptableVolume> encryptableVolumesList = new List<EncryptableVolume>();

            var osVolumes = Volume.GetInstances().Cast<Volume>()
                .Where(volume => volume.BootVolume.Equals(true));

            uint methodStatus;
            uint conversionStatus, encryptionFlags, percentage_complete, wipingStatus, wipingPercentage;

            var encryptableVolumes = EncryptableVolume.GetInstances()
                .Cast<EncryptableVolume>()
                .Join(osVolumes,
                        encryptedvolume => encryptedvolume.DeviceID,
                        osVolume => osVolume.DeviceID,
                        (encryptedvolume, osVolume) => encryptedvolume);
            foreach (var encryptedVolume in encryptableVolumes)
            {
                // The conversion status is trusted only when the call returns Success. The
                // percentage, flag and wiping outputs are read but not used afterwards.
                methodStatus = encryptedVolume.GetConversionStatus(0, 
                                                                   out conversionStatus, 
                                                                   out percentage_complete, 
                                                                   out encryptionFlags, 
                                                                   out wipingStatus, 
                                                                   out wipingPercentage);
                if (methodStatus == EncryptableVolume.BitLockerMethodStatus.Success) // Method Succeeded.
                {
                    // Only active encryption or decryption counts. A volume that is fully
                    // encrypted or fully decrypted is logged as having no activity.
                    if ((conversionStatus == (uint)EncryptableVolume.ConversionStatusValues.EncryptionInProgress) || 
                        (conversionStatus == (uint)EncryptableVolume.ConversionStatusValues.DecryptionInProgress)) // Volume is Encrypting or Decrypting
                    {
                        _Logger.Info(!string.IsNullOrEmpty(encryptedVolume.DriveLetter) ? $"BitLocker activity is detected for Volume [{encryptedVolume.DriveLetter}]" : $"BitLocker activity is detected for DeviceID [{encryptedVolume.DeviceID}]");
                        encryptableVolumesList.Add(encryptedVolume);
                    }
                    else
                    {
                        _Logger.Info(!string.IsNullOrEmpty(encryptedVolume.DriveLetter) ? $"BitLocker activity is not detected for Volume [{encryptedVolume.DriveLetter}]" : $"BitLocker activity is not detected for DeviceID [{encryptedVolume.DeviceID}]");
                    }
                }
                else if (methodStatus == EncryptableVolume.BitLockerMethodStatus.VolumeLocked)
                {
                    // A locked volume is logged but not counted, because its conversion status
                    // could not be read.
                    _Logger.Info(!string.IsNullOrEmpty(encryptedVolume.DriveLetter) ? $"BitLocker has a locked volume for {encryptedVolume.DriveLetter}" : $"BitLocker has is has a locked DeviceID {encryptedVolume.DeviceID}");
                }
                else
                {
                    // Any other return code is logged as a warning and the volume is not counted.
                    // So the method can return false even though the state of that volume is
                    // unknown.
                    _Logger.Warn(string.Format("Warning unable to check if BitLocker operation is in progress. BitLocker has return code: {0}", methodStatus));
                }
            }

            // validate and return result
            return encryptableVolumesList.Any();
        }
        /// <summary>
        /// This SuspendBitLockerOnOSVolume method checks if BitLocker is enabled on the OS volumes and if so suspends bitlocker protection till next reboot
        /// It returns true if protection was suspended on at least one OS volume; the suspended volumes are returned in bitLockerOsVolumes
        /// </summary>
        public static bool SuspendBitLockerOnOSVolume(out IList<EncryptableVolume> bitLockerOsVolumes)
        {
            bool bitlockerSuspended = false;

            // The list is assigned before any query runs, so the caller always gets a list back,
            // which is empty when nothing was suspended.
            bitLockerOsVolumes = new List<EncryptableVolume>();

            var osVolumes = Volume.GetInstances()
                .Cast<Volume>()
                .Where(volume => volume.BootVolume.Equals(true));

            uint protectionStatus;
            
            var encryptableVolumes = EncryptableVolume.GetInstances().Cast<EncryptableVolume>()
                .Join(osVolumes,
                        encryptedvolume => encryptedvolume.DeviceID,
                        osVolume => osVolume.DeviceID,
                        (encryptedvolume, osVolume) => encryptedvolume);
            
            foreach (var encryptableVolume in encryptableVolumes)
            {
                encryptableVolume.GetProtectionStatus(out protectionStatus);
                if (protectionStatus == (uint)EncryptableVolume.ProtectionStatusValues.Protected ||
                    protectionStatus == (uint)EncryptableVolume.ProtectionStatusValues.Indeterminate)
                {
                    // Key protectors are disabled for the reboot count given by
                    // KeyProtectors.RebootCount. Only a Success result adds the volume to
                    // bitLockerOsVolumes and sets the return value.
                    uint methodStatus = encryptableVolume.DisableKeyProtectors((uint)KeyProtectors.RebootCount);
                    if (methodStatus == EncryptableVolume.BitLockerMethodStatus.Success)
                    {
                        _Logger.Info(!string.IsNullOrEmpty(encryptableVolume.DriveLetter) ? $"BitLocker has been suspended for volume for {encryptableVolume.DriveLetter}" : $"BitLocker has been suspended for DeviceID {encryptableVolume.DeviceID}");
                        bitlockerSuspended = true;
                        bitLockerOsVolumes.Add(encryptableVolume);
                    }
                    else if (methodStatus == EncryptableVolume.BitLockerMethodStatus.VolumeLocked)
                    {
                        // Locked volumes are skipped without being suspended, and they do not
                        // change the result.
                        _Logger.Info(!string.IsNullOrEmpty(encryptableVolume.DriveLetter) ? $"BitLocker has a locked volume for {encryptableVolume.DriveLetter}" : $"BitLocker has is has a locked DeviceID {encryptableVolume.DeviceID}");
                    }
                    else
                    {
                        _Logger.Warn(string.Format("Unable to suspend BitLocker. Return code: {0}", methodStatus));
                    }
                }
            }
            return bitlockerSuspended;
        }
        /// <summary>
        /// Check if TPM is present and enabled, returns true if TPM is actived, enabled and owned else returns false method
        /// </summary>
        public static bool IsTrustedPlatformModuleUtilized()
        {
            bool tpmPresenceStatus = false;
            // The three queries run in sequence, and their return codes are ignored. Only the out
            // flags decide the result.
            Tpm tpm = new Tpm();

            bool isActive;
            tpm.IsActivated(out isActive);

            bool isEnabled;
            tpm.IsEnabled(out isEnabled);

            bool isOwned;
            tpm.IsOwned(out isOwned);

            // All three flags must be true. For example, a TPM that is active and enabled but not
            // owned gives false.
            if (isActive && isEnabled && isOwned)
            {
                tpmPresenceStatus = true;
            }

            return tpmPresenceStatus;
        }

        /// <summary>
        /// This GetModel property to get system model.
        /// </summary>
        private static string GetModel()
        {
            // This test comes first so that a test run with isServer set gets a model that
            // IsServer's pattern matches. Outside of tests _System is non-null, and the next
            // branch returns the real model.
            if (_System == null && _isServer)
            {
                return "PoweredgeTestModel";
            }

            if (_System != null)
            {
                return _System.Model;
            }

            // Reached only after SetClassForTest(false). IsServer's pattern does not match this
            // string.
            return "TestModel";
        }
        /// <summary>
        /// This GetSystemSkuNumber property to get sku number
        /// </summary>
        private static string GetSystemSkuNumber()
        {
            if (_System != null)
            {
                // Reads the chassis SKU from the same cached ComputerSystem instance that GetModel
                // uses. "TestSku" is returned only while SetClassForTest has cleared it.
                return _System.ChassisSKUNumber;
            }

            return "TestSku";
        }

        /// <summary>
        /// This SetClassForTest
        /// </summary>
        public static void SetClassForTest(bool isServer = false)
        {
            // After this call, model lookups return only the fallback strings for the rest of the
            // process. No member here reloads the WMI instance.
            _System = null;
            _isServer = isServer;
        }

    }
}
