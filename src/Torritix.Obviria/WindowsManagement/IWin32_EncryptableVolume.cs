using System.ServiceModel;

namespace Torritix.Obviria.WindowsManagement
{
    /// <summary>
    /// The WCF contract of the WindowsManagement.Principal service for the WMI class Win32_EncryptableVolume (BitLocker).
    /// </summary>
    [ServiceContract]
    public interface IWin32_EncryptableVolume
    {
        /// <summary>
        /// Gets all instances with all properties.
        /// </summary>
        /// <returns>The WMI values.</returns>
        [OperationContract]
        Win32_EncryptableVolumeModel[] Get();

        /// <summary>
        /// Gets all instances with the selected properties only.
        /// </summary>
        /// <param name="selectedProperties">The property names.</param>
        /// <returns>The WMI values.</returns>
        [OperationContract(Name = "GetSelected")]
        Win32_EncryptableVolumeModel[] Get(string[] selectedProperties);
    }
}
