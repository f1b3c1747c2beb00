using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using Serialize.Linq.Nodes;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Logger;
using Torritix.Obviria.Update.Operations.Domain;
using Torritix.Obviria.Update.Plugin;

namespace Torritix.Obviria.Update.Operations
{
    /// <summary>
    /// The scan for applicable updates: the catalog (configured, or the one the client names), the inventory, the
    /// analysis and the plugins, then the client's filter.
    /// </summary>
    internal class GetPdkUpdates : UpdateOperation
    {
        private readonly PluginManager _GlobalPluginManager;

        private readonly Uri _CatalogUri;

        private readonly ExpressionNode _Filter;

        private readonly Dictionary<string, object> _ExtendedParameters;

        private readonly bool _ExtendedResults;

        /// <summary>Initializes a new instance of the <see cref="GetPdkUpdates"/> class.</summary>
        /// <param name="globalPluginManager">The global plugins.</param>
        /// <param name="applicationInfo">The application info.</param>
        /// <param name="catalogUri">The catalog to use in place of the configured ones.</param>
        /// <param name="filter">The client's filter.</param>
        /// <param name="proxyInfo">The proxy info.</param>
        /// <param name="extendedParameters">The extended parameters.</param>
        /// <param name="extendedResults">True to return the extended result with the scan codes.</param>
        /// <param name="invocationName">The action invoking this operation.</param>
        public GetPdkUpdates(
            PluginManager globalPluginManager,
            ApplicationInfo applicationInfo,
            Uri catalogUri,
            ExpressionNode filter,
            ProxyInfo proxyInfo,
            Dictionary<string, object> extendedParameters,
            bool extendedResults,
            [CallerMemberName] string invocationName = null)
            : base(new OperationRequest(applicationInfo, invocationName), proxyInfo)
        {
            this._GlobalPluginManager = globalPluginManager;
            this._CatalogUri = catalogUri;
            this._Filter = filter;
            this._ExtendedParameters = extendedParameters;
            this._ExtendedResults = extendedResults;
            this._Monitor.BusyCategory = ServiceStateMonitor.OperationCategory.Scan;
        }

        /// <summary>Gets the stages that are performed during this operation.</summary>
        protected override StageWeight[] StagesToPerform
        {
            get
            {
                return new[]
                    {
                        new StageWeight(ProgressStage.PrepareOTBA, 3),
                        new StageWeight(ProgressStage.ScanForUpdates, 6),
                        new StageWeight(ProgressStage.PreparePdkUpdatesList, 1),
                    };
            }
        }

        /// <summary>Performs the scan.</summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The applicable updates.</returns>
        protected override OperationResult Main(CancellationToken cancellationToken)
        {
            ApplyUpdateOperation.LogExtendedParameters(this._ExtendedParameters);
            InventoryDomain.IsDefaultSourceLocationFromApi = ExtendedParameters.GetValidExtendedParameter<bool?>("IS_DEFAULT_SOURCE_LOCATION", this._ExtendedParameters);

            // A new scan is made: the cache serves the validation of a following apply.
            var results = (ExtendedApplicableUpdatesData)this.GetPdkUpdatesWithCaching(
                UpdateOperationType.GetPdkUpdates,
                this.ApplicationIdentifier,
                this._GlobalPluginManager,
                this._CatalogUri,
                true,
                cancellationToken,
                true);

            // The ISV-locked components stay out; the ISV scan and GetUpdatesIncludingIsvIgnore still report them.
            var unlocked = Applicability.RemoveIsvLocks(results.PdkUpdates);
            int scanned = unlocked.Count;
            var filtered = Applicability.ApplyFilter(unlocked, this._Filter);
            _Logger.Info($"Updates after applying the filter: [{filtered.Count}] of [{scanned}]");
            if (scanned > 0 && filtered.Count == 0)
            {
                results.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.AllApplicableComponentsFiltered);
                results.SetScanReturnCode(ExtendedApplicableUpdatesData.ScanReturnCodes.AllResultRemovedByFilter);
            }

            this.LogPdkUpdatesList(filtered);
            this.ReportOperationComplete();

            if (!this._ExtendedResults)
            {
                return new ApplicableUpdatesData(filtered);
            }

            // The cached scan keeps every update; the client gets the filtered copy.
            var clientResults = Copy(results);
            clientResults.PdkUpdates = filtered;
            return clientResults;
        }

        private static ExtendedApplicableUpdatesData Copy(ExtendedApplicableUpdatesData results)
        {
            using (var stream = new System.IO.MemoryStream())
            {
                var serializer = new System.Runtime.Serialization.DataContractSerializer(typeof(ExtendedApplicableUpdatesData));
                serializer.WriteObject(stream, results);
                stream.Position = 0;
                return (ExtendedApplicableUpdatesData)serializer.ReadObject(stream);
            }
        }

        private static readonly ILog _Logger = LogManager.GetLogger(typeof(GetPdkUpdates));
    }
}
