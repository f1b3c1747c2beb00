using System;
using System.Runtime.Serialization;

namespace Torritix.Obviria.Update
{
    /// <summary>
    /// The result of a service operation; each operation returns one of the derived types.
    /// </summary>
    [DataContract]
    [Serializable]
    [KnownType(typeof(ApplicableUpdatesData))]
    [KnownType(typeof(ExtendedApplicableUpdatesData))]
    [KnownType(typeof(ApplicableIsvUpdatesData))]
    [KnownType(typeof(UpdatesDownloadResult))]
    [KnownType(typeof(ApplyOperationResult))]
    [KnownType(typeof(ExtendedUpdatesApplyResult))]
    [KnownType(typeof(UpdatesApplyResult))]
    [KnownType(typeof(ISVUpdatesApplyResult))]
    [KnownType(typeof(IsTorritixCatalogSupportedResult))]
    [KnownType(typeof(DriverRestoreApplyResult))]
    [KnownType(typeof(InventoryData))]
    public class OperationResult
    {
    }
}
