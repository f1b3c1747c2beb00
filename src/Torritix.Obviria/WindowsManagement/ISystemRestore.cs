using System.ServiceModel;

namespace Torritix.Obviria.WindowsManagement
{
    /// <summary>
    /// The WCF contract of the WindowsManagement.Principal service for the WMI class SystemRestore (restore points).
    /// </summary>
    [ServiceContract]
    public interface ISystemRestore
    {
        /// <summary>
        /// Gets all instances with all properties.
        /// </summary>
        /// <returns>The WMI values.</returns>
        [OperationContract]
        SystemRestoreModel[] Get();

        /// <summary>
        /// Gets all instances with the selected properties only.
        /// </summary>
        /// <param name="selectedProperties">The property names.</param>
        /// <returns>The WMI values.</returns>
        [OperationContract(Name = "GetSelected")]
        SystemRestoreModel[] Get(string[] selectedProperties);
    }
}
