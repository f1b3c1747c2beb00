using System;
using System.Text;
using System.Text.RegularExpressions;

namespace Torritix.RALTARIO
{
    /// <summary>
    /// String helpers of the client log's pattern (<see cref="App"/>): the client log is shown to the user, so its
    /// entries carry no control characters and no user names.
    /// </summary>
    public static class LogStringExtensions
    {
        /// <summary>
        /// The text that replaces a user name in the log.
        /// </summary>
        private const string USER_NAME_MASK = "<user>";

        /// <summary>
        /// Removes the control characters (other than line breaks and tabs) from a text.
        /// </summary>
        /// <param name="value">The text, or null.</param>
        /// <returns>The text without control characters; empty for null.</returns>
        public static string SanitizeString(this string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            var result = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                if (!char.IsControl(c) || c == '\r' || c == '\n' || c == '\t')
                {
                    result.Append(c);
                }
            }
            return result.ToString();
        }

        /// <summary>
        /// Replaces the user names in a text with a mask, ignoring case.
        /// </summary>
        /// <param name="value">The text, or null.</param>
        /// <param name="userNames">The user names to hide, or null.</param>
        /// <returns>The text with each user name masked.</returns>
        public static string ObfuscateUserName(this string value, string[] userNames)
        {
            if (string.IsNullOrEmpty(value) || userNames == null)
            {
                return value;
            }

            foreach (string userName in userNames)
            {
                if (!string.IsNullOrWhiteSpace(userName))
                {
                    value = Regex.Replace(value, Regex.Escape(userName), USER_NAME_MASK, RegexOptions.IgnoreCase);
                }
            }
            return value;
        }

        /// <summary>
        /// Gives a line break to put before a text that is not empty.
        /// </summary>
        /// <param name="value">The text, or null.</param>
        /// <returns>A line break if the text is not null or empty; otherwise an empty string.</returns>
        public static string InsertNewlineIfStringNotNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value) ? string.Empty : Environment.NewLine;
        }
    }
}
