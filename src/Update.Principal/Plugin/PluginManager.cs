using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Obviria.FrameworkCore.ApplicationModel;
using Torritix.Obviria.FrameworkCore.Utility;
using Torritix.Obviria.Logger;
using Torritix.Obviria.Verification;

namespace Torritix.Obviria.Update.Plugin
{
    /// <summary>
    /// Loads the update plugins of a group, each into its own application domain, initializes them and unloads
    /// them again. The global group's plugins are the Torritix-signed DLLs of the <c>Plugins</c> folder beside the
    /// module; the local group's those of the service's local plugin folder.
    /// </summary>
    internal sealed class PluginManager
    {
        /// <summary>The folder name of the plugins beside the module.</summary>
        public const string PLUGINS_FOLDER = "Plugins";

        private readonly object _Sync = new object();

        private readonly List<PluginHood> _PluginHoods = new List<PluginHood>();

        /// <summary>
        /// Initializes a new instance of the <see cref="PluginManager"/> class.
        /// </summary>
        /// <param name="pluginGroup">The plugin group.</param>
        public PluginManager(PluginGroup pluginGroup)
        {
            this.PluginGroup = pluginGroup;
        }

        /// <summary>Gets the plugin group.</summary>
        public PluginGroup PluginGroup { get; }

        /// <summary>Gets the folder the plugins of the group are loaded from.</summary>
        public string PluginFolder => this.PluginGroup == PluginGroup.Global
            ? Path.Combine(Path.GetDirectoryName(typeof(PluginManager).Assembly.Location), PLUGINS_FOLDER)
            : Path.Combine(FilePathUtility.TempPath, "LocalPlugins");

        /// <summary>Gets the loaded and initialized plugins.</summary>
        public IEnumerable<PluginHood> PluginHoodList
        {
            get
            {
                lock (this._Sync)
                {
                    return this._PluginHoods.ToList();
                }
            }
        }

        /// <summary>
        /// Loads and initializes the plugins of the group's folder; an unsigned plugin, or one that fails to load or
        /// initialize, is left out.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The task.</returns>
        public Task LoadAsync(CancellationToken cancellationToken)
        {
            return Task.Run(async () =>
            {
                string folder = this.PluginFolder;
                if (!Directory.Exists(folder))
                {
                    _Logger.Info($"No {this.PluginGroup} plugins: '{folder}' does not exist");
                    return;
                }

                foreach (string pluginFile in Directory.GetFiles(folder, "*.dll"))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    if (!VerificationProvider.IsTorritixSigned(pluginFile))
                    {
                        _Logger.Error($"Plugin '{pluginFile}' is not loaded because its signature is not valid");
                        continue;
                    }

                    var container = new PluginContainer();
                    if (!container.Load(pluginFile) || !container.HasPlugin)
                    {
                        _Logger.Error($"Plugin '{pluginFile}' could not be loaded");
                        container.Unload(ModuleUnloadReason.Stop);
                        continue;
                    }

                    var hood = new PluginHood(container, new UpdatePluginContext(Torritix.Obviria.UserSettings.Configuration.Settings.General.ServiceUniquePluginDownloadPath(out _)));
                    try
                    {
                        if (await hood.Plugin.InitializeAsync(hood.PluginContext, cancellationToken).ConfigureAwait(false))
                        {
                            lock (this._Sync)
                            {
                                this._PluginHoods.Add(hood);
                            }

                            _Logger.Info($"Plugin '{hood.Plugin.DisplayName}' [{hood.Plugin.UniqueID}] loaded from '{pluginFile}'");
                            continue;
                        }

                        _Logger.Warn($"Plugin '{pluginFile}' declined to initialize");
                    }
                    catch (Exception ex) when (!(ex is OperationCanceledException))
                    {
                        _Logger.Error($"Plugin '{pluginFile}' failed to initialize", ex);
                    }

                    container.Unload(ModuleUnloadReason.Stop);
                }
            });
        }

        /// <summary>Cleans up and unloads the loaded plugins.</summary>
        /// <param name="unloadReason">Why the plugins are unloaded.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The task.</returns>
        public async Task UnloadAsync(ModuleUnloadReason unloadReason, CancellationToken cancellationToken)
        {
            List<PluginHood> hoods;
            lock (this._Sync)
            {
                hoods = this._PluginHoods.ToList();
                this._PluginHoods.Clear();
            }

            foreach (PluginHood hood in hoods)
            {
                try
                {
                    await hood.Plugin.CleanupAsync(cancellationToken).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    _Logger.Warn($"Plugin '{hood.Container.ModulePathName}' failed to clean up", ex);
                }

                hood.Container.Unload(unloadReason);
                _Logger.Info($"Plugin '{hood.Container.ModulePathName}' unloaded ({unloadReason})");
            }
        }

        private static readonly ILog _Logger = LogManager.GetLogger(typeof(PluginManager));
    }
}
