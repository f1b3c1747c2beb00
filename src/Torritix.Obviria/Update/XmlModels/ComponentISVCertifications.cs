using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Torritix.Obviria.Update.XmlModels
{
    /// <summary>
    /// The ISV certifications of a component.
    /// </summary>
    [Serializable]
    public class ComponentISVCertifications
    {
        /// <summary>Gets or sets the certifications.</summary>
        [XmlElement("Certification")]
        public List<Certification> ISVCertificationList { get; set; } = new List<Certification>();
    }

    /// <summary>
    /// An ISV certification.
    /// </summary>
    [Serializable]
    public class Certification
    {
        /// <summary>Gets or sets the ISV and its products.</summary>
        [XmlElement("ISVInfo")]
        public ISVInfo ISVInfo { get; set; }
    }

    /// <summary>
    /// An ISV and its certified products.
    /// </summary>
    [Serializable]
    public class ISVInfo
    {
        /// <summary>Gets or sets the ISV name.</summary>
        [XmlElement("Name")]
        public DisplayString Name { get; set; }

        /// <summary>Gets or sets the certified products.</summary>
        [XmlElement("ISVProduct")]
        public List<ISVProduct> ISVProductList { get; set; } = new List<ISVProduct>();
    }

    /// <summary>
    /// A certified product of an ISV.
    /// </summary>
    [Serializable]
    public class ISVProduct
    {
        /// <summary>Gets or sets the product ID (a number).</summary>
        [XmlAttribute("productID")]
        public string ProductID { get; set; }

        /// <summary>Gets or sets whether all versions are certified ("true" or "false").</summary>
        [XmlAttribute("allVersions")]
        public string AllVersions { get; set; }

        /// <summary>Gets or sets the certified version.</summary>
        [XmlAttribute("version")]
        public string Version { get; set; }

        /// <summary>Gets or sets the product name.</summary>
        [XmlElement("Display")]
        public DisplayElement Display { get; set; }
    }
}
