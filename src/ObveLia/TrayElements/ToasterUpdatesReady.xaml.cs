/*
 * Code-behind for a tray balloon that announces update work. The constructor matches text
 * direction to the UI culture and takes over the balloon's closing event. If App.Current flags a
 * restart or applied updates, it also lets a click on the balloon open the matching main-window
 * screen. The buttons close the popup and then do one of three things: shut the app down, start a
 * download, install or restart through the view models, or open the main window. The paths that
 * open the main window all run through LaunchGUI, which also closes and releases the tray icon.
 */
namespace Torritix.RALTARIO.TrayElements
{
    using Torritix.Obviria.Logger;
    using Torritix.RALTARIO.ViewModels;
    using Torritix.RALTARIO.ViewModels.Interface;
    using Torritix.GUI.Core.Constants;
    using Torritix.GUI.Core.Interop;
    using Torritix.GUI.Core.TrayElements;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;

    /// <summary>
    /// Interaction logic for ToasterUpdatesReady.xaml
    /// </summary>
    public partial class ToasterUpdatesReady : UserControl
    {
        #region Private Members

        private static readonly ILog _logger = LogManager.GetLogger(typeof(ToasterUpdatesReady));
        /// <summary>
        /// This is set once the balloon begins closing. After that, Grid_MouseEnter stops resetting
        /// the close timer, so hovering cannot keep a closing balloon alive.
        /// </summary>
        private bool isClosing = false;

        #endregion

        #region Public Members

        public ViewModelLocator ViewModelLocator
        {
            get;
        }

        #endregion

        #region Dependency Properties

        /// <summary>
        /// The three string properties default to an empty string, and the constructor overwrites
        /// BalloonTitle with the application name.
        /// </summary>
        public static readonly DependencyProperty MessageProperty =
            DependencyProperty.Register("Message", typeof (string), typeof (ToasterUpdatesReady),
                new FrameworkPropertyMetadata(""));

        public string Message
        {
            get { return (string) GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }

        public static readonly DependencyProperty BalloonTitleProperty =
            DependencyProperty.Register("BalloonTitle", typeof (string), typeof (ToasterUpdatesReady),
                new FrameworkPropertyMetadata(""));

        public string BalloonTitle
        {
            get { return (string) GetValue(BalloonTitleProperty); }
            set { SetValue(BalloonTitleProperty, value); }
        }

        public static readonly DependencyProperty BalloonIconProperty =
            DependencyProperty.Register("BalloonIcon", typeof (string), typeof (ToasterUpdatesReady),
                new FrameworkPropertyMetadata(""));

        public string BalloonIcon
        {
            get { return (string) GetValue(BalloonIconProperty); }
            set { SetValue(BalloonIconProperty, value); }
        }

        #endregion

        #region Delegates

        public delegate void ToasterClickedDelegate();
        public delegate void CancelClickedDelegate();

        /// <summary>
        /// These are public delegate fields rather than events, so any holder can replace or invoke
        /// them. The two helper methods below call them only when they are set.
        /// </summary>
        public ToasterClickedDelegate OnToasterClicked;
        public CancelClickedDelegate OnCancelClicked;

        public void ToasterClicked()
        {
            if (OnToasterClicked != null) OnToasterClicked();
        }

        public void CancelClicked()
        {
            if (OnCancelClicked != null) OnCancelClicked();
        }

        #endregion

        private void OnBalloonClosing(object sender, RoutedEventArgs e)
        {
            // mark it as handled in order to prevent the default implementation
            // to close the balloon:
            e.Handled = true;
            // This records that closing has started, so hover no longer restarts the close
            // countdown.
            isClosing = true;
        }

        public ToasterUpdatesReady()
        {
            InitializeComponent();
            // The control is mirrored when the current UI culture reads right to left.
            if (System.Threading.Thread.CurrentThread.CurrentUICulture.TextInfo.IsRightToLeft)
            {
                this.FlowDirection = FlowDirection.RightToLeft;
            }

            SysTrayIcon.AddBalloonClosingHandler(this, OnBalloonClosing);

            BalloonTitle = App.AppInfo.Name;

            // Which click handler to attach is decided once, at construction. Reboot flags win
            // over UpdatesApplied: if both are set, only the restart handler is attached. Later
            // flag changes have no effect on this toast.
            if (App.Current.SystemRebootScheduled == true ||
                App.Current.UpdatesAppliedRequiresReboot == true ||
                App.Current.BiosUpdatesRequiresReboot == true)
            {
                this.MouseDown += LaunchRestartUI;
            }
            else if (App.Current.UpdatesApplied == true)
            {
                this.MouseDown += LaunchUpdatesAppliedUI;
            }
        }

        /// <summary>
        /// A click forwards to whatever OnToasterClicked delegate the owner set, and does nothing
        /// if none was set.
        /// </summary>
        private void AlmostAnywhere_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ToasterClicked();
        }

