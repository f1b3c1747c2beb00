using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Torritix.Obviria.Update
{
    /// <summary>
    /// The result of a scan: the applicable catalog (PDK) updates.
    /// </summary>
    [DataContract]
    [Serializable]
    public class ApplicableUpdatesData : OperationResult
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicableUpdatesData"/> class.
        /// </summary>
        /// <param name="pdkUpdates">The applicable updates.</param>
        public ApplicableUpdatesData(List<TorritixUpdatePackageInfo> pdkUpdates)
        {
            PdkUpdates = pdkUpdates ?? new List<TorritixUpdatePackageInfo>();
        }

        /// <summary>Gets or sets the applicable updates.</summary>
        [DataMember] public List<TorritixUpdatePackageInfo> PdkUpdates { get; set; }
    }

    /// <summary>
    /// The result of an ISV scan: the devices with applicable ISV updates.
    /// </summary>
    [DataContract]
    [Serializable]
    public sealed class ApplicableIsvUpdatesData : OperationResult
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicableIsvUpdatesData"/> class.
        /// </summary>
        /// <param name="isvDevices">The devices with applicable ISV updates.</param>
        public ApplicableIsvUpdatesData(List<IsvDevice> isvDevices)
        {
            IsvDevices = isvDevices ?? new List<IsvDevice>();
        }

        /// <summary>Gets the devices with applicable ISV updates.</summary>
        [DataMember] public List<IsvDevice> IsvDevices { get; private set; }
    }

    /// <summary>
    /// The result of the (deprecated) catalog support check.
    /// </summary>
    [DataContract]
    [Serializable]
    public sealed class IsTorritixCatalogSupportedResult : OperationResult
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IsTorritixCatalogSupportedResult"/> class.
        /// </summary>
        /// <param name="isSupported">Whether the system is in the index catalog.</param>
        public IsTorritixCatalogSupportedResult(bool isSupported)
        {
            IsSupported = isSupported;
        }

        /// <summary>Gets whether the system is in the index catalog.</summary>
        [DataMember] public bool IsSupported { get; private set; }
    }
}
