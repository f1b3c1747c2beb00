namespace Torritix.Obviria.FrameworkCore.RequestHandler
{
    /// <summary>
    /// Creates the handler of the request paths of one URI scheme for a <see cref="UriHandler"/> binding.
    /// </summary>
    public interface IUriPathHandlerFactory
    {
        /// <summary>
        /// Gets the handler for the request paths of a URI scheme.
        /// </summary>
        /// <param name="schema">The URI scheme of the request.</param>
        /// <returns>The path handler.</returns>
        /// <exception cref="System.ArgumentException">The factory does not support the scheme.</exception>
        IUriPathHandler GetUriPathHandler(string schema);
    }
}
