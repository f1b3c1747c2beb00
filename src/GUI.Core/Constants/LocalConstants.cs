using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;

namespace Torritix.GUI.Core.Constants
{
    /// <summary>
    /// Enumeration that describes the edition of the application
    /// </summary>
    public enum ApplicationEdition
    {
        /// <summary>
        /// Undefined edition
        /// </summary>
        Undefined = 0,

        /// <summary>
        /// Command | Update edition
        /// </summary>
        TorritixCommandUpdate = 1,

        /// <summary>
        /// Update edition
        /// </summary>
        TorritixUpdate = 2
    }

    /// <summary>
    /// Enumeration that describes the type of an application error
    /// </summary>
    public enum ApplicationErrorType
    {
        /// <summary>
        /// Error
        /// </summary>
        Error = 0,

        /// <summary>
        /// Fatal error
        /// </summary>
        FatalError = 1,

        /// <summary>
        /// No error type
        /// </summary>
        none,

        /// <summary>
        /// Error while starting up
        /// </summary>
        StartupError,

        /// <summary>
        /// Error while exporting the activity log
        /// </summary>
        ActivityLogExport,

        /// <summary>
        /// The user lacks the permissions for the operation
        /// </summary>
        InsufficientPermissions,

        /// <summary>
        /// Error in the configuration (settings import or export)
        /// </summary>
        Configuration,
    }

    /// <summary>
    /// Enumeration that describes the advanced driver restore driver action
    /// </summary>
    public enum DriverUpdateState : int
    {
        /// <summary>
        /// Values are explicit, so inserting a member does not renumber the others. Pending is -1,
        /// the only negative value, which keeps it apart from every outcome code from 0 upward.
        /// </summary>
        Pending = -1,

        /// <summary>
        /// The driver action finished without error.
        /// </summary>
        Success = 0,

        /// <summary>
        /// The driver action is still running.
        /// </summary>
        Installing = 1,

        /// <summary>
        /// The driver action ended but reported errors.
        /// </summary>
        ExitedWithErrors = 2,

        /// <summary>
        /// The driver action did not succeed.
        /// </summary>
        Failed = 3,

        /// <summary>
        /// Succeeded, and a restart has already been initiated.
        /// </summary>
        SuccessRebootInitiated = 4,

        /// <summary>
        /// Succeeded, but the change needs a restart that has not been initiated yet.
        /// </summary>
        SuccessRebootRequired = 5,

        /// <summary>
        /// The driver file was not found.
        /// </summary>
        FileNotFound = 6,

        /// <summary>
        /// The digital signature did not validate.
        /// </summary>
        InvalidDigitalSignature = 7,

        /// <summary>
        /// The MD5 checksum did not match.
        /// </summary>
        InvalidMD5Checksum = 8,

        /// <summary>
        /// The update needs the power adapter to be connected.
        /// </summary>
        PowerAdapterRequired = 9, //DUP_POWERADAPTER_REQUIRED

        /// <summary>
        /// The update was not applied because BitLocker is in use.
        /// </summary>
        BitLockerInUse = 10, //DUP_BITLOCKERINUSE
    }

    /// <summary>
    /// Enumeration that describes the Log level.
    /// </summary>
    public enum LogLevel
    {
        /// <summary>
        /// Normal logging.
        /// </summary>
        Normal,

        /// <summary>
        /// Debug logging.
        /// </summary>
        Debug,

        /// <summary>
        /// Diagnostic logging.
        /// </summary>
        Diagnostic
    }

    /// <summary>
    /// Enumeration that describes the date range of the logs shown
    /// </summary>
    public enum LogDateRangeOption
    {
        /// <summary>
        /// Seven days
        /// </summary>
        WEEK = 7,

        /// <summary>
        /// Fifteen days
        /// </summary>
        FORTNIGHT = 15,

        /// <summary>
        /// Thirty days
        /// </summary>
        MONTH = 30,

