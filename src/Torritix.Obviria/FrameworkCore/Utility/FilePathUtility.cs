using System;
using System.IO;
using System.Linq;

namespace Torritix.Obviria.FrameworkCore.Utility
{
    /// <summary>
    /// The folders and files of the update service. They lie under the machine's common application data folder
    /// (%ProgramData% on Windows), which the environment variable <see cref="DATA_PATH_VARIABLE"/> can point
    /// elsewhere (tests and Mono runs use a temporary folder). Each property is worked out on every call.
    /// </summary>
    public static class FilePathUtility
    {
        /// <summary>
        /// The environment variable that replaces the common application data folder.
        /// </summary>
        public const string DATA_PATH_VARIABLE = "TORRITIX_DATA_PATH";

        /// <summary>
        /// Gets the root of the vendor's data: %ProgramData%\Torritix.
        /// </summary>
        public static string RootPath
        {
            get
            {
                // The variable is read on every call, so changing it takes effect at once. A blank
                // value counts as unset.
                var dataPath = Environment.GetEnvironmentVariable(DATA_PATH_VARIABLE);
                if (string.IsNullOrWhiteSpace(dataPath))
                {
                    dataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                }
                return Path.Combine(dataPath, "Torritix");
            }
        }

        /// <summary>
        /// Gets the service's data folder: %ProgramData%\Torritix\UpdateService.
        /// </summary>
        public static string UpdateServiceFullPath => Path.Combine(RootPath, "UpdateService");

        /// <summary>
        /// Gets the folder of the client applications' data: %ProgramData%\Torritix\UpdateService\Clients.
        /// </summary>
        public static string ClientsPath => Path.Combine(UpdateServiceFullPath, "Clients");

        /// <summary>
        /// Gets the service's working folder for downloads and extracted files: %ProgramData%\Torritix\UpdateService\Temp.
        /// </summary>
        public static string TempPath => Path.Combine(UpdateServiceFullPath, "Temp");

        /// <summary>
        /// Gets the activity log: %ProgramData%\Torritix\UpdateService\Log\Activity.log.
        /// </summary>
        public static string ActivityLogPathName => Path.Combine(UpdateServiceFullPath, "Log", "Activity.log");

        /// <summary>
        /// The result of a path validation.
        /// </summary>
        public enum PathValidationResult
        {
            /// <summary>The path is valid.</summary>
            Success,

            /// <summary>The path is empty or not a valid path or URI.</summary>
            InvalidPath,

            /// <summary>The file's extension is not one of the supported extensions.</summary>
            InvalidExtension,

            /// <summary>The file does not exist.</summary>
            FileNotFound,

            /// <summary>The directory does not exist.</summary>
            DirectoryNotFound,

            /// <summary>The directory exists but cannot be read.</summary>
            AccessDenied,
        }

        /// <summary>
        /// Validates the location of a file: a local or UNC path, a <c>file:</c> URI, or an http, https or ftp URI.
        /// </summary>
        /// <param name="path">The location.</param>
        /// <param name="embeddedPath">The full local path, or the absolute URI of a remote file.</param>
        /// <param name="isRemote">true if the location is a remote URI that has to be downloaded.</param>
        /// <param name="isNetworkPath">true if the location is a UNC path.</param>
        /// <param name="isFileCheck">Whether a local file must exist.</param>
        /// <param name="supportedExtension">The allowed extensions (with the dot); null or empty for any.</param>
        /// <param name="exceptionReporter">Called with the exception that made the path invalid; may be null.</param>
        /// <returns>The result of the validation.</returns>
        public static PathValidationResult ValidateFilePath(string path, out string embeddedPath, out bool isRemote,
            out bool isNetworkPath, bool isFileCheck, string[] supportedExtension, Action<Exception> exceptionReporter)
        {
            // The outs are set up front so every return, including the early ones, leaves them
            // defined.
            embeddedPath = null;
            isRemote = false;
            isNetworkPath = false;
            if (string.IsNullOrWhiteSpace(path))
            {
                return PathValidationResult.InvalidPath;
            }

            try
            {
                // A one-letter scheme is treated as a drive letter and goes down the local-path
                // branch, as does a file: URI.
                if (Uri.TryCreate(path.Trim(), UriKind.Absolute, out var uri) && uri.Scheme != Uri.UriSchemeFile && uri.Scheme.Length > 1)
                {
                    // Any other scheme is InvalidPath without an exception being reported.
                    if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps && uri.Scheme != Uri.UriSchemeFtp)
                    {
                        return PathValidationResult.InvalidPath;
                    }
                    isRemote = true;
                    embeddedPath = uri.AbsoluteUri;
                    return HasSupportedExtension(uri.AbsolutePath, supportedExtension) ? PathValidationResult.Success : PathValidationResult.InvalidExtension;
                }

                // LocalPath turns a file: URI into a file-system path, undoing its escaping.
                var localPath = uri != null && uri.IsFile ? uri.LocalPath : path.Trim();
                // A relative path is resolved against the current working directory, so the result
                // depends on it.
                embeddedPath = Path.GetFullPath(localPath);
                // Either form marks a network path: a resolved path starting with two backslashes,
                // or a UNC file: URI.
                isNetworkPath = embeddedPath.StartsWith(@"\\", StringComparison.Ordinal) || (uri != null && uri.IsUnc);
                if (!HasSupportedExtension(embeddedPath, supportedExtension))
                {
                    return PathValidationResult.InvalidExtension;
                }
                // The extension is checked first, so a missing file with the wrong extension
                // reports InvalidExtension.
                if (isFileCheck && !File.Exists(embeddedPath))
                {
                    return PathValidationResult.FileNotFound;
                }
                return PathValidationResult.Success;
            }
            catch (Exception exception) when (exception is ArgumentException || exception is NotSupportedException
                || exception is PathTooLongException || exception is UriFormatException || exception is System.Security.SecurityException)
            {
                exceptionReporter?.Invoke(exception);
                return PathValidationResult.InvalidPath;
            }
        }

