using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using Torritix.Obviria.Logger;
using Torritix.Obviria.Update.Operations.Domain.LegacyRALTARIO.Common;
using Torritix.Obviria.Update.XmlModels;

namespace Torritix.Obviria.Update.Operations.Domain.LegacyRALTARIO.UpdatesAnalyzer
{
    /// <summary>
    /// A catalog selected for a scan: where it came from, the local file and its content.
    /// </summary>
    public class CatalogInfo
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(CatalogInfo));

        /// <summary>
        /// Initializes a new instance of the <see cref="CatalogInfo"/> class for no catalog (an empty manifest).
        /// </summary>
        public CatalogInfo()
            : this(string.Empty, string.Empty, new DupCatalogManifest())
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CatalogInfo"/> class.
        /// </summary>
        /// <param name="catalogLocation">The location the catalog was taken from (path or URI as configured).</param>
        /// <param name="localCatalogPath">The local catalog XML file.</param>
        /// <param name="manifest">The catalog content.</param>
        public CatalogInfo(string catalogLocation, string localCatalogPath, DupCatalogManifest manifest)
        {
            CatalogLocation = catalogLocation;
            LocalCatalogPath = localCatalogPath;
            Manifest = manifest;
        }

        /// <summary>Gets the location the catalog was taken from (path or URI as configured).</summary>
        public string CatalogLocation { get; }

        /// <summary>Gets the local catalog XML file.</summary>
        public string LocalCatalogPath { get; }

        /// <summary>Gets the catalog content.</summary>
        public DupCatalogManifest Manifest { get; }

        /// <summary>
        /// Reads a catalog XML file: the ISV catalog for <see cref="ClientCatalogType.Isv"/> (when its path is
        /// given), else the catalog at <paramref name="catalogPath"/>. The document's namespace is ignored.
        /// </summary>
        /// <param name="catalogPath">The system or custom catalog XML file.</param>
        /// <param name="isvCatalogPath">The ISV catalog XML file.</param>
        /// <param name="catalogType">The catalog type.</param>
        /// <returns>The catalog, or null when the file is missing or not a catalog.</returns>
        public static DupCatalogManifest LoadCatalogFile(string catalogPath, string isvCatalogPath, ClientCatalogType catalogType)
        {
            var path = catalogType.HasFlag(ClientCatalogType.Isv) && !string.IsNullOrEmpty(isvCatalogPath)
                ? isvCatalogPath
                : catalogPath;

            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                _Logger.Warn($"The catalog file [{path}] does not exist");
                return null;
            }

            try
            {
                XDocument document;
                using (var reader = XmlReader.Create(path, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }))
                {
                    document = XDocument.Load(reader);
                }

                // Vendor catalogs carry a default namespace; the model is namespace-free.
                foreach (var element in document.Root.DescendantsAndSelf())
                {
                    element.Name = element.Name.LocalName;
                    element.Attributes().Where(attribute => attribute.IsNamespaceDeclaration).Remove();
                }

                var serializer = new XmlSerializer(typeof(DupCatalogManifest), new XmlRootAttribute(document.Root.Name.LocalName));
                using (var reader = document.CreateReader())
                {
                    var manifest = (DupCatalogManifest)serializer.Deserialize(reader);
                    manifest.FilePath = path;
                    _Logger.Debug($"Loaded catalog [{path}] with {manifest.SoftwareComponents.Count} software components");
                    return manifest;
                }
            }
            catch (Exception ex)
            {
                _Logger.Error($"The catalog file [{path}] could not be read: {ex.Message}", ex);
                return null;
            }
        }
    }
}