        /// <summary>
        /// Ninety days
        /// </summary>
        QUARTER = 90,

        /// <summary>
        /// One year
        /// </summary>
        OneYear = 365,

        /// <summary>
        /// Six quarters (a year and a half)
        /// </summary>
        SIX_QUARTERS = 547,
    }

    /// <summary>
    /// Enumeration that describes the system's Chassis type
    /// </summary>
    /// <remarks>DMTF System chassis types</remarks>
    public enum SystemChassisType
    {
        /// <summary>
        /// None
        /// </summary>
        None = 0,

        /// <summary>
        /// Desktop
        /// </summary>
        Desktop = 3,

        /// <summary>
        /// Low profile desktop
        /// </summary>
        LowProfileDesktop = 4,

        /// <summary>
        /// Min tower
        /// </summary>
        MiniTower = 6,

        /// <summary>
        /// Tower
        /// </summary>
        Tower = 7,

        /// <summary>
        /// Portable
        /// </summary>
        Portable = 8,

        /// <summary>
        /// Laptop
        /// </summary>
        Laptop = 9,

        /// <summary>
        /// Notebook
        /// </summary>
        Notebook = 10,

        /// <summary>
        /// Hand held
        /// </summary>
        HandHeld = 11,

        /// <summary>
        /// All in one
        /// </summary>
        AllInOne = 13,

        /// <summary>
        /// Space saving
        /// </summary>
        SpaceSaving = 15
    }

    #region Torritix Command | Update Component Updates Types

    /// <summary>
    /// Enumeration that describes the type of component updates
    /// </summary>
    public enum ComponentUpdateType
    {
        /// <summary>
        /// Order of these is important, start with Unknown at 0
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Values are explicit and consecutive from Unknown = 0. This keeps the numbering that the
        /// comment on Unknown asks for, even if the declarations are moved.
        /// </summary>
        Application = 1,

        /// <summary>
        /// Driver update.
        /// </summary>
        Driver = 2,

        /// <summary>
        /// Firmware update.
        /// </summary>
        Firmware = 3,

        /// <summary>
        /// BIOS update, kept separate from Firmware.
        /// </summary>
        BIOS = 4,

        /// <summary>
        /// Patch.
        /// </summary>
        Patch = 5,

        /// <summary>
        /// Utility; Software (7) covers other software.
        /// </summary>
        Utility = 6,

        /// <summary>
        /// Software (other than an application or utility)
        /// </summary>
        Software = 7,
    }

    /// <summary>
    /// Enumeration that describes the urgency of component updates
    /// </summary>
    public enum ComponentUrgencyType
    {
        /// <summary>
        /// Optional
        /// </summary>
        Optional = 0,

        /// <summary>
        /// Urgent
        /// </summary>
        Critical = 1,

        /// <summary>
        /// Recommended
        /// </summary>
        Recommended = 2,

        /// <summary>
        /// Security
        /// </summary>
        Security = 3
    }

    #endregion Torritix Command | Update Component Types

    #region Disk Driver Install Enumerations and Results

    /// <summary>
    /// Enumeration that describes the status of DPInst.exe RetCode
    /// </summary>
        public enum DPInstReturnCodes
        {
        /// <summary>
        /// Size of returns codes. This size is not user visible.
        /// </summary>
        DataSize = 4,

        /// <summary>
        /// Indicates the driver pkg is installed already.
        /// </summary>
        DriverPkgInstalled = 0,

        /// <summary>
        /// Indicates the driver pkg is copied to driver store.
        /// </summary>
        DriverPkgsCopied = 1,

        /// <summary>
        /// System restart required to complete driver pkg installation.
        /// </summary>
        DriverPkgFailed = 2,

        /// <summary>
        /// Indicates the driver pkg failed to install.
        /// </summary>
        DriverPkgFailedInstallOrRestart = 3
    }

