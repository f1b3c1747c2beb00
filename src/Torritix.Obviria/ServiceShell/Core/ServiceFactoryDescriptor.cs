using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Torritix.Obviria.ServiceShell.Core
{
    /// <summary>
    /// Describes a registered service module: its registration token, its identity and the endpoints of its
    /// services. It crosses application domains and WCF.
    /// </summary>
    [Serializable]
    [DataContract]
    public sealed class ServiceFactoryDescriptor
    {
        /// <summary>Creates the descriptor of a module.</summary>
        public ServiceFactoryDescriptor(Guid token, Guid moduleGuid, string moduleName, IEnumerable<ServiceEndpointDescriptor> endpoints)
        {
            this.Token = token;
            this.ModuleGuid = moduleGuid;
            this.ModuleName = moduleName;
            this.Endpoints = endpoints.ToList();
        }

        /// <summary>The token of the registration (the key of <c>Unregister</c>).</summary>
        [DataMember]
        public Guid Token { get; private set; }

        /// <summary>The module's GUID.</summary>
        [DataMember]
        public Guid ModuleGuid { get; private set; }

        /// <summary>The module's name (the simple name of its assembly), for example "Update.Principal".</summary>
        [DataMember]
        public string ModuleName { get; private set; }

        /// <summary>One endpoint per service contract that the module serves.</summary>
        [DataMember]
        public List<ServiceEndpointDescriptor> Endpoints { get; private set; }

        /// <summary>Returns the endpoint of the contract, or null if the module does not serve it.</summary>
        /// <param name="contractType">The service contract interface.</param>
        public ServiceEndpointDescriptor FindEndpoint(Type contractType)
        {
            return this.Endpoints.FirstOrDefault(item => item.ContractName == contractType.FullName);
        }
    }

    /// <summary>
    /// The endpoint of one service contract of a module.
    /// </summary>
    [Serializable]
    [DataContract]
    public sealed class ServiceEndpointDescriptor
    {
        /// <summary>Creates the endpoint description.</summary>
        public ServiceEndpointDescriptor(string contractName, string address)
        {
            this.ContractName = contractName;
            this.Address = address;
        }

        /// <summary>The full name of the contract interface.</summary>
        [DataMember]
        public string ContractName { get; private set; }

        /// <summary>The endpoint address.</summary>
        [DataMember]
        public string Address { get; private set; }
    }
}
