namespace Torritix.RALTARIO.CLI
{
    /// <summary>
    /// The constants of raltario-cli.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// The message for a command that needs the update service while it is not running.
        /// </summary>
        public const string MSG_SERVICE_STOPPED_ERROR = "The Torritix Client Management Service is not running. Please start the service and try again.";

        /// <summary>
        /// The name of the update service.
        /// </summary>
        public const string SERVICE_NAME = "TorritixClientManagementService";

        /// <summary>
        /// The file that /configure -exportSettings writes into its folder.
        /// </summary>
        public const string SETTINGS_FILE_NAME = "Settings.xml";

        /// <summary>
        /// The file that /generateEncryptedPassword -outputPath writes into its folder.
        /// </summary>
        public const string ENCRYPTED_PASSWORD_FILE_NAME = "EncryptedPasswordFile.txt";

        /// <summary>
        /// The file that /scan -report writes into its folder.
        /// </summary>
        public const string SCAN_REPORT_FILE_NAME = "ApplicableUpdates.xml";
    }
}