    /// <summary>
    /// Enumeration that describes the progress of an INF driver installation
    /// </summary>
    public enum InfDriversInstallProgress
    {
        /// <summary>
        /// Creating a restore point
        /// </summary>
        Busy = 0,

        /// <summary>
        /// Applying drivers
        /// </summary>
        Progress = 1
    }

    #endregion Disk Driver Install Enumerations and Results

    #region Domain Object Model | Enumarations

    #region BIOS Domain Object Models' enumerations

    #region Determine & Verify Driver Library

    /// <summary>
    ///  Driver update type
    /// </summary>
    public enum DriverUpdateType
    {
        /// <summary>
        /// DUP executable.
        /// </summary>
        Dup,

        /// <summary>
        /// Zip Pack
        /// </summary>
        ZipPack,

        /// <summary>
        /// Inf driver pack
        /// </summary>
        InfFile
    }

    /// <summary>
    /// Enumeration that describes the SystemType
    /// </summary>
    public enum SystemType
    {
        /// <summary>
        /// Auto
        /// </summary>
        Auto = 0,

        /// <summary>
        /// Desktop
        /// </summary>
        Desktop = 1,

        /// <summary>
        /// Laptop
        /// </summary>
        Laptop = 2,

        /// <summary>
        /// Tablet
        /// </summary>
        Tablet = 3,

        /// <summary>
        /// Tower
        /// </summary>
        Tower = 4,

        /// <summary>
        /// All in one
        /// </summary>
        AllInOne = 5,

        /// <summary>
        /// Embedded
        /// </summary>
        Embedded = 6,

        /// <summary>
        /// Server
        /// </summary>
        Server = 7,

        /// <summary>
        /// Convertible
        /// </summary>
        Convertible = 8,
    }

    #endregion

    #region Torritix Command | Update Driver Library Analysis.

    /// <summary>
    /// Enumeration that describes the driver detection and validation return code. 
    /// </summary>
    /// <remarks>Return codes for DetermineSystemDriverLibrary</remarks>
    public enum DetermineSystemDriverLibraryResult
    {
        /// <summary>
        /// Success -- The backup contents and archive options were read without error.
        /// </summary>
        Success = 0,

        /// <summary>
        /// Model not found in the driver catalog.
        /// </summary>
        SystemNotFound = 1,

        /// <summary>
        /// Operating System not found in the driver catalog for the specifiedmodel.
        /// </summary>
        OperatingSystemNotFound = 2,

        /// <summary>
        /// Model not supported.
        /// </summary>
        ModelNotSupported = 3,

        /// <summary>
        /// No driver library was found for the model and operating system.
        /// </summary>
        LibraryNotFound = 4,
    }

    /// <summary>
    /// Enumeration that describes the returncodes of VerifyDriverLibrary
    /// </summary>
    /// <remarks>
    ///  Return codes for VerifyDriverLibrary
    /// </remarks>
    public enum VerifyDriverLibraryResult
    {
        /// <summary>
        /// Success -- The driver pack verified succesfully.
        /// </summary>
        Success = 0,

        /// <summary>
        /// The driver pack does not match the System Model Id of this system.
        /// </summary>
        ModelMismatch = 1,

        /// <summary>
        ///  The driver pack does not match the windows version (OS) of this system.
        /// </summary>
        OsMismatch = 2,

        /// <summary>
        /// The driver pack folder specified does not contain the required driver library,which is the DriverPackCatalog.xml
        /// </summary>
        NoDriverDataFound = 3,

        /// <summary>
        /// The driver library has a status that is not valid.
        /// </summary>
        InvalidStatus = 4,

        /// <summary>
        /// The path of the driver library is not valid.
        /// </summary>
        InvalidPath = 5,

        /// <summary>
        /// The driver library could not be verified.
        /// </summary>
        Unknown = 6,
    }

    #endregion Torritix Command | Update Driver Library Analysis.

    #endregion BIOS Domain Object Models' enumerations

    #region Torritix Command | Update Apply & Scan Process Enums

