namespace Torritix.GUI.Core.Constants
{
    /// <summary>
    /// A class for all Constants in the GUI project
    /// </summary>
    public class Constants
    {
        /// <summary>
        /// Arguments passed to control.exe to open the BitLocker Drive Encryption page in Control
        /// Panel.
        /// </summary>
        public const string ControlPanelBitLockerArgs = @"/name Microsoft.BitLockerDriveEncryption";
        public const string ControlPanelExe = "control.exe";
        
    }
}
