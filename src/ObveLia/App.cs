using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using Windows.Storage;
using Torritix.App.Core;
using Torritix.App.Core.Configuration;
using Torritix.App.Core.ServiceAccessor;
using Torritix.App.Core.Utilities;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Configuration.Provider;
using Torritix.Obviria.Configuration.RemoteStorage;
using Torritix.Obviria.Configuration.Storage;
using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.FrameworkCore.ApplicationModel;
using Torritix.Obviria.FrameworkCore.RequestHandler;
using Torritix.Obviria.Logger;
using Torritix.Obviria.Logger.Appender;
using Torritix.Obviria.Logger.Filter;
using Torritix.Obviria.Logger.Layout;
using Torritix.Obviria.ServiceShell.Configuration;
using CommonCfg = Torritix.Obviria.ServiceShell.Configuration.CommonCfg;
using Torritix.Obviria.ServiceShell.Core;
using Torritix.Obviria.Update;
using Torritix.Obviria.UpdateClient;
using Constants = Torritix.Obviria.UserSettings.Configuration.Constants;
using Torritix.Obviria.UserSettings.Configuration;
using Torritix.Obviria.ServiceShell.Core.Configuration;
using Torritix.Clarity.Controls;
using Torritix.RALTARIO.Toast;
using Torritix.RALTARIO.TrayElements;
using Torritix.RALTARIO.Views;
using Torritix.GUI.Core;
using Torritix.GUI.Core.Controls;
using Torritix.GUI.Core.Events;
using Torritix.GUI.Core.Extensions;
using Torritix.GUI.Core.Interop;
using Torritix.GUI.Core.TrayElements;
using InterProcessLock = Torritix.Obviria.Logger.Appender.FileAppender.InterProcessLock;
using LockingModelBase = Torritix.Obviria.Logger.Appender.FileAppender.LockingModelBase;
using DebugAppender = Torritix.Obviria.Logger.Appender.DebugAppender;
using FileAppender = Torritix.Obviria.Logger.Appender.FileAppender;
using LogAppender = Torritix.Obviria.Logger.Appender.LogAppender;
using Torritix.RALTARIO.ViewModels;
using Torritix.RALTARIO.ViewModels.Concrete;
using FirstReadLastWriteSelector = Torritix.Obviria.Configuration.Provider.FirstReadLastWriteSelector;
using ConfigProvider = Torritix.Obviria.Configuration.Provider.ConfigProvider;
using LogLevelMatchFilter = Torritix.Obviria.Logger.Filter.LevelMatchFilter;
using LogLevelRangeFilter = Torritix.Obviria.Logger.Filter.LevelRangeFilter;
using LogFilter = Torritix.Obviria.Logger.Filter.LogFilter;
using PatternLayout = Torritix.Obviria.Logger.Layout.PatternLayout;
using LogLayout = Torritix.Obviria.Logger.Layout.LogLayout;
using LogLevel = Torritix.Obviria.Logger.LogLevel;
using LogManager = Torritix.Obviria.Logger.LogManager;
using ILog = Torritix.Obviria.Logger.ILog;
using SimpleLayout = Torritix.Obviria.Logger.Layout.SimpleLayout;
using WriteThroughCacheProvider = Torritix.Obviria.Configuration.Provider.WriteThroughCacheProvider;
using WriteThroughCacheViewProvider = Torritix.Obviria.Configuration.Provider.WriteThroughCacheViewProvider;
using Settings = Torritix.Obviria.UserSettings.Configuration.Settings;
using ConfigStorage = Torritix.Obviria.Configuration.Storage.ConfigStorage;
using XmlFileStorage = Torritix.Obviria.Configuration.Storage.XmlFileStorage;
using SettingsStorage = Torritix.Obviria.UserSettings.Configuration.SettingsStorage;

namespace Torritix.RALTARIO
{
    /// <summary>
    /// This is the main application class for Torritix Command | Update.
    /// </summary>
    /// <remarks>
    /// The application can run in a number of different execution modes depending on the context.
    /// In automation mode the application should not present any user interface.
    /// In OutOfBoxExperience mode the application is being launched for the first time.
    /// </remarks>
    public sealed partial class App : Application
    {
        #region - Private Members -
        /// <summary>
        /// Process result codes
        /// </summary>
        private enum ExitCode
        {
            Normal = 0,
            RebootRequired = 1,
            AlreadyRunning = 2,
            InvalidSystem = 3
        }

        private static readonly ILog _Logger = LogManager.GetLogger(typeof (App));

        /// <summary>
        /// Test mode flag
        /// </summary>
        public static bool TestMode = false;

        #endregion - Private Members -

        #region - Constants -
        /// <summary>
        /// Single instance manager of the application.
        /// </summary>
        private readonly SingleInstance _SingleInstance;

        /// <summary>
        /// Handle toast notifications for Universal Windows Platform
        /// </summary>
        private UriHandler _toastHandler;

        /// <summary>
        /// These are resource keys, not display text; they are resolved when a toast is built.
        /// SYSTEMREBOOTTEXT also selects the toast layout in
        /// PopupNotificationReadyForApplicationOperation.
        /// </summary>
        private const string SINGLEDOWNLOADAVAILABLE = "localReadyToDownloadSingle";
        private const string MULTIPLEDOWNLOADAVAILABLE = "localReadyToDownloadMultiple";
        private const string SINGLEINSTALLAVAILABLE = "localReadyToInstallSingle";
        private const string MULTIPLEINSTALLAVAILABLE = "localReadyToInstallMultiple";
        private const string DOWNLOADPOPUPBUTTONTEXT = "localDownloadNow";
        private const string INSTALLPOPUPBUTTONTEXT = "localInstallNow";

        private const string SYSTEMUPDATESAPPLIEDTEXT = "localSystemUpdatesApplied";
        private const string OKBUTTONTEXT = "localOKButton";

        private const string SYSTEMREBOOTMESSAGE = "localSystemRebootMessage";
        private const string SYSTEMREBOOTTEXT = "localInfoReboot";
        private const string CLOSEBUTTONTEXT = "localClose";

        /// <summary>
        /// A pack URI into the ObveLia assembly. Renaming the assembly or moving the image changes
        /// what this resolves to.
        /// </summary>
        private const string BALLOONICON =
            "/ObveLia;component/Resources/Images/drivers_and_downloads_32.png";