    /// <summary>
    /// Enum denotes what the current activity state of the application is
    /// </summary>
    public enum ActivityState : int
    {
        /// <summary>
        /// Idle State
        /// </summary>
        None,

        /// <summary>
        /// Collecting system information
        /// </summary>
        Initializing,

        /// <summary>
        /// Scanning
        /// </summary>
        Scanning,

        /// <summary>
        /// Loading Scan Results
        /// </summary>
        DetermineUpdates,

        /// <summary>
        /// Downloading
        /// </summary>
        Downloading,

        /// <summary>
        /// Installing
        /// </summary>
        Installing,

        /// <summary>
        /// Determine Driver Cab
        /// </summary>
        LocateDriverLibrary,

        /// <summary>
        /// Extracting
        /// </summary>
        ExtractDriverLibrary,

        /// <summary>
        /// Verifying Drivers
        /// </summary>
        ValidateDriverLibrary,

        /// <summary>
        /// Values in this enum are implicit, counted from None = 0, so InstallationScan is 9.
        /// Inserting a member above it renumbers it and every member below.
        /// </summary>
        InstallationScan,

        /// <summary>
        /// Applying updates; this is 10 with the current member order.
        /// </summary>
        ApplyingUpdates,

        /// <summary>
        /// Preparing the installation
        /// </summary>
        PreparingForInstallation,

        /// <summary>
        /// Before the installation
        /// </summary>
        PreInstallation,
    }

    /// <summary>
    /// Enumeration that describes the progress of applying updates
    /// </summary>
    public enum UpdatesProgress
    {
        /// <summary>
        /// Preparing updates
        /// </summary>
        PreparingUpdates = 0,

        /// <summary>
        /// Creating a restore point
        /// </summary>
        CreatingRestorePoint = 1,

        /// <summary>
        /// Applying updates
        /// </summary>
        ApplyingUpdates = 2
    }

    /// <summary>
    /// Termination error codes used by the application
    /// </summary>
    public enum ReturnCodes
    {
        /// <summary>
        /// Default success code
        /// </summary>
        Success = 0,

        /// <summary>
        /// Reboot required
        /// </summary>
        RebootRequired = 1,

        /// <summary>
        /// Fatal error
        /// </summary>
        FatalError = 2,

        /// <summary>
        /// Error
        /// </summary>
        Error = 3,

        /// <summary>
        /// Invalid system error
        /// </summary>
        InvalidSystem = 4,

        /// <summary>
        /// The check for updates failed
        /// </summary>
        ScanError = 5,
    }

    /// <summary>
    /// Log data Yes/No Enums
    /// </summary>
    public enum LogDataYesNo
    {
        /// <summary>
        /// Yes
        /// </summary>
        Yes = 0,

        /// <summary>
        /// No
        /// </summary>
        No = 1
    }

    /// <summary>
    /// Log data Success/Failed Enums
    /// </summary>
    public enum LogDataStatus
    {
        /// <summary>
        /// Success
        /// </summary>
        Success = 0,

        /// <summary>
        /// Failed
        /// </summary>
        Failed = 1
    }

    /// <summary>
    /// Log data DUP/DpInst Enums
    /// </summary>
    public enum LogDataProcess
    {
        /// <summary>
        /// DUP
        /// </summary>
        DUP = 0,

        /// <summary>
        /// Dpinst
        /// </summary>
        Dpinst = 1,

        /// <summary>
        /// Advanced driver restore
        /// </summary>
        AdvDrvRestore = 2,
    }

    /// <summary>
    /// Return codes from DUPs and DPInst executions.
    /// </summary>
    public enum DownloadStatusValue
    {
        /// <summary>
        /// Success.
        /// </summary>
        Success = 0,

        /// <summary>
        /// Error
        /// </summary>
        Failed = 1,

        /// <summary>
        /// Warning.
        /// </summary>
        WARNING = 2,

        /// <summary>
        /// Execution exception.
        /// </summary>
        EXECUTION_EXCEPTION = 3,

