namespace Torritix.RALTARIO.CLI
{
    /// <summary>
    /// The exit codes of raltario-cli. The first values are those of the GUI (Normal, RebootRequired, FatalError,
    /// Error, InvalidSystem); the others name the outcome of a command. All fit in the 0-255 exit status of Unix.
    /// </summary>
    public enum ReturnCodes
    {
        /// <summary>The command completed.</summary>
        Normal = 0,

        /// <summary>The command completed and a reboot is required to finish it.</summary>
        RebootRequired = 1,

        /// <summary>An unknown application error occurred.</summary>
        FatalError = 2,

        /// <summary>The command failed.</summary>
        Error = 3,

        /// <summary>The system is not supported.</summary>
        InvalidSystem = 4,

        /// <summary>A previous operation requires a reboot first.</summary>
        RebootPendingError = 5,

        /// <summary>The command line holds an unknown command or option, a bad value or options that cannot be combined.</summary>
        InvalidArguments = 100,

        /// <summary>The scan found no applicable update.</summary>
        ScanNoAvailableUpdatesError = 110,

        /// <summary>The scan could not determine the applicable updates.</summary>
        ScanUnableToDetermineUpdatesError = 111,

        /// <summary>The scan was canceled.</summary>
        ScanCancelledError = 112,

        /// <summary>A file could not be downloaded during the scan.</summary>
        ScanDownloadError = 113,

        /// <summary>The scan report could not be written.</summary>
        ScanReportError = 114,

        /// <summary>The results of the apply updates operation could not be retrieved.</summary>
        ApplyUpdatesRetrieveInstallationResultsError = 120,

        /// <summary>The apply updates operation was canceled.</summary>
        ApplyUpdatesCancelledError = 121,

        /// <summary>A file could not be downloaded during the apply updates operation.</summary>
        ApplyDownloadError = 122,

        /// <summary>The settings could not be exported.</summary>
        ExportSettingsError = 130,

        /// <summary>The settings could not be imported.</summary>
        ImportSettingsError = 131,

        /// <summary>The settings could not be changed.</summary>
        ConfigureSettingsError = 132,

        /// <summary>The results of the driver install operation could not be retrieved.</summary>
        DriverInstallRetrieveInstallationResultsError = 140,

        /// <summary>No driver of the driver library was installed.</summary>
        DriverInstallFailInstallationError = 141,

        /// <summary>The driver library (CAB) is not valid.</summary>
        DriverInstallDriverCabPathValidationError = 142,

        /// <summary>The driver install operation was canceled.</summary>
        DriverInstallCancelledError = 143,

        /// <summary>A file could not be downloaded during the driver install operation.</summary>
        DriverInstallDownloadError = 144,

        /// <summary>The password could not be encrypted or its file not written.</summary>
        EncryptPasswordError = 150,

        /// <summary>The encrypted password does not match the encryption key.</summary>
        EncryptedPasswordMismatchError = 151,

        /// <summary>The update service is not running.</summary>
        ServiceIsStopped = 160,

        /// <summary>The update service is busy with another operation.</summary>
        ServiceIsBusy = 161,
    }
}