        private static readonly Func<LoggingEvent, String> CLIENT_PATTERN = loggingEvent =>
                    $"[{loggingEvent.Timestamp:yyyy-MM-dd HH:mm:ss}] " +
                    $"{{{loggingEvent.LoggerName.SanitizeString()}->{loggingEvent.Level}}} " +
                    $"{loggingEvent.Message.SanitizeString().ObfuscateUserName(StateMonitorFactory.GetInstance()?.UserNames)}" +
                    $"{(loggingEvent.ExceptionObject?.ToString()).InsertNewlineIfStringNotNullOrEmpty()}" +
                    $"{(loggingEvent.ExceptionObject?.ToString()).SanitizeString()}";

        #endregion - Constants -

        #region - Properties -

        /// <summary>
        /// RALTARIO Application Information
        /// </summary>
        public static ApplicationInfo ApplicationInfo => ClientApplicationInfo.GetRALTARIOAppInfo();

        /// <summary>
        /// Indicates if the background service is running
        /// </summary>
        private bool ServiceIsRunning => ServiceHelper.GetServiceRunningStatus("TorritixClientManagementService");

        /// <summary>
        /// Indicates if the current user is an administrator
        /// </summary>
        public static bool IsAdmin => IsUserAdministrator();

        /// <summary>
        /// IsRunningUnattended. The app should run without UI.
        /// </summary>
        public static bool IsRunningUnattended { get; set; }

        /// <summary>
        /// Indicates to the app if it's the first time RALTARIO has been run.
        /// </summary>
        public static bool IsRunningOutOfBoxExperience { get; private set; }

        /// <summary>
        /// Language Name
        /// </summary>
        public string LanguageName { get; private set; }

        /// <summary>
        /// This property provides a centralized viewmodel locator so views can obtain their viewmodel.
        /// </summary>
        public ViewModelLocator ViewModelLocator { get; private set; }

        /// <summary>
        /// This provides a strongly typed application instance.
        /// </summary>
        public static new App Current => (App) Application.Current;

        /// <summary>
        /// CanShowMainWindow. Enables or disables raltario main drilldown window.
        /// </summary>
        public bool CanShowMainWindow { get; set; }

        /// <summary>
        /// Indicate if the application is running as universal
        /// </summary>
        public bool Universal { get; private set; }

        /// <summary>
        /// Indicate if the application is running in notification mode
        /// </summary>
        public bool IsNotification { get; private set; }

        /// <summary>
        /// SysTrayIcon
        /// </summary>
        public SysTrayIcon SystemTrayIcon { get; set; }

        /// <summary>
        /// RALTARIO Application Information (Version, AppGUID, PackageID, ect.)
        /// </summary>
        public static ApplicationInfo AppInfo => ClientApplicationInfo.GetRALTARIOAppInfo();

        /// <summary>
        /// New Updates To Download
        /// </summary>
        public bool NewUpdatesToDownload { get; private set; }

        /// <summary>
        /// New Updates Ready To Apply
        /// </summary>
        public bool NewUpdatesReadyToApply { get; private set; }

        /// <summary>
        /// System Reboot Scheduled
        /// </summary>
        public bool SystemRebootScheduled { get; private set; }

        /// <summary>
        /// First Scan After OOBE
        /// </summary>
        public bool FirstScanAfterOOBE { get; private set; }

        /// <summary>
        /// Metered Connection
        /// </summary>
        public bool MeteredConnection { get; private set; }

        /// <summary>
        /// Updates Applied
        /// </summary>
        public bool UpdatesApplied { get; private set; }

        /// <summary>
        /// Updates Applied Require Reboot
        /// </summary>
        public bool UpdatesAppliedRequiresReboot { get; private set; }

        /// <summary>
        /// BiosUpdatesReady
        /// </summary>
        public bool BiosUpdatesRequiresReboot { get; private set; }

        #endregion - Properties -