        /// <summary>
        /// Command unavailable.
        /// </summary>
        COMMAND_UNAVAILABLE = 4,

        /// <summary>
        /// Cancelled.
        /// </summary>
        CANCELLED = 5
    }

    /// <summary>
    /// Enumerations that describes the internal update, update type
    /// </summary>
    public enum InternalUpdateTypes
    {
        /// <summary>
        /// Unknown internal update type
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Inventory Collector
        /// </summary>
        InventoryCollector = 1
    }

    /// <summary>
    /// Enumeration that describes the exit status of a scan
    /// </summary>
    public enum ScanExitStates
    {
        /// <summary>
        /// Error Unknown
        /// </summary>
        Unknown = -2,

        /// <summary>
        /// Success
        /// </summary>
        Success = 0,

        /// <summary>
        /// Some Failures
        /// </summary>
        SomeFailures = 1,

        /// <summary>
        /// Total Failure
        /// </summary>
        Failure = 2,
    }

    /// <summary>
    /// Enumeration that describes the finish status of an apply
    /// </summary>
    public enum FinishStatus
    {
        /// <summary>
        /// Complete
        /// </summary>
        Success = 0,

        /// <summary>
        /// Cancelled
        /// </summary>
        Cancel = 1,

        /// <summary>
        /// Error
        /// </summary>
        Error = 2,

        /// <summary>
        /// Remote Download Exception
        /// </summary>
        NetworkError = 3,

        /// <summary>
        /// Incorrect system or configuration
        /// </summary>
        ValidationError = 4
    }

    #endregion Torritix Command | Update Apply & Scan Process Enums

    #region Service Enumerations

    /// <summary>
    /// Actions that can be performed on a service
    /// </summary>
    public enum ServiceActions
    {
        /// <summary>
        /// Start the service
        /// </summary>
        Start = 0,

        /// <summary>
        /// Stop the service
        /// </summary>
        Stop = 1,

        /// <summary>
        /// Pause the service
        /// </summary>
        Pause = 2,

        /// <summary>
        /// Refresh the service
        /// </summary>
        Refresh = 3,

        /// <summary>
        /// Close the service
        /// </summary>
        Close = 4,

        /// <summary>
        /// Wait for the service status
        /// </summary>
        WaitForStatus = 5
    }

    #endregion Service Enumerations

    #region Reboot Enumerations

    /// <summary>
    /// Constants used for the byteRebootData within the RebootData structure. Drivers team needs to defines their own member
    /// based on their process of communicating a reboot to RALTARIO.
    /// </summary>
    public enum FailedOrRestart : byte
    {
        /// <summary>
        /// Driver pack installed successfully.
        /// </summary>
        DriverPkgSucceeded = 0x00,

        /// <summary>
        /// Driver pack failed to install.
        /// </summary>
        DriverPkgFailedToInstall = 0x80,

        /// <summary>
        /// System restarts are required to complete driver installation.
        /// </summary>
        SystemRestartRequired1 = 0x40,

        /// <summary>
        /// System restarts are required to complete driver installation.
        /// </summary>
        SystemRestartRequired2 = 0xC0
    }

    #endregion Reboot Enumerations

    #region Pop-up Notification or Tray Application Enums

    /// <summary>
    /// Window message constants - event callbacks
    /// </summary>
    public enum MouseEvent
    {
        /// <summary>
        /// Mouse Move
        /// </summary>
        MouseMove,

        /// <summary>
        /// Bind Icon WM_RBUTTONDOWN
        /// </summary>
        IconRightMouseDown,

        /// <summary>
        /// Bind Icon WM_LBUTTONDOWN
        /// </summary>
        IconLeftMouseDown,

        /// <summary>
        /// Bind Icon WM_RBUTTONUP
        /// </summary>
        IconRightMouseUp,

        /// <summary>
        /// Bind Icon WM_LBUTTONUP
        /// </summary>
        IconLeftMouseUp,

