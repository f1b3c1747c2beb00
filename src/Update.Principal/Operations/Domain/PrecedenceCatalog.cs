using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using Torritix.Obviria.Logger;
using Torritix.Obviria.Update.Operations.Domain.LegacyRALTARIO.UpdatesAnalyzer.UpdateObjects;
using Torritix.Obviria.Update.Operations.Domain.Models;
using Torritix.Obviria.Update.XmlModels;

namespace Torritix.Obviria.Update.Operations.Domain
{
    /// <summary>
    /// The precedence catalog: catalog components that are promoted (green list: offered although the catalog
    /// does not offer them, and never delayed), blocked (block list) or hidden (hidden list). Its XML:
    /// <code>
    /// &lt;PrecedenceCatalog&gt;
    ///   &lt;GreenList&gt;&lt;SoftwareComponent …/&gt;*&lt;/GreenList&gt;
    ///   &lt;BlockList&gt;&lt;SoftwareComponent …/&gt;*&lt;/BlockList&gt;
    ///   &lt;HiddenList&gt;&lt;SoftwareComponent …/&gt;*&lt;/HiddenList&gt;
    /// &lt;/PrecedenceCatalog&gt;
    /// </code>
    /// with the SoftwareComponent elements of the DUP catalogs. A missing file means empty lists.
    /// </summary>
    public class PrecedenceCatalog
    {
        private const string ELM_GREEN_LIST = "GreenList";
        private const string ELM_BLOCK_LIST = "BlockList";
        private const string ELM_HIDDEN_LIST = "HiddenList";
        private const string ELM_SOFTWARE_COMPONENT = "SoftwareComponent";

        private static readonly ILog _Logger = LogManager.GetLogger(typeof(PrecedenceCatalog));

        /// <summary>
        /// Initializes a new instance of the <see cref="PrecedenceCatalog"/> class from its XML file.
        /// </summary>
        /// <param name="xmlPath">The precedence catalog XML file; empty or missing for none.</param>
        public PrecedenceCatalog(string xmlPath)
        {
            GreenList = new List<SoftwareComponent>();
            BlockList = new List<SoftwareComponent>();
            HiddenList = new List<SoftwareComponent>();

            if (string.IsNullOrWhiteSpace(xmlPath) || !File.Exists(xmlPath))
            {
                _Logger.Debug($"No precedence catalog [{xmlPath}]");
                return;
            }

            try
            {
                XDocument document;
                using (var reader = XmlReader.Create(xmlPath, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }))
                {
                    document = XDocument.Load(reader);
                }

                foreach (var element in document.Root.DescendantsAndSelf())
                {
                    element.Name = element.Name.LocalName;
                    element.Attributes().Where(attribute => attribute.IsNamespaceDeclaration).Remove();
                }

                GreenList = ReadList(document.Root, ELM_GREEN_LIST);
                BlockList = ReadList(document.Root, ELM_BLOCK_LIST);
                HiddenList = ReadList(document.Root, ELM_HIDDEN_LIST);
                _Logger.Info($"Precedence catalog [{xmlPath}]: {GreenList.Count} green, {BlockList.Count} block, {HiddenList.Count} hidden list entries");
            }
            catch (Exception ex)
            {
                _Logger.Error($"The precedence catalog [{xmlPath}] could not be read", ex);
            }
        }

        /// <summary>Gets the name of the precedence catalog CAB file.</summary>
        public static string CabFileName => "PrecedenceCatalog.cab";

        /// <summary>Gets the name of the precedence catalog XML file.</summary>
        public static string XmlFileName => "PrecedenceCatalog.xml";

        /// <summary>Gets the vendor's precedence catalog, in the catalog folder of the download host.</summary>
        public static string RemoteCabLocation => PdkCatalog.CatalogFolderUrl + CabFileName;

        /// <summary>Gets or sets the promoted components.</summary>
        public List<SoftwareComponent> GreenList { get; set; }

        /// <summary>Gets or sets the blocked components.</summary>
        public List<SoftwareComponent> BlockList { get; set; }

        /// <summary>Gets the hidden components.</summary>
        public List<SoftwareComponent> HiddenList { get; }

        /// <summary>
        /// Writes the green-list components to the log.
        /// </summary>
        public void LogGreenListItems()
        {
            foreach (var component in GreenList ?? new List<SoftwareComponent>())
            {
                _Logger.Info($"Green list update: {component}");
            }
        }

        /// <summary>
        /// Removes the components released less than <paramref name="installDelayInDays"/> days before
        /// <paramref name="now"/> (by their dateTime, else their releaseDate); green-list components are kept
        /// when the green list is in use, and so are components without a readable date.
        /// </summary>
        /// <param name="installDelayInDays">The delay; 0 or less keeps every component.</param>
        /// <param name="components">The applicable components.</param>
        /// <param name="now">The current time.</param>
        /// <param name="greenlistActive">true if the green list is in use.</param>
        /// <returns>The components that are not delayed.</returns>
        public List<ComponentInfo> RemoveDelayedComponents(int installDelayInDays, List<ComponentInfo> components, DateTime now, bool greenlistActive)
        {
            if (installDelayInDays <= 0 || components == null)
            {
                return components;
            }

            var greenIds = new HashSet<string>(greenlistActive ? (GreenList ?? new List<SoftwareComponent>()).Select(component => component.ReleaseID) : Enumerable.Empty<string>(),
                                               StringComparer.OrdinalIgnoreCase);
            DateTime latestRelease = now.Date.AddDays(-installDelayInDays);
            return components.Where(component =>
            {
                if (greenIds.Contains(component.ReleaseID ?? string.Empty))
                {
                    return true;
                }

                DateTime? released = GetReleaseDate(component.SoftwareComponent);
                if (released.HasValue && released.Value.Date > latestRelease)
                {
                    _Logger.Info($"[{component.ReleaseID}] released {released.Value:d} is delayed by {installDelayInDays} days");
                    return false;
                }

                return true;
            }).ToList();
        }

        private static DateTime? GetReleaseDate(SoftwareComponent component)
        {
            if (DateTimeOffset.TryParse(component?.Timestamp, CultureInfo.InvariantCulture, DateTimeStyles.None, out var timestamp))
            {
                return timestamp.LocalDateTime;
            }

            if (DateTime.TryParse(component?.ReleaseDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out var releaseDate))
            {
                return releaseDate;
            }

            return null;
        }

        private static List<SoftwareComponent> ReadList(XElement root, string listName)
        {
            var serializer = new XmlSerializer(typeof(SoftwareComponent), new XmlRootAttribute(ELM_SOFTWARE_COMPONENT));
            var list = new List<SoftwareComponent>();
            foreach (var element in root.Elements(listName).Elements(ELM_SOFTWARE_COMPONENT))
            {
                using (var reader = element.CreateReader())
                {
                    list.Add((SoftwareComponent)serializer.Deserialize(reader));
                }
            }

            return list;
        }
    }
}
