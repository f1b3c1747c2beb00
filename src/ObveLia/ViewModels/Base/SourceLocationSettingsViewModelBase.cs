/*
 * Keeps the ordered list of catalog locations stored in Settings.General.CustomCatalogPaths, and
 * shows it as LocationItem rows on the settings screen. Reading Locations rebuilds the rows from
 * the saved array. The add, delete and move commands change the rows, then SaveCatalogList writes
 * them back as a string array, storing the Torritix site as the $TORRITIX$ token. The user types
 * or browses a path into CustomCatalogPath. The class listens to its own PropertyChanged and
 * reruns ValidateCatalogLocation when that path, the saved list or the default-catalog flag
 * changes, and the outcome lands in CatalogPathValidationMessage.
 */
using Torritix.App.Core.Configuration;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.FrameworkCore.Utility;
using Torritix.Obviria.Logger;
using Torritix.Obviria.UserSettings.Configuration;
using Torritix.Clarity.Controls;
using Torritix.Clarity.MVVM;
using Torritix.RALTARIO.ViewModels.Extensions;
using Torritix.RALTARIO.ViewModels.Interface;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Xml.Serialization;

namespace Torritix.RALTARIO.ViewModels.Base
{
    public class SourceLocationSettingsViewModelBase : Clarity.MVVM.ViewModel, ISourceLocationSettingsViewModel
    {
        #region Data Member
        private static readonly ILog _logger = LogManager.GetLogger(typeof(SourceLocationSettingsViewModelBase));
        private DelegateCommand _addNewCatalogCmd;
        /// <summary>
        /// This is one collection instance for the life of the view model. LoadCatalogs clears and
        /// refills it instead of replacing it, so anything bound to Locations keeps holding the
        /// same object.
        /// </summary>
        private ObservableCollection<LocationItem> _locationsList = new ObservableCollection<LocationItem>();
        private string _customCatalogPath = string.Empty;
        private string _catalogPathValidationMessage = string.Empty;
        /// <summary>
        /// Guards the PropertyChanged handler against re-entry. The handler itself sets
        /// CustomCatalogPath and, through validation, CatalogPathValidationMessage, and those raise
        /// PropertyChanged again. While this flag is true, those nested notifications are ignored.
        /// </summary>
        private bool _inPropertyChangeHandler;
        private DelegateCommand<Clarity.Controls.Torritix_Window> _browseForCatalogCommand;
        #endregion

        #region Constructor

        /// <summary>
        /// Default Constructor
        /// </summary>
        public SourceLocationSettingsViewModelBase()
            : base()
        {
            // Because the view model listens to its own notifications,
            // CatalogPathValidationMessage stays current without callers running validation after
            // they change the path, the saved list or the default-catalog flag.
            this.PropertyChanged += SourceLocationSettingsViewModelBase_PropertyChanged;
        }


        #endregion

        #region Public Property

        /// <summary>
        /// Gets or sets URLs of catalog location/s set by user in the Settings
        /// </summary>
        public string[] CatalogsPath
        {
            get
            {
                // This is the raw saved array. The $TORRITIX$ entry, when present, is part of it
                // and counts toward Length in both validation checks.
                return (String[])Settings.General.CustomCatalogPaths;
            }
            set
            {
                // The write goes through UpdateViewSetting under the name "CatalogsPath", which is
                // one of the names the PropertyChanged handler tests before revalidating.
                base.UpdateViewSetting(() => { Settings.General.CustomCatalogPaths = (ConfigValue<string[]>)value; }, "CatalogsPath");
            }
        }

        /// <summary>
        /// Gets whether the Catalog location add button is enabled or not.
        /// </summary>
        public bool IsAddNewCatalogEnabled
        {
            get
            {
                // The same check also drives CanAddNewCatalog and CanBrowseForCatalog, and in
                // LoadCatalogs it decides whether each row's delete and move buttons are shown.
                return Extensions.Common.IsControlEnabled();
            }
        }
        public ObservableCollection<LocationItem> Locations
        {
            get
            {
                // Every read discards and recreates all rows from CatalogsPath. Row state that was
                // not written back through SaveCatalogList does not survive the next read.
                LoadCatalogs();
                return _locationsList;
            }
        }