        /// <summary>
        /// Validates the location of a file as <see cref="ValidateFilePath(string, out string, out bool, out bool, bool, string[], Action{Exception})"/>
        /// does, for a settings dialog.
        /// </summary>
        /// <param name="path">The location.</param>
        /// <param name="errorDetails">What is wrong with the location; empty when it is valid.</param>
        /// <param name="isFileCheck">Whether a local file must exist.</param>
        /// <param name="validExtensions">The allowed extensions (with the dot); null or empty for any.</param>
        /// <returns>The result of the validation.</returns>
        public static PathValidationResult ValidateFilePath(string path, out string errorDetails, bool isFileCheck = false, string[] validExtensions = null)
        {
            string reported = null;
            var result = ValidateFilePath(path, out _, out _, out _, isFileCheck, validExtensions, exception => reported = exception.Message);
            // When no exception was reported, the enum name is the detail, e.g.
            // "InvalidExtension".
            errorDetails = result == PathValidationResult.Success ? string.Empty : reported ?? result.ToString();
            return result;
        }

        /// <summary>
        /// Validates the path of a local or UNC directory.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="fullPath">The full path; it equals <paramref name="path"/> when that was already fully qualified.</param>
        /// <param name="directoryMustExist">Whether the directory must exist.</param>
        /// <param name="exceptionReporter">Called with the exception that made the path invalid; may be null.</param>
        /// <param name="checkAccess">Whether an existing directory must be readable.</param>
        /// <returns>The result of the validation.</returns>
        public static PathValidationResult ValidateDirectoryPath(string path, out string fullPath, bool directoryMustExist = false,
            Action<Exception> exceptionReporter = null, bool checkAccess = false)
        {
            fullPath = null;
            if (string.IsNullOrWhiteSpace(path))
            {
                return PathValidationResult.InvalidPath;
            }

            try
            {
                // fullPath is set before the checks, so it is available even for
                // DirectoryNotFound.
                fullPath = Path.GetFullPath(path);
                var exists = Directory.Exists(fullPath);
                if (directoryMustExist && !exists)
                {
                    return PathValidationResult.DirectoryNotFound;
                }
                if (checkAccess && exists)
                {
                    // The listing is discarded. It runs only to raise UnauthorizedAccessException
                    // for an unreadable directory, and on a large directory it may be slow.
                    Directory.GetFileSystemEntries(fullPath);
                }
                return PathValidationResult.Success;
            }
            catch (UnauthorizedAccessException exception)
            {
                exceptionReporter?.Invoke(exception);
                return PathValidationResult.AccessDenied;
            }
            catch (Exception exception) when (exception is ArgumentException || exception is NotSupportedException
                || exception is PathTooLongException || exception is IOException || exception is System.Security.SecurityException)
            {
                exceptionReporter?.Invoke(exception);
                return PathValidationResult.InvalidPath;
            }
        }

        /// <summary>
        /// Checks that a file exists.
        /// </summary>
        /// <param name="path">The file path.</param>
        /// <param name="exceptionReporter">Called with the exception that made the path invalid; may be null.</param>
        /// <returns>true if the file exists.</returns>
        public static bool CheckFileExists(string path, Action<Exception> exceptionReporter)
        {
            try
            {
                // Null or blank returns false without calling the reporter. Exists is also false
                // for a directory.
                return !string.IsNullOrWhiteSpace(path) && new FileInfo(path).Exists;
            }
            catch (Exception exception) when (exception is ArgumentException || exception is NotSupportedException
                || exception is PathTooLongException || exception is UnauthorizedAccessException || exception is System.Security.SecurityException)
            {
                exceptionReporter?.Invoke(exception);
                return false;
            }
        }

        private static bool HasSupportedExtension(string path, string[] supportedExtension)
        {
            // Matching ignores case and includes the dot: "a.ZIP" matches ".zip", and "x.tar.gz"
            // yields only ".gz". A file with no extension matches only if "" is listed.
            return supportedExtension == null || supportedExtension.Length == 0
                || supportedExtension.Contains(Path.GetExtension(path), StringComparer.OrdinalIgnoreCase);
        }
    }
}
