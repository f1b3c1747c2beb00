using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Torritix.Obviria.Update.Custom
{
    /// <summary>The stages of the host that a plugin is told about.</summary>
    [Serializable]
    public enum HostStage
    {
        /// <summary>A file of the plugin was downloaded.</summary>
        Downloading,

        /// <summary>An update of the plugin is being installed.</summary>
        Installing,
    }

    /// <summary>How the host handled a requested file.</summary>
    [Serializable]
    public enum ResponseState
    {
        /// <summary>The file was downloaded.</summary>
        Success,

        /// <summary>The file was not downloaded.</summary>
        Cancel,
    }

    /// <summary>The state the host reached for a file of the plugin.</summary>
    [Serializable]
    public class StateChangedEventArgs : EventArgs
    {
        /// <summary>Initializes a new instance of the <see cref="StateChangedEventArgs"/> class.</summary>
        /// <param name="stage">The host's stage.</param>
        /// <param name="item">The file.</param>
        public StateChangedEventArgs(HostStage stage, ResponseItemInfo item)
        {
            this.Stage = stage;
            this.Item = item;
        }

        /// <summary>Gets the host's stage.</summary>
        public HostStage Stage { get; }

        /// <summary>Gets the file.</summary>
        public ResponseItemInfo Item { get; }
    }

    /// <summary>A file that a plugin asks the host to download.</summary>
    [Serializable]
    public class RequestItemInfo
    {
        /// <summary>Initializes a new instance of the <see cref="RequestItemInfo"/> class.</summary>
        /// <param name="requestUri">Where the file is.</param>
        /// <param name="filePathName">Where the host puts it (under the context's download path).</param>
        public RequestItemInfo(Uri requestUri, string filePathName)
        {
            this.RequestUri = requestUri;
            this.FilePathName = filePathName;
        }

        /// <summary>Gets where the file is.</summary>
        public Uri RequestUri { get; }

        /// <summary>Gets where the host puts the file.</summary>
        public string FilePathName { get; }
    }

    /// <summary>
    /// The files a plugin asks for: the manifest files, or (from its file info) the updates that apply, each with
    /// the files it installs from.
    /// </summary>
    [Serializable]
    public class RequestInfo
    {
        /// <summary>Initializes a new instance of the <see cref="RequestInfo"/> class.</summary>
        /// <param name="requestItemList">The files.</param>
        /// <param name="requestGroupList">The updates, each with its files.</param>
        public RequestInfo(IList<RequestItemInfo> requestItemList, IList<RequestGroupInfo> requestGroupList = null)
        {
            this.RequestItemList = new ReadOnlyCollection<RequestItemInfo>(requestItemList ?? new List<RequestItemInfo>());
            this.RequestGroupList = new ReadOnlyCollection<RequestGroupInfo>(requestGroupList ?? new List<RequestGroupInfo>());
        }

        /// <summary>Gets the files.</summary>
        public ReadOnlyCollection<RequestItemInfo> RequestItemList { get; }

        /// <summary>Gets the updates, each with its files.</summary>
        public ReadOnlyCollection<RequestGroupInfo> RequestGroupList { get; }
    }

    /// <summary>An update that a plugin offers, with the files it installs from.</summary>
    [Serializable]
    public class RequestGroupInfo
    {
        /// <summary>Initializes a new instance of the <see cref="RequestGroupInfo"/> class.</summary>
        /// <param name="uniqueID">The update's identifier.</param>
        /// <param name="releaseId">The release identifier; the host makes one from the name and version when empty.</param>
        /// <param name="name">The update's name.</param>
        /// <param name="vendorVersion">The version it installs.</param>
        /// <param name="releaseDate">The release date.</param>
        /// <param name="criticality">The importance.</param>
        /// <param name="componentType">The component type code (BIOS, DRVR, FRMW, APAC, UTIL).</param>
        /// <param name="category">The category code.</param>
        /// <param name="description">The description.</param>
        /// <param name="fileSize">The size of its files in bytes.</param>
        /// <param name="importantInfoUrl">Where the important information is.</param>
        /// <param name="requestItemList">The files it installs from.</param>
        public RequestGroupInfo(Guid uniqueID, string releaseId, string name, Version vendorVersion, DateTime releaseDate, Criticality criticality,
            string componentType, string category, string description, long fileSize, Uri importantInfoUrl, IList<RequestItemInfo> requestItemList)
        {
            this.UniqueID = uniqueID;
            this.ReleaseId = releaseId;
            this.Name = name;
            this.VendorVersion = vendorVersion;
            this.ReleaseDate = releaseDate;
            this.Criticality = criticality;
            this.ComponentType = componentType;
            this.Category = category;
            this.Description = description;
            this.FileSize = fileSize;
            this.ImportantInfoUrl = importantInfoUrl;
            this.RequestItemList = new ReadOnlyCollection<RequestItemInfo>(requestItemList ?? new List<RequestItemInfo>());
        }

        /// <summary>Gets the update's identifier.</summary>
        public Guid UniqueID { get; }

        /// <summary>Gets the release identifier.</summary>
        public string ReleaseId { get; }

        /// <summary>Gets the update's name.</summary>
        public string Name { get; }

        /// <summary>Gets the version it installs.</summary>
        public Version VendorVersion { get; }

        /// <summary>Gets the release date.</summary>
        public DateTime ReleaseDate { get; }

        /// <summary>Gets the importance.</summary>
        public Criticality Criticality { get; }

        /// <summary>Gets the component type code.</summary>
        public string ComponentType { get; }

        /// <summary>Gets the category code.</summary>
        public string Category { get; }

        /// <summary>Gets the description.</summary>
        public string Description { get; }

        /// <summary>Gets the size of its files in bytes.</summary>
        public long FileSize { get; }

        /// <summary>Gets where the important information is.</summary>
        public Uri ImportantInfoUrl { get; }

        /// <summary>Gets the files it installs from.</summary>
        public ReadOnlyCollection<RequestItemInfo> RequestItemList { get; }
    }

    /// <summary>A file as the host handled it.</summary>
    [Serializable]
    public class ResponseItemInfo
    {
        /// <summary>Initializes a new instance of the <see cref="ResponseItemInfo"/> class.</summary>
        /// <param name="requestUri">Where the file was.</param>
        /// <param name="filePathName">Where the host put it.</param>
        /// <param name="state">Whether it was downloaded.</param>
        public ResponseItemInfo(Uri requestUri, string filePathName, ResponseState state)
        {
            this.RequestUri = requestUri;
            this.FilePathName = filePathName;
            this.State = state;
        }

        /// <summary>Gets where the file was.</summary>
        public Uri RequestUri { get; }

        /// <summary>Gets where the host put the file.</summary>
        public string FilePathName { get; }

        /// <summary>Gets whether it was downloaded.</summary>
        public ResponseState State { get; }
    }

    /// <summary>The files as the host handled them.</summary>
    [Serializable]
    public class ResponseInfo
    {
        /// <summary>Initializes a new instance of the <see cref="ResponseInfo"/> class.</summary>
        /// <param name="responseItemList">The files.</param>
        public ResponseInfo(ReadOnlyCollection<ResponseItemInfo> responseItemList)
        {
            this.ResponseItemList = responseItemList;
        }

        /// <summary>Gets the files.</summary>
        public ReadOnlyCollection<ResponseItemInfo> ResponseItemList { get; }
    }

    /// <summary>The progress of a plugin's request.</summary>
    [Serializable]
    public class RequestProgressInfo
    {
        /// <summary>Initializes a new instance of the <see cref="RequestProgressInfo"/> class.</summary>
        /// <param name="completion">The completion, 0 to 1.</param>
        public RequestProgressInfo(float completion)
        {
            this.Completion = completion;
        }

        /// <summary>Gets the completion, 0 to 1.</summary>
        public float Completion { get; }
    }

    /// <summary>The progress of a plugin's installation.</summary>
    [Serializable]
    public class UpdateProgressInfo
    {
        /// <summary>Initializes a new instance of the <see cref="UpdateProgressInfo"/> class.</summary>
        /// <param name="completion">The completion, 0 to 1.</param>
        /// <param name="itemName">The update being installed.</param>
        public UpdateProgressInfo(float completion, string itemName)
        {
            this.Completion = completion;
            this.ItemName = itemName;
        }

        /// <summary>Gets the completion, 0 to 1.</summary>
        public float Completion { get; }

        /// <summary>Gets the update being installed.</summary>
        public string ItemName { get; }
    }

    /// <summary>The result of a plugin's installation.</summary>
    [Serializable]
    public class UpdateInfo
    {
        /// <summary>Initializes a new instance of the <see cref="UpdateInfo"/> class.</summary>
        /// <param name="results">The result of each update, by its file.</param>
        public UpdateInfo(IDictionary<string, ExtensibleApplyResultCode> results)
        {
            this.Results = new Dictionary<string, ExtensibleApplyResultCode>(results ?? new Dictionary<string, ExtensibleApplyResultCode>());
        }

        /// <summary>Gets the result of each update, by its file.</summary>
        public Dictionary<string, ExtensibleApplyResultCode> Results { get; }
    }
}
