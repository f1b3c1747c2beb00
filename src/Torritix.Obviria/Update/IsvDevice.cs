using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Torritix.Obviria.Update
{
    /// <summary>
    /// A device of the ISV report: the inventoried device, its installed driver and the ISV updates that apply to it.
    /// </summary>
    [DataContract]
    [Serializable]
    public sealed class IsvDevice
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IsvDevice"/> class.
        /// </summary>
        /// <param name="componentId">The inventory component ID.</param>
        /// <param name="name">The device name.</param>
        /// <param name="driver">The installed driver.</param>
        /// <param name="updates">The applicable updates.</param>
        /// <param name="vendor">The device vendor.</param>
        /// <param name="product">The device product.</param>
        public IsvDevice(uint componentId, string name, IsvDriver driver, TorritixUpdatePackageInfo[] updates, string vendor, string product)
        {
            ComponentId = componentId;
            Name = name;
            Driver = driver;
            Updates = updates?.ToList() ?? new List<TorritixUpdatePackageInfo>();
            Vendor = vendor;
            Product = product;
        }

        /// <summary>Gets the inventory component ID.</summary>
        [DataMember] public uint ComponentId { get; private set; }

        /// <summary>Gets the device name.</summary>
        [DataMember] public string Name { get; private set; }

        /// <summary>Gets the installed driver.</summary>
        [DataMember] public IsvDriver Driver { get; private set; }

        /// <summary>Gets the applicable updates.</summary>
        [DataMember] public List<TorritixUpdatePackageInfo> Updates { get; private set; }

        /// <summary>Gets the device vendor.</summary>
        [DataMember] public string Vendor { get; private set; }

        /// <summary>Gets the device product.</summary>
        [DataMember] public string Product { get; private set; }
    }

    /// <summary>
    /// The driver installed for an ISV report device.
    /// </summary>
    [DataContract]
    [Serializable]
    public sealed class IsvDriver
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IsvDriver"/> class.
        /// </summary>
        /// <param name="name">The driver name.</param>
        /// <param name="version">The installed version.</param>
        public IsvDriver(string name, string version)
        {
            Name = name;
            Version = version;
        }

        /// <summary>Gets the driver name.</summary>
        [DataMember] public string Name { get; private set; }

        /// <summary>Gets the installed version.</summary>
        [DataMember] public string Version { get; private set; }
    }
}