        #region - Constructors -
        /// <summary>
        /// App Constructor
        /// </summary>
        public App()
        {
            InitializeComponent();
            try
            {
                // Must be set before any argument validation, because
                // SingleInstance_ValidateArguments branches on Current.Universal.
                // Application.Current already refers to this object once the base constructor has
                // run.
                Current.Universal = ApplicationRuntime.IsContainerized;
                ConfigureDebugLog();

                // Subscribed after the debug log is configured so unhandled exceptions reach a
                // logger.
                AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

                // Create our unique id
                _SingleInstance = new SingleInstance();
                if (_SingleInstance.IsFirstInstance)
                {
                    if (!InitFirstInstance())
                    {
                        // When InitFirstInstance returns false it has already requested shutdown,
                        // so localization and message box setup are skipped.
                        return;
                    }
                }
                else
                {
                    _Logger.Debug("Started a headless client");
                }

                // Runs for every instance. On the first-instance path InitFirstInstance has
                // already called it with true.
                ResourceLookUps.SetupLocalization(Resources, Current, false);

                // Configure default Torritix_MessageBox localization
                Torritix_MessageBox.DefaultTitle = FindResource("localApplicationTitle") as string;
                Torritix_MessageBox.DefaultIcon = FindResource("productIcon") as ImageSource;
                Torritix_MessageBox.OkText = FindResource(OKBUTTONTEXT) as string;
                Torritix_MessageBox.CancelText = FindResource("localCancelButton") as string;
                Torritix_MessageBox.YesText = FindResource("localYesButton") as string;
                Torritix_MessageBox.NoText = FindResource("localNoButton") as string;
            }
            catch (ServiceNotInstalledException)
            {
                Trace.WriteLine("Service is unavailable. ServiceName: TorritixClientManagementService");
                var title = (string) Current.FindResource("localApplicationTitle");
                var messagestr = (string) Current.FindResource("localServiceNotFound");
                // The localized message is split at its last space: the words before it become
                // plain text and the last word becomes the link text. For "Install the service
                // here", left is "Install the service" and right is "here".
                var leftmessage = messagestr.Substring(0, messagestr.LastIndexOf(' '));
                var rightmessage = messagestr.Substring(messagestr.LastIndexOf(' ') + 1);
                Torritix_MessageBoxWithLink.ShowMessageWithLink(title, leftmessage, rightmessage,
                    "https://downloads.vendor.example/clientservice/installer.exe", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                // ExitCode.InvalidSystem is the process exit code for every constructor failure.
                Current.Shutdown((int)ExitCode.InvalidSystem);
            }
            catch (ServiceDisabledException)
            {
                Trace.WriteLine("Service is disabled. ServiceName: TorritixClientManagementService");
                var title = (string) Current.FindResource("localServiceDisabledWarning");
                // In explicit mode, closing the message box window does not end the application;
                // only the Shutdown call below does, with ExitCode.InvalidSystem.
                Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
                Torritix_MessageBox.Show((string) Current.FindResource("localApplicationTitle"),
                    title, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                Current.Shutdown((int)ExitCode.InvalidSystem);
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.Message);
                Trace.WriteLine(e);
                Current.Shutdown((int)ExitCode.InvalidSystem);
            }
        }

        /// <summary>
        /// Configure and start the first instance of RALTARIO.
        /// </summary>
        /// <returns>True if configuration successful</returns>
        private bool InitFirstInstance()
        {
            _SingleInstance.ValidateArguments += SingleInstance_ValidateArguments;
            _SingleInstance.ProcessArguments += SingleInstance_ProcessArguments;

            // Process command line args and notify if they are valid
            string[] args = Environment.GetCommandLineArgs();
            string AppPath = Process.GetCurrentProcess().MainModule.FileName;
            _Logger.Debug("Application path = " + AppPath);

            int len = args.Length;
            // GetCommandLineArgs puts the executable at index 0, so len is at least 1 and the copy
            // drops only that entry. For example, [exe, /a, /b] becomes [/a, /b], and [exe] alone
            // gives an empty array.
            var stringArgs = new string[len - 1];
            if (len > 1)
                Array.Copy(args, 1, stringArgs, 0, len - 1);
            var ev = new SingleInstanceEventArgs(true, stringArgs);
            _SingleInstance.OnValidateArguments(ev);

            // A validation cancel ends the first instance: shutdown is requested and the caller
            // skips the rest of its setup.
            if (ev.Cancel)
            {
                _Logger.Debug("Argument validation requested shutdown");
                Current.Shutdown();
                return false;
            }

            // Show the splash screen only if running RALTARIO as a single process and not invoking headless background service.
            if (!ServiceIsRunning && stringArgs.Length == 0)
                DisplaySplash();

            ResourceLookUps.SetupLocalization(Resources, Current, true);

            // Configure the global settings file in sync and the client settings file after to force admin for upgrade
            // scenarios.
            ServicePresence.EnsureUsable("TorritixClientManagementService");
            // Exceptions from here propagate to the caller. The constructor turns the service
            // exceptions into message boxes, and on the OnStartup path they reach its catch.
            SetupServiceConfiguration();

            // Universal instances launch through CodeType.EXECUTABLE and store no path. Classic
            // instances store this executable's path with CodeType.JUMP.
            if (Current.Universal)
            {
                Settings.ApplicationLaunchCode = CodeType.EXECUTABLE;
            }
            else
            {
                Settings.ApplicationLaunchPath = AppPath;
                Settings.ApplicationLaunchCode = CodeType.JUMP;
            }

            // The launch executable name is set only for this brand value; other brands keep what
            // Settings already holds.
            if (ClientInfo.Brand == Constants.Brand.Torritix)
            {
                Settings.ApplicationLaunchExeName = "ObveLia";
            }

            // Always connect to the client log
            ConfigureMainLog();

            _Logger.Info("Initialized to use " + CommonCfg.BindingMode);

            // Prepare to react to long running events
            // Do not do this before configuring the log otherwise output may be lost
            ServiceStateMonitor monitor = StateMonitorFactory.CreateClientInstance();
            monitor.StateChangedEvent += Monitor_StateChangedEvent;
            monitor.ProgressChangedEvent += Monitor_ProgressChangedEvent;
            monitor.HeartbeatEvent += (s, e) => { _Logger.Debug($"HB #{e.HeartbeatCount}"); };

            // Taken from the application resources; a missing key leaves the locator null. It is
            // only assigned on the first-instance path.
            ViewModelLocator = (ViewModelLocator) Resources["ViewModelLocator"];
            _toastHandler = new UriHandler();
            // _toastHandler is created only here, so
            // ProcessUniversalNotificationBeforeWindowCreation relies on this first-instance setup
            // having run.
            _toastHandler.AddBinding("toasthandler", new ToastPathHandlerFactory());

            return true;
        }
        #endregion - Constructors -

        #region - Methods -
        /// <summary>
        /// This method sets up the application debug logger.
        /// </summary>
        private static void ConfigureDebugLog()
        {
            var assembly = typeof (App).Assembly;
            var appenders = new LogAppender[]
            {
                new DebugAppender
                {
                    Layout = new SimpleLayout(),
                    FilterList =
                    {
                        new LogLevelMatchFilter
                        {
                            // This appender passes Debug-level events only; other levels are
                            // dropped here.
                            LogLevelToMatch = LogLevel.Debug
                        },
                    }
                },
            };

            // Setup log configuration
            LogManager.Configure(assembly, appenders);
        }

        /// <summary>
        /// This method configures the client log appender.
        /// The client log entries are meant to be displayed to the user so they are much more user friendly avoiding
        /// developer details.
        /// </summary>
        private static void ConfigureMainLog()
        {
            var assembly = typeof (App).Assembly;
            var appenders = new LogAppender[]
            {
                new FileAppender
                {
                    // Settings must already be connected by SetupServiceConfiguration when this
                    // runs, since the path comes from Settings.General. Until then only the debug
                    // appender receives output.
                    File = Settings.General.ClientLogPathName,
                    LockingModel = new InterProcessLock(),
                    Layout = new PatternLayout(CLIENT_PATTERN) { IgnoresException = false },
                    FilterList =
                    {
                        new LogLevelRangeFilter
                        {
                            // The range from Debug to Fatal lets every level from Debug up to
                            // Fatal through.
                            LogLevelMax = LogLevel.Fatal,
                            LogLevelMin = LogLevel.Debug
                        },
                    }
                },
            };

            // Setup log configuration
            LogManager.Configure(assembly, appenders);
        }

        private void SetupServiceConfiguration()
        {
            string globalConfigFile = "Global.cfg";
            string clientConfigFile = "Client.cfg";

            // Packaged instances keep both files in the app's local data folder. Otherwise the
            // bare file names resolve against the current working directory.
            if (ApplicationRuntime.IsContainerized)
            {
                globalConfigFile = Path.Combine(ApplicationData.Current.LocalFolder.Path, globalConfigFile);
                clientConfigFile = Path.Combine(ApplicationData.Current.LocalFolder.Path, clientConfigFile);
            }

            // Connect common application with service using specialized configuration manager
            ConfigManager.Configure(typeof(CommonCfg), new FirstReadLastWriteSelector(new XmlFileStorage(globalConfigFile)), true);

            // The global file is configured before the client file, in the order the comment in
            // InitFirstInstance asks for.
            ConfigManager.Configure(typeof(ClientCfg), new FirstReadLastWriteSelector(new XmlFileStorage(clientConfigFile)), true);

            // connect RALTARIO to the background service using the DUP configuration manager
            ServiceInitialization.InitService();

            // Connect client app RALTARIO with service remoting
            ConfigManager.Configure(typeof(RALTARIOCfg), new WriteThroughCacheProvider(new RemoteRegistryStorage(@"HKEY_LOCAL_MACHINE\SOFTWARE\Torritix\UpdateService\Clients\CommandUpdate\Preferences\Cfg")), true);
            // Both remote-backed configurations are set up after InitService.
            ConfigManager.Configure(typeof(Settings), new WriteThroughCacheViewProvider(SettingsStorage.RemoteSettingsRegistryStorage), true);

            // Needs Settings to be configured, which the line above does.
            Settings.RetireOldCatalogsPathSetting();
        }

        /// <summary>
        /// This handler receives state change notifications
        /// </summary>
        private void Monitor_StateChangedEvent(object sender, ServiceStateChangedEventArgs e)
        {
            _Logger.Debug($"[{e.Sequence}] Service state changed from {e.PriorState} to " +
                                 $"{e.NewState} at {e.TransitionTime}");
            _Logger.Debug($"ScheduledAction = {e.ScheduledAction}");

            // Ready only logs the service version, busy states log the operation details, and
            // stopping or stopped closes the application.
            if (e.NewState == ServiceStateMonitor.ServiceStates.Ready)
            {
                _Logger.Info($"The service Update module version is {StateMonitorFactory.GetInstance().ServiceVersion}");
                return;
            }

            if (ServiceStateMonitor.IsBusyState(e.NewState))
            {
                ServiceStateMonitor monitor = sender as ServiceStateMonitor;
                _Logger.Info($"[{e.Sequence}] [{e.TransitionTime}] The service started {monitor.BusyStateInfo}, " +
                                    $"category = {monitor.BusyCategory}, expected duration = {monitor.RemainingDuration}");
                _Logger.Info("The operation owner is " + monitor.GetBusyProperty("Owner"));

                return;
            }

            if (ServiceStateMonitor.IsStopping(e.NewState) || ServiceStateMonitor.IsStopped(e.NewState))
            {
                Torritix.Obviria.Logger.LogManager.IsExceptionEnabled = false; // in case Service is stopping, suppress exception output to log
                _Logger.Info("The service is stopping so closing the application");
                // The monitor is disposed before the dispatcher stops. InvokeShutdown ends the UI
                // message loop and can be called from any thread.
                StateMonitorFactory.Dispose();
                Current.Dispatcher.InvokeShutdown();

                return;
            }
        }

        /// <summary>
        /// This message handler receives progress change events
        /// </summary>
        private void Monitor_ProgressChangedEvent(object sender, OperationProgressChangedEventArgs e)
        {
            // Checked in order: canceled, then faulted, then completed. Only in-progress events
            // fall through to the detail line.
            if (e.Canceled)
            {
                _Logger.Info("The operation was canceled");
                return;
            }

            if (e.Faulted && !e.CancelRequested) // faults are expected after cancel
            {
                _Logger.Error("The operation had a fault");
                return;
            }

            if (e.Completed)
            {
                _Logger.Info("The operation has completed");
                return;
            }

            // Completion values are fractions, so a StageCompletion of 0.25 is logged as 25
            // percent.
            string progressMessage = e.CancelRequested ? "Cancel requested for operation" : "Operation progress";
            _Logger.Info(
                $"{progressMessage}: Item {e.ProgressItemName} number {e.CurrentItem} of {e.TotalItems}: Bytes " +
                $"downloaded {e.BytesDownloaded} of {e.TotalBytesToDownload}: Stage {e.Stage} is {(e.StageCompletion * 100)} " +
                $"percent completed: Overall completion {(e.Completion * 100)} percent");
        }

        /// <summary>
        /// This handles the startup of the application.  This contains the program entry point.
        ///
        /// First it checks if there are multiple instances running.
        /// Then the splash screen is displayed if needed.
        /// Finally the correct window is displayed to the user.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnStartup(StartupEventArgs e)
        {
            try
            {
                StartupResult result = _SingleInstance.Startup(e.Args);

                // This process was not the first instance when it was constructed but is now, so
                // it runs the first-instance setup the constructor skipped. Switching to
                // ContinueStartup lets the rest run like a normal first start.
                if (result == StartupResult.BecameFirstInstance)
                {
                    if (!InitFirstInstance())
                    {
                        return;
                    }
                    result = StartupResult.ContinueStartup;
                }
                // Pass event args and Result to helper to determine or present to user as needed
                AppHandler.StartUpEventHandler(result, Current);

                // Any other result stops here, before base.OnStartup, so the Startup event is not
                // raised and no window is created.
                if (result != StartupResult.ContinueStartup)
                {
                    return;
                }

                base.OnStartup(e);

                if (!IsRunningUnattended)
                {
                    if (CanShowMainWindow && result == StartupResult.ContinueStartup)
                    {
                        // The splash appears only for attended launches that may show the main
                        // window.
                        DisplaySplash();
                    }
                }
                else
                {
                    _Logger.Debug("No Splash");
                }

                // Only these two manufacturer values run the update UI; any other value shows
                // InvalidSystemManufacturerView instead.
                Constants.Manufacturer systemManufacturer = SystemManufacturer.GetSystemManufacturerViaService();
                if (systemManufacturer == Constants.Manufacturer.Torritix ||
                    systemManufacturer == Constants.Manufacturer.Cyberel)
                {
                    // Second part of setting arguments done after load of main window
                    var eventArgs = new SingleInstanceEventArgs(true, e.Args);

                    ProcessUniversalNotificationBeforeWindowCreation(eventArgs);
                    if (eventArgs.Cancel)
                    {
                        Current.Shutdown((int)ExitCode.Normal);
                    }

                    // Created only when nothing has set MainWindow yet.
                    if (Current.MainWindow == null)
                        Current.MainWindow = new MainWindow();

                    // make sure window comes up in front of all windows
                    Current.MainWindow.Activate();

                    if (IsRunningUnattended)
                    {
                        // Initialize the Update ViewModel so the system scan occurs when the main window is hidden.                    
                        Current.ViewModelLocator.UpdateViewModel.Initialize();
                    }
                    // Update Notification will not have Canshowmainwindow
                    else if (CanShowMainWindow)
                    {
                        Current.ViewModelLocator.UpdateViewModel.Initialize();

                        Current.MainWindow.Show();
                        // The interop handle exists only once the window has been shown; before
                        // that WindowInteropHelper.Handle is IntPtr.Zero.
                        WinApi.SetForegroundWindow(new WindowInteropHelper(Current.MainWindow).Handle);
                    }

                    // Runs after the main window exists, because CanCreateToast decides from that
                    // window's visibility and state.
                    PostWindowCreationProcessing(eventArgs);
                    if (eventArgs.Cancel)
                    {
                        Current.Shutdown((int)ExitCode.Normal);
                    }
                }
                else
                {
                    new InvalidSystemManufacturerView().Show();
                }

                // Sleeps the UI thread for RALTARIOCfg.StartupDelay before OnStartup returns;
                // nothing on this dispatcher runs in the meantime.
                Thread.Sleep(RALTARIOCfg.StartupDelay);
            }
            catch (Exception x)
            {
                _Logger.Debug("OnStartup Error " + x.Message, x);
                // Any startup failure is reported to AppHandler as BreakStartup.
                AppHandler.StartUpEventHandler(StartupResult.BreakStartup, Current);
            }
        }

        public void DisplaySplash()
        {
            //Display the splash screen
            Dispatcher.Invoke(() =>
            {
                var splash = new SplashScreen(".\\Resources\\Images\\Torritix\\splash.png");
                // Show(true) closes the splash on its own once the application has finished
                // loading.
                splash.Show(true);
            });
        }

        /// <summary>
        /// This handles shutdown of the app.
        /// </summary>
        /// <remarks>
        /// As we have setup shutdown mode of explicit the following will only occur
        /// when we call Application.Current.Shutdown or if an application restart was
        /// requested by the update.
        /// </remarks>
        protected override void OnExit(ExitEventArgs e)
        {
            BitLockerStatusWatcher.AppExit = true;
            StateMonitorFactory.Dispose();
            base.OnExit(e);

            // The field is null when the constructor failed before creating it, and OnExit still
            // runs after the Shutdown calls made there.
            if (_SingleInstance != null)
            {
                if (_SingleInstance.IsFirstInstance)
                {
                    _Logger.Info("App Exit");
                }
                else
                {
                    _Logger.Debug("Headless App Exit");
                }

                _SingleInstance.Dispose();
            }
        }

        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            _Logger.Debug("Application_DispatcherUnhandledException Error", e.Exception);
            // Handled = true keeps the application running after a dispatcher exception, which is
            // logged at Debug level only.
            e.Handled = true;
        }

