using System.ServiceModel;

namespace Torritix.Obviria.WindowsManagement
{
    /// <summary>
    /// The WCF contract of the WindowsManagement.Principal service for the WMI class Win32_ComputerSystem.
    /// </summary>
    [ServiceContract]
    public interface IComputerSystem
    {
        /// <summary>
        /// Gets the instance with all properties.
        /// </summary>
        /// <returns>The WMI values.</returns>
        [OperationContract]
        ComputerSystemModel Get();

        /// <summary>
        /// Gets the instance with the selected properties only.
        /// </summary>
        /// <param name="selectedProperties">The property names.</param>
        /// <returns>The WMI values.</returns>
        [OperationContract(Name = "GetSelected")]
        ComputerSystemModel Get(string[] selectedProperties);

        /// <summary>
        /// Gets the computer's manufacturer, mapped to a known brand where the OEM strings name one.
        /// </summary>
        /// <returns>The manufacturer, or "Exception: ..." when WMI fails.</returns>
        [OperationContract]
        string GetManufacturer();
    }
}
