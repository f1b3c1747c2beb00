using System;
using System.Collections.Concurrent;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using Torritix.Obviria.Logger;

namespace Torritix.Obviria.FrameworkCore.Utility
{
    /// <summary>
    /// Secures the service's folders: only the service account and administrators may change them; users may at most
    /// read them. On Windows through NTFS ACLs, elsewhere through Unix permission bits.
    /// </summary>
    public static class SecureFileUtility
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(SecureFileUtility));

        /// <summary>
        /// Decides between NTFS ACLs and Unix permission bits for every call in this class;
        /// PlatformID.Win32NT covers every NT-based Windows.
        /// </summary>
        private static readonly bool _IsWindows = Environment.OSVersion.Platform == PlatformID.Win32NT;

        // The results of the last SecureDirectoryTree of each root path, reported once a log file is set up.
        private static readonly ConcurrentDictionary<string, SecureResult> _Results =
            new ConcurrentDictionary<string, SecureResult>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// One instance per SecureDirectoryTree call. The walk fills it and
        /// ReportSecureDirectoryTreeResults reads it later.
        /// </summary>
        private sealed class SecureResult
        {
            public int SecuredDirectories;
            public int SecuredFiles;
            public int Failures;
            public string LastError;
        }

        /// <summary>
        /// Creates the folder if needed and secures it and everything below it: full control for the service account
        /// (SYSTEM) and administrators, with inheritance; with <paramref name="includeShow"/> users may also list and
        /// read it, otherwise they get no access.
        /// </summary>
        /// <param name="directory">The root of the tree.</param>
        /// <param name="includeShow">Let users list and read the tree.</param>
        /// <param name="includeFiles">Also secure the files of the tree (not only its folders).</param>
        /// <returns>True when every folder (and file) was secured.</returns>
        public static bool SecureDirectoryTree(DirectoryInfo directory, bool includeShow, bool includeFiles = true)
        {
            // The result is stored before the folder is created, so a failed creation is still
            // reported. A new call for the same root replaces the earlier result, and keys ignore
            // case.
            SecureResult result = new SecureResult();
            _Results[directory.FullName] = result;

            try
            {
                // Does nothing when the folder already exists; only a failure here stops the call.
                directory.Create();
            }
            catch (Exception exception)
            {
                result.Failures++;
                result.LastError = exception.Message;
                return false;
            }

            // Failures are counted rather than thrown, so one failing entry does not stop the rest
            // of the tree. Errors while listing a folder are not caught in the walk and leave this
            // method as exceptions.
            SecureTree(directory, includeShow, includeFiles, result);
            return result.Failures == 0;
        }

        /// <summary>
        /// Gives the folder explicit (not inherited from <paramref name="rootPath"/>) security: full control for the
        /// service account and administrators, read and execute for users, so that client programs can run from it.
        /// </summary>
        /// <param name="path">The folder (created if needed).</param>
        /// <param name="rootPath">The secured root above it, whose rules are not inherited.</param>
        /// <returns>True on success.</returns>
        public static bool SetExplicitSecurity(string path, string rootPath)
        {
            try
            {
                DirectoryInfo directory = Directory.CreateDirectory(path);
                if (_IsWindows)
                {
                    // Protected rules, so nothing flows down from rootPath; only the rules built
                    // here apply.
                    directory.SetAccessControl(CreateDirectorySecurity(includeShow: true));
                }
                else
                {
                    // 0x1ED is octal 755 (decimal 493): the owner has full access, group and
                    // others read and enter.
                    Chmod(directory.FullName, 0x1ED); // rwxr-xr-x
                }

                _Logger.Debug($"Explicit security set on '{path}' (root '{rootPath}')");
                return true;
            }
            catch (Exception exception)
            {
                _Logger.Error($"Unable to set explicit security on '{path}'", exception);
                return false;
            }
        }

        /// <summary>Logs the results of the last <see cref="SecureDirectoryTree"/> of the path.</summary>
        /// <param name="logger">The log to write to.</param>
        /// <param name="path">The root path given to <see cref="SecureDirectoryTree"/>.</param>
        public static void ReportSecureDirectoryTreeResults(ILog logger, string path)
        {
            // Looked up by full path, like the key written in SecureDirectoryTree, so a relative
            // path or other casing finds the same entry.
            if (!_Results.TryGetValue(new DirectoryInfo(path).FullName, out SecureResult result))
            {
                logger.Warn($"Directory tree '{path}' has not been secured");
                return;
            }

            string text = $"Secured directory tree '{path}': {result.SecuredDirectories} folders, {result.SecuredFiles} files, {result.Failures} failures";
            if (result.Failures == 0)
            {
                logger.Info(text);
            }
            else
            {
                logger.Error(text + "; last error: " + result.LastError);
            }
        }

        #region Private methods

        /// <summary>
        /// The folder is secured before its files and subfolders, so the files that take inherited
        /// rules get the folder's new rules. Recursion depth equals tree depth.
        /// </summary>
        private static void SecureTree(DirectoryInfo directory, bool includeShow, bool includeFiles, SecureResult result)
        {
            Secure(directory.FullName, isDirectory: true, includeShow, result);

            if (includeFiles)
            {
                foreach (FileInfo file in directory.EnumerateFiles())
                {
                    Secure(file.FullName, isDirectory: false, includeShow, result);
                }
            }

            foreach (DirectoryInfo subdirectory in directory.EnumerateDirectories())
            {
                SecureTree(subdirectory, includeShow, includeFiles, result);
            }
        }

        private static void Secure(string path, bool isDirectory, bool includeShow, SecureResult result)
        {
            try
            {
                if (_IsWindows)
                {
                    if (isDirectory)
                    {
                        Directory.SetAccessControl(path, CreateDirectorySecurity(includeShow));
                    }
                    else
                    {
                        // Files inherit the folder's rules.
                        FileSecurity fileSecurity = new FileSecurity();
                        // Not protected and with no explicit rules, so the file keeps only what it
                        // inherits from its folder.
                        fileSecurity.SetAccessRuleProtection(false, false);
                        File.SetAccessControl(path, fileSecurity);
                    }
                }
                else
                {
                    // In octal: folders 755 or 700, files 644 or 600. Files get no execute bit.
                    int mode = isDirectory
                        ? (includeShow ? 0x1ED : 0x1C0)   // rwxr-xr-x : rwx------
                        : (includeShow ? 0x1A4 : 0x180);  // rw-r--r-- : rw-------
                    Chmod(path, mode);
                }

                if (isDirectory)
                {
                    // Counted only after the change succeeded.
                    result.SecuredDirectories++;
                }
                else
                {
                    result.SecuredFiles++;
                }
            }
            catch (Exception exception)
            {
                result.Failures++;
                // Only the last error is kept; earlier ones count only in Failures.
                result.LastError = $"'{path}': {exception.Message}";
            }
        }

        private static DirectorySecurity CreateDirectorySecurity(bool includeShow)
        {
            // Subfolders and files both inherit these rules. PropagationFlags.None carries them to
            // every level below, not just direct children.
            const InheritanceFlags inherit = InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit;

            DirectorySecurity security = new DirectorySecurity();
            // Protects the folder from inheritance and drops inherited rules (false), so rules
            // granted higher up no longer reach this tree.
            security.SetAccessRuleProtection(true, false);
            security.AddAccessRule(new FileSystemAccessRule(
                new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null), FileSystemRights.FullControl, inherit,
                PropagationFlags.None, AccessControlType.Allow));
            security.AddAccessRule(new FileSystemAccessRule(
                new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null), FileSystemRights.FullControl, inherit,
                PropagationFlags.None, AccessControlType.Allow));
            if (includeShow)
            {
                security.AddAccessRule(new FileSystemAccessRule(
                    new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null), FileSystemRights.ReadAndExecute, inherit,
                    PropagationFlags.None, AccessControlType.Allow));
            }

            return security;
        }

        [DllImport("libc", EntryPoint = "chmod", SetLastError = true)]
        private static extern int NativeChmod(string path, uint mode);

        private static void Chmod(string path, int mode)
        {
            // chmod returns 0 on success and -1 with errno set. SetLastError lets
            // GetLastWin32Error return that errno.
            if (NativeChmod(path, (uint)mode) != 0)
            {
                throw new IOException($"chmod failed with error {Marshal.GetLastWin32Error()}");
            }
        }

        #endregion Private methods
    }
}
