/*
 * Drives one settings editing session from start to close. OnNewSession opens a writable view,
 * records the catalog source, the filter and the Advanced Driver Restore flag as they stand, and
 * makes every tab reload. The save-or-cancel command validates the tabs in a fixed order and, if
 * they pass, compares the current values with the recorded ones, persists the view and raises only
 * the change events whose group differs. Cancelling skips validation and persisting; both paths
 * then drop the writable view and close the window.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Torritix.Clarity.Controls;
using Torritix.Clarity.MVVM;
using Torritix.GUI.Core.Constants;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.FrameworkCore.Utility;
using Torritix.Obviria.Logger;
using Torritix.Obviria.UserSettings.Configuration;
using Torritix.RALTARIO.ViewModels.Extensions;
using Torritix.RALTARIO.ViewModels.Interface;
using Torritix.RALTARIO.Views;

namespace Torritix.RALTARIO.ViewModels.Base
{
    /// <summary>
    /// The settings window: a session edits a writable view of <see cref="Settings"/> through the tab view models;
    /// saving validates the tabs and writes the view through to the service's registry, cancelling drops it.
    /// Saving tells the update view (through <see cref="MainViewModelBase"/>) which settings it depends on changed.
    /// </summary>
    public class SettingsViewModelBase : ViewModel, ISettingsViewModel
    {
        /// <summary>
        /// Command parameter that saves the changes; any other parameter cancels them.
        /// </summary>
        public const string SAVE = "Save";

        private readonly ILog _logger = LogManager.GetLogger(typeof(SettingsViewModelBase));
        private DelegateCommand<string> _saveOrCancelUserChangesCmd;
        private bool _isRestoreDefaultEnabled;
        private SettingsTab _selectedTab;
        /// <summary>
        /// Catalog and filter are held as joined strings from CatalogSource and Filter, so one
        /// string comparison on save tells whether any value in the group changed.
        /// </summary>
        private string _catalogsAtSessionStart;
        private string _filterAtSessionStart;
        /// <summary>
        /// Set in OnNewSession together with the two snapshot strings; DoSaveOrCancelUserChanges
        /// compares all three with the current values.
        /// </summary>
        private bool _advancedDriverRestoreAtSessionStart;

        /// <summary>
        /// True if the user may restore the default settings.
        /// </summary>
        public bool IsRestoreDefaultEnabled
        {
            get { return _isRestoreDefaultEnabled; }
            set { SetProperty(ref _isRestoreDefaultEnabled, value, "IsRestoreDefaultEnabled"); }
        }

        /// <summary>
        /// The tab shown.
        /// </summary>
        public SettingsTab SelectedTab
        {
            get { return _selectedTab; }
            set { SetProperty(ref _selectedTab, value, "SelectedTab"); }
        }

        /// <summary>
        /// Saves (parameter <see cref="SAVE"/>) or cancels the session's changes and closes the settings window.
        /// </summary>
        public ICommand SaveOrCancelUserChangesCommand
        {
            get
            {
                // Created on first read, so every later read returns the same command instance.
                if (_saveOrCancelUserChangesCmd == null)
                {
                    _saveOrCancelUserChangesCmd = new DelegateCommand<string>(DoSaveOrCancelUserChanges);
                }
                return _saveOrCancelUserChangesCmd;
            }
        }

        /// <summary>
        /// Starts an editing session: a new writable view of the settings, shown from the General tab.
        /// </summary>
        public override void OnNewSession()
        {
            Settings.CreateWritableView();
            // Taken right after the writable view is created and before any tab is reloaded, so
            // each snapshot holds the values at session start.
            _catalogsAtSessionStart = CatalogSource();
            _filterAtSessionStart = Filter();
            _advancedDriverRestoreAtSessionStart = Settings.AdvancedDriverRestore.IsAdvancedDriverRestoreEnabled;
            // Uses the same check that the filter tab uses to enable its controls.
            IsRestoreDefaultEnabled = Common.IsControlEnabled();
            SelectedTab = SettingsTab.General;
            // Runs last, so the tabs reload after the new view exists and the snapshots are
            // already recorded.
            UpdateSettingsViews();
        }

        /// <summary>
        /// Makes each tab show the settings again (after an import, for instance).
        /// </summary>
        public void UpdateSettingsViews()
        {
            ViewModelLocator locator = App.Current.ViewModelLocator;
            locator.SourceLocationSettingsViewModel.OnNewSession();
            locator.DownloadLocationSettingsViewModel.OnNewSession();
            locator.ProxySettingsViewModel.OnNewSession();
            locator.ScheduleTabViewModel.OnNewSession();
            locator.FilterSettingsViewModel.OnNewSession();
            locator.AdvancedDriverRestoreSettingsViewModel.OnNewSession();
            locator.BIOSSettingsViewModel.OnNewSession();
            locator.ImportExportTabViewModel.OnNewSession();
            locator.UserConsentViewModel.OnNewSession();
        }

        /// <summary>
        /// Validates every tab; selects the first tab with an invalid value.
        /// </summary>
        /// <param name="settingsView">The settings window.</param>
        /// <returns>True if all the settings are valid.</returns>
        public bool ValidateSettings(SettingsView settingsView)
        {
            ViewModelLocator locator = App.Current.ViewModelLocator;
            // The || chain stops at the first failing check. For example, if the catalog location
            // is invalid, the download location and proxy checks are not run and General is
            // selected.
            if (!locator.SourceLocationSettingsViewModel.ValidateCatalogLocation()
                || !locator.DownloadLocationSettingsViewModel.ValidateDownloadLocation()
                || !locator.ProxySettingsViewModel.ValidateProxySettings())
            {
                Select(settingsView, SettingsTab.General);
                return false;
            }

            // Reached only when all of the General tab's checks pass, so the Filter tab is chosen
            // only when General is already valid.
            if (!locator.FilterSettingsViewModel.ValidateFiltersApplied())
            {
                Select(settingsView, SettingsTab.Filter);
                return false;
            }

            // Checked last, so Advanced Driver Restore is selected only when General and Filter
            // are both valid.
            if (!locator.AdvancedDriverRestoreSettingsViewModel.ValidateAdr())
            {
                Select(settingsView, SettingsTab.AdvancedDriverRestore);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks that a path names a folder that can be used.
        /// </summary>
        /// <param name="path">The folder.</param>
        /// <returns>True if the folder path is valid.</returns>
        public bool ValidatePath(string path)
        {
            string fullPath;
            // Only the result code matters; the full path the utility returns is discarded.
            return FilePathUtility.ValidateDirectoryPath(path, out fullPath) == FilePathUtility.PathValidationResult.Success;
        }

        private void Select(SettingsView settingsView, SettingsTab tab)
        {
            // Set even when no window is open, so the view model still records which tab failed.
            SelectedTab = tab;
            if (settingsView == null)
            {
                return;
            }

            // Only Filter and AdvancedDriverRestore have their own cases; every other tab value
            // selects the General tab item.
            switch (tab)
            {
                case SettingsTab.Filter:
                    settingsView.tabs.SelectedItem = settingsView.UpdFilterTab;
                    break;
                case SettingsTab.AdvancedDriverRestore:
                    settingsView.tabs.SelectedItem = settingsView.ADRTab;
                    break;
                default:
                    settingsView.tabs.SelectedItem = settingsView.GeneralTab;
                    break;
            }
        }

        private void DoSaveOrCancelUserChanges(string action)
        {
            // The first open SettingsView window, or null if there is none. With null, Select only
            // updates SelectedTab and the Close at the end is skipped.
            SettingsView settingsView = Application.Current.Windows.OfType<SettingsView>().FirstOrDefault();

            // The match ignores case, so "save" also saves. A null parameter or any other text
            // cancels.
            if (string.Equals(action, SAVE, StringComparison.OrdinalIgnoreCase))
            {
                if (!ValidateSettings(settingsView))
                {
                    _logger.Info("The settings were not saved because some are invalid");
                    Torritix_MessageBox.Show(settingsView, (string)App.Current.FindResource("localValidationWarningHeading"),
                        (string)App.Current.FindResource("localValidationWarningMessage"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    // Returns before the writable view is deleted and the window is closed, so the
                    // window stays open with the user's edits for correction.
                    return;
                }

                // All three flags are worked out before persisting, by comparing the current
                // values with the session-start snapshots.
                bool catalogChanged = CatalogSource() != _catalogsAtSessionStart;
                bool filterChanged = Filter() != _filterAtSessionStart;
                bool advancedDriverRestoreChanged = Settings.AdvancedDriverRestore.IsAdvancedDriverRestoreEnabled != _advancedDriverRestoreAtSessionStart;

                // The events below are raised only after this write, so their handlers run once
                // the settings are persisted.
                Settings.PersistDirtyViewItems();
                _logger.Info("The settings were saved");

                // Each event is raised only for its own group. A session that changed only the
                // proxy, for instance, raises none of the three.
                if (catalogChanged)
                {
                    MainViewModelBase.RaiseCatalogSourceChanged(this);
                }
                if (filterChanged)
                {
                    MainViewModelBase.RaiseDownloadFilterChanged(this);
                }
                if (advancedDriverRestoreChanged)
                {
                    MainViewModelBase.RaiseAdvancedDriverRestoreIsAvailableChanged(this);
                }
            }
            else
            {
                _logger.Info("The settings changes were cancelled");
            }

            // Both the save and cancel paths reach this step. Deleting the view discards any
            // unsaved edits after a cancel.
            ConfigManager.DeleteWritableView(typeof(Settings));
            settingsView?.Close();
        }

        private static string CatalogSource()
        {
            string[] paths = Settings.General.CustomCatalogPaths;
            // The default-catalog flag comes first, then each custom path. For example, true with
            // paths C:\a and D:\b gives "True|C:\a|D:\b", and null paths give "True|".
            return (bool)Settings.General.EnableDefaultTorritixCatalog + "|" + string.Join("|", paths ?? new string[0]);
        }

        private static string Filter()
        {
            // Joins the mode's enum name with 17 True/False values: four recommendation levels,
            // six update types and seven device categories. Toggling any one of them changes the
            // string.
            return string.Join("|", new object[]
            {
                (Torritix.Obviria.UserSettings.Configuration.Constants.FilterApplicableModes)Settings.UpdateFilter.FilterApplicableMode,
                (bool)Settings.UpdateFilter.RecommendedLevel.IsCriticalUpdatesSelected, (bool)Settings.UpdateFilter.RecommendedLevel.IsSecurityUpdatesSelected,
                (bool)Settings.UpdateFilter.RecommendedLevel.IsRecommendedUpdatesSelected, (bool)Settings.UpdateFilter.RecommendedLevel.IsOptionalUpdatesSelected,
                (bool)Settings.UpdateFilter.UpdateType.IsDriverSelected, (bool)Settings.UpdateFilter.UpdateType.IsApplicationSelected,
                (bool)Settings.UpdateFilter.UpdateType.IsBiosSelected, (bool)Settings.UpdateFilter.UpdateType.IsFirmwareSelected,
                (bool)Settings.UpdateFilter.UpdateType.IsUtilitySelected, (bool)Settings.UpdateFilter.UpdateType.IsUpdateTypeOtherSelected,
                (bool)Settings.UpdateFilter.DeviceCategory.IsAudioSelected, (bool)Settings.UpdateFilter.DeviceCategory.IsChipsetSelected,
                (bool)Settings.UpdateFilter.DeviceCategory.IsInputSelected, (bool)Settings.UpdateFilter.DeviceCategory.IsNetworkSelected,
                (bool)Settings.UpdateFilter.DeviceCategory.IsStorageSelected, (bool)Settings.UpdateFilter.DeviceCategory.IsVideoSelected,
                (bool)Settings.UpdateFilter.DeviceCategory.IsDeviceCategoryOtherSelected,
            });
        }
    }
}