        /// <summary>
        /// Gets or sets URL of tool catalog location set by user in the Settings
        /// </summary>
        public string CustomCatalogPath
        {
            get { return _customCatalogPath; }
            // Holds the typed or browsed path that has not been added yet. SaveCatalogList and
            // OnNewSession reset it to empty.
            set { SetProperty(ref _customCatalogPath, value); }
        }

        /// <summary>
        /// Gets Validity message for catalog location/s in settings screen
        /// </summary>
        public String CatalogPathValidationMessage
        {
            get
            {
                return _catalogPathValidationMessage;
            }
            // Only the validation methods and the duplicate check in AddToCatalogList write this
            // message.
            private set
            {
                SetProperty(ref _catalogPathValidationMessage, value);
            }
        }

        /// <summary>
        /// Gets whether the Torritix Catalog checkbox is enabled or not.
        /// </summary>
        public bool IsEnableDefaultTorritixCatalog
        {
            get
            {
                return Extensions.Common.IsControlEnabled();
            }
        }

        /// <summary>
        /// Gets or sets whether to allow access to Torritix owned web site to download updates or not.
        /// </summary>
        public bool EnableDefaultTorritixCatalog
        {
            get
            {
                // When this is false, it becomes one of the two conditions of the no-catalog check
                // in ValidateCatalogLocation.
                return (bool)Settings.General.EnableDefaultTorritixCatalog;
            }
            set
            {
                UpdateViewSetting(() => { Settings.General.EnableDefaultTorritixCatalog = (ConfigValue<bool>)value; }, "EnableDefaultTorritixCatalog");
            }
        }
        #endregion

        #region Public Function

        /// <summary>
        /// Event handler to handle session release.
        /// </summary>
        public override void OnNewSession()
        {
            base.OnNewSession();

            //Clear Custom path on new session and remove validation errors
            CustomCatalogPath = string.Empty;

            // With the path now empty, validation only reports whether any catalog remains. If the
            // default catalog is off and the saved list is empty, the no-catalog message stays;
            // otherwise the message is cleared.
            ValidateCatalogLocation();
        }


        /// <summary>
        /// Defines the add catalog command.
        /// </summary>
        public ICommand AddNewCatalogCommand
        {
            get
            {
                if (_addNewCatalogCmd == null)
                {
                    // CanAddNewCatalog reads only IsAddNewCatalogEnabled, so the command stays
                    // enabled whatever has been typed. Empty or invalid paths are filtered inside
                    // DoAddNewCatalog.
                    _addNewCatalogCmd = new DelegateCommand(DoAddNewCatalog, CanAddNewCatalog);
                }
                return _addNewCatalogCmd;
            }
        }

        /// <summary>
        /// Defines Browse for catalog location command.
        /// </summary>
        public ICommand BrowseForCatalogCommand
        {
            get
            {
                if (_browseForCatalogCommand == null)
                {
                    // The command parameter is the owning window, which is shaded and used as the
                    // parent of the file dialog.
                    _browseForCatalogCommand = new DelegateCommand<Clarity.Controls.Torritix_Window>(BrowseForCatalogLocation, CanBrowseForCatalog);
                }

                return _browseForCatalogCommand;
            }
        }
        #endregion

        #region Other Function


