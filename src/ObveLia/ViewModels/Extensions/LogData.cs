using System;
using System.Collections.Generic;

namespace Torritix.RALTARIO.ViewModels.Extensions
{
    /// <summary>
    /// List of data types used in the RALTARIO update history logging
    /// </summary>
    public static class LogDataType
    {
        /// <summary>
        /// Install data type
        /// </summary>
        public const string Install = "Install";

        /// <summary>
        /// Download data type
        /// </summary>
        public const string Download = "Download";

        /// <summary>
        /// Log data type
        /// </summary>
        public const string Log = "Log";

        /// <summary>
        /// Error data type
        /// </summary>
        public const string Error = "Error";

        /// <summary>
        /// Hidden data type -- should not be displayed
        /// </summary>
        public const string Hidden = "Hidden";
    }

    /// <summary>
    /// List of XML fields used in the RALTARIO update history logging
    /// </summary>
    public static class LogDataXmlFields
    {
        /// <summary>
        /// Log type XML field
        /// </summary>
        public const string Type = "Type";

        /// <summary>
        /// Reboot requirement XML field
        /// </summary>
        public const string Reboot = "Reboot";

        /// <summary>
        /// Release ID XML field
        /// </summary>
        public const string ReleaseID = "ReleaseID";

        /// <summary>
        /// Description XML field
        /// </summary>
        public const string Description = "Description";

        /// <summary>
        /// Vendor version XML field
        /// </summary>
        public const string Version = "VendorVersion";

        /// <summary>
        /// Criticality XML field
        /// </summary>
        public const string Criticality = "Criticality";

        /// <summary>
        /// Date of log entry, only in History XML field
        /// </summary>
        public const string Date = "Date";

        /// <summary>
        /// Type of update
        /// </summary>
        public const string UpdateType = "UpdateType";

        /// <summary>
        /// Category of update
        /// </summary>
        public const string Category = "Category";

        /// <summary>
        /// Status of the update
        /// </summary>
        public const string Status = "Status";

        /// <summary>
        /// Supplemental data relating to the log entry
        /// </summary>
        public const string Data = "Data";

        /// <summary>
        /// Exit code of the update / utility
        /// </summary>
        public const string ExitCode = "ExitCode";

        /// <summary>
        /// Name of the update
        /// </summary>
        public const string Name = "Name";

        /// <summary>
        /// Error description of the update
        /// </summary>
        public const string Error = "Error";

        /// <summary>
        /// Type of download framework used for the download
        /// </summary>
        public const string Framework = "Framework";

        /// <summary>
        /// Size of the update
        /// </summary>
        public const string Size = "Size";

        /// <summary>
        /// Update client error code returned
        /// </summary>
        public const string ErrorCode = "ErrorCode";

        /// <summary>
        /// Details about the processes that are currently using files required by the DUP
        /// </summary>
        public const string Process = "Process";
    }
}
