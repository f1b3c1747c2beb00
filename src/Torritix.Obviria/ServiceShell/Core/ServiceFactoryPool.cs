using System;
using System.Collections.Concurrent;
using Torritix.Obviria.ServiceShell.Core.Channels.WCFServiceModel;

namespace Torritix.Obviria.ServiceShell.Core
{
    /// <summary>
    /// The clients' way to a service module: one <see cref="IServiceFactory"/> per module name
    /// (for example "Update.Principal"), kept for the process.
    /// </summary>
    public static class ServiceFactoryPool
    {
        private static readonly ConcurrentDictionary<string, IServiceFactory> _Factories =
            new ConcurrentDictionary<string, IServiceFactory>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Returns the service factory of the module.</summary>
        /// <param name="moduleName">The module's name, the simple name of its assembly.</param>
        public static IServiceFactory Get(string moduleName)
        {
            if (string.IsNullOrWhiteSpace(moduleName))
            {
                throw new ArgumentNullException(nameof(moduleName));
            }

            return _Factories.GetOrAdd(moduleName, name => new ServiceFactory(name));
        }
    }
}
