using System;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Windows;
using System.Windows.Input;
using Torritix.App.Core.Configuration;
using Torritix.Obviria.FrameworkCore.Utility;
using Torritix.Obviria.Logger;
using Torritix.Obviria.UserSettings.Configuration;
using Torritix.Clarity.Controls;
using Torritix.Clarity.MVVM;
using Torritix.RALTARIO.ViewModels.Extensions;
using Torritix.RALTARIO.ViewModels.Interface;
using Torritix.GUI.Core.Constants;

namespace Torritix.RALTARIO.ViewModels.Base
{
    /// <summary>
    /// Base view model for the Advanced Driver Restore settings. It keeps
    /// DriverLibraryLocationValidationMessage in step with the enable flag, the source choice and
    /// CabPath.
    /// </summary>
    public class AdvancedDriverRestoreSettingsViewModelBase : ViewModel, IAdvancedDriverRestoreSettingsViewModel
    {
        private readonly ILog _logger = LogManager.GetLogger(typeof(AdvancedDriverRestoreSettingsViewModelBase));
        private string _driverLibraryLocationValidationMessage;
        private DelegateCommand<Torritix_Window> _browseCabPath = null;

        /// <summary>
        /// A driver library may be picked as a .cab or an .exe. Both are matched ignoring case.
        /// </summary>
        private const string CAB_EXTENSION = ".cab";
        private const string DUP_EXTENSION = ".exe";

        /// <summary>
        /// Property to get/set DriverLibraryLocationValidationMessage
        /// </summary>
        public string DriverLibraryLocationValidationMessage
        {
            get
            {
                return _driverLibraryLocationValidationMessage;
            }
            set
            {
                SetProperty(ref _driverLibraryLocationValidationMessage, value, "DriverLibraryLocationValidationMessage");
            }
        }

        #region View-Settings Bindings

        /// <summary>
        /// Boolean value to check the AdvancedDriverRestore setting and return the result
        /// </summary>
        public bool IsAdvancedDriverRestoreEnabled
        {
            get
            {
                return (bool)Settings.AdvancedDriverRestore.IsAdvancedDriverRestoreEnabled;
            }
            set
            {
                // The names passed to UpdateViewSetting must match the names tested in the
                // PropertyChanged handler, or no revalidation follows.
                UpdateViewSetting(() => { Settings.AdvancedDriverRestore.IsAdvancedDriverRestoreEnabled = value; }, "IsAdvancedDriverRestoreEnabled");
            }
        }

        /// <summary>
        /// Boolean value to disable the AdvancedDriverRestore option control 
        /// in the Settings Tab view by default in OEM WinPEmode.
        /// </summary>
        public bool IsFeatureAvailableEnabled
        {
            get
            {
                return Common.IsControlEnabled();
            }
        }

        /// <summary>
        /// Boolean value to check the CAB Source as Dellsetting and return the result
        /// </summary>
        public bool IsCabSourceTorritix
        {
            get
            {
                return (bool)Settings.AdvancedDriverRestore.IsCabSourceTorritix;
            }
            set
            {
                UpdateViewSetting(() => { Settings.AdvancedDriverRestore.IsCabSourceTorritix = value; }, "IsCabSourceTorritix");
            }
        }

        /// <summary>
        /// set/get CabPath value
        /// </summary>
        public string CabPath
        {
            get
            {
                return (string)Settings.AdvancedDriverRestore.CabPath;
            }
            set
            {
                UpdateViewSetting(() => { Settings.AdvancedDriverRestore.CabPath = value; }, "CabPath");
            }
        }

        /// <summary>
        /// Boolean boolean value to disable the CAB Source as Torritix control 
        /// in the Settings Tab view by default in OEM WinPEmode.    
        /// </summary>
        public bool IsCabSourceTorritixEnabled
        {
            get
            {
                return Common.IsControlEnabled();
            }
        }

        #endregion View-Settings Binding

        public AdvancedDriverRestoreSettingsViewModelBase()
        {
            // Any later property change on this object can trigger ValidateAdr through this
            // handler.
            PropertyChanged += AdvancedDriverRestoreSettingsViewModelBase_PropertyChanged;
        }

        public override void OnNewSession()
        {
            base.OnNewSession();
            // Validates after the base session setup, so the warning reflects the settings of the
            // new session.
            ValidateAdr(); //called to check if driver library is enabled and cabpath is empty
        }

        #region BrowseCabFilePath

