/*
 * Code-behind for an update screen. On construction it gets a logger (outside designer mode),
 * builds the XAML tree, and mirrors the text elements when the UI culture reads right-to-left. On
 * the first Loaded event it initializes the shared update view model taken from the application's
 * locator, and later Loaded events are ignored through a flag. A button handler opens a modal
 * window listing downloaded updates, taken from the clicked button's data context.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Torritix.Obviria.Logger;
using Torritix.Clarity.Controls;
using Torritix.RALTARIO.ViewModels.Base;
using Torritix.RALTARIO.Views;
using Torritix.GUI.Core.Windows;

namespace Torritix.RALTARIO.Views
{
    public partial class UpdateView : UserControl
    {
        /// <summary>
        /// Guards the once-only initialization, because WPF can raise Loaded more than once for the
        /// same control.
        /// </summary>
        private bool _isLoaded;

        /// <summary>
        /// Stays null when designer mode is enabled, since the constructor skips creating it.
        /// </summary>
        private readonly ILog _logger;
        #region Constructors

        public UpdateView()
        {
            if (!DesignerMode.IsEnabled)
            {
                _logger = LogManager.GetLogger(typeof (UpdateView));
            }
            // This must run before the flow-direction block, because the named elements are only
            // assigned by InitializeComponent.
            InitializeComponent();
            // Depends only on the current thread's UI culture when the control is constructed, so
            // a culture change made later has no effect here.
            if (System.Threading.Thread.CurrentThread.CurrentUICulture.TextInfo.IsRightToLeft)
            {
                heading.FlowDirection = System.Windows.FlowDirection.RightToLeft;
                warnings.FlowDirection = System.Windows.FlowDirection.RightToLeft;
                WelcomeNoteText.FlowDirection = System.Windows.FlowDirection.RightToLeft;
                DriverUpdateText.FlowDirection = System.Windows.FlowDirection.RightToLeft;
                DriverUpdateNoteText.FlowDirection = System.Windows.FlowDirection.RightToLeft;
                DownloadReadyStatusText.FlowDirection = System.Windows.FlowDirection.RightToLeft;
                maintenance_results.FlowDirection = System.Windows.FlowDirection.RightToLeft;
                restore_results.FlowDirection = System.Windows.FlowDirection.RightToLeft;
                progress.FlowDirection = System.Windows.FlowDirection.RightToLeft;
                selected.FlowDirection = System.Windows.FlowDirection.RightToLeft;
                NoUpdatesMessageText.FlowDirection = System.Windows.FlowDirection.RightToLeft;
                RestoreAndRestartStack.FlowDirection = System.Windows.FlowDirection.RightToLeft;
                // The button grid is explicitly kept left-to-right, so the button order is not
                // mirrored along with the text.
                ButtonsGrid.FlowDirection = System.Windows.FlowDirection.LeftToRight;
            }

            Loaded += UpdateView_Loaded;

        }

        #endregion
        #region Event handlers

        #region UpdateView_Loaded
        /// <summary>
        /// Performs the initialization tasks required when launching the Update application.
        /// The initialization is done in the Loaded event and runs only once, on the first time the event is raised.
        /// </summary>
        #endregion
        private void UpdateView_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                e.Handled = true;
                if (_isLoaded)
                {
                    return;
                }

                // The flag is set before Initialize runs, so if Initialize throws, the exception
                // is logged and later Loaded events still skip initialization.
                _isLoaded = true;
                App.Current.ViewModelLocator.UpdateViewModel.Initialize();
                _logger.Info("UpdateView Loaded");
            }
            catch (Exception ex)
            {
                _logger.Error("Exception Occurred.", ex);
            }
        }
        #endregion
        #region Button handlers

        /// <summary>
        /// when user clicks on the button, show the list of downloaded updates
        /// </summary>
        private void ShowDownloadedUpdates(object sender, RoutedEventArgs e)
        {
              var window = new ReadyForInstallView();
              // The sender must be a Torritix_Button whose DataContext is an UpdateViewModelBase,
              // or a cast throws InvalidCastException. The dialog gets a new view model over that
              // DownloadedUpdates.
              window.DataContext = new ReadyForInstallViewModelBase(((UpdateViewModelBase) ((Torritix_Button) sender).DataContext).DownloadedUpdates);
              // Blocks this handler until the dialog closes.
              window.ShowDialog();
        }

        #endregion
    }
}