        // User clicked on Remind Me Later button.
        private void RemindLater(object sender, RoutedEventArgs e)
        {
            ((Popup)Parent).IsOpen = false;
            // The balloon is closed on its parent taskbar icon, and the button text is logged
            // before the whole application shuts down.
            SysTrayIcon.GetParentTaskbarIcon(this).CloseBalloon();

            _logger.Info("Closing ObveLia Client because " + RemindlaterButtonText.Text
                + " was selected in toast.");

            // Dispatcher.Invoke runs Shutdown on the UI thread. This handler already runs on that
            // thread, so the call executes synchronously.
            App.Current.Dispatcher.Invoke(App.Current.Shutdown);
        }

        private void Grid_MouseEnter(object sender, MouseEventArgs e)
        {
            if (isClosing == true)
            {
                return;
            }
            // Hovering restarts the balloon's auto-close countdown, unless closing has already
            // begun.
            SysTrayIcon.GetParentTaskbarIcon(this).ResetBalloonCloseTimer();
        }

        private void OnFadeOutCompleted(object sender, EventArgs e)
        {
            ((Popup)Parent).IsOpen = false;
        }

        // Download, install or restart depending on the pending update state
        private void Install(object sender, RoutedEventArgs e)
        {
            ((Popup)Parent).IsOpen = false;

            // The order of checks matters. If NewUpdatesToDownload and NewUpdatesReadyToApply are
            // both true, only Download runs.
            if (App.Current.NewUpdatesToDownload == true || App.Current.MeteredConnection == true)
            {
                App.Current.ViewModelLocator.ToastResultViewModel.Download();
            }
            else if (App.Current.NewUpdatesReadyToApply == true || App.Current.FirstScanAfterOOBE == true)
            {
                App.Current.ViewModelLocator.ToastResultViewModel.Install();
            }
            else if (App.Current.SystemRebootScheduled == true ||
                     App.Current.UpdatesAppliedRequiresReboot == true ||
                     App.Current.BiosUpdatesRequiresReboot == true)
            {
                App.Current.ViewModelLocator.UpdateViewModel.SystemRestartCommand.Execute(null);
            }

            // The balloon and tray icon are closed, and the icon reference is cleared, whichever
            // branch ran, including when no flag matched.
            SysTrayIcon.GetParentTaskbarIcon(this).CloseBalloon();
            App.Current.SystemTrayIcon.Close();
            App.Current.SystemTrayIcon = null;
        }

        // User interacted with the toast to view details.
        private void ShowViewDetails(object sender, RoutedEventArgs e)
        {
            try
            {
                ((Popup)Parent).IsOpen = false;

                IUpdateViewModel updateViewModel = App.Current.ViewModelLocator.UpdateViewModel;

                if (App.Current.MainWindow != null && App.Current.MainWindow is MainWindow)
                {
                    _logger.Info("Main Window  : Not null" );
                    // The update state's name is parsed into GUIVisualState, so the two enums must
                    // share member names. A name missing from GUIVisualState makes Enum.Parse
                    // throw; the catch logs it, and LaunchGUI is skipped.
                    GUIVisualState guiCurrentState = (GUIVisualState)Enum.Parse(typeof(GUIVisualState), updateViewModel.State.ToString());
                    
                    // This compares underlying enum order: states declared before
                    // Maintenance_Check_AvailableUpdates count as older than the toast and are
                    // reset to Welcome.
                    if (guiCurrentState < GUIVisualState.Maintenance_Check_AvailableUpdates)
                    {
                        _logger.Info("Current visual state " + guiCurrentState.ToString() + " is not valid for toast.");
                        // ask GUI to move to start screen
                        updateViewModel.State = GUIUpdateProcessState.Welcome;
                    }
                    else
                    {
                        _logger.Info("Current visual state " + guiCurrentState.ToString() + " is updated state than toast.");
                    }
                }

                // LaunchGUI runs whether or not a main window already existed.
                LaunchGUI();
            }
            catch (Exception ex)
            {
                _logger.Error("Exception Occurred.", ex);
            }
        }

