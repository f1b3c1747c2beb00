using System;
using System.IO;
using Torritix.Obviria.Logger;
using Torritix.Obviria.Update.Custom;

namespace Torritix.Obviria.Update.Plugin
{
    /// <summary>
    /// Checks the files that a plugin asks the service to download.
    /// </summary>
    internal static class RequestItemInfoEx
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(RequestItemInfoEx));

        /// <summary>
        /// Determines whether a requested file may be downloaded: an absolute http, https, ftp or file URI, stored in
        /// the plugin's download folder.
        /// </summary>
        /// <param name="item">The requested file.</param>
        /// <param name="pluginContext">The plugin's context (its download folder).</param>
        /// <returns>true if the request is valid.</returns>
        public static bool IsValid(RequestItemInfo item, UpdatePluginContext pluginContext)
        {
            if (item?.RequestUri == null || !item.RequestUri.IsAbsoluteUri || string.IsNullOrWhiteSpace(item.FilePathName))
            {
                _Logger.Warn("A plugin requested a file without an absolute URI or a target path");
                return false;
            }

            string scheme = item.RequestUri.Scheme;
            if (scheme != Uri.UriSchemeHttp && scheme != Uri.UriSchemeHttps && scheme != Uri.UriSchemeFtp && scheme != Uri.UriSchemeFile)
            {
                _Logger.Warn($"A plugin requested [{item.RequestUri}], whose scheme is not supported");
                return false;
            }

            string folder = pluginContext?.DownloadPath;
            if (string.IsNullOrWhiteSpace(folder))
            {
                return true;
            }

            string fullFolder = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            bool isInFolder = Path.GetFullPath(Path.Combine(folder, item.FilePathName)).StartsWith(fullFolder, StringComparison.OrdinalIgnoreCase);
            if (!isInFolder)
            {
                _Logger.Warn($"A plugin requested the target [{item.FilePathName}] outside its download folder [{folder}]");
            }

            return isInFolder;
        }

        /// <summary>
        /// Tells how a requested file was handled: downloaded only when the download succeeded and the file is there.
        /// </summary>
        /// <param name="item">The requested file.</param>
        /// <param name="pluginContext">The plugin's context.</param>
        /// <param name="responseState">The outcome of the download.</param>
        /// <returns>The response for the plugin.</returns>
        public static ResponseItemInfo ToResponseItemInfoWithValidation(RequestItemInfo item, UpdatePluginContext pluginContext, ResponseState responseState)
        {
            var state = responseState == ResponseState.Success && IsValid(item, pluginContext) && File.Exists(item.FilePathName)
                ? ResponseState.Success
                : ResponseState.Cancel;
            return new ResponseItemInfo(item?.RequestUri, item?.FilePathName, state);
        }
    }
}
