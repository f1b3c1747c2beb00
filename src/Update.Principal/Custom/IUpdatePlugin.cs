using System;
using System.Threading;
using System.Threading.Tasks;

namespace Torritix.Obviria.Update.Custom
{
    /// <summary>
    /// An update plugin: a DLL with an <c>[assembly: Guid]</c> and one class implementing this interface, which the
    /// update service loads into its own application domain. It names the files it needs (manifest), says which
    /// updates apply from them (file info) and installs them (update).
    /// </summary>
    public interface IUpdatePlugin
    {
        /// <summary>Gets the plugin's identifier; the updates it offers carry it as their plugin ID.</summary>
        Guid UniqueID { get; }

        /// <summary>Gets the plugin's display name.</summary>
        string DisplayName { get; }

        /// <summary>Prepares the plugin.</summary>
        /// <param name="context">The host's context.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>True when the plugin can be used.</returns>
        Task<bool> InitializeAsync(IUpdatePluginContext context, CancellationToken cancellationToken);

        /// <summary>Gets the manifest files the plugin needs downloaded.</summary>
        /// <param name="progress">The progress.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The files to download.</returns>
        Task<RequestInfo> GetManifestInfoAsync(IProgress<RequestProgressInfo> progress, CancellationToken cancellationToken);

        /// <summary>Gets the updates that apply, from the downloaded manifest files.</summary>
        /// <param name="manifestInfo">The downloaded manifest files.</param>
        /// <param name="progress">The progress.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The update files (grouped per update).</returns>
        Task<RequestInfo> GetFileInfoAsync(ResponseInfo manifestInfo, IProgress<RequestProgressInfo> progress, CancellationToken cancellationToken);

        /// <summary>Installs updates from their downloaded files.</summary>
        /// <param name="fileInfo">The downloaded update files.</param>
        /// <param name="progress">The progress.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The result of each update.</returns>
        Task<UpdateInfo> UpdateAsync(ResponseInfo fileInfo, IProgress<UpdateProgressInfo> progress, CancellationToken cancellationToken);

        /// <summary>Releases what the plugin holds before it is unloaded.</summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The task.</returns>
        Task CleanupAsync(CancellationToken cancellationToken);
    }

    /// <summary>
    /// What the update service offers a plugin.
    /// </summary>
    public interface IUpdatePluginContext
    {
        /// <summary>Raised when the host reaches a stage for a file of the plugin (for example downloaded).</summary>
        event StateChangedEventHandler StateChanged;

        /// <summary>Gets the folder that the host downloads the plugin's files to.</summary>
        string DownloadPath { get; }
    }

    /// <summary>Handles <see cref="IUpdatePluginContext.StateChanged"/>.</summary>
    /// <param name="sender">The context.</param>
    /// <param name="e">The stage and the file.</param>
    public delegate void StateChangedEventHandler(object sender, StateChangedEventArgs e);
}
