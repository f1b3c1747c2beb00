/*
 * Offers a single update described by a manifest XML file kept next to the plugin assembly, within
 * the host's update pipeline. Initialization stores the host context and counts its state-change
 * events. The manifest request then downloads that file into the context's download folder. From a
 * successful download, the file step builds one update group. The update step reports a per-file
 * result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Torritix.Obviria.Update;
using Torritix.Obviria.Update.Custom;

// The plugin module's GUID: the loader takes only a DLL that declares one.
[assembly: Guid("8e4f2a61-0b7c-4d3e-9f15-6a2c8b7d4e90")]

namespace Torritix.Obviria.TestPlugin
{
    /// <summary>
    /// A test update plugin. Its manifest is <c>TestPlugin.manifest.xml</c> beside the plugin DLL, which it asks the
    /// host to download into the context's download folder; from the downloaded manifest it offers one update
    /// (<c>&lt;Update name="..." version="..." /&gt;</c>); installing reports success for each downloaded file.
    /// </summary>
    public sealed class TestUpdatePlugin : IUpdatePlugin
    {
        /// <summary>The manifest's file name.</summary>
        public const string ManifestFileName = "TestPlugin.manifest.xml";

        private IUpdatePluginContext _Context;

        private int _DownloadedFiles;

        /// <inheritdoc />
        public Guid UniqueID { get; } = new Guid("3d6b9c20-5e41-4a8f-b7d2-91c0e4f6a835");

        /// <inheritdoc />
        public string DisplayName => "Torritix Test Plugin";

        /// <inheritdoc />
        public Task<bool> InitializeAsync(IUpdatePluginContext context, CancellationToken cancellationToken)
        {
            _Context = context;
            // Counts every StateChanged raise on a shared field; GetFileInfoAsync offers nothing
            // until at least one has arrived, so InitializeAsync must run first.
            _Context.StateChanged += (sender, e) => Interlocked.Increment(ref _DownloadedFiles);
            return Task.FromResult(true);
        }

        /// <inheritdoc />
        public Task<RequestInfo> GetManifestInfoAsync(IProgress<RequestProgressInfo> progress, CancellationToken cancellationToken)
        {
            // A local path made into a Uri yields a file URI, so the host copies the manifest from
            // beside the DLL rather than fetching it remotely.
            string source = Path.Combine(Path.GetDirectoryName(typeof(TestUpdatePlugin).Assembly.Location), ManifestFileName);
            var item = new RequestItemInfo(new Uri(source), Path.Combine(_Context.DownloadPath, ManifestFileName));
            return Task.FromResult(new RequestInfo(new[] { item }));
        }

        /// <inheritdoc />
        public Task<RequestInfo> GetFileInfoAsync(ResponseInfo manifestInfo, IProgress<RequestProgressInfo> progress, CancellationToken cancellationToken)
        {
            var groups = new List<RequestGroupInfo>();
            // Failed downloads are skipped, and while no state change has been seen, every item is
            // filtered out and no group results.
            foreach (ResponseItemInfo item in manifestInfo.ResponseItemList.Where(item => item.State == ResponseState.Success && _DownloadedFiles > 0))
            {
                // The root element's id, releaseId, name and version attributes feed the group; if
                // id or version is missing, the null string makes the Guid or Version constructor
                // throw.
                XElement update = XDocument.Load(item.FilePathName).Root;
                groups.Add(new RequestGroupInfo(
                    new Guid((string)update.Attribute("id")), (string)update.Attribute("releaseId"), (string)update.Attribute("name"),
                    new Version((string)update.Attribute("version")), new DateTime(2026, 11, 1), Criticality.Recommended,
                    ComponentType.APPLICATION_CODE, "AP", "An update offered by the test plugin", 1024, null,
                    new[] { new RequestItemInfo(item.RequestUri, item.FilePathName) }));
            }

            // No loose files are requested; each group's only item is the already downloaded
            // manifest itself.
            return Task.FromResult(new RequestInfo(new List<RequestItemInfo>(), groups));
        }

        /// <inheritdoc />
        public Task<UpdateInfo> UpdateAsync(ResponseInfo fileInfo, IProgress<UpdateProgressInfo> progress, CancellationToken cancellationToken)
        {
            // Keys are file paths, so two items with the same path make ToDictionary throw instead
            // of returning a result.
            return Task.FromResult(new UpdateInfo(fileInfo.ResponseItemList.ToDictionary(
                item => item.FilePathName,
                item => item.State == ResponseState.Success ? ExtensibleApplyResultCode.Success : ExtensibleApplyResultCode.Failed)));
        }

        /// <inheritdoc />
        public Task CleanupAsync(CancellationToken cancellationToken)
        {
            return Task.CompletedTask;
        }
    }
}
