using System;

namespace Torritix.Obviria.FrameworkCore.RequestHandler
{
    /// <summary>
    /// Marks a method that handles the request paths that match a template. The template's segments are literal
    /// text or <c>{name}</c> placeholders, each bound to the method's string parameter of that name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class UriPathInvokeAttribute : Attribute
    {
        /// <summary>
        /// Marks a method as handler of the paths that match a template.
        /// </summary>
        /// <param name="pathTemplate">The path template, e.g. /Execute/{toastName}/{commandId}.</param>
        public UriPathInvokeAttribute(string pathTemplate)
        {
            PathTemplate = pathTemplate;
        }

        /// <summary>
        /// The path template.
        /// </summary>
        public string PathTemplate { get; }
    }
}
