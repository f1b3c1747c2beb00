/*
 * Drives an update screen's view model through two flows: a check, select, download and install
 * cycle run by a background service, and a driver-library restore that locates, downloads,
 * validates, extracts and installs a driver cabinet. The class holds screen state, progress
 * values, messages and per-urgency update lists, while the work for each stage is left to virtual
 * methods and Post... hooks that derived view models override. Stage callbacks compare the current
 * Activity before acting, so results that arrive after a cancel or a later stage are dropped. Any
 * item's selection change flows through UpdateComponent_PropertyChanged into dependency handling
 * and one full RefreshUpdateItems pass. Power and BitLocker watchers, settings events and a
 * service-state monitor can cancel the service operation, re-run a check, or block the UI until
 * another operation ends; Initialize must run once first, since it captures the dispatcher that
 * later shutdown calls go through.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows.Input;
using System.Windows.Threading;
using Torritix.App.Core.Configuration;
using Torritix.Obviria;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.ServiceShell.Core;
using Torritix.Obviria.WindowsManagement;
using Torritix.RALTARIO.ViewModels.Extensions;
using Torritix.GUI.Core.Constants;
using Torritix.GUI.Core.Events;
using Torritix.App.Core.ServiceAccessor;
using Torritix.RALTARIO.ViewModels.Interface;
using System.IO;
using Torritix.Clarity.MVVM;
using System.Windows;
using Torritix.Obviria.Logger;
using Torritix.GUI.Core.Extensions;
using System.Threading.Tasks;
using Torritix.Obviria.UpdateCore;
using Torritix.GUI.Core.Converters;
using System.Threading;
using Torritix.Obviria.Update;
using Torritix.Obviria.Update.XmlModels.ADR;
using Torritix.Obviria.UserSettings.Configuration;
using Torritix.Obviria.UserSettings.Configuration.Constants;
using Torritix.RALTARIO.Views;
using Torritix.Clarity.Controls;
using System.Windows.Forms;
using Windows.System.Power;
using Windows.System;
using PowerLineStatus = System.Windows.Forms.PowerLineStatus;
using Microsoft.Win32;
using Torritix.App.Core.Utilities;
using System.Configuration;

namespace Torritix.RALTARIO.ViewModels.Base
{
    /// <summary>
    /// Most stage methods here are empty virtual hooks, so on its own the class only moves UI
    /// state; a derived class supplies the service calls and has the protected Restore*,
    /// CheckForUpdatesFinish, InstallUpdatesFinished and progress methods available to report back
    /// into.
    /// </summary>
    public class UpdateViewModelBase : ViewModel, IUpdateViewModel
    {
        protected readonly ILog _logger = LogManager.GetLogger(typeof(UpdateViewModelBase));
        /// <summary>
        /// Backing field of IsUpdateOperationInProgress; while it is true DockIsChecked reads as
        /// true, CheckForUpdatesCommand cannot execute, and the main view's settings and sidebar
        /// links are turned off.
        /// </summary>
        protected bool _isUpdateOperationInProgress = false;
        protected bool _isScanSystemInProgress = false;
        protected bool _isDetermineUpdatesInProgress = false;
        protected bool _isLiveUpdateInProgress = false;
        /// <summary>
        /// Becomes true when the service reports a pending reboot or a restored driver reports
        /// SuccessRebootRequired; after that the settings-change handlers return at once and the
        /// finish methods choose the "with restart" states and may start the auto-restart
        /// countdown.
        /// </summary>
        protected bool _isRestartRequired = false;
        protected bool _isDownloadInProgress = false;
        /// <summary>
        /// True while an apply operation picked up from the service is being shown; it lets
        /// DoDownloadAndInstall skip the busy-service block, makes a cancel return to Welcome
        /// instead of the selection list, and is cleared at the end of InstallUpdatesFinished.
        /// </summary>
        protected bool _isApplyUpdatesOperationInProgress = false;
        protected bool _isInstallUpdatesInProgress = false;
        /// <summary>
        /// Set when a check owned by this application is already running in the service, so
        /// DoCheckForUpdates joins it instead of blocking on it as someone else's;
        /// CheckForUpdatesFinish clears it.
        /// </summary>
        protected bool _isGetApplicableUpdatesOperationInProgress = false;
        protected bool _isDetermineUpdateCompleted = false;
        private bool _isInitialized = false;

        /// <summary>
        /// Install counters used for progress text and the UpdateResult summary: progress is the
        /// 1-based index of the item being worked on, the others are the total, successes and
        /// failures; RestoreApplyDrivers resets all four before a driver install.
        /// </summary>
        protected int _numberOfInstallProgress;
        protected int _numberOfInstallSuccessful;
        protected int _numberOfInstallFailed;
        protected int _numberOfInstallUpdates;
        private UpdateResult _updateResult;
        private VerifyDriverLibraryResult _drivercabVerifyResult;
        private DriverPackage _drivercabPackage;
        private DetermineSystemDriverLibraryResult _drivercabRetrieveResult;
        private List<ReleaseDriverInfo> _availableDrivers;
        private InventoryComponentUpdate _liveUpdate;
        protected DetermineUpdatesComplete _determineUpdatesCompleteCallback;
        protected FatalError _determineUpdatesErrorCallback;
        protected bool _isTorritixCatalog;
        protected Thread _determineUpdatesWorker;
        private readonly InternalUpdateCompletedCallback _completedCallback;
        private readonly InternalUpdateFatalErrorCallback _fatalErrorCallback;
        private bool _isPowerAdapterconnected;
        private bool _progressTextSpinnerIsVisible;

        /// <summary>
        /// Captured in Initialize; shutdown calls from timer or task threads are invoked through it
        /// so Application.Shutdown runs on the thread that owns the application.
        /// </summary>
        private Dispatcher _uiDispatcher;
        private string _progressText = string.Empty;
        private bool _advancedDriverRestoreIsEnabled = false;
        private readonly DateTime _lastSystemRestart = DateTime.Now.ToUniversalTime();
        private string _informationMessage = string.Empty;
        private string _warningMessage = string.Empty;
        private List<UpdateComponentViewModel> _dockList = new List<UpdateComponentViewModel>();
        private bool _dockIsVisible = true;
        private bool _dockIsEnabled = true;
        private string _dockSelectedMessage = string.Empty;
        private string _autoRestartOptionLockedMessage = string.Empty;
        private string _auxilaryScanMessages = string.Empty;
        private string _prereqMessage = string.Empty;
        private string _powerMessage = string.Empty;
        private string _peripheralConnectionMessage = string.Empty;
        private string _selfUpdateFoundMessage = string.Empty;
        private string _selfUpdateInstallPendingMessage = string.Empty;
        /// <summary>
        /// Stays at DateTime.MaxValue until a driver library extraction succeeds and
        /// RestoreExtractDriverCab_Complete stores the library's creation date.
        /// </summary>
        private DateTime _driverLibraryCreationDate = DateTime.MaxValue;
        private string _autoRestartMessage = string.Empty;
        /// <summary>
        /// While true, CanCancelMaintenanceOperation and CanCancelRestoreOperation return false so
        /// the cancel buttons disable; it is reset by StartOver, CheckForUpdatesStart,
        /// DoRetryRestoreDownload and by each finish method when it handles FinishStatus.Cancel.
        /// </summary>
        protected bool _cancelInProgress = false;
        /// <summary>
        /// The bar starts indeterminate on a 0 to 100 scale; only RestoreApplyDrivers changes the
        /// maximum, setting it to the number of drivers.
        /// </summary>
        private bool _progressIsIndeterminate = true;
        private double _progressMin = 0;
        private double _progressMax = 100;
        private double _progressVal = 0;
        private GUIUpdateProcessState _state;
        private string _selectedReleaseID = string.Empty;
        /// <summary>
        /// Set when a finish method leaves a result or error on screen, so the download-filter,
        /// catalog and ADR-availability events do not replace that screen; StartOver and
        /// DoCheckForUpdates clear it, and CheckForUpdatesFinish leaves it clear when every result
        /// was removed by a filter.
        /// </summary>
        private bool _supressEventHandlerStateChanges = false;
        private bool _dockIsChecked = false;
        private bool _criticalIsEnabled = true;
        private bool _criticalIsChecked = true;
        private bool _criticalIsVisible = true;
        private List<UpdateComponentViewModel> _criticalList = new List<UpdateComponentViewModel>();
        private bool _securityIsEnabled = true;
        private bool _securityIsChecked = true;
        private bool _securityIsVisible = true;
        private List<UpdateComponentViewModel> _securityList = new List<UpdateComponentViewModel>();
        private bool _dockCheckedAndVisible = false;
        private bool _recommendedIsVisible = true;
        private bool _recommendedIsChecked = true;
        private bool _recommendedIsEnabled = true;
        private List<UpdateComponentViewModel> _recommendedList = new List<UpdateComponentViewModel>();
        private ActivityState _activity;
        /// <summary>
        /// Null until Activity first moves away from a value other than None;
        /// MainViewModel_OnAdvancedDriverRestoreIsAvailableChanged uses it to decide whether to
        /// start over.
        /// </summary>
        private ActivityState? _lastActivity = null;
        private bool _optionalIsChecked = true;
        private bool _optionalIsEnabled = true;
        private bool _optionalIsVisible = true;
        private bool _autoReboot = false;
        private List<UpdateComponentViewModel> _optionalList = new List<UpdateComponentViewModel>();
        private List<ComponentInfo> _downloadedUpdates = new List<ComponentInfo>();
        private string _downloadsReadyStatus = string.Empty;
        private string _downloadingStatus = string.Empty;
        private ByteSizeConverter _byteSizeConverter = new ByteSizeConverter();
        /// <summary>
        /// Deadline for the automatic restart, set by SetSystemForAutoRestart and compared against
        /// DateTime.Now on every countdown tick.
        /// </summary>
        private DateTime _restartAfterTime = DateTime.Now;
        private string _installStatus = string.Empty;
        private bool _lockAutoRestartOption = false;
        private string _biosRebootWarning = string.Empty;
        protected bool _isIncorrectBIOSPassword = false;
        protected bool _isScanSystemRequired = true;
        /// <summary>
        /// Raw component list from the last DetermineUpdates_Complete; LoadUpdates and
        /// GetFilteredComponents both filter from this list rather than from their callers' data.
        /// </summary>
        private List<ComponentInfo> _serviceUpdate = new List<ComponentInfo>();
        /// <summary>
        /// When true at the end of an install, InstallUpdatesFinished shows one of two pending
        /// self-update warnings depending on how many updates were installed.
        /// </summary>
        protected bool _hasPendingSelfUpdate = false;

        /// <summary>
        /// Power and BitLocker notifications are wired before the static MainViewModelBase events,
        /// and the ADR flag is read once here so AdvancedDriverRestoreIsEnabled is right before any
        /// availability-change event arrives.
        /// </summary>
        public UpdateViewModelBase()
        {
            InitializePowerStateChangeEventHandler();
            SetupBitLockerWatcher();

            // subscribe to event so we know when we need to update
            MainViewModelBase.OnCatalogSourceChanged += MainViewModel_OnCatalogLocationChanged;
            MainViewModelBase.OnDownloadFilterChanged += MainViewModel_OnDownloadFilterChanged;
            MainViewModelBase.OnAdvancedDriverRestoreIsAvailableChanged += MainViewModel_OnAdvancedDriverRestoreIsAvailableChanged;

            _advancedDriverRestoreIsEnabled = Settings.AdvancedDriverRestore.IsAdvancedDriverRestoreEnabled;
        }

        /// <summary>
        /// The finalizer disposes the BitLocker watcher; CleanupBitLockerWatcher logs instead of
        /// throwing because an exception escaping a finalizer ends the process.
        /// </summary>
        ~UpdateViewModelBase()
        {
            CleanupBitLockerWatcher();
        }
        #region Power States
        /// <summary>
        /// This method binds to the power management events of the current environment.
        /// </summary>
        private void InitializePowerStateChangeEventHandler()
        {
            // The same App.Current.Universal test picks the API in
            // GetPowerAdapterConnectionStatus, so change notifications and status reads always
            // come from the same power source.
            if (App.Current.Universal)
            {
                InitializeUWPPowerStateChangeEventHandler();
            }
            else
            {
                InitializeWin32PowerStateChangeEventHandler();
            }
        }

        /// <summary>
        /// Initializes power state event handling for the UWP environment
        /// </summary>
        private void InitializeUWPPowerStateChangeEventHandler()
        {
            _logger.Info("Power state handler : UWP");
            // PowerManager_PowerSupplyStatusChanged takes (object, object), which also fits
            // SystemEvents.PowerModeChanged through delegate parameter contravariance, so one
            // handler serves both environments.
            PowerManager.PowerSupplyStatusChanged += PowerManager_PowerSupplyStatusChanged;
        }

        /// <summary>
        /// Initializes power state event handling for the Win32 environment
        /// </summary>
        private void InitializeWin32PowerStateChangeEventHandler()
        {
            _logger.Info("Power State handler : Classic");
            // PowerModeChanged is raised for resume and suspend as well as power-status changes,
            // so the handler re-reads the adapter state instead of trusting the event kind.
            SystemEvents.PowerModeChanged += PowerManager_PowerSupplyStatusChanged;
        }
        #endregion

        #region BitLocker

        /// <summary>
        /// Initializes and sets up a BitLocker status watcher if not already set up.
        /// Note: We only log the exception and set the watcher object to null in case of an exception.
        /// This is to ensure all the other functionality is not disrupted because of a BitLocker status watcher object setup issue.
        /// </summary>
        private void SetupBitLockerWatcher()
        {
            try
            {
                // Returning when a watcher exists keeps calls idempotent; when setup fails the
                // field stays null and every use elsewhere goes through ?., so the screen simply
                // receives no BitLocker notifications.
                if (_bitLockerStatusWatcher != null)
                {
                    return;
                }

                _bitLockerStatusWatcher = new BitLockerStatusWatcher(OnBitLockerStatusChanged);
            }
            catch (Exception exception)
            {
                _logger.Error("Exception occurred while trying to set up a BitLocker status watcher.", exception);
                _bitLockerStatusWatcher = null;
            }
        }

        /// <summary>
        /// Cleans up the BitLocker status watcher (if available) and sets it to null.
        /// </summary>
        private void CleanupBitLockerWatcher()
        {
            try
            {
                _bitLockerStatusWatcher?.Dispose();
                _bitLockerStatusWatcher = null;
            }
            catch (Exception exception)
            {
                _logger.Error("Exception occurred while trying to clean up the BitLocker status watcher.", exception);
                _bitLockerStatusWatcher = null;
            }
        }

        /// <summary>
        /// This method logs the current BitLocker status of the system.
        /// </summary>
        private void LogBitLockerStatus()
        {
            // Each property read queries BitLocker afresh and rethrows on failure; the caller
            // DoCheckForUpdates catches and logs that, which stops the check from starting.
            var updateMessage = IsBitLockerOperationInProgress ? "BitLocker operation is in progress on at least one OS volume" : "BitLocker operation is not in progress on any OS volume";
            _logger.Info(updateMessage);

            updateMessage = IsBitLockerEnabled ? "BitLocker is enabled on at least one OS volume" : "BitLocker is not enabled on any OS volume";
            _logger.Info(updateMessage);
        }
        #endregion

        #region View Model Properties

        public bool IsUpdateOperationInProgress
        {
            get
            {
                return _isUpdateOperationInProgress;
            }
            protected set
            {
                // DockIsChecked is raised too because its getter returns true whenever an
                // operation is in progress.
                SetProperty(ref _isUpdateOperationInProgress, value, "IsUpdateOperationInProgress", "DockIsChecked");
                // Settings and sidebar links are disabled for exactly as long as an operation
                // runs, so filters and catalog cannot change mid-operation from those controls.
                App.Current.ViewModelLocator.MainViewModel.IsSettingsEnabled = !value;
                App.Current.ViewModelLocator.SideBarViewModel.IsLinksEnabled = !value;
            }
        }


        public List<UpdateComponentViewModel> AvailableUpdates
        {
            get { return _availableUpdates; }
            protected set { SetProperty(ref _availableUpdates, value, "AvailableUpdates"); }
        }

        public bool AdvancedDriverRestoreIsEnabled
        {
            get { return _advancedDriverRestoreIsEnabled; }
            private set
            {
                SetProperty(ref _advancedDriverRestoreIsEnabled, value, "AdvancedDriverRestoreIsEnabled");
            }
        }


        public GUIUpdateProcessState State
        {
            get { return _state; }
            set
            {
                // PeripheralConnectionMessage, DockSelectedMessage and BIOSRebootWarning are
                // computed from State, so every state change has to announce them for the bound
                // text to refresh.
                SetProperty(ref _state, value, "PeripheralConnectionMessage", "DockSelectedMessage", "BIOSRebootWarning", "State", "AvailableUpdates");
            }
        }

        public DateTime DriverLibraryCreationDate
        {
            get { return _driverLibraryCreationDate; }
            protected set
            {
                SetProperty(ref _driverLibraryCreationDate, value, "DriverLibraryCreationDate");
            }
        }

        public string AutoRestartMessage
        {
            get { return _autoRestartMessage; }
            private set
            {
                SetProperty(ref _autoRestartMessage, value, "AutoRestartMessage");
            }
        }

        public string AuxilaryScanMessages
        {
            get { return _auxilaryScanMessages; }
            private set
            {
                SetProperty(ref _auxilaryScanMessages, value, "AuxilaryScanMessages");
            }
        }

        public string PrerequisiteMessage
        {
            get { return _prereqMessage; }
            private set
            {
                SetProperty(ref _prereqMessage, value, "PrerequisiteMessage");
            }
        }

        public string PowerAdapterMessage
        {
            get { return _powerMessage; }
            private set
            {
                SetProperty(ref _powerMessage, value, "PowerAdapterMessage");
            }
        }

        public string SelfUpdateFoundInfoMessage
        {
            get { return _selfUpdateFoundMessage; }
            private set
            {
                SetProperty(ref _selfUpdateFoundMessage, value, "SelfUpdateFoundInfoMessage");
            }
        }

        public string SelfUpdatePendingWarningMessage
        {
            get { return _selfUpdateInstallPendingMessage; }
            private set
            {
                SetProperty(ref _selfUpdateInstallPendingMessage, value, "SelfUpdatePendingWarningMessage");
            }
        }

        public string PeripheralConnectionMessage
        {
            get
            {
                // Shown only during the available-updates, downloading, downloads-ready and
                // installing states, and only when at least one selected update needs the power
                // adapter; otherwise the getter returns an empty string.
                if (State == GUIUpdateProcessState.Maintenance_Check_AvailableUpdates ||
                    State == GUIUpdateProcessState.Maintenance_Update_Downloading ||
                    State == GUIUpdateProcessState.Maintenance_Update_DownloadsReady ||
                    State == GUIUpdateProcessState.Maintenance_Update_Installing)
                {
                    if (AvailableUpdates?.Any(update => update.RequiresPowerAdapter && update.IsSelected) == true)
                    {
                        return App.Current.FindResource("localPeripheralConnectionWarningMessage") as string;
                    }
                }

                return string.Empty;
            }
            // The getter never reads this field, so assigning any value, empty included, only
            // raises the change notification and makes the UI re-evaluate the getter.
            private set
            {
                SetProperty(ref _peripheralConnectionMessage, value, "PeripheralConnectionMessage");
            }
        }

        private ICommand _exitCommand;
        public ICommand ExitCommand
        {
            get
            {
                // Each command is created lazily on first read and then reused, so bindings that
                // read the property more than once share the same instance and its CanExecute
                // state.
                if (_exitCommand == null)
                {
                    _exitCommand = new DelegateCommand(DoExit);
                }
                return _exitCommand;
            }
        }

        private DelegateCommand _retryRestoreDownloadCommand;
        public ICommand RetryDownloadLibraryCommand
        {
            get
            {
                if (_retryRestoreDownloadCommand == null)
                {
                    // The log line records when the retry command was first created, not each time
                    // it is used.
                    _logger.Info("Setting the property value of RetryDownloadLibraryCommand: " + DateTime.Now);
                    _retryRestoreDownloadCommand = new DelegateCommand(DoRetryRestoreDownload);
                }
                return _retryRestoreDownloadCommand;
            }
        }

        #endregion

        #region Command Functionality

        private DelegateCommand<bool> _selectAllOptionalCommand;
        public ICommand SelectAllOptionalCommand
        {
            get
            {
                if (_selectAllOptionalCommand == null)
                {
                    _selectAllOptionalCommand = new DelegateCommand<bool>(DoSelectAllOptionalUpdates);
                }
                return _selectAllOptionalCommand;
            }
        }

        private DelegateCommand _cancelMaintenanceCmd;
        public ICommand CancelMaintenanceCommand
        {
            get
            {
                if (_cancelMaintenanceCmd == null)
                {
                    // CanCancelMaintenanceOperation keeps the button disabled while
                    // _cancelInProgress is set, preventing a second cancel request.
                    _cancelMaintenanceCmd = new DelegateCommand(CancelMaintenanceOperation, CanCancelMaintenanceOperation);
                }
                return _cancelMaintenanceCmd;
            }
        }

        private DelegateCommand<bool> _selectAllRecommendedCommand;
        public ICommand SelectAllRecommendedCommand
        {
            get
            {
                if (_selectAllRecommendedCommand == null)
                {
                    _selectAllRecommendedCommand = new DelegateCommand<bool>(DoSelectAllRecommendedUpdates);
                }
                return _selectAllRecommendedCommand;
            }
        }

        private DelegateCommand<bool> _selectAllCriticalCommand;
        public ICommand SelectAllCriticalCommand
        {
            get
            {
                if (_selectAllCriticalCommand == null)
                {
                    _selectAllCriticalCommand = new DelegateCommand<bool>(DoSelectAllCriticalUpdates);
                }
                return _selectAllCriticalCommand;
            }
        }

        private DelegateCommand<bool> _selectAllSecurityCommand;
        public ICommand SelectAllSecurityCommand
        {
            get
            {
                if (_selectAllSecurityCommand == null)
                {
                    _selectAllSecurityCommand = new DelegateCommand<bool>(DoSelectAllSecurityUpdates);
                }
                return _selectAllSecurityCommand;
            }
        }

        /// <summary>
        /// Provides the current system power supply state
        /// </summary>
        public bool IsSystemPowerAdapterConnected
        {
            // Every read queries the live power status through GetPowerAdapterConnectionStatus,
            // which logs each time; callers that need the value more than once read it each time.
            get { return GetPowerAdapterConnectionStatus(); }
            set { _isPowerAdapterconnected = value; }
        }

        /// <summary>
        /// Provides a public setter to check if we have an operation in progress for one or more operating system volume(s)'s BitLocker encryption.
        /// </summary>
        protected virtual bool IsBitLockerOperationInProgress
        {
            get
            {
                try
                {
                    // Errors are logged and rethrown unchanged, so LoadUpdates,
                    // ReconstructAvailableUpdatesList and the watcher handler see the original
                    // exception; the first two catch and log it.
                    return Torritix.App.Core.Utilities.BitLocker.IsBitLockerOperationInProgress();
                }
                catch (Exception exception)
                {
                    _logger.Error("Exception occurred while trying to retrieve the BitLocker operation status.", exception);
                    // Rethrow without resetting stack trace, so that the user control can decide how to deal with it.
                    throw;
                }
            }
            set { _isBitLockerOperationInProgress = value; }
        }

        /// <summary>
        /// Provides a public setter to check if BitLocker encryption is enabled on at least one operating system volume.
        /// </summary>
        protected virtual bool IsBitLockerEnabled
        {
            get
            {
                try
                {
                    return Torritix.App.Core.Utilities.BitLocker.IsBitLockerEnabled();
                }
                catch (Exception exception)
                {
                    _logger.Error("Exception occurred while trying to retrieve the BitLocker status.", exception);
                    // Rethrow without resetting stack trace, so that the user control can decide how to deal with it.
                    throw;
                }
            }
            set { _isBitLockerEnabled = value; }
        }

        /// <summary>
        /// Flag indicating whether RALTARIO should automatically suspend BitLocker machenism before (applying) a BIOS update, and resume after system restart.
        /// </summary>
        protected bool IsAutomaticallySuspendBitLockerEnabled
        {
            get { return Settings.General.SuspendBitLocker; }
        }

        /// <summary>
        /// Boolean variable bound to the checkbox display the option to users whether to continue with install of Dock updates.
        /// </summary>
        /// <returns></returns>
        public bool DockIsChecked
        {
            get
            {
                // While an operation runs the checkbox always reads as checked, whatever the user
                // chose; the stored choice in _dockIsChecked comes back once
                // IsUpdateOperationInProgress is false.
                return _dockIsChecked || IsUpdateOperationInProgress;
            }
            set
            {
                // no dock updates, or dock updates that are not allowed to be installed
                if (DockList.Count <= 0 || (value && DockList.Any(x => x.IsInstallAllowedDockUpdates == false)))
                {
                    // patches are disabled so don't continue
                    DockIsEnabled = false;
                    // make sure checkbox is unchecked. it probably already is.
                    SetProperty(ref _dockIsChecked, false, "DockIsChecked");
                    return;
                }

                // patches are enabled, so continue and check the user's preference.
                DockIsEnabled = true;
                // The static flag is shared by every UpdateComponentViewModel, so the item view
                // models see the same dock choice as this checkbox.
                UpdateComponentViewModel.IsDockSelected = value;
                SetProperty(ref _dockIsChecked, value, "DockIsChecked", "DockSelectedMessage");

                // DockSelectedMessage has no stored value; this assignment only raises its
                // notification, and the getter already returns empty when the box is unchecked.
                if (value == false)
                {
                    DockSelectedMessage = string.Empty;
                }
            }
        }

        /// <summary>
        /// List containing the Dock updates.
        /// </summary>
        public List<UpdateComponentViewModel> DockList
        {
            get { return _dockList; }
            private set { SetProperty(ref _dockList, value, "DockList"); }
        }

        /// <summary>
        /// Boolean variable bound to the visibility of the checkbox display the option to users whether to continue with install of Dock updates.
        /// </summary>
        public bool DockIsVisible
        {
            get { return _dockIsVisible; }
            set { SetProperty(ref _dockIsVisible, value, "DockIsVisible"); }
        }

        /// <summary>
        /// Boolean variable bound to the enable property of the checkbox display the option to users whether to continue with install of Dock updates.
        /// </summary>
        public bool DockIsEnabled
        {
            get { return _dockIsEnabled; }
            set { SetProperty(ref _dockIsEnabled, value, "DockIsEnabled", "DockIsChecked"); }
        }

        /// <summary>
        /// Read-write string variable containing the message instructing the user to connect both the laptop to the dock for Dock updates to be installed.
        /// </summary>
        public string DockSelectedMessage
        {
            get
            {
                // The dock reminder appears only when the box is both checked and visible, and
                // only on the available-updates or total-download-failure screens with a loaded
                // update list.
                if (DockIsChecked && DockIsVisible)
                {
                    if (State == GUIUpdateProcessState.Maintenance_Check_AvailableUpdates ||
                        State == GUIUpdateProcessState.Maintenance_Update_Downloads_TotalFail)
                    {
                        if (AvailableUpdates != null)
                        {
                            return App.Current.FindResource("localDockCheckedImportantMessage") as string;
                        }
                    }
                }
                return string.Empty;
            }
            // Like PeripheralConnectionMessage, the setter writes a field the getter ignores, so
            // assignments act purely as change notifications.
            private set { SetProperty(ref _dockSelectedMessage, value, "DockSelectedMessage"); }
        }

        /// <summary>
        /// Read-write variable flagging whether the dock option is checked or not applicable
        /// </summary>
        public bool DockCheckedAndVisible
        {
            get { return _dockCheckedAndVisible; }
            set { SetProperty(ref _dockCheckedAndVisible, value, "DockCheckedAndVisible"); }
        }

        /// <summary>
        /// Read-write variable flagging whether or not we should automatically reboot after installing updates. The default value is false.
        /// </summary>
        public bool AutoRestart
        {
            get { return _autoReboot; }
            set { SetProperty(ref _autoReboot, value, "AutoRestart"); }
        }

        /// <summary>
        /// Read-write bool variable flaging whether or not we should lock the AutoRestart option.
        /// </summary>
        public bool LockAutoRestartOption
        {
            get { return _lockAutoRestartOption; }
            set { SetProperty(ref _lockAutoRestartOption, value, "LockAutoRestartOption"); }
        }

        /// <summary>
        /// Read-write string variable containing the warning message dispalyed when the auto restart option is locked due to BIOS update and BitLocker encryption activated.
        /// </summary>
        public string AutoRestartOptionLockedMessage
        {
            get { return _autoRestartOptionLockedMessage; }
            private set { SetProperty(ref _autoRestartOptionLockedMessage, value, "AutoRestartOptionLockedMessage"); }
        }

        /// <summary>
        /// Read-write double variable indicating the minimum value for the progress bar.
        ///  NOTE: This is 0 by default and does not need to be updated when the progress bar has a determinate progress.
        /// </summary>
        public double ProgressMinimum
        {
            get { return _progressMin; }
            set { SetProperty(ref _progressMin, value, "ProgressMinimum"); }
        }

        /// <summary>
        /// Read-write double variable inidcating the maximum value for the progress bar.
        /// NOTE: This is 100 by default and does not need to be updated when the progress bar has a determinate progress.
        /// </summary>
        public double ProgressMaximum
        {
            get { return _progressMax; }
            set { SetProperty(ref _progressMax, value, "ProgressMaximum"); }
        }

        /// <summary>
        /// Read-write double variable indicating the current value for the progress bar.
        /// </summary>
        public double ProgressValue
        {
            get { return _progressVal; }
            set { SetProperty(ref _progressVal, value, "ProgressValue"); }
        }

        /// <summary>
        /// Read-Write string containing the progress status
        /// </summary>
        public string ProgressText
        {
            get { return _progressText; }
            set { SetProperty(ref _progressText, value, "ProgressText"); }
        }

        /// <summary>
        /// Read-write string containing informational messages to be displayed at the top of the UI
        /// </summary>
        public string InformationMessage
        {
            get { return _informationMessage; }
            private set { SetProperty(ref _informationMessage, value, "InformationMessage"); }
        }

        /// <summary>
        /// Read-write string containing warning messages to be displayed at the top of the UI
        /// </summary>
        public string WarningMessage
        {
            get { return _warningMessage; }
            set { SetProperty(ref _warningMessage, value, "WarningMessage"); }
        }

        /// <summary>
        /// Read only when a cancel arrives during Installing: true shows the installation-cancelled
        /// text as WarningMessage, false clears WarningMessage.
        /// </summary>
        public bool IsShowCancelWarning
        {
            get;
            set;
        }

        /// <summary>
        /// Read-write string containing potential warning messages to be displayed under the check box for the BIOS Update
        /// </summary>
        public string BIOSRebootWarning
        {
            get
            {
                // The stored warning is kept while other states hide it, so it reappears when
                // State returns to the available-updates list; ClearDisplayedMessages is what
                // actually empties it.
                if (State == GUIUpdateProcessState.Maintenance_Check_AvailableUpdates)
                {
                    return _biosRebootWarning;
                }
                else
                {
                    return string.Empty;
                }
            }
            protected set { SetProperty(ref _biosRebootWarning, value, "BIOSRebootWarning"); }
        }

        /// <summary>
        /// Read-write variable dictating whether our label stating our conditions are set to mandatory or not.
        /// </summary>
        public bool MandatoryFilterTextIsVisible
        {
            get { return _mandatoryFilterTextIsVisible; }
            set { SetProperty(ref _mandatoryFilterTextIsVisible, value, "MandatoryFilterTextIsVisible"); }
        }

        public bool CriticalIsVisible
        {
            get { return _criticalIsVisible; }
            set { SetProperty(ref _criticalIsVisible, value, "CriticalIsVisible"); }
        }

        public bool CriticalIsChecked
        {
            get { return _criticalIsChecked; }
            set { SetProperty(ref _criticalIsChecked, value, "CriticalIsChecked"); }
        }

        public bool CriticalIsEnabled
        {
            get { return _criticalIsEnabled; }
            set { SetProperty(ref _criticalIsEnabled, value, "CriticalIsEnabled"); }
        }

        public List<UpdateComponentViewModel> CriticalList
        {
            get { return _criticalList; }
            private set { SetProperty(ref _criticalList, value, "CriticalList"); }
        }

        public bool SecurityIsVisible
        {
            get { return _securityIsVisible; }
            set { SetProperty(ref _securityIsVisible, value, "SecurityIsVisible"); }
        }

        public bool SecurityIsChecked
        {
            get { return _securityIsChecked; }
            set { SetProperty(ref _securityIsChecked, value, "SecurityIsChecked"); }
        }

        public bool SecurityIsEnabled
        {
            get { return _securityIsEnabled; }
            set { SetProperty(ref _securityIsEnabled, value, "SecurityIsEnabled"); }
        }

        public List<UpdateComponentViewModel> SecurityList
        {
            get { return _securityList; }
            private set { SetProperty(ref _securityList, value, "SecurityList"); }
        }

        public bool OptionalIsVisible
        {
            get { return _optionalIsVisible; }
            set { SetProperty(ref _optionalIsVisible, value, "OptionalIsVisible"); }
        }

        public bool OptionalIsEnabled
        {
            get { return _optionalIsEnabled; }
            set { SetProperty(ref _optionalIsEnabled, value, "OptionalIsEnabled"); }
        }

        public bool OptionalIsChecked
        {
            get { return _optionalIsChecked; }
            set { SetProperty(ref _optionalIsChecked, value, "OptionalIsChecked"); }
        }

        public List<UpdateComponentViewModel> OptionalList
        {
            get { return _optionalList; }
            private set { SetProperty(ref _optionalList, value, "OptionalList"); }
        }

        public bool RecommendedIsVisible
        {
            get { return _recommendedIsVisible; }
            set { SetProperty(ref _recommendedIsVisible, value, "RecommendedIsVisible"); }
        }

        public bool RecommendedIsChecked
        {
            get { return _recommendedIsChecked; }
            set { SetProperty(ref _recommendedIsChecked, value, "RecommendedIsChecked"); }
        }

        public bool RecommendedIsEnabled
        {
            get { return _recommendedIsEnabled; }
            set { SetProperty(ref _recommendedIsEnabled, value, "RecommendedIsEnabled"); }
        }

        public List<UpdateComponentViewModel> RecommendedList
        {
            get { return _recommendedList; }
            private set { SetProperty(ref _recommendedList, value, "RecommendedList"); }
        }

        protected bool IsInventoryCollectorUpdateCheckRequired { get; set; }

        /// <summary>
        /// Read-write boolean containing whether the progress bar is in indeterminate mode or not.
        /// </summary>
        public bool ProgressIsIndeterminate
        {
            get { return _progressIsIndeterminate; }
            set { SetProperty(ref _progressIsIndeterminate, value, "ProgressIsIndeterminate"); }
        }

        public bool ProgressTextSpinnerIsVisible
        {
            get { return _progressTextSpinnerIsVisible; }
            set { SetProperty(ref _progressTextSpinnerIsVisible, value, "ProgressTextSpinnerIsVisible"); }
        }

        public ActivityState Activity
        {
            get { return _activity; }
            set
            {
                // Example: Scanning to None stores Scanning in _lastActivity; None to Downloading
                // leaves it at Scanning, because a None value is never recorded as the last
                // activity.
                if (_activity != ActivityState.None)
                {
                    _lastActivity = _activity;
                }

                SetProperty(ref _activity, value, "Activity");
            }
        }

        /// <summary>
        /// This method is overridden to disable the view based on the design appearance.
        /// </summary>
        /// <param name="completeCallback"></param>
        /// <param name="errorCallback"></param>
        protected virtual void UpdateInventoryCollector(InventoryCollectorUpdateComplete completeCallback, FatalError errorCallback = null)
        {
        }

        /// <summary>
        /// This method is overridden to disable the view based on the design appearance.
        /// </summary>
        /// <param name="completeCallback"></param>
        /// <param name="progressCallback"></param>
        /// <param name="errorCallback"></param>
        protected virtual void ScanSystem(ScanSystemComplete completeCallback, ScanSystemProgress progressCallback = null, FatalError errorCallback = null)
        {
        }

        /// <summary>
        /// This method is overridden to disable the view based on the design appearance.
        /// </summary>
        /// <param name="completeCallback"></param>
        /// <param name="errorCallback"></param>
        protected virtual void DetermineUpdates(DetermineUpdatesComplete completeCallback, FatalError errorCallback)
        {
        }

        /// <summary>
        /// This method is overridden to disable the view based on the design appearance.
        /// </summary>
        /// <param name="completeCallback"></param>
        /// <param name="errorCallback"></param>
        protected virtual void DetermineSystemDriverLibrary(DetermineSystemDriverLibraryComplete completeCallback, FatalError errorCallback)
        {
        }

        /// <summary>
        /// This method is overridden to disable the view based on the design appearance.
        /// </summary>
        /// <param name="driverLibPkg"></param>
        /// <param name="completeCallback"></param>
        /// <param name="progressCallback"></param>
        /// <param name="errorCallback"></param>
        protected virtual void DownloadDriverLibrary(DriverPackage driverLibPkg, DriverLibraryDownloadComplete completeCallback, DriverLibraryDownloadProgress progressCallback, FatalError errorCallback, bool isLocalOrSharePath = false)
        {
        }

        /// <summary>
        /// This method is overridden to disable the view based on the design appearance.
        /// </summary>
        /// <param name="completeCallback"></param>
        /// <param name="progressCallback"></param>
        /// <param name="errorCallback"></param>
        protected virtual void DownloadDriverLibraryRetry(DriverLibraryDownloadComplete completeCallback, DriverLibraryDownloadProgress progressCallback, FatalError errorCallback)
        {
        }

        /// <summary>
        /// RestoreScanSystem reads this to decide between running ScanSystem and going straight to
        /// RestorePostScan without a scan.
        /// </summary>
        public bool IsScanSystemRequired
        {
            get;
            protected set;
        }

        private List<UpdateComponentViewModel> _availableUpdates;
        public string DownloadingStatus
        {
            get { return _downloadingStatus; }
            protected set { SetProperty(ref _downloadingStatus, value, "DownloadingStatus"); }
        }

        public string DownloadsReadyStatus
        {
            get { return _downloadsReadyStatus; }
            set { SetProperty(ref _downloadsReadyStatus, value, "DownloadsReadyStatus"); }
        }

        public List<ComponentInfo> DownloadedUpdates
        {
            get { return _downloadedUpdates; }
            set { SetProperty(ref _downloadedUpdates, value, "DownloadedUpdates"); }
        }

        protected List<UpdateComponentViewModel> UpdatesToInstall { get; set; }

        public UpdateResult UpdateResult
        {
            get { return _updateResult; }
            set { SetProperty(ref _updateResult, value, "UpdateResult"); }
        }

        public string InstallingStatus
        {
            get { return _installStatus; }
            protected set { SetProperty(ref _installStatus, value, "InstallingStatus"); }
        }

        /// <summary>
        /// This method is overridden to disable the view based on the design appearance.
        /// </summary>
        protected virtual void PostDoAdvancedDriverRestore()
        {
        }

        /// <summary>
        /// This method is overridden to disable the view based on the design appearance.
        /// </summary>
        protected virtual void PostRestoreCheckICUpdate()
        {
        }

        /// <summary>
        /// This method is overridden to disable the view based on the design appearance.
        /// </summary>
        protected virtual void PostDoRetryRestoreDownload()
        {
        }

        /// <summary>
        /// This method is overridden to disable the view based on the design appearance.
        /// </summary>
        protected virtual void PostRestoreScanSystem()
        {
        }

        protected virtual void PostOsNotFound()
        {
        }

        protected virtual void PostActionFailures()
        {
        }

        protected virtual void PostCheckUpdatesStart()
        {
        }

        /// <summary>
        /// Determines if we have any problems with a main check for updates IC update.
        /// </summary>
        protected virtual void PostMainCheckICUpdate_Complete()
        {
        }

        protected virtual void PostMainScanSystem_Complete()
        {
        }

        protected virtual void PostMainDetermineUpdates_Complete()
        {
        }

        /// <summary>
        /// Method to determine whether the dock option is checked or not applicable.
        /// </summary>
        private bool GetIsDockCheckedAndVisible()
        {
            // True when the dock box is hidden or checked; otherwise true only if updates exist
            // and none is a dock update that is disabled yet install-allowed. Example: box visible
            // and unchecked with one such disabled dock update gives false.
            bool dockStatus = false;
            if (DockIsVisible == false || (DockIsVisible == true && DockIsChecked))
            {
                dockStatus = true;
            }
            else if (AvailableUpdates?.Count > 0 && !AvailableUpdates.Any(x => x.Info.IsDockUpdate == true && x.IsUpdateEnabled == false && x.IsInstallAllowedDockUpdates == true))
            {
                dockStatus = true;
            }

            return dockStatus;
        }

        #endregion

        /// <summary>
        /// Filled from the service's apply request when an apply operation is resumed, alongside
        /// the rebuilt AvailableUpdates list.
        /// </summary>
        public List<TorritixUpdatePackageInfo> UpdatesFromService { get; set; }

        /// <summary>
        /// Applies the user's filter settings to the stored _serviceUpdate list in four passes:
        /// inventory-only in Inclusive mode, then urgency, then update type, then device category;
        /// each pass builds a new list, so _serviceUpdate is left unchanged.
        /// </summary>
        public List<ComponentInfo> GetFilteredComponents()
        {
            List<ComponentInfo> filteredComponentInfos = new List<ComponentInfo>();
            try
            {
                List<ComponentInfo> components = _serviceUpdate;
                // Urgency and update-type choices are kept as enum names and compared
                // case-insensitively against each component's ToString value, so an unchecked
                // level removes every component of that level.
                List<string> recommendedLevelSelected = new List<string>();
                if (Settings.UpdateFilter.RecommendedLevel.IsCriticalUpdatesSelected)
                {
                    recommendedLevelSelected.Add(ComponentUrgencyType.Critical.ToString());
                }
                if (Settings.UpdateFilter.RecommendedLevel.IsSecurityUpdatesSelected)
                {
                    recommendedLevelSelected.Add(ComponentUrgencyType.Security.ToString());
                }
                if (Settings.UpdateFilter.RecommendedLevel.IsOptionalUpdatesSelected)
                {
                    recommendedLevelSelected.Add(ComponentUrgencyType.Optional.ToString());
                }
                if (Settings.UpdateFilter.RecommendedLevel.IsRecommendedUpdatesSelected)
                {
                    recommendedLevelSelected.Add(ComponentUrgencyType.Recommended.ToString());
                }

                List<string> updateTypeSelected = new List<string>();
                if (Settings.UpdateFilter.UpdateType.IsApplicationSelected)
                {
                    updateTypeSelected.Add(ComponentUpdateType.Application.ToString());
                }
                if (Settings.UpdateFilter.UpdateType.IsBiosSelected)
                {
                    updateTypeSelected.Add(ComponentUpdateType.BIOS.ToString());
                }
                if (Settings.UpdateFilter.UpdateType.IsDriverSelected)
                {
                    updateTypeSelected.Add(ComponentUpdateType.Driver.ToString());
                }
                if (Settings.UpdateFilter.UpdateType.IsFirmwareSelected)
                {
                    updateTypeSelected.Add(ComponentUpdateType.Firmware.ToString());
                }
                // The single "other" update-type setting covers two enum names, Software and
                // Unknown.
                if (Settings.UpdateFilter.UpdateType.IsUpdateTypeOtherSelected)
                {
                    updateTypeSelected.Add(ComponentUpdateType.Software.ToString());
                    updateTypeSelected.Add(ComponentUpdateType.Unknown.ToString());
                }
                if (Settings.UpdateFilter.UpdateType.IsUtilitySelected)
                {
                    updateTypeSelected.Add(ComponentUpdateType.Utility.ToString());
                }

                // Every category setting puts its code into exactly one of the two lists, so the
                // two lists together always hold all six codes.
                List<string> deviceSelected = new List<string>();
                List<string> deviceNotSelected = new List<string>();
                if (Settings.UpdateFilter.DeviceCategory.IsAudioSelected == false)
                {
                    deviceNotSelected.Add("AU");
                }
                else
                {
                    deviceSelected.Add("AU");
                }
                if (Settings.UpdateFilter.DeviceCategory.IsChipsetSelected == false)
                {
                    deviceNotSelected.Add("CS");
                }
                else
                {
                    deviceSelected.Add("CS");
                }
                if (Settings.UpdateFilter.DeviceCategory.IsInputSelected == false)
                {
                    deviceNotSelected.Add("IN");
                }
                else
                {
                    deviceSelected.Add("IN");
                }
                if (Settings.UpdateFilter.DeviceCategory.IsNetworkSelected == false)
                {
                    deviceNotSelected.Add("NI");
                }
                else
                {
                    deviceSelected.Add("NI");
                }
                if (Settings.UpdateFilter.DeviceCategory.IsStorageSelected == false)
                {
                    deviceNotSelected.Add("ST");
                }
                else
                {
                    deviceSelected.Add("ST");
                }
                if (Settings.UpdateFilter.DeviceCategory.IsVideoSelected == false)
                {
                    deviceNotSelected.Add("VI");
                }
                else
                {
                    deviceSelected.Add("VI");
                }
                // A null _serviceUpdate skips filtering and the method returns its initial empty
                // list.
                if (components != null)
                {
                    filteredComponentInfos = components;
                    if (Settings.UpdateFilter.FilterApplicableMode.ToString() == FilterApplicableModes.Inclusive.ToString())
                    {
                        filteredComponentInfos = filteredComponentInfos.AsParallel().Where(c => c.IsInventoryComponent).ToList();
                    }
                    filteredComponentInfos = filteredComponentInfos.AsParallel().Where(c => recommendedLevelSelected.Contains(c.Urgency.ToString(), StringComparer.OrdinalIgnoreCase)).ToList();
                    filteredComponentInfos = filteredComponentInfos.AsParallel().Where(c => updateTypeSelected.Contains(c.UpdateType.ToString(), StringComparer.OrdinalIgnoreCase)).ToList();
                    // With "other" selected, only components whose category is an unchecked known
                    // code are removed, so categories outside the six codes pass; without it, only
                    // the checked codes pass. Example: Audio unchecked, Other checked keeps a
                    // component whose category code is none of the six.
                    if (Settings.UpdateFilter.DeviceCategory.IsDeviceCategoryOtherSelected)
                    {
                        filteredComponentInfos = filteredComponentInfos.AsParallel().Where(c => !deviceNotSelected.Contains(c.SoftwareComponent.Category.Value.ToString())).ToList();
                    }
                    else
                    {
                        filteredComponentInfos = filteredComponentInfos.AsParallel().Where(c => deviceSelected.Contains(c.SoftwareComponent.Category.Value.ToString())).ToList();
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged, not thrown; the caller gets the list from the last pass that
                // finished, which is the empty list if the failure came before any pass.
                _logger.Error(ex);
            }

            return filteredComponentInfos;
        }

        /// <summary>
        /// The base class supplies no filter expression and returns null; a derived view model may
        /// override it.
        /// </summary>
        public virtual System.Linq.Expressions.Expression<Predicate<SoftwareComponentFilter>> GetFilterCriteria()
        {
            return null;
        }



        /// <summary>
        /// Call this method to initialize the UpdateView
        /// </summary>
        public void Initialize()
        {
            if (_isInitialized)
            {
                //Prevent this method from being called multiple times.
                return;
            }
            // The flag is set before any work, so a re-entrant call made during the steps below
            // also returns at once.
            _isInitialized = true;

            // Dispatcher.CurrentDispatcher belongs to the calling thread, so that thread's
            // dispatcher is the one later shutdown calls are marshalled to.
            _uiDispatcher = Dispatcher.CurrentDispatcher;

            // StartOver moves an Empty state to Welcome before the restart check, which may then
            // replace it with the restart-required state.
            StartOver();

            if (IsRequiredRestartPending())
            {
                return;
            }

            // The unattended path starts a check straight away and so skips DoCheckForUpdates'
            // filter validation and busy-service check; an interactive start only looks for an
            // operation of this application's to resume.
            if (App.IsRunningUnattended)
            {
                _logger.Info("localScheduledUpdate");
                CheckForUpdatesStart();
            }
            else
            {
                CheckForServiceOperationInProgress();
            }
        }

        /// <summary>
        /// Call this method when relevant settings are updated.
        /// </summary>
        public void RefreshViewOnSettingsChanges()
        {
            // Only the available-updates screen is rebuilt; the BitLocker-suspend setting is
            // copied into the shared item flag first so the refreshed list reflects it, and the
            // current dock choice is kept.
            if (State == GUIUpdateProcessState.Maintenance_Check_AvailableUpdates)
            {
                // Verify values to update UpdateComponentViewModel accordingly.
                UpdateComponentViewModel.IsAutomaticallySuspendBitLockerEnabled = IsAutomaticallySuspendBitLockerEnabled;

                RefreshUpdateItems(_dockIsChecked);
            }
        }

        /// <summary>
        /// This method checks if a required restart is pending after an update, and sets the UI to the state telling the user one is needed.
        /// </summary>
        /// <returns>true if there is a required restart pending</returns>
        private bool IsRequiredRestartPending()
        {
            try
            {
                // A pending reboot forces the restart-required screen and warning; callers return
                // early when this returns true.
                if (ServiceStateMonitor.IsRebootNeeded(StateMonitorFactory.GetInstance().CurrentServiceState))
                {
                    _isRestartRequired = true;
                    State = GUIUpdateProcessState.Last_Update_Requires_Restart;
                    WarningMessage = App.Current.FindResource("localSystemRestartRequiredNote") as string;
                    // When the window is configured to start minimized and the run is unattended,
                    // the application exits at once with the RebootRequired return code.
                    if (((WindowState)RALTARIOCfg.DefaultWindowState == WindowState.Minimized) &&
                        App.IsRunningUnattended)
                    {
                        App.Current.Shutdown((int)ReturnCodes.RebootRequired);
                    }
                    return true;
                }
            }
            catch (Exception exception)
            {
                // A failed state query is logged and reported as no pending restart, so startup
                // continues normally.
                _logger.Error("Exception occurred while checking if a required restart is pending.", exception);
            }

            return false;
        }

        private void CheckForServiceOperationInProgress()
        {
            try
            {
                // The restart check comes first, so a pending reboot is shown instead of resuming
                // any operation.
                if (IsRequiredRestartPending())
                {
                    return;
                }

                var serviceStateMonitor = StateMonitorFactory.GetInstance();
                if (serviceStateMonitor.IsBusy == false)
                {
                    _logger.Debug("No operation is in progress");
                    return;
                }

                // An operation is in progress
                _logger.Debug(serviceStateMonitor.BusyStateInfo);

                // Scheduled actions are never resumed in this UI, whoever owns them.
                if (serviceStateMonitor.ScheduledAction)
                {
                    _logger.Debug("A scheduled action is in progress, a continued experience is not applicable");
                    return;
                }

                // Continue UI experience with owned operations
                string owner = serviceStateMonitor.GetBusyProperty("Owner");
                // Only operations whose Owner matches this application's name are picked up; a
                // missing Owner compares as false and the operation is ignored.
                if (owner?.Equals(App.ApplicationInfo.Name) ?? false)
                {
                    ContinueUiExperienceOfOperationIfApplicable();
                }
                else
                {
                    _logger.Debug($"Ignoring the {serviceStateMonitor.OperationName} operation because it is owned by another application ({owner})");
                }
            }
            catch (Exception exception)
            {
                _logger.Error("Error occurred while checking the operation status of the service.", exception);
                // Do not rethrow because this is an information-only method call; we do not have to disrupt the app's runtime.
            }
        }

        /// <summary>
        /// This method attempts to continue the UI experience for an operation based on the operation name and service state.
        /// </summary>
        private void ContinueUiExperienceOfOperationIfApplicable()
        {
            try
            {
                var serviceStateMonitor = StateMonitorFactory.GetInstance();
                var serviceState = serviceStateMonitor.CurrentServiceState;
                // Operation names are matched exactly; a name other than these two, or an
                // operation already being cancelled, is only logged.
                if ("GetApplicableUpdatesData".Equals(serviceStateMonitor.OperationName))
                {
                    if (serviceStateMonitor.ProgressCancelRequested)
                    {
                        _logger.Debug($"Ignoring the {serviceStateMonitor.OperationName} operation because it is being canceled.");
                    }
                    else
                    {
                        _logger.Info($"Pick up at the current stage of the {serviceStateMonitor.OperationName} operation.");
                        // The flag is set before DoCheckForUpdates so that method joins the
                        // running check instead of treating the busy service as a reason to block.
                        _isGetApplicableUpdatesOperationInProgress = true;
                        DoCheckForUpdates();
                    }
                }
                else if ("ApplyUpdates".Equals(serviceStateMonitor.OperationName))
                {
                    if (serviceStateMonitor.ProgressCancelRequested)
                    {
                        _logger.Debug($"Ignoring the {serviceStateMonitor.OperationName} operation because it is being canceled.");
                    }
                    else
                    {
                        _logger.Info($"Pick up at the current stage of the {serviceStateMonitor.OperationName} operation.");
                        ProcessInProgressApplyUpdatesOperation();
                    }
                }
                else
                {
                    _logger.Info($"Ignoring the {serviceStateMonitor.OperationName} operation.");
                }
            }
            catch (Exception exception)
            {
                _logger.Error("Error occurred while attempting to continue the UI experience of an operation.", exception);
                // Do not rethrow because this is an information-only method call; we do not have to disrupt the app's runtime.
            }
        }

        /// <summary>
        /// This method processes an in-progress 'apply updates' operation.
        /// </summary>
        private void ProcessInProgressApplyUpdatesOperation()
        {
            // The in-progress flag is set only after the request data has filled the view model,
            // so a failed lookup leaves the normal busy-service handling in place.
            if (PopulateViewModelDataForApplyUpdatesOperation() == false)
            {
                _logger.Warn("Failed to populate view model data. Cannot pick up at the current stage of the operation.");
                return;
            }

            _isApplyUpdatesOperationInProgress = true;
            DoDownloadAndInstall();
        }

        /// <summary>
        /// Attempts to populate the current 'available updates', 'updates from service', and 'AutoRestart' properties for the current view model.
        /// </summary>
        private bool PopulateViewModelDataForApplyUpdatesOperation()
        {
            try
            {
                var applyUpdatesOperationRequest = GetApplyUpdatesOperationRequest();
                if (applyUpdatesOperationRequest == null)
                {
                    _logger.Warn("Unable to get valid operation request data from the service.");
                    return false;
                }

                if (applyUpdatesOperationRequest.UpdateComponents == null || applyUpdatesOperationRequest.UpdateComponents.Any() == false)
                {
                    _logger.Warn("The update components list in the operation request data from the service is null or empty.");
                    return false;
                }

                // The reboot consent the user gave when the operation started is carried over, so
                // a resumed install auto-restarts exactly as the original request asked.
                AutoRestart = applyUpdatesOperationRequest.RebootConsent;
                UpdatesFromService = applyUpdatesOperationRequest.UpdateComponents;
                AvailableUpdates = ReconstructAvailableUpdatesList(applyUpdatesOperationRequest.UpdateComponents);
                // ReconstructAvailableUpdatesList returns null only when it threw, which makes the
                // whole resume give up.
                if (AvailableUpdates == null)
                {
                    return false;
                }

                if (AvailableUpdates.Count(update => update.RequiresPowerAdapter && update.IsSelected) > 0
                    && IsSystemPowerAdapterConnected)
                {
                    _peripheralConnectionMessage = App.Current.FindResource("localPeripheralConnectionWarningMessage") as string;
                }
                return true;
            }
            catch (Exception exception)
            {
                _logger.Error("Error occurred while trying to populate the view model data for 'apply updates' operation.", exception);
                return false;
            }
        }

        /// <summary>
        /// Attempts to retrieve the current operation request data from the service.
        /// </summary>
        /// <returns>Update operation request data, if available; else null.</returns>
        private UpdatesApplyRequest GetApplyUpdatesOperationRequest()
        {
            UpdatesApplyRequest operationRequest = null;
            try
            {
                // The result is captured from inside the client callback; the as cast turns a
                // request of another type into null, which is treated as no data.
                new Torritix.App.Core.ServiceAccessor.InstanceHandler(App.ApplicationInfo).ExecuteClient(client => operationRequest = client.GetCurrentOperationRequest() as UpdatesApplyRequest, false);
                if (operationRequest == null)
                {
                    _logger.Warn("Attempt to get the current operation request data from the service returned null.");
                    return null;
                }

                // A request started by a different application is rejected so its updates are
                // never shown as this application's own.
                if (operationRequest.ApplicationName != App.ApplicationInfo.Name)
                {
                    _logger.Warn($"Application name {operationRequest.ApplicationName} in the operation request data returned by the service does not match the current application name {App.ApplicationInfo.Name}.");
                    return null;
                }

                if (operationRequest.UpdateComponents == null)
                {
                    _logger.Warn("The list of update components in the operation request data returned by the service is null.");
                    return null;
                }

                _logger.Info("Retrieved operation request data from the service. "
                    + $"Count of update components : {operationRequest.UpdateComponents.Count}, Reboot consent : {operationRequest.RebootConsent}");
                return operationRequest;
            }
            catch (Exception exception)
            {
                _logger.Error("Error occurred while getting current operation request data from the service.", exception);
                // Do not rethrow because this is an information-only method call.
                return null;
            }
        }

        /// <summary>
        /// Attempts to reconstruct and populate the view model's 'available updates' list from the provided list of update components.
        /// </summary>
        /// <param name="updateComponents">The list of updates components used in the reconstructing the 'available updates' list</param>
        /// <returns>Reconstructed list of available updates, if possible; else null.</returns>
        private List<UpdateComponentViewModel> ReconstructAvailableUpdatesList(List<TorritixUpdatePackageInfo> updateComponents)
        {
            try
            {
                // MapComponentInfoList returns an empty list in this class, so without an override
                // the rebuilt list is empty, not null.
                var reconstructed = MapComponentInfoList(updateComponents).ToUpdateComponent();
                // The service request already holds the chosen updates, so the dock choice is
                // forced on and every rebuilt item is selected to match what is being installed.
                UpdateComponentViewModel.IsDockSelected = true;
                UpdateComponentViewModel.IsPowerAdapterConnected = IsSystemPowerAdapterConnected;
                UpdateComponentViewModel.IsBitLockerOperationInProgress = IsBitLockerOperationInProgress;
                UpdateComponentViewModel.IsBitLockerEnabled = IsBitLockerEnabled;
                UpdateComponentViewModel.IsAutomaticallySuspendBitLockerEnabled = IsAutomaticallySuspendBitLockerEnabled;

                reconstructed.ForEach(update => update.IsSelected = true);

                // Recomputes the auto-restart lock message for the rebuilt list, since a selected
                // BIOS update with BitLocker and auto-suspend enabled locks the option.
                CheckIfBiosUpdateRequiresAutoRestart(reconstructed);
                return reconstructed;
            }
            catch (Exception exception)
            {
                _logger.Error("Error occurred while trying to reconstruct the 'available updates' list.", exception);
                // Do not rethrow because this is an information-only method call.
                return null;
            }
        }

        private ICommand _customizeCmd;
        public ICommand CustomizeCommand
        {
            get
            {
                if (_customizeCmd == null)
                {
                    _customizeCmd = new DelegateCommand<bool?>(DoCustomize);
                }
                return _customizeCmd;
            }
        }

        private void DoCustomize(bool? showHidden = false)
        {
            // Clearing the unattended flag stops the unattended-only exits in
            // CheckForUpdatesFinish from firing once the user has interacted; ShowDialog blocks
            // until the dialog closes.
            App.IsRunningUnattended = false;

            new CustomizeView().ShowDialog();
        }

        private DelegateCommand<Torritix_Window> _customizeCloseCmd;
        public ICommand CustomizeCloseCommand
        {
            get
            {
                if (_customizeCloseCmd == null)
                {
                    _customizeCloseCmd = new DelegateCommand<Torritix_Window>(DoCustomizeClose);
                }
                return _customizeCloseCmd;
            }
        }

        private void DoCustomizeClose(Torritix_Window dialog)
        {
            if (dialog != null)
            {
                // Setting DialogResult before Close lets the ShowDialog caller see true; a null
                // dialog is ignored.
                dialog.DialogResult = true;
                dialog.Close();
            }
        }

        private DelegateCommand _selectAllCmd;
        public ICommand SelectAllCommand
        {
            get
            {
                if (_selectAllCmd == null)
                {
                    _selectAllCmd = new DelegateCommand(SelectAllUpdates);
                }
                return _selectAllCmd;
            }
        }

        private void SelectAllUpdates()
        {
            // While the flag is set, UpdateComponent_PropertyChanged skips dependency handling and
            // refreshes, so selecting every item triggers one refresh at the end instead of one
            // per item.
            _isMultipleSelectionInProgress = true;
            // this is to combat Allow Detection of Areas to be serviced to be editable via Service Tags From RALTARIO UI
            foreach (UpdateComponentViewModel update in AvailableUpdates.Where<UpdateComponentViewModel>(update => update.IsUpdateEnabled == false))
            {
                update.IsUpdateEnabled = true;
            }

            AvailableUpdates.ForEach(update => update.IsSelected = true);

            // The flag is cleared before the final refresh so later single-item clicks are handled
            // normally again.
            _isMultipleSelectionInProgress = false;
            RefreshUpdateItems(_dockIsChecked);
        }

        /// <summary>
        /// Shared guard for bulk selection changes; SelectAllUpdates, SetUpdates, SetAllDockUpdates
        /// and HandleUpdateDependencyConstraints set it around their own changes.
        /// </summary>
        private bool _isMultipleSelectionInProgress = false;
        private bool _isBitLockerOperationInProgress;
        private bool _isBitLockerEnabled;
        private BitLockerStatusWatcher _bitLockerStatusWatcher;
        /// <summary>
        /// Holding the countdown timer in a field keeps it reachable, since a
        /// System.Threading.Timer with no references left can be collected and stop firing.
        /// </summary>
        private System.Threading.Timer _timerRestartCountdown;
        /// <summary>
        /// Set when a restart attempt fails; CanSystemRestart then disables the restart command.
        /// </summary>
        private bool _systemRestartFailed = false;

        /// <summary>
        /// This method is overridden to disable the view based on the design appearance.
        /// </summary>
        protected virtual void PostCheckForUpdatesStart()
        {
        }

        /// <summary>
        /// This method is overridden to disable the view based on the design appearance.
        /// </summary>
        protected virtual void DoDetermineUpdate()
        {
        }

        /// <summary>
        /// Determines if we have any problems with a main determine updates invalid system.
        /// </summary>
        protected virtual void PostMainDetrmineUpdates_Complete_InvalidSystem()
        {
        }

        /// <summary>
        /// This method is overridden to disable the view based on the design appearance.
        /// </summary>
        protected virtual void PostDoDownloadAndInstall()
        {
        }

        /// <summary>
        /// Determines if we have any problems with a main download updates.
        /// </summary>
        protected virtual void PostMainDownloadUpdates_Complete()
        {
        }

        /// <summary>
        /// This method is overridden to disable the view based on the design appearance.
        /// </summary>
        protected virtual void PostDoInstallDownloads()
        {
        }

        /// <summary>
        /// Displays the progress until there is a service that was currently executing an operation.
        /// </summary>
        /// <returns></returns>
        private bool BlockOnOperationInProgress()
        {
            // Returns true only when it has taken over the screen with a blocking state and
            // started monitoring; false means the caller may proceed, including when the check
            // itself throws.
            try
            {
                // Return early to avoid intrusive messaging because the service is immediately available.
                var serviceStateMonitor = StateMonitorFactory.GetInstance();
                if (serviceStateMonitor.IsAvailable)
                {
                    return false;
                }

                if (serviceStateMonitor.IsBusy)
                {
                    _logger.Info(serviceStateMonitor.BusyStateInfo);
                }

                // The screen is locked and old messages cleared before choosing the message for
                // the service's current state.
                IsUpdateOperationInProgress = true;
                ClearDisplayedMessages();

                var serviceState = serviceStateMonitor.CurrentServiceState;
                // The checks run in order, so a pending restart outranks a self or chained update,
                // which outranks a plain busy state; any other state shows no warning.
                if (IsRequiredRestartPending())
                {
                    WarningMessage = App.Current.FindResource("localSystemRestartRequired") as string;
                    ProgressText = string.Empty;
                }
                else if (ServiceStateMonitor.IsSelfOrChainedUpdate(serviceState))
                {
                    WarningMessage = App.Current.FindResource("localSelfUpdateInProgressWarning") as string;
                    ProgressText = string.Empty;
                }
                else if (ServiceStateMonitor.IsBusyState(serviceState))
                {
                    WarningMessage = App.Current.FindResource("localOperationInProgressWarning") as string;
                    // The completion text starts at 0 percent and is replaced as
                    // MonitorCurrentOperation receives progress.
                    ProgressText = string.Format(App.Current.FindResource("localOperationCompletionPercentage") as string, 0);
                }
                else
                {
                    WarningMessage = string.Empty;
                    ProgressText = string.Empty;
                }

                ProgressMinimum = 0;
                ProgressMaximum = 100;

                // A running ADR operation gets its own blocking state so the view can show a
                // different screen from other operations.
                if (serviceStateMonitor.OperationName == "ApplyDriverRestore")
                {
                    State = GUIUpdateProcessState.Blocking_On_ADR_Operation_In_Progress;
                }
                else
                {
                    State = GUIUpdateProcessState.Blocking_On_Another_Operation_In_Progress;
                }

                // Monitoring runs on a separate task, so this method returns true at once while
                // the screen stays blocked until MonitorCurrentOperation ends.
                Task.Factory.StartNew(() => MonitorCurrentOperation());
                return true;
            }
            catch (Exception exception)
            {
                _logger.Error("Error occurred while checking if the service is currently executing an operation.", exception);
                // Do not rethrow because this is an information-only method call; we do not have to disrupt the app's runtime.
                return false;
            }
        }

        /// <summary>
        /// Display the progress with the service currently executing an operation.
        /// </summary>
        /// <returns></returns>
        private async Task MonitorCurrentOperation()
        {
            try
            {
                IProgress<OperationProgress> progress = null;

                var serviceState = StateMonitorFactory.GetInstance().CurrentServiceState;
                // Progress reporting is hooked only when the service is busy; otherwise the bar
                // spins indeterminate and, while the service is starting, shows the initializing
                // text.
                if (ServiceStateMonitor.IsBusyState(serviceState))
                {
                    progress = new Progress<OperationProgress>();
                    (progress as Progress<OperationProgress>).ProgressChanged += (sender, operationProgress) =>
                    {
                        if ((App.Current != null) && (operationProgress != null))
                        {
                            // Progress is forwarded with isMainView false, so UpdateProgress
                            // changes text and values but never State while blocked.
                            UpdateProgress(operationProgress, false);
                        }
                    };
                }
                else
                {
                    Activity = ActivityState.None;
                    ProgressIsIndeterminate = true;
                    if (serviceState == ServiceStateMonitor.ServiceStates.Starting)
                    {
                        ProgressText = App.Current.FindResource("localInitializing") as string;
                    }
                }

                using (var updateClient = new Torritix.Obviria.UpdateClient.UpdateClient(App.ApplicationInfo))
                {
                    // The await lasts until the service's current operation ends;
                    // ConfigureAwait(false) means the rest of the method does not return to the
                    // captured context.
                    await updateClient.MonitorCurrentOperationProgressAsync<OperationResult>(progress, CancellationToken.None).ConfigureAwait(false);
                }

                WarningMessage = string.Empty;
                InformationMessage = App.Current.FindResource("localOperationCompletedInfo") as string;
                _logger.Info("Service operation has completed. Service is available now.");
            }
            catch (Torritix.Obviria.UpdateClient.UpdateOperationCancellationException)
            {
                WarningMessage = string.Empty;
                InformationMessage = App.Current.FindResource("localOperationCompletedInfo") as string;
                _logger.Info("Service operation has been canceled. Service is available now.");
            }
            catch (AggregateException exception)
            {
                // If the operation is canceled by another app, UpdateOperationCancellationException is wrapped inside AggregateException because of the threading model.
                if (exception.InnerException is Torritix.Obviria.UpdateClient.UpdateOperationCancellationException)
                {
                    WarningMessage = string.Empty;
                    InformationMessage = App.Current.FindResource("localOperationCompletedInfo") as string;
                    _logger.Info("Service operation has been canceled. Service is available now.");
                }
                else
                {
                    WarningMessage = App.Current.FindResource("localProblemCheckingOperationProgressWarning") as string;
                    _logger.Error("Error occurred while checking if the service operation has completed.", exception);
                    _logger.Warn("Exiting checking for service busy state.");
                }
            }
            catch (Exception exception)
            {
                WarningMessage = App.Current.FindResource("localProblemCheckingOperationProgressWarning") as string;
                _logger.Error("Error occurred while checking if the service operation has completed.", exception);
                _logger.Warn("Exiting checking for service busy state.");
            }
            finally
            {
                // Whether the operation finished, was cancelled or monitoring failed, the screen
                // always leaves the blocking state here.
                State = GUIUpdateProcessState.Blocking_Finished;
            }
        }

        /// <summary>
        /// Updates progress based on the stage, current item completion progress, item name, etc.
        /// </summary>
        /// <param name="operationProgress">Operation progress as reported by the service.</param>
        protected void UpdateProgress(OperationProgress operationProgress, bool isMainView)
        {
            var serviceState = StateMonitorFactory.GetInstance().CurrentServiceState;
            // Maps each service stage to an Activity, progress mode and text; State changes only
            // when isMainView is true, so the same method serves the blocking monitor without
            // moving the main screen.
            switch (operationProgress.Stage)
            {
                case ProgressStage.PrepareOTBA:
                    Activity = ActivityState.Initializing;
                    ProgressText = App.Current.FindResource("localInitializing") as string;
                    ProgressIsIndeterminate = true;
                    if (isMainView)
                    {
                        State = GUIUpdateProcessState.Maintenance_Check_InvColUpdate;
                    }
                    break;
                case ProgressStage.CheckingUpdatingComponents:
                    Activity = ActivityState.Initializing;
                    ProgressText = App.Current.FindResource("localLiveUpdate") as string;
                    ProgressIsIndeterminate = true;
                    if (isMainView)
                    {
                        State = GUIUpdateProcessState.Maintenance_Check_InvColUpdate;
                    }
                    break;
                case ProgressStage.ScanForUpdates:
                    Activity = ActivityState.Scanning;
                    ProgressText = App.Current.FindResource("localScanningSystem") as string;
                    ProgressIsIndeterminate = false;
                    ProgressMinimum = 0;
                    ProgressMaximum = 100;
                    if (isMainView)
                    {
                        State = GUIUpdateProcessState.Maintenance_Check_Scanning;
                    }
                    // The stage completion is scaled onto the 0 to 100 bar, so a completion of
                    // 0.42 shows as 42.
                    ProgressValue = operationProgress.Completion * 100;
                    break;
                case ProgressStage.ValidateIsvUpdates:
                case ProgressStage.PreparePdkUpdatesList:
                    Activity = ActivityState.DetermineUpdates;
                    ProgressText = App.Current.FindResource("localDetermineUpdates") as string;
                    ProgressIsIndeterminate = false;
                    ProgressMinimum = 0;
                    ProgressMaximum = 100;
                    ProgressValue = operationProgress.Completion * 100;
                    if (isMainView)
                    {
                        State = GUIUpdateProcessState.Maintenance_Check_DeterminingUpdates;
                    }
                    break;
                case ProgressStage.DownloadIsvUpdates:
                case ProgressStage.DownloadUpdates:
                    // Activity is set to Downloading first because MainDownloadUpdates_Progress
                    // ignores progress in any other activity.
                    Activity = ActivityState.Downloading;
                    ProgressIsIndeterminate = false;
                    ProgressMinimum = 0;
                    ProgressMaximum = 100;
                    MainDownloadUpdates_Progress(new DownloadProgress(operationProgress.CurrentItem, operationProgress.TotalItem,
                        operationProgress.BytesDownloaded, operationProgress.TotalBytesToDownload), isMainView);
                    if (isMainView)
                    {
                        State = GUIUpdateProcessState.Maintenance_Update_Downloading;
                    }
                    break;
                case ProgressStage.CreateRestorePoint:
                    // The status copy has trailing periods trimmed while the progress text keeps
                    // them, so the same resource reads naturally in both places.
                    InstallingStatus = (App.Current.FindResource("localCreatingRestorePoint") as string).TrimEnd('.');
                    ProgressText = App.Current.FindResource("localCreatingRestorePoint") as string;
                    ProgressIsIndeterminate = true;
                    if (isMainView)
                    {
                        State = GUIUpdateProcessState.Maintenance_Update_Installing;
                    }
                    break;
                case ProgressStage.ApplyIsvUpdates:
                case ProgressStage.ApplyUpdates:
                    Activity = ActivityState.Installing;
                    ProgressIsIndeterminate = true;
                    // Example: item 2 of 5 fills the status format with 2 and 5; the main view
                    // shows only the item name as progress text, other views show the status
                    // followed by the name in parentheses.
                    InstallingStatus = string.Format(App.Current.FindResource("localInstallingUpdates") as string, operationProgress.CurrentItem, operationProgress.TotalItem);
                    if (isMainView)
                    {
                        ProgressText = operationProgress.ItemName;
                        State = GUIUpdateProcessState.Maintenance_Update_Installing;
                    }
                    else
                    {
                        ProgressText = InstallingStatus + " (" + operationProgress.ItemName + ")";
                    }
                    break;
                default:
                    // Unknown stages only log a warning and leave the current progress display
                    // untouched.
                    _logger.Warn($"Unexpected progress stage {operationProgress.Stage}");
                    break;
            }
        }

        /// <summary>
        /// A delegatecommand to exit the blocking state and return to the default state.
        /// </summary>
        private ICommand _exitBlockingCmd;

        /// <summary>
        /// Read-only property that delegates the ExitBlockingState command.
        /// </summary>
        public ICommand ExitBlockingCommand
        {
            get
            {
                if (_exitBlockingCmd == null)
                {
                    _exitBlockingCmd = new DelegateCommand(DoExitBlocking);
                }
                return _exitBlockingCmd;
            }
        }

        /// <summary>
        /// Defines the functionality that occurs when the ExitBlockingState command-bound control is fired.
        /// </summary>
        public void DoExitBlocking()
        {
            // Unlocks the UI, clears both message bands and returns to the Welcome screen after a
            // blocking period.
            IsUpdateOperationInProgress = false;

            WarningMessage = string.Empty;
            InformationMessage = string.Empty;
            State = GUIUpdateProcessState.Welcome;
        }

        /// <summary>
        /// A delegatecommand to call CheckForUpdates
        /// </summary>
        private ICommand _checkForUpdatesCmd;

        /// <summary>
        /// Read-only command that delegates a command to check for the latest updates.
        /// </summary>
        public ICommand CheckForUpdatesCommand
        {
            get
            {
                if (_checkForUpdatesCmd == null)
                {
                    // CanCheckForUpdates returns false while an update operation is in progress.
                    _checkForUpdatesCmd = new DelegateCommand(DoCheckForUpdates, CanCheckForUpdates, true);
                }
                return _checkForUpdatesCmd;
            }
        }

        /// <summary>
        /// Read-Write property that contains the last command previously used.
        /// </summary>
        public ICommand RetryLastCommand
        {
            get
            {
                // The getter logs on every read, including reads made by bindings.
                _logger.Info("Setting the property value of RetryLastCommand: " + DateTime.Now);
                return _lastCmd;
            }
            private set
            {
                _logger.Info("RetryLastCommand: " + value);
                SetProperty(ref _lastCmd, value, "RetryLastCommand");
            }
        }

        private ICommand _lastCmd;

        /// <summary>
        /// Delegatecommand that checks whether or not all Dock updates are selected for install.
        /// </summary>
        private DelegateCommand<bool> _selectAllDockUpdatesCommand;

        /// <summary>
        /// Read-only command that delegates whether we should have ll Dock updates included in our list to update.
        /// </summary>
        public ICommand SelectAllDockUpdatesCommand
        {
            get
            {
                if (_selectAllDockUpdatesCommand == null)
                {
                    _selectAllDockUpdatesCommand = new DelegateCommand<bool>(DoSelectAllDockUpdates);
                }
                return _selectAllDockUpdatesCommand;
            }
        }

        /// <summary>
        /// Defines the functionality of selecting all Dock updates to be installed when the "Select all DOCK updates" command is fired.
        /// </summary>
        /// <param name="newval">True if the box is clicked on, false if not.</param>
        private void DoSelectAllDockUpdates(bool newval)
        {
            // Only a check selects the dock updates; unchecking leaves item selections as they are
            // and just rebuilds the lists with the dock box off.
            if (newval == true)
            {
                SetAllDockUpdates(newval);
            }
            RefreshUpdateItems(newval);
        }

        /// <summary>
        /// Method that sets all updates that are Dock updates to install enabled and checked by default.
        /// </summary>
        /// <param name="newval">True if the box is clicked on, false if not.</param>
        private void SetAllDockUpdates(bool newval)
        {
            // Selects every dock update, then selects every item in each urgency group that
            // contains at least one dock update; the bulk flag stops each selection from
            // triggering dependency handling and a refresh.
            List<UpdateComponentViewModel> dockUpdates = GetDockUpdates(AvailableUpdates);
            if (dockUpdates != null && dockUpdates.Count > 0)
            {
                _isMultipleSelectionInProgress = true;
                bool canSelectAllCritical = false;
                bool canSelectAllSecurity = false;
                bool canSelectAllRecommended = false;
                bool canSelectAllOptional = false;
                // Urgency values outside the four known groups fall to default and mark no group
                // for selection.
                dockUpdates.ForEach(update =>
                {
                    update.IsSelected = newval;

                    switch (update.Info.Urgency)
                    {
                        case ComponentUrgencyType.Critical:
                            canSelectAllCritical = true;
                            break;
                        case ComponentUrgencyType.Recommended:
                            canSelectAllRecommended = true;
                            break;
                        case ComponentUrgencyType.Optional:
                            canSelectAllOptional = true;
                            break;
                        case ComponentUrgencyType.Security:
                            canSelectAllSecurity = true;
                            break;
                        default:
                            break;
                    }
                });

                if (canSelectAllCritical)
                {
                    CriticalList.ForEach(update => update.IsSelected = true);
                }
                // With the dock box checked and dock items among the recommended updates, only
                // those dock items are selected and enabled; otherwise the whole recommended group
                // is selected.
                if (canSelectAllRecommended)
                {
                    // get updates marked as important
                    if (DockIsChecked)
                    {
                        if (RecommendedList.Any(update => update.Info.IsDockUpdate))
                        {
                            // only do the important updates
                            foreach (UpdateComponentViewModel update in RecommendedList.Where<UpdateComponentViewModel>(update => DockIsChecked).Where<UpdateComponentViewModel>(update => update.Info.IsDockUpdate))
                            {
                                update.IsSelected = true;
                                update.IsUpdateEnabled = true;
                            }
                        }
                        else
                        {
                            // do all
                            RecommendedList.ForEach(update => update.IsSelected = true);
                        }
                    }
                    else
                    {
                        // do all
                        RecommendedList.ForEach(update => update.IsSelected = true);
                    }
                }
                if (canSelectAllOptional)
                {
                    OptionalList.ForEach(update => update.IsSelected = true);
                }

                if (canSelectAllSecurity)
                {
                    SecurityList.ForEach(update => update.IsSelected = true);
                }

                _isMultipleSelectionInProgress = false;
            }
        }

        private DelegateCommand _downloadAndInstallCommand;
        public ICommand DownloadAndInstallCommand
        {
            get
            {
                if (_downloadAndInstallCommand == null)
                {
                    _downloadAndInstallCommand = new DelegateCommand(DoDownloadAndInstall, CanDownloadAndInstall);
                }
                return _downloadAndInstallCommand;
            }
        }

        private bool CanDownloadAndInstall()
        {
            // With no list loaded the command stays enabled; once a list exists, at least one item
            // must be selected.
            bool canInstall = true;
            if (AvailableUpdates != null)
            {
                canInstall = AvailableUpdates.Count(component => component.IsSelected) > 0;
            }
            return canInstall;
        }

        private void DoDownloadAndInstall()
        {
            try
            {
                // A resumed apply operation skips the busy check, because the busy service is
                // running this application's own operation.
                if (!_isApplyUpdatesOperationInProgress && BlockOnOperationInProgress())
                {
                    return;
                }

                // The BitLocker watcher is stopped for the rest of the operation; LoadUpdates
                // starts it again with fresh values when a new list is loaded.
                _bitLockerStatusWatcher?.StopWatcher();

                IsUpdateOperationInProgress = true;
                // Recording this command lets a retry button rerun download and install after a
                // failure.
                RetryLastCommand = this.DownloadAndInstallCommand;

                App.IsRunningUnattended = false;
                _cancelInProgress = false;

                WarningMessage = string.Empty;
                PowerAdapterMessage = string.Empty;
                DockSelectedMessage = string.Empty;
                AutoRestartOptionLockedMessage = string.Empty;
                SelfUpdateFoundInfoMessage = string.Empty;

                _logger.Info("Download latest Updates and Install");

                // The derived view model's hook performs the actual download and install; this
                // method only prepares the screen.
                PostDoDownloadAndInstall();
            }
            catch (Exception ex)
            {
                _logger.Error("Error Occurred.", ex);
            }
        }

        /// <summary>
        /// A callback method to process events after the application determines updates that need to be installed.
        /// </summary>
        /// <param name="availableUpdates"></param>
        /// <param name="modelSupported"></param>
        public void DetermineUpdates_Complete(List<ComponentInfo> availableUpdates, bool modelSupported = true, string report = null)
        {
            try
            {
                _logger.Info("Determining Updates for Install is Completed");

                IsUpdateOperationInProgress = false;
                LockAutoRestartOption = false;

                // Results are used only while still determining updates, so a result arriving
                // after a cancel or another stage change is dropped.
                if (this.Activity == ActivityState.DetermineUpdates)
                {
                    // The raw list is kept before loading so later filter passes and LoadUpdates
                    // work from the same data.
                    _serviceUpdate = availableUpdates;
                    LoadUpdates(availableUpdates);
                    int numberAvailableUpdates = 0;

                    numberAvailableUpdates = AvailableUpdates.Count(component => component.IsSelected);

                    // modelSupported chooses which hook runs: the normal completion hook or the
                    // invalid-system hook.
                    if (modelSupported)
                    {
                        PostMainDetermineUpdates_Complete();
                    }
                    else
                    {
                        PostMainDetrmineUpdates_Complete_InvalidSystem();
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Exception Occurred.", ex);
            }
        }

        private void LoadUpdates(List<ComponentInfo> components)
        {
            // AvailableUpdates is replaced with an empty list before the try, so it is never null
            // afterwards, even if loading fails.
            AvailableUpdates = new List<UpdateComponentViewModel>();
            try
            {
                UpdateComponentViewModel.IsPowerAdapterConnected = IsSystemPowerAdapterConnected;
                // BitLocker values are read once and reused both for the item flags and for
                // restarting the watcher, so the watcher's baseline matches what the items were
                // built with.
                bool isBitLockerOperationInProgress = IsBitLockerOperationInProgress;
                UpdateComponentViewModel.IsBitLockerOperationInProgress = isBitLockerOperationInProgress;
                bool isBitLockerEnabled = IsBitLockerEnabled;
                UpdateComponentViewModel.IsBitLockerEnabled = isBitLockerEnabled;
                UpdateComponentViewModel.IsAutomaticallySuspendBitLockerEnabled = IsAutomaticallySuspendBitLockerEnabled;

                // The components parameter is not read; the list comes from _serviceUpdate, which
                // DetermineUpdates_Complete sets to the same list just before calling this.
                List<ComponentInfo> _filteredComponent = _serviceUpdate;

                // In inclusive mode only inventory components are considered.
                if (Settings.UpdateFilter.FilterApplicableMode.ToString() == FilterApplicableModes.Inclusive.ToString())
                {
                    _filteredComponent = _filteredComponent.AsParallel().Where(c => c.IsInventoryComponent).ToList();
                }
                // Components with an empty name are dropped before view models are built.
                List<ComponentInfo> filteredComponentInfos = _filteredComponent.FindAll(update => update.Name.Length > 0);

                AvailableUpdates = filteredComponentInfos.ToUpdateComponent();

                // sort Criticals at the top.
                AvailableUpdates.Sort(delegate (UpdateComponentViewModel lower, UpdateComponentViewModel higher)
                {
                    // first level sort is by urgency level, then by name
                    return ((int)lower.Info.Urgency - (int)higher.Info.Urgency) * 1000 + string.Compare(lower.Info.Name, higher.Info.Name);
                });

                // Handlers are attached after IsSelected is set, so the initial selection of every
                // item does not trigger dependency handling or a refresh.
                AvailableUpdates.ForEach(update =>
                {
                    update.IsSelected = true;
                    update.PropertyChanged += UpdateComponent_PropertyChanged;
                });

                // The watcher resumes with the values just used, so it reports only changes made
                // after this load.
                _bitLockerStatusWatcher?.StartWatcher(isBitLockerOperationInProgress, isBitLockerEnabled);
            }
            catch (Exception ex)
            {
                _logger.Error("Exception Occurred.", ex);
            }
        }

        /// <summary>
        /// Ends a check: status decides the screen, message and application return code, and in a
        /// minimized-by-default configuration the application may exit afterwards.
        /// </summary>
        protected void CheckForUpdatesFinish(FinishStatus status, ExtendedApplicableUpdatesData extendedApplicableUpdatesData = null)
        {
            try
            {
                _logger.Info("Finishing the Latest Update Check");

                ClearDisplayedMessages();

                IsUpdateOperationInProgress = false;
                _isGetApplicableUpdatesOperationInProgress = false;
                // Completion is recorded and both in-progress flags cleared before the status
                // handling, so the screen is unlocked whatever happens below.
                _isDetermineUpdateCompleted = true;

                ReturnCodes appReturnCode = ReturnCodes.Success;
                int availableUpdatesCount = 0;
                switch (status)
                {
                    case FinishStatus.Success:
                        // The success path rebuilds the lists, and the return-code count is the
                        // number of selected updates.
                        RefreshUpdateItems();

                        availableUpdatesCount = AvailableUpdates != null ? AvailableUpdates.Count(update => update.IsSelected) : 0;
                        break;
                    case FinishStatus.Error:
                        State = GUIUpdateProcessState.Maintenance_Update_Complete;
                        // Errors leave the result screen protected from settings events, except in
                        // the case handled just below.
                        _supressEventHandlerStateChanges = true;
                        if (extendedApplicableUpdatesData != null)
                        {
                            var returnCode = extendedApplicableUpdatesData.GetReturnCode();
                            // When every result was removed by a filter, the protection is dropped
                            // again so a later filter change can start a new check.
                            if ((returnCode == Torritix.Obviria.Update.ExtendedApplicableUpdatesData.ScanReturnCodes.AllResultRemovedByPreviousFilter) ||
                                (returnCode == Torritix.Obviria.Update.ExtendedApplicableUpdatesData.ScanReturnCodes.AllResultRemovedByFilter))
                            {
                                _supressEventHandlerStateChanges = false;
                            }
                            DisplayScanResult(extendedApplicableUpdatesData);
                        }
                        appReturnCode = ReturnCodes.ScanError;
                        break;
                    case FinishStatus.NetworkError:
                        State = GUIUpdateProcessState.Maintenance_Update_Complete;
                        _supressEventHandlerStateChanges = true;
                        if (extendedApplicableUpdatesData != null)
                        {
                            DisplayAuxiliaryResult(extendedApplicableUpdatesData);
                        }
                        appReturnCode = ReturnCodes.ScanError;
                        break;
                    // A cancelled check returns to Welcome; the count stays 0 and the return code
                    // stays Success.
                    case FinishStatus.Cancel:
                        _cancelInProgress = false;
                        State = GUIUpdateProcessState.Welcome;
                        break;
                    default:
                        break;
                }

                // For backward compatibility, allow scan and catalog errors to shut down in unattended mode
                if ((WindowState)RALTARIOCfg.DefaultWindowState == WindowState.Minimized)
                {
                    // Both branches exit only when no selected updates remain; example: a scan
                    // error leaves the count at 0 and exits with ScanError, while a successful
                    // check with 3 selected updates keeps running.
                    if (App.IsRunningUnattended && ((AutomationModes)Settings.Schedule.AutomationMode == AutomationModes.DownloadAndNotify))
                    {
                        if (availableUpdatesCount == 0)
                        {
                            // Shutdown goes through the dispatcher captured in Initialize, since
                            // this method can be reached from a callback thread.
                            _uiDispatcher.Invoke(() =>
                            {
                                App.Current.Shutdown((int)appReturnCode);
                            });
                        }
                    }
                    else if (availableUpdatesCount == 0)
                    {
                        _uiDispatcher.Invoke(() =>
                        {
                            App.Current.Shutdown((int)appReturnCode);
                        });
                    }
                }

                // Clearing Activity last makes any later callback for this check fail its Activity
                // test.
                Activity = ActivityState.None;
            }
            catch (Exception ex)
            {
                _logger.Error("Exception Occurred.", ex);
            }
        }

        /// <summary>
        /// Rebuilds everything derived from AvailableUpdates: message texts, the dock checkbox, the
        /// four urgency lists with their checked, enabled and visible flags, State and the
        /// auto-restart lock; isChecked is the dock choice to apply.
        /// </summary>
        private void RefreshUpdateItems(bool isChecked = true)
        {
            try
            {
                _logger.Info("Refresh the available updates list.");

                ClearDisplayedMessages();
                // NOTE: need to set the property this way, otherwise the property changed event will not be fired.
                SetProperty(ref _peripheralConnectionMessage, "PeripheralConnectionMessage", "State", "AvailableUpdates");

                List<UpdateComponentViewModel> updateComponentViewModelsForCurrentReleaseID = new List<UpdateComponentViewModel>();
                int updateCount = 0;
                // NOTE: need to set the property this way, otherwise the property changed event will not be fired.
                SetProperty(ref _availableUpdates, AvailableUpdates, "RefreshUpdateItems");
                if (AvailableUpdates != null)
                {
                    updateCount = AvailableUpdates.Count();
                }

                if (updateCount > 0)
                {
                    // Prerequisite check
                    if (GetSelected(AvailableUpdates).Any(update => update.IsPrerequisite == true))
                    {
                        PrerequisiteMessage = ResourceLookUps.LoadResource<String>("localPrereqFoundWarning", App.Current);
                    }
                    else
                    {
                        PrerequisiteMessage = string.Empty;
                    }

                    // Power adapter requirement check
                    if (AvailableUpdates.Count(update => update.RequiresPowerAdapter == true) > 0
                        && IsSystemPowerAdapterConnected == false)
                    {
                        PowerAdapterMessage = ResourceLookUps.LoadResource<String>("localPowerAdapterWarning", App.Current);
                    }
                    // The dock box is hidden by default and shown again only when dock updates
                    // exist.
                    DockIsVisible = false;

                    // Get Dock updates
                    List<UpdateComponentViewModel> dockCandidates = GetDockUpdates(AvailableUpdates);
                    if (dockCandidates != null && dockCandidates.Count > 0)
                    {
                        DockIsVisible = true;
                        DockList = dockCandidates;
                        DockIsEnabled = true;

                        // always check it.
                        DockIsChecked = isChecked;

                        // check for updates that are marked as important
                        if (DockList.Any(x => x.IsInstallAllowedDockUpdates == false))
                        {
                            // patches are disabled so don't continue
                            if (isChecked == true)
                            {
                                DockIsChecked = false;
                            }
                            DockIsEnabled = false;
                        }

                        // set the user's choice value
                        UpdateComponentViewModel.IsDockSelected = DockIsChecked;
                    }
                    else
                    {
                        // Without dock updates the box is forced off and disabled.
                        if (isChecked == true)
                        {
                            DockIsChecked = false;
                        }
                        DockIsEnabled = false;
                    }
                    DockCheckedAndVisible = GetIsDockCheckedAndVisible();
                }
                else
                {
                    // No updates found.
                    SetProperty(ref _state, GUIUpdateProcessState.Maintenance_Update_Complete, "State", "DockSelectedMessage");
                    ScanResult = ResourceLookUps.LoadResource<String>("localSystemUpToDate", App.Current);
                    return;
                }

                // for each category, refresh updates
                {
                    // Each urgency block follows the same rules: visible if its filter level is
                    // on, forced visible while the dock box is checked and any item has a
                    // dependency or is a dock update; checked when any item is selected; disabled
                    // when empty; locked while the dock box is checked if it holds a dock update.
                    CriticalIsVisible = Settings.UpdateFilter.RecommendedLevel.IsCriticalUpdatesSelected;
                    List<UpdateComponentViewModel> updatesOfCriticalRecommendation = GetUpdates(AvailableUpdates, ComponentUrgencyType.Critical);
                    if (DockIsChecked)
                    {
                        if (updatesOfCriticalRecommendation.Any(x => x.HasDependency || x.IsDependency || x.Info.IsDockUpdate))
                        {
                            CriticalIsVisible = true;
                        }
                    }
                    if (CriticalIsVisible)
                    {
                        CriticalList = updatesOfCriticalRecommendation;
                        List<UpdateComponentViewModel> selectedUpdates = GetSelected(updatesOfCriticalRecommendation);
                        CriticalIsChecked = selectedUpdates.Count > 0;
                        if (updatesOfCriticalRecommendation.Count > 0)
                        {
                            if (updatesOfCriticalRecommendation.Any(update => update.Info.IsDockUpdate))
                            {
                                CriticalIsEnabled = !DockIsChecked;
                            }
                            else
                            {
                                CriticalIsEnabled = true;
                            }
                        }
                        else
                        {
                            CriticalIsEnabled = false;
                        }
                    }
                    else
                    {
                        // Hidden groups have their existing list emptied in place, since a hidden
                        // group's old list is not replaced.
                        CriticalList.Clear();
                    }
                }
                {
                    SecurityIsVisible = Settings.UpdateFilter.RecommendedLevel.IsSecurityUpdatesSelected;
                    List<UpdateComponentViewModel> updatesOfSecurityRecommendation = GetUpdates(AvailableUpdates, ComponentUrgencyType.Security);
                    if (DockIsChecked)
                    {
                        if (updatesOfSecurityRecommendation.Any(x => x.HasDependency || x.IsDependency || x.Info.IsDockUpdate))
                        {
                            SecurityIsVisible = true;
                        }
                    }
                    if (SecurityIsVisible)
                    {
                        SecurityList = updatesOfSecurityRecommendation;
                        List<UpdateComponentViewModel> selectedUpdates = GetSelected(updatesOfSecurityRecommendation);
                        SecurityIsChecked = selectedUpdates.Count > 0;
                        if (updatesOfSecurityRecommendation.Count > 0)
                        {
                            if (updatesOfSecurityRecommendation.Any(update => update.Info.IsDockUpdate))
                            {
                                SecurityIsEnabled = !DockIsChecked;
                            }
                            else
                            {
                                SecurityIsEnabled = true;
                            }
                        }
                        else
                        {
                            SecurityIsEnabled = false;
                        }
                    }
                    else
                    {
                        SecurityList.Clear();
                    }
                }
                {
                    RecommendedIsVisible = Settings.UpdateFilter.RecommendedLevel.IsRecommendedUpdatesSelected;
                    List<UpdateComponentViewModel> updatesOfRecommendedRecommendation = GetUpdates(AvailableUpdates, ComponentUrgencyType.Recommended);
                    if (DockIsChecked)
                    {
                        if (updatesOfRecommendedRecommendation.Any(x => x.HasDependency || x.IsDependency || x.Info.IsDockUpdate))
                        {
                            RecommendedIsVisible = true;
                        }
                    }
                    if (RecommendedIsVisible)
                    {
                        RecommendedList = updatesOfRecommendedRecommendation;
                        List<UpdateComponentViewModel> selectedUpdates = GetSelected(updatesOfRecommendedRecommendation);
                        RecommendedIsChecked = selectedUpdates.Count > 0;
                        if (updatesOfRecommendedRecommendation.Count > 0)
                        {
                            if (updatesOfRecommendedRecommendation.Any(update => update.Info.IsDockUpdate))
                            {
                                RecommendedIsEnabled = !DockIsChecked;
                            }
                            else
                            {
                                RecommendedIsEnabled = true;
                            }
                        }
                        else
                        {
                            RecommendedIsEnabled = false;
                        }
                    }
                    else
                    {
                        RecommendedList.Clear();
                    }
                }
                {
                    OptionalIsVisible = Settings.UpdateFilter.RecommendedLevel.IsOptionalUpdatesSelected;
                    List<UpdateComponentViewModel> updatesOfOptionalRecommendation = GetUpdates(AvailableUpdates, ComponentUrgencyType.Optional);
                    if (DockIsChecked)
                    {
                        if (updatesOfOptionalRecommendation.Any(x => x.HasDependency || x.IsDependency || x.Info.IsDockUpdate))
                        {
                            OptionalIsVisible = true;
                        }
                    }
                    if (OptionalIsVisible)
                    {
                        OptionalList = updatesOfOptionalRecommendation;
                        List<UpdateComponentViewModel> selectedUpdates = GetSelected(updatesOfOptionalRecommendation);
                        OptionalIsChecked = selectedUpdates.Count > 0;
                        if (updatesOfOptionalRecommendation.Count > 0)
                        {
                            if (updatesOfOptionalRecommendation.Any(update => update.Info.IsDockUpdate))
                            {
                                OptionalIsEnabled = !DockIsChecked;
                            }
                            else
                            {
                                OptionalIsEnabled = true;
                            }
                        }
                        else
                        {
                            OptionalIsEnabled = false;
                        }
                    }
                    else
                    {
                        OptionalList.Clear();
                    }
                }

                // The list state is written through the field, so only State and
                // DockSelectedMessage are announced.
                if (updateCount > 0)
                {
                    SetProperty(ref _state, GUIUpdateProcessState.Maintenance_Check_AvailableUpdates, "State", "DockSelectedMessage");
                }

                if (AvailableUpdates.Count(update => update.RequiresPowerAdapter == true) > 0)
                {
                    SetProperty(ref _peripheralConnectionMessage, PeripheralConnectionMessage, "PeripheralConnectionMessage", "AvailableUpdates");
                }

                // The BIOS warning is set only when a BIOS update is selected; it is stored but
                // the getter shows it only on the available-updates screen.
                if (AvailableUpdates.Any(x => x.Info.UpdateType == ComponentUpdateType.BIOS && x.IsSelected == true))
                {
                    BIOSRebootWarning = ResourceLookUps.LoadResource<String>("localBIOSRebootWarningMessage", App.Current);
                }

                // The check needs a selected self update, but the count compares against all
                // items; example: three items with only the self update selected still shows the
                // "with other updates" text.
                if (AvailableUpdates.Count(update => update.IsSelfUpdate == true && update.IsSelected == true) > 0)
                {
                    if (AvailableUpdates.Count > 1)
                    {
                        SelfUpdateFoundInfoMessage = ResourceLookUps.LoadResource<String>("localSelfUpdateWithOtherUpdatesInfo", App.Current);
                    }
                    else
                    {
                        SelfUpdateFoundInfoMessage = ResourceLookUps.LoadResource<String>("localSelfUpdateWithNoOtherUpdatesInfo", App.Current);
                    }
                }

                // Recomputes the auto-restart lock message for the current selection.
                CheckIfBiosUpdateRequiresAutoRestart(AvailableUpdates);
            }
            catch (Exception ex)
            {
                _logger.Error("Exception Occurred.", ex);
            }
        }

        private void DisplayScanResult(ExtendedApplicableUpdatesData extendedApplicableUpdatesData)
        {
            // Maps the scan return code to a resource string for ScanResult; both filter-removal
            // codes share one text and any unknown code shows the generic check-error text.
            switch (extendedApplicableUpdatesData.GetReturnCode())
            {
                case Torritix.Obviria.Update.ExtendedApplicableUpdatesData.ScanReturnCodes.NoSystemID:
                    ScanResult = ResourceLookUps.LoadResource<String>("localScanNoSystemID", App.Current);
                    break;
                case Torritix.Obviria.Update.ExtendedApplicableUpdatesData.ScanReturnCodes.NoAvailableCatalog:
                    ScanResult = ResourceLookUps.LoadResource<String>("localScanNoAvailableCatalog", App.Current);
                    break;
                case Torritix.Obviria.Update.ExtendedApplicableUpdatesData.ScanReturnCodes.ScanSystemNotSupportedByAvailableCatalogs:
                    ScanResult = ResourceLookUps.LoadResource<String>("localScanSystemNotSupportedByAvailableCatalogs", App.Current);
                    break;
                case Torritix.Obviria.Update.ExtendedApplicableUpdatesData.ScanReturnCodes.SystemNotSupportedByCatalogs:
                    ScanResult = ResourceLookUps.LoadResource<String>("localScanSystemNotSupportedByCatalogs", App.Current);
                    break;
                case Torritix.Obviria.Update.ExtendedApplicableUpdatesData.ScanReturnCodes.InventoryCollectionFailed:
                    ScanResult = ResourceLookUps.LoadResource<String>("localScanInventoryCollectionFailed", App.Current);
                    break;
                case Torritix.Obviria.Update.ExtendedApplicableUpdatesData.ScanReturnCodes.UpdateDownloadError:
                    ScanResult = ResourceLookUps.LoadResource<String>("localScanDownloadError", App.Current);
                    break;
                case Torritix.Obviria.Update.ExtendedApplicableUpdatesData.ScanReturnCodes.AllResultRemovedByFilter:
                case Torritix.Obviria.Update.ExtendedApplicableUpdatesData.ScanReturnCodes.AllResultRemovedByPreviousFilter:
                    ScanResult = ResourceLookUps.LoadResource<String>("localScanAllResultRemovedByFilter", App.Current);
                    break;
                default:
                    ScanResult = ResourceLookUps.LoadResource<String>("localCheckForUpdatesErrorWarningMessage", App.Current);
                    break;
            }

            // Auxiliary flags are shown after the main result in every case.
            DisplayAuxiliaryResult(extendedApplicableUpdatesData);
        }

        private void DisplayAuxiliaryResult(ExtendedApplicableUpdatesData extendedApplicableUpdatesData)
        {
            // Only the first matching flag is shown, in this order; a network error goes to
            // WarningMessage while the other two go to AuxilaryScanMessages.
            if (extendedApplicableUpdatesData.TestAnyAuxiliaryFlags(Torritix.Obviria.Update.ExtendedApplicableUpdatesData.AuxiliaryScanCodes.NetworkConnectionError))
            {
                WarningMessage = ResourceLookUps.LoadResource<String>("localNetworkConnectionErrorMessage", App.Current);
            }
            else if (extendedApplicableUpdatesData.TestAnyAuxiliaryFlags(Torritix.Obviria.Update.ExtendedApplicableUpdatesData.AuxiliaryScanCodes.SecurityCheckWinVerifyError))
            {
                AuxilaryScanMessages = ResourceLookUps.LoadResource<String>("localScanSystemSecurityError", App.Current);
            }
            else if (extendedApplicableUpdatesData.TestAnyAuxiliaryFlags(Torritix.Obviria.Update.ExtendedApplicableUpdatesData.AuxiliaryScanCodes.UrlWhitelistMatchFIPS232))
            {
                AuxilaryScanMessages = ResourceLookUps.LoadResource<String>("localScanFIPSWarning", App.Current);
            }
        }

        private void CheckIfBiosUpdateRequiresAutoRestart(List<UpdateComponentViewModel> updateList)
        {
            // The message is cleared first, so it disappears as soon as the selection or BitLocker
            // state no longer calls for it.
            AutoRestartOptionLockedMessage = string.Empty;
            if (updateList == null)
            {
                return;
            }

            // BitLocker is queried live here and can throw; callers that catch exceptions log it
            // and stop their refresh.
            if (updateList.Any(x => x.Info.UpdateType == ComponentUpdateType.BIOS && x.IsSelected == true) && IsBitLockerEnabled && IsAutomaticallySuspendBitLockerEnabled)
            {
                AutoRestartOptionLockedMessage = ResourceLookUps.LoadResource<String>("localAutoRestartOptionLockedDueToBitLockerWarningMessage", App.Current);
            }
        }

        private void ClearDisplayedMessages()
        {
            WarningMessage = string.Empty;
            BIOSRebootWarning = string.Empty;
            AuxilaryScanMessages = string.Empty;
            PrerequisiteMessage = string.Empty;
            PowerAdapterMessage = string.Empty;
            DockSelectedMessage = string.Empty;
            // This assignment and the dock one above only raise notifications, because both
            // messages are computed by their getters.
            PeripheralConnectionMessage = string.Empty;
            AutoRestartOptionLockedMessage = string.Empty;
            SelfUpdateFoundInfoMessage = string.Empty;
            SelfUpdatePendingWarningMessage = string.Empty;
        }

        /// <summary>
        /// Gets the number of updates being downloaded
        /// </summary>
        /// <param name="progress">The progress of the downloads.</param>
        protected void MainDownloadUpdates_Progress(DownloadProgress progress, bool isMainView = true)
        {
            // Progress arriving when not downloading, for example after a cancel, is ignored.
            if (this.Activity != ActivityState.Downloading)
                return;

            //bytes for progress
            if (progress.TotalBytes > 0)
            {
                ProgressIsIndeterminate = false;

                ProgressMinimum = 0;
                ProgressMaximum = 100; // due to progress processed as percentages can't use max value
                // Example: 25 MB of 100 MB gives 25; the logged percentage uses two decimals.
                double progressValue = (double)progress.DownloadedBytes / (double)progress.TotalBytes * 100;

                _logger.Info(String.Format("Download Progress: {0} of {1} ({2:F2}% complete overall)", progress.CurrentDownloads, progress.TotalDownloads, progressValue));

                ProgressValue = progressValue;
                var progressValuesFormat = App.Current.FindResource("localDownloadBytesTransferredFormat") as string;
                String bytesTransferredText = String.Format(progressValuesFormat,
                    _byteSizeConverter.Convert(progress.DownloadedBytes.ToString(), typeof(string), null, System.Globalization.CultureInfo.CurrentUICulture),
                    _byteSizeConverter.Convert(progress.TotalBytes.ToString(), typeof(string), null, System.Globalization.CultureInfo.CurrentUICulture));

                string downloadingStatusFormat = App.Current.FindResource("localDownloading") as string;
                // The status shows download counts, for example item 3 of 7, independently of the
                // byte-based bar.
                DownloadingStatus = String.Format(downloadingStatusFormat, progress.CurrentDownloads, progress.TotalDownloads);

                // The main view shows only bytes transferred; other views put the counts and the
                // bytes on one line.
                if (isMainView)
                {
                    ProgressText = bytesTransferredText;
                }
                else
                {
                    ProgressText = DownloadingStatus + "  " + bytesTransferredText;
                }
            }
            else // for prepare and indeterminant states
            {
                ProgressIsIndeterminate = true;
                ProgressText = App.Current.FindResource("localIndeterminateDownloading") as string;
            }
        }

        /// <summary>
        /// Displays information saying the downloads are ready for install, and finishes in the final state waiting for user input.
        /// </summary>
        /// <param name="failuresOccurred"></param>
        /// <param name="hasFailedDependency"></param>
        protected void MainDownloadsReadyForInstall(bool failuresOccurred, bool hasFailedDependency)
        {
            _logger.Info("Downloads are Ready for Install");

            // Note: This needs to be updated if the title has any string variables
            string notificationTitle = App.Current.FindResource("localDownloadedUpdatesReadyTrayAlert") as string;

            // Exactly one ready download uses its own text; zero or more than one use the numbered
            // format.
            if (this.DownloadedUpdates.Count == 1)
            {
                DownloadsReadyStatus = App.Current.FindResource("localOneDownloadedUpdateReady") as string;
            }
            else
            {
                DownloadsReadyStatus = String.Format(App.Current.FindResource("localNumDownloadedUpdatesReady") as string, DownloadedUpdates.Count);
            }

            if (failuresOccurred)
            {
                // No successful downloads at all leads to the total-failure screen and note.
                if (DownloadedUpdates.Count == 0)
                {
                    State = GUIUpdateProcessState.Maintenance_Update_Downloads_TotalFail;
                    string downloadError = App.Current.FindResource("localDownloadTotalFailure") as string;
                    WarningMessage = App.Current.FindResource("localDownloadTotalFailureNote") as string;
                }
                else
                {
                    State = GUIUpdateProcessState.Maintenance_Update_Downloads_PartialFail;
                    // Example: 5 requested and 3 downloaded gives a failure count of 2, choosing
                    // the plural note filled with 2; the dependency variant is used when a failed
                    // item was a dependency.
                    int failureCount = _numberOfInstallUpdates - DownloadedUpdates.Count;
                    if (failureCount == 1)
                    {
                        string downloadReadyErrorStatus = App.Current.FindResource("localOneDownloadedUpdatesReadyWithFailures") as string;
                        WarningMessage = App.Current.FindResource("localOneDownloadedUpdatesReadyWithFailuresNote") as string;
                    }
                    else
                    {
                        string DownloadReadyWithFailures = String.Format(App.Current.FindResource("localNumDownloadedUpdatesReadyWithFailures") as string, failureCount);
                        if (hasFailedDependency)
                        {
                            WarningMessage = String.Format(App.Current.FindResource("localNumDownloadedDependencyUpdatesReadyWithFailuresNote") as string, failureCount);
                        }
                        else
                        {
                            WarningMessage = String.Format(App.Current.FindResource("localNumDownloadedUpdatesReadyWithFailuresNote") as string, failureCount);
                        }
                    }
                }
            }
            else
            {
                // Without failures the downloads-ready screen waits for the user to install.
                State = GUIUpdateProcessState.Maintenance_Update_DownloadsReady;
            }

            // Clearing Activity ends the Downloading phase so late download progress is ignored.
            this.Activity = ActivityState.None;

        }

        /// <summary>
        /// Determines once we are finished installing the updates by
        /// showing a message with missed updates and display which state
        /// you are stopped at.
        /// </summary>
        /// <param name="status">The status of the update.</param>
        protected void InstallUpdatesFinished(FinishStatus status)
        {
            _logger.Info("Finished installing the updates with status" + status.ToString());

            // The screen is unlocked and the spinner hidden first, whatever the status.
            IsUpdateOperationInProgress = false;
            ProgressTextSpinnerIsVisible = false;
            // Restore the peripheral connection warning, in case changing the state to 'Finished' has cleared it.
            PeripheralConnectionMessage = string.Empty;
            string notificationTitle = String.Empty;
            switch (status)
            {
                case FinishStatus.Success:
                    // A success needing a restart goes to the restart screen; otherwise the
                    // complete screen, with a warning when the BIOS password was wrong.
                    if (_isRestartRequired)
                    {
                        State = GUIUpdateProcessState.Maintenance_Update_CompleteWithRestart;
                    }
                    else
                    {
                        if (_isIncorrectBIOSPassword)
                        {
                            State = GUIUpdateProcessState.Maintenance_Update_Complete;
                            WarningMessage = App.Current.FindResource("biosInstallErrorIncorrectPasswordWarningMessage") as string;
                        }
                        else
                        {
                            State = GUIUpdateProcessState.Maintenance_Update_Complete;
                        }
                    }
                    _supressEventHandlerStateChanges = true;
                    // The summary snapshots the counters as they stand at this moment.
                    UpdateResult = new UpdateResult(_numberOfInstallUpdates,
                        _numberOfInstallSuccessful, _numberOfInstallFailed, _isRestartRequired);
                    break;
                case FinishStatus.Error:
                    State = GUIUpdateProcessState.Maintenance_Update_Error;
                    _supressEventHandlerStateChanges = true;
                    WarningMessage = App.Current.FindResource("localInstallUpdatesErrorWarningMessage") as string;
                    break;
                case FinishStatus.NetworkError:
                    State = GUIUpdateProcessState.Maintenance_Update_Error;
                    _supressEventHandlerStateChanges = true;
                    WarningMessage = App.Current.FindResource("localNetworkConnectionErrorMessage") as string;
                    break;
                case FinishStatus.Cancel:
                    _cancelInProgress = false;
                    notificationTitle = App.Current.FindResource("localInstallationCancelled") as string;
                    // A cancel before installing starts returns to the list or to Welcome; a
                    // cancel during Installing shows a summary because some updates may already be
                    // installed.
                    switch (Activity)
                    {
                        case ActivityState.PreparingForInstallation:
                        case ActivityState.Downloading:
                        case ActivityState.PreInstallation:
                            {
                                // A resumed operation has no list the user built in this session,
                                // so it goes back to Welcome.
                                if (_isApplyUpdatesOperationInProgress)
                                {
                                    _logger.Info("Install operation was canceled. Launching back into 'Welcome' screen rather than 'Selected Updates' screen.");
                                    State = GUIUpdateProcessState.Welcome;
                                }
                                else
                                {
                                    // The list is rebuilt with the current dock choice before the
                                    // state switches back to it.
                                    RefreshUpdateItems(_dockIsChecked);
                                    State = GUIUpdateProcessState.Maintenance_Check_AvailableUpdates;
                                }
                            }
                            break;
                        case ActivityState.Installing:
                            {
                                if (_isRestartRequired)
                                {
                                    State = GUIUpdateProcessState.Maintenance_Update_CompleteWithRestart;
                                }
                                else
                                {
                                    State = GUIUpdateProcessState.Maintenance_Update_Complete;
                                }
                                _supressEventHandlerStateChanges = true;
                                UpdateResult = new UpdateResult(_numberOfInstallUpdates,
                                    _numberOfInstallSuccessful, _numberOfInstallFailed, _isRestartRequired);
                                if (IsShowCancelWarning)
                                {
                                    WarningMessage = notificationTitle;
                                }
                                else
                                {
                                    WarningMessage = string.Empty;
                                }
                            }
                            break;
                        default:
                            {
                            }
                            break;
                    }
                    break;
                default:
                    break;
            }

            // The countdown starts only when a restart is needed and the user agreed to automatic
            // restart.
            if (_isRestartRequired && AutoRestart)
            {
                SetSystemForAutoRestart();
            }

            if (_hasPendingSelfUpdate)
            {
                if (_numberOfInstallUpdates > 1)
                {
                    SelfUpdatePendingWarningMessage = App.Current.FindResource("localPendingSelfUpdateWithOtherUpdatesWarning") as string;
                }
                else
                {
                    SelfUpdatePendingWarningMessage = App.Current.FindResource("localPendingSelfUpdateWithNoOtherUpdatesWarning") as string;
                }
            }

            // Both flags are cleared last, after the cancel branch above has used
            // _isApplyUpdatesOperationInProgress and Activity.
            Activity = ActivityState.None;
            _isApplyUpdatesOperationInProgress = false;
        }

        private void DoSelectAllOptionalUpdates(bool newValue)
        {
            SetUpdates(newValue, true, ComponentUrgencyType.Optional);
        }

        private void DoSelectAllRecommendedUpdates(bool newValue)
        {
            SetUpdates(newValue, true, ComponentUrgencyType.Recommended);
        }

        private void DoSelectAllCriticalUpdates(bool newValue)
        {
            SetUpdates(newValue, true, ComponentUrgencyType.Critical);
        }

        private void DoSelectAllSecurityUpdates(bool newValue)
        {
            SetUpdates(newValue, true, ComponentUrgencyType.Security);
        }

        private void SetUpdates(bool newValue, bool configOnly, ComponentUrgencyType componentUrgency)
        {
            // Enables disabled items of the given urgency and sets all of them to newValue under
            // the bulk flag, then refreshes once; dependency rules are not applied to these
            // changes.
            List<UpdateComponentViewModel> updates = GetUpdates(AvailableUpdates, componentUrgency);
            _isMultipleSelectionInProgress = true;

            // this is to combat Allow Detection of Areas to be serviced to be editable via Service Tags From RALTARIO UI
            foreach (UpdateComponentViewModel update in updates.Where<UpdateComponentViewModel>(update => update.IsUpdateEnabled == false))
            {
                update.IsUpdateEnabled = true;
            }

            updates.ForEach(update => update.IsSelected = newValue);

            _isMultipleSelectionInProgress = false;
            RefreshUpdateItems(_dockIsChecked);
        }

        private List<UpdateComponentViewModel> GetUpdates(List<UpdateComponentViewModel> updates, ComponentUrgencyType componentUrgency)
        {
            // Returns a new list, so clearing or replacing it later leaves AvailableUpdates as it
            // is.
            return updates.FindAll(update => update.Info.Urgency == componentUrgency);
        }

        private void SystemRestartCountDown(Object state = null)
        {
            try
            {
                // Runs on a timer thread every 30 seconds; once the deadline has passed it
                // attempts the restart, otherwise it updates the remaining-time text.
                if (DateTime.Now > _restartAfterTime)
                {
                    DoSystemRestart();
                }
                else
                {
                    TimeSpan differenceRestartTime = _restartAfterTime - DateTime.Now;
                    // TimeSpan.Minutes is the whole-minute part only: 14 min 40 s shows 14, and
                    // anything under a minute shows the few-seconds text.
                    if (differenceRestartTime.Minutes == 0)
                    {
                        AutoRestartMessage = App.Current.FindResource("localAutomaticRebootFewSec") as string;
                    }
                    else
                    {
                        AutoRestartMessage = String.Format(App.Current.FindResource("localNumAutomaticRebootMinutes") as string, differenceRestartTime.Minutes);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error Occurred", ex);
                // A countdown failure is reported to the main view model as an application error.
                App.Current.ViewModelLocator.MainViewModel.ApplicationError(ApplicationErrorType.StartupError, false);
            }
        }

        /// <summary>
        /// A delegatecommand to call AppShutdown
        /// </summary>
        private DelegateCommand _restartCmd;

        /// <summary>
        /// Read-only property returns a delegatecommand for AppShutdown()
        /// </summary>
        public ICommand SystemRestartCommand
        {
            get
            {
                if (_restartCmd == null)
                {
                    _restartCmd = new DelegateCommand(DoSystemRestart, CanSystemRestart);
                }
                return _restartCmd;
            }
        }

        private bool CanSystemRestart()
        {
            return !_systemRestartFailed;
        }

        private void DoSystemRestart()
        {
            try
            {
                // On success the application exits with Success through the UI dispatcher, because
                // the timer callback is not on the UI thread.
                if (Reboot())
                {
                    _uiDispatcher.Invoke(() =>
                    {
                        App.Current.Shutdown((int)ReturnCodes.Success);
                    });
                }
                else
                {
                    // A failed restart disables the restart command, removes the countdown text
                    // and shows the reboot error instead.
                    _systemRestartFailed = true;
                    AutoRestartMessage = string.Empty;
                    WarningMessage = App.Current.FindResource("localRebootError") as string;
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error Occurred.", ex);
            }
        }

        /// <summary>
        /// Performs a restart and returns if it was successful.
        /// </summary>
        /// <returns>Whether we performed the restart.</returns>
        private bool Reboot()
        {
            // The result turns true only if the Reboot call inside the callback returns without
            // throwing; if the callback never runs it stays false.
            bool rebootResult = false;

            var serviceHandler = new ServiceHandler<IWin32_OperatingSystem>(ServiceFactoryPool.Get("WindowsManagement.Principal"));
            serviceHandler.ExecuteCommand(operatingSystem =>
            {
                try
                {
                    operatingSystem.Reboot();
                    rebootResult = true;
                }
                catch (Exception ex)
                {
                    _logger.Error("Error Occurred.", ex);
                    rebootResult = false;
                }
            }, 3);

            return rebootResult;
        }

        /// <summary>
        /// Determines if we can run a check for updates.
        /// </summary>
        /// <returns>True if we are not currently executing an update operation, false if we are</returns>
        private bool CanCheckForUpdates()
        {
            return !IsUpdateOperationInProgress;
        }

        /// <summary>
        /// Gets the selected updates of the given list.
        /// </summary>
        /// <returns>List of the selected updates.</returns>
        private List<UpdateComponentViewModel> GetSelected(List<UpdateComponentViewModel> updates)
        {
            // Returns a new list of selected items; the count of this list drives each group's
            // checked state.
            return updates.FindAll(update => update.IsSelected);
        }

        /// <summary>
        /// Determines whether or not we have selected updates that are classified as Dock ones
        /// </summary>
        /// <param name="updates">List of updates to extract from.</param>
        /// <returns>List of Dock updates</returns>
        private List<UpdateComponentViewModel> GetDockUpdates(List<UpdateComponentViewModel> updates)
        {
            // Never returns null: a null or empty input gives an empty list.
            List<UpdateComponentViewModel> dockUpdates = new List<UpdateComponentViewModel>();
            if (updates != null && updates.Count > 0)
            {
                dockUpdates = updates.FindAll(update => update.Info.IsDockUpdate);
            }

            return dockUpdates;
        }

        /// <summary>
        /// Starts the entire update process over without issue
        /// </summary>
        private void StartOver()
        {
            try
            {
                _cancelInProgress = false;
                // Only an Empty state moves to Welcome; any other screen is left in place while
                // the flags and progress text are reset.
                if (this.State == GUIUpdateProcessState.Empty)
                {
                    State = GUIUpdateProcessState.Welcome;
                }
                _supressEventHandlerStateChanges = false;
                ProgressText = string.Empty;
            }
            catch (Exception ex)
            {
                _logger.Error("Exception Occurred.", ex);
            }
        }

        /// <summary>
        /// Displays the check for updates method.
        /// </summary>
        private void DoCheckForUpdates()
        {
            try
            {
                if (IsRequiredRestartPending())
                {
                    // Service has pending / required restart
                    // System should boot with service in rebootpending state and have UI show that
                    return;
                }

                // A check this application started earlier is joined directly; otherwise a busy
                // service blocks the screen and this check is abandoned.
                if (!_isGetApplicableUpdatesOperationInProgress && BlockOnOperationInProgress())
                {
                    return;
                }

                // Invalid filter settings stop the check with a warning before any state is
                // locked.
                if (App.Current.ViewModelLocator.FilterSettingsViewModel.ValidateFiltersApplied() == false)
                {
                    this.WarningMessage = ResourceLookUps.LoadResource<String>("localUpdateFilterMandatoryFieldDesc", App.Current);
                    return;
                }

                IsUpdateOperationInProgress = true;
                App.IsRunningUnattended = false;
                _logger.Info("Check for latest updates");

                // BitLocker status is logged at the start of each interactive check; a failure
                // there is caught below and the check does not start.
                LogBitLockerStatus();

                CheckForUpdatesStart();
                // Clearing the flag lets settings events act again once a new check has begun.
                _supressEventHandlerStateChanges = false;
            }
            catch (Exception ex)
            {
                _logger.Error("Exception Occurred.", ex);
            }
        }
        /// <summary>
        /// Starts the check for updates.
        /// </summary>
        private void CheckForUpdatesStart()
        {
            try
            {
                _logger.Info("Checking for latest updates");

                // Recording the command lets a retry rerun the check.
                RetryLastCommand = CheckForUpdatesCommand;

                _cancelInProgress = false;
                WarningMessage = string.Empty;

                string checkUpdatesMsg = (String)App.Current.FindResource("localCheckingForUpdates");
                // The derived hook performs the check; this method only resets the screen and
                // retry command.
                PostCheckForUpdatesStart();
            }
            catch (Exception ex)
            {
                _logger.Error("Exception Occurred.", ex);
            }
        }

        /// <summary>
        /// Occurs when a change to the PropertyChanged
        /// event is recognized in the Update Component.
        /// </summary>
        /// <param name="sender">The object being changed.</param>
        /// <param name="e">The property being changed.</param>
        void UpdateComponent_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                _logger.Info("UpdateComponent PropertyChanged: " + e.PropertyName);

                switch (e.PropertyName)
                {
                    case "IsSelected":
                        // apply and test if updates are required
                        if (!_isMultipleSelectionInProgress)
                        {
                            // The release ID of the item just changed is remembered before its
                            // dependencies are applied.
                            _selectedReleaseID = ((UpdateComponentViewModel)sender).Info.ReleaseID;
                            // Dependency changes are applied first, and the single refresh
                            // afterwards shows their combined result.
                            HandleUpdateDependencyConstraints(((UpdateComponentViewModel)sender).Info);
                            RefreshUpdateItems(_dockIsChecked);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Exception Occurred.", ex);
            }
        }

        /// <summary>
        /// Updates the Dependency of the component being selected to install.
        /// </summary>
        /// <param name="componentInfo">Component information obtained from the component that will be checked to determine if a dependency is aplicable to it.</param>
        private void HandleUpdateDependencyConstraints(ComponentInfo componentInfo)
        {
            try
            {
                // The bulk flag stops the selection changes made below from re-entering this
                // handler; the finally clears it even when an identifier fails to parse.
                _isMultipleSelectionInProgress = true;
                // Example: if two entries share the component's identifier and either is selected,
                // the component counts as selected.
                var componentForCurrentReleaseIDSelected = AvailableUpdates.Where(item => // finding all software components selected so we can
                                                    {   // find the Ids we want to check our dependencies for.
                                                        return item.Info.SoftwareComponent.Identifier == componentInfo.SoftwareComponent.Identifier;
                                                    }).Any(update => update.IsSelected);

                // Dependants are always updated: enabled when the component is selected, disabled
                // otherwise, and deselected either way.
                if (componentInfo.Dependency.RequiredBy?.Any() == true)
                {
                    UpdateRequiredByList(componentInfo.Dependency.RequiredBy, componentForCurrentReleaseIDSelected);
                }
                if (componentInfo.Dependency.Requires?.Any() == true)
                {
                    // Required components are pulled in only when the component is now selected;
                    // deselecting does not deselect them.
                    if (componentForCurrentReleaseIDSelected)
                    {
                        UpdateRequiresList(componentInfo.Dependency.Requires);
                    }
                }
            }
            finally
            {
                _isMultipleSelectionInProgress = false;
            }
        }

        /// <summary>
        /// Updates the list of components being checked for requirements needed for the selected component(s).
        /// </summary>
        /// <param name="requiresList">List of components that are being checked to install."/></param>
        private void UpdateRequiresList(List<Guid> requiresList)
        {
            // Selects every available update whose identifier matches a required GUID, then
            // follows that update's own requirements. Example: A requires B and B requires C
            // selects both B and C; matching stops at the first entry for each GUID.
            foreach (Guid guid in requiresList)
            {
                foreach (UpdateComponentViewModel update in AvailableUpdates)
                {
                    if (Guid.Parse(update.Info.SoftwareComponent.Identifier) == guid)
                    {
                        update.IsSelected = true;
                        if (update.Info.Dependency.Requires?.Any() != true)
                        {
                            break;
                        }
                        UpdateRequiresList(update.Info.Dependency.Requires);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Updates the list of components that depend on the selected component(s).
        /// </summary>
        /// <param name="requiredByList">List of components to determine which ones depend on the currently selected ones.</param>
        /// <param name="checkedStatus">Indication of whether this method is doing a selection check or determining a check on the component being currently looked at.</param>
        private void UpdateRequiredByList(List<Guid> requiredByList, bool checkedStatus)
        {
            // Deselects each dependant and sets its enabled state to checkedStatus, then follows
            // its own dependants. Example: C required by B and B required by A, deselecting C
            // deselects and disables B and A.
            foreach (Guid child in requiredByList)
            {
                foreach (UpdateComponentViewModel update in AvailableUpdates)
                {
                    if (Guid.Parse(update.Info.SoftwareComponent.Identifier) == child)
                    {
                        update.IsUpdateEnabled = checkedStatus;
                        update.IsSelected = false;
                        if (update.Info.Dependency.RequiredBy?.Any() != true)
                        {
                            break;
                        }
                        UpdateRequiredByList(update.Info.Dependency.RequiredBy, checkedStatus);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Exits the application.
        /// </summary>
        private void DoExit()
        {
            App.Current.Shutdown((int)ReturnCodes.Success);
        }

        private async void CancelMaintenanceOperation()
        {
            // The flag is set before the service call so the command disables at once; the
            // service's outcome is expected through CancelMaintenanceOperation_Callback.
            _cancelInProgress = true;
            await new Torritix.App.Core.ServiceAccessor.InstanceHandler(App.ApplicationInfo).ExecuteClientTask(client => client.CancelCurrentOperation(), false);
        }

        protected void DoCancelMaintenanceOperation()
        {
            // A cancel already in progress makes repeated calls return without changing the
            // screen.
            if (_cancelInProgress)
            {
                return;
            }

            try
            {
                App.IsRunningUnattended = false;

                _liveUpdate = new InventoryComponentUpdate(_completedCallback, _fatalErrorCallback);

                WarningMessage = string.Empty;
                AuxilaryScanMessages = string.Empty;
                PrerequisiteMessage = string.Empty;
                PowerAdapterMessage = string.Empty;
                DockSelectedMessage = string.Empty;
                PeripheralConnectionMessage = string.Empty;
                SelfUpdateFoundInfoMessage = string.Empty;

                // The cancelling text with an indeterminate bar stays until a finish method
                // replaces it.
                ProgressText = App.Current.FindResource("localCancelling") as string;
                ProgressIsIndeterminate = true;
                _cancelInProgress = true;
            }
            catch (Exception ex)
            {
                _logger.Info("Exception Occurred.", ex);
            }
        }

        private bool CanCancelMaintenanceOperation()
        {
            return !_cancelInProgress;
        }

        protected void CancelMaintenanceOperation_Callback()
        {
            try
            {
                _logger.Info("CancelMaintenanceOperation_Callback");

                // Routes the cancel by the current activity: check-phase activities end through
                // CheckForUpdatesFinish, install-phase activities through InstallUpdatesFinished,
                // anything else is ignored.
                switch (Activity)
                {
                    case ActivityState.Initializing:
                    case ActivityState.Scanning:
                    case ActivityState.DetermineUpdates:
                        {
                            CheckForUpdatesFinish(FinishStatus.Cancel);
                        }
                        break;
                    case ActivityState.Downloading:
                    case ActivityState.Installing:
                    case ActivityState.PreInstallation:
                    case ActivityState.PreparingForInstallation:
                        {
                            InstallUpdatesFinished(FinishStatus.Cancel);
                        }
                        break;
                    default:
                        {
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                _logger.Info("Exception Occurred.", ex);
            }
        }

        private DelegateCommand _advancedDriverRestoreCommand;
        public ICommand AdvancedDriverRestoreCommand
        {
            get
            {
                if (_advancedDriverRestoreCommand == null)
                {
                    _advancedDriverRestoreCommand = new DelegateCommand(DoAdvancedDriverRestore);
                }
                return _advancedDriverRestoreCommand;
            }
        }
        private DelegateCommand _cancelRestoreCommand;
        public ICommand CancelRestoreCommand
        {
            get
            {
                if (_cancelRestoreCommand == null)
                {
                    _cancelRestoreCommand = new DelegateCommand(CancelRestoreOperation, CanCancelRestoreOperation);
                }
                return _cancelRestoreCommand;
            }
        }

        /// <summary>
        /// Asks the service to cancel the current operation.
        /// </summary>
        private void CancelRestoreOperation()
        {
            // Unlike the maintenance cancel, this call is synchronous and does not set
            // _cancelInProgress itself.
            new Torritix.App.Core.ServiceAccessor.InstanceHandler(App.ApplicationInfo).ExecuteClient(client => client.CancelCurrentOperation(), false);
        }

        /// <summary>
        /// Cancels any restore operations at certain stages that have been prompted to cancel by the user
        /// when using the UI or CLI to bypass doing the entire check set of updates for ADR.
        /// </summary>
        protected void DoCancelRestoreOperation()
        {
            _logger.Info("Canceling the Restore Operation");
            App.IsRunningUnattended = false;

            WarningMessage = string.Empty;

            ProgressText = App.Current.FindResource("localCancelling") as string;
            ProgressIsIndeterminate = true;
            _cancelInProgress = true;
            try
            {
                // The restore is finished as cancelled right away, on the calling thread.
                RestoreFinished(FinishStatus.Cancel);
            }
            catch (Exception ex)
            {
                // The activity is added to the exception data so the log shows which stage the
                // cancel interrupted.
                ex.Data.Add("ActivitytState", Activity.ToString());
                _logger.Error("Exception Occurred.", ex);
            }
        }

        /// <summary>
        /// This method is overridden to disable the view based on the design appearance.
        /// Works on an overridable method defined in MainView.
        /// </summary>
        private void DoAdvancedDriverRestore()
        {
            // The derived hook starts the restore sequence; this class only provides the command.
            PostDoAdvancedDriverRestore();
        }

        /// <summary>
        /// Checks for the IC update for the first stage of ADR
        /// </summary>
        protected void RestoreCheckICUpdate()
        {
            try
            {
                // The two restore callbacks are passed to the overridable inventory step; with the
                // base no-op neither is ever invoked.
                UpdateInventoryCollector(RestoreCheckICUpdate_Complete, RestoreCheckICUpdate_Failed);
            }
            catch (Exception ex)
            {
                _logger.Error("Exception Occurred.", ex);
            }
        }

        /// <summary>
        /// Calls this method once restore check for new Inventory Collector update is completed.
        /// </summary>
        /// <param name="result">The result of an Internal update.</param>
        protected void RestoreCheckICUpdate_Complete(InternalUpdateResults result)
        {
            PostRestoreCheckICUpdate();
        }

        /// <summary>
        /// Calls this method if the operation fails in restoring the check update for IC.
        /// </summary>
        /// <param name="exception">Exception saying what occurred in the error.</param>
        private void RestoreCheckICUpdate_Failed(Exception exception)
        {
            // A failure counts only while still initializing; later or stale failures are ignored.
            if (this.Activity != ActivityState.Initializing)
            {
                return;
            }
            PostActionFailures();
        }

        /// <summary>
        /// Calls this method to wait for the progress of the restore scan from the System scan.
        /// </summary>
        /// <param name="result">How far along the scan is (0-100).</param>
        private void RestoreScanSystem_Progress(ScanProgress result)
        {
            // Example: 3 of 12 components gives 25.
            float progressPercent = ((float)result.CompletedInvComponents / (float)result.TotalInvComponents) * 100;

            ProgressValue = progressPercent;
            // During a cancel the bar is left indeterminate, so the value changes but is not shown
            // as determinate.
            if (!_cancelInProgress)
            {
                ProgressIsIndeterminate = false;
            }
            _logger.Info("Scan System Progress: " + progressPercent);
        }

        /// <summary>
        /// Get the value of the driver pack for the system from WISP asynchronously.
        /// </summary>
        /// <param name="result">The diver cabinet result, obtaned from the driver pack.</param>
        /// <param name="package">The driver pack from using ADR.</param>
        private void RestoreDetermineDriverCab_Complete(DetermineSystemDriverLibraryResult result, DriverPackage package)
        {
            _drivercabPackage = package;
            _drivercabRetrieveResult = result;
            // Success downloads the located library; the three not-found results go to the
            // not-found hook; any other value is reported as a failure.
            switch (result)
            {
                case DetermineSystemDriverLibraryResult.Success:
                    RestoreDownloadDriverCab(false);
                    break;
                case DetermineSystemDriverLibraryResult.OperatingSystemNotFound:
                case DetermineSystemDriverLibraryResult.LibraryNotFound:
                case DetermineSystemDriverLibraryResult.SystemNotFound:
                    PostOsNotFound();
                    break;
                default:
                    RestoreDetermineDriverCab_Failed(new ArgumentException("Unknown driver cab retrieve result"));
                    break;
            }
        }

        /// <summary>
        /// Send a notification showing the user that a determination to find a driver cab failed to succeed.
        /// </summary>
        /// <param name="ex">A log detailing why the driver cab was not able to be downloaded when using ADR.</param>
        private void RestoreDetermineDriverCab_Failed(Exception ex)
        {
            // A failure counts only while still locating the library.
            if (this.Activity != ActivityState.LocateDriverLibrary)
            {
                return;
            }
            PostActionFailures();
        }

        /// <summary>
        /// Download the cab for the restore driver library.
        /// </summary>
        /// <param name="isRetry">Determines whether this method is actually running as a retry.</param>
        protected void RestoreDownloadDriverCab(bool isRetry)
        {
            // Resets the bar and counters to a single-item download, then picks the source: a
            // retry, the package located for this system, or the configured CabPath.
            _logger.Info("Restoring the download for driver cab");

            ProgressMinimum = 0;
            ProgressMaximum = 100;
            ProgressValue = 0;
            ProgressIsIndeterminate = false;

            this.Activity = ActivityState.Downloading;
            State = GUIUpdateProcessState.Restore_Downloading;
            // The library counts as one item for the install counters.
            _numberOfInstallUpdates = 1;
            _numberOfInstallProgress = 1;

            ProgressText = App.Current.FindResource("localStartingDownload") as string;

            try
            {
                if (isRetry)
                {
                    DownloadDriverLibraryRetry(RestoreDownloadDriverCab_Complete, RestoreDownloadDriverCab_Progress, RestoreDownloadDriverCab_Failed);
                }
                else if (Settings.AdvancedDriverRestore.CabPath.ToString().ToUpper().Equals("$TORRITIX$".ToUpper()))
                {
                    DownloadDriverLibrary(_drivercabPackage, RestoreDownloadDriverCab_Complete, RestoreDownloadDriverCab_Progress, RestoreDownloadDriverCab_Failed, false);
                }
                else
                {
                    // Otherwise the configured CabPath replaces the package path before the
                    // download starts.
                    _drivercabPackage.Path = Settings.AdvancedDriverRestore.CabPath.ToString();
                    DownloadDriverLibrary(_drivercabPackage, RestoreDownloadDriverCab_Complete, RestoreDownloadDriverCab_Progress, RestoreDownloadDriverCab_Failed, false);
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Exception Occurred.", ex);
                // A synchronous error from the download start is treated like a reported failure.
                RestoreDownloadDriverCab_Failed(ex);
            }
        }

        /// <summary>
        /// Finds the download progress for the driver cabinet.
        /// </summary>
        /// <param name="progress">How far along the download process is.</param>
        protected void RestoreDownloadDriverCab_Progress(DownloadProgress progress)
        {
            if (this.Activity != ActivityState.Downloading)
                return;

            // Example: 0 of 0 bytes gives NaN, and that update is skipped so the bar and text keep
            // their last values.
            double progressValue = (double)progress.DownloadedBytes / (double)progress.TotalBytes * 100;
            _logger.Info(String.Format("Download Status: {0} of {1} ({2:F2}% complete overall)", progress.CurrentDownloads, progress.TotalDownloads, progressValue));
            if (!Double.IsNaN(progressValue))
            {
                ProgressValue = progressValue;
                var progressValuesFormat = App.Current.FindResource("localDownloadBytesTransferredFormat") as string;
                ProgressText = String.Format(progressValuesFormat,
                    _byteSizeConverter.Convert(progress.DownloadedBytes.ToString(), typeof(string), null, System.Globalization.CultureInfo.CurrentUICulture),
                    _byteSizeConverter.Convert(progress.TotalBytes.ToString(), typeof(string), null, System.Globalization.CultureInfo.CurrentUICulture));
            }
        }

        /// <summary>
        /// Sends a notification giving feedback to the user that the driver cabinet download has failed.
        /// </summary>
        /// <param name="exception">A log detailing what caused the download to not be able to complete.</param>
        private void RestoreDownloadDriverCab_Failed(Exception exception)
        {
            _logger.Info("Restore Download Driver Cab Failed");
            // A failure after the activity has moved on, for example after a cancel, is ignored.
            if (this.Activity != ActivityState.Downloading)
            {
                return;
            }
            PostActionFailures();
        }

        /// <summary>
        /// Sends a notification to the user that the scanning of the System has failed
        /// and why this occurred.
        /// </summary>
        /// <param name="exception">A log detailing what caused the scan to not be able to complete.</param>
        private void RestoreScanSystem_Failed(Exception exception)
        {
            _logger.Info("Restore Scan System Failed");
            if (this.Activity != ActivityState.Scanning)
            {
                return;
            }
            PostActionFailures();
        }

        /// <summary>
        /// Verifies the driver library; overridden by the derived view models.
        /// </summary>
        /// <param name="path">The path of the driver library.</param>
        /// <param name="completeCallback">A callback sent when the complete message is found with the validation message.</param>
        /// <param name="errorCallback">An error message sent stored in the callback if it fails.</param>
        protected virtual void VerifyDriverLibrary(String path, ValidateDriverLibraryComplete completeCallback, FatalError errorCallback)
        {

        }

        /// <summary>
        /// This method is overridden to disable the view based on the design appearance.
        /// </summary>
        protected virtual void PostRestoreCheckICUpdate_Complete()
        {
        }

        /// <summary>
        /// This method is overridden to disable the view based on the design appearance.
        /// </summary>
        protected virtual void PostRestoreScanSystem_Complete()
        {
        }

        /// <summary>
        /// This method is overridden to disable the view based on the design appearance.
        /// </summary>
        protected virtual void PostRestoreDownloadDriverCabComplete(String localFilePath)
        {
        }

        /// <summary>
        /// This method is overridden to disable the view based on the design appearance.
        /// </summary>
        protected virtual void PostRestoreValidateCabComplete(String path)
        {
        }

        /// <summary>
        /// This method is overridden to disable the view based on the design appearance.
        /// </summary>
        protected virtual void DriverLibraryExtract(String path, DriverLibraryExtractComplete completeCallback,
            FatalError errorCallback)
        {
        }

        /// <summary>
        /// This method is overridden to disable the view based on the design appearance.
        /// </summary>
        protected virtual void PostRestoreExtractDriverCabComplete(List<ReleaseDriverInfo> drivers)
        {
        }

        /// <summary>
        /// This method is overridden to disable the view based on the design appearance.
        /// </summary>
        protected virtual void InstallInfDrivers(InstallInfDriversComplete completeCallback,
            FatalError errorCallback,
            InstallInfDriversProgress progressCallback,
            InfDriverInstallComplete driverCompleteCallback,
            InfDriverStateChange driverStateChangeCallback,
            List<ReleaseDriverInfo> drivers)
        {
        }

        /// <summary>
        /// This method is overridden to disable the view based on the design appearance.
        /// </summary>
        protected virtual void PostRestoreApplyDriversComplete()
        {
        }

        /// <summary>
        /// Determines if a scan of the system is needed to restore the system.
        /// </summary>
        protected void RestoreScanSystem()
        {
            _logger.Info("ScanSystem Start");
            // When no scan is needed the method goes straight to the post-scan step and reports
            // that no scan was performed.
            if (IsScanSystemRequired)
            {
                _logger.Info("New System Scan Required");

                string scanningSystemString = (String)App.Current.FindResource("localScanningSystem");
                ProgressIsIndeterminate = true;
                ProgressMinimum = 0;
                ProgressMaximum = 100;
                ProgressValue = 0;
                ProgressText = scanningSystemString;
                this.Activity = ActivityState.Scanning;
                State = GUIUpdateProcessState.Restore_Scanning;

                try
                {
                    ScanSystem(RestoreScanSystem_Complete, RestoreScanSystem_Progress, RestoreScanSystem_Failed);
                }
                catch (Exception ex)
                {
                    _logger.Error("Exception Occurred.", ex);
                    RestoreScanSystem_Failed(ex);
                }
            }
            else
            {
                _logger.Info("System Scan Skipped");
                RestorePostScan(false);
            }
        }

        /// <summary>
        /// Retries the download of the library.
        /// </summary>
        private void DoRetryRestoreDownload()
        {
            _logger.Info("DoRetryRestoreDownload");
            // Clearing the cancel flag and warning before the hook lets the retried download run
            // and be cancelled again.
            _cancelInProgress = false;
            WarningMessage = string.Empty;

            PostDoRetryRestoreDownload();
        }

        /// <summary>
        /// Determines if a scan was completed without failure in the system.
        /// </summary>
        /// <param name="result">The result of the current system scan.</param>
        private void RestoreScanSystem_Complete(ScanResults result)
        {
            _logger.Info("ScanSystem_Complete Start");
            // Only a completion while still scanning is handled; the bar is pushed to 100 before
            // the result is judged.
            if (this.Activity == ActivityState.Scanning)
            {
                ScanExitStates state = result.ExitState;
                ProgressValue = 100;
                // Failure and Unknown exit states are both treated as a failed scan.
                if (state == ScanExitStates.Failure || state == ScanExitStates.Unknown)
                {
                    RestoreScanSystem_Failed(new ApplicationException("Scan process failed"));
                }
                else
                {
                    PostRestoreScanSystem_Complete();
                }
            }
        }

        /// <summary>
        /// Finds the information pertaining to the post system scan.  If our driver library
        /// is not set to find the library path then we initiate the driver library path
        /// search for the path of the library.
        /// </summary>
        /// <param name="scanPerformed">Whether we needed to scan the system first.</param>
        protected void RestorePostScan(bool scanPerformed)
        {
            IMainViewModel model = App.Current.ViewModelLocator.MainViewModel;
            _logger.Info("RestorePostScan Start");
            // The main view model is told the inventory changed only after a real scan.
            if (scanPerformed)
            {
                model.SystemInventoryChanged(this);
            }

            // The marker value means the library must first be located for this system; any other
            // CabPath is downloaded directly.
            if (Settings.AdvancedDriverRestore.CabPath.ToString().Equals("$TORRITIX$", StringComparison.InvariantCultureIgnoreCase))
            {
                try
                {
                    _logger.Info("Need to determine driver cab file to download");

                    ProgressText = (String)App.Current.FindResource("localLocateDriverLibrary");
                    ProgressIsIndeterminate = true;
                    this.Activity = ActivityState.LocateDriverLibrary;
                    // The downloading state is shown while the library is being located.
                    State = GUIUpdateProcessState.Restore_Downloading;

                    DetermineSystemDriverLibrary(RestoreDetermineDriverCab_Complete, RestoreDetermineDriverCab_Failed);
                }
                catch (Exception ex)
                {
                    _logger.Error("Error Occurred.", ex);
                    RestoreDetermineDriverCab_Failed(ex);
                }
            }
            else
            {
                _logger.Info("Download user specified cab file");
                RestoreDownloadDriverCab(false);
            }
        }

        /// <summary>
        /// Runs checks to determine once the complete driver cab library download completes,
        /// and if it fails then display a message giving feedback to the user.
        /// </summary>
        /// <param name="status">Result status from the download.</param>
        /// <param name="localFilePath">The path of the local file.</param>
        private void RestoreDownloadDriverCab_Complete(DownloadStatus status, String localFilePath)
        {
            _logger.Info("DownloadUpdates_Complete");
            if (this.Activity != ActivityState.Downloading)
                return;

            // Any non-success status offers a retry of the library download and ends the activity.
            if (status.Status == DownloadStatusValue.Success)
            {
                PostRestoreDownloadDriverCabComplete(localFilePath);
            }
            else
            {
                // Pointing RetryLastCommand at the library retry makes a retry button restart only
                // the download.
                RetryLastCommand = RetryDownloadLibraryCommand;
                State = GUIUpdateProcessState.Restore_Downloading_Fail;
                WarningMessage = App.Current.FindResource("localDownloadDriverLibraryFailure") as string;
                this.Activity = ActivityState.None;
            }
        }

        /// <summary>
        /// Disables and calls the method to validate the cab for the restore.
        /// </summary>
        /// <param name="path">The path of the cab to restore.</param>
        protected void RestoreValidateCab(String path)
        {
            _logger.Info("RestoreValidateCab Start");
            ProgressIsIndeterminate = true;
            // Setting the activity before the call lets RestoreValidateCab_Failed accept a
            // synchronous failure.
            this.Activity = ActivityState.ValidateDriverLibrary;
            State = GUIUpdateProcessState.Restore_Verify;

            try
            {
                VerifyDriverLibrary(path, RestoreValidateCab_Complete, RestoreValidateCab_Failed);
            }
            catch (Exception ex)
            {
                _logger.Error("Exception Occurred.", ex);
                RestoreValidateCab_Failed(ex);
            }
        }

        /// <summary>
        /// Finds the result of a validation of the cab library for Torritix devices.
        /// </summary>
        /// <param name="result">The result of the verification of the drive library cab.</param>
        /// <param name="path">The path of the library.</param>
        private void RestoreValidateCab_Complete(VerifyDriverLibraryResult result, String path)
        {
            _drivercabVerifyResult = result;
            // Success hands the path to the derived hook; invalid or unknown results finish the
            // restore with a validation error on a separate task; other values count as a failure.
            switch (result)
            {
                case VerifyDriverLibraryResult.Success:
                    PostRestoreValidateCabComplete(path); //call the right overridden method
                    break;
                case VerifyDriverLibraryResult.InvalidStatus:
                case VerifyDriverLibraryResult.InvalidPath:
                case VerifyDriverLibraryResult.Unknown:
                    Task.Factory.StartNew(() => RestoreFinished(FinishStatus.ValidationError));
                    break;
                default:
                    RestoreValidateCab_Failed(new ArgumentException("Unknown driver library validation result"));
                    break;
            }
        }

        /// <summary>
        /// Disables the functionality to extract the driver library cab and marks
        /// it for the application to be run.
        /// </summary>
        /// <param name="path">The location of the driver library cab.</param>
        protected void RestoreExtractDriverCab(String path)
        {
            _logger.Info("RestoreExtractDriverCab Start");
            ProgressIsIndeterminate = true;
            ProgressText = string.Empty;
            // Extraction reuses the restore scanning state for the screen.
            this.Activity = ActivityState.ExtractDriverLibrary;
            State = GUIUpdateProcessState.Restore_Scanning;

            try
            {
                DriverLibraryExtract(path, RestoreExtractDriverCab_Complete, RestoreExtractDriverCab_Failed);
            }
            catch (Exception ex)
            {
                RestoreExtractDriverCab_Failed(ex);
            }
        }

        /// <summary>
        /// Finds if the drivers were extracted from the cab.
        /// </summary>
        /// <param name="drivers">The drivers location from the driver library cab.</param>
        /// <param name="libraryCreateDate">The date of the creation of the library.</param>
        private void RestoreExtractDriverCab_Complete(List<ReleaseDriverInfo> drivers, DateTime libraryCreateDate)
        {
            // A null or empty driver list counts as a failed extraction.
            if (drivers != null && drivers.Count > 0)
            {
                PostRestoreExtractDriverCabComplete(drivers);
                // The creation date is stored after the hook has run.
                DriverLibraryCreationDate = libraryCreateDate;
            }
            else
            {
                RestoreExtractDriverCab_Failed(new Exception("No valid driver path information found in the driver library"));
            }
        }

        /// <summary>
        /// Called after determining that a driver cab has been successfully found.
        /// Calls a method to install the drivers for the restore.
        /// </summary>
        /// <param name="drivers">The drivers location from the driver library cab.</param>
        protected void RestoreApplyDrivers(List<ReleaseDriverInfo> drivers)
        {
            _logger.Info("RestoreApplyDrivers Start");

            // The bar counts whole drivers: its maximum is the driver count and each completed
            // driver adds 1.
            _availableDrivers = drivers;
            this.Activity = ActivityState.Installing;
            ProgressMinimum = 0;
            ProgressValue = 0;
            ProgressMaximum = drivers.Count;
            State = GUIUpdateProcessState.Restore_Installing;
            try
            {
                _numberOfInstallUpdates = drivers.Count;
                _numberOfInstallProgress = 1;
                _numberOfInstallSuccessful = 0;
                _numberOfInstallFailed = 0;

                InstallingStatus = App.Current.FindResource("localPreparingForInstall") as string;

                // A synchronous error from starting the install is handled like a reported
                // failure.
                InstallInfDrivers(RestoreApplyDrivers_Completed, RestoreApplyDrivers_Failed, RestoreApplyDrivers_Progress, RestoreApplyDrivers_DriverCompleted, RestoreApplyDrivers_DriverStateChange, drivers);
            }
            catch (Exception ex)
            {
                RestoreApplyDrivers_Failed(ex);
            }
        }

        private void RestoreApplyDrivers_Completed(List<DriverInformation> drivers)
        {
            // Completion is accepted only while installing, so a completion after a cancel is
            // ignored.
            if (this.Activity != ActivityState.Installing)
            {
                return;
            }
            _logger.Info("RestoreApplyDrivers_Completed");
            PostRestoreApplyDriversComplete();
        }

        private void RestoreApplyDrivers_Progress(InfDriversInstallProgress progress)
        {
            if (this.Activity != ActivityState.Installing)
            {
                return;
            }
            // A busy report shows the restore-point text with a spinner; a progress report shows
            // the current driver index in the status.
            switch (progress)
            {
                case InfDriversInstallProgress.Busy:
                    ProgressText = App.Current.FindResource("localCreatingRestorePoint") as string;
                    ProgressIsIndeterminate = true;
                    break;
                case InfDriversInstallProgress.Progress:
                    string progressMessage = App.Current.FindResource("localInstallingDrivers") as string;
                    InstallingStatus = string.Format(progressMessage, _numberOfInstallProgress, _numberOfInstallUpdates);
                    ProgressText = string.Empty;
                    ProgressIsIndeterminate = false;
                    break;
                default:
                    break;
            }
        }

        private void RestoreApplyDrivers_DriverCompleted(DriverInformation driver)
        {
            if (this.Activity != ActivityState.Installing)
            {
                return;
            }

            _logger.Info(String.Format("Apply Progress {0} of {1}, Status: {2} ({3} {4})",
                _numberOfInstallProgress, _numberOfInstallUpdates, driver.State, driver.ReleaseID, driver.Name));
            // The counter moves to the next driver before the status is refreshed.
            _numberOfInstallProgress++;
            ProgressValue = ProgressValue + 1;
            // Example: with 3 drivers, after the third completion the counter is 4, so the status
            // keeps showing 3 of 3.
            if (_numberOfInstallProgress <= _numberOfInstallUpdates)
            {
                string message = App.Current.FindResource("localInstallingDrivers") as string;
                InstallingStatus = string.Format(message, _numberOfInstallProgress, _numberOfInstallUpdates);
            }
        }

        private void RestoreApplyDrivers_DriverStateChange(DriverInformation driver)
        {
            if (this.Activity != ActivityState.Installing)
            {
                return;
            }

            _logger.Info(String.Format("Apply {0} of {1}, Status: {2}",
                _numberOfInstallProgress, _numberOfInstallUpdates, driver.State));

            // An Installing state shows the driver name and nudges the bar forward within the
            // current driver.
            if (driver.State == DriverUpdateState.Installing)
            {
                ProgressText = driver.Name;
                // Example: with 10 drivers, the third driver's Installing state moves the bar from
                // 2 to 2.11; with 19 or more drivers the step is 0.21.
                if (_numberOfInstallUpdates < 19)
                {
                    ProgressValue += 0.11;
                }
                else
                {
                    ProgressValue += 0.21;
                }
            }
            else if (driver.State == DriverUpdateState.Success ||
                     driver.State == DriverUpdateState.SuccessRebootRequired ||
                     driver.State == DriverUpdateState.SuccessRebootInitiated)
            {
                if (driver.State == DriverUpdateState.SuccessRebootRequired)
                {
                    _isRestartRequired = true;
                }
                _numberOfInstallSuccessful++;
            }
            else if (driver.State != DriverUpdateState.Installing)
            {
                _numberOfInstallFailed++;
            }
        }

        private void RestoreExtractDriverCab_Failed(Exception exception)
        {
            // Failures are accepted only while extracting; the finish runs on a separate task.
            if (this.Activity != ActivityState.ExtractDriverLibrary)
                return;

            Task.Factory.StartNew(() => RestoreFinished(FinishStatus.Error));
        }

        private void RestoreApplyDrivers_Failed(Exception exception)
        {
            if (this.Activity != ActivityState.Installing)
            {
                return;
            }
            Task.Factory.StartNew(() => RestoreFinished(FinishStatus.Error));
        }

        private void RestoreValidateCab_Failed(Exception exception)
        {
            _logger.Info("Restore Validation Cab Failed");
            if (this.Activity != ActivityState.ValidateDriverLibrary)
                return;

            Task.Factory.StartNew(() => RestoreFinished(FinishStatus.Error));
        }

        /// <summary>
        /// Sets the UI as finished and determines the restore status and handles it the system prior to ending ADR.
        /// </summary>
        /// <param name="status">The end status.</param>
        protected void RestoreFinished(FinishStatus status)
        {
            _logger.Info("RestoreFinished");

            // The screen is unlocked first, whatever the status.
            IsUpdateOperationInProgress = false;
            switch (status)
            {
                case FinishStatus.Success:
                    if (_isRestartRequired)
                    {
                        State = GUIUpdateProcessState.Restore_CompleteWithRestart;
                    }
                    else
                    {
                        State = GUIUpdateProcessState.Restore_Complete;
                    }

                    _supressEventHandlerStateChanges = true;
                    UpdateResult = new UpdateResult(_numberOfInstallUpdates,
                                                     _numberOfInstallSuccessful, _numberOfInstallFailed, _isRestartRequired);
                    if (_numberOfInstallSuccessful > 0)
                    {
                        // Disable ADR since it has been used at least once on this machine to sync up the version
                        Settings.AdvancedDriverRestore.IsAdvancedDriverRestoreEnabled = false;
                        _logger.Info("ADR feature has been disabled.");
                    }
                    break;
                case FinishStatus.Cancel:
                    // A cancel before any driver install returns to Welcome; a cancel during
                    // installing shows the summary with the cancelled warning.
                    _cancelInProgress = false;
                    // Only show summary if we really installed something
                    if (Activity == ActivityState.Installing)
                    {
                        if (_isRestartRequired)
                        {
                            State = GUIUpdateProcessState.Restore_CompleteWithRestart;
                        }
                        else
                        {
                            State = GUIUpdateProcessState.Restore_Complete;
                        }

                        _supressEventHandlerStateChanges = true;
                        UpdateResult = new UpdateResult(_numberOfInstallUpdates,
                                                         _numberOfInstallSuccessful, _numberOfInstallFailed, _isRestartRequired);
                        WarningMessage = App.Current.FindResource("localInstallationCancelled") as string;
                    }
                    else
                    {
                        State = GUIUpdateProcessState.Welcome;
                    }
                    break;
                case FinishStatus.Error:
                    State = GUIUpdateProcessState.Restore_Error;
                    _supressEventHandlerStateChanges = true;
                    WarningMessage = App.Current.FindResource("localRestoreErrorWarningMessage") as string;
                    break;
                case FinishStatus.NetworkError:
                    State = GUIUpdateProcessState.Restore_Error;
                    _supressEventHandlerStateChanges = true;
                    WarningMessage = App.Current.FindResource("localNetworkConnectionErrorMessage") as string;
                    break;
                default:
                    break;
            }

            // The restart countdown starts only when a restart is needed and automatic restart is
            // allowed.
            if (_isRestartRequired && AutoRestart)
            {
                SetSystemForAutoRestart();
            }
        }

        /// <summary>
        /// Determines whether or not the restore operation will cancel if where sent a command
        /// by the user to cancel when using UI or cancels due to an automated process running calling for
        /// it to halt.
        /// </summary>
        /// <returns>True if no cancellation is in progress.</returns>
        private bool CanCancelRestoreOperation()
        {
            return !_cancelInProgress;
        }

        private void MainViewModel_OnAdvancedDriverRestoreIsAvailableChanged(object sender, EventArgs arguments)
        {
            // The bound flag is refreshed even when a restart is pending or a result screen is
            // protected; only the start-over below is skipped then.
            AdvancedDriverRestoreIsEnabled = Settings.AdvancedDriverRestore.IsAdvancedDriverRestoreEnabled;
            if (_isRestartRequired || _supressEventHandlerStateChanges)
            {
                return;
            }

            // With no earlier activity recorded, the screen is reset through StartOver.
            if (!_lastActivity.HasValue)
            {
                StartOver();
                return;
            }
            // Only when the last activity was one of the library stages does the screen start
            // over; other activities are left alone.
            switch (_lastActivity)
            {
                case ActivityState.LocateDriverLibrary:
                case ActivityState.ExtractDriverLibrary:
                case ActivityState.ValidateDriverLibrary:
                    StartOver();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The base class maps nothing and returns an empty list; a derived view model supplies the
        /// real mapping.
        /// </summary>
        public virtual List<ComponentInfo> MapComponentInfoList(List<TorritixUpdatePackageInfo> updateComponentList)
        {
            return Enumerable.Empty<ComponentInfo>().ToList();
        }

        #region Power State Change

        private bool GetPowerAdapterConnectionStatus()
        {
            // Each read logs which API was used.
            bool powerAdapterStatus = false;
            if (App.Current.Universal)
            {
                _logger.Info("Power status From UWP App");
                powerAdapterStatus = GetPowerStatusUsingUWP_API();
            }
            else
            {
                _logger.Info("Power status From Classic App");
                powerAdapterStatus = GetPowerStatusUsingWin32API();
            }
            return powerAdapterStatus;
        }

        private bool GetPowerStatusUsingUWP_API()
        {
            // Only the Adequate supply status counts as connected.
            return PowerSupplyStatus.Adequate == PowerManager.PowerSupplyStatus;
        }

        private bool GetPowerStatusUsingWin32API()
        {
            // Only Online counts as connected; Offline and Unknown both read as not connected.
            return PowerLineStatus.Online == SystemInformation.PowerStatus.PowerLineStatus;
        }

        /// <summary>
        /// Method to monitor power supply status change event.
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event arguments</param>
        private void PowerManager_PowerSupplyStatusChanged(object sender, object e)
        {
            // The shared item flag is refreshed first so the rebuilt list reflects the new power
            // state.
            UpdateComponentViewModel.IsPowerAdapterConnected = IsSystemPowerAdapterConnected;

            if (AvailableUpdates != null)
            {
                // Doing this check only inside downloading and installing
                if (this.State.Equals(GUIUpdateProcessState.Maintenance_Update_Downloading) ||
                    this.State.Equals(GUIUpdateProcessState.Maintenance_Update_Installing))
                {
                    // Losing the adapter while a selected update needs it cancels the running
                    // service operation.
                    if (AvailableUpdates.Count(update => update.RequiresPowerAdapter && update.IsSelected) > 0
                        && !IsSystemPowerAdapterConnected)
                    {
                        // Cancel the operation
                        new Torritix.App.Core.ServiceAccessor.InstanceHandler(App.ApplicationInfo).ExecuteClient(client => client.CancelCurrentOperation(), false);
                    }
                }
            }

            // The list is rebuilt with the current dock choice whenever one is loaded, in any
            // state.
            if (AvailableUpdates != null)
            {
                RefreshUpdateItems(_dockIsChecked);
            }
        }

        #endregion

        #region BitLocker Status Change

        /// <summary>
        /// Event handler method invoked when BitLocker status changes.
        /// Note: This method is invoked from the BitLocker status thread and will cause problems when trying to modify the system status and viewdata here unless the dispatcher is used
        /// </summary>
        private void OnBitLockerStatusChanged()
        {
            // Both BitLocker values are read once and used for the shared flags and the cancel
            // test, so a single event never compares two different readings.
            var isBitLockerOperationInProgress = IsBitLockerOperationInProgress;
            UpdateComponentViewModel.IsBitLockerOperationInProgress = isBitLockerOperationInProgress;

            var isBitLockerEnabled = IsBitLockerEnabled;
            UpdateComponentViewModel.IsBitLockerEnabled = isBitLockerEnabled;

            if (AvailableUpdates != null)
            {
                // Doing this check only inside downloading and installing
                if (this.State.Equals(GUIUpdateProcessState.Maintenance_Update_Downloading) ||
                    this.State.Equals(GUIUpdateProcessState.Maintenance_Update_Installing))
                {
                    // The cancel test counts every update affecting BitLocker, selected or not,
                    // and fires on either an operation in progress or BitLocker being enabled.
                    if (AvailableUpdates.Count(update => update.AffectsBitLocker) > 0
                        && (isBitLockerOperationInProgress || isBitLockerEnabled))
                    {
                        // Cancel the operation
                        new Torritix.App.Core.ServiceAccessor.InstanceHandler(App.ApplicationInfo).ExecuteClient(client => client.CancelCurrentOperation(), false);
                    }
                }
            }

            if (AvailableUpdates != null)
            {
                RefreshUpdateItems(_dockIsChecked);
            }
        }

        private DelegateCommand _launchBitLockerSettingsCmd;
        public ICommand LaunchBitLockerSettingsCommand
        {
            get
            {
                if (_launchBitLockerSettingsCmd == null)
                {
                    _launchBitLockerSettingsCmd = new DelegateCommand(DoLaunchBitLockerSettings);
                }
                return _launchBitLockerSettingsCmd;
            }
        }

        private void DoLaunchBitLockerSettings()
        {
            try
            {
                // The control panel executable and arguments come from constants.
                Process.Start(Constants.ControlPanelExe, Constants.ControlPanelBitLockerArgs);
            }
            catch (Exception exception)
            {
                // The file name and arguments are attached to the exception data so the log shows
                // what failed to start.
                exception.Data.Add("FileName", Constants.ControlPanelExe);
                exception.Data.Add("Args", Constants.ControlPanelBitLockerArgs);
                _logger.Error("Exception Occurred.", exception);
            }
        }

        #endregion

        private bool _mandatoryFilterTextIsVisible;
        private String _scanResult;
        /// <summary>
        /// Holds the result text shown after a check, such as the up-to-date text or the scan error
        /// mapped in DisplayScanResult.
        /// </summary>
        public String ScanResult { get { return _scanResult; } set { SetProperty(ref _scanResult, value, "ScanResult"); } }

        /// <summary>
        /// Call this method when AutoRestart configuration is set.
        /// </summary>
        private void SetSystemForAutoRestart()
        {
            // The wait setting's enum value is used directly as minutes, except Immediate, which
            // maps to 15 minutes.
            RebootWaitOption rebootWait = (RebootWaitOption)Settings.Schedule.RebootWait;
            _logger.Info(String.Format("Reboot wait time is set to: {0}", rebootWait));

            // Example: a 30-minute setting gives a deadline 30 minutes from now and an initial "30
            // minutes" message.
            int minutesBeforeRestart = (rebootWait == RebootWaitOption.Immediate) ? 15 : (int)rebootWait;

            _restartAfterTime = DateTime.Now.AddMinutes(minutesBeforeRestart);
            AutoRestartMessage = string.Format(App.Current.FindResource("localNumAutomaticRebootMinutes") as string, minutesBeforeRestart);
            // The first countdown tick comes after 30 seconds and then every 30 seconds; the timer
            // is kept in a field so it is not collected.
            _timerRestartCountdown = new System.Threading.Timer(new TimerCallback(SystemRestartCountDown), null, TimeSpan.FromSeconds(30), TimeSpan.FromSeconds(30));
        }

        /// <summary>
        /// On event where we have seen a change to the download filters.
        /// We need to search for new updates if results are shown.
        /// </summary>
        private void MainViewModel_OnDownloadFilterChanged(object sender, EventArgs e)
        {
            _logger.Debug("MainViewModel_OnDownloadFilterChanged");

            // A pending restart or a protected result screen makes the filter change wait for the
            // user.
            if (_isRestartRequired || _supressEventHandlerStateChanges)
            {
                return;
            }

            // A new check runs only from the list, complete or error screens; in other states the
            // new filter applies at the next check.
            if (State == GUIUpdateProcessState.Maintenance_Check_AvailableUpdates || State == GUIUpdateProcessState.Maintenance_Update_Complete || State == GUIUpdateProcessState.Maintenance_Update_Error)
            {
                CheckForUpdatesStart();
            }
        }

        /// <summary>
        /// On event where we have seen a change to the Location of the Catalog.
        /// We need to inform users that they need to search for new updates.
        /// </summary>
        private void MainViewModel_OnCatalogLocationChanged(object sender, EventArgs e)
        {
            _logger.Debug("MainViewModel_OnCatalogLocationChanged");
            if (_isRestartRequired || _supressEventHandlerStateChanges)
            {
                return;
            }
            // State is set to Empty before StartOver, so the screen always ends on Welcome and the
            // old list is dropped.
            State = GUIUpdateProcessState.Empty;
            AvailableUpdates = null;
            ClearDisplayedMessages();
            StartOver();
        }

        public delegate void CancelRequestComplete();
        /// <summary>
        /// Callback signatures for the virtual stage methods; the protected ones carry results from
        /// a derived view model back into the Restore* and determine-updates handlers.
        /// </summary>
        protected delegate void DetermineSystemDriverLibraryComplete(DetermineSystemDriverLibraryResult result, DriverPackage systemDriverLibrary);
        protected delegate void DetermineUpdatesComplete(List<ComponentInfo> updates, bool modelSupported, string report);
        public delegate void DownloadsComplete(DownloadStatus status, List<ComponentInfo> successfullyDownloadedUpdates, Dictionary<ComponentInfo, DownloadStatus> failed);
        public delegate void DownloadsProgress(DownloadProgress progress);
        public delegate void DriverInformationStateChange(DriverInformation driver);
        public delegate void DriverInofrmationInstallComplete(DriverInformation driver);
        protected delegate void DriverLibraryDownloadComplete(DownloadStatus status, string path);
        protected delegate void DriverLibraryDownloadProgress(DownloadProgress progress);
        protected delegate void DriverLibraryExtractComplete(List<ReleaseDriverInfo> drivers, DateTime libraryCreateDate);
        protected delegate void FatalError(Exception error);
        public delegate void InfDriverInstallComplete(DriverInformation driver);
        public delegate void InfDriverInstallFailure(DriverInformation driver);
        public delegate void InfDriverStateChange(DriverInformation driver);
        public delegate void InstallDriversInformationComplete(List<DriverInformation> baseDriversList);
        public delegate void InstallDriversInformationProgress(InfDriversInstallProgress progress);
        public delegate void InstallInfDriversComplete(List<DriverInformation> baseDriversList);
        public delegate void InstallInfDriversProgress(InfDriversInstallProgress progress);
        public delegate void InstallUpdatesComplete(List<TorritixUpdatePackage> updates);
        public delegate void InstallUpdatesProgress(UpdatesProgress progress);
        protected delegate void InventoryCollectorUpdateComplete(InternalUpdateResults internalUpdateResults);
        protected delegate void ScanSystemComplete(ScanResults result);
        protected delegate void ScanSystemProgress(ScanProgress progress);
        public delegate void UpdatePackageComplete(TorritixUpdatePackage update);
        public delegate void UpdatePackageStateChange(TorritixUpdatePackage update);
        protected delegate void ValidateDriverLibraryComplete(VerifyDriverLibraryResult result, string cabPath);
    }
}
