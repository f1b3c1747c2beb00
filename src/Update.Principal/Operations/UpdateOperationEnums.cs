using System;

namespace Torritix.Obviria.Update.Operations
{

    #region Enums
    /// <summary>
    /// Describes the file errors encountered during the update operation.
    /// </summary>
    /// <remarks>Since the update operation downloads multiple files, this enum is declared with flags so
    /// that multiple file errors can be encoded into one value.
    /// </remarks>
    [Flags]
    internal enum UpdateOperationFileErrors
    {
        /// <summary>
        /// All files were downloaded with no errors.
        /// </summary>
        NoError = 0,
        /// <summary>
        /// Download error occurred.
        /// </summary>
        DownloadError = 1,
        /// <summary>
        /// File size error occurred.
        /// </summary>
        FileSizeError = 2,
        /// <summary>
        /// Hash error occurred.
        /// </summary>
        HashError = 8,
        /// <summary>
        /// Signature error occurred.
        /// </summary>
        SignatureError = 4,
    }
    #endregion

    #region Type definitions

    /// <summary>
    /// This defines the type of operation that is being used for the update.
    /// </summary>
    internal enum UpdateOperationType
    {
        /// <summary>
        /// This operation type is used a regular PDK update.
        /// </summary>
        GetPdkUpdates = 1,
        /// <summary>
        /// This operation type is used a regular PDK update but
        /// ignore any custom list tags that may be in the loader.  This can be used as a fallback if something 
        /// is wrong in the custom lists.
        /// </summary>
        GetPdkUpdatesIgnoreCustomLists = 2,
    }
    #endregion

}