        /// <summary>
        /// Property in which the command (for browse cab file path) will be bound to.
        /// </summary>
        public ICommand BrowseCabFilePathCommand
        {
            get
            {
                if (_browseCabPath == null)
                {
                    // Built once. It can run only while IsCabSourceTorritixEnabled is true.
                    _browseCabPath = new DelegateCommand<Torritix_Window>(DoBrowseCabFilePath, CanBrowseCabFilePath);
                }
                return _browseCabPath;
            }
        }

        /// <summary>
        /// Method to perform command action while browsing Cabfile path.
        /// Opens the default FileOpen dialog with the .cab extension
        /// </summary>
        private void DoBrowseCabFilePath(Torritix_Window owner)
        {
            // Returns before ShadeDown, so a null owner leaves the window unshaded.
            if (owner == null)
            {
                return;
            }

            owner.ShadeDown();
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog()
            {
                Title = App.Current.FindResource("localBrowseCabDialogTitle") as string,
                FileName = string.Empty,
                DefaultExt = App.Current.FindResource("localCabDefaultExt") as string,
                Filter = App.Current.FindResource("localCabDefaultFileFilter") as string,
                FilterIndex = 0, // Show the custom filter first.
                InitialDirectory = Torritix.App.Core.Configuration.RALTARIOCfg.MyDocumentsPath,
                CheckPathExists = true,
                Multiselect = false
            };

            // ShowDialog returns bool?. Only an explicit true counts as a selection, so cancel or
            // null leaves CabPath unchanged.
            if (dlg.ShowDialog(owner) == true)
            {
                try
                {
                    // A file with no extension yields an empty string, matches neither constant
                    // and gets the message box.
                    string extension = Path.GetExtension(dlg.FileName);
                    bool isCab = extension.Equals(CAB_EXTENSION, StringComparison.OrdinalIgnoreCase);
                    bool isDup = extension.Equals(DUP_EXTENSION, StringComparison.OrdinalIgnoreCase);
                    if (isCab || isDup)
                    {
                        CabPath = dlg.FileName;
                    }
                    else
                    {
                        // A rejected file leaves CabPath as it was.
                        Torritix_MessageBox.Show("AdvancedDriverRestoreSettings", App.Current.FindResource("localCatalogCabFileValidationMessage") as string, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                }
                catch (Exception ex)
                {
                    // A failure while checking the file is only logged, and CabPath keeps its old
                    // value.
                    _logger.Error("Exception Occurred.", ex);
                }
            }

            // Pairs with ShadeDown and runs whether or not a file was chosen.
            owner.ShadeUp();
        }

        /// <summary>
        /// Method to check whether DoBrowseCabFilePath method can be executed.
        /// </summary>
        private bool CanBrowseCabFilePath(Torritix_Window owner)
        {
            return IsCabSourceTorritixEnabled;
        }

        #endregion BrowseCabFilePath

        #region Validation

        private void AdvancedDriverRestoreSettingsViewModelBase_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            string property = e.PropertyName;

            /* avoiding the recursion when user selects the lib loc */

            if ("DriverLibraryLocationValidationMessage".Equals(property))
            {
                return;
            }

            // An empty or null property name means all properties changed, so it revalidates as
            // well.
            if (string.IsNullOrEmpty(property) || property.Equals("IsCabSourceTorritix") || property.Equals("IsAdvancedDriverRestoreEnabled") || property.Equals("CabPath"))
            {
                ValidateAdr();
            }
        }

        /// <summary>
        /// Validation method for CabPath
        /// </summary>
        public bool ValidateAdr()
        {
            // Cleared first so a warning from an earlier state cannot outlive the conditions that
            // caused it.
            DriverLibraryLocationValidationMessage = string.Empty;

            // Only a custom source with the feature enabled needs a path. Every other combination
            // is valid.
            if (!IsCabSourceTorritix && IsAdvancedDriverRestoreEnabled)
            {
                if (string.IsNullOrEmpty(CabPath))
                {
                    DriverLibraryLocationValidationMessage = App.Current.FindResource("localDriverLibraryLocationNotSelectedWarning") as string;
                }
                else
                {
                    string pathValidationResult;
                    if (FilePathUtility.ValidateFilePath(CabPath, out pathValidationResult, false) != FilePathUtility.PathValidationResult.Success) // do not allow files with invalid characters in file name 
                    {
                        DriverLibraryLocationValidationMessage = App.Current.FindResource("localInvalidDriverLibraryLocationWarning") as string;
                    }
                }
            }

            // Valid exactly when no warning was set above.
            return string.IsNullOrEmpty(DriverLibraryLocationValidationMessage);
        }

        #endregion
    }
}