        /// <summary>
        /// Only logs: this event cannot keep the process from terminating.
        /// </summary>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            _Logger.Error("CurrentDomain_UnhandledException Error", e.ExceptionObject as Exception);
        }
        /// <summary>
        /// Run-as-Admin check.
        /// </summary>
        /// <returns></returns>
        private static bool IsUserAdministrator()
        {
            WindowsIdentity user = WindowsIdentity.GetCurrent();
            if (user != null)
            {
                var claims = new List<System.Security.Claims.Claim>(new WindowsPrincipal(user).UserClaims);
                // Matched by substring, so any claim whose value contains this text counts.
                var item = claims.Find(claim => claim.Value.Contains("S-1-5-32-544"));
                if (item != null)
                {
                    return true;
                }
            }

            return false;
        }

        private static bool IsAppRunningInAdminMode()
        {
            return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
        }

        #region - Command Line Handling -

        /// <summary>
        /// Set state of action items to false as default
        /// </summary>
        private void SetClassicArgumentsToDefault()
        {
            NewUpdatesToDownload = false;
            NewUpdatesReadyToApply = false;
            SystemRebootScheduled = false;
            FirstScanAfterOOBE = false;
            MeteredConnection = false;
            UpdatesApplied = false;
            UpdatesAppliedRequiresReboot = false;
            BiosUpdatesRequiresReboot = false;
            CanShowMainWindow = false;
        }

