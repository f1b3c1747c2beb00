namespace Torritix.Obviria.Update.XmlModels
{
    /// <summary>
    /// Kind of driver model supported by a device.
    /// </summary>
    public enum SupportedDeviceType
    {
        /// <summary>
        /// Legacy is 0, so an unset default(SupportedDeviceType) reads as Legacy.
        /// </summary>
        Legacy = 0,
        DCH = 1,
    }
}
