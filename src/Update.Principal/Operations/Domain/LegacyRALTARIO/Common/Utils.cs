using System.IO;
using System.Xml;
using Torritix.Obviria.Update.Operations.Domain.LegacyRALTARIO.Common.ICObjects;

namespace Torritix.Obviria.Update.Operations.Domain.LegacyRALTARIO.Common
{
    /// <summary>
    /// Helpers of the legacy analyzers.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// Reads the inventory collector's output file.
        /// </summary>
        /// <param name="inventoryXmlPath">The inventory XML file.</param>
        /// <returns>The inventory.</returns>
        public static ScanInventory GetInventoryData(string inventoryXmlPath)
        {
            if (!File.Exists(inventoryXmlPath))
            {
                throw new FileNotFoundException("Inventory file not found", inventoryXmlPath);
            }

            var document = new XmlDocument { XmlResolver = null };
            document.Load(inventoryXmlPath);
            return new ScanInventory(document.InnerXml);
        }
    }
}
