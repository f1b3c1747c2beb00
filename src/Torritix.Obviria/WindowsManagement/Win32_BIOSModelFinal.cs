/*
 * Fills the Win32_BIOSModel data contract from a WMI BIOS instance, registered under the base
 * contract's name so serialized output keeps that name. One constructor copies every property; the
 * other copies only the properties named by the caller. Every copy sits in its own try block, so a
 * getter that throws is logged through the shared logger and skipped while the rest are still
 * copied. For value-type properties the Is...Null flag is copied with the value, so a reader can
 * tell a missing WMI value from a false or zero one.
 */
using System;
using System.Runtime.Serialization;

namespace Torritix.Obviria.WindowsManagement
{
    /// <summary>
    /// The Win32_BIOS data contract filled from WMI.
    /// </summary>
    [Serializable]
    [DataContract(Name = "Win32_BIOSModel")]
    public class Win32_BIOSModelFinal : Win32_BIOSModel
    {
        /// <summary>
        /// Shared by both constructors; each failure is logged as "Win32_BIOSModel." plus the
        /// property name, so the log shows which getter threw.
        /// </summary>
        private static readonly Logger.ILog _Logger = Logger.LogManager.GetLogger(typeof(Win32_BIOSModelFinal));

        /// <summary>
        /// Copies every property.
        /// </summary>
        /// <param name="source">The WMI instance.</param>
        public Win32_BIOSModelFinal(Torritix.Obviria.FrameworkCore.WMI.BIOS source)
        {
            // One try per property: if reading a property from the source throws, only that
            // property stays unset and the constructor goes on to the next line instead of
            // failing.
            try { this.ManagementClassName = source.ManagementClassName; } catch (Exception exception) { _Logger.Error("Win32_BIOSModel.ManagementClassName", exception); }
            try { this.OriginatingNamespace = source.OriginatingNamespace; } catch (Exception exception) { _Logger.Error("Win32_BIOSModel.OriginatingNamespace", exception); }
            try { this.BIOSVersion = source.BIOSVersion; } catch (Exception exception) { _Logger.Error("Win32_BIOSModel.BIOSVersion", exception); }
            try { this.Caption = source.Caption; } catch (Exception exception) { _Logger.Error("Win32_BIOSModel.Caption", exception); }
            try { this.Description = source.Description; } catch (Exception exception) { _Logger.Error("Win32_BIOSModel.Description", exception); }
            try { this.Manufacturer = source.Manufacturer; } catch (Exception exception) { _Logger.Error("Win32_BIOSModel.Manufacturer", exception); }
            try { this.Name = source.Name; } catch (Exception exception) { _Logger.Error("Win32_BIOSModel.Name", exception); }
            // The flag is assigned before the value inside one try, so if reading
            // source.PrimaryBIOS throws, IsPrimaryBIOSNull already holds the source's flag while
            // PrimaryBIOS stays unset, and both are logged under the value's name.
            try { this.IsPrimaryBIOSNull = source.IsPrimaryBIOSNull; this.PrimaryBIOS = source.PrimaryBIOS; } catch (Exception exception) { _Logger.Error("Win32_BIOSModel.PrimaryBIOS", exception); }
            try { this.IsReleaseDateNull = source.IsReleaseDateNull; this.ReleaseDate = source.ReleaseDate; } catch (Exception exception) { _Logger.Error("Win32_BIOSModel.ReleaseDate", exception); }
            try { this.SerialNumber = source.SerialNumber; } catch (Exception exception) { _Logger.Error("Win32_BIOSModel.SerialNumber", exception); }
            try { this.SMBIOSBIOSVersion = source.SMBIOSBIOSVersion; } catch (Exception exception) { _Logger.Error("Win32_BIOSModel.SMBIOSBIOSVersion", exception); }
            // The same flag-then-value order holds for each nullable number and flag below, from
            // SMBIOSMajorVersion through SystemBiosMinorVersion.
            try { this.IsSMBIOSMajorVersionNull = source.IsSMBIOSMajorVersionNull; this.SMBIOSMajorVersion = source.SMBIOSMajorVersion; } catch (Exception exception) { _Logger.Error("Win32_BIOSModel.SMBIOSMajorVersion", exception); }
            try { this.IsSMBIOSMinorVersionNull = source.IsSMBIOSMinorVersionNull; this.SMBIOSMinorVersion = source.SMBIOSMinorVersion; } catch (Exception exception) { _Logger.Error("Win32_BIOSModel.SMBIOSMinorVersion", exception); }
            try { this.IsSMBIOSPresentNull = source.IsSMBIOSPresentNull; this.SMBIOSPresent = source.SMBIOSPresent; } catch (Exception exception) { _Logger.Error("Win32_BIOSModel.SMBIOSPresent", exception); }
            try { this.SoftwareElementID = source.SoftwareElementID; } catch (Exception exception) { _Logger.Error("Win32_BIOSModel.SoftwareElementID", exception); }
            try { this.Status = source.Status; } catch (Exception exception) { _Logger.Error("Win32_BIOSModel.Status", exception); }
            try { this.IsSystemBiosMajorVersionNull = source.IsSystemBiosMajorVersionNull; this.SystemBiosMajorVersion = source.SystemBiosMajorVersion; } catch (Exception exception) { _Logger.Error("Win32_BIOSModel.SystemBiosMajorVersion", exception); }
            try { this.IsSystemBiosMinorVersionNull = source.IsSystemBiosMinorVersionNull; this.SystemBiosMinorVersion = source.SystemBiosMinorVersion; } catch (Exception exception) { _Logger.Error("Win32_BIOSModel.SystemBiosMinorVersion", exception); }
            try { this.Version = source.Version; } catch (Exception exception) { _Logger.Error("Win32_BIOSModel.Version", exception); }
        }