        private void LaunchRestartUI(object sender, EventArgs e)
        {
            // The handler unsubscribes itself first, so a click on the toast triggers the restart
            // screen only once.
            this.MouseDown -= LaunchRestartUI;
            ((Popup)Parent).IsOpen = false;

            IUpdateViewModel updateViewModel = App.Current.ViewModelLocator.UpdateViewModel;

            // An existing MainWindow keeps its current state and this branch only logs. Without
            // one, the update view model is set to the restart-complete screen, with a zero-count
            // result whose flag is true.
            if (App.Current.MainWindow != null && App.Current.MainWindow is MainWindow)
            {
                GUIVisualState guiCurrentState = (GUIVisualState)Enum.Parse(typeof(GUIVisualState), updateViewModel.State.ToString());
                if (guiCurrentState == GUIVisualState.Maintenance_Update_CompleteWithRestart)
                {
                    _logger.Info("GUI already updated.");
                }
            }
            else
            {
                updateViewModel.State = GUIUpdateProcessState.Maintenance_Update_CompleteWithRestart;
                updateViewModel.UpdateResult = new ViewModels.Extensions.UpdateResult(0, 0, 0, true);
            }

            LaunchGUI();
        }

        private void LaunchUpdatesAppliedUI(object sender, EventArgs e)
        {
            // This mirrors LaunchRestartUI, but targets the update-complete screen and uses a
            // result whose flag is false.
            this.MouseDown -= LaunchUpdatesAppliedUI;
            ((Popup)Parent).IsOpen = false;

            IUpdateViewModel updateViewModel = App.Current.ViewModelLocator.UpdateViewModel;

            if (App.Current.MainWindow != null && App.Current.MainWindow is MainWindow)
            {
                GUIVisualState guiCurrentState = (GUIVisualState)Enum.Parse(typeof(GUIVisualState), updateViewModel.State.ToString());
                if (guiCurrentState == GUIVisualState.Maintenance_Update_Complete)
                {
                    _logger.Info("GUI already updated.");
                }
            }
            else
            {
                updateViewModel.State = GUIUpdateProcessState.Maintenance_Update_Complete;
                updateViewModel.UpdateResult = new ViewModels.Extensions.UpdateResult(0, 0, 0, false);
            }

            LaunchGUI();
        }

        private void LaunchGUI()
        {
            // If there is no main window, or it is not a MainWindow, a splash is shown and a new
            // MainWindow replaces it.
            if (App.Current.MainWindow == null ||
                (App.Current.MainWindow != null && !(App.Current.MainWindow is MainWindow)))
            {
                App.Current.DisplaySplash();
                App.Current.MainWindow = new MainWindow();
            }

            // The window is restored, made topmost, activated and shown before its native handle
            // is read. WindowInteropHelper only has a real handle once the window has been shown,
            // and SetForegroundWindow needs that handle.
            App.Current.MainWindow.WindowState = WindowState.Normal;
            App.Current.MainWindow.Topmost = true;
            App.Current.MainWindow.Activate();
            App.Current.MainWindow.Show();
            WinApi.SetForegroundWindow(new System.Windows.Interop.WindowInteropHelper(App.Current.MainWindow).Handle);

            // The tray icon is closed and released once the main window has taken over.
            App.Current.SystemTrayIcon.CloseBalloon();
            App.Current.SystemTrayIcon.Close();
            App.Current.SystemTrayIcon = null;
        }
    }
}
