namespace Torritix.Obviria.FrameworkCore.WMI
{
    /// <summary>
    /// How long <see cref="EncryptableVolume.DisableKeyProtectors"/> suspends BitLocker protection.
    /// </summary>
    public enum KeyProtectors : uint
    {
        /// <summary>Until the next reboot, after which Windows resumes the protection.</summary>
        RebootCount = 1
    }
}
