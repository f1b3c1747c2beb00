/*
 * Builds the serializable volume model from a WMI EncryptableVolume instance. One constructor
 * copies every property, and the other copies only the properties a caller names. Each property
 * read is guarded on its own, so a failing read leaves that property at its default while the rest
 * are still copied. Such failures, and VolumeType values outside VolumeTypeValues, are written to
 * System.Diagnostics.Trace rather than thrown. VolumeType starts as Unknown in both constructors,
 * so it stays Unknown whenever no valid value is read.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Resources;
using System.Runtime.Serialization;

namespace Torritix.Obviria.WindowsManagement
{
    /// <summary>
    /// The contract name is the same as the base class's, so instances are written under the
    /// Win32_EncryptableVolumeModel contract name.
    /// </summary>
    [Serializable]
    [DataContract( Name = "Win32_EncryptableVolumeModel" )]
    [System.ServiceModel.ServiceBehavior( InstanceContextMode = System.ServiceModel.InstanceContextMode.Single )]
    internal class Win32_EncryptableVolumeModelFinal : Win32_EncryptableVolumeModel
    {
        /// <summary>
        /// Writes the message, then the exception's message and stack trace when each is non-blank.
        /// With no exception passed, only the message line is written.
        /// </summary>
        private void TraceLogger(string message, Exception ex = null)
        {
            Trace.WriteLine(message);
            if (!string.IsNullOrWhiteSpace(ex?.Message))
            {
                Trace.WriteLine(ex.Message);
            }
            if (!string.IsNullOrWhiteSpace(ex?.StackTrace))
            {
                Trace.WriteLine(ex.StackTrace);
            }
        }

        public Win32_EncryptableVolumeModelFinal( Torritix.Obviria.FrameworkCore.WMI.EncryptableVolume source )
        {
            // This must come first because the later VolumeType copy may fail or be skipped.
            // Without it the property would hold 0, which reads as OperatingSystemVolume instead
            // of Unknown.
            VolumeType = VolumeTypeValues.Unknown;
            // Each property has its own try so that one throwing getter cannot stop the copies
            // after it. The property name is traced with the exception.
            try { ConversionStatus = source.ConversionStatus; } catch ( Exception exception ) { ; TraceLogger("Win32_EncryptableVolumeModel.ConversionStatus", exception); }
            try { DeviceID = source.DeviceID; } catch ( Exception exception ) { ; TraceLogger("Win32_EncryptableVolumeModel.DeviceID", exception); }
            try { DriveLetter = source.DriveLetter; } catch ( Exception exception ) { ; TraceLogger("Win32_EncryptableVolumeModel.DriveLetter", exception); }
            try { EncryptionMethod = source.EncryptionMethod; } catch ( Exception exception ) { ; TraceLogger("Win32_EncryptableVolumeModel.EncryptionMethod", exception); }
            try { IsConversionStatusNull = source.IsConversionStatusNull; } catch ( Exception exception ) { ; TraceLogger("Win32_EncryptableVolumeModel.IsConversionStatusNull", exception); }
            try { IsEncryptionMethodNull = source.IsEncryptionMethodNull; } catch ( Exception exception ) { ; TraceLogger("Win32_EncryptableVolumeModel.IsEncryptionMethodNull", exception); }
            try { IsIsVolumeInitializedForProtectionNull = source.IsIsVolumeInitializedForProtectionNull; } catch ( Exception exception ) { ; TraceLogger("Win32_EncryptableVolumeModel.IsIsVolumeInitializedForProtectionNull", exception); }
            try { IsProtectionStatusNull = source.IsProtectionStatusNull; } catch ( Exception exception ) { ; TraceLogger("Win32_EncryptableVolumeModel.IsProtectionStatusNull", exception); }
            try { IsVolumeInitializedForProtection = source.IsVolumeInitializedForProtection; } catch ( Exception exception ) { ; TraceLogger("Win32_EncryptableVolumeModel.IsVolumeInitializedForProtection", exception); }
            try { IsVolumeTypeNull = source.IsVolumeTypeNull; } catch ( Exception exception ) { ; TraceLogger("Win32_EncryptableVolumeModel.IsVolumeTypeNull", exception); }
            try { ManagementClassName = source.ManagementClassName; } catch ( Exception exception ) { ; TraceLogger("Win32_EncryptableVolumeModel.ManagementClassName", exception); }
            try { OriginatingNamespace = source.OriginatingNamespace; } catch ( Exception exception ) { ; TraceLogger("Win32_EncryptableVolumeModel.OriginatingNamespace", exception); }
            try { PersistentVolumeID = source.PersistentVolumeID; } catch ( Exception exception ) { ; TraceLogger("Win32_EncryptableVolumeModel.PersistentVolumeID", exception); }
            try { ProtectionStatus = source.ProtectionStatus; } catch ( Exception exception ) { ; TraceLogger("Win32_EncryptableVolumeModel.ProtectionStatus", exception); }
            // Enum.IsDefined admits only -1, 0, 1 and 2. For example, a source value of 2 is
            // copied as PortableDataVolume, while 3 traces "Invalid value: ... [3]" and leaves
            // Unknown.
            try { if ( Enum.IsDefined( typeof( VolumeTypeValues ), (int) source.VolumeType ) ) { VolumeType = source.VolumeType; } else { TraceLogger("Invalid value: Win32_EncryptableVolumeModel.VolumeType [" + source.VolumeType.ToString() + "]"); } } catch ( Exception exception ) { ; TraceLogger("Win32_EncryptableVolumeModel.VolumeType", exception); }
        } // public Win32_EncryptableVolumeModelFinal( Torritix.Obviria.FrameworkCore.WMI.EncryptableVolume source )

        /// <summary>
        /// Copies only the properties named in selectedProperties. Each value-type property brings
        /// its Is...Null flag along, so callers name "ConversionStatus", not
        /// "IsConversionStatusNull".
        /// </summary>
        public Win32_EncryptableVolumeModelFinal( Torritix.Obviria.FrameworkCore.WMI.EncryptableVolume source, string[] selectedProperties )
        {
            VolumeType = VolumeTypeValues.Unknown;
            // Names are handled in array order, one try per name. A failing name is traced and the
            // loop moves on to the next. A duplicated name simply copies the same property again.
            foreach ( var property in selectedProperties )
            {
                try
                {
                    // Matching is exact and case-sensitive. A name with no case, such as
                    // "deviceid" or "IsVolumeTypeNull", is skipped without any trace.
                    switch( property )
                    {
                        case "ConversionStatus":
                        {
                            // The flag is copied before the value, so it is already set even if
                            // reading the value throws next.
                            IsConversionStatusNull = source.IsConversionStatusNull;
                            ConversionStatus = source.ConversionStatus;
                            break;
                        } // end case "ConversionStatus"
                        case "DeviceID":
                        {
                            DeviceID = source.DeviceID;
                            break;
                        } // end case "DeviceID"
                        case "DriveLetter":
                        {
                            DriveLetter = source.DriveLetter;
                            break;
                        } // end case "DriveLetter"
                        case "EncryptionMethod":
                        {
                            IsEncryptionMethodNull = source.IsEncryptionMethodNull;
                            EncryptionMethod = source.EncryptionMethod;
                            break;
                        } // end case "EncryptionMethod"
                        case "IsVolumeInitializedForProtection":
                        {
                            IsIsVolumeInitializedForProtectionNull = source.IsIsVolumeInitializedForProtectionNull;
                            IsVolumeInitializedForProtection = source.IsVolumeInitializedForProtection;
                            break;
                        } // end case "IsVolumeInitializedForProtection"
                        case "ManagementClassName":
                        {
                            ManagementClassName = source.ManagementClassName;
                            break;
                        } // end case "ManagementClassName"
                        case "OriginatingNamespace":
                        {
                            OriginatingNamespace = source.OriginatingNamespace;
                            break;
                        } // end case "OriginatingNamespace"
                        case "PersistentVolumeID":
                        {
                            PersistentVolumeID = source.PersistentVolumeID;
                            break;
                        } // end case "PersistentVolumeID"
                        case "ProtectionStatus":
                        {
                            IsProtectionStatusNull = source.IsProtectionStatusNull;
                            ProtectionStatus = source.ProtectionStatus;
                            break;
                        } // end case "ProtectionStatus"
                        case "VolumeType":
                        {
                            // The null flag is set before the range check, so it is kept even when
                            // the value itself is rejected.
                            IsVolumeTypeNull = source.IsVolumeTypeNull;
                            // The same range check as the full copy. An undefined value is traced
                            // and VolumeType stays Unknown.
                            if ( Enum.IsDefined( typeof( VolumeTypeValues ), (int) source.VolumeType ) ) { VolumeType = source.VolumeType; } else { TraceLogger("Invalid value: Win32_EncryptableVolumeModel.VolumeType [" + source.VolumeType.ToString() + "]"); }
                            break;
                        } // end case "VolumeType"
                    } // end switch( property )
                }
                catch ( Exception exception ) { ; TraceLogger("Win32_EncryptableVolumeModel." + property, exception); }
            } // end foreach ( var property in selectedProperties )
        } // public Win32_EncryptableVolumeModelFinal( Torritix.Obviria.FrameworkCore.WMI.EncryptableVolume source, string[] selectedProperties )
    } // end class Win32_EncryptableVolumeModelFinal
} // end namespace Torritix.Obviria.WindowsManagement
