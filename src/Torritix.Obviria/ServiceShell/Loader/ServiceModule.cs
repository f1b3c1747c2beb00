using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;

namespace Torritix.Obviria.ServiceShell.Loader
{
    /// <summary>
    /// How a service module DLL declares itself:
    /// its name is the simple name of its assembly (for example "WindowsManagement.Principal"), its GUID is its
    /// <c>[assembly: Guid]</c>, and its services are its non-nested concrete classes marked
    /// <see cref="ServiceBehaviorAttribute"/> that implement interfaces marked <see cref="ServiceContractAttribute"/>
    /// (one endpoint per contract).
    /// </summary>
    public static class ServiceModule
    {
        /// <summary>The name suffix of the principal (core) service modules.</summary>
        public const string PrincipalSuffix = ".Principal";

        /// <summary>Returns the module GUID of the assembly, or null when it has no <c>[assembly: Guid]</c>.</summary>
        public static Guid? GetModuleGuid(Assembly assembly)
        {
            GuidAttribute guidAttribute = assembly.GetCustomAttribute<GuidAttribute>();
            return guidAttribute != null ? Guid.Parse(guidAttribute.Value) : (Guid?)null;
        }

        /// <summary>Returns the service classes of the module.</summary>
        public static IEnumerable<Type> GetServiceTypes(Assembly assembly)
        {
            return GetLoadableTypes(assembly).Where(type =>
                (type.DeclaringType == null) && type.IsClass && !type.IsAbstract &&
                (type.GetCustomAttribute<ServiceBehaviorAttribute>() != null) &&
                GetContractTypes(type).Any());
        }

        /// <summary>Returns the service contracts that the service class implements.</summary>
        public static IEnumerable<Type> GetContractTypes(Type serviceType)
        {
            return serviceType.GetInterfaces().Where(item => item.GetCustomAttribute<ServiceContractAttribute>(false) != null);
        }

        private static IEnumerable<Type> GetLoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException exception)
            {
                return exception.Types.Where(type => type != null);
            }
        }
    }
}