        /// <summary>
        /// Set the state of the action items to true if present in command line
        /// </summary>
        /// <returns>true if at least one of the items are true</returns>
        private bool SetClassicArguments()
        {
            // The comparison ignores case under the current culture. OutOfBoxExperience also
            // implies unattended mode.
            if (string.Compare(Arguments.commandLineResult, "OutOfBoxExperience",
                    StringComparison.CurrentCultureIgnoreCase) == 0)
            {
                IsRunningOutOfBoxExperience = true;
                IsRunningUnattended = true;
            }
            else if (string.Compare(Arguments.commandLineResult, "Automation",
                         StringComparison.CurrentCultureIgnoreCase) == 0)
            {
                IsRunningUnattended = true;
            }

            _Logger.Info($"Unattended Execution Mode: {IsRunningUnattended}");
            _Logger.Info($"Out of Box Experience Mode: {IsRunningOutOfBoxExperience}");

            // Because | does not short-circuit, every operand runs, so each flag property is
            // assigned from its own option even after an earlier one is true. With || only the
            // first set flag would be stored and the rest would keep their reset value.
            return (Current.NewUpdatesToDownload = Arguments.CheckOption("NewUpdatesToDownload")) |
                   (Current.NewUpdatesReadyToApply = Arguments.CheckOption("NewUpdatesReadyToApply")) |
                   (Current.SystemRebootScheduled = Arguments.CheckOption("SystemRebootScheduled")) |
                   (Current.FirstScanAfterOOBE = Arguments.CheckOption("FirstScanAfterOOBE")) |
                   (Current.MeteredConnection = Arguments.CheckOption("MeteredConnection")) |
                   (Current.UpdatesApplied = Arguments.CheckOption("UpdatesApplied")) |
                   (Current.UpdatesAppliedRequiresReboot = Arguments.CheckOption("UpdatesAppliedRequiresReboot")) |
                   (Current.BiosUpdatesRequiresReboot = Arguments.CheckOption("BIOSUpdatesRequiresReboot"));
        }

