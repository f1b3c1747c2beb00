/*
 * Wires the update view and the side bar to view models from the application's locator in code,
 * mostly by naming view model properties in bindings and by handing commands to buttons. The
 * constructor binds the update view, shows the visual state for the current update state, then
 * subscribes to the update view model so each later State change switches the visual state on the
 * UI thread. Once the window is loaded, the first-run setup dialog may be shown. Settings_Click
 * builds the settings dialog, its tabs and their bindings anew on each call, shows it modally,
 * then cleans up after it closes.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using Torritix.App.Core.Configuration;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.UserSettings.Configuration;
using Torritix.Obviria.UserSettings.Configuration.Constants;
using Torritix.Obviria.Logger;
using Torritix.RALTARIO.ViewModels;
using Torritix.RALTARIO.ViewModels.Interface;
using Torritix.RALTARIO.Views;

namespace Torritix.RALTARIO
{
    /// <summary>
    /// The main window: hosts the side bar and the update view, shows the update view's visual state for the update
    /// view model's <see cref="IUpdateViewModel.State"/>, runs the first-run setup and opens the settings.
    /// </summary>
    public partial class MainWindow
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(MainWindow));

        /// <summary>
        /// Creates the main window.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();

            ViewModelLocator locator = App.Current.ViewModelLocator;
            IUpdateViewModel updateViewModel = locator.UpdateViewModel;
            BindUpdateView(updateViewModel);
            BindSideBarView();
            // Subscribing after BindUpdateView matters: BindUpdateView already shows the current
            // state, and this handler only covers later changes.
            updateViewModel.PropertyChanged += UpdateViewModel_PropertyChanged;
            locator.SideBarViewModel.Refresh();

            // The setup dialog waits for Loaded because it uses this window as its Owner, and WPF
            // refuses an owner window that has not been shown yet.
            Loaded += MainWindow_Loaded;
        }

        /// <summary>
        /// Joins the update view's buttons to the update view model's commands.
        /// </summary>
        private void BindUpdateView(IUpdateViewModel viewModel)
        {
            // Several buttons share one command, so all of them follow that command's CanExecute
            // together.
            updateView.check.Command = viewModel.CheckForUpdatesCommand;
            updateView.check_main.Command = viewModel.CheckForUpdatesCommand;
            updateView.retry_last.Command = viewModel.CheckForUpdatesCommand;
            updateView.download_and_install.Command = viewModel.DownloadAndInstallCommand;
            updateView.install_downloads.Command = viewModel.DownloadAndInstallCommand;
            updateView.retry_downloads.Command = viewModel.DownloadAndInstallCommand;
            updateView.cancel_maintenance.Command = viewModel.CancelMaintenanceCommand;
            updateView.cancel_restore.Command = viewModel.CancelRestoreCommand;
            // The restore element gets no Command, so its enabled state comes from this binding
            // and the click runs the command through a mouse binding.
            updateView.restore.SetBinding(IsEnabledProperty, new Binding("AdvancedDriverRestoreIsEnabled"));
            updateView.restore.InputBindings.Add(new MouseBinding(viewModel.AdvancedDriverRestoreCommand, new MouseGesture(MouseAction.LeftClick)));
            updateView.restart.Command = viewModel.SystemRestartCommand;
            updateView.customize.Command = viewModel.CustomizeCommand;
            updateView.close.Click += (sender, e) => Close();
            updateView.ok_to_exit_blocking.Click += (sender, e) => viewModel.DoExitBlocking();
            // These bindings have no Source, so they resolve against whatever DataContext the
            // update view's elements inherit.
            updateView.progressbar_status.SetBinding(RangeBase.ValueProperty, new Binding("ProgressValue"));
            updateView.progressbar_status.SetBinding(RangeBase.MinimumProperty, new Binding("ProgressMinimum"));
            updateView.progressbar_status.SetBinding(RangeBase.MaximumProperty, new Binding("ProgressMaximum"));
            updateView.progressbar_status.SetBinding(ProgressBar.IsIndeterminateProperty, new Binding("ProgressIsIndeterminate"));
            updateView.check_message.SetBinding(TextBlock.TextProperty, new Binding("ProgressText"));
            updateView.NoUpdatesMessageText.SetBinding(TextBlock.TextProperty, new Binding("WarningMessage"));
            // This cast throws InvalidCastException if the view model implements the interface
            // without deriving from UpdateViewModelBase.
            var updateViewModelBase = (ViewModels.Base.UpdateViewModelBase)viewModel;
            updateView.critical_updates.SetBinding(ToggleButton.IsCheckedProperty, new Binding("CriticalIsChecked") { Mode = BindingMode.TwoWay });
            // The click handler runs after the toggle, so it passes the new check state; an
            // indeterminate (null) IsChecked is passed as false because of the == true comparison.
            updateView.critical_updates.Click += (s, a) => updateViewModelBase.SelectAllCriticalCommand.Execute(updateView.critical_updates.IsChecked == true);
            updateView.security_updates.SetBinding(ToggleButton.IsCheckedProperty, new Binding("SecurityIsChecked") { Mode = BindingMode.TwoWay });
            updateView.security_updates.Click += (s, a) => updateViewModelBase.SelectAllSecurityCommand.Execute(updateView.security_updates.IsChecked == true);
            updateView.recommended_updates.SetBinding(ToggleButton.IsCheckedProperty, new Binding("RecommendedIsChecked") { Mode = BindingMode.TwoWay });
            updateView.recommended_updates.Click += (s, a) => updateViewModelBase.SelectAllRecommendedCommand.Execute(updateView.recommended_updates.IsChecked == true);
            updateView.optional_updates.SetBinding(ToggleButton.IsCheckedProperty, new Binding("OptionalIsChecked") { Mode = BindingMode.TwoWay });
            updateView.optional_updates.Click += (s, a) => updateViewModelBase.SelectAllOptionalCommand.Execute(updateView.optional_updates.IsChecked == true);
            updateView.autorestart_option.SetBinding(ToggleButton.IsCheckedProperty, new Binding("AutoRestart") { Mode = BindingMode.TwoWay });
            // Shows the state the view model already has, since no State change may follow for a
            // while.
            ShowState(viewModel);
        }

        /// <summary>
        /// Shows the side bar view model's values in the side bar view.
        /// </summary>
        private void BindSideBarView()
        {
            sideBarView.model.SetBinding(TextBlock.TextProperty, new Binding("ModelName"));
            sideBarView.servicetag.SetBinding(TextBlock.TextProperty, new Binding("ServiceTag"));
            // The "g" format shows the date with the short time, in the current culture.
            sideBarView.lastcheck.SetBinding(TextBlock.TextProperty, new Binding("LastCheckForUpdates") { StringFormat = "g" });
            sideBarView.lastupdate.SetBinding(TextBlock.TextProperty, new Binding("LastInstallUpdates") { StringFormat = "g" });
            sideBarView.links.SetBinding(IsEnabledProperty, new Binding("IsLinksEnabled"));
        }

        private void UpdateViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other property changes are ignored here; they reach the view through the bindings.
            if (e.PropertyName == "State")
            {
                // PropertyChanged may be raised on a worker thread; Invoke marshals to the UI
                // thread and blocks the raising thread until the state is shown.
                Dispatcher.Invoke(() => ShowState((IUpdateViewModel)sender));
            }
        }

        /// <summary>
        /// Shows the update view's visual state named after the view model's state.
        /// </summary>
        private void ShowState(IUpdateViewModel viewModel)
        {
            // GoToElementState looks for states defined on the element itself, so the view's
            // content root is used, not the UserControl.
            var root = updateView.Content as FrameworkElement;
            string state = viewModel.State.ToString();
            // The state name is the enum value's name; when the root is missing or has no state of
            // that name, the view stays as it is and only a debug line is written.
            if (root == null || !VisualStateManager.GoToElementState(root, state, true))
            {
                _Logger.Debug("The update view has no visual state " + state);
            }
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The setup runs only while the configuration flag is true and the application is not
            // running unattended.
            if (!(bool)RALTARIOCfg.ShowSetupPopup || App.IsRunningUnattended)
            {
                return;
            }

            try
            {
                ISetupViewModel setupViewModel = App.Current.ViewModelLocator.SetupViewModel;
                var setup = new SetupView { Owner = this, DataContext = setupViewModel };
                // Choices reach the view model only when a radio button becomes checked; the ok
                // button just closes the dialog.
                setup.YesUseDefaults.Checked += (s, a) => setupViewModel.UseReccomendedScheduleDefaults = true;
                setup.NoNotNow.Checked += (s, a) => setupViewModel.SchedulerOff = true;
                setup.ok.Click += (s, a) => setup.Close();
                setup.ShowDialog();
                // The flag is cleared only after the dialog closes normally; if showing it throws,
                // the error is logged and the setup is offered again on the next load.
                RALTARIOCfg.ShowSetupPopup = false;
            }
            catch (Exception ex)
            {
                _Logger.Error("Unable to show the first-run setup", ex);
            }
        }

        private void Settings_Click(object sender, RoutedEventArgs e)
        {
            ISettingsViewModel settingsViewModel = App.Current.ViewModelLocator.SettingsViewModel;
            // OnNewSession runs before the dialog is built, so the views read the view model's
            // values for this session.
            settingsViewModel.OnNewSession();
            ViewModelLocator locator = App.Current.ViewModelLocator;
            var settings = new SettingsView { Owner = this, DataContext = settingsViewModel };
            settings.generalTabView.proxyView.DataContext = locator.ProxySettingsViewModel;
            settings.generalTabView.userConsentView.DataContext = locator.UserConsentViewModel;
            // If the consent view model is not a UserConsentViewModelBase, the link gets a null
            // command and does nothing.
            settings.generalTabView.userConsentView.privacystatement_link.Command =
                (locator.UserConsentViewModel as ViewModels.Base.UserConsentViewModelBase)?.LaunchPrivacyStatementCommand;
            BindProxyView(settings.generalTabView.proxyView, locator.ProxySettingsViewModel);
            // The tab contents are created anew on each opening, so no state carries over between
            // dialogs.
            settings.UpdSettingsTab.Content = ScheduleTab(locator.ScheduleTabViewModel);
            settings.ImportExportTab.Content = ImportExportPanel(locator.ImportExportTabViewModel, settings);
            settings.TPLTab.Content = new TextBox
            {
                Text = locator.ThirdPartyLicensesTabViewModel.LicenseText,
                IsReadOnly = true,
                TextWrapping = TextWrapping.Wrap,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            };
            // Ok passes SAVE as the parameter; cancel sets none, so its command gets null.
            settings.ok.Command = settingsViewModel.SaveOrCancelUserChangesCommand;
            settings.ok.CommandParameter = ViewModels.Base.SettingsViewModelBase.SAVE;
            settings.cancel.Command = settingsViewModel.SaveOrCancelUserChangesCommand;
            // Read once when the dialog opens; later changes to the view model do not update the
            // button.
            settings.defaults.IsEnabled = settingsViewModel.IsRestoreDefaultEnabled;
            settings.defaults.Click += (s, a) =>
            {
                // Resets every setting of the Settings type, then refreshes the views so they show
                // the reset values.
                ConfigManager.ResetAll(typeof(Settings));
                settingsViewModel.UpdateSettingsViews();
            };
            // Throws InvalidCastException if the source location view model does not derive from
            // SourceLocationSettingsViewModelBase.
            var sourceLocations = (ViewModels.Base.SourceLocationSettingsViewModelBase)locator.SourceLocationSettingsViewModel;
            // Enter in the catalog box runs AddNewCatalogCommand with a null parameter.
            settings.generalTabView.customCatalog.InputBindings.Add(new KeyBinding(sourceLocations.AddNewCatalogCommand, Key.Enter, ModifierKeys.None));
            // A double-click browses for a catalog, passing the settings dialog as the parameter.
            settings.generalTabView.customCatalog.MouseDoubleClick += (s, a) => sourceLocations.BrowseForCatalogCommand.Execute(settings);
            settings.generalTabView.proxyView.OnNewSession();
            // ShowDialog blocks until the dialog closes; the two cleanup calls after it run
            // whether the user saved or cancelled.
            settings.ShowDialog();
            ConfigManager.DeleteWritableView(typeof(Settings));
            settings.generalTabView.proxyView.OnCloseSettings();
        }

        /// <summary>
        /// Shows the proxy settings view model's values in the proxy view.
        /// </summary>
        private static void BindProxyView(ProxyView proxyView, IProxySettingsViewModel viewModel)
        {
            proxyView.DataContext = viewModel;
            // The initial check state is set before the handlers are attached, so it does not
            // write back to the view model; UseDefaultProxy true leaves the custom box unchecked.
            proxyView.custom.IsChecked = !viewModel.UseDefaultProxy;
            proxyView.custom.Checked += (s, a) => viewModel.UseDefaultProxy = false;
            proxyView.custom.Unchecked += (s, a) => viewModel.UseDefaultProxy = true;
            proxyView.server.SetBinding(TextBox.TextProperty, new Binding("Server"));
            proxyView.server.SetBinding(IsEnabledProperty, new Binding("ServerEnabled"));
            // A null Port is shown as an empty box instead of an empty string conversion error.
            proxyView.port.SetBinding(TextBox.TextProperty, new Binding("Port") { TargetNullValue = string.Empty });
            proxyView.port.SetBinding(IsEnabledProperty, new Binding("PortEnabled"));
            proxyView.UseAuthentication.SetBinding(ToggleButton.IsCheckedProperty, new Binding("UseAuthentication"));
            proxyView.UseAuthentication.SetBinding(IsEnabledProperty, new Binding("UseAuthenticationEnabled"));
            proxyView.proxyUserName.SetBinding(TextBox.TextProperty, new Binding("UserName"));
        }

        /// <summary>
        /// The Update Settings tab: the schedule view with its view model's reboot wait and automation mode.
        /// </summary>
        private static ScheduleTabView ScheduleTab(IScheduleTabViewModel viewModel)
        {
            var view = new ScheduleTabView { DataContext = viewModel };
            // The combo box lists every value of RebootWaitOption, and the binding selects the one
            // the view model holds.
            view.RebootWait.ItemsSource = Enum.GetValues(typeof(RebootWaitOption));
            view.RebootWait.SetBinding(Selector.SelectedItemProperty, new Binding("RebootWait"));
            view.RebootWait.SetBinding(IsEnabledProperty, new Binding("IsRebootWaitEnabled"));
            // Set before the Checked handler is attached, so the initial value is not written
            // back; only checking sets the mode, unchecking changes nothing here.
            view.DownloadAndInstall.IsChecked = viewModel.AutomationMode == AutomationModes.DownloadInstallAndNotify;
            view.DownloadAndInstall.Checked += (s, a) => viewModel.AutomationMode = AutomationModes.DownloadInstallAndNotify;
            view.DownloadAndInstall.SetBinding(IsEnabledProperty, new Binding("IsAutomationModeEnabled"));
            return view;
        }

        /// <summary>
        /// The Import/Export tab: export and import buttons on the import/export view model.
        /// </summary>
        private static UIElement ImportExportPanel(IImportExportTabViewModel viewModel, SettingsView settings)
        {
            // The panel's DataContext lets the message binding below resolve against the
            // import/export view model.
            var panel = new StackPanel { DataContext = viewModel };
            panel.Children.Add(new Clarity.Controls.Torritix_Button
            {
                Content = "Export",
                Command = viewModel.ExportSettingsCommand,
                CommandParameter = settings,
                IsEnabled = viewModel.IsImportExportEnabled,
            });
            panel.Children.Add(new Clarity.Controls.Torritix_Button
            {
                Content = "Import",
                Command = viewModel.ImportSettingsCommand,
                CommandParameter = settings,
                IsEnabled = viewModel.IsImportExportEnabled,
            });
            var message = new TextBlock();
            message.SetBinding(TextBlock.TextProperty, new Binding("ExportPathValidationMessage"));
            panel.Children.Add(message);
            return panel;
        }
    }
}
