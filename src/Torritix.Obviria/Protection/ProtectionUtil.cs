using System;
using System.Security.Cryptography;
using System.Text;

namespace Torritix.Obviria.Protection
{
    /// <summary>
    /// Reads secrets that the settings keep protected: Base64 text of the UTF-8 secret protected with the data
    /// protection API for the local machine, as <c>Settings.EncyptSecureString</c> writes them, so that the
    /// service can read what the user's programs stored.
    /// </summary>
    public static class ProtectionUtil
    {
        /// <summary>
        /// Returns the secret that <paramref name="encrypted"/> protects.
        /// </summary>
        /// <param name="encrypted">The protected secret as Base64 text; null or empty stands for no secret.</param>
        /// <returns>The secret, or <paramref name="encrypted"/> itself when it is null or empty.</returns>
        public static string Unprotect(string encrypted)
        {
            // Null and empty pass through unchanged; no decoding is attempted.
            if (string.IsNullOrEmpty(encrypted))
            {
                return encrypted;
            }

            // Reverses the writer's steps: Base64, then machine-scope unprotect, then UTF-8.
            // Machine scope lets any account on the same machine read it, but not another machine.
            // Bad Base64 throws FormatException, and data that won't unprotect throws
            // CryptographicException.
            return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(encrypted), null, DataProtectionScope.LocalMachine));
        }
    }
}
