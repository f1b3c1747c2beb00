/*
 * Backs the import and export buttons of the settings tab with two commands that move the user
 * settings to and from a file picked in a file dialog. Export first checks the settings through
 * the settings view model, can save pending edits, then writes the file. Import asks before
 * overwriting, reads the file through an XML importer and refreshes the settings views. Both
 * commands start the dialog in the last folder used for import or export when it still exists,
 * shade the owner window while working, put back the process current directory afterwards and
 * report failure as a configuration error on the main view model.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Input;
using Torritix.App.Core.Configuration;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Configuration.Transform;
using Torritix.Obviria.Logger;
using Torritix.Obviria.UserSettings.Configuration;
using Torritix.Clarity.Controls;
using Torritix.Clarity.MVVM;
using Torritix.RALTARIO.ViewModels.Extensions;
using Torritix.RALTARIO.ViewModels.Interface;
using Torritix.RALTARIO.Views;
using Torritix.GUI.Core.Constants;

namespace Torritix.RALTARIO.ViewModels.Base
{
    public class ImportExportTabViewModelBase : ViewModel, IImportExportTabViewModel
    {
        protected readonly ILog _logger = LogManager.GetLogger(typeof(ImportExportTabViewModelBase));
        /// <summary>
        /// CanSave returns this constant, so the import command can always run; the export command
        /// has no can-execute check at all.
        /// </summary>
        private const bool CAN_SAVE = true;
        private DelegateCommand<Torritix_Window> _exportSettingsCmd;
        private DelegateCommand<Torritix_Window> _importSettingsCmd;

        private string _exportPathValidationMessage = string.Empty;

        /// <summary>
        /// Boolean value which adds the ability to hide the importExport's import and export functional controls.
        /// </summary>
        public bool IsImportExportEnabled
        {
            get
            {
                return Common.IsControlEnabled();
            }
        }

        public ImportExportTabViewModelBase()
        {
            PropertyChanged += ImportExportTabViewModelBase_PropertyChanged;
        }

        /// <summary>
        /// Get the ExportSettingsCommand which will be bound to.
        /// </summary>
        public ICommand ExportSettingsCommand
        {
            get
            {
                if (_exportSettingsCmd == null)
                {
                    _exportSettingsCmd = new DelegateCommand<Torritix_Window>(DoExportUserSettings);
                }
                return _exportSettingsCmd;
            }
        }

        /// <summary>
        /// Get the ImportSettingsCommand which will be bound to.
        /// </summary>
        public ICommand ImportSettingsCommand
        {
            get
            {
                if (_importSettingsCmd == null)
                {
                    // Built once and cached, so every binding shares one command object.
                    _importSettingsCmd = new DelegateCommand<Torritix_Window>(DoImportUserSettings, CanSave);
                }
                return _importSettingsCmd;
            }
        }

        /// <summary>
        /// Listens to this view model's own change notifications.
        /// </summary>
        private void ImportExportTabViewModelBase_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            string property = e.PropertyName;

            /* avoiding the recursion when user selects the lib loc */
            if ("ExportPathValidationMessage".Equals(property))
            {
                return;
            }

            // A null or empty property name, the WPF signal that every property changed, clears
            // any stale export path message; setting it raises a notification that the early
            // return above ignores.
            if (string.IsNullOrEmpty(property))
            {
                ExportPathValidationMessage = string.Empty;
            }
        }

        /// <summary>
        /// Invokes when Export button is clicked.
        /// </summary>
        /// <param name="owner">DialogWindow to show on top.</param>
        private void DoExportUserSettings(Torritix_Window owner)
        {
            SettingsView window;
            // Export needs a SettingsView because validation runs against it; a null owner or any
            // other window makes the command do nothing.
            window = owner as SettingsView;
            if (window == null)
            {
                return;
            }

            // When validation fails the method returns before shading the window, so no ShadeUp is
            // owed on this path.
            if (!App.Current.ViewModelLocator.SettingsViewModel.ValidateSettings(window))
            {
                _logger.Info("Unable to export settings because the settings are invalid");
                string statusMessage = App.Current.FindResource("localValidationWarningMessage") as string;
                string heading = App.Current.FindResource("localValidationWarningHeading") as string;
                Torritix_MessageBox.Show(owner, heading, statusMessage, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                App.Current.ViewModelLocator.SettingsViewModel.ValidateSettings(window); // highlight the bad but move on
                return;
            }

            // Pairs with the ShadeUp at the end of the method; both dialog outcomes and both
            // export outcomes reach it.
            window.ShadeDown();

            // On Yes the modified time is stamped, the dirty view items are persisted and a fresh
            // writable view is made before the export. On No the pending edits are not persisted
            // here.
            if (Settings.HasUnsavedChanges())
            {
                string statusMessage = App.Current.FindResource("localUnsavedChangesWarningMessage") as string;
                string heading = App.Current.FindResource("localUnsavedChangesWarningHeading") as string;
                MessageBoxResult result = Torritix_MessageBox.Show(owner, heading, statusMessage, MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
                if (result == MessageBoxResult.Yes)
                {
                    // DateTime.Now.ToString() uses the current culture, so the stored time's
                    // format follows the user's locale.
                    string modifyTime = DateTime.Now.ToString();
                    Settings.General.SettingsModifiedTime = modifyTime;
                    _logger.Info("Settings were modified at " + modifyTime);
                    Settings.PersistDirtyViewItems();
                    Settings.CreateWritableView();
                }
            }

            // save the value of the environment current directory
            string environmentCurrentDirectory = Environment.CurrentDirectory;

            // The Documents folder is only a fallback; the block below swaps in the remembered
            // folder when there is one.
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog
            {
                Title = App.Current.FindResource("localSettingsExportDialogTitle") as string,
                FileName = App.Current.FindResource("localSettingsDefaultFileName") as string,
                DefaultExt = App.Current.FindResource("localSettingsDefaultExt") as string,
                Filter = App.Current.FindResource("localSettingsDefaultFileFilter") as string,
                FilterIndex = 0, // Show the custom filter first.
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                CheckPathExists = true,
                OverwritePrompt = true
            };

            // set InitialDirectory to last successful import/export save location
            string exportImportDirectory = Torritix.App.Core.Configuration.RALTARIOCfg.LastExportImportDirectory;
            // A blank remembered folder, or one that no longer exists, keeps the Documents folder
            // as the start.
            if (!string.IsNullOrWhiteSpace(exportImportDirectory) && Directory.Exists(exportImportDirectory))
            {
                dlg.InitialDirectory = exportImportDirectory;
            }

            // Process save file dialog box results
            if (dlg.ShowDialog(owner) == true)
            {
                // Save document
                bool exportSucceeded = false;
                string selectedFile = dlg.FileName;
                string selectedPath = Path.GetDirectoryName(selectedFile);
                // ValidatePath is given the folder of the chosen file, not the file itself.
                if (!App.Current.ViewModelLocator.SettingsViewModel.ValidatePath(selectedPath))
                {
                    ExportPathValidationMessage = App.Current.FindResource("localInaccessibleFolderLocation") as string;
                    exportSucceeded = true;
                    _logger.Error("Unable to export settings to " + selectedFile);
                }
                else
                {
                    ExportPathValidationMessage = string.Empty;
                    try
                    {
                        // Export gets the application version along with the path. If it throws,
                        // exportSucceeded stays false and the catch below logs the error.
                        exportSucceeded = Settings.Export(selectedFile, App.ApplicationInfo.Version);
                        if (exportSucceeded)
                        {
                            _logger.Info(string.Format("Settings last modified at {0} were exported to {1}", Settings.General.SettingsModifiedTime, selectedFile));
                            string selectedDirectory = Path.GetDirectoryName(selectedFile);
                            // Plain string equality is case-sensitive, so the same folder typed
                            // with different case is written again; the folder is only remembered
                            // after a successful export.
                            if (selectedDirectory != exportImportDirectory)
                            {
                                Torritix.App.Core.Configuration.RALTARIOCfg.LastExportImportDirectory = selectedDirectory;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Puts the file name on the exception so the log entry names the file that
                        // failed.
                        ex.Data.Add("Export File", selectedFile);
                        _logger.Error(ex.Message, ex);
                    }
                }

                // A false result or a caught exception both end here: the failure is logged and a
                // configuration error is raised on the main view model.
                if (!exportSucceeded)
                {
                    _logger.Error("Unable to export settings to " + selectedFile);
                    // Inform the session that there was a problem
                    App.Current.ViewModelLocator.MainViewModel.ApplicationError(ApplicationErrorType.Configuration, true);
                }
            }

            // restore the environment current directory value
            Environment.CurrentDirectory = environmentCurrentDirectory;

            // The current directory was put back just above because a file dialog can change it,
            // and relative paths used later would then resolve against the chosen folder.
            window.ShadeUp();
        }

        /// <summary>
        /// Invokes when Import button is clicked.
        /// </summary>
        /// <param name="owner">DialogWindow to show on top.</param>
        private void DoImportUserSettings(Torritix_Window owner)
        {
            // Unlike export, import works with any window as owner and does not validate the
            // current settings first.
            if (owner == null)
            {
                return;
            }

            string statusMessage = App.Current.FindResource("localOverwriteWarningMessage") as string;
            string heading = App.Current.FindResource("localOverwriteWarningHeading") as string;
            MessageBoxResult result = Torritix_MessageBox.Show(owner, heading, statusMessage, MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
            // Anything but Yes, including closing the box, cancels before the window is shaded or
            // a dialog opens.
            if (result != MessageBoxResult.Yes)
            {
                return;
            }

            owner.ShadeDown();

            // save the value of the environment current directory
            string environmentCurrentDirectory = Environment.CurrentDirectory;

            // The default extension is the literal ".xml", while the title, file name and filter
            // come from resources.
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog
            {
                Title = App.Current.FindResource("localSettingsImportDialogTitle") as string,
                FileName = App.Current.FindResource("localSettingsDefaultFileName") as string,
                DefaultExt = ".xml",
                Filter = App.Current.FindResource("localSettingsDefaultFileFilter") as string,
                FilterIndex = 0, // Show the custom filter first.
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                CheckPathExists = true,
                Multiselect = false
            };

            // set InitialDirectory to last successful import/export save location
            string exportImportDirectory = Torritix.App.Core.Configuration.RALTARIOCfg.LastExportImportDirectory;
            if (!string.IsNullOrWhiteSpace(exportImportDirectory) && Directory.Exists(exportImportDirectory))
            {
                dlg.InitialDirectory = exportImportDirectory;
            }

            if (dlg.ShowDialog(owner) == true)
            {
                bool importSucceeded = false;
                string selectedFile = dlg.FileName;
                try
                {
                    // The old modified time is kept only for the debug log. The changed flag is
                    // cleared first, so after the import it shows whether this import set a new
                    // time. That chooses which info message is written below.
                    string oldSettingsTime = (string)Settings.General.SettingsModifiedTime;
                    Settings.General.SettingsModifiedTimeChanged = false;
                    // FileShare.ReadWrite lets the file open even when another process holds it
                    // open for writing. The using block closes the stream before the result is
                    // acted on.
                    using (Stream fileStream = File.Open(selectedFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        importSucceeded = Settings.Import(new XmlImporter(fileStream));
                    }

                    if (importSucceeded)
                    {
                        _logger.Debug("Settings previously modified at " + oldSettingsTime + " were overwritten by settings import");
                        if (Settings.General.SettingsModifiedTimeChanged)
                        {
                            _logger.Info(string.Format("Settings modified at {0} were imported from {1}", Settings.General.SettingsModifiedTime, selectedFile));
                        }
                        else
                        {
                            _logger.Info("Settings modified at an unknown time were imported from " + selectedFile);
                        }

                        string selectedDirectory = Path.GetDirectoryName(selectedFile);
                        // As with export, the remembered folder changes only on success and only
                        // when it differs.
                        if (selectedDirectory != exportImportDirectory)
                        {
                            Torritix.App.Core.Configuration.RALTARIOCfg.LastExportImportDirectory = selectedDirectory;
                        }

                        // Views are refreshed only after a successful import, so the screen shows
                        // the imported values.
                        App.Current.ViewModelLocator.SettingsViewModel.UpdateSettingsViews();
                    }
                }
                catch (Exception ex)
                {
                    // A thrown import leaves importSucceeded false and falls into the same failure
                    // reporting as a false result.
                    ex.Data.Add("Import File", selectedFile);
                    _logger.Error(ex.Message, ex);
                }

                if (!importSucceeded)
                {
                    _logger.Error("Unable to import settings from " + selectedFile);

                    // Inform the session that there was a problem
                    App.Current.ViewModelLocator.MainViewModel.ApplicationError(ApplicationErrorType.Configuration, true);
                }
            }

            // restore the environment current directory value
            Environment.CurrentDirectory = environmentCurrentDirectory;

            // Pairs with the ShadeDown after the overwrite confirmation.
            owner.ShadeUp();
        }

        /// <summary>
        /// Determine if the user can click the custom control save/ok button.
        /// </summary>
        private bool CanSave(Torritix_Window dialog)
        {
            return CAN_SAVE;
        }

        public override void OnNewSession()
        {
            base.OnNewSession();
            // Writes the field directly, so no change notification is raised and a bound view is
            // not told that the message was cleared.
            _exportPathValidationMessage = string.Empty;
        }

        public string ExportPathValidationMessage
        {
            get { return _exportPathValidationMessage; }
            // Only this class can set the message; views can only read it.
            private set { SetProperty(ref _exportPathValidationMessage, value, "ExportPathValidationMessage"); }
        }
    }
}