        #region  SourceLocation Method
        /// <summary>
        /// Order is the 1-based display position, and the delete and move handlers find rows by the
        /// Id their button passes in. Example: the saved array ["$TORRITIX$", "C:\a.xml"] gives row
        /// 1 with the localized site name, Torritix true, and delete and move-up hidden, then row 2
        /// with the path and move-down hidden.
        /// </summary>
        private void LoadCatalogs()
        {
            //clear the items in the catalogs list
            _locationsList.Clear();

            //fill out the items
            List<string> catalogsPath = new List<string>(CatalogsPath);
            // Read once before the loop, so IsControlEnabled is evaluated once per rebuild instead
            // of once per row.
            bool bIsAddNewCatalogEnabled = IsAddNewCatalogEnabled;
            for (int i = 0; i < catalogsPath.Count; i++)
            {
                LocationItem location = new LocationItem()
                {
                    Order = (i + 1),
                    DeleteButtonCommand = new DelegateCommand<int>(DeleteCatalogButton_Click),
                    MoveDownButtonCommand = new DelegateCommand<int>(MoveCatalogDownButton_Click),
                    MoveUpButtonCommand = new DelegateCommand<int>(MoveCatalogUpButton_Click),
                };

                // Both sides are upper-cased, so the token matches in any letter case. Text gets
                // the localized name only for display; SaveCatalogList writes the token back from
                // the Torritix flag, not from Text.
                if (catalogsPath[i].ToUpper() == "$TORRITIX$")
                {
                    location.Text = (string)App.Current.FindResource("localTorritixDownloadSite");
                    location.Torritix = true;
                    location.DeleteButtonVisibility = Visibility.Hidden;
                }
                else
                {
                    location.Text = catalogsPath[i];
                }

                // Only the first row passes this test. A single-entry list therefore hides both
                // move buttons, through this check and the next one.
                if (i <= 0)
                {
                    location.MoveUpButtonVisibility = Visibility.Hidden;
                }

                if (i == (catalogsPath.Count - 1))
                {
                    location.MoveDownButtonVisibility = Visibility.Hidden;
                }

                // When adding is disabled, the list is read-only: all three buttons are hidden
                // whatever the row's position.
                if (!bIsAddNewCatalogEnabled)
                {
                    location.MoveDownButtonVisibility = Visibility.Hidden;
                    location.MoveUpButtonVisibility = Visibility.Hidden;
                    location.DeleteButtonVisibility = Visibility.Hidden;
                }                

                _locationsList.Add(location);
            }
        }

        /// <summary>
        /// Finds the clicked row by Id, then the row whose Order is one higher, and swaps their
        /// contents instead of their places in the collection. Only Text, Torritix and
        /// DeleteButtonVisibility travel with the entry. The move arrows stay with the position, so
        /// the first and last rows keep their hidden arrows. If either search finds no match, its
        /// index stays 0.
        /// </summary>
        private void MoveCatalogDownButton_Click(int id)
        {
            int firstSelected = 0;
            int secondSelected = 0;

            for (int i = 0; i < _locationsList?.Count; i++)
            {
                if (_locationsList[i].Id == id)
                {
                    firstSelected = i;
                    break;
                }
            }

            for (int i = 0; i < _locationsList?.Count; i++)
            {
                // Example: clicking move-down on the row with Order 2 in a three-row list swaps it
                // with the row of Order 3, then saves the new order.
                if (_locationsList[i].Order == (_locationsList[firstSelected].Order + 1))
                {
                    secondSelected = i;
                    break;
                }
            }

            String tempString = _locationsList[firstSelected].Text;
            _locationsList[firstSelected].Text = _locationsList[secondSelected].Text;
            _locationsList[secondSelected].Text = tempString;

            bool tempBool = _locationsList[firstSelected].Torritix;
            _locationsList[firstSelected].Torritix = _locationsList[secondSelected].Torritix;
            _locationsList[secondSelected].Torritix = tempBool;

            Visibility tempVisibility = _locationsList[firstSelected].DeleteButtonVisibility;
            _locationsList[firstSelected].DeleteButtonVisibility = _locationsList[secondSelected].DeleteButtonVisibility;
            _locationsList[secondSelected].DeleteButtonVisibility = tempVisibility;

            try
            {
                SaveCatalogList();
            }
            catch (Exception ex)
            {
                ex.Data.Add("Action", "MoveDown");
                ex.Data.Add("Item", _locationsList[firstSelected].Text);
                ex.Data.Add("Torritix", _locationsList[firstSelected].Torritix.ToString());
            }
        }

