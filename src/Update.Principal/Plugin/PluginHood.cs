using System;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Obviria.FrameworkCore.ApplicationModel;
using Torritix.Obviria.Update.Custom;
using Torritix.Obviria.Update.Custom.Loader;

namespace Torritix.Obviria.Update.Plugin
{
    /// <summary>
    /// A loaded plugin as the host uses it: the plugin (its calls carried into its domain) and the context the
    /// host gives it.
    /// </summary>
    internal sealed class PluginHood
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PluginHood"/> class.
        /// </summary>
        /// <param name="container">The plugin's container.</param>
        /// <param name="pluginContext">The context the host gives the plugin.</param>
        public PluginHood(PluginContainer container, UpdatePluginContext pluginContext)
        {
            this.Container = container;
            this.PluginContext = pluginContext;
            this.Plugin = new PluginProxy(container.Container);
        }

        /// <summary>Gets the plugin's container.</summary>
        public PluginContainer Container { get; }

        /// <summary>Gets the plugin.</summary>
        public IUpdatePlugin Plugin { get; }

        /// <summary>Gets the context the host gives the plugin.</summary>
        public UpdatePluginContext PluginContext { get; }

        /// <summary>Carries the calls of <see cref="IUpdatePlugin"/> into the plugin's domain.</summary>
        private sealed class PluginProxy : IUpdatePlugin
        {
            private readonly EmbeddedPluginContainer _Container;

            public PluginProxy(EmbeddedPluginContainer container)
            {
                this._Container = container;
                this.UniqueID = container.UniqueID;
                this.DisplayName = container.DisplayName;
            }

            public Guid UniqueID { get; }

            public string DisplayName { get; }

            public Task<bool> InitializeAsync(IUpdatePluginContext context, CancellationToken cancellationToken)
            {
                var bridge = new TaskBridge<bool>();
                this._Container.InitializeAsync(bridge, context, new CancellationTokenBridge(cancellationToken));
                return bridge.Task;
            }

            public Task<RequestInfo> GetManifestInfoAsync(IProgress<RequestProgressInfo> progress, CancellationToken cancellationToken)
            {
                var bridge = new TaskBridge<RequestInfo>();
                this._Container.GetManifestInfoAsync(bridge, progress, new CancellationTokenBridge(cancellationToken));
                return bridge.Task;
            }

            public Task<RequestInfo> GetFileInfoAsync(ResponseInfo manifestInfo, IProgress<RequestProgressInfo> progress, CancellationToken cancellationToken)
            {
                var bridge = new TaskBridge<RequestInfo>();
                this._Container.GetFileInfoAsync(bridge, manifestInfo, progress, new CancellationTokenBridge(cancellationToken));
                return bridge.Task;
            }

            public Task<UpdateInfo> UpdateAsync(ResponseInfo fileInfo, IProgress<UpdateProgressInfo> progress, CancellationToken cancellationToken)
            {
                var bridge = new TaskBridge<UpdateInfo>();
                this._Container.UpdateAsync(bridge, fileInfo, progress, new CancellationTokenBridge(cancellationToken));
                return bridge.Task;
            }

            public Task CleanupAsync(CancellationToken cancellationToken)
            {
                var bridge = new TaskBridge();
                this._Container.CleanupAsync(bridge, new CancellationTokenBridge(cancellationToken));
                return bridge.Task;
            }
        }
    }
}
