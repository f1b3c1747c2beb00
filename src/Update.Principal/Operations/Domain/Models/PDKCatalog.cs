/*
 * Describes one catalog: its path, version, size, base location with protocols, inventory
 * application path, hashes by type and system IDs. Static file names and folder URLs are shared by
 * all instances.
 */
using Torritix.Obviria.Logger;
using Torritix.Obviria.Verification;
using System;
using System.Collections.Generic;

namespace Torritix.Obviria.Update.Operations.Domain.Models
{

    public class PdkCatalog
    {
        #region Constructors

        public PdkCatalog()
        {
            Path = string.Empty;
            Version = new Version("0.0.0.0");
            Size = 0;
            BaseLocation = string.Empty;
            BaseLocationProtocols = string.Empty;
            InventoryAppPath = string.Empty;
            HashDictionary = new Dictionary<HashType, string>();
        }

        #endregion

        #region Fields

        public const string CatalogIndexPcCabFile = "CatalogIndexPC.cab";

        public const string CatalogIndexPcXmlFile = "CatalogIndexPC.xml";

        private static readonly ILog Logger = LogManager.GetLogger(typeof(PdkCatalog));

        #endregion

        #region Properties

        public static string CatalogFolderUrl
        {
            get
            {
                // Rebuilt on every read from the default protocol and the base download location.
                // It ends in a slash so file names can be appended directly.
                return RemoteFile.GetDefaultProtocol() + "://" +RemoteFile.baseDownloadLocation + "/catalog/";
            }
        }

        public static string CpgAkamaiFolderUrl
        {
            get
            {
                return RemoteFile.GetDefaultProtocol() + "://updater.vendor.example/non_du/ClientService/Catalog/";
            }
        }

        public string Path { get; set; }

        public Version Version { get; set; }

        public string BaseLocation { get; set; }

        public string BaseLocationProtocols { get; set; }

        /// <summary>
        /// Static, so one value is shared by all catalog instances along with XmlFile.
        /// </summary>
        public static string CabFile { get; set; }

        public static string XmlFile { get; set; }

        public string InventoryAppPath { get; set; }

        public Dictionary<HashType, string> HashDictionary { get; set; }

        public long Size { get; set; }

        public Uri BaseLocationUri
        {
            get
            {
                // Computed on each read from BaseLocation and BaseLocationProtocols rather than
                // stored, so it follows changes to either.
                return CatalogDomain.MakeBaseLocationUri(BaseLocation, BaseLocationProtocols);
            }
        }

        public List<string> SystemIds { get; set; }

        #endregion
    }
}
