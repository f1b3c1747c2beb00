using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Torritix.Obviria.Update
{
    /// <summary>
    /// The outcome of downloading one update package.
    /// </summary>
    [DataContract]
    [Serializable]
    public enum DownloadResultCode
    {
        /// <summary>The package was downloaded and verified.</summary>
        [EnumMember] Success = 0,

        /// <summary>The download failed.</summary>
        [EnumMember] DownloadError,

        /// <summary>The downloaded file has the wrong size.</summary>
        [EnumMember] FileSizeError,

        /// <summary>The downloaded file does not match its hash.</summary>
        [EnumMember] HashError,

        /// <summary>The downloaded file is not signed by the vendor.</summary>
        [EnumMember] SignatureError,

        /// <summary>The download timed out.</summary>
        [EnumMember] TimeOut,

        /// <summary>The download was canceled.</summary>
        [EnumMember] Canceled
    }

    /// <summary>
    /// The download result of one update package.
    /// </summary>
    [DataContract]
    [Serializable]
    public sealed class UpdateComponentDownloadResult
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UpdateComponentDownloadResult"/> class.
        /// </summary>
        /// <param name="code">The outcome.</param>
        /// <param name="updateComponent">The update.</param>
        /// <param name="localFilePath">The downloaded file, when downloaded.</param>
        public UpdateComponentDownloadResult(DownloadResultCode code, TorritixUpdatePackageInfo updateComponent, string localFilePath = null)
        {
            Code = code;
            UpdateComponent = updateComponent;
            LocalFilePath = localFilePath;
        }

        /// <summary>Gets the outcome.</summary>
        [DataMember] public DownloadResultCode Code { get; private set; }

        /// <summary>Gets the update.</summary>
        [DataMember] public TorritixUpdatePackageInfo UpdateComponent { get; private set; }

        /// <summary>Gets the downloaded file, when downloaded.</summary>
        [DataMember] public string LocalFilePath { get; private set; }
    }

    /// <summary>
    /// The result of a download operation.
    /// </summary>
    [DataContract]
    [Serializable]
    public sealed class UpdatesDownloadResult : OperationResult
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UpdatesDownloadResult"/> class.
        /// </summary>
        /// <param name="results">The download result of each update.</param>
        public UpdatesDownloadResult(List<UpdateComponentDownloadResult> results)
        {
            UpdateComponentDownloadResultList = results ?? new List<UpdateComponentDownloadResult>();
        }

        /// <summary>Gets the download result of each update.</summary>
        [DataMember] public List<UpdateComponentDownloadResult> UpdateComponentDownloadResultList { get; private set; }
    }
}
