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
        private static readonly Logger.ILog _Logger = Logger.LogManager.GetLogger(typeof(Win32_BIOSModelFinal));

        /// <summary>
        /// Copies every property.
        /// </summary>
        /// <param name="source">The WMI instance.</param>
        public Win32_BIOSModelFinal(Torritix.Obviria.FrameworkCore.WMI.BIOS source)
        {
            try { this.ManagementClassName = source.ManagementClassName; } catch (Exception exC) { _Logger.Error("Win32_BIOSModel.ManagementClassName", exC); }
            try { this.OriginatingNamespace = source.OriginatingNamespace; } catch (Exception exC) { _Logger.Error("Win32_BIOSModel.OriginatingNamespace", exC); }
            try { this.BIOSVersion = source.BIOSVersion; } catch (Exception exC) { _Logger.Error("Win32_BIOSModel.BIOSVersion", exC); }
            try { this.Caption = source.Caption; } catch (Exception exC) { _Logger.Error("Win32_BIOSModel.Caption", exC); }
            try { this.Description = source.Description; } catch (Exception exC) { _Logger.Error("Win32_BIOSModel.Description", exC); }
            try { this.Manufacturer = source.Manufacturer; } catch (Exception exC) { _Logger.Error("Win32_BIOSModel.Manufacturer", exC); }
            try { this.Name = source.Name; } catch (Exception exC) { _Logger.Error("Win32_BIOSModel.Name", exC); }
            try { this.IsPrimaryBIOSNull = source.IsPrimaryBIOSNull; this.PrimaryBIOS = source.PrimaryBIOS; } catch (Exception exC) { _Logger.Error("Win32_BIOSModel.PrimaryBIOS", exC); }
            try { this.IsReleaseDateNull = source.IsReleaseDateNull; this.ReleaseDate = source.ReleaseDate; } catch (Exception exC) { _Logger.Error("Win32_BIOSModel.ReleaseDate", exC); }
            try { this.SerialNumber = source.SerialNumber; } catch (Exception exC) { _Logger.Error("Win32_BIOSModel.SerialNumber", exC); }
            try { this.SMBIOSBIOSVersion = source.SMBIOSBIOSVersion; } catch (Exception exC) { _Logger.Error("Win32_BIOSModel.SMBIOSBIOSVersion", exC); }
            try { this.IsSMBIOSMajorVersionNull = source.IsSMBIOSMajorVersionNull; this.SMBIOSMajorVersion = source.SMBIOSMajorVersion; } catch (Exception exC) { _Logger.Error("Win32_BIOSModel.SMBIOSMajorVersion", exC); }
            try { this.IsSMBIOSMinorVersionNull = source.IsSMBIOSMinorVersionNull; this.SMBIOSMinorVersion = source.SMBIOSMinorVersion; } catch (Exception exC) { _Logger.Error("Win32_BIOSModel.SMBIOSMinorVersion", exC); }
            try { this.IsSMBIOSPresentNull = source.IsSMBIOSPresentNull; this.SMBIOSPresent = source.SMBIOSPresent; } catch (Exception exC) { _Logger.Error("Win32_BIOSModel.SMBIOSPresent", exC); }
            try { this.SoftwareElementID = source.SoftwareElementID; } catch (Exception exC) { _Logger.Error("Win32_BIOSModel.SoftwareElementID", exC); }
            try { this.Status = source.Status; } catch (Exception exC) { _Logger.Error("Win32_BIOSModel.Status", exC); }
            try { this.IsSystemBiosMajorVersionNull = source.IsSystemBiosMajorVersionNull; this.SystemBiosMajorVersion = source.SystemBiosMajorVersion; } catch (Exception exC) { _Logger.Error("Win32_BIOSModel.SystemBiosMajorVersion", exC); }
            try { this.IsSystemBiosMinorVersionNull = source.IsSystemBiosMinorVersionNull; this.SystemBiosMinorVersion = source.SystemBiosMinorVersion; } catch (Exception exC) { _Logger.Error("Win32_BIOSModel.SystemBiosMinorVersion", exC); }
            try { this.Version = source.Version; } catch (Exception exC) { _Logger.Error("Win32_BIOSModel.Version", exC); }
        }

        /// <summary>
        /// Copies the selected properties.
        /// </summary>
        /// <param name="source">The WMI instance.</param>
        /// <param name="selectedProperties">The property names.</param>
        public Win32_BIOSModelFinal(Torritix.Obviria.FrameworkCore.WMI.BIOS source, string[] selectedProperties)
        {
            foreach (var Property in selectedProperties)
            {
                try
                {
                    switch (Property)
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
                        case "ManagementClassName":
                            this.ManagementClassName = source.ManagementClassName;
                            break;
                        case "OriginatingNamespace":
                            this.OriginatingNamespace = source.OriginatingNamespace;
                            break;
                    }
                }
                catch (Exception exC) { _Logger.Error("Win32_BIOSModel." + Property, exC); }
            }
        }
    }
}
