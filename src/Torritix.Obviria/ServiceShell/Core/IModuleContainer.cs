using System;
using System.ServiceModel;

namespace Torritix.Obviria.ServiceShell.Core
{
    /// <summary>
    /// The service shell's WCF service ("ModuleContainer" endpoint): registers service modules and tells clients
    /// where their services are.
    /// </summary>
    [ServiceContract]
    public interface IModuleContainer
    {
        /// <summary>
        /// Loads and registers the module file (signature-checked), or adds a reference to it if it is registered.
        /// </summary>
        /// <param name="assemblyPathName">The module file.</param>
        /// <param name="autoUnregister">Release this reference once the module goes idle.</param>
        /// <returns>The module's descriptor, or null if it was not loaded.</returns>
        [OperationContract]
        ServiceFactoryDescriptor Register(string assemblyPathName, bool autoUnregister);

        /// <summary>Returns the descriptor of the primary module with this GUID, or null.</summary>
        [OperationContract(Name = "RequestByGuid")]
        ServiceFactoryDescriptor Request(Guid moduleGuid);

        /// <summary>Returns the descriptor of the primary module with this name, or null.</summary>
        [OperationContract(Name = "RequestByName")]
        ServiceFactoryDescriptor Request(string moduleName);

        /// <summary>Releases one reference of the registration; the last one unloads the module.</summary>
        /// <returns>True if the token was registered.</returns>
        [OperationContract]
        bool Unregister(Guid token);
    }
}
