using System.ServiceModel;

namespace Torritix.Obviria.WindowsManagement
{
    /// <summary>
    /// The WCF contract of the WindowsManagement.Principal service for the WMI class Win32_BIOS.
    /// </summary>
    [ServiceContract]
    public interface IWin32_BIOS
    {
        /// <summary>
        /// Gets the instance with all properties.
        /// </summary>
        /// <returns>The WMI values.</returns>
        [OperationContract]
        Win32_BIOSModel Get();

        /// <summary>
        /// Gets the instance with the selected properties only.
        /// </summary>
        /// <param name="selectedProperties">The property names.</param>
        /// <returns>The WMI values.</returns>
        [OperationContract(Name = "GetSelected")]
        Win32_BIOSModel Get(string[] selectedProperties);
    }
}
