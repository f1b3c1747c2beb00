using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Torritix.Obviria.Update
{
    /// <summary>
    /// An applicable update package as the service reports it to clients and receives it back for download and
    /// apply.
    /// </summary>
    [DataContract]
    [Serializable]
    public sealed class TorritixUpdatePackageInfo
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TorritixUpdatePackageInfo"/> class.
        /// </summary>
        /// <param name="identifier">The catalog identifier of the software component.</param>
        /// <param name="releaseId">The release ID.</param>
        /// <param name="name">The display name.</param>
        /// <param name="vendorVersion">The vendor version.</param>
        /// <param name="torritixVersion">The vendor version letter (e.g. A00).</param>
        /// <param name="releaseDate">The release date as the catalog writes it.</param>
        /// <param name="criticality">The criticality.</param>
        /// <param name="componentType">The component type.</param>
        /// <param name="category">The device category.</param>
        /// <param name="installableComponent">Whether the component applies to an inventoried device.</param>
        /// <param name="isIsvLocked">Whether the component is locked by an ISV lock.</param>
        /// <param name="downloadUri">The package download URI.</param>
        /// <param name="file">The package path relative to the catalog base location.</param>
        /// <param name="fileSize">The package size in bytes.</param>
        /// <param name="hash">The package hash.</param>
        /// <param name="hashAlgorithm">The algorithm of <paramref name="hash"/>.</param>
        /// <param name="description">The description.</param>
        /// <param name="dependencies">The dependencies, or null.</param>
        /// <param name="hasDependency">Whether the component depends on others.</param>
        /// <param name="isDependency">Whether other components depend on this one.</param>
        /// <param name="isDockUpdate">Whether the component updates a dock.</param>
        /// <param name="requiresRebootToContinue">Whether a reboot is required before further updates.</param>
        /// <param name="isv_ImportantInfoUrl">The important-information URL.</param>
        /// <param name="isv_MatchedIcComponentId">The matched inventory component ID.</param>
        /// <param name="isv_InventoryVersion">The installed version from the inventory.</param>
        /// <param name="isv_matchedSharedModules">The shared module IDs.</param>
        /// <param name="isvCertification">The ISV certifications.</param>
        /// <param name="pluginUniqueID">The ID of the plugin that offers the update, or null for catalog updates.</param>
        /// <param name="requiresPowerAdapter">Whether the update requires mains power.</param>
        public TorritixUpdatePackageInfo(
            Guid identifier,
            string releaseId,
            string name,
            string vendorVersion,
            string torritixVersion,
            string releaseDate,
            Criticality criticality,
            ComponentType componentType,
            Category category,
            bool installableComponent,
            bool isIsvLocked,
            Uri downloadUri,
            string file,
            long fileSize,
            string hash,
            HashAlgorithm hashAlgorithm,
            string description,
            UpdateDependency dependencies,
            bool hasDependency,
            bool isDependency,
            bool isDockUpdate,
            bool requiresRebootToContinue,
            Uri isv_ImportantInfoUrl = null,
            string isv_MatchedIcComponentId = null,
            string isv_InventoryVersion = null,
            List<string> isv_matchedSharedModules = null,
            List<ISVCertification> isvCertification = null,
            Guid? pluginUniqueID = null,
            bool requiresPowerAdapter = false)
        {
            Identifier = identifier;
            ReleaseId = releaseId;
            Name = name;
            VendorVersion = vendorVersion;
            TorritixVersion = torritixVersion;
            ReleaseDate = releaseDate;
            Criticality = criticality;
            ComponentType = componentType;
            Category = category;
            IsInventoryComponent = installableComponent;
            IsIsvLocked = isIsvLocked;
            DownloadUri = downloadUri;
            File = file;
            FileSize = fileSize;
            Hash = hash;
            HashAlgorithm = hashAlgorithm;
            Description = description;
            Dependencies = dependencies;
            HasDependency = hasDependency;
            IsDependency = isDependency;
            IsDockUpdate = isDockUpdate;
            IsRebootRequiredToContinue = requiresRebootToContinue;
            ImportantInfoUrl = isv_ImportantInfoUrl;
            MatchedIcComponentId = isv_MatchedIcComponentId;
            InventoryVersion = isv_InventoryVersion;
            SharedModules = isv_matchedSharedModules ?? new List<string>();
            IsvCertifications = isvCertification ?? new List<ISVCertification>();
            PluginId = pluginUniqueID;
            RequiresPowerAdapter = requiresPowerAdapter;
        }

        /// <summary>Gets the catalog identifier of the software component.</summary>
        [DataMember] public Guid Identifier { get; private set; }

        /// <summary>Gets the release ID.</summary>
        [DataMember] public string ReleaseId { get; private set; }

        /// <summary>Gets the display name.</summary>
        [DataMember] public string Name { get; private set; }

        /// <summary>Gets the vendor version.</summary>
        [DataMember] public string VendorVersion { get; private set; }

        /// <summary>Gets the vendor version letter (e.g. A00).</summary>
        [DataMember] public string TorritixVersion { get; private set; }

        /// <summary>Gets the release date as the catalog writes it.</summary>
        [DataMember] public string ReleaseDate { get; private set; }

        /// <summary>Gets the criticality.</summary>
        [DataMember] public Criticality Criticality { get; private set; }

        /// <summary>Gets the component type.</summary>
        [DataMember] public ComponentType ComponentType { get; private set; }

        /// <summary>Gets the device category.</summary>
        [DataMember] public Category Category { get; private set; }

        /// <summary>Gets whether the component applies to an inventoried device.</summary>
        [DataMember] public bool IsInventoryComponent { get; private set; }

        /// <summary>Gets whether the component is locked by an ISV lock.</summary>
        [DataMember] public bool IsIsvLocked { get; private set; }

        /// <summary>Gets the package download URI.</summary>
        [DataMember] public Uri DownloadUri { get; private set; }

        /// <summary>Gets the package path relative to the catalog base location.</summary>
        [DataMember] public string File { get; private set; }

        /// <summary>Gets the package size in bytes.</summary>
        [DataMember] public long FileSize { get; private set; }

        /// <summary>Gets the package hash.</summary>
        [DataMember] public string Hash { get; private set; }

        /// <summary>Gets the algorithm of <see cref="Hash"/>.</summary>
        [DataMember] public HashAlgorithm HashAlgorithm { get; private set; }

        /// <summary>Gets the description.</summary>
        [DataMember] public string Description { get; private set; }

        /// <summary>Gets the dependencies, or null for an update outside any bundle.</summary>
        [DataMember] public UpdateDependency Dependencies { get; private set; }

        /// <summary>Gets whether the component depends on others.</summary>
        [DataMember] public bool HasDependency { get; private set; }

        /// <summary>Gets whether other components depend on this one.</summary>
        [DataMember] public bool IsDependency { get; private set; }

        /// <summary>Gets whether the component updates a dock.</summary>
        [DataMember] public bool IsDockUpdate { get; private set; }

        /// <summary>Gets whether a reboot is required before further updates.</summary>
        [DataMember] public bool IsRebootRequiredToContinue { get; private set; }

        /// <summary>Gets the important-information URL.</summary>
        [DataMember] public Uri ImportantInfoUrl { get; private set; }

        /// <summary>Gets the matched inventory component ID.</summary>
        [DataMember] public string MatchedIcComponentId { get; private set; }

        /// <summary>Gets the installed version from the inventory.</summary>
        [DataMember] public string InventoryVersion { get; private set; }

        /// <summary>Gets the shared module IDs.</summary>
        [DataMember] public List<string> SharedModules { get; private set; }

        /// <summary>Gets the ISV certifications.</summary>
        [DataMember] public List<ISVCertification> IsvCertifications { get; private set; }

        /// <summary>Gets the ID of the plugin that offers the update, or null for catalog updates.</summary>
        [DataMember] public Guid? PluginId { get; private set; }

        /// <summary>Gets whether the update requires mains power.</summary>
        [DataMember] public bool RequiresPowerAdapter { get; private set; }

        /// <inheritdoc />
        public override string ToString() => $"{ReleaseId} {Name} {VendorVersion}";
    }
}
