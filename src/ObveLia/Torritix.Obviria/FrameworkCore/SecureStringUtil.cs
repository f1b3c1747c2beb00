using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Torritix.Obviria.FrameworkCore
{
    /// <summary>
    /// Conversions of <see cref="SecureString"/>.
    /// </summary>
    public static class SecureStringUtil
    {
        /// <summary>
        /// Gets the plain text of a secure string (e.g. to show a password the user asked to see).
        /// </summary>
        /// <param name="secureString">The secure string, or null.</param>
        /// <returns>The text; empty for null.</returns>
        public static string ConvertSecureStringToString(SecureString secureString)
        {
            if (secureString == null || secureString.Length == 0)
            {
                return string.Empty;
            }

            IntPtr text = IntPtr.Zero;
            try
            {
                text = Marshal.SecureStringToGlobalAllocUnicode(secureString);
                return Marshal.PtrToStringUni(text);
            }
            finally
            {
                if (text != IntPtr.Zero)
                {
                    Marshal.ZeroFreeGlobalAllocUnicode(text);
                }
            }
        }
    }
}
