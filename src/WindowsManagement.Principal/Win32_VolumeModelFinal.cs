/*
 * Builds a serializable Win32_VolumeModel from a FrameworkCore.WMI.Volume, copying either every
 * property or only the ones the caller names. Both constructors first set the five enum properties
 * to 0. They then read each value from the source inside its own try block, so a read that throws
 * is logged through the shared static logger and that property keeps its default while the rest
 * are still copied. Enum values must pass Enum.IsDefined before they are stored; a value outside
 * its enum is logged as invalid and the 0 set at the start remains. PowerManagementCapabilities is
 * rebuilt entry by entry, and each undefined entry is dropped and logged.
 */
namespace Torritix.Obviria.WindowsManagement
{

    using System;
    using System.Runtime.Serialization;
    using System.ServiceModel;

    /// <summary>
    /// Uses the base class's contract name, so a data-contract serializer writes instances under
    /// the same name as Win32_VolumeModel. ServiceBehavior is the WCF attribute that asks for one
    /// shared instance when the type is hosted as a service.
    /// </summary>
    [Serializable]
    [DataContract(Name = "Win32_VolumeModel")]
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    internal class Win32_VolumeModelFinal : Win32_VolumeModel
    {
        /// <summary>
        /// One logger shared by all instances. Every failed read or rejected enum value in both
        /// constructors is logged here as an error naming the Win32_VolumeModel property, and none
        /// is rethrown.
        /// </summary>
        private static readonly Logger.ILog _Logger = Logger.LogManager.GetLogger(typeof(Win32_VolumeModelFinal));

        /// <summary>
        /// Copies all properties of source. A null source does not throw: every read fails inside
        /// its own try, so the constructor logs one error per property and returns an object that
        /// holds only defaults.
        /// </summary>
        public Win32_VolumeModelFinal(Torritix.Obviria.FrameworkCore.WMI.Volume source)
        {
            // These enum properties start at 0, so a value rejected below leaves a known member:
            // Unknown for Access and DriveType, NULL_ENUM_VALUE for Availability and StatusInfo,
            // and Working_Properly for ConfigManagerErrorCode.
            this.Access = 0;
            this.Availability = 0;
            this.ConfigManagerErrorCode = 0;
            this.DriveType = 0;
            this.StatusInfo = 0;

            // Enum.IsDefined is given the value as int, which matches the default int base type of
            // these enums. Example: a source Access of 9 is no AccessValues member, so "Invalid
            // value: Win32_VolumeModel.Access [9]" is logged and Access stays Unknown. A value of
            // 3 is stored as Read_Write_Supported.
            try { if (Enum.IsDefined(typeof(AccessValues), (int)source.Access)) this.Access = source.Access; else _Logger.Error("Invalid value: Win32_VolumeModel.Access [" + source.Access.ToString() + "]"); } catch (Exception exC) { _Logger.Error("Win32_VolumeModel.Access", exC); }
            // A plain copy like this needs no range check. It still gets its own try, so a throw
            // from this one source getter skips only this property.
            try { this.Automount = source.Automount; } catch (Exception exC) { _Logger.Error("Win32_VolumeModel.Automount", exC); }
            // Same check as Access. A rejected value leaves NULL_ENUM_VALUE, which is
            // indistinguishable here from a source that held that member.
            try { if (Enum.IsDefined(typeof(AvailabilityValues), (int)source.Availability)) this.Availability = source.Availability; else _Logger.Error("Invalid value: Win32_VolumeModel.Availability [" + source.Availability.ToString() + "]"); } catch (Exception exC) { _Logger.Error("Win32_VolumeModel.Availability", exC); }
            try { this.BlockSize = source.BlockSize; } catch (Exception exC) { _Logger.Error("Win32_VolumeModel.BlockSize", exC); }
            try { this.BootVolume = source.BootVolume; } catch (Exception exC) { _Logger.Error("Win32_VolumeModel.BootVolume", exC); }
            try { this.Capacity = source.Capacity; } catch (Exception exC) { _Logger.Error("Win32_VolumeModel.Capacity", exC); }
            try { this.Caption = source.Caption; } catch (Exception exC) { _Logger.Error("Win32_VolumeModel.Caption", exC); }
            try { this.Compressed = source.Compressed; } catch (Exception exC) { _Logger.Error("Win32_VolumeModel.Compressed", exC); }
            // Accepted codes run from 0 to 31. A code outside that range is logged and the
            // property keeps 0, the value this enum names Working_Properly.
            try { if (Enum.IsDefined(typeof(ConfigManagerErrorCodeValues), (int)source.ConfigManagerErrorCode)) this.ConfigManagerErrorCode = source.ConfigManagerErrorCode; else _Logger.Error("Invalid value: Win32_VolumeModel.ConfigManagerErrorCode [" + source.ConfigManagerErrorCode.ToString() + "]"); } catch (Exception exC) { _Logger.Error("Win32_VolumeModel.ConfigManagerErrorCode", exC); }
            try { this.ConfigManagerUserConfig = source.ConfigManagerUserConfig; } catch (Exception exC) { _Logger.Error("Win32_VolumeModel.ConfigManagerUserConfig", exC); }
            try { this.CreationClassName = source.CreationClassName; } catch (Exception exC) { _Logger.Error("Win32_VolumeModel.CreationClassName", exC); }
            try { this.Description = source.Description; } catch (Exception exC) { _Logger.Error("Win32_VolumeModel.Description", exC); }
            try { this.DeviceID = source.DeviceID; } catch (Exception exC) { _Logger.Error("Win32_VolumeModel.DeviceID", exC); }
            try { this.DirtyBitSet = source.DirtyBitSet; } catch (Exception exC) { _Logger.Error("Win32_VolumeModel.DirtyBitSet", exC); }
            try { this.DriveLetter = source.DriveLetter; } catch (Exception exC) { _Logger.Error("Win32_VolumeModel.DriveLetter", exC); }
            // Accepted values run from 0 to 6. Anything else is logged and DriveType stays
            // Unknown.
            try { if (Enum.IsDefined(typeof(DriveTypeValues), (int)source.DriveType)) this.DriveType = source.DriveType; else _Logger.Error("Invalid value: Win32_VolumeModel.DriveType [" + source.DriveType.ToString() + "]"); } catch (Exception exC) { _Logger.Error("Win32_VolumeModel.DriveType", exC); }
            try { this.ErrorCleared = source.ErrorCleared; } catch (Exception exC) { _Logger.Error("Win32_VolumeModel.ErrorCleared", exC); }
            try { this.ErrorDescription = source.ErrorDescription; } catch (Exception exC) { _Logger.Error("Win32_VolumeModel.ErrorDescription", exC); }
            try { this.ErrorMethodology = source.ErrorMethodology; } catch (Exception exC) { _Logger.Error("Win32_VolumeModel.ErrorMethodology", exC); }
            try { this.FileSystem = source.FileSystem; } catch (Exception exC) { _Logger.Error("Win32_VolumeModel.FileSystem", exC); }
            try { this.FreeSpace = source.FreeSpace; } catch (Exception exC) { _Logger.Error("Win32_VolumeModel.FreeSpace", exC); }
            try { this.IndexingEnabled = source.IndexingEnabled; } catch (Exception exC) { _Logger.Error("Win32_VolumeModel.IndexingEnabled", exC); }
            // DateTime has no null state of its own. When the source reports no date,
            // IsInstallDateNull, copied below, is what marks it.
            try { this.InstallDate = source.InstallDate; } catch (Exception exC) { _Logger.Error("Win32_VolumeModel.InstallDate", exC); }
            // The Is...Null flags are copied in a block of their own, apart from their values. A
            // flag therefore still arrives even when reading its value threw above and the value
            // was left at 0 or false.
            try { this.IsAccessNull = source.IsAccessNull; } catch (Exception exC) { _Logger.Error("Win32_VolumeModel.IsAccessNull", exC); }
            try { this.IsAutomountNull = source.IsAutomountNull; } catch (Exception exC) { _Logger.Error("Win32_VolumeModel.IsAutomountNull", exC); }
            try { this.IsAvailabilityNull = source.IsAvailabilityNull; } catch (Exception exC) { _Logger.Error("Win32_VolumeModel.IsAvailabilityNull", exC); }
            try { this.IsBlockSizeNull = source.IsBlockSizeNull; } catch (Exception exC) { _Logger.Error("Win32_VolumeModel.IsBlockSizeNull", exC); }
            try { this.IsBootVolumeNull = source.IsBootVolumeNull; } catch (Exception exC) { _Logger.Error("Win32_VolumeModel.IsBootVolumeNull", exC); }
            try { this.IsCapacityNull = source.IsCapacityNull; } catch (Exception exC) { _Logger.Error("Win32_VolumeModel.IsCapacityNull", exC); }
            try { this.IsCompressedNull = source.IsCompressedNull; } catch (Exception exC) { _Logger.Error("Win32_VolumeModel.IsCompressedNull", exC); }
            try { this.IsConfigManagerErrorCodeNull = source.IsConfigManagerErrorCodeNull; } catch (Exception exC) { _Logger.Error("Win32_VolumeModel.IsConfigManagerErrorCodeNull", exC); }
            try { this.IsConfigManagerUserConfigNull = source.IsConfigManagerUserConfigNull; } catch (Exception exC) { _Logger.Error("Win32_VolumeModel.IsConfigManagerUserConfigNull", exC); }
            try { this.IsDirtyBitSetNull = source.IsDirtyBitSetNull; } catch (Exception exC) { _Logger.Error("Win32_VolumeModel.IsDirtyBitSetNull", exC); }
            try { this.IsDriveTypeNull = source.IsDriveTypeNull; } catch (Exception exC) { _Logger.Error("Win32_VolumeModel.IsDriveTypeNull", exC); }
            try { this.IsErrorClearedNull = source.IsErrorClearedNull; } catch (Exception exC) { _Logger.Error("Win32_VolumeModel.IsErrorClearedNull", exC); }
            try { this.IsFreeSpaceNull = source.IsFreeSpaceNull; } catch (Exception exC) { _Logger.Error("Win32_VolumeModel.IsFreeSpaceNull", exC); }
            try { this.IsIndexingEnabledNull = source.IsIndexingEnabledNull; } catch (Exception exC) { _Logger.Error("Win32_VolumeModel.IsIndexingEnabledNull", exC); }
            try { this.IsInstallDateNull = source.IsInstallDateNull; } catch (Exception exC) { _Logger.Error("Win32_VolumeModel.IsInstallDateNull", exC); }
            try { this.IsLastErrorCodeNull = source.IsLastErrorCodeNull; } catch (Exception exC) { _Logger.Error("Win32_VolumeModel.IsLastErrorCodeNull", exC); }
            try { this.IsMaximumFileNameLengthNull = source.IsMaximumFileNameLengthNull; } catch (Exception exC) { _Logger.Error("Win32_VolumeModel.IsMaximumFileNameLengthNull", exC); }
            try { this.IsNumberOfBlocksNull = source.IsNumberOfBlocksNull; } catch (Exception exC) { _Logger.Error("Win32_VolumeModel.IsNumberOfBlocksNull", exC); }
            try { this.IsPageFilePresentNull = source.IsPageFilePresentNull; } catch (Exception exC) { _Logger.Error("Win32_VolumeModel.IsPageFilePresentNull", exC); }
            try { this.IsPowerManagementSupportedNull = source.IsPowerManagementSupportedNull; } catch (Exception exC) { _Logger.Error("Win32_VolumeModel.IsPowerManagementSupportedNull", exC); }
            try { this.IsQuotasEnabledNull = source.IsQuotasEnabledNull; } catch (Exception exC) { _Logger.Error("Win32_VolumeModel.IsQuotasEnabledNull", exC); }
            try { this.IsQuotasIncompleteNull = source.IsQuotasIncompleteNull; } catch (Exception exC) { _Logger.Error("Win32_VolumeModel.IsQuotasIncompleteNull", exC); }
            try { this.IsQuotasRebuildingNull = source.IsQuotasRebuildingNull; } catch (Exception exC) { _Logger.Error("Win32_VolumeModel.IsQuotasRebuildingNull", exC); }
            try { this.IsSerialNumberNull = source.IsSerialNumberNull; } catch (Exception exC) { _Logger.Error("Win32_VolumeModel.IsSerialNumberNull", exC); }
            try { this.IsStatusInfoNull = source.IsStatusInfoNull; } catch (Exception exC) { _Logger.Error("Win32_VolumeModel.IsStatusInfoNull", exC); }
            try { this.IsSupportsDiskQuotasNull = source.IsSupportsDiskQuotasNull; } catch (Exception exC) { _Logger.Error("Win32_VolumeModel.IsSupportsDiskQuotasNull", exC); }
            try { this.IsSupportsFileBasedCompressionNull = source.IsSupportsFileBasedCompressionNull; } catch (Exception exC) { _Logger.Error("Win32_VolumeModel.IsSupportsFileBasedCompressionNull", exC); }
            try { this.IsSystemVolumeNull = source.IsSystemVolumeNull; } catch (Exception exC) { _Logger.Error("Win32_VolumeModel.IsSystemVolumeNull", exC); }
            // String properties have no null flag. The reference is copied as the source returns
            // it, null included.
            try { this.Label = source.Label; } catch (Exception exC) { _Logger.Error("Win32_VolumeModel.Label", exC); }
            try { this.LastErrorCode = source.LastErrorCode; } catch (Exception exC) { _Logger.Error("Win32_VolumeModel.LastErrorCode", exC); }
            // The two metadata properties, ManagementClassName and OriginatingNamespace, are read
            // from the source in the same way as the WMI values.
            try { this.ManagementClassName = source.ManagementClassName; } catch (Exception exC) { _Logger.Error("Win32_VolumeModel.ManagementClassName", exC); }
            try { this.MaximumFileNameLength = source.MaximumFileNameLength; } catch (Exception exC) { _Logger.Error("Win32_VolumeModel.MaximumFileNameLength", exC); }
            try { this.Name = source.Name; } catch (Exception exC) { _Logger.Error("Win32_VolumeModel.Name", exC); }
            try { this.NumberOfBlocks = source.NumberOfBlocks; } catch (Exception exC) { _Logger.Error("Win32_VolumeModel.NumberOfBlocks", exC); }
            try { this.OriginatingNamespace = source.OriginatingNamespace; } catch (Exception exC) { _Logger.Error("Win32_VolumeModel.OriginatingNamespace", exC); }
            try { this.PageFilePresent = source.PageFilePresent; } catch (Exception exC) { _Logger.Error("Win32_VolumeModel.PageFilePresent", exC); }
            try { this.PNPDeviceID = source.PNPDeviceID; } catch (Exception exC) { _Logger.Error("Win32_VolumeModel.PNPDeviceID", exC); }
            // Builds a new array from the defined entries, keeping source order and logging each
            // undefined one. Example: source entries 3, 9, 5 give [Enabled, Power_State_Settable]
            // and one invalid-value error for 9. An empty source array gives an empty array. A
            // null one makes foreach throw, which is logged and leaves the property null.
            try { var capabilities = new System.Collections.Generic.List<PowerManagementCapabilitiesValues>(); foreach (var capability in source.PowerManagementCapabilities) if (Enum.IsDefined(typeof(PowerManagementCapabilitiesValues), (int)capability)) capabilities.Add(capability); else _Logger.Error("Invalid value: Win32_VolumeModel.PowerManagementCapabilities [" + capability.ToString() + "]"); this.PowerManagementCapabilities = capabilities.ToArray(); } catch (Exception exC) { _Logger.Error("Win32_VolumeModel.PowerManagementCapabilities", exC); }
            try { this.PowerManagementSupported = source.PowerManagementSupported; } catch (Exception exC) { _Logger.Error("Win32_VolumeModel.PowerManagementSupported", exC); }
            try { this.Purpose = source.Purpose; } catch (Exception exC) { _Logger.Error("Win32_VolumeModel.Purpose", exC); }
            try { this.QuotasEnabled = source.QuotasEnabled; } catch (Exception exC) { _Logger.Error("Win32_VolumeModel.QuotasEnabled", exC); }
            try { this.QuotasIncomplete = source.QuotasIncomplete; } catch (Exception exC) { _Logger.Error("Win32_VolumeModel.QuotasIncomplete", exC); }
            try { this.QuotasRebuilding = source.QuotasRebuilding; } catch (Exception exC) { _Logger.Error("Win32_VolumeModel.QuotasRebuilding", exC); }
            try { this.SerialNumber = source.SerialNumber; } catch (Exception exC) { _Logger.Error("Win32_VolumeModel.SerialNumber", exC); }
            try { this.Status = source.Status; } catch (Exception exC) { _Logger.Error("Win32_VolumeModel.Status", exC); }
            // Accepted values run from 0 to 5. A rejected value is logged and StatusInfo stays
            // NULL_ENUM_VALUE.
            try { if (Enum.IsDefined(typeof(StatusInfoValues), (int)source.StatusInfo)) this.StatusInfo = source.StatusInfo; else _Logger.Error("Invalid value: Win32_VolumeModel.StatusInfo [" + source.StatusInfo.ToString() + "]"); } catch (Exception exC) { _Logger.Error("Win32_VolumeModel.StatusInfo", exC); }
            try { this.SupportsDiskQuotas = source.SupportsDiskQuotas; } catch (Exception exC) { _Logger.Error("Win32_VolumeModel.SupportsDiskQuotas", exC); }
            try { this.SupportsFileBasedCompression = source.SupportsFileBasedCompression; } catch (Exception exC) { _Logger.Error("Win32_VolumeModel.SupportsFileBasedCompression", exC); }
            try { this.SystemCreationClassName = source.SystemCreationClassName; } catch (Exception exC) { _Logger.Error("Win32_VolumeModel.SystemCreationClassName", exC); }
            try { this.SystemName = source.SystemName; } catch (Exception exC) { _Logger.Error("Win32_VolumeModel.SystemName", exC); }
            try { this.SystemVolume = source.SystemVolume; } catch (Exception exC) { _Logger.Error("Win32_VolumeModel.SystemVolume", exC); }

        }
        /// <summary>
        /// Copies only the properties named in selectedProperties. Every other property keeps 0,
        /// false or null, and its Is...Null flag stays false, so a reader must know which names
        /// were selected to tell an unselected value from a real 0 or false.
        /// </summary>
        public Win32_VolumeModelFinal(Torritix.Obviria.FrameworkCore.WMI.Volume source, string[] selectedProperties)
        {
            // Same starting values as the full constructor. An enum that is not selected, or whose
            // value is rejected, ends as 0.
            this.Access = 0;
            this.Availability = 0;
            this.ConfigManagerErrorCode = 0;
            this.DriveType = 0;
            this.StatusInfo = 0;

            // selectedProperties must not be null: this loop runs outside every try, so a null
            // array throws out of the constructor. Names are handled in the given order, and a
            // repeated name copies the value again and repeats any invalid-value log.
            foreach (var Property in selectedProperties)
            {
                // One try per name, so a failing read ends only that name's case. The log uses the
                // name as given, for example "Win32_VolumeModel.Capacity".
                try
                {
                    // The string switch matches names exactly, case included. "capacity" or "
                    // Capacity" matches no case and reaches default, where it is ignored without a
                    // log.
                    switch (Property)
                    {
                        case "Access":
                            // Each case for a property that has a null flag sets the flag before
                            // reading the value. If the value read throws, the flag is already
                            // copied and the value keeps its default.
                            this.IsAccessNull = source.IsAccessNull;
                            // Same range check as the full constructor. A rejected Access is
                            // logged and stays Unknown.
                            if (Enum.IsDefined(typeof(AccessValues), (int)source.Access)) this.Access = source.Access; else _Logger.Error("Invalid value: Win32_VolumeModel.Access [" + source.Access.ToString() + "]");
                            break;
                        case "Automount":
                            this.IsAutomountNull = source.IsAutomountNull;
                            this.Automount = source.Automount;
                            break;
                        case "Availability":
                            this.IsAvailabilityNull = source.IsAvailabilityNull;
                            if (Enum.IsDefined(typeof(AvailabilityValues), (int)source.Availability)) this.Availability = source.Availability; else _Logger.Error("Invalid value: Win32_VolumeModel.Availability [" + source.Availability.ToString() + "]");
                            break;
                        case "BlockSize":
                            this.IsBlockSizeNull = source.IsBlockSizeNull;
                            this.BlockSize = source.BlockSize;
                            break;
                        case "BootVolume":
                            this.IsBootVolumeNull = source.IsBootVolumeNull;
                            this.BootVolume = source.BootVolume;
                            break;
                        case "Capacity":
                            this.IsCapacityNull = source.IsCapacityNull;
                            this.Capacity = source.Capacity;
                            break;
                        // String cases have no flag to copy. Only the reference is taken, null
                        // included.
                        case "Caption":
                            this.Caption = source.Caption;
                            break;
                        case "Compressed":
                            this.IsCompressedNull = source.IsCompressedNull;
                            this.Compressed = source.Compressed;
                            break;
                        case "ConfigManagerErrorCode":
                            this.IsConfigManagerErrorCodeNull = source.IsConfigManagerErrorCodeNull;
                            if (Enum.IsDefined(typeof(ConfigManagerErrorCodeValues), (int)source.ConfigManagerErrorCode)) this.ConfigManagerErrorCode = source.ConfigManagerErrorCode; else _Logger.Error("Invalid value: Win32_VolumeModel.ConfigManagerErrorCode [" + source.ConfigManagerErrorCode.ToString() + "]");
                            break;
                        case "ConfigManagerUserConfig":
                            this.IsConfigManagerUserConfigNull = source.IsConfigManagerUserConfigNull;
                            this.ConfigManagerUserConfig = source.ConfigManagerUserConfig;
                            break;
                        case "CreationClassName":
                            this.CreationClassName = source.CreationClassName;
                            break;
                        case "Description":
                            this.Description = source.Description;
                            break;
                        case "DeviceID":
                            this.DeviceID = source.DeviceID;
                            break;
                        case "DirtyBitSet":
                            this.IsDirtyBitSetNull = source.IsDirtyBitSetNull;
                            this.DirtyBitSet = source.DirtyBitSet;
                            break;
                        case "DriveLetter":
                            this.DriveLetter = source.DriveLetter;
                            break;
                        case "DriveType":
                            this.IsDriveTypeNull = source.IsDriveTypeNull;
                            // Values outside 0 to 6 are logged and DriveType stays Unknown, with
                            // IsDriveTypeNull already copied from the source.
                            if (Enum.IsDefined(typeof(DriveTypeValues), (int)source.DriveType)) this.DriveType = source.DriveType; else _Logger.Error("Invalid value: Win32_VolumeModel.DriveType [" + source.DriveType.ToString() + "]");
                            break;
                        case "ErrorCleared":
                            this.IsErrorClearedNull = source.IsErrorClearedNull;
                            this.ErrorCleared = source.ErrorCleared;
                            break;
                        case "ErrorDescription":
                            this.ErrorDescription = source.ErrorDescription;
                            break;
                        case "ErrorMethodology":
                            this.ErrorMethodology = source.ErrorMethodology;
                            break;
                        case "FileSystem":
                            this.FileSystem = source.FileSystem;
                            break;
                        // Example: with selectedProperties {"Capacity", "FreeSpace"}, only the
                        // Capacity case and this case run. Both values and both flags come from
                        // the source, while every other value-type property stays 0 or false with
                        // its flag false.
                        case "FreeSpace":
                            this.IsFreeSpaceNull = source.IsFreeSpaceNull;
                            this.FreeSpace = source.FreeSpace;
                            break;
                        case "IndexingEnabled":
                            this.IsIndexingEnabledNull = source.IsIndexingEnabledNull;
                            this.IndexingEnabled = source.IndexingEnabled;
                            break;
                        case "InstallDate":
                            this.IsInstallDateNull = source.IsInstallDateNull;
                            // As in the full constructor, the date itself has no null state, so
                            // IsInstallDateNull, set just above, is what marks a missing date.
                            this.InstallDate = source.InstallDate;
                            break;
                        case "Label":
                            this.Label = source.Label;
                            break;
                        case "LastErrorCode":
                            this.IsLastErrorCodeNull = source.IsLastErrorCodeNull;
                            this.LastErrorCode = source.LastErrorCode;
                            break;
                        case "ManagementClassName":
                            // ManagementClassName and OriginatingNamespace are also copied only
                            // when named, so a selection that omits them leaves both null.
                            this.ManagementClassName = source.ManagementClassName;
                            break;
                        case "MaximumFileNameLength":
                            this.IsMaximumFileNameLengthNull = source.IsMaximumFileNameLengthNull;
                            this.MaximumFileNameLength = source.MaximumFileNameLength;
                            break;
                        case "Name":
                            this.Name = source.Name;
                            break;
                        case "NumberOfBlocks":
                            this.IsNumberOfBlocksNull = source.IsNumberOfBlocksNull;
                            this.NumberOfBlocks = source.NumberOfBlocks;
                            break;
                        case "OriginatingNamespace":
                            this.OriginatingNamespace = source.OriginatingNamespace;
                            break;
                        case "PageFilePresent":
                            this.IsPageFilePresentNull = source.IsPageFilePresentNull;
                            this.PageFilePresent = source.PageFilePresent;
                            break;
                        case "PNPDeviceID":
                            this.PNPDeviceID = source.PNPDeviceID;
                            break;
                        case "PowerManagementCapabilities":
                            // Filters the entries the same way as the full constructor. This
                            // property has no null flag, and a null source array throws into the
                            // catch below, which leaves the property null.
                            var capabilities = new System.Collections.Generic.List<PowerManagementCapabilitiesValues>(); foreach (var capability in source.PowerManagementCapabilities) if (Enum.IsDefined(typeof(PowerManagementCapabilitiesValues), (int)capability)) capabilities.Add(capability); else _Logger.Error("Invalid value: Win32_VolumeModel.PowerManagementCapabilities [" + capability.ToString() + "]"); this.PowerManagementCapabilities = capabilities.ToArray();
                            break;
                        case "PowerManagementSupported":
                            this.IsPowerManagementSupportedNull = source.IsPowerManagementSupportedNull;
                            this.PowerManagementSupported = source.PowerManagementSupported;
                            break;
                        case "Purpose":
                            this.Purpose = source.Purpose;
                            break;
                        case "QuotasEnabled":
                            this.IsQuotasEnabledNull = source.IsQuotasEnabledNull;
                            this.QuotasEnabled = source.QuotasEnabled;
                            break;
                        case "QuotasIncomplete":
                            this.IsQuotasIncompleteNull = source.IsQuotasIncompleteNull;
                            this.QuotasIncomplete = source.QuotasIncomplete;
                            break;
                        case "QuotasRebuilding":
                            this.IsQuotasRebuildingNull = source.IsQuotasRebuildingNull;
                            this.QuotasRebuilding = source.QuotasRebuilding;
                            break;
                        case "SerialNumber":
                            this.IsSerialNumberNull = source.IsSerialNumberNull;
                            this.SerialNumber = source.SerialNumber;
                            break;
                        case "Status":
                            this.Status = source.Status;
                            break;
                        case "StatusInfo":
                            this.IsStatusInfoNull = source.IsStatusInfoNull;
                            // Values outside 0 to 5 are logged and StatusInfo stays
                            // NULL_ENUM_VALUE.
                            if (Enum.IsDefined(typeof(StatusInfoValues), (int)source.StatusInfo)) this.StatusInfo = source.StatusInfo; else _Logger.Error("Invalid value: Win32_VolumeModel.StatusInfo [" + source.StatusInfo.ToString() + "]");
                            break;
                        case "SupportsDiskQuotas":
                            this.IsSupportsDiskQuotasNull = source.IsSupportsDiskQuotasNull;
                            this.SupportsDiskQuotas = source.SupportsDiskQuotas;
                            break;
                        case "SupportsFileBasedCompression":
                            this.IsSupportsFileBasedCompressionNull = source.IsSupportsFileBasedCompressionNull;
                            this.SupportsFileBasedCompression = source.SupportsFileBasedCompression;
                            break;
                        case "SystemCreationClassName":
                            this.SystemCreationClassName = source.SystemCreationClassName;
                            break;
                        case "SystemName":
                            this.SystemName = source.SystemName;
                            break;
                        case "SystemVolume":
                            this.IsSystemVolumeNull = source.IsSystemVolumeNull;
                            this.SystemVolume = source.SystemVolume;
                            break;
                        // Unrecognized names are ignored, including the flag names themselves such
                        // as "IsAccessNull". A flag is set only through the case of its value.
                        default:
                            break;
                    }

                }
                catch (Exception exC) { _Logger.Error("Win32_VolumeModel." + Property, exC); }
            }
        }
    }
}
