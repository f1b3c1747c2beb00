using Torritix.Obviria.Update.Operations.Domain.LegacyRALTARIO.Common;

namespace Torritix.Obviria.Update.Operations.Domain
{
    /// <summary>
    /// Decisions about the catalog type of an applicability scan.
    /// </summary>
    internal static class ApplicabilityConfig
    {
        /// <summary>
        /// Determines whether a catalog type is the custom PDK catalog.
        /// </summary>
        /// <param name="catalogType">The catalog type.</param>
        /// <returns>true if the type includes <see cref="ClientCatalogType.CustomPdk"/>.</returns>
        public static bool IsCustomPdkCatalog(ClientCatalogType catalogType)
        {
            return catalogType.HasFlag(ClientCatalogType.CustomPdk);
        }
    }
}
