/*
 * Three uint-backed enums describe BitLocker states: a protection result code, a volume conversion
 * state and an overall on/off status.
 */
namespace Torritix.Obviria.Update.Operations.Domain
{
    public enum BitLockerProtectionStatus : uint
    {
        S_OK = 0x00000000,
        FVE_E_LOCKED_VOLUME = 0x80310000
    }

    /// <summary>
    /// Values run from 0 to 5 with no gaps.
    /// </summary>
    public enum BitLockerConversionStatus : uint
    {
        FullyDecrypted = 0x00000000,
        FullyEncrypted = 0x00000001,
        EncryptionInProgress = 0x00000002,
        DecryptionInProgress = 0x00000003,
        EncryptionPaused = 0x00000004,
        DecryptionPaused = 0x00000005
    }

    public enum BitLockerStatus : uint
    {
        Off = 0x00000000,
        On = 0x00000001,
        Unknown = 0x00000002,
        Unavailable =0x00000003
    }
}
