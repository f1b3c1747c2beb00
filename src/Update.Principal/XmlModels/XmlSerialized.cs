using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Torritix.Obviria.Update.XmlModels
{
    /// <summary>
    /// Reads XML model classes from files with the <see cref="XmlSerializer"/>.
    /// </summary>
    internal static class XmlSerialized
    {
        /// <summary>Reads a model from a file.</summary>
        /// <typeparam name="T">The model type.</typeparam>
        /// <param name="path">The XML file.</param>
        /// <returns>The model.</returns>
        public static T LoadFromFile<T>(string path)
        {
            using (var reader = XmlReader.Create(path, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }
    }
}
