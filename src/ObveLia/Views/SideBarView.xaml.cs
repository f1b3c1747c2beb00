/*
 * Code-behind for a side bar whose three buttons open modal dialogs for update history, system
 * details and the activity log. Every click first reads IsAppIdle from the ISideBarViewModel in
 * DataContext and does nothing while the app is busy. Before opening a dialog, each click sets
 * App.IsRunningUnattended to false. Exceptions from a click are logged through the logger, which
 * is created only outside designer mode.
 */
using System.Threading;
using Torritix.GUI.Core;
using Torritix.GUI.Core.Windows;
using System.Windows;
using System.Windows.Controls;

namespace Torritix.RALTARIO.Views
{
    using System;
    using Torritix.Obviria.Logger;
    using Clarity.Controls;

    public partial class SideBarView
    {
        private readonly ILog _logger;

        public SideBarView()
        {
            // The logger is obtained only at run time; in designer mode _logger stays null.
            if (!DesignerMode.IsEnabled)
            {
                this._logger = LogManager.GetLogger(typeof(SideBarView));
            }

            this.InitializeComponent();
            if (Thread.CurrentThread.CurrentUICulture.TextInfo.IsRightToLeft)
            {
                this.lastinfo.FlowDirection = FlowDirection.RightToLeft;
            }
        }

        private void btnUpdateHistory_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.IsAppIdle)
                {
                    App.IsRunningUnattended = false;
                    new UpdateHistoryView().ShowDialog();
                }
            }
            catch (Exception ex)
            {
                this._logger.Error("Exception Occurred.", ex);
            }
        }

        private void btnSystemInformation_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.IsAppIdle)
                {
                    // Clears any old export-path message before the dialog opens, and calls
                    // GetInventoryData only when no load is already running, so a second click
                    // during loading does not start another load.
                    App.Current.ViewModelLocator.SystemDetailsViewModel.SystemDetailsExportPathValidationMessage = string.Empty;
                    App.IsRunningUnattended = false;
                    if (!App.Current.ViewModelLocator.SystemDetailsViewModel.IsLoading)
                    {
                        App.Current.ViewModelLocator.SystemDetailsViewModel.GetInventoryData();
                    }

                    new SystemDetailsView().ShowDialog();
                }
            }
            catch (Exception ex)
            {
                this._logger.Error("Exception Occurred.", ex);
            }
        }

        private void btnActivityLog_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.IsAppIdle)
                {
                    App.Current.ViewModelLocator.ActivityLogViewModel.ActivityExportPathValidationMessage = string.Empty;
                    App.IsRunningUnattended = false;
                    new ActivityLogView().ShowDialog();
                }
            }
            catch (Exception ex)
            {
                this._logger.Error("Exception Occurred.", ex);
            }
        }

        /// <summary>
        /// Property to check if Torritix Command | Update is idle.
        /// </summary>
        public bool IsAppIdle
        {
            get
            {
                // This is a direct cast: a DataContext of another type throws
                // InvalidCastException, and a null one throws NullReferenceException; inside the
                // click handlers either exception is caught and logged.
                return ((ViewModels.Interface.ISideBarViewModel)this.DataContext).IsAppIdle;
            }
        }
    }
}
