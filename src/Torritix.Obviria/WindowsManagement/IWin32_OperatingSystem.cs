using System.ServiceModel;

namespace Torritix.Obviria.WindowsManagement
{
    /// <summary>
    /// The WCF contract of the WindowsManagement.Principal service for the WMI class Win32_OperatingSystem.
    /// </summary>
    [ServiceContract]
    public interface IWin32_OperatingSystem
    {
        /// <summary>
        /// Gets the instance with all properties.
        /// </summary>
        /// <returns>The WMI values.</returns>
        [OperationContract]
        Win32_OperatingSystemModel Get();

        /// <summary>
        /// Gets the instance with the selected properties only.
        /// </summary>
        /// <param name="selectedProperties">The property names.</param>
        /// <returns>The WMI values.</returns>
        [OperationContract(Name = "GetSelected")]
        Win32_OperatingSystemModel Get(string[] selectedProperties);

        /// <summary>
        /// Restarts the computer.
        /// </summary>
        [OperationContract]
        void Reboot();

        /// <summary>
        /// Registers the calling client process with the service's validated channel.
        /// </summary>
        /// <param name="processName">The client's main module name.</param>
        /// <param name="securityKey">The key the client obtained from ValidatedNamedPipeSecurity.InitSecurity().</param>
        [OperationContract]
        void InitSecurity(string processName, long securityKey);
    }
}