        private void SingleInstance_ValidateArguments(object sender, SingleInstanceEventArgs e)
        {
            // Set to false at start to ensure output answer is indeed true on a universal.
            Current.IsNotification = false;

            // With no arguments, or in TestMode, the main window may show only on the first run. A
            // later bare launch goes through PostWindowCreationProcessing, which brings the
            // existing window forward.
            if (e.Arguments.Length == 0 || TestMode)
            {
                CanShowMainWindow = e.IsInFirstRun;
                return;
            }

            try
            {
                // according to problem statement this burden of checking the validity of arg syntax is pushed 
                // upwards of from this point.
                if (e.Arguments.Length == 1)
                {
                    string command = e.Arguments[0];

                    // a centennial command string will have something like raltario.centennial
                    if (command.Contains("raltario.centennial"))
                    {
                        if (!Current.Universal)
                        {
                            // Should never get here since the cloud is only for universal.
                            _Logger.Error("Cannot process a universal request for a classic app instance");
                            e.Cancel = true;
                        }
                        else if (command.EndsWith("Shutdown"))
                        {
                            _Logger.Info("Shutdown was requested");

                            // In the first run, the constructor's InitFirstInstance sees Cancel
                            // and calls Shutdown itself. Only a request arriving on a later
                            // instance needs the explicit shutdown, marshalled to the UI thread.
                            if (!e.IsInFirstRun)
                            {
                                BitLockerStatusWatcher.AppExit = true;
                                Current.Dispatcher.Invoke(() => Current.Shutdown());
                            }

                            e.Cancel = true;
                        }
                        else
                        {
                            Current.IsNotification = true;
                        }
                        return;
                    }

                    // Must stay after the "raltario.centennial" check: any command containing that
                    // text also contains "centennial" and would be rejected here.
                    if (command.Contains("centennial"))
                    {
                        // Should never get here since the cloud is only for universal.
                        _Logger.Error("Received a centennial request for an unexpected application");
                        e.Cancel = true;
                        return;
                    }

                    if (Current.Universal)
                    {
                        // Should never get here since the cloud is only for universal. This means a bogus universal.
                        _Logger.Error("Cannot process a classic request for a universal app instance");
                        e.Cancel = true;
                        return;
                    }
                }
                else if (Current.Universal)
                {
                    // Should never get here since the cloud is only for universal. This means a bogus universal.
                    _Logger.Error("Too many arguments provided for a universal app instance");
                }

                // Universal instances stop here; the classic option parsing and flags below apply
                // only to classic instances.
                if (Current.Universal)
                {
                    return;
                }

                // Reset before each parse so a flag set by an earlier parse does not carry over.
                // IsRunningUnattended and IsRunningOutOfBoxExperience are not reset here, so once
                // set they stay set.
                SetClassicArgumentsToDefault();
                Arguments.ParseCommandLine(e.Arguments, Current);

                // Same rule as the universal Shutdown command: only a later argument set triggers
                // the shutdown here, and every Shutdown request cancels further processing.
                if (Arguments.CheckOption("Shutdown"))
                {
                    _Logger.Info("Shutdown was requested");

                    if (!e.IsInFirstRun)
                    {
                        BitLockerStatusWatcher.AppExit = true;
                        Current.Dispatcher.Invoke(() => Current.Shutdown());
                    }

                    // no further processing is needed
                    e.Cancel = true;
                    return;
                }

                // At least one recognized notification option makes this a notification launch;
                // with none, the launch is canceled.
                if (SetClassicArguments())
                {
                    Current.IsNotification = true;
                }
                else
                {
                    // There isn't any valid arguments so cancel out and return
                    _Logger.Info("Invalid Command Line Argument");
                    e.Cancel = true;
                }
            }
            catch (Exception x)
            {
                // Any exception during validation cancels the launch.
                _Logger.Debug(x.Message, x);
                e.Cancel = true;
            }
        }

        private void ProcessUniversalNotificationBeforeWindowCreation(SingleInstanceEventArgs e)
        {
            if (!Current.IsNotification || !Current.Universal)
            {
                return;
            }

            try
            {
                Uri requestUri;
                // For a universal notification the single argument is the activation URI.
                // ValidateArguments sets IsNotification on a universal instance only when there is
                // exactly one argument, so index 0 exists. A string that is not an absolute URI
                // leaves Cancel as it was. Otherwise the handler's return value becomes Cancel.
                if (Uri.TryCreate(e.Arguments[0], UriKind.Absolute, out requestUri))
                {
                    e.Cancel = _toastHandler.Handle(requestUri);
                }
            }
            catch (Exception x)
            {
                _Logger.Debug(x.Message, x);
                e.Cancel = true;
            }
        }
        private void PostWindowCreationProcessing(SingleInstanceEventArgs e)
        {
            var toastvm = new ToastResultViewModel();
            // Toasts are built only for classic notification launches.
            if (!Current.Universal && Current.IsNotification)
            {
                // Should not be popping toast if the GUI is showing and viable
                if (!CanCreateToast())
                {
                    _Logger.Info("GUI is active. No need to create popup");
                    return;
                }

                try
                {
                    // call service to see if there is at least one 
                    _Logger.Info("Service Calls starts to get the available number of updates");
                    // These four flags announce updates, so a count is fetched first. The four
                    // flags of the next branch report an operation result and need no count.
                    if (Current.NewUpdatesToDownload || Current.NewUpdatesReadyToApply ||
                        Current.MeteredConnection || Current.FirstScanAfterOOBE)
                    {
                        // Call the service to get an update count w/o any filters applied - needed for logging only

                        _Logger.Info("Service Calls starts to get the available number of updates");
                        toastvm.GetApplicableUpdates();
                        int updateCount = toastvm.UpdateCount;
                        _Logger.Info(string.Format(
                            "Total number of available updates with all filters applied (including power adapter status):{0}",
                            updateCount));

                        // Zero updates cancels the event and no toast is shown. On the OnStartup
                        // path that leads to Shutdown with ExitCode.Normal.
                        if (updateCount > 0)
                        {
                            _Logger.Info($"Service Completes with the available number of updates: {updateCount}");
                            StateOperationNotification(updateCount);
                        }
                        else
                        {
                            _Logger.Info("The Service Failed to return any available updates");
                            e.Cancel = true;
                        }
                    }
                    else if (Current.UpdatesApplied || Current.SystemRebootScheduled ||
                             Current.UpdatesAppliedRequiresReboot || Current.BiosUpdatesRequiresReboot)
                    {
                        _Logger.Info("Application Operation State");
                        StateOperationNotification();
                    }
                    else
                    {
                        // There isn't any valid arguments so cancel out and return
                        _Logger.Info("Invalid Command Line Argument");
                        e.Cancel = true;
                    }
                }
                catch (Exception ex)
                {
                    _Logger.Debug(ex.Message, ex);
                    e.Cancel = true;
                }
            }
            else if (!e.IsInFirstRun && !Current.IsNotification)
            {
                _Logger.Info("No Arguments present so show the main window.");
                //We have already called show at this point ye this is fine because ths has a side effect of putting the window forward.
                CanShowMainWindow = true;
                Current.Dispatcher.Invoke(() =>
                {
                    // An open balloon is closed first so it does not stay over the restored
                    // window.
                    CloseExistingToast();
                    if (Current.MainWindow != null && Current.MainWindow is MainWindow)
                    {
                        _Logger.Info("Showing the main window");
                        // Topmost, normal state, Activate, Show and SetForegroundWindow together
                        // bring a minimized or background window to the front.
                        Current.MainWindow.Topmost = true;
                        //Show the main window
                        Current.MainWindow.WindowState = WindowState.Normal;
                        Current.MainWindow.Activate();
                        Current.MainWindow.Show();
                        WinApi.SetForegroundWindow(new WindowInteropHelper(Current.MainWindow).Handle);
                    }
                    else
                    {
                        _Logger.Warn("The main Window was not defined");
                    }
                });
            }
        }

