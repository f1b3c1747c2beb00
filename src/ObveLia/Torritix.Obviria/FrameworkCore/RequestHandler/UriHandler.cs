using System;
using System.Collections.Generic;
using Torritix.Obviria.Logger;

namespace Torritix.Obviria.FrameworkCore.RequestHandler
{
    /// <summary>
    /// Dispatches request URIs (e.g. raltario.centennial://toasthandler/Execute/InstallReady/Install): the URI's host
    /// names the binding, whose factory gives the path handler for the URI's scheme, which runs the request the path
    /// names.
    /// </summary>
    public class UriHandler
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(UriHandler));

        private readonly Dictionary<string, IUriPathHandlerFactory> _Bindings =
            new Dictionary<string, IUriPathHandlerFactory>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Binds a host name to the factory of its path handlers.
        /// </summary>
        /// <param name="name">The host name of the request URIs.</param>
        /// <param name="factory">The factory of the path handlers.</param>
        public void AddBinding(string name, IUriPathHandlerFactory factory)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException(nameof(name));
            }
            _Bindings[name] = factory ?? throw new ArgumentNullException(nameof(factory));
        }

        /// <summary>
        /// Runs the request of a URI.
        /// </summary>
        /// <param name="uri">The request URI.</param>
        /// <returns>The request's result if it is a bool (true: the request is complete, the application can stop);
        /// true if the request returned anything else.</returns>
        /// <exception cref="ArgumentException">No binding or request matches the URI.</exception>
        public bool Handle(Uri uri)
        {
            if (uri == null)
            {
                throw new ArgumentNullException(nameof(uri));
            }

            IUriPathHandlerFactory factory;
            if (!_Bindings.TryGetValue(uri.Host, out factory))
            {
                throw new ArgumentException("No binding for '" + uri.Host + "' handles " + uri, nameof(uri));
            }

            _Logger.Info("Handling request " + uri);
            object result = factory.GetUriPathHandler(uri.Scheme).Invoke(uri.AbsolutePath);
            return result as bool? ?? true;
        }
    }
}
