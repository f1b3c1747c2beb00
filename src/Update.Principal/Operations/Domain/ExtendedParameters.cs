using System.Collections.Generic;
using System.Linq;

namespace Torritix.Obviria.Update.Operations.Domain
{
    /// <summary>
    /// Reads the optional named parameters that clients pass with an operation request (for example
    /// IS_SCHEDULED_ACTION, SUPPRESS_NOTIFICATION, SUSPEND_BITLOCKER, BASE_DOWNLOAD_LOCATION).
    /// </summary>
    internal static class ExtendedParameters
    {
        /// <summary>Determines whether any extended parameter was passed.</summary>
        /// <param name="extendedParameters">The extended parameters.</param>
        /// <returns>True when there is at least one.</returns>
        public static bool CheckExtendedParamsExists(Dictionary<string, object> extendedParameters)
        {
            return extendedParameters != null && extendedParameters.Count > 0;
        }

        /// <summary>Gets the value of a parameter, or null when it was not passed.</summary>
        /// <param name="key">The parameter name.</param>
        /// <param name="extendedParameters">The extended parameters.</param>
        /// <returns>The value or null.</returns>
        public static object GetValidExtendedParameter(string key, Dictionary<string, object> extendedParameters)
        {
            object value;
            return extendedParameters != null && extendedParameters.TryGetValue(key, out value) ? value : null;
        }

        /// <summary>Gets the value of a parameter as a type, or its default when it was not passed or is of another type.</summary>
        /// <typeparam name="T">The type of the value.</typeparam>
        /// <param name="key">The parameter name.</param>
        /// <param name="extendedParameters">The extended parameters.</param>
        /// <returns>The value or the default.</returns>
        public static T GetValidExtendedParameter<T>(string key, Dictionary<string, object> extendedParameters)
        {
            return GetValidExtendedParameter(key, extendedParameters) is T value ? value : default(T);
        }

        /// <summary>Enumerates the parameters passed.</summary>
        /// <param name="extendedParameters">The extended parameters.</param>
        /// <returns>The parameters; none when null.</returns>
        public static IEnumerable<KeyValuePair<string, object>> EnumerateExtendedParameters(Dictionary<string, object> extendedParameters)
        {
            return extendedParameters ?? Enumerable.Empty<KeyValuePair<string, object>>();
        }
    }
}