        private void SingleInstance_ProcessArguments(object sender, SingleInstanceEventArgs e)
        {
            // Second part of setting arguments done after load of main window.
            ProcessUniversalNotificationBeforeWindowCreation(e);
            // The second stage is skipped when the URI handler or an exception asked to cancel.
            if (!e.Cancel)
            {
                PostWindowCreationProcessing(e);
            }
        }

        /// <summary>
        /// The else-if order decides precedence when several flags are set, and only the first
        /// matching flag picks the toast. For example, with FirstScanAfterOOBE and
        /// SystemRebootScheduled both set, the caller fetches an update count, and when it is above
        /// zero the reboot toast is shown.
        /// </summary>
        private void StateOperationNotification(int availableUpdates = 0)
        {
            // Update Operation Type activity.
            if (Current.NewUpdatesToDownload)
            {
                // Get the number of available updates from a service call and pass it to the toast result.
                if (availableUpdates > 0)
                {
                    Current.Dispatcher.Invoke(() =>
                    {
                        //Launch download toast popup message with specific message and action buttons. 
                        PopupNotificationReady(availableUpdates,
                            SINGLEDOWNLOADAVAILABLE,
                            MULTIPLEDOWNLOADAVAILABLE,
                            DOWNLOADPOPUPBUTTONTEXT,
                            new ToasterUpdatesReady());
                    });
                }
            }
            else if (Current.NewUpdatesReadyToApply)
            {
                // Get the number of available updates from a service call and pass it to the toast result.

                if (availableUpdates > 0)
                {
                    Current.Dispatcher.Invoke(() =>
                    {
                        //Launch install toast popup message with specific message and action buttons. 
                        PopupNotificationReady(availableUpdates, SINGLEINSTALLAVAILABLE, MULTIPLEINSTALLAVAILABLE,
                            INSTALLPOPUPBUTTONTEXT, new ToasterUpdatesReady());
                    });
                }
            }
            // Application Operation Type activities.
            else if (Current.SystemRebootScheduled)
            {
                Current.Dispatcher.Invoke(() =>
                {
                    //Launch system reboot scheduled toast popup message with only Ok button
                    PopupNotificationReadyForApplicationOperation(SYSTEMREBOOTMESSAGE,
                        SYSTEMREBOOTTEXT, CLOSEBUTTONTEXT, new ToasterUpdatesReady());
                });
            }
            else if (Current.FirstScanAfterOOBE) // Operation Type is update activity.
            {
                // Get the number of available updates from a service call and pass it to the toast result.
                if (availableUpdates > 0)
                {
                    Current.Dispatcher.Invoke(() =>
                    {
                        //Launch install toast popup message with specific message and action buttons. 
                        PopupNotificationReady(availableUpdates, SINGLEINSTALLAVAILABLE, MULTIPLEINSTALLAVAILABLE,
                            INSTALLPOPUPBUTTONTEXT, new ToasterUpdatesReady());
                    });
                }
            }
            else if (Current.MeteredConnection) // Operation Type is update activity.
            {
                // Get the number of available updates from a service call and pass it to the toast result.
                if (availableUpdates > 0)
                {
                    Dispatcher.Invoke(() =>
                    {
                        //Launch download toast popup message with specific message and action buttons. 
                        PopupNotificationReady(availableUpdates,
                            SINGLEDOWNLOADAVAILABLE,
                            MULTIPLEDOWNLOADAVAILABLE,
                            DOWNLOADPOPUPBUTTONTEXT,
                            new ToasterUpdatesReady());
                    });
                }
            }
            else if (Current.UpdatesApplied) // Application Operation Type activity.
            {
                // The empty update-button key selects the single-button layout in
                // PopupNotificationReadyForApplicationOperation.
                Current.Dispatcher.Invoke(() =>
                {
                    //Launch update applied toast popup message with only Ok button
                    PopupNotificationReadyForApplicationOperation(
                        SYSTEMUPDATESAPPLIEDTEXT,
                        string.Empty,
                        OKBUTTONTEXT, new ToasterUpdatesReady());
                });
            }
            else if (Current.UpdatesAppliedRequiresReboot) // Application Operation Type activity.
            {
                Current.Dispatcher.Invoke(() =>
                {
                    //Launch system reboot scheduled toast popup message with only Ok button
                    PopupNotificationReadyForApplicationOperation(SYSTEMREBOOTMESSAGE, SYSTEMREBOOTTEXT, CLOSEBUTTONTEXT
                        , new ToasterUpdatesReady());
                });
            }
            else if (Current.BiosUpdatesRequiresReboot) // Application Operation Type activity.
            {
                Current.Dispatcher.Invoke(() =>
                {
                    //Launch system reboot scheduled toast popup message with only Ok button
                    PopupNotificationReadyForApplicationOperation(SYSTEMREBOOTMESSAGE,
                        SYSTEMREBOOTTEXT, CLOSEBUTTONTEXT, new ToasterUpdatesReady());
                });
            }

        }

