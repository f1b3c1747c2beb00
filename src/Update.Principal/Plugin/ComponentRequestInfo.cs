using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.Obviria.Update.Custom;

namespace Torritix.Obviria.Update.Plugin
{
    /// <summary>
    /// The updates a plugin offers, as the host uses them (with the contract's component types and categories).
    /// </summary>
    internal sealed class ComponentRequestInfo
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ComponentRequestInfo"/> class.
        /// </summary>
        /// <param name="requestGroupList">The updates.</param>
        public ComponentRequestInfo(List<ComponentRequestGroupInfo> requestGroupList)
        {
            this.RequestGroupList = requestGroupList ?? new List<ComponentRequestGroupInfo>();
        }

        /// <summary>Gets the updates.</summary>
        public List<ComponentRequestGroupInfo> RequestGroupList { get; }
    }

    /// <summary>
    /// An update a plugin offers, as the host uses it.
    /// </summary>
    internal sealed class ComponentRequestGroupInfo
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ComponentRequestGroupInfo"/> class from the plugin's update.
        /// </summary>
        /// <param name="group">The plugin's update.</param>
        public ComponentRequestGroupInfo(RequestGroupInfo group)
        {
            this.UniqueID = group.UniqueID;
            this.ReleaseId = group.ReleaseId;
            this.Name = group.Name;
            this.VendorVersion = group.VendorVersion;
            this.ReleaseDate = group.ReleaseDate;
            this.Criticality = group.Criticality;
            this.ComponentType = ComponentType.Create(new ComponentTypeValue(group.ComponentType ?? ComponentType.UTILITY_CODE), group.ComponentType);
            this.Category = Category.Create(new CategoryValue(group.Category ?? string.Empty), group.Category);
            this.Description = group.Description;
            this.FileSize = group.FileSize;
            this.ImportantInfoUrl = group.ImportantInfoUrl;
            this.RequestItemList = group.RequestItemList.ToList();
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

        /// <summary>Gets the component type.</summary>
        public ComponentType ComponentType { get; }

        /// <summary>Gets the category.</summary>
        public Category Category { get; }

        /// <summary>Gets the description.</summary>
        public string Description { get; }

        /// <summary>Gets the size of its files in bytes.</summary>
        public long FileSize { get; }

        /// <summary>Gets where the important information is.</summary>
        public Uri ImportantInfoUrl { get; }

        /// <summary>Gets the files it installs from.</summary>
        public List<RequestItemInfo> RequestItemList { get; }
    }

    /// <summary>
    /// The host's handling of the files a plugin asks for.
    /// </summary>
    internal static class RequestItemInfoEx
    {
        /// <summary>
        /// Determines whether a requested file can be downloaded: it has a location, and its target lies in the
        /// plugin's download folder.
        /// </summary>
        /// <param name="item">The requested file.</param>
        /// <param name="context">The plugin's context.</param>
        /// <returns>True when the host downloads it.</returns>
        public static bool IsValid(RequestItemInfo item, UpdatePluginContext context)
        {
            if (item?.RequestUri == null || string.IsNullOrWhiteSpace(item.FilePathName))
            {
                return false;
            }

            string folder = System.IO.Path.GetFullPath(context.DownloadPath).TrimEnd(System.IO.Path.DirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
            return System.IO.Path.GetFullPath(item.FilePathName).StartsWith(folder, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Gives the host's answer for a requested file: success only when it was downloaded and is there.
        /// </summary>
        /// <param name="item">The requested file.</param>
        /// <param name="context">The plugin's context.</param>
        /// <param name="state">What the host did.</param>
        /// <returns>The answer.</returns>
        public static ResponseItemInfo ToResponseItemInfoWithValidation(RequestItemInfo item, UpdatePluginContext context, ResponseState state)
        {
            bool present = state == ResponseState.Success && IsValid(item, context) && System.IO.File.Exists(item.FilePathName);
            return new ResponseItemInfo(item.RequestUri, item.FilePathName, present ? ResponseState.Success : ResponseState.Cancel);
        }

        /// <summary>Gives the updates of a plugin's file info as the host uses them.</summary>
        /// <param name="requestInfo">The plugin's file info.</param>
        /// <returns>The updates.</returns>
        public static ComponentRequestInfo ToComponentRequestInfo(this RequestInfo requestInfo)
        {
            return new ComponentRequestInfo(requestInfo.RequestGroupList.Select(group => new ComponentRequestGroupInfo(group)).ToList());
        }
    }

    /// <summary>
    /// A progress that a plugin reports from its own application domain to the host.
    /// </summary>
    /// <typeparam name="T">The progress value.</typeparam>
    internal sealed class MarshalProgress<T> : Torritix.Obviria.FrameworkCore.ApplicationModel.CustomLifetimeMarshalByRefObject, IProgress<T>
    {
        /// <summary>Gets the last value reported.</summary>
        public T Value { get; private set; }

        /// <inheritdoc />
        public void Report(T value)
        {
            this.Value = value;
        }
    }
}
