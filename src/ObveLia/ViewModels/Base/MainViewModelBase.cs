using System;
using System.Reflection;
using System.Windows;
using Torritix.Clarity.Controls;
using Torritix.Clarity.MVVM;
using Torritix.GUI.Core.Constants;
using Torritix.Obviria.Logger;
using Torritix.RALTARIO.ViewModels.Interface;

namespace Torritix.RALTARIO.ViewModels.Base
{
    /// <summary>
    /// The main window: the application's version, whether the settings may be opened, the application errors the
    /// user is told about, and the notifications that settings the update view depends on changed.
    /// </summary>
    public class MainViewModelBase : ViewModel, IMainViewModel
    {
        private readonly ILog _logger = LogManager.GetLogger(typeof(MainViewModelBase));
        private bool _isSettingsEnabled = true;

        /// <summary>
        /// Raised when the update source (catalog) settings changed.
        /// </summary>
        public static event EventHandler OnCatalogSourceChanged;

        /// <summary>
        /// Raised when the update filter settings changed.
        /// </summary>
        public static event EventHandler OnDownloadFilterChanged;

        /// <summary>
        /// Raised when Advanced Driver Restore was enabled or disabled.
        /// </summary>
        public static event EventHandler OnAdvancedDriverRestoreIsAvailableChanged;

        /// <summary>
        /// The application's version.
        /// </summary>
        public string Version => (Assembly.GetEntryAssembly() ?? GetType().Assembly).GetName().Version.ToString();

        /// <summary>
        /// True if the settings may be opened (false while an update operation runs).
        /// </summary>
        public bool IsSettingsEnabled
        {
            get { return _isSettingsEnabled; }
            set { SetProperty(ref _isSettingsEnabled, value, "IsSettingsEnabled"); }
        }

        /// <summary>
        /// Tells the side bar that the system inventory changed (after a driver restore scan): it shows the system
        /// data again.
        /// </summary>
        /// <param name="sender">The view model that changed the inventory.</param>
        public void SystemInventoryChanged(object sender)
        {
            _logger.Info("The system inventory changed");
            App.Current.ViewModelLocator.SideBarViewModel.Refresh();
        }

        /// <summary>
        /// Logs an application error and, if asked, tells the user (on the UI thread, whichever thread reports it).
        /// </summary>
        /// <param name="type">The kind of error.</param>
        /// <param name="alert">True to show a message box.</param>
        public void ApplicationError(ApplicationErrorType type = ApplicationErrorType.none, bool alert = true)
        {
            _logger.Error("Application error: " + type);
            if (alert)
            {
                App.Current.Dispatcher.Invoke(() => Torritix_MessageBox.Show((string)App.Current.FindResource("localApplicationTitle"),
                    ErrorMessage(type), MessageBoxButton.OK, MessageBoxImage.Error));
            }
        }

        /// <summary>
        /// Raises <see cref="OnCatalogSourceChanged"/>.
        /// </summary>
        /// <param name="sender">The view model that saved the change.</param>
        public static void RaiseCatalogSourceChanged(object sender) => OnCatalogSourceChanged?.Invoke(sender, EventArgs.Empty);

        /// <summary>
        /// Raises <see cref="OnDownloadFilterChanged"/>.
        /// </summary>
        /// <param name="sender">The view model that saved the change.</param>
        public static void RaiseDownloadFilterChanged(object sender) => OnDownloadFilterChanged?.Invoke(sender, EventArgs.Empty);

        /// <summary>
        /// Raises <see cref="OnAdvancedDriverRestoreIsAvailableChanged"/>.
        /// </summary>
        /// <param name="sender">The view model that saved the change.</param>
        public static void RaiseAdvancedDriverRestoreIsAvailableChanged(object sender) => OnAdvancedDriverRestoreIsAvailableChanged?.Invoke(sender, EventArgs.Empty);

        private static string ErrorMessage(ApplicationErrorType type)
        {
            switch (type)
            {
                case ApplicationErrorType.StartupError:
                    return (string)App.Current.FindResource("localCheckForUpdatesErrorWarningMessage");
                case ApplicationErrorType.ActivityLogExport:
                    return (string)App.Current.FindResource("localInaccessibleFolderLocation");
                case ApplicationErrorType.InsufficientPermissions:
                    return (string)App.Current.FindResource("localInsufficientPermissions");
                case ApplicationErrorType.Configuration:
                    return (string)App.Current.FindResource("localValidationWarningMessage");
                default:
                    return (string)App.Current.FindResource("localOperationInProgressWarning");
            }
        }
    }
}
