using System;
using System.Collections.Generic;
using Torritix.Obviria.Update.Custom;

namespace Torritix.Obviria.Update.Plugin
{
    /// <summary>
    /// The file info a plugin returns when it offers updates (from <see cref="IUpdatePlugin.GetFileInfoAsync"/>):
    /// the update files to download, grouped per update, with what the service shows of each update.
    /// </summary>
    [Serializable]
    public class ComponentRequestInfo : RequestInfo
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ComponentRequestInfo"/> class.
        /// </summary>
        /// <param name="requestGroupList">The updates, each with its files.</param>
        public ComponentRequestInfo(IList<ComponentRequestGroupInfo> requestGroupList)
            : base(Flatten(requestGroupList))
        {
            RequestGroupList = new List<ComponentRequestGroupInfo>(requestGroupList ?? new List<ComponentRequestGroupInfo>());
        }

        /// <summary>Gets the updates.</summary>
        public List<ComponentRequestGroupInfo> RequestGroupList { get; }

        private static IList<RequestItemInfo> Flatten(IList<ComponentRequestGroupInfo> requestGroupList)
        {
            var items = new List<RequestItemInfo>();
            foreach (var group in requestGroupList ?? new List<ComponentRequestGroupInfo>())
            {
                items.AddRange(group.RequestItemList ?? new List<RequestItemInfo>());
            }

            return items;
        }
    }

    /// <summary>
    /// One update a plugin offers: its files and the description the service reports.
    /// </summary>
    [Serializable]
    public class ComponentRequestGroupInfo
    {
        /// <summary>Gets or sets the update's identifier.</summary>
        public Guid UniqueID { get; set; }

        /// <summary>Gets or sets the release ID; when empty the service makes one from the description and version.</summary>
        public string ReleaseId { get; set; }

        /// <summary>Gets or sets the name.</summary>
        public string Name { get; set; }

        /// <summary>Gets or sets the version.</summary>
        public Version VendorVersion { get; set; }

        /// <summary>Gets or sets the release date.</summary>
        public DateTime ReleaseDate { get; set; }

        /// <summary>Gets or sets the importance.</summary>
        public Criticality Criticality { get; set; }

        /// <summary>Gets or sets the update type.</summary>
        public ComponentType ComponentType { get; set; }

        /// <summary>Gets or sets the category.</summary>
        public Category Category { get; set; }

        /// <summary>Gets or sets the download size in bytes.</summary>
        public long FileSize { get; set; }

        /// <summary>Gets or sets the description.</summary>
        public string Description { get; set; }

        /// <summary>Gets or sets the page with more information; may be null.</summary>
        public Uri ImportantInfoUrl { get; set; }

        /// <summary>Gets or sets the update's files.</summary>
        public List<RequestItemInfo> RequestItemList { get; set; } = new List<RequestItemInfo>();
    }

    /// <summary>
    /// Reads the updates out of a plugin's file info.
    /// </summary>
    internal static class RequestInfoExtensions
    {
        /// <summary>
        /// Gets the updates of a plugin's file info.
        /// </summary>
        /// <param name="requestInfo">The file info.</param>
        /// <returns>The updates; null when the plugin described no updates (plain file info).</returns>
        public static ComponentRequestInfo ToComponentRequestInfo(this RequestInfo requestInfo)
        {
            return requestInfo as ComponentRequestInfo;
        }
    }
}
