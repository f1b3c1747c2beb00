using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Torritix.Obviria.Logger;
using Torritix.Obviria.ServiceShell.Loader;

namespace Torritix.Obviria.FrameworkCore.Validation
{
    /// <summary>
    /// Classifies module DLLs. It is created in a throw-away application domain, because it loads the DLLs it
    /// scans.
    /// </summary>
    public sealed class ModuleScanner : MarshalByRefObject
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(ModuleScanner));

        private string _ModuleFolderPath;

        /// <summary>
        /// Loads the DLL into this domain and tells what kind of module it is. Its dependencies are resolved from its
        /// folder until <see cref="Reset"/>.
        /// </summary>
        /// <param name="dllPath">The DLL file.</param>
        public ModuleType Scan(string dllPath)
        {
            string fullPath = Path.GetFullPath(dllPath);

            if (this._ModuleFolderPath == null)
            {
                AppDomain.CurrentDomain.AssemblyResolve += this.CurrentDomain_AssemblyResolve;
            }

            this._ModuleFolderPath = Path.GetDirectoryName(fullPath);

            Assembly assembly;
            try
            {
                AssemblyName.GetAssemblyName(fullPath);
                assembly = Assembly.LoadFrom(fullPath);
            }
            catch (BadImageFormatException)
            {
                _Logger.Debug($"'{fullPath}' is not a .NET assembly");
                return ModuleType.None;
            }
            catch (Exception exception)
            {
                _Logger.Warn($"'{fullPath}' cannot be loaded for validation", exception);
                return ModuleType.None;
            }

            if (ServiceModule.GetModuleGuid(assembly) == null)
            {
                _Logger.Debug($"'{fullPath}' declares no module GUID");
                return ModuleType.Unknown;
            }

            if (!ServiceModule.GetServiceTypes(assembly).Any())
            {
                return ModuleType.DLibrary;
            }

            return assembly.GetName().Name.EndsWith(ServiceModule.PrincipalSuffix, StringComparison.OrdinalIgnoreCase)
                ? ModuleType.ServiceCore
                : ModuleType.ServiceStub;
        }

        /// <summary>Ends the dependency resolution of the last scanned DLL.</summary>
        public void Reset()
        {
            if (this._ModuleFolderPath != null)
            {
                AppDomain.CurrentDomain.AssemblyResolve -= this.CurrentDomain_AssemblyResolve;
                this._ModuleFolderPath = null;
            }
        }

        private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            string candidate = Path.Combine(this._ModuleFolderPath ?? string.Empty, new AssemblyName(args.Name).Name + ".dll");
            return File.Exists(candidate) ? Assembly.LoadFrom(candidate) : null;
        }
    }
}
