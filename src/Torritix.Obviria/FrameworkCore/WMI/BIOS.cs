using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Torritix.Obviria.FrameworkCore.WMI
{
    /// <summary>
    /// The strongly typed wrapper of the WMI class root\CIMV2:Win32_BIOS.
    /// </summary>
    public class BIOS
    {
        private const string _ClassName = "Win32_BIOS";
        private const string _Namespace = @"root\CIMV2";
        private readonly ManagementInstance _Instance;

        private BIOS(ManagementInstance instance)
        {
            _Instance = instance;
        }

        /// <summary>Gets the WMI class name.</summary>
        public string ManagementClassName => _Instance.ClassName;

        /// <summary>Gets the WMI namespace of the class.</summary>
        public string OriginatingNamespace => _Namespace;

        /// <summary>Gets BIOSVersion.</summary>
        public string[] BIOSVersion => _Instance.Value<string[]>("BIOSVersion");

        /// <summary>Gets Caption.</summary>
        public string Caption => _Instance.Value<string>("Caption");

        /// <summary>Gets Description.</summary>
        public string Description => _Instance.Value<string>("Description");

        /// <summary>Gets Manufacturer.</summary>
        public string Manufacturer => _Instance.Value<string>("Manufacturer");

        /// <summary>Gets Name.</summary>
        public string Name => _Instance.Value<string>("Name");

        /// <summary>Gets PrimaryBIOS.</summary>
        public bool PrimaryBIOS => _Instance.Value<bool>("PrimaryBIOS");

        /// <summary>Gets a value indicating whether WMI holds no PrimaryBIOS.</summary>
        public bool IsPrimaryBIOSNull => _Instance.IsNull("PrimaryBIOS");

        /// <summary>Gets ReleaseDate.</summary>
        public DateTime ReleaseDate => _Instance.Value<DateTime>("ReleaseDate");

        /// <summary>Gets a value indicating whether WMI holds no ReleaseDate.</summary>
        public bool IsReleaseDateNull => _Instance.IsNull("ReleaseDate");

        /// <summary>Gets SerialNumber.</summary>
        public string SerialNumber => _Instance.Value<string>("SerialNumber");

        /// <summary>Gets SMBIOSBIOSVersion.</summary>
        public string SMBIOSBIOSVersion => _Instance.Value<string>("SMBIOSBIOSVersion");

        /// <summary>Gets SMBIOSMajorVersion.</summary>
        public ushort SMBIOSMajorVersion => _Instance.Value<ushort>("SMBIOSMajorVersion");

        /// <summary>Gets a value indicating whether WMI holds no SMBIOSMajorVersion.</summary>
        public bool IsSMBIOSMajorVersionNull => _Instance.IsNull("SMBIOSMajorVersion");

        /// <summary>Gets SMBIOSMinorVersion.</summary>
        public ushort SMBIOSMinorVersion => _Instance.Value<ushort>("SMBIOSMinorVersion");

        /// <summary>Gets a value indicating whether WMI holds no SMBIOSMinorVersion.</summary>
        public bool IsSMBIOSMinorVersionNull => _Instance.IsNull("SMBIOSMinorVersion");

        /// <summary>Gets SMBIOSPresent.</summary>
        public bool SMBIOSPresent => _Instance.Value<bool>("SMBIOSPresent");

        /// <summary>Gets a value indicating whether WMI holds no SMBIOSPresent.</summary>
        public bool IsSMBIOSPresentNull => _Instance.IsNull("SMBIOSPresent");

        /// <summary>Gets SoftwareElementID.</summary>
        public string SoftwareElementID => _Instance.Value<string>("SoftwareElementID");

        /// <summary>Gets Status.</summary>
        public string Status => _Instance.Value<string>("Status");

        /// <summary>Gets SystemBiosMajorVersion.</summary>
        public byte SystemBiosMajorVersion => _Instance.Value<byte>("SystemBiosMajorVersion");

        /// <summary>Gets a value indicating whether WMI holds no SystemBiosMajorVersion.</summary>
        public bool IsSystemBiosMajorVersionNull => _Instance.IsNull("SystemBiosMajorVersion");

        /// <summary>Gets SystemBiosMinorVersion.</summary>
        public byte SystemBiosMinorVersion => _Instance.Value<byte>("SystemBiosMinorVersion");

        /// <summary>Gets a value indicating whether WMI holds no SystemBiosMinorVersion.</summary>
        public bool IsSystemBiosMinorVersionNull => _Instance.IsNull("SystemBiosMinorVersion");

        /// <summary>Gets Version.</summary>
        public string Version => _Instance.Value<string>("Version");

        /// <summary>
        /// Gets all instances of the class.
        /// </summary>
        /// <returns>The instances.</returns>
        public static BIOSCollection GetInstances()
        {
            return new BIOSCollection(ManagementInstance.GetInstances(_Namespace, _ClassName).Select(instance => new BIOS(instance)).ToList());
        }

        /// <summary>
        /// The instances of the class.
        /// </summary>
        public class BIOSCollection : ReadOnlyCollection<BIOS>
        {
            internal BIOSCollection(IList<BIOS> instances)
                : base(instances)
            {
            }
        }
    }
}
