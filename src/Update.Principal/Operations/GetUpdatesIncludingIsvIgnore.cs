using Torritix.Obviria.FrameworkCore.ApplicationModel;
using Torritix.Obviria.Logger;
using Torritix.Obviria.Update.Operations.Domain;
using Torritix.Obviria.Update.Plugin;
using Serialize.Linq.Nodes;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;

namespace Torritix.Obviria.Update.Operations
{
    /// <summary>Describes a GetUpdatesIncludingIsvIgnore operation.</summary>
    internal class GetUpdatesIncludingIsvIgnore : UpdateOperation
    {
        /// <summary>Gets the stages that are performed during this operation.</summary>
        protected override StageWeight[] StagesToPerform
        {
            get
            {
                // The weights total 5, and PreparePdkUpdatesList carries 3 of them.
                return new[]
                {
                    // PrepareOTBA
                    new StageWeight(ProgressStage.PrepareOTBA, 1),
                    // Scan for Updates
                    new StageWeight(ProgressStage.ScanForUpdates, 1),
                    // PreparePdkUpdatesList
                    new StageWeight(ProgressStage.PreparePdkUpdatesList, 3),
                };
            }
        }

        private readonly PluginManager _GlobalPluginManager;

        private readonly Uri _CatalogUri;

        private readonly ExpressionNode _Filter;

        /// <summary>Initializes a new instance of the <see cref="GetUpdatesIncludingIsvIgnore"/> class.</summary>
        /// <param name="globalPluginManager">The global plugin manager.</param>
        /// <param name="applicationInfo">The application info.</param>
        /// <param name="catalogUri">The Uri of the TORRITIX Catalog to override with.</param>
        /// <param name="filter">The filter to apply.</param>
        /// <param name="proxyInfo">The proxy info.</param>
        /// <param name="invocationName">The action invoking this get updates operation.</param>
        public GetUpdatesIncludingIsvIgnore(
            PluginManager globalPluginManager,
            ApplicationInfo applicationInfo,
            Uri catalogUri,
            ExpressionNode filter,
            ProxyInfo proxyInfo,
            [System.Runtime.CompilerServices.CallerMemberName]string invocationName = null)
            : base(new OperationRequest(applicationInfo, invocationName), proxyInfo)
        {
            _CatalogUri = catalogUri;
            _Filter = filter;
            this._GlobalPluginManager = globalPluginManager;
        }

        /// <summary>Performs the core operation.</summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The get updates operation result.</returns>
        protected override OperationResult Main(CancellationToken cancellationToken)
        {
            // The cast requires the result to be ApplicableUpdatesData; any other type throws
            // InvalidCastException. The list ignores custom lists and may use the catalog
            // override.
            List<TorritixUpdatePackageInfo> updateComponents = ((ApplicableUpdatesData)GetPdkUpdatesWithCaching(
                    UpdateOperationType.GetPdkUpdatesIgnoreCustomLists,
                    this.ApplicationIdentifier,
                    _GlobalPluginManager,
                    this._CatalogUri,
                    false,
                    cancellationToken,
                    false)).PdkUpdates;
            // Counts are logged before and after filtering so that what the filter removed shows
            // in the log.
            _Logger.Info(string.Format("Applicable updates: [{0}]", updateComponents.Count));
            // The filter is applied after the fetch and is not part of the call above, so one
            // fetched list can serve different filters.
            updateComponents = Applicability.ApplyFilter(updateComponents, _Filter);
            _Logger.Info(string.Format("Updates after applying filter: [{0}]", updateComponents.Count));

            LogPdkUpdatesList(updateComponents);

            _Logger.Debug("Completed " + GetType().Name + " operation");
            ReportOperationComplete();
            return new ApplicableUpdatesData(updateComponents);
        }

        private static readonly ILog _Logger = Torritix.Obviria.Logger.LogManager.GetLogger(typeof(GetUpdatesIncludingIsvIgnore));
    }
}