        /// <summary>
        /// Bind Icon WM_MBUTTONDOWN
        /// </summary>
        IconMiddleMouseDown,

        /// <summary>
        /// Bind Icon WM_MBUTTONUP
        /// </summary>
        IconMiddleMouseUp,

        /// <summary>
        /// Bind Icon WM_LBUTTONDBLCLK
        /// </summary>
        IconDoubleClick,

        /// <summary>
        /// Bind Icon NIN_BALLOONUSERCLICK
        /// </summary>
        BalloonToolTipClicked
    }

    /// <summary>
    /// Activation mode for popup menu.
    /// </summary>
    public enum PopupActivationMode
    {
        /// <summary>
        /// Left click on taskbar icon
        /// </summary>
        LeftClick,

        /// <summary>
        /// Right click on taskbar icon
        /// </summary>
        RightClick,

        /// <summary>
        /// Double click on taskbar icon
        /// </summary>
        DoubleClick,

        /// <summary>
        /// Left or right click on taskbar icon
        /// </summary>
        LeftOrRightClick,

        /// <summary>
        /// Double click on taskbar icon
        /// </summary>
        LeftOrDoubleClick,

        /// <summary>
        /// Middle click on taskbar icon
        /// </summary>
        MiddleClick,

        /// <summary>
        /// All mouse clicks
        /// </summary>
        All,
    }

    /// <summary>
    /// Defines the commands which are sent to the shell to manipulate the notification icons.
    /// </summary>
    public enum NotifyCommand
    {
        /// <summary>
        /// Adds an icon to the status area.
        /// </summary>
        Add = 0x00000000, //NIM_ADD

        /// <summary>
        /// Modifies an icon in the status area.
        /// </summary>
        Modify = 0x00000001,//NIM_MODIFY

        /// <summary>
        /// Deletes an icon from the status area.
        /// </summary>
        Delete = 0x00000002,//NIM_DELETE

        /// <summary>
        /// Returns focus to the taskbar notification area.
        /// </summary>
        SetFocus = 0x00000003,//NIM_SETFOCUS

        /// <summary>
        /// Instructs the taskbar notification area to behave according to the version number specified
        /// in the uTimeoutOrVersion.
        /// </summary>
        SetVersion = 0x00000004, //NIM_SETVERSION
    }

    /// <summary>
    /// Used when the SetVersion command is set.
    /// </summary>
    public enum NotifyIconVersion
    {
        /// <summary>
        /// Shell versions &lt;= 6.0 send WM_USER + 1024 related to the NotificationIconObject methods
        /// used for popups, rather than the documented callback messages.
        /// </summary>
        Win95 = 0x0,

        /// <summary>
        /// Shell versions >= 6.0 send the documented callback messages.
        /// </summary>
        Win2000 = 0x3,

        /// <summary>
        ///  Windows Vista (Shell32.dll version 6.0.6) and later.
        /// </summary>
        Vista = 0x4
    }

    /// <summary>
    /// Specifies the meaning of individual members of the NotificationIconData struct
    /// </summary>
    [Flags]
    public enum IconDataMembers
    {
        /// <summary>
        /// uCallbackMessage member is valid.
        /// </summary>
        Message = 0x00000001, //NIF_MESSAGE

        /// <summary>
        /// hIcon member is valid.
        /// </summary>
        Icon = 0x00000002,//NIF_ICON

        /// <summary>
        /// szTip member is valid.
        /// </summary>
        Tip = 0x00000004,//NIF_TIP

        /// <summary>
        /// dwState and dwStateMask members are valid.
        /// </summary>
        State = 0x00000008,//NIF_STATE

        /// <summary>
        /// szInfo, uTimeout, szInfoTitle, and dwInfoFlags members are valid.
        /// </summary>
        Info = 0x00000010,//NIF_INFO

