using System;
using System.IO;
using System.Reflection;
using Torritix.Obviria.FrameworkCore.ApplicationModel;
using Torritix.Obviria.Logger;
using Torritix.Obviria.Update.Custom.Loader;

namespace Torritix.Obviria.Update.Plugin
{
    /// <summary>
    /// Holds one plugin in its own application domain, where an <see cref="EmbeddedPluginContainer"/> loads it.
    /// </summary>
    internal sealed class PluginContainer : AppDomainModuleContainer<EmbeddedPluginContainer>
    {
        /// <summary>Gets a value indicating whether the loaded DLL holds a plugin (a module GUID and an IUpdatePlugin).</summary>
        public bool HasPlugin
        {
            get
            {
                try
                {
                    return this.Container != null && this.ModuleGuid != Guid.Empty && this.Container.UniqueID != Guid.Empty;
                }
                catch (NullReferenceException)
                {
                    // The embedded container found no IUpdatePlugin implementation.
                    return false;
                }
            }
        }

        /// <inheritdoc />
        protected override CrossAppDomainDelegate[] GetAppDomainInitializeDelegates()
        {
            // The plugin's domain resolves this module (and the plugin's references to it) from the module's folder.
            return new CrossAppDomainDelegate[] { new ModuleResolver(typeof(PluginContainer).Assembly.Location).Install };
        }

        /// <inheritdoc />
        protected override void OnLoadException(Exception exception)
        {
            _Logger.Error($"Unable to load plugin '{this.ModulePathName}'", exception);
        }

        /// <summary>Resolves the assemblies of a folder in the domain it is installed in.</summary>
        [Serializable]
        private sealed class ModuleResolver
        {
            private readonly string _ModulePath;

            public ModuleResolver(string modulePath)
            {
                this._ModulePath = modulePath;
            }

            public void Install()
            {
                string folder = Path.GetDirectoryName(this._ModulePath);
                AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
                {
                    string candidate = Path.Combine(folder, new AssemblyName(args.Name).Name + ".dll");
                    return File.Exists(candidate) ? Assembly.LoadFrom(candidate) : null;
                };
            }
        }

        private static readonly ILog _Logger = LogManager.GetLogger(typeof(PluginContainer));
    }
}
