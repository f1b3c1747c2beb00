namespace Torritix.Obviria.FrameworkCore.RequestHandler
{
    /// <summary>
    /// Handles the path of a request URI.
    /// </summary>
    public interface IUriPathHandler
    {
        /// <summary>
        /// Runs the request that the path names.
        /// </summary>
        /// <param name="path">The path of the request URI (e.g. /Execute/InstallReady/Install).</param>
        /// <returns>The result of the request.</returns>
        /// <exception cref="System.ArgumentException">No request matches the path.</exception>
        object Invoke(string path);
    }
}
