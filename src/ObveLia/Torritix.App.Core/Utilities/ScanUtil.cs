using System.Linq;
using Torritix.Obviria.Logger;
using Torritix.Obviria.Update;

namespace Torritix.App.Core.Utilities
{
    /// <summary>
    /// Logs what a scan for applicable updates found.
    /// </summary>
    public static class ScanUtil
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(ScanUtil));

        /// <summary>
        /// Logs a scan result: its return code and auxiliary flags, the applicable updates, the updates found up to
        /// date, the catalogs that failed and the service's diagnostic messages.
        /// </summary>
        /// <param name="results">The scan result, or null if the scan returned none.</param>
        /// <param name="logger">The log to write to; the utility's own log if null.</param>
        public static void LogExtendedScanResults(ExtendedApplicableUpdatesData results, ILog logger = null)
        {
            ILog log = logger ?? _Logger;
            if (results == null)
            {
                log.Info("The scan returned no result");
                return;
            }

            log.Info($"Scan result: {results.GetReturnCode()}, auxiliary flags: {results.AuxiliaryFlags}");
            foreach (TorritixUpdatePackageInfo update in results.PdkUpdates ?? Enumerable.Empty<TorritixUpdatePackageInfo>())
            {
                log.Info($"Applicable update: {update.ReleaseId} {update.Name} {update.VendorVersion} ({update.ComponentType?.Name}, {update.Criticality})");
            }
            foreach (TorritixUpdatePackageInfo update in results.UpToDateUpdates)
            {
                log.Debug($"Up to date: {update.ReleaseId} {update.Name} {update.VendorVersion}");
            }
            foreach (string catalog in results.FailedCatalogs)
            {
                log.Warn("Catalog failed: " + catalog);
            }
            foreach (string message in results.DiagnosticMessages)
            {
                log.Debug(message);
            }
        }
    }
}
