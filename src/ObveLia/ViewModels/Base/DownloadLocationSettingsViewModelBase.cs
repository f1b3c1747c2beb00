using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using Torritix.App.Core.Configuration;
using Torritix.Obviria.FrameworkCore.Utility;
using Torritix.Obviria.Logger;
using Torritix.Obviria.UserSettings.Configuration;
using Torritix.Clarity.Controls;
using Torritix.Clarity.MVVM;
using Torritix.RALTARIO.ViewModels.Extensions;
using Torritix.RALTARIO.ViewModels.Interface;
using FilePathUtility = Torritix.Obviria.FrameworkCore.Utility.FilePathUtility;

namespace Torritix.RALTARIO.ViewModels.Base
{
    /// <summary>
    /// Base view model for the download folder setting. It keeps DownloadPathValidationMessage in
    /// step with DownloadPath.
    /// </summary>
    public class DownloadLocationSettingsViewModelBase : ViewModel, IDownloadLocationSettingsViewModel
    {
        private DelegateCommand<Torritix_Window> _browseDownloadPath;

        /// <summary>
        /// Property to find whether to show the download path option in settings window.
        /// </summary>
        public bool IsDownloadPathEnabled
        {
            get
            {
                return Common.IsControlEnabled();
            }
        }

        /// <summary>
        /// Property to set/get the download path location
        /// </summary>
        public string DownloadPath
        {
            get
            {
                return (string)Settings.General.DownloadPath;
            }
            set
            {
                UpdateViewSetting(() =>
                {
                    Settings.General.DownloadPath = value;
                }, "DownloadPath");
            }
        }

        /// <summary>
        /// Backing field of DownloadPathValidationMessage
        /// </summary>
        private string _downloadPathValidationMessage = string.Empty;

        public DownloadLocationSettingsViewModelBase()
        {
            // Changes to DownloadPath, or a change with no property name, trigger revalidation
            // through this handler.
            PropertyChanged += DownloadLocationSettingsViewModelBase_PropertyChanged;
        }

        public override void OnNewSession()
        {
            base.OnNewSession();
            // Validates after the base session setup, so the message matches the loaded path.
            ValidateDownloadLocation();
        }

        /// <summary>
        /// Property in which the SelectDownloadPathCommand will be bound to.
        /// </summary>
        public ICommand SelectDownloadPathCommand
        {
            get
            {
                if (_browseDownloadPath == null)
                {
                    _browseDownloadPath = new DelegateCommand<Torritix_Window>(DoSelectDownloadPath, CanSelectDownloadPath);
                }
                return _browseDownloadPath;
            }
        }

        /// <summary>
        /// Private method to perform browse download folder path
        /// </summary>
        private void DoSelectDownloadPath(Torritix_Window owner)
        {
            // Returns before ShadeDown, so nothing is shaded for a null owner.
            if (owner == null)
            {
                return;
            }

            owner.ShadeDown();
            {
                // Seeding SelectedPath with the current setting opens the dialog at that folder.
                FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog
                {
                    ShowNewFolderButton = true,
                    Description = App.Current.FindResource("localDownloadFileLocation") as string,
                    SelectedPath = DownloadPath
                };

                // Only OK changes the path. Cancel leaves the path and the message untouched.
                if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
                {
                    DownloadPath = folderBrowserDialog.SelectedPath;
                    // Validates directly instead of relying on the PropertyChanged handler having
                    // run for the setter.
                    ValidateDownloadLocation();
                }
            }
            owner.ShadeUp();
        }

        /// <summary>
        /// Method to check whether DoSelectDownloadPath method can be executed.
        /// We do not want for it to run on the constructor unless the setting is enabled.
        /// </summary>
        private bool CanSelectDownloadPath(Torritix_Window owner)
        {
            // Browsing follows the same flag that shows the download path option.
            return IsDownloadPathEnabled;
        }

        private void DownloadLocationSettingsViewModelBase_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            string property = e.PropertyName;

            /* avoiding the recursion when user selects the lib loc */
            if ("DownloadPathValidationMessage".Equals(property))
            {
                return;
            }

            // An empty or null name means all properties changed, so it revalidates too.
            if (string.IsNullOrEmpty(property) || property.Equals("DownloadPath"))
            {
                ValidateDownloadLocation();
            }
        }

        /// <summary>
        /// Gets or sets the download path validation message.
        /// </summary>
        /// <value>
        /// The download path validation message.
        /// </value>
        public string DownloadPathValidationMessage
        {
            get { return _downloadPathValidationMessage; }
            // The setter is private, so only ValidateDownloadLocation changes the message.
            private set { SetProperty(ref _downloadPathValidationMessage, value, "DownloadPathValidationMessage"); }
        }

        /// <summary>
        /// Validate the DownloadLocation setting
        /// </summary>
        /// <returns>
        /// true if the path is valid otherwise false
        /// </returns>
        public bool ValidateDownloadLocation()
        {
            string message;
            // Any result other than Success shows the same inaccessible-folder message, whatever
            // the cause of the failure.
            if (FilePathUtility.ValidateDirectoryPath(DownloadPath, out message, false, null, true) != FilePathUtility.PathValidationResult.Success)
            {
                DownloadPathValidationMessage = App.Current.FindResource("localInaccessibleFolderLocation") as string;
                return false;
            }
            else
            {
                DownloadPathValidationMessage = string.Empty;
                return true;
            }
        }
    }
}
