using Torritix.Obviria.FrameworkCore.ApplicationModel;
using Torritix.Obviria.Update.Custom;

namespace Torritix.Obviria.Update.Plugin
{
    /// <summary>
    /// The host's side of <see cref="IUpdatePluginContext"/>: it lives in the service's domain and reaches the
    /// plugin's domain by remoting (there wrapped in an UpdatePluginContextProxy).
    /// </summary>
    internal sealed class UpdatePluginContext : CustomLifetimeMarshalByRefObject, IUpdatePluginContext
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UpdatePluginContext"/> class.
        /// </summary>
        /// <param name="downloadPath">The folder the host downloads the plugin's files to.</param>
        public UpdatePluginContext(string downloadPath)
        {
            this.DownloadPath = downloadPath;
        }

        /// <inheritdoc />
        public event StateChangedEventHandler StateChanged;

        /// <inheritdoc />
        public string DownloadPath { get; }

        /// <summary>Tells the plugin that the host reached a stage for one of its files.</summary>
        /// <param name="e">The stage and the file.</param>
        public void OnStateChanged(StateChangedEventArgs e)
        {
            this.StateChanged?.Invoke(this, e);
        }
    }
}
