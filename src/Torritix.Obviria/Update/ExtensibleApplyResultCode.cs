using System;
using System.Runtime.Serialization;

namespace Torritix.Obviria.Update
{
    /// <summary>
    /// The outcome of applying one update (see <see cref="ApplyResultCodeUnit"/> for how each value is classified).
    /// </summary>
    [DataContract]
    [Serializable]
    public enum ExtensibleApplyResultCode
    {
        /// <summary>Installed.</summary>
        [EnumMember] Success = 0,

        /// <summary>Installed; a reboot completes it.</summary>
        [EnumMember] SuccessRebootRequired,

        /// <summary>Installed; a restart is needed only after all other updates (self-update).</summary>
        [EnumMember] SuccessRestartOnlyAfterAllUpdates,

        /// <summary>A self-update waits to be installed.</summary>
        [EnumMember] PendingSelfUpdate,

        /// <summary>The installation resumes after a reboot.</summary>
        [EnumMember] PendingReboot,

        /// <summary>The update no longer applies to the system.</summary>
        [EnumMember] NoLongerApplicable,

        /// <summary>The operation was canceled before the update was applied.</summary>
        [EnumMember] Cancelled,

        /// <summary>The installer failed.</summary>
        [EnumMember] Failed,

        /// <summary>The package could not be downloaded.</summary>
        [EnumMember] DownloadFailed,

        /// <summary>The downloaded package does not match its hash.</summary>
        [EnumMember] DownloadUpdateHash,

        /// <summary>The downloaded package is not signed by the vendor.</summary>
        [EnumMember] DownloadUpdateSignature,

        /// <summary>The download timed out.</summary>
        [EnumMember] DownloadTimeOut,

        /// <summary>The BIOS update failed because the BIOS password was wrong.</summary>
        [EnumMember] IncorrectBiosPassword,

        /// <summary>The update needs mains power and the system runs on battery.</summary>
        [EnumMember] PowerAdapterRequired
    }

    /// <summary>
    /// Classifies an <see cref="ExtensibleApplyResultCode"/>: installed, reboot required, failed.
    /// </summary>
    public sealed class ApplyResultCodeUnit
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ApplyResultCodeUnit"/> class.
        /// </summary>
        /// <param name="code">The code to classify.</param>
        public ApplyResultCodeUnit(ExtensibleApplyResultCode code)
        {
            Code = code;
        }

        /// <summary>Gets the code.</summary>
        public ExtensibleApplyResultCode Code { get; }

        /// <summary>Gets whether the package was installed.</summary>
        public bool IsPackageInstalled =>
            Code == ExtensibleApplyResultCode.Success ||
            Code == ExtensibleApplyResultCode.SuccessRebootRequired ||
            Code == ExtensibleApplyResultCode.SuccessRestartOnlyAfterAllUpdates;

        /// <summary>Gets whether a reboot is needed to complete the update.</summary>
        public bool IsRebootRequired =>
            Code == ExtensibleApplyResultCode.SuccessRebootRequired ||
            Code == ExtensibleApplyResultCode.SuccessRestartOnlyAfterAllUpdates ||
            Code == ExtensibleApplyResultCode.PendingReboot;

        /// <summary>Gets whether applying the update failed.</summary>
        public bool IsFailed =>
            Code == ExtensibleApplyResultCode.Failed ||
            Code == ExtensibleApplyResultCode.DownloadFailed ||
            Code == ExtensibleApplyResultCode.DownloadUpdateHash ||
            Code == ExtensibleApplyResultCode.DownloadUpdateSignature ||
            Code == ExtensibleApplyResultCode.DownloadTimeOut ||
            Code == ExtensibleApplyResultCode.IncorrectBiosPassword ||
            Code == ExtensibleApplyResultCode.PowerAdapterRequired;
    }
}
