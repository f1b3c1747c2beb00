namespace Torritix.GUI.Core.Constants
{
    /// <summary>
    /// Enumeration that describes the state of the GUI update process
    /// </summary>
    public enum GUIUpdateProcessState
    {
        /// <summary>
        /// Initialization is empty.(Called when Constructor is loaded by C#).
        /// </summary>
        Empty,

        /// <summary>
        /// Pre-scan
        /// </summary>
        Welcome,

        /// <summary>
        /// Maintenance state - Upgrades are available
        /// </summary>
        Maintenance_Check_AvailableUpdates,

        /// <summary>
        /// Maintenance state - DUP is installing.
        /// </summary>
        Maintenance_Update_Installing,

        /// <summary>
        /// Maintenance state - DUP download complete.
        /// </summary>
        Maintenance_Update_DownloadsReady,

        /// <summary>
        /// Maintenance state - Downloading
        /// </summary>
        Maintenance_Update_Downloading,

        /// <summary>
        /// Downloads are in Full Fail
        /// </summary>
        Maintenance_Update_Downloads_TotalFail,

        /// <summary>
        /// Maintenance state - Checking for updates completed, no updates are available for this system
        /// </summary>
        Maintenance_Check_NoAvailableUpdates,

        /// <summary>
        /// Maintenance state - Checking for updates complete, however, cached result shows that all upgrades are hidden.
        /// </summary>
        Maintenance_Check_AllUpdatesHidden,

        /// <summary>
        /// State maintained by the UI to denote that the last update that ran forced a system restart.
        /// </summary>
        Last_Update_Requires_Restart,

        /// <summary>
        /// Maintenance state - Done, but reboot required.
        /// </summary>
        Maintenance_Update_CompleteWithRestart,

        /// <summary>
        /// Blocking On Another Operation In Progress
        /// </summary>
        Blocking_On_Another_Operation_In_Progress,

        /// <summary>
        /// Blocking on another ADR operation in progress
        /// </summary>
        Blocking_On_ADR_Operation_In_Progress,

        /// <summary>
        /// Blocking Finished
        /// </summary>
        Blocking_Finished,

        /// <summary>
        /// Scan error
        /// </summary>
        Maintenance_Check_Error,

        /// <summary>
        /// Scan error - Model Not Supported
        /// </summary>
        Maintenance_Check_ModelNotSupported,

        /// <summary>
        /// DUP Download Fail Precursor
        /// </summary>
        Maintenance_Update_Downloads_PartialFail,

        /// <summary>
        /// UI has had a chance to flash the download completion toast, and this is just a marker state that we're potentially about to move on
        /// to more downloading or installing.
        /// </summary>
        Maintenance_Update_Complete,

        /// <summary>
        /// DUP execution error
        /// </summary>
        Maintenance_Update_Error,

        /// <summary>
        /// Restore driver library download
        /// </summary>
        Restore_Downloading,

        /// <summary>
        /// Driver Restore - Determine driver cab file
        /// </summary>
        Restore_DetermineCabFile,

        /// <summary>
        /// Driver Restore - Determine driver cab file total fail
        /// </summary>
        Restore_Downloading_Fail,

        /// <summary>
        /// Restore driver library verify
        /// </summary>
        Restore_Verify,

        /// <summary>
        /// Restore driver library extract
        /// </summary>
        Restore_Extracting,

        /// <summary>
        /// Restore driver installing
        /// </summary>
        Restore_Installing,

        /// <summary>
        /// Restore driver complete with restart
        /// </summary>
        Restore_CompleteWithRestart,

        /// <summary>
        /// Restore driver complete
        /// </summary>
        Restore_Complete,

        /// <summary>
        /// Restore driver error
        /// </summary>
        Restore_Error,

        /// <summary>
        /// Check for update in popup
        /// </summary>
        Maintenance_Check_AvailableUpdates_Toast,

        /// <summary>
        /// Maintenance state - Inventory Collector is running
        /// </summary>
        Maintenance_Check_InvColUpdate,

        /// <summary>
        /// Maintenance state - Scanning
        /// </summary>
        Maintenance_Check_Scanning,

        /// <summary>
        /// Maintenance state - Scanning
        /// </summary>
        Maintenance_Check_DeterminingUpdates,

        /// <summary>
        /// Restore driver scanning
        /// </summary>
        Restore_Scanning,

        /// <summary>
        /// Restore driver - Inventory Collector is running
        /// </summary>
        Restore_Check_InvColUpdate,

        /// <summary>
        /// Restore driver - the driver library (cab) failed its verification
        /// </summary>
        Restore_CabVerificationError,
    }
}
