using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Torritix.Obviria.Update
{
    /// <summary>
    /// The base of the apply results: whether a reboot completes the updates.
    /// </summary>
    [DataContract]
    [Serializable]
    public class ApplyOperationResult : OperationResult
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ApplyOperationResult"/> class.
        /// </summary>
        /// <param name="isRebootRequired">Whether a reboot completes the updates.</param>
        public ApplyOperationResult(bool isRebootRequired)
        {
            IsRebootRequired = isRebootRequired;
        }

        /// <summary>Gets whether a reboot completes the updates.</summary>
        [DataMember] public bool IsRebootRequired { get; private set; }
    }

    /// <summary>
    /// The apply result of one update.
    /// </summary>
    [DataContract]
    [Serializable]
    public sealed class ExtensibleUpdateComponentApplyResult
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ExtensibleUpdateComponentApplyResult"/> class.
        /// </summary>
        /// <param name="code">The outcome.</param>
        /// <param name="updateComponent">The update.</param>
        public ExtensibleUpdateComponentApplyResult(ExtensibleApplyResultCode code, TorritixUpdatePackageInfo updateComponent)
        {
            Code = code;
            UpdateComponent = updateComponent;
        }

        /// <summary>Gets the outcome.</summary>
        [DataMember] public ExtensibleApplyResultCode Code { get; private set; }

        /// <summary>Gets the update.</summary>
        [DataMember] public TorritixUpdatePackageInfo UpdateComponent { get; private set; }
    }

    /// <summary>
    /// The extended result of an apply operation: the outcome of each update and the scan that validated them.
    /// </summary>
    [DataContract]
    [Serializable]
    public sealed class ExtendedUpdatesApplyResult : ApplyOperationResult
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ExtendedUpdatesApplyResult"/> class.
        /// </summary>
        /// <param name="updateComponentApplyResultList">The outcome of each update.</param>
        /// <param name="scanResult">The scan that validated the updates.</param>
        /// <param name="isRebootRequired">Whether a reboot completes the updates.</param>
        public ExtendedUpdatesApplyResult(
            List<ExtensibleUpdateComponentApplyResult> updateComponentApplyResultList,
            ExtendedApplicableUpdatesData scanResult,
            bool isRebootRequired)
            : base(isRebootRequired)
        {
            UpdateComponentApplyResultList = updateComponentApplyResultList ?? new List<ExtensibleUpdateComponentApplyResult>();
            ScanResult = scanResult;
        }

        /// <summary>Gets the outcome of each update.</summary>
        [DataMember] public List<ExtensibleUpdateComponentApplyResult> UpdateComponentApplyResultList { get; private set; }

        /// <summary>Gets the scan that validated the updates.</summary>
        [DataMember] public ExtendedApplicableUpdatesData ScanResult { get; private set; }

        /// <summary>
        /// Converts to the result of clients that did not ask for extended results: each outcome reduced to
        /// <see cref="ApplyResultCode"/>.
        /// </summary>
        /// <returns>The legacy result.</returns>
        public UpdatesApplyResult ConvertToLegacyResults()
        {
            return new UpdatesApplyResult(
                UpdateComponentApplyResultList.Select(item => new UpdateComponentApplyResult(ToLegacyCode(item.Code), item.UpdateComponent)).ToList(),
                IsRebootRequired);
        }

        private static ApplyResultCode ToLegacyCode(ExtensibleApplyResultCode code)
        {
            var unit = new ApplyResultCodeUnit(code);
            if (unit.IsPackageInstalled)
            {
                return unit.IsRebootRequired ? ApplyResultCode.SuccessRebootRequired : ApplyResultCode.Success;
            }

            if (unit.IsFailed)
            {
                return ApplyResultCode.Failed;
            }

            switch (code)
            {
                case ExtensibleApplyResultCode.Cancelled:
                    return ApplyResultCode.Cancelled;
                case ExtensibleApplyResultCode.NoLongerApplicable:
                    return ApplyResultCode.NotApplicable;
                default:
                    return ApplyResultCode.Pending;
            }
        }
    }

    /// <summary>
    /// The outcome of applying one update in the legacy (non-extended) result.
    /// </summary>
    [DataContract]
    [Serializable]
    public enum ApplyResultCode
    {
        /// <summary>Installed.</summary>
        [EnumMember] Success = 0,

        /// <summary>Installed; a reboot completes it.</summary>
        [EnumMember] SuccessRebootRequired,

        /// <summary>Failed.</summary>
        [EnumMember] Failed,

        /// <summary>Canceled.</summary>
        [EnumMember] Cancelled,

        /// <summary>No longer applicable.</summary>
        [EnumMember] NotApplicable,

        /// <summary>Waits for a reboot or a later installation.</summary>
        [EnumMember] Pending
    }

    /// <summary>
    /// The legacy apply result of one update.
    /// </summary>
    [DataContract]
    [Serializable]
    public sealed class UpdateComponentApplyResult
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UpdateComponentApplyResult"/> class.
        /// </summary>
        /// <param name="code">The outcome.</param>
        /// <param name="updateComponent">The update.</param>
        public UpdateComponentApplyResult(ApplyResultCode code, TorritixUpdatePackageInfo updateComponent)
        {
            Code = code;
            UpdateComponent = updateComponent;
        }

        /// <summary>Gets the outcome.</summary>
        [DataMember] public ApplyResultCode Code { get; private set; }

        /// <summary>Gets the update.</summary>
        [DataMember] public TorritixUpdatePackageInfo UpdateComponent { get; private set; }
    }

    /// <summary>
    /// The legacy (non-extended) result of an apply operation.
    /// </summary>
    [DataContract]
    [Serializable]
    public sealed class UpdatesApplyResult : ApplyOperationResult
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UpdatesApplyResult"/> class.
        /// </summary>
        /// <param name="updateComponentApplyResultList">The outcome of each update.</param>
        /// <param name="isRebootRequired">Whether a reboot completes the updates.</param>
        public UpdatesApplyResult(List<UpdateComponentApplyResult> updateComponentApplyResultList, bool isRebootRequired)
            : base(isRebootRequired)
        {
            UpdateComponentApplyResultList = updateComponentApplyResultList ?? new List<UpdateComponentApplyResult>();
        }

        /// <summary>Gets the outcome of each update.</summary>
        [DataMember] public List<UpdateComponentApplyResult> UpdateComponentApplyResultList { get; private set; }
    }

    /// <summary>
    /// The apply result of one ISV update.
    /// </summary>
    [DataContract]
    [Serializable]
    public sealed class ISVUpdateComponentApplyResult
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ISVUpdateComponentApplyResult"/> class.
        /// </summary>
        /// <param name="code">The outcome.</param>
        /// <param name="updateComponent">The update.</param>
        public ISVUpdateComponentApplyResult(ExtensibleApplyResultCode code, TorritixUpdatePackageInfo updateComponent)
        {
            Code = code;
            UpdateComponent = updateComponent;
        }

        /// <summary>Gets the outcome.</summary>
        [DataMember] public ExtensibleApplyResultCode Code { get; private set; }

        /// <summary>Gets the update.</summary>
        [DataMember] public TorritixUpdatePackageInfo UpdateComponent { get; private set; }
    }

    /// <summary>
    /// The result of an ISV apply-and-lock operation.
    /// </summary>
    [DataContract]
    [Serializable]
    public sealed class ISVUpdatesApplyResult : ApplyOperationResult
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ISVUpdatesApplyResult"/> class.
        /// </summary>
        /// <param name="updateComponentApplyResultList">The outcome of each update.</param>
        /// <param name="isRebootRequired">Whether a reboot completes the updates.</param>
        public ISVUpdatesApplyResult(List<ISVUpdateComponentApplyResult> updateComponentApplyResultList, bool isRebootRequired)
            : base(isRebootRequired)
        {
            UpdateComponentApplyResultList = updateComponentApplyResultList ?? new List<ISVUpdateComponentApplyResult>();
        }

        /// <summary>Gets the outcome of each update.</summary>
        [DataMember] public List<ISVUpdateComponentApplyResult> UpdateComponentApplyResultList { get; private set; }
    }

    /// <summary>
    /// The installation result of one driver of an advanced driver restore.
    /// </summary>
    [DataContract]
    [Serializable]
    public sealed class DriverInstallResult
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DriverInstallResult"/> class.
        /// </summary>
        /// <param name="deviceDescription">The device the driver is for.</param>
        /// <param name="isCompleted">Whether the installer ran to its end.</param>
        /// <param name="isInstalled">Whether the driver was installed.</param>
        /// <param name="isRebootRequired">Whether a reboot completes the installation.</param>
        public DriverInstallResult(string deviceDescription, bool isCompleted, bool isInstalled, bool isRebootRequired)
        {
            DeviceDescription = deviceDescription;
            IsCompleted = isCompleted;
            IsInstalled = isInstalled;
            IsRebootRequired = isRebootRequired;
        }

        /// <summary>Gets the device the driver is for.</summary>
        [DataMember] public string DeviceDescription { get; private set; }

        /// <summary>Gets whether the installer ran to its end.</summary>
        [DataMember] public bool IsCompleted { get; private set; }

        /// <summary>Gets whether the driver was installed.</summary>
        [DataMember] public bool IsInstalled { get; private set; }

        /// <summary>Gets whether a reboot completes the installation.</summary>
        [DataMember] public bool IsRebootRequired { get; private set; }
    }

    /// <summary>
    /// The result of an advanced driver restore.
    /// </summary>
    [DataContract]
    [Serializable]
    public sealed class DriverRestoreApplyResult : ApplyOperationResult
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DriverRestoreApplyResult"/> class.
        /// </summary>
        /// <param name="createDate">The time of the restore.</param>
        /// <param name="updatedDriverList">The result of each driver.</param>
        /// <param name="isRebootRequired">Whether a reboot completes the restore.</param>
        public DriverRestoreApplyResult(DateTime createDate, List<DriverInstallResult> updatedDriverList, bool isRebootRequired)
            : base(isRebootRequired)
        {
            CreateDate = createDate;
            UpdatedDriverList = updatedDriverList ?? new List<DriverInstallResult>();
        }

        /// <summary>Gets the time of the restore.</summary>
        [DataMember] public DateTime CreateDate { get; private set; }

        /// <summary>Gets the result of each driver.</summary>
        [DataMember] public List<DriverInstallResult> UpdatedDriverList { get; private set; }
    }
}