        /// <summary>
        /// Copies the selected properties.
        /// </summary>
        /// <param name="source">The WMI instance.</param>
        /// <param name="selectedProperties">The property names.</param>
        public Win32_BIOSModelFinal(Torritix.Obviria.FrameworkCore.WMI.BIOS source, string[] selectedProperties)
        {
            // selectedProperties must not be null: the loop itself is outside any try, so a null
            // array throws before anything is copied. An empty array copies nothing.
            foreach (var propertyName in selectedProperties)
            {
                // The try is inside the loop, so a getter that throws for one name is logged under
                // that name and the remaining names are still processed.
                try
                {
                    // The string switch matches names exactly and case-sensitively. A name with
                    // other casing, such as "caption", or a name not listed here matches no case,
                    // so it copies nothing and logs nothing. A name listed twice is copied twice
                    // with the same result.
                    switch (propertyName)
                    {
                        case "BIOSVersion":
                            this.BIOSVersion = source.BIOSVersion;
                            break;
                        case "Caption":
                            this.Caption = source.Caption;
                            break;
                        case "Description":
                            this.Description = source.Description;
                            break;
                        case "Manufacturer":
                            this.Manufacturer = source.Manufacturer;
                            break;
                        case "Name":
                            this.Name = source.Name;
                            break;
                        case "PrimaryBIOS":
                            // As in the full copy, the null flag is copied with its value under
                            // one name, so asking for "PrimaryBIOS" brings both across.
                            this.IsPrimaryBIOSNull = source.IsPrimaryBIOSNull; this.PrimaryBIOS = source.PrimaryBIOS;
                            break;
                        case "ReleaseDate":
                            this.IsReleaseDateNull = source.IsReleaseDateNull; this.ReleaseDate = source.ReleaseDate;
                            break;
                        case "SerialNumber":
                            this.SerialNumber = source.SerialNumber;
                            break;
                        case "SMBIOSBIOSVersion":
                            this.SMBIOSBIOSVersion = source.SMBIOSBIOSVersion;
                            break;
                        case "SMBIOSMajorVersion":
                            this.IsSMBIOSMajorVersionNull = source.IsSMBIOSMajorVersionNull; this.SMBIOSMajorVersion = source.SMBIOSMajorVersion;
                            break;
                        case "SMBIOSMinorVersion":
                            this.IsSMBIOSMinorVersionNull = source.IsSMBIOSMinorVersionNull; this.SMBIOSMinorVersion = source.SMBIOSMinorVersion;
                            break;
                        case "SMBIOSPresent":
                            this.IsSMBIOSPresentNull = source.IsSMBIOSPresentNull; this.SMBIOSPresent = source.SMBIOSPresent;
                            break;
                        case "SoftwareElementID":
                            this.SoftwareElementID = source.SoftwareElementID;
                            break;
                        case "Status":
                            this.Status = source.Status;
                            break;
                        case "SystemBiosMajorVersion":
                            this.IsSystemBiosMajorVersionNull = source.IsSystemBiosMajorVersionNull; this.SystemBiosMajorVersion = source.SystemBiosMajorVersion;
                            break;
                        case "SystemBiosMinorVersion":
                            this.IsSystemBiosMinorVersionNull = source.IsSystemBiosMinorVersionNull; this.SystemBiosMinorVersion = source.SystemBiosMinorVersion;
                            break;
                        case "Version":
                            this.Version = source.Version;
                            break;
                        // Unlike the full copy, the class name and namespace are copied only when
                        // asked for; any property whose name is missing from selectedProperties is
                        // left unset.
                        case "ManagementClassName":
                            this.ManagementClassName = source.ManagementClassName;
                            break;
                        case "OriginatingNamespace":
                            this.OriginatingNamespace = source.OriginatingNamespace;
                            break;
                    }
                }
                catch (Exception exception) { _Logger.Error("Win32_BIOSModel." + propertyName, exception); }
            }
        }
    }
}