        /// <summary>
        /// This mirrors the move-down handler. Here the clicked row is secondSelected and the row
        /// with Order one lower is firstSelected, so the same swap moves the entry up.
        /// </summary>
        private void MoveCatalogUpButton_Click(int id)
        {
            int firstSelected = 0;
            int secondSelected = 0;

            for (int i = 0; i < _locationsList?.Count; i++)
            {
                if (_locationsList[i].Id == id)
                {
                    secondSelected = i;
                    break;
                }
            }

            for (int i = 0; i < _locationsList?.Count; i++)
            {
                if (_locationsList[i].Order == (_locationsList[secondSelected].Order - 1))
                {
                    firstSelected = i;
                    break;
                }
            }

            String tempString = _locationsList[firstSelected].Text;
            _locationsList[firstSelected].Text = _locationsList[secondSelected].Text;
            _locationsList[secondSelected].Text = tempString;

            bool tempBool = _locationsList[firstSelected].Torritix;
            _locationsList[firstSelected].Torritix = _locationsList[secondSelected].Torritix;
            _locationsList[secondSelected].Torritix = tempBool;

            Visibility tempVisibility = _locationsList[firstSelected].DeleteButtonVisibility;
            _locationsList[firstSelected].DeleteButtonVisibility = _locationsList[secondSelected].DeleteButtonVisibility;
            _locationsList[secondSelected].DeleteButtonVisibility = tempVisibility;

            try
            {
                SaveCatalogList();
            }
            catch (Exception ex)
            {
                ex.Data.Add("Action", "MoveUp");
                ex.Data.Add("Item", _locationsList[secondSelected].Text);
                ex.Data.Add("Torritix", _locationsList[firstSelected].Torritix.ToString());
            }
        }

        /// <summary>
        /// Removes the first row with the matching Id, renumbers Order from 1 and resets the move
        /// arrows by position, because removing an end row changes which rows sit at the ends.
        /// Example: deleting the first of three rows leaves the old second row at Order 1 with
        /// move-up hidden.
        /// </summary>
        private void DeleteCatalogButton_Click(int id)
        {
            String catalog = string.Empty;

            for (int i = 0; i < _locationsList?.Count; i++)
            {
                if (_locationsList[i].Id == id)
                {
                    catalog = _locationsList[i].Text;
                    _locationsList.RemoveAt(i);
                    break;
                }
            }

            for (int i = 0; i < _locationsList?.Count; i++)
            {
                _locationsList[i].Order = (i + 1);

                if (i == 0)
                {
                    _locationsList[i].MoveUpButtonVisibility = Visibility.Hidden;
                }
                else
                {
                    _locationsList[i].MoveUpButtonVisibility = Visibility.Visible;
                }

                if (i == (_locationsList.Count - 1))
                {
                    _locationsList[i].MoveDownButtonVisibility = Visibility.Hidden;
                }
                else
                {
                    _locationsList[i].MoveDownButtonVisibility = Visibility.Visible;
                }
            }

            try
            {
                SaveCatalogList();
                // Validation runs after saving, so deleting the last entry while the default
                // catalog is off sets the no-catalog message.
                ValidateCatalogLocation();
            }
            catch (Exception ex)
            {
                ex.Data.Add("Action", "Delete");
                ex.Data.Add("Item", catalog);
            }
        }

        /// <summary>
        /// An empty or null property name is the convention for "all properties changed". In that
        /// case the typed path is cleared as well, before validation runs.
        /// </summary>
        private void SourceLocationSettingsViewModelBase_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_inPropertyChangeHandler)
                return;
            _inPropertyChangeHandler = true;

