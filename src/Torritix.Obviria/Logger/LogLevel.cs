namespace Torritix.Obviria.Logger
{
    /// <summary>
    /// The severity of a logging event, lowest first.
    /// </summary>
    public enum LogLevel
    {
        None = 0,
        Debug = 1,
        Info = 2,
        Warn = 3,
        Error = 4,
        Fatal = 5,
    }
}