        /// <summary>
        /// Checks whether the toast can be created.
        /// Toast must not be created if the raltario-cli is running at that moment.
        /// </summary>
        public static bool CanCreateToast()
        {
            // If the raltario-cli is already running, the toaster must not and will not display.
            if (SingleInstance.CliIsRunningAsAnotherProcess())
            {
                _Logger.Debug("The application raltario-cli is running, toast should not be displayed");
                return false;
            }

            // Window properties are read on the UI thread through Dispatcher.Invoke, so this
            // method can be called from any thread. The result leaves the lambda through the
            // captured local.
            bool canCreateToast = false;
            Current.Dispatcher.Invoke(() =>
            {
                
            var window = Current.MainWindow;

            // A universal instance may have no window at all, and toasts are then allowed.
            if (Current.Universal && window == null)
            {
                canCreateToast = true;
                return;
            }

            if (window == null || window is MainWindow == false)
            {
                _Logger.Error("Unable to display toast notification because the app does not have a main window");
                return;
            }

            // A toast is allowed only when the main window is hidden or minimized, so it does not
            // cover a visible GUI.
            canCreateToast = !window.IsVisible || window.WindowState == WindowState.Minimized;}
            );
            _Logger.Debug($"CanCreateToast returns {canCreateToast}");
            return canCreateToast;
        }

        private void PopupNotificationReady(int availableUpdatesFromService, string toastMessageSingle, string toastMessageMultiple,
            string UpdateButtontext, ToasterUpdatesReady toasterUpdateReady)
        {
            if (availableUpdatesFromService > 0)
            {
                if (availableUpdatesFromService == 1)
                {
                    // A count of exactly 1 uses the singular text, which takes no number.
                    toasterUpdateReady.Message = ResourceLookUps.LoadResource<string>(toastMessageSingle, Current);
                }
                else
                {
                    // The plural text carries a {0} placeholder. With 3 updates, {0} is replaced
                    // by "3".
                    toasterUpdateReady.Message = string.Format(LoadResource<string>(toastMessageMultiple),
                        availableUpdatesFromService.ToString());
                }
            }
            else
            {
                // A count of zero or less shows the up-to-date text with the last check date in
                // short date form, and hides the details link.
                DateTime lastCheck = DateTime.Now;
                new InstanceHandler(AppInfo).ExecuteClient(client => lastCheck = client.GetLastCheck(), false);
                toasterUpdateReady.Message = string.Format((ResourceLookUps.LoadResource<string>("localAppStatusUpToDate", Current)), lastCheck.ToShortDateString());
                toasterUpdateReady.ViewDetails.Visibility = Visibility.Collapsed;
            }
            ToastDispatch(UpdateButtontext, toasterUpdateReady);
        }

        private void ToastDispatch(string UpdateButtontext, ToasterUpdatesReady toasterUpdateReady)
        {
            // Only one tray icon and balloon exist at a time: the previous one is closed and its
            // reference cleared before a new SysTrayIcon is created.
            CloseExistingToast();

            // Without a key the button keeps the text it already has.
            if (!string.IsNullOrEmpty(UpdateButtontext))
            {
                toasterUpdateReady.UpdateButtonText.Text = ResourceLookUps.LoadResource<string>(UpdateButtontext, Current);
            }

            // sets balloon icon manually.
            toasterUpdateReady.BalloonIcon = BALLOONICON;
            
            Current.SystemTrayIcon = new SysTrayIcon();

            Action action = () => { Current.SystemTrayIcon.ShowCustomBalloon(toasterUpdateReady, PopupAnimation.Slide, null); };
            // Invoke runs the action on the UI thread and returns only after it has run.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, action);
        }

        /// <summary>
        /// Close the existing toasts
        /// </summary>
        private static void CloseExistingToast()
        {
            var toast = Current.SystemTrayIcon;
            if (toast != null)
            {
                // Failures while closing are swallowed so a broken balloon does not block the next
                // toast. The finally always drops the reference.
                try
                {
                    toast.CloseBalloon();
                    toast.Close();
                }
                catch (Exception)
                {
                }
                finally
                {
                    Current.SystemTrayIcon = null;
                }
            }
        }


        // Method for the Application operation type activities.
        private void PopupNotificationReadyForApplicationOperation(string applicationOperationMessage,
            string updateButtonText, string remindLaterButtonText, ToasterUpdatesReady toasterUpdateReady)
        {
            // Compares resource keys, not localized text. Callers pass key names such as
            // SYSTEMREBOOTTEXT or string.Empty, and the argument must not be null. An empty key
            // means no action button, so the message stacks vertically and only the remind-later
            // button is left.
            if (updateButtonText.Equals(string.Empty))
            {
                toasterUpdateReady.mainMessageStack.Orientation = Orientation.Vertical;
                toasterUpdateReady.mainMessageStack.MaxWidth = 400;
                toasterUpdateReady.UpdateButtonText.Visibility = Visibility.Hidden;
                toasterUpdateReady.InstallNow.Visibility = Visibility.Collapsed;
            }
            else if (updateButtonText.Equals(SYSTEMREBOOTTEXT))
            {
                toasterUpdateReady.mainMessageStack.Orientation = Orientation.Vertical;
                toasterUpdateReady.mainMessageStack.MaxWidth = 400;
                toasterUpdateReady.buttonStack.HorizontalAlignment = HorizontalAlignment.Right;
            }

            toasterUpdateReady.Message = ResourceLookUps.LoadResource<string>(applicationOperationMessage, Current);
            toasterUpdateReady.ViewDetails.Visibility = Visibility.Hidden;
            toasterUpdateReady.RemindlaterButtonText.Text = ResourceLookUps.LoadResource<string>(remindLaterButtonText, Current);

            ToastDispatch(updateButtonText, toasterUpdateReady);
        }
        #endregion - Command Line Handling -

        #region - Helper Methods -

        public static T LoadResource<T>(string resourceId)
        {
            // FindResource throws for an unknown key, and the cast throws when the value is not a
            // T.
            return (T)Current.FindResource(resourceId);
        }
        #endregion - Helper Methods -

        #endregion - Methods -
    }

}
