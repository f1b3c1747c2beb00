using System;
using System.Collections.Generic;
using System.Reflection;
using Torritix.Obviria.Logger;

namespace Torritix.Obviria.FrameworkCore.RequestHandler
{
    /// <summary>
    /// Handles request paths with the methods of <typeparamref name="T"/> that carry a
    /// <see cref="UriPathInvokeAttribute"/>: the first method whose template matches the path runs on a new
    /// <typeparamref name="T"/>, with the path's placeholder segments (unescaped) as its arguments.
    /// </summary>
    /// <typeparam name="T">The provider class of the request methods.</typeparam>
    public class UriPathHandler<T> : IUriPathHandler where T : new()
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(UriPathHandler<T>));

        /// <inheritdoc />
        public object Invoke(string path)
        {
            string[] pathSegments = Split(path);

            foreach (MethodInfo method in typeof(T).GetMethods(BindingFlags.Public | BindingFlags.Instance))
            {
                foreach (UriPathInvokeAttribute invoke in method.GetCustomAttributes<UriPathInvokeAttribute>())
                {
                    Dictionary<string, string> values = Match(Split(invoke.PathTemplate), pathSegments);
                    if (values == null)
                    {
                        continue;
                    }

                    ParameterInfo[] parameters = method.GetParameters();
                    var arguments = new object[parameters.Length];
                    for (int i = 0; i < parameters.Length; i++)
                    {
                        string value;
                        if (!values.TryGetValue(parameters[i].Name, out value))
                        {
                            throw new InvalidOperationException($"The template '{invoke.PathTemplate}' does not bind the parameter '{parameters[i].Name}' of {typeof(T).FullName}.{method.Name}");
                        }
                        arguments[i] = value;
                    }

                    _Logger.Debug($"Path {path} runs {typeof(T).Name}.{method.Name}");
                    return method.Invoke(new T(), arguments);
                }
            }

            throw new ArgumentException("No request of '" + typeof(T).FullName + "' matches the path '" + path + "'", nameof(path));
        }

        private static string[] Split(string path)
        {
            return (path ?? string.Empty).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Matches path segments against template segments.
        /// </summary>
        /// <returns>The placeholder values, or null if the path does not match.</returns>
        private static Dictionary<string, string> Match(string[] templateSegments, string[] pathSegments)
        {
            if (templateSegments.Length != pathSegments.Length)
            {
                return null;
            }

            var values = new Dictionary<string, string>();
            for (int i = 0; i < templateSegments.Length; i++)
            {
                string template = templateSegments[i];
                string segment = Uri.UnescapeDataString(pathSegments[i]);
                if (template.Length > 2 && template[0] == '{' && template[template.Length - 1] == '}')
                {
                    values[template.Substring(1, template.Length - 2)] = segment;
                }
                else if (!string.Equals(template, segment, StringComparison.OrdinalIgnoreCase))
                {
                    return null;
                }
            }
            return values;
        }
    }
}
