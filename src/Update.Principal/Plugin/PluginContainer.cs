using System;
using System.IO;
using Torritix.Obviria.FrameworkCore.ApplicationModel;
using Torritix.Obviria.Logger;
using Torritix.Obviria.Update.Custom.Loader;

namespace Torritix.Obviria.Update.Plugin
{
    /// <summary>
    /// Holds one plugin in an application domain of its own, where an <see cref="EmbeddedPluginContainer"/> loads it.
    /// The domain has the service's application base and probes the module's folder as well, so that it finds this
    /// module (which the plugin and the embedded container come from) beside the shared library.
    /// </summary>
    internal sealed class PluginContainer
    {
        private readonly object _Sync = new object();

        private AppDomain _AppDomain;

        /// <summary>Gets the embedded container in the plugin's domain (a remoting proxy); null before a load.</summary>
        public EmbeddedPluginContainer Container { get; private set; }

        /// <summary>Gets the plugin file.</summary>
        public string ModulePathName { get; private set; }

        /// <summary>Gets a value indicating whether the loaded DLL holds a plugin (a module GUID and an IUpdatePlugin).</summary>
        public bool HasPlugin
        {
            get
            {
                try
                {
                    return this.Container != null && this.Container.ModuleGuid != Guid.Empty && this.Container.UniqueID != Guid.Empty;
                }
                catch (NullReferenceException)
                {
                    // The embedded container found no IUpdatePlugin implementation.
                    return false;
                }
            }
        }

        /// <summary>Creates the plugin's domain and loads the plugin there.</summary>
        /// <param name="modulePathName">The plugin file.</param>
        /// <returns>True when loaded.</returns>
        public bool Load(string modulePathName)
        {
            lock (this._Sync)
            {
                if (this._AppDomain != null)
                {
                    throw new InvalidOperationException("Unload must be called before next Load");
                }

                this.ModulePathName = Path.GetFullPath(modulePathName);
                try
                {
                    string applicationBase = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
                    string moduleFolder = Path.GetDirectoryName(typeof(PluginContainer).Assembly.Location);
                    var setup = new AppDomainSetup
                    {
                        ApplicationBase = applicationBase,
                        ConfigurationFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile,
                        ApplicationName = Path.GetFileNameWithoutExtension(this.ModulePathName),
                        PrivateBinPath = GetRelativeFolder(applicationBase, moduleFolder),
                    };

                    this._AppDomain = AppDomain.CreateDomain(setup.ApplicationName + " (" + Guid.NewGuid().ToString("N") + ")", null, setup);
                    var container = (EmbeddedPluginContainer)this._AppDomain.CreateInstanceAndUnwrap(
                        typeof(EmbeddedPluginContainer).Assembly.FullName, typeof(EmbeddedPluginContainer).FullName);
                    this.Container = container;
                    return container.Load(this.ModulePathName);
                }
                catch (Exception ex)
                {
                    _Logger.Error($"Unable to load plugin '{this.ModulePathName}'", ex);
                    return false;
                }
            }
        }

        /// <summary>Unloads the plugin and its domain.</summary>
        /// <param name="unloadReason">Why the plugin is unloaded.</param>
        public void Unload(ModuleUnloadReason unloadReason)
        {
            lock (this._Sync)
            {
                EmbeddedPluginContainer container = this.Container;
                this.Container = null;
                try
                {
                    container?.Unload(unloadReason);
                }
                catch (Exception ex)
                {
                    _Logger.Warn($"Plugin '{this.ModulePathName}' failed to unload", ex);
                }

                AppDomain appDomain = this._AppDomain;
                this._AppDomain = null;
                if (appDomain != null)
                {
                    try
                    {
                        AppDomain.Unload(appDomain);
                    }
                    catch (Exception ex)
                    {
                        _Logger.Warn($"The domain of plugin '{this.ModulePathName}' failed to unload", ex);
                    }
                }
            }
        }

        /// <summary>The module folder relative to the application base, for the domain's private probing path.</summary>
        private static string GetRelativeFolder(string applicationBase, string moduleFolder)
        {
            string baseFolder = Path.GetFullPath(applicationBase).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string folder = Path.GetFullPath(moduleFolder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return folder.StartsWith(baseFolder, StringComparison.Ordinal) ? folder.Substring(baseFolder.Length).TrimEnd(Path.DirectorySeparatorChar) : null;
        }

        private static readonly ILog _Logger = LogManager.GetLogger(typeof(PluginContainer));
    }
}
