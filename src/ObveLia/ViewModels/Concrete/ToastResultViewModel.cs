/*
 * Carries out the action chosen on an update toast notification. Assigning CommandId runs
 * ExecuteCommand, which dispatches on the command string to download, install, restart, or bring
 * up the main window. Download and Install first refresh _availableUpdates through
 * GetApplicableUpdates, which also pushes the scan result into the shared UpdateViewModel. If the
 * main window is already visible, they show details instead. Window work runs through the
 * application Dispatcher. ToastResult is set true by actions finished from the toast and false by
 * those that hand over to the main window; CanCreateToast uses UpdateCount from the latest scan.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using Torritix.App.Core;
using Torritix.App.Core.ServiceAccessor;
using Torritix.App.Core.Utilities;
using Torritix.Obviria.Logger;
using Torritix.Obviria.Update;
using Torritix.Obviria.UpdateClient;
using Torritix.Obviria.WindowsManagement;
using Torritix.Clarity.MVVM;
using Torritix.RALTARIO.ViewModels.Extensions;
using Torritix.RALTARIO.ViewModels.Interface;
using Torritix.GUI.Core.Constants;
using Torritix.GUI.Core.Interop;

namespace Torritix.RALTARIO.ViewModels.Concrete
{
    public sealed class ToastResultViewModel : ViewModel, IToastResultViewModel
    {
        # region Data Members

        /// <summary>
        /// Starts empty, which matches no case in ExecuteCommand.
        /// </summary>
        private String _commandId = string.Empty;
        private static readonly ILog _logger = LogManager.GetLogger(typeof(ToastResultViewModel));

        /// <summary>
        /// Null before the first scan and after a failed one. An empty list means the scan
        /// succeeded with nothing to offer.
        /// </summary>
        private List<Torritix.Obviria.Update.TorritixUpdatePackageInfo> _availableUpdates = null;

        # endregion  Data Members

        #region Properties

        public string ToastName { get; set; }

        public string CommandId
        {
            get
            {
                return _commandId;
            }
            // Every assignment runs the command immediately, even if the same value is assigned
            // again.
            set
            {
                _commandId = value;
                ExecuteCommand();
            }
        }

        /// <summary>
        /// Set only by a successful GetApplicableUpdates; a failed scan leaves the previous count
        /// in place.
        /// </summary>
        public int UpdateCount { get; private set; }

        public bool ToastResult { get; private set; }


        #endregion
        #region Private Methods
        /// <summary>
        /// Unknown commands and "RemindLater" do nothing. "OK" and "Close" only set ToastResult.
        /// Any exception from an action is logged and swallowed here.
        /// </summary>
        private void ExecuteCommand()
        {
            try
            {
                switch (CommandId)
                {
                    case "RemindLater":
                        //No Action need 
                        break;
                    case "Download":
                        Download();
                        break;
                    case "ViewDetail":
                        ViewDetails();
                        break;
                    case "Install":
                        Install();
                        break;
                    case "Restart":
                        Restart();
                        break;
                    case "ShowGUIRestart":
                        ShowGUIRestart();
                        break;
                    case "ShowUpdatesAppliedGUI":
                        ShowUpdatesAppliedGUI();
                        break;
                    case "OK":
                    case "Close":
                        ToastResult = true;
                        break;
                    case "AppLaunch":
                        LaunchApp();
                        break;
                    default:
                        break;
                }
            }
            catch (System.Exception e)
            {
                _logger.Error("Error occurred.", e);
            }
        }

        private bool ShouldViewDetails()
        {
            // True only when a MainWindow instance exists and is visible; a hidden or different
            // window type gives false.
            MainWindow mainWindow = App.Current.MainWindow as MainWindow;
            return mainWindow != null && mainWindow.IsVisible;
        }

        public void Download()
        {
            try
            {
                ToastResult = true;

                // Dispatcher.Invoke runs the delegate synchronously on the UI thread, so the scan
                // and download complete before Download returns.
                App.Current.Dispatcher.Invoke(new System.Action(() =>
                {
                    if (ShouldViewDetails())
                    {
                        // With the main window already visible, the toast hands over to it;
                        // ViewDetails then sets ToastResult back to false.
                        ViewDetails();
                        return;
                    }

                    GetApplicableUpdates();

                    // Null only when the scan failed. An empty list still proceeds to the download
                    // call.
                    if (null != _availableUpdates)
                    {

                        // A newly constructed CancellationToken can never be canceled, so the
                        // download is not cancellable from here.
                        CancellationToken cancelToken = new CancellationToken();
                        UpdatesDownloadResult result = null;
                        var progress = new Progress<OperationProgress>();
                        progress.ProgressChanged += (sender, status) =>
                        {
                            _logger.Info(string.Format("Download completion : {0}", status.Completion * 100f));
                        };
                        new InstanceHandler(App.ApplicationInfo).ExecuteClient(client =>
                        {
                            result = client.DownloadUpdatesAsync(_availableUpdates, cancelToken, progress).Result;
                        }, true);

                        _logger.Info("Updates are successfully downloaded");
                        App.Current.CanShowMainWindow = false;
                    }
                }));

            }
            catch (System.Exception e)
            {
                _logger.Error("Error Occurred.", e);
            }
        }

        /// <summary>
        /// Queries applicable updates using the UpdateViewModel's filter criteria and feeds the
        /// result into that view model. It then rebuilds _availableUpdates from the view model's
        /// AvailableUpdates, so only updates the view model lists are kept, in its order.
        /// </summary>
        public void GetApplicableUpdates()
        {
            try
            {
                var updateViewModel = App.Current.ViewModelLocator.UpdateViewModel;

                ExtendedApplicableUpdatesData updates = null;

                CancellationToken cancelToken = new CancellationToken();
                var progress = new Progress<OperationProgress>();
                progress.ProgressChanged += (sender, status) =>
                {
                    _logger.Info(string.Format("Stage : {0} Completion {1}", status.Stage, status.Completion * 100f));
                };

                new InstanceHandler(App.ApplicationInfo).ExecuteClient(client =>
                {
                    updates = client.GetApplicableUpdatesDataAsync(cancelToken, progress, updateViewModel.GetFilterCriteria()).Result;
                }, true);

                ScanUtil.LogExtendedScanResults(updates);

                var filteredUpdates = new List<TorritixUpdatePackageInfo>();

                // If the scan returns null or has no PdkUpdates, the list stays empty. That gives
                // UpdateCount 0, so CanCreateToast returns false.
                if (updates != null && updates.PdkUpdates != null)
                {
                    updateViewModel.Activity = ActivityState.DetermineUpdates;
                    updateViewModel.UpdatesFromService = updates.PdkUpdates;
                    updateViewModel.DetermineUpdates_Complete(
                        updateViewModel.MapComponentInfoList(updates.PdkUpdates), true);

                    updateViewModel.AvailableUpdates.ToComponentInfo(true).ForEach(update =>
                    {
                        // Each view-model update is matched to its service package by identifier
                        // compared as strings. When nothing matches, List.Find yields null and
                        // that null entry is still added and counted.
                        filteredUpdates.Add(updates.PdkUpdates.Find(serviceUpdate => update.SoftwareComponent.Identifier == serviceUpdate.Identifier.ToString()));
                    });
                }

                _availableUpdates = filteredUpdates;
                UpdateCount = _availableUpdates.Count();

            }
            catch (System.Exception e)
            {
                _logger.Error("Error Occurred.", e);
                // A failed scan sets the list to null but leaves UpdateCount unchanged.
                _availableUpdates = null;
            }
        }

        /// <summary>
        /// Brings the main window forward with update details. An existing MainWindow is sent to a
        /// new update check if its state is earlier than Maintenance_Check_AvailableUpdates.
        /// Otherwise a splash is shown and a new window is created that starts the check once
        /// loaded.
        /// </summary>
        private void ViewDetails()
        {
            var updateViewModel = App.Current.ViewModelLocator.UpdateViewModel;
            try
            {
                App.Current.CanShowMainWindow = true;
                App.Current.Dispatcher.Invoke(new System.Action(() =>
                {
                    if (App.Current.MainWindow != null && App.Current.MainWindow is MainWindow)//Main window is there
                    {
                        _logger.Info("Main Window  : Not null");
                        // Converts the process state to a visual state by name. A name missing
                        // from GUIVisualState makes Enum.Parse throw, which lands in the catch
                        // that resets the view model to Welcome. The comparison below depends on
                        // the enum's numeric order.
                        GUIVisualState currentState =
                            (GUIVisualState)Enum.Parse(typeof(GUIVisualState), updateViewModel.State.ToString());
                        if (currentState < GUIVisualState.Maintenance_Check_AvailableUpdates)
                        {
                            _logger.Info("Current visual state " + currentState.ToString() +
                                         " is not valid for toast.");
                            App.Current.ViewModelLocator.UpdateViewModel.CheckForUpdatesCommand.Execute(null);
                        }
                        else
                        {
                            _logger.Info("Current visual state " + currentState.ToString() +
                                         " is updated state than toast.");
                        }
                    }
                    else
                    {
                        App.Current.DisplaySplash();

                        App.Current.MainWindow = new MainWindow();
                        // The handler detaches itself when it first runs, so only the first Loaded
                        // event starts a check.
                        App.Current.MainWindow.Loaded += MainWindowLoaded;
                    }
                }));

                // Runs after the dispatcher block, so a window created above is already MainWindow
                // and gets shown; showing it raises Loaded.
                ShowMainWindow();
                ToastResult = false;
            }
            catch (Exception e)
            {
                _logger.Error("Error Occurred", e);
                // On failure the update view model returns to its idle Welcome state so the GUI
                // does not remain in a half-started check.
                updateViewModel.Activity = ActivityState.None;
                updateViewModel.State = GUIUpdateProcessState.Welcome;
                App.Current.CanShowMainWindow = true;
            }
        }

        private void MainWindowLoaded(object sender, RoutedEventArgs arguments)
        {
            App.Current.MainWindow.Loaded -= MainWindowLoaded;
            App.Current.ViewModelLocator.UpdateViewModel.CheckForUpdatesCommand.Execute(null);
        }

        /// <summary>
        /// Mirrors Download, but applies the updates; a null result re-enables CanShowMainWindow
        /// and stops.
        /// </summary>
        public void Install()
        {
            try
            {
                ToastResult = true;

                _logger.Info("Toast Command Status : Installing Updates");

                App.Current.Dispatcher.Invoke(
                    new System.Action(
                        () =>
                        {
                            if (ShouldViewDetails())
                            {
                                ViewDetails();
                                return;
                            }

                            GetApplicableUpdates();

                            if (_availableUpdates != null)
                            {
                                CancellationToken cancelToken = new CancellationToken();

                                ExtendedUpdatesApplyResult result = null;
                                var progress = new Progress<OperationProgress>();
                                progress.ProgressChanged += (sender, status) =>
                                {
                                    _logger.Info(string.Format("Stage : {0}", status.Stage));
                                };
                                bool autoReboot = false;

                                new InstanceHandler(App.ApplicationInfo).ExecuteClient(client =>
                                {
                                    result = client.ApplyUpdatesAsync(_availableUpdates, cancelToken, autoReboot, progress).Result;
                                }, true);

                                if (result == null)
                                {
                                    _logger.Error("Updates could not be installed");
                                    App.Current.CanShowMainWindow = true;
                                    return;
                                }

                                _logger.Info("Updates are successfully Installed");
                                App.Current.CanShowMainWindow = false;
                            }
                        }));
            }
            catch (System.Exception e)
            {
                _logger.Error("Error Occurred.", e);
            }
        }

        /// <summary>
        /// Restarts through the update view model's command without touching the main window.
        /// </summary>
        private void Restart()
        {
            _logger.Info("Restarting system via toast.");
            ToastResult = true;
            App.Current.ViewModelLocator.UpdateViewModel.SystemRestartCommand.Execute(null);
        }

        /// <summary>
        /// Shows the restart-pending screen. The return inside the lambda only exits the lambda, so
        /// ShowMainWindow still runs and ToastResult becomes false. With no main window, only the
        /// view-model state and result are set, and ShowMainWindow then finds no window to show.
        /// </summary>
        private void ShowGUIRestart()
        {
            IUpdateViewModel updateViewModel = App.Current.ViewModelLocator.UpdateViewModel;

            App.Current.Dispatcher.Invoke(
                new System.Action(
                    () =>
                    {
                        if (App.Current.MainWindow != null && App.Current.MainWindow is MainWindow)//Main window is there
                        {
                            GUIVisualState currentState =
                                (GUIVisualState)Enum.Parse(typeof(GUIVisualState), updateViewModel.State.ToString());
                            if (currentState == GUIVisualState.Maintenance_Update_CompleteWithRestart)
                            {
                                _logger.Info("GUI already updated.");
                                return;
                            }
                        }
                        else
                        {
                            updateViewModel.State = GUIUpdateProcessState.Maintenance_Update_CompleteWithRestart;
                            updateViewModel.UpdateResult = new UpdateResult(0, 0, 0, true);
                        }
                    }));

            ShowMainWindow();
            ToastResult = false;
        }

        /// <summary>
        /// Same flow as ShowGUIRestart for the no-restart completion state, passing false as the
        /// last UpdateResult argument.
        /// </summary>
        private void ShowUpdatesAppliedGUI()
        {
            IUpdateViewModel updateViewModel = App.Current.ViewModelLocator.UpdateViewModel;

            App.Current.Dispatcher.Invoke(
                new System.Action(
                    () =>
                    {
                        if (App.Current.MainWindow != null && App.Current.MainWindow is MainWindow)//Main window is there
                        {
                            GUIVisualState currentState =
                                (GUIVisualState)Enum.Parse(typeof(GUIVisualState), updateViewModel.State.ToString());
                            if (currentState == GUIVisualState.Maintenance_Update_Complete)
                            {
                                _logger.Info("GUI already updated.");
                                return;
                            }
                        }
                        else
                        {
                            updateViewModel.State = GUIUpdateProcessState.Maintenance_Update_Complete;
                            updateViewModel.UpdateResult = new UpdateResult(0, 0, 0, false);
                        }
                    }));

            ShowMainWindow();
            ToastResult = false;
        }

        /// <summary>
        /// Acts only on an existing MainWindow; when none exists, this does nothing.
        /// </summary>
        private void ShowMainWindow()
        {
            App.Current.Dispatcher.Invoke(
                new System.Action(
                    () =>
                    {
                        if (App.Current.MainWindow != null && App.Current.MainWindow is MainWindow)//Main window is there
                        {
                            _logger.Info("Main Window  : Not null");

                            // Make it topmost temporarily to show it in front of all other apps.
                            App.Current.MainWindow.Topmost = true;
                            // Restores a minimized window before activating it, so the window that
                            // comes forward is not still minimized.
                            App.Current.MainWindow.WindowState = WindowState.Normal;
                            App.Current.MainWindow.Activate();
                            App.Current.MainWindow.Show();
                            // Also asks Windows directly to bring the window's native handle to
                            // the foreground.
                            WinApi.SetForegroundWindow(new WindowInteropHelper(App.Current.MainWindow).Handle);
                        }
                    }));
        }

        /// <summary>
        /// Unlike ViewDetails, this shows only an existing main window and never creates one.
        /// </summary>
        private void LaunchApp()
        {
            App.Current.CanShowMainWindow = true;
            ShowMainWindow();
        }

        #endregion
        #region Public Methods
        /// <summary>
        /// Runs a fresh scan, which also updates the shared UpdateViewModel. Returns true only when
        /// the scan succeeded and found at least one update; every other outcome, including an
        /// exception, returns false.
        /// </summary>
        public bool CanCreateToast()
        {
            try
            {
                GetApplicableUpdates();
                if (null != _availableUpdates)
                {
                    if (UpdateCount > 0)
                    {
                        return true;
                    }
                    _logger.Info("Cannot find any available update.");
                }
                else
                {
                    _logger.Info("Available update is null.");
                }
            }
            catch (System.Exception e)
            {
                _logger.Error("Error Occurred.", e);
            }

            return false;
        }
        #endregion
    }
}
