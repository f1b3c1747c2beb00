namespace Torritix.Obviria.Update.Operations.Domain.Models
{
    /// <summary>
    /// This class holds the IsvCatalog paths
    /// </summary>
    internal class IsvCatalog
    {
        #region Fields     

        /// <summary>
        /// File name on servers.
        /// </summary>
        private const string IsvFileNameForServer = "Catalog";
        

        /// <summary>
        /// File name used on non-server systems.
        /// </summary>
        private const string IsvFileNameForPc = "ISVCatalogPC";
        

        private const string CabFileExtension = ".cab";

        /// <summary>
        /// Xml file.
        /// </summary>
        private const string XmlFileExtension = ".xml";

        /// <summary>
        /// The temporary directory for MSI extraction
        /// </summary>
        public const string TempExctractionDirectory = "IsvCatalog";

        #endregion

        #region Properties

        /// <summary>
        /// Xml file name.
        /// </summary>
        public static string XmlFile
        {
            get { return IsvFileName + XmlFileExtension; }
        }

        /// <summary>
        /// Cab file name.
        /// </summary>
        public static string CabFile
        {
            get { return IsvFileName + CabFileExtension; }
        }

        /// <summary>
        /// Depending on the OS we determine which IsvFile to set.
        /// </summary>
        private static string IsvFileName 
        {
            // Evaluated on every access. XmlFile and CabFile therefore always share one base name,
            // for example "ISVCatalogPC.xml" and "ISVCatalogPC.cab" on a PC, or "Catalog.xml" and
            // "Catalog.cab" on a server.
            get
            {
                if(!LocalSystem.IsServer())
                {
                    return IsvFileNameForPc;
                }
                else
                {
                    return IsvFileNameForServer;
                }
            }
        }
        #endregion
    }
}
