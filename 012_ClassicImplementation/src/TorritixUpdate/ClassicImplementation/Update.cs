using System;
using System.ServiceModel;
using System.Runtime.Serialization;

namespace Torritix.Obviria.Update
{
    [DataContract(Name = "ProgressStage")]
    [Serializable]
    public enum ProgressStage
    {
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
        Applying
    }

    [DataContract(Name = "PackageType")]
    [Serializable]
    public enum PackageType
    {
        [EnumMember(Value = "Plain")]
        Plain = 0,
        [EnumMember(Value = "Zipped")]
        Zipped
    }
}
