/*
 * Declares two enums for data contract serialization. Each value is sent as its EnumMember string,
 * and every string here matches its member name. Changing a string breaks exchange with peers that
 * expect the old text.
 */
using System;
using System.ServiceModel;
using System.Runtime.Serialization;

namespace Torritix.Obviria.Update
{
    /// <summary>
    /// Members have no explicit numbers, so they count from NotStarted as 0 to ApplyIsvUpdates as
    /// 24 in declaration order. Inserting or reordering members shifts these integers, while the
    /// contract strings stay fixed.
    /// </summary>
    [DataContract(Name = "ProgressStage")]
    [Serializable]
    public enum ProgressStage
    {
        /// <summary>
        /// Being 0, this is the value of any unset or default ProgressStage.
        /// </summary>
        [EnumMember(Value = "NotStarted")]
        NotStarted,
        [EnumMember(Value = "CheckingUpdatingComponents")]
        CheckingUpdatingComponents,
        [EnumMember(Value = "Scanning")]
        Scanning,
        [EnumMember(Value = "CheckingForUpdates")]
        CheckingForUpdates,
        [EnumMember(Value = "Downloading")]
        Downloading,
        [EnumMember(Value = "ExtractingAdrCab")]
        ExtractingAdrCab,
        [EnumMember(Value = "ValidatingAdrCab")]
        ValidatingAdrCab,
        [EnumMember(Value = "CreatingSystemRestore")]
        CreatingSystemRestore,
        [EnumMember(Value = "Applying")]
        Applying,
        [EnumMember(Value = "ScanForUpdates")]
        ScanForUpdates,
        [EnumMember(Value = "DownloadUpdates")]
        DownloadUpdates,
        [EnumMember(Value = "CreateRestorePoint")]
        CreateRestorePoint,
        [EnumMember(Value = "ApplyUpdates")]
        ApplyUpdates,
        [EnumMember(Value = "PrepareOTBA")]
        PrepareOTBA,
        [EnumMember(Value = "PreparePdkUpdatesList")]
        PreparePdkUpdatesList,
        [EnumMember(Value = "InventoryCollectionFromADR")]
        InventoryCollectionFromADR,
        [EnumMember(Value = "LocateDriverPackageCatalog")]
        LocateDriverPackageCatalog,
        [EnumMember(Value = "DownloadDriverPackage")]
        DownloadDriverPackage,
        [EnumMember(Value = "VerifyDriverPackage")]
        VerifyDriverPackage,
        [EnumMember(Value = "ExtractDriverPackage")]
        ExtractDriverPackage,
        [EnumMember(Value = "SystemRestore")]
        SystemRestore,
        [EnumMember(Value = "InstallDriverPackage")]
        InstallDriverPackage,
        [EnumMember(Value = "ValidateIsvUpdates")]
        ValidateIsvUpdates,
        [EnumMember(Value = "DownloadIsvUpdates")]
        DownloadIsvUpdates,
        /// <summary>
        /// Adding new stages after this one keeps the integer values of the earlier members
        /// unchanged.
        /// </summary>
        [EnumMember(Value = "ApplyIsvUpdates")]
        ApplyIsvUpdates
    }

    [DataContract(Name = "PackageType")]
    [Serializable]
    public enum PackageType
    {
        [EnumMember(Value = "Plain")]
        Plain = 0,
        [EnumMember(Value = "Zipped")]
        Zipped,
        [EnumMember(Value = "Update")]
        Update
    }
}
