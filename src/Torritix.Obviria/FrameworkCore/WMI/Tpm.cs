using System.Collections.Generic;
using System.Linq;

namespace Torritix.Obviria.FrameworkCore.WMI
{
    /// <summary>
    /// The strongly typed wrapper of the WMI class root\CIMV2\Security\MicrosoftTpm:Win32_Tpm.
    /// </summary>
    public class Tpm
    {
        private const string _ClassName = "Win32_Tpm";
        private const string _Namespace = @"root\CIMV2\Security\MicrosoftTpm";
        private readonly ManagementInstance _Instance;

        /// <summary>Gets the WMI class name.</summary>
        public string ManagementClassName => _Instance.ClassName;

        /// <summary>Gets the WMI namespace of the class.</summary>
        public string OriginatingNamespace => _Namespace;

        /// <summary>Gets IsActivated_InitialValue.</summary>
        public bool IsActivated_InitialValue => _Instance.Value<bool>("IsActivated_InitialValue");

        /// <summary>Gets a value indicating whether WMI holds no IsActivated_InitialValue.</summary>
        public bool IsIsActivated_InitialValueNull => _Instance.IsNull("IsActivated_InitialValue");

        /// <summary>Gets IsEnabled_InitialValue.</summary>
        public bool IsEnabled_InitialValue => _Instance.Value<bool>("IsEnabled_InitialValue");

        /// <summary>Gets a value indicating whether WMI holds no IsEnabled_InitialValue.</summary>
        public bool IsIsEnabled_InitialValueNull => _Instance.IsNull("IsEnabled_InitialValue");

        /// <summary>Gets IsOwned_InitialValue.</summary>
        public bool IsOwned_InitialValue => _Instance.Value<bool>("IsOwned_InitialValue");

        /// <summary>Gets a value indicating whether WMI holds no IsOwned_InitialValue.</summary>
        public bool IsIsOwned_InitialValueNull => _Instance.IsNull("IsOwned_InitialValue");

        /// <summary>Gets ManufacturerId.</summary>
        public uint ManufacturerId => _Instance.Value<uint>("ManufacturerId");

        /// <summary>Gets a value indicating whether WMI holds no ManufacturerId.</summary>
        public bool IsManufacturerIdNull => _Instance.IsNull("ManufacturerId");

        /// <summary>Gets ManufacturerVersion.</summary>
        public string ManufacturerVersion => _Instance.Value<string>("ManufacturerVersion");

        /// <summary>Gets ManufacturerVersionInfo.</summary>
        public string ManufacturerVersionInfo => _Instance.Value<string>("ManufacturerVersionInfo");

        /// <summary>Gets PhysicalPresenceVersionInfo.</summary>
        public string PhysicalPresenceVersionInfo => _Instance.Value<string>("PhysicalPresenceVersionInfo");

        /// <summary>Gets SpecVersion.</summary>
        public string SpecVersion => _Instance.Value<string>("SpecVersion");

        /// <summary>
        /// Binds to the computer's TPM (the one instance of the class).
        /// </summary>
        public Tpm()
        {
            _Instance = ManagementInstance.GetInstances(_Namespace, _ClassName).Single();
        }

        /// <summary>
        /// Asks the TPM whether it is activated.
        /// </summary>
        /// <param name="isActivated">Receives the answer.</param>
        /// <returns>The WMI result code (0: success).</returns>
        public uint IsActivated(out bool isActivated)
        {
            return Ask("IsActivated", out isActivated);
        }

        /// <summary>
        /// Asks the TPM whether it is enabled.
        /// </summary>
        /// <param name="isEnabled">Receives the answer.</param>
        /// <returns>The WMI result code (0: success).</returns>
        public uint IsEnabled(out bool isEnabled)
        {
            return Ask("IsEnabled", out isEnabled);
        }

        /// <summary>
        /// Asks the TPM whether it has an owner.
        /// </summary>
        /// <param name="isOwned">Receives the answer.</param>
        /// <returns>The WMI result code (0: success).</returns>
        public uint IsOwned(out bool isOwned)
        {
            return Ask("IsOwned", out isOwned);
        }

        private uint Ask(string methodName, out bool answer)
        {
            var outParameters = new Dictionary<string, object>();
            uint result = _Instance.Invoke(methodName, new Dictionary<string, object>(), outParameters);
            answer = result == 0 && (bool)ManagementInstance.Convert(outParameters[methodName], typeof(bool));
            return result;
        }
    }
}
