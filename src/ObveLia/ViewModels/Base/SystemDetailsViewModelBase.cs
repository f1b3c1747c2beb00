/*
 * Backs a window that lists SystemDetailsEntryItem rows, exports them to a user-chosen XML file,
 * and, on close, cancels a scan that is still loading. GetInventoryData does nothing in this
 * class. The list arrives through DetailListing, and IsLoading has a protected setter. IsEmpty,
 * IsSystemDetailAvailable and CanExport are all computed from that list. Sort column and direction
 * start from RALTARIOCfg and are written back there when they change.
 */
using Torritix.App.Core;
using Torritix.App.Core.Configuration;
using Torritix.App.Core.ServiceAccessor;
using Torritix.Obviria.Logger;
using Torritix.Obviria.UpdateClient;
using Torritix.Obviria.UserSettings.Configuration;
using Torritix.Clarity.Controls;
using Torritix.Clarity.MVVM;
using Torritix.RALTARIO.ViewModels.Interface;
using Torritix.GUI.Core.Extensions;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Xml.Serialization;

namespace Torritix.RALTARIO.ViewModels.Base
{
    public class SystemDetailsViewModelBase : Clarity.MVVM.ViewModel, ISystemDetailsViewModel
    {
        #region Constructor
        public SystemDetailsViewModelBase() : base()
        {
            // The inventory path combines the machine-wide application data folder,
            // ClientInfo.RelativePath and inventory.xml.
            _inventoryFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), ClientInfo.RelativePath, "inventory.xml");

        }
        #endregion

        #region Private Variables
        protected readonly ILog _logger = LogManager.GetLogger(typeof(SystemDetailsViewModelBase));
        private DelegateCommand<Torritix_Window> _exportCmd;
        private String _inventoryFile = string.Empty;
        private List<SystemDetailsEntryItem> _sysDetailsList;
        /// <summary>
        /// Sort state is read from RALTARIOCfg at creation, which is the same place the SortColumn
        /// and SortDirection setters write to.
        /// </summary>
        private String _sortValue = RALTARIOCfg.SystemDetailsSortColumn;
        private ListSortDirection _sortDirection = RALTARIOCfg.SystemDetailsSortDirection;
        private bool _isLoading;
        private string _systemDetailsExportPathValidationMessage = string.Empty;
        private string _inventoryScanWarningMessage;
        private DelegateCommand<Torritix_Window> _systemInformationCloseCmd;
        private bool _isExportEnable = true;
        private bool _isCloseEnable = true;
        #endregion

        #region Command
        public ICommand ExportCommand
        {
            get
            {
                if (_exportCmd == null)
                {
                    _exportCmd = new DelegateCommand<Torritix_Window>(DoExport, CanExport);
                }
                return _exportCmd;
            }
        }
        #endregion

        #region Properties

        public string SortColumn
        {
            get { return _sortValue; }
            set
            {
                // Configuration is written only when the value actually changes, but SetProperty
                // runs in either case.
                if (_sortValue != value)
                {
                    RALTARIOCfg.SystemDetailsSortColumn = value;
                }
                SetProperty(ref _sortValue, value);
            }
        }

        public ListSortDirection SortDirection
        {
            get { return _sortDirection; }
            set
            {
                if (_sortDirection != value)
                {
                    RALTARIOCfg.SystemDetailsSortDirection = value;
                }
                SetProperty(ref _sortDirection, value);
            }
        }

        /// <summary>
        /// Reports false while loading, even when the list is null. Otherwise a null list or a
        /// zero-count list counts as empty.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                if (_isLoading)
                    return false;

                if (_sysDetailsList == null)
                    return true;
                else
                    return _sysDetailsList.Count == 0;
            }
        }

        public List<SystemDetailsEntryItem> DetailListing
        {
            get { return _sysDetailsList; }
            // The extra names also raise notifications for IsEmpty and IsSystemDetailAvailable,
            // which are computed from this list and have no setters of their own.
            set { SetProperty(ref _sysDetailsList, value, "DetailListing", "IsEmpty", "IsSystemDetailAvailable"); }
        }

        public bool IsSystemDetailAvailable
        {
            get
            {
                if (_sysDetailsList?.Count > 0)
                    return true;
                else
                    return false;
            }
        }

        public bool IsLoading
        {
            get { return _isLoading; }
            protected set { SetProperty(ref _isLoading, value); }
        }

        public string SystemDetailsExportPathValidationMessage
        {
            get
            {
                return _systemDetailsExportPathValidationMessage;
            }
            set
            {
                SetProperty(ref _systemDetailsExportPathValidationMessage, value);
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Export needs at least one row; a null or empty list disables it.
        /// </summary>
        private bool CanExport(Torritix_Window owner)
        {
            return (_sysDetailsList != null) && (_sysDetailsList.Count > 0);
        }

        /// <summary>
        /// A null owner returns at once. The chosen file's folder is checked with the settings view
        /// model's ValidatePath before anything is written. A failed check, or any exception from
        /// ExportInventory, sets the inaccessible-folder message, while a successful export clears
        /// it. The owner stays shaded while the dialog is open, and the working directory is
        /// restored afterwards.
        /// </summary>
        private void DoExport(Torritix_Window owner)
        {

            if (owner == null)
                return;

            owner.ShadeDown();
            // Keeping the original directory to preserve the current Directory for a while.
            string lastDir = Environment.CurrentDirectory;

            SaveFileDialog fileDialog = new SaveFileDialog();
            fileDialog.Title = (String)App.Current.FindResource("localSysDetailsExportDialogTitle");
            fileDialog.FileName = (String)App.Current.FindResource("localSysDetailsDefaultFileName");
            fileDialog.DefaultExt = (String)App.Current.FindResource("localSysDetailsDefaultExt");
            fileDialog.Filter = (String)App.Current.FindResource("localSysDetailsDefaultFileFilter");
            fileDialog.FilterIndex = 0;
            fileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            fileDialog.CheckPathExists = true;
            fileDialog.OverwritePrompt = true;

            // Display SaveFileDialog
            if (fileDialog.ShowDialog(owner) == true)
            {
                // Remove the File name from String
                string directory = Path.GetDirectoryName(fileDialog.FileName);

                if (!App.Current.ViewModelLocator.SettingsViewModel.ValidatePath(directory))
                {
                    SystemDetailsExportPathValidationMessage = (String)App.Current.FindResource("localInaccessibleFolderLocation");
                }
                else
                {
                    SystemDetailsExportPathValidationMessage = string.Empty;
                    try
                    {
                        //Export the Inventory.
                        ExportInventory(fileDialog.FileName);
                        _ = (String)App.Current.FindResource("localSysDetailsExport");

                    }
                    catch (Exception ex)
                    {
                        ex.Data.Add("TargetFile", fileDialog.FileName);
                        _logger.Error("Exception Occurred.", ex);
                        SystemDetailsExportPathValidationMessage = (String)App.Current.FindResource("localInaccessibleFolderLocation");
                    }
                }
            }
            Environment.CurrentDirectory = lastDir;
            owner.ShadeUp();
        }

        private void ExportInventory(string exportFilePath)
        {
            try
            {
                // Serializes the whole DetailListing as List<SystemDetailsEntryItem>. StreamWriter
                // replaces any existing file, since the save dialog has already asked about
                // overwriting. Errors are logged and rethrown so that DoExport can show its
                // message.
                XmlSerializer serializer = new XmlSerializer(typeof(List<SystemDetailsEntryItem>));
                using (TextWriter writer = new StreamWriter(exportFilePath))
                {
                    serializer.Serialize(writer, this.DetailListing);
                }
                _logger.Info("File exported successfully.");

            }
            catch (Exception ex)
            {
                _logger.Error("Exception Occurred.", ex);
                throw;
            }
        }


        /// <summary>
        /// This does nothing here; an override supplies the actual loading.
        /// </summary>
        public virtual void GetInventoryData()
        {
        }
        #endregion


        public string InventoryScanWarningMessage
        {
            get
            {
                return _inventoryScanWarningMessage;
            }
            set
            {
                SetProperty(ref _inventoryScanWarningMessage, value);
            }
        }

        /// <summary>
        /// Command to close dialog
        /// </summary>
        public ICommand SystemInformationCloseCommand
        {
            get
            {
                if (_systemInformationCloseCmd == null)
                {
                    _systemInformationCloseCmd = new DelegateCommand<Clarity.Controls.Torritix_Window>(CancelICOperation);
                }
                return _systemInformationCloseCmd;
            }
        }

        public bool IsExportEnable
        {
            get
            {
                return _isExportEnable;
            }
            set
            {
                SetProperty(ref _isExportEnable, value);
            }
        }

        public bool IsCloseEnable
        {
            get
            {
                return _isCloseEnable;
            }
            set
            {
                SetProperty(ref _isCloseEnable, value);
            }
        }

        #region Function
        /// <summary>
        /// If a scan is loading, close and export are disabled and the update client is asked to
        /// cancel the current operation. The loading flag is cleared in the field directly, with no
        /// change notification, and the window closes only after the await finishes. If cancelling
        /// throws, IsLoading is set false through the property and the error is logged. The window
        /// is closed in either case.
        /// </summary>
        private async void CancelICOperation(Clarity.Controls.Torritix_Window dialog)
        {
            try
            {
                if (_isLoading)
                {
                    IsCloseEnable = false;
                    IsExportEnable = false;
                    _isLoading = false;
                    await new InstanceHandler(App.ApplicationInfo).ExecuteClientTask(client => client.CancelCurrentOperation());

                }
            }
            catch (Exception ex)
            {
                IsLoading = false;
                _logger.Error(ex.Message, ex);
            }
            CloseSystemInformationWindow(dialog);
        }

        /// <summary>
        /// With a null dialog nothing happens here, including re-enabling the buttons. In WPF,
        /// setting DialogResult is allowed only on a window opened with ShowDialog.
        /// </summary>
        private void CloseSystemInformationWindow(Clarity.Controls.Torritix_Window dialog)
        {
            if (dialog != null)
            {
                IsCloseEnable = true;
                IsExportEnable = true;
                dialog.DialogResult = true;
                dialog.Close();
            }
        }
    }
    #endregion
}
