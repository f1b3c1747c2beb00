using System.Xml;

namespace Torritix.Obviria.FrameworkCore.Xml
{
    /// <summary>
    /// An XML reader for downloaded catalogs that tolerates what vendor files contain and a strict reader refuses:
    /// characters outside the XML character range and document type declarations (ignored, never resolved).
    /// </summary>
    public class TolerantXmlTextReader : XmlTextReader
    {
        private TolerantXmlTextReader(string path)
            : base(path)
        {
        }

        /// <summary>
        /// Opens an XML file.
        /// </summary>
        /// <param name="path">The XML file.</param>
        /// <returns>The reader; dispose it after use.</returns>
        public static TolerantXmlTextReader Create(string path)
        {
            return new TolerantXmlTextReader(path)
            {
                Normalization = false,
                DtdProcessing = DtdProcessing.Ignore,
                XmlResolver = null,
                WhitespaceHandling = WhitespaceHandling.Significant,
            };
        }
    }
}