            string propertyName = e.PropertyName;
            if (String.IsNullOrEmpty(propertyName))
            {
                CustomCatalogPath = string.Empty;
            }

            // Only these inputs trigger revalidation. Changes to other properties, including the
            // validation message itself, do not.
            if ((String.IsNullOrEmpty(propertyName)) ||
                (propertyName.Equals("EnableDefaultTorritixCatalog")) ||
                (propertyName.Equals("CatalogsPath")) ||
                 (propertyName.Equals("CustomCatalogPath")))
            {
                ValidateCatalogLocation();
            }

            _inPropertyChangeHandler = false;
        }

        /// <summary>
        /// Returns true and clears the message only when both checks pass. The no-catalog check
        /// runs first, so when the default catalog is off and nothing is saved, its message wins
        /// even if the typed path is also invalid.
        /// </summary>
        public bool ValidateCatalogLocation()
        {
            if ((!EnableDefaultTorritixCatalog) && (CatalogsPath.Length == 0))
            {
                CatalogPathValidationMessage = (String)App.Current.FindResource("localNoCatalogFound");
                return false;
            }

            //Validate the path for the custom catalog path entered
            if (ValidateCustomCatalogTextEntry() == false)
                return false;

            CatalogPathValidationMessage = string.Empty;
            return true;
        }

        /// <summary>
        /// An empty typed path always passes. A non-empty path fails once five or more entries are
        /// saved: with four saved, a fifth is accepted; with five, the limit message is set.
        /// Otherwise FilePathUtility must accept the path with .xml or .cab as the allowed
        /// extensions. This method sets the message only on failure; ValidateCatalogLocation does
        /// the clearing.
        /// </summary>
        public bool ValidateCustomCatalogTextEntry()
        {
            //Validate the path and the extension of the entered catalog
            if (CustomCatalogPath.Length > 0)
            {
                //There are more catalog locations than the user interface can display
                if (CatalogsPath.Length >= 5)
                {
                    CatalogPathValidationMessage = (String)App.Current.FindResource("localCatalogLocationLimitExceededMessage");
                    return false;
                }

                string errorDetails;
                if (FilePathUtility.ValidateFilePath(CustomCatalogPath, out errorDetails, validExtensions: new string[] { ".xml", ".cab" }) != FilePathUtility.PathValidationResult.Success)
                {
                    CatalogPathValidationMessage = (String)App.Current.FindResource("localCatalogPathInvalidMessage");
                    return false;
                }
            }

            return true;
        }

        private bool CanAddNewCatalog()
        {
            return IsAddNewCatalogEnabled;
        }

        private bool CanBrowseForCatalog(Clarity.Controls.Torritix_Window owner)
        {
            return IsAddNewCatalogEnabled;
        }

        /// <summary>
        /// Only puts the chosen file into CustomCatalogPath. Nothing is added until
        /// AddNewCatalogCommand runs, and the path change triggers validation through the
        /// PropertyChanged handler. A null owner returns before any shading, and ShadeDown and
        /// ShadeUp bracket the dialog on the owner.
        /// </summary>
        private void BrowseForCatalogLocation(Clarity.Controls.Torritix_Window owner)
        {
            if (owner == null)
                return;

            owner.ShadeDown();
            // Keeping the original directory to preserve the current Directory for a while.
            string lastDir = Environment.CurrentDirectory;

            OpenFileDialog fileDialog = new OpenFileDialog();
            fileDialog.Title = (String)App.Current.FindResource("localBrowseCatalogDialogTitle"); ;
            fileDialog.FileName = string.Empty;
            fileDialog.DefaultExt = (String)App.Current.FindResource("localCatalogDefaultExt");
            fileDialog.Filter = (String)App.Current.FindResource("localCatalogDefaultFileFilter");
            fileDialog.FilterIndex = 0;
            fileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            fileDialog.CheckPathExists = true;
            fileDialog.Multiselect = false;

            // Display OpenFileDialog
            if (fileDialog.ShowDialog(owner) == true)
            {
                try
                {
                    // Open document
                    CustomCatalogPath = fileDialog.FileName;
                }
                catch (Exception ex)
                {
                    ex.Data.Add("CatalogPath", fileDialog.FileName);
                }
            }
            //Restoring the Current Directory
            Environment.CurrentDirectory = lastDir;
            owner.ShadeUp();
        }

        /// <summary>
        /// Rebuilds the saved array in the current row order. Rows flagged Torritix are written as
        /// the $TORRITIX$ token, not their displayed text, so LoadCatalogs recognises them again.
        /// Clearing CustomCatalogPath afterwards empties the entry box after every add, delete and
        /// move, and raises the notification that revalidates.
        /// </summary>
        private void SaveCatalogList()
        {
            string[] catalogList = new string[_locationsList.Count];

            for (int i = 0; i < _locationsList.Count; i++)
            {
                if (_locationsList[i].Torritix)
                {
                    catalogList[i] = "$TORRITIX$";
                }
                else
                {
                    catalogList[i] = _locationsList[i].Text;
                }
            }

            CatalogsPath = catalogList;
            CustomCatalogPath = string.Empty;
        }

        /// <summary>
        /// The duplicate test compares exactly and case-sensitively against the saved array. On a
        /// match, only the duplicate message is set and nothing is saved, so the typed path stays
        /// in the box.
        /// </summary>
        private void AddToCatalogList(string filePath)
        {
            // Checking already catalog list its already added or not.
            foreach (string catalog in CatalogsPath)
            {
                if (String.Equals(catalog, filePath))
                {
                    CatalogPathValidationMessage = (String)App.Current.FindResource("localCatalogPathDuplicateMessage");
                    return;
                }
            }

            // The new row goes to the top with move-up hidden. Its move-down is hidden only when
            // nothing was saved before. The former first row then gets its move-up arrow back, and
            // Orders are renumbered from 1 before saving.
            LocationItem location = new LocationItem()
            {
                Text = filePath,
                DeleteButtonCommand = new DelegateCommand<int>(DeleteCatalogButton_Click),
                MoveDownButtonCommand = new DelegateCommand<int>(MoveCatalogDownButton_Click),
                MoveUpButtonCommand = new DelegateCommand<int>(MoveCatalogUpButton_Click),
                MoveUpButtonVisibility = Visibility.Hidden,
                MoveDownButtonVisibility = ((CatalogsPath.Length == 0) ? Visibility.Hidden : Visibility.Visible)
            };

            if (_locationsList.Count > 0)
            {
                _locationsList[0].MoveUpButtonVisibility = Visibility.Visible;
            }

            //Insert at the top of the list
            _locationsList.Insert(0, location);

            for (int i = 0; i < _locationsList.Count; i++)
            {
                _locationsList[i].Order = (i + 1);
            }

            SaveCatalogList();
        }

        /// <summary>
        /// The entry check runs again here because the command is enabled regardless of the current
        /// message. Any exception is logged with the path placed in its Source.
        /// </summary>
        private void DoAddNewCatalog()
        {
            try
            {
                //If the text in the ComboBox is empty then don't do anything just log a message
                if (string.IsNullOrEmpty(CustomCatalogPath))
                {
                    _logger.Info("Custom catalog source : Empty String");
                    return;
                }

                if (ValidateCustomCatalogTextEntry() == false)
                    return;

                AddToCatalogList(CustomCatalogPath);
                _logger.Info("Added custom catalog source : " + CustomCatalogPath);

            }
            catch (Exception ex)
            {
                ex.Source = CustomCatalogPath;
                _logger.Error(ex.Message, ex);
            }
        }
        #endregion

        #endregion
    }
}
