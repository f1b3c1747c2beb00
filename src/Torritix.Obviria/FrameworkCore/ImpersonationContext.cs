using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace Torritix.Obviria.FrameworkCore
{
    /// <summary>
    /// Runs the current thread as the user who owns a process (e.g. the logged-on user's explorer), so that the
    /// service can read that user's settings such as the system proxy. Dispose ends the impersonation.
    /// </summary>
    public sealed class ImpersonationContext : IDisposable
    {
        private const uint TokenQuery = 0x0008;
        private const uint TokenDuplicate = 0x0002;
        private const int SecurityImpersonation = 2;

        private IntPtr _token;
        private WindowsImpersonationContext _context;

        private ImpersonationContext(IntPtr token)
        {
            _token = token;
        }

        /// <summary>
        /// Takes an impersonation token of the user who owns <paramref name="process"/>.
        /// </summary>
        /// <param name="process">The process whose user is impersonated.</param>
        /// <returns>The context; call <see cref="Impersonate"/> to start.</returns>
        public static ImpersonationContext From(Process process)
        {
            IntPtr processToken;
            if (!OpenProcessToken(process.Handle, TokenQuery | TokenDuplicate, out processToken))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            try
            {
                IntPtr token;
                if (!DuplicateToken(processToken, SecurityImpersonation, out token))
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }

                return new ImpersonationContext(token);
            }
            finally
            {
                CloseHandle(processToken);
            }
        }

        /// <summary>
        /// Starts running the current thread as the process's user.
        /// </summary>
        /// <returns>This context; disposing it returns the thread to its own identity.</returns>
        public ImpersonationContext Impersonate()
        {
            _context = WindowsIdentity.Impersonate(_token);
            return this;
        }

        /// <summary>
        /// Ends the impersonation and releases the token.
        /// </summary>
        public void Dispose()
        {
            _context?.Undo();
            _context = null;
            if (_token != IntPtr.Zero)
            {
                CloseHandle(_token);
                _token = IntPtr.Zero;
            }
        }

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool OpenProcessToken(IntPtr processHandle, uint desiredAccess, out IntPtr tokenHandle);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool DuplicateToken(IntPtr existingTokenHandle, int impersonationLevel, out IntPtr duplicateTokenHandle);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);
    }
}
