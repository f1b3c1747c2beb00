namespace Torritix.Obviria.UpdateCore
{
    /// <summary>
    /// A driver of a driver library, as the classic driver restore extracts it from the library and hands it on to
    /// the installation. The view model only passes these on.
    /// </summary>
    public class ReleaseDriverInfo
    {
    }
}
