namespace Torritix.Obviria.Logger.Extensions
{
    /// <summary>
    /// Holds the logger's extension namespace that the service shell imports.
    /// </summary>
    public static class LogExtensions
    {
    }
}
