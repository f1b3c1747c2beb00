using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Torritix.Obviria.Update
{
    /// <summary>
    /// An ISV certification of an update: the ISV and its certified products.
    /// </summary>
    [DataContract]
    [Serializable]
    public sealed class ISVCertification
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ISVCertification"/> class.
        /// </summary>
        /// <param name="name">The ISV name.</param>
        /// <param name="products">The certified products.</param>
        public ISVCertification(string name, List<ISVProduct> products)
        {
            Name = name;
            Products = products ?? new List<ISVProduct>();
        }

        /// <summary>Gets the ISV name.</summary>
        [DataMember] public string Name { get; private set; }

        /// <summary>Gets the certified products.</summary>
        [DataMember] public List<ISVProduct> Products { get; private set; }
    }

    /// <summary>
    /// A product of an ISV certification.
    /// </summary>
    [DataContract]
    [Serializable]
    public sealed class ISVProduct
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ISVProduct"/> class.
        /// </summary>
        /// <param name="productId">The product ID.</param>
        /// <param name="name">The product name.</param>
        /// <param name="allVersions">Whether all product versions are certified.</param>
        /// <param name="version">The certified version.</param>
        public ISVProduct(uint productId, string name, bool allVersions, string version)
        {
            ProductId = productId;
            Name = name;
            AllVersions = allVersions;
            Version = version;
        }

        /// <summary>Gets the product ID.</summary>
        [DataMember] public uint ProductId { get; private set; }

        /// <summary>Gets the product name.</summary>
        [DataMember] public string Name { get; private set; }

        /// <summary>Gets whether all product versions are certified.</summary>
        [DataMember] public bool AllVersions { get; private set; }

        /// <summary>Gets the certified version.</summary>
        [DataMember] public string Version { get; private set; }
    }
}