        /// <summary>
        /// NIF_REALTIME: a balloon that cannot be shown immediately is discarded instead of queued.
        /// No member here uses 0x20, so the flags run 0x01 to 0x10, then 0x40 and 0x80. Message |
        /// Icon | Tip combines to 0x07.
        /// </summary>
        Realtime = 0x00000040,

        /// <summary>
        /// Use a standard ToolTip instead of a custom one.
        /// </summary>
        UseLegacyToolTips = 0x00000080, //NIF_USEDRAWTIP
    }

    /// <summary>
    /// Indicates the state of the taskbar icon. 
    /// </summary>
    public enum IconState
    {
        /// <summary>
        /// The icon is visible.
        /// </summary>
        Visible = 0x00000000,

        /// <summary>
        /// Hide the icon.
        /// </summary>
        Hidden = 0x00000001
    }

    /// <summary>
    /// Additional options for balloon tooltips.
    /// </summary>
    public enum BalloonFlags
    {
        /// <summary>
        /// No icon.
        /// </summary>
        None = 0x00000000,

        /// <summary>
        /// An information icon.
        /// </summary>
        Info = 0x00000001,

        /// <summary>
        /// A warning icon.
        /// </summary>
        Warning = 0x00000002,

        /// <summary>
        /// An error icon.
        /// </summary>
        Error = 0x00000003,

        /// <summary>
        /// Windows Vista and later. Use the icon identified in hBalloonIcon as the notification balloon's title icon.
        /// </summary>
        User = 0x00000004,

        /// <summary>
        /// Windows XP and later. Do not play the associated sound. Applies only to balloon ToolTips.
        /// </summary>
        NoSound = 0x00000010,

        /// <summary>
        /// Windows Vista and later. Use the large version of the icon as the notification balloon's
        /// title icon. Applies only to balloon ToolTips.
        /// </summary>
        LargeIcon = 0x00000020,

        /// <summary>
        /// Windows Vista and later. Do not fade the balloon ToolTip or
        /// display it using an animation when it times out.
        /// Applies only to balloon ToolTips.
        /// </summary>
        RespectQuietTime = 0x00000080,
    }

    /// <summary>
    /// Describes the context this message is used in.
    /// </summary>
    public enum BalloonIcon
    {
        /// <summary>
        /// No icon.
        /// </summary>
        None  = 0x00000000,

        /// <summary>
        /// An information icon.
        /// </summary>
        Info = 0x00000001,

        /// <summary>
        /// A warning icon.
        /// </summary>
        Warning = 0x00000002,

        /// <summary>
        /// An error icon.
        /// </summary>
        Error = 0x00000003,
    }

    /// <summary>
    /// Window procedure callback
    /// </summary>
    public delegate long WindowProcedureHandler(IntPtr hwnd, uint uMsg, uint wparam, uint lparam);

    /// <summary>
    /// Native structure that defines a WindowClass object
    /// </summary>
    public struct WindowClass
    {
        /// <summary>
        /// CS_VREDRAW | CS_HREDRAW | CS_BYTEALIGNCLIENT
        /// </summary>
        public uint style;

        /// <summary>
        /// DELEGATE WNDPROC
        /// </summary>
        public WindowProcedureHandler lpfnWndProc;

        /// <summary>
        /// ClassExtraData of Size
        /// </summary>
        public int cbClsExtra;

        /// <summary>
        /// WindowExtraData of Size
        /// </summary>
        public int cbWndExtra;

        /// <summary>
        /// Handle to the instance
        /// </summary>
        public IntPtr hInstance;

        /// <summary>
        /// Handle to icon
        /// </summary>
        public IntPtr hIcon;

        /// <summary>
        /// Handle to cursor
        /// </summary>
        public IntPtr hCursor;

        /// <summary>
        /// Handle to brush
        /// </summary>
        public IntPtr hbrBackground;

        /// <summary>
        /// Name of Menu
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public string lpszMenuName;

        /// <summary>
        /// WindowClass name
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public string lpszClassName;
    }

