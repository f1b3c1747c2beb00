/*
 * Routes toast notification URIs to a handler. The factory accepts only the "raltario.centennial"
 * schema and binds it to RALTARIOCentennialProvider. The provider's methods are reached through
 * UriPathInvoke route templates. Create maps a requested toast name onto one of four toast kinds
 * and shows it. Execute stores the toast name and the clicked command on the shared toast result
 * view model and returns that view model's result.
 */
namespace Torritix.RALTARIO.Toast
{
    using System;
    using System.Windows.Forms;
    using Torritix.Obviria.Configuration;
    using Torritix.Obviria.FrameworkCore;
    using Torritix.Obviria.FrameworkCore.RequestHandler;
    using Torritix.Obviria.Logger;
    using Torritix.Obviria.Update;
    using GUI.Core.Interop;
    using GUI.Core.Constants;
    using ViewModels.Interface;
    using GUI.Core.Toast;

#pragma warning disable 1591

    /// <summary>
    /// Factory to handle URI path requests for toast notifications.
    /// </summary>
    public sealed class ToastPathHandlerFactory : IUriPathHandlerFactory
    {
        #region IUriPathHandlerFactory interface members

        public IUriPathHandler GetUriPathHandler(string schema)
        {
            // This comparison is ordinal and case-sensitive, so "Raltario.Centennial" hits the
            // exception below.
            if (@"raltario.centennial" == schema)
            {
                return new UriPathHandler<RALTARIOCentennialProvider>();
            }
            throw new ArgumentException("'" + schema + "' schema is not supported by '" + GetType().FullName + "'");
        }

        #endregion

        #region Centennial External Calls

        public class RALTARIOCentennialProvider
        {
            #region Private Members

            private static readonly ILog _logger = LogManager.GetLogger(typeof(ToastPathHandlerFactory.RALTARIOCentennialProvider));
            /// <summary>
            /// This field initializer reads App.Current.ViewModelLocator while the provider is
            /// constructed. The application and its locator must therefore exist before a provider
            /// is created, and Create and Execute act on the same view model.
            /// </summary>
            private IToastResultViewModel _toastResultViewModel = App.Current.ViewModelLocator.ToastResultViewModel;

            #endregion

            #region client APIs

            /// <summary>
            /// Create and display toast notification window.
            /// </summary>
            /// <param name="toastName">Toast name to display.</param>
            /// <returns>false if the first scan after OOBE asks for an application launch, otherwise true.</returns>
            [UriPathInvoke("/Create/{toastName}")]
            public object Create(string toastName)
            {
                // This flag is cleared on every Create call, including calls that return early
                // without showing a toast.
                App.Current.CanShowMainWindow = false;
                _logger.Info("Toast Requested : " + toastName);

                // When App.CanCreateToast is false, only a log line is written and the method
                // returns true.
                if (App.CanCreateToast() == true)
                {
                    ToastContent toastContent;

                    // Names are compared case-insensitively. The two download-related names both
                    // lead to the download-ready toast.
                    if (String.Equals(toastName, "NewUpdatesToDownload", StringComparison.InvariantCultureIgnoreCase) ||
                        String.Equals(toastName, "MeteredConnection", StringComparison.InvariantCultureIgnoreCase))
                    {
                        toastName = "DownloadReady";
                        // If the view model declines the toast, the method returns true and
                        // nothing is shown. The install-ready branch below follows the same rule.
                        if (_toastResultViewModel.CanCreateToast() == true)
                        {
                            // The toast is built from the application name and the pending update
                            // count taken from the view model.
                            toastContent = new DownloadReadyToast(App.ApplicationInfo.Name, _toastResultViewModel.UpdateCount);
                        }
                        else
                        {
                            return true;
                        }
                    }
                    else if (String.Equals(toastName, "NewUpdatesReadyToApply", StringComparison.InvariantCultureIgnoreCase))
                    {
                        toastName = "InstallReady";
                        if (_toastResultViewModel.CanCreateToast() == true)
                        {
                            toastContent = new InstallReadyToast(App.ApplicationInfo.Name, _toastResultViewModel.UpdateCount);
                        }
                        else
                        {
                            return true;
                        }
                    }
                    else if (String.Equals(toastName, "RebootRequired", StringComparison.InvariantCultureIgnoreCase) ||
                             String.Equals(toastName, "SystemRebootScheduled", StringComparison.InvariantCultureIgnoreCase) ||
                             String.Equals(toastName, "UpdatesAppliedRequiresReboot", StringComparison.InvariantCultureIgnoreCase) ||
                             String.Equals(toastName, "BIOSUpdatedRequiresReboot", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Four reboot-related names collapse into a single reboot toast. It needs
                        // no count and skips the view-model check.
                        toastName = "RebootRequired";
                        toastContent = new RebootRequiredToast(App.ApplicationInfo.Name);
                    }
                    else if (String.Equals(toastName, "UpdatesApplied", StringComparison.InvariantCultureIgnoreCase))
                    {
                        toastContent = new UpdatesAppliedToast(App.ApplicationInfo.Name);
                    }
                    else if (String.Equals(toastName, "FirstScanAfterOOBE", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // No toast is shown here. Instead, "AppLaunch" is stored as the command
                        // and false is returned, which is the only path that returns false.
                        _toastResultViewModel.CommandId = "AppLaunch";
                        return false;
                    }
                    else
                    {
                        // Unrecognized names show nothing and return true.
                        return true;
                    }
                    // This line is reached only from the four branches that assign toastContent.
                    toastContent.Show();
                }
                else
                {
                    _logger.Info("GUI is active. No need to create " + toastName + " toast");
                }
                return true;
            }

            /// <summary>
            /// Executes toast result command based on toast name and Command ID.
            /// </summary>
            /// <param name="toastName">Toast name to perform action.</param>
            /// <param name="commandId">Command Id indicates what user clicked on toast.</param>
            /// <returns>The toast result.</returns>
            [UriPathInvoke("/Execute/{toastName}/{commandId}")]
            public object Execute(string toastName, string commandId)
            {
                // The name and command are stored before ToastResult is read, so the returned
                // value reflects the view model's state after both assignments.
                _toastResultViewModel.ToastName = toastName;
                _toastResultViewModel.CommandId = commandId;
                return _toastResultViewModel.ToastResult;
            }

            #endregion

        }
        #endregion
    }
}