    /// <summary>
    /// Point structure which represents a spacial point on screen
    /// </summary>
    public struct Point
    {
        /// <summary>
        /// X - horizontal postions
        /// </summary>
        public int X;

        /// <summary>
        /// Y - vertical position
        /// </summary>
        public int Y;
    }

    #endregion Pop-up Notification or Tray Application Enums

    #region Settings Enumeration

    /// <summary>
    /// Settings tab Enums
    /// </summary>
    public enum SettingsTab
    {
        /// <summary>
        /// General settings.
        /// </summary>
        General,

        /// <summary>
        /// Schedule settings.
        /// </summary>
        Schedule,

        /// <summary>
        /// Filter update settings.
        /// </summary>
        Filter,

        /// <summary>
        /// Import export
        /// </summary>
        ImportExport,

        /// <summary>
        /// Advanced Driver Restore
        /// </summary>
        AdvancedDriverRestore,

        /// <summary>
        /// Bios settings.
        /// </summary>
        BIOS,

        /// <summary>
        /// Third party license settings.
        /// </summary>
        ThirdPartyLicenses
    }

    /// <summary>
    /// Settings ViewModels Enums
    /// </summary>
    public enum SettingsViewModels
    {
        /// <summary>
        /// Unknown
        /// </summary>
        Unknown,

        /// <summary>
        /// Schedule
        /// </summary>
        ScheduleTabViewModel,

        /// <summary>
        /// User Consent
        /// </summary>
        UserConsentViewModel,

        /// <summary>
        /// Bios settings.
        /// </summary>
        BIOSSettingsViewModel,

        /// <summary>
        /// Proxy settings.
        /// </summary>
        ProxySettingsViewModel,

        /// <summary>
        /// Filters
        /// </summary>
        UpdateFilterTabViewModel,

        /// <summary>
        /// Repository Location settings
        /// </summary>
        SourceLocationSettingsViewModel,

        /// <summary>
        /// Download Settings
        /// </summary>
        DownloadLocationSettingsViewModel,

        /// <summary>
        /// Advanced driver restore settings.
        /// </summary>
        AdvancedDriverRestoreSettingsViewModel,
    }

    #endregion Settings Enumeration

    #region Tab Control

    /// <summary>
    /// Enumeration defines the various MainWindow Visual States
    /// </summary>
    public enum GUIVisualState
    {
        /// <summary>
        /// Unknown GUI state
        /// </summary>
        Unknown,

        /// <summary>
        /// Welcome to Torritix Command | Update screen
        /// </summary>
        Welcome,

        /// <summary>
        /// upgrade available popup sequence - part 1
        /// </summary>
        Maintenance_Check_AvailableUpdates,

        /// <summary>
        /// upgrade available popup sequence - part 2
        /// </summary>
        Maintenance_Check_AvailableUpdates_Toast,

        /// <summary>
        /// Scanning state - When Inventory Collector is running
        /// </summary>
        Maintenance_Check_InvColUpdate,

        /// <summary>
        /// Scanning state
        /// </summary>
        Maintenance_Check_Scanning,

        /// <summary>
        /// Scanning state
        /// </summary>
        Maintenance_Check_DeterminingUpdates,

        /// <summary>
        /// Downloading (Apply sequence)
        /// </summary>
        Maintenance_Update_Downloading,

        /// <summary>
        /// Installing (Apply sequence)
        /// </summary>
        Maintenance_Update_Installing,

        /// <summary>
        /// Complete
        /// </summary>
        Maintenance_Update_Complete,

        /// <summary>
        /// Complete with restart
        /// </summary>
        Maintenance_Update_CompleteWithRestart,

        /// <summary>
        /// Error found when scanning
        /// </summary>
        Maintenance_Check_Error,

        /// <summary>
        /// Error found when downing/installing
        /// </summary>
        Maintenance_Update_Error
    }

    #endregion Tab Control

    #endregion Domain Object Model | Enumarations
}
