/*
 * Drives the updates view through three service operations: finding applicable updates, installing
 * the updates the user selected, and advanced driver restore. The base class calls the Post
 * overrides, which either queue one of the async workers or forward to a restore or finish step.
 * Each worker creates an InstanceHandler and runs one client call while a
 * Progress<OperationProgress> handler turns service notices into view state. When the call
 * returns, the worker maps the result into counters, flags and a finish call. UpdatesFromService
 * is stored when updates are determined, and the install path later looks up selected items in it,
 * so a determine run has to precede an install run. Each worker keeps a local
 * cancelOperationCompleted flag, shared with its progress handler, that decides between cancel
 * handling and success or error handling at the end.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Media.Animation;
using System.Xml.Linq;
using Torritix.Obviria.Logger;
using Torritix.Obviria.UpdateClient;
using Torritix.Obviria.Update;
using Torritix.Obviria.UserSettings.Configuration;
using Torritix.RALTARIO.ViewModels.Extensions;
using Torritix.GUI.Core;
using Torritix.GUI.Core.Constants;
using Torritix.GUI.Core.Extensions;
using Torritix.RALTARIO.ViewModels.Base;
using ActivityState = Torritix.GUI.Core.Constants.ActivityState;
using DownloadProgress = Torritix.GUI.Core.Extensions.DownloadProgress;
using DownloadStatus = Torritix.GUI.Core.Extensions.DownloadStatus;
using FinishStatus = Torritix.GUI.Core.Constants.FinishStatus;
using FilterApplicableModes = Torritix.Obviria.UserSettings.Configuration.Constants.FilterApplicableModes;
using Torritix.App.Core.UpdateFilters;
using Torritix.App.Core.Utilities;

namespace Torritix.RALTARIO.ViewModels.Concrete
{
    using App = Torritix.RALTARIO.App;

    /// <summary>
    /// This ViewModel "holds" all the properties that are needed to for the Updates/ADR view
    /// It has commands that implement the functionality to run ADR or Check For Updates and display the results
    /// </summary>
    public sealed class UpdateViewModel : UpdateViewModelBase
    {
        /// <summary>
        /// Module identifier that MapComponentInfo looks for in a package's SharedModules list; a
        /// package that lists it is marked as a self-update package.
        /// </summary>
        private const string TORRITIX_CORE_MODULE_ID = "107714";

        #region Post functions called from Service

        /// <summary>
        /// Queues AdvanceDriverRestore through the task factory. Because the lambda is async,
        /// StartNew returns a task that wraps the inner task, and the awaited outer task completes
        /// once the lambda hands back that inner task, so this method returns before the restore
        /// ends.
        /// </summary>
        protected override async void PostDoAdvancedDriverRestore()
        {   
            // Execute on a UI thread
            await Task.Factory.StartNew(async () =>
            {
                //Start Advanced Driver Restore
                await AdvanceDriverRestore();
            });
        }

        /// <summary>
        /// Queues a task whose only work is to queue RestoreScanSystem as a further task; the
        /// awaited outer task ends as soon as the second task is created, not when the scan ends.
        /// </summary>
        protected override async void PostRestoreCheckICUpdate()
        {
            // Execute on a UI thread
            await Task.Factory.StartNew(() =>
            {
                return Task.Factory.StartNew(RestoreScanSystem);
            });
        }

        /// <summary>
        /// Continues the restore flow after the system scan by calling RestorePostScan with true on
        /// a task from the factory.
        /// </summary>
        protected override async void PostRestoreScanSystem()
        {
            //Execute on a UI thread
            await Task.Factory.StartNew(() =>
            {                    
                    RestorePostScan(true);
            });
        }

        /// <summary>
        /// A failed action reported by the service ends the restore flow with FinishStatus.Error.
        /// </summary>
        protected override async void PostActionFailures()
        {
            //Execute on a UI thread
            await Task.Factory.StartNew(() =>
            {
                RestoreFinished(FinishStatus.Error);
            });
        }

        /// <summary>
        /// Retries the driver package download by calling RestoreDownloadDriverCab with true.
        /// </summary>
        protected override async void PostDoRetryRestoreDownload()
        {
            // Execute on a UI thread    
            await Task.Factory.StartNew(() =>
            {
                RestoreDownloadDriverCab(true);
            });
        }

        /// <summary>
        /// When the service reports that the operating system was not found, the restore flow ends
        /// with FinishStatus.Error, the same outcome as PostActionFailures.
        /// </summary>
        protected override async void PostOsNotFound()
        {
            // Execute on a UI thread            
            await Task.Factory.StartNew(() =>
            {
                RestoreFinished(FinishStatus.Error);
            });
        }
        #endregion

        #region Update Post functions called from Service..
        /// <summary>
        /// Starts the determine-updates worker, GetApplicableUpdates; as with the other async
        /// lambdas here, the awaited task ends when the worker hands back its pending task.
        /// </summary>
        protected override async void PostCheckForUpdatesStart()
        {
            // Execute on a UI thread
            await Task.Factory.StartNew(async () =>
            {                
                //Start Determine Update operation async
                await GetApplicableUpdates();
            });
        }


        /// <summary>
        /// Reports the determine step as finished with FinishStatus.Success.
        /// </summary>
        protected override async void PostMainDetermineUpdates_Complete()
        {
            // Execute on a UI thread
            await Task.Factory.StartNew(() =>
            {
                CheckForUpdatesFinish(FinishStatus.Success);
            });
        }

        /// <summary>
        /// Starts ApplyApplicableUpdates, the worker that installs the updates the user has
        /// selected.
        /// </summary>
        protected override async void PostDoDownloadAndInstall()
        {
            // Execute on a UI thread
            await Task.Factory.StartNew(async () =>
            {                
                //Start Apply selected update
                await ApplyApplicableUpdates();
            });
        }

        /// <summary>
        /// Supplies the filter expression that GetApplicableUpdates passes to
        /// GetApplicableUpdatesDataAsync when it starts a new operation, so the criteria built by
        /// UpdateFilters travel with the request.
        /// </summary>
        public override Expression<Predicate<SoftwareComponentFilter>> GetFilterCriteria()
        {
            return UpdateFilters.GetFilterExpression();
        }

        #endregion Update Post functions called from Service..
        /// <summary>
        /// StartGetApplicableUpdates
        /// </summary>
        /// <returns></returns>
        private async Task GetApplicableUpdates()
        {
            // Set by the progress handler and by the cancellation catches; once true, it stops a
            // non-success return code from being reported as an error.
            var cancelOperationCompleted = false;
            // Reset at the start of each determine run.
            _isDetermineUpdateCompleted = false;
            List<ComponentInfo> resultComponentArray = new List<ComponentInfo>();

            // The token from this source reaches the service only when a new operation is started;
            // monitoring an operation that is already running uses CancellationToken.None.
            using (var tokenSource = new CancellationTokenSource())
            {
                // Progress<T> captures the SynchronizationContext that is current at construction
                // and raises ProgressChanged through it. The handler below therefore runs on that
                // context when one exists, and otherwise on the thread pool.
                var progress = new Progress<OperationProgress>();
                #region inner event

                // The branches are checked in order: plain progress first, then a requested but
                // unfinished cancel, then a completed cancel, then a faulted status. A status that
                // is both cancel-requested and faulted is therefore handled as a cancel.
                progress.ProgressChanged += (sender, status) =>
                {
                    // No cancel was invoked, or the update operation has started
                    #region No cancel requested

                    if (!status.IsCancellationRequested && !status.IsFaulted)
                    {
                        // Ordinary progress is forwarded to the shared UpdateProgress routine.
                        UpdateProgress(status, true);

                    }

                    #endregion

                    // Cancellation was requested, but the current operation has not yet stopped processing
                    #region Cancel Requested

                    else if (status.IsCancellationRequested && !status.IsCanceled)
                    {
                        // The service has been asked to cancel but is still working, so the view
                        // moves into its cancelling state without marking the cancel as complete.
                        DoCancelMaintenanceOperation();
                    }

                    #endregion

                    // Cancellation was completed
                    #region Cancel Completed

                    else if (status.IsCanceled)
                    {
                        // Marking the cancel as complete here stops the result check after the
                        // client call from also reporting an error for the same run.
                        cancelOperationCompleted = true;
                        CancelMaintenanceOperation_Callback();
                    }

                    #endregion

                    // Operation was faulted
                    #region Operation faulted

                    else if (status.IsFaulted)
                    {
                        // A faulted status clears the activity and empties the update list before
                        // finishing with Error, so the view shows no stale updates.
                        Activity = ActivityState.None;

                        AvailableUpdates = new List<UpdateComponentViewModel>();

                        CheckForUpdatesFinish(FinishStatus.Error);
                    }

                    #endregion
                };

                #endregion

                ExtendedApplicableUpdatesData applicableUpdates = null;

                try
                {
                    // InstanceHandler is built from the application info and runs the client call.
                    // The lambdas block on .Result, and Task.Result wraps any failure in an
                    // AggregateException, which is why a catch below inspects InnerException.
                    Torritix.App.Core.ServiceAccessor.InstanceHandler instanceHandler = new Torritix.App.Core.ServiceAccessor.InstanceHandler(Torritix.RALTARIO.App.ApplicationInfo);
                    
                    // If a determine operation is already running, the view attaches to it and
                    // follows its progress instead of starting a second one. Only the
                    // new-operation call passes the filter criteria and this method's token, and
                    // it passes true to ExecuteClientTask where monitoring passes false.
                    if (_isGetApplicableUpdatesOperationInProgress)
                    {
                        // Begin monitoring the progress of the current operation
                        await instanceHandler.ExecuteClientTask(client => applicableUpdates = client.MonitorCurrentOperationProgressAsync<ExtendedApplicableUpdatesData>(progress, CancellationToken.None).Result, false);
                    }
                    else
                    {
                        // Initiate and monitor the progress of the determine updates operation
                        await instanceHandler.ExecuteClientTask(
                        client => applicableUpdates =
                            client.GetApplicableUpdatesDataAsync(
                                tokenSource.Token,
                                progress, GetFilterCriteria(),null,null,null).Result, true);
                    }
                    #region logging update results
                    
                    #region Updateresult Logging 

                    // Results are logged before the return code is examined, so every outcome that
                    // reaches this point, failures included, appears in the log.
                    ScanUtil.LogExtendedScanResults(applicableUpdates, null);                    

                    #endregion
                    
                    #endregion

                    // Success and NoUpdates are always accepted, while NoUpdatesForModel is
                    // accepted only when the filter setting is FilterApplicable. For example,
                    // NoUpdatesForModel under any other filter mode falls through to the error
                    // branch, unless a cancel has already completed.
                    if (applicableUpdates.GetReturnCode() == ExtendedApplicableUpdatesData.ScanReturnCodes.Success || applicableUpdates.GetReturnCode() == ExtendedApplicableUpdatesData.ScanReturnCodes.NoUpdates ||                       
                     ((applicableUpdates.GetReturnCode() == ExtendedApplicableUpdatesData.ScanReturnCodes.NoUpdatesForModel) && ((FilterApplicableModes)Settings.UpdateFilter.FilterApplicableMode == FilterApplicableModes.FilterApplicable)))
                    {
                        // The raw service packages are kept because GetSelectedUpdates later finds
                        // the user's selections in this list by identifier; the mapped
                        // ComponentInfo list is what goes to the view.
                        UpdatesFromService = applicableUpdates.PdkUpdates;
                        DetermineUpdates_Complete(MapComponentInfoList(UpdatesFromService), true);
                        // The side bar is refreshed after an accepted scan result.
                        App.Current.ViewModelLocator.SideBarViewModel.Refresh();
                    }
                    else if (!cancelOperationCompleted)
                    {
                        // Any other return code is reported as an error, and the scan data is
                        // passed on to the finish step.
                        CheckForUpdatesFinish(FinishStatus.Error, applicableUpdates);
                    }
                }

                #region UpdateOperationCancellationException

                catch (UpdateOperationCancellationException)
                {
                    // A cancellation thrown directly ends the run the same way as a completed
                    // cancel notice. The flag is set, the cancel state is applied,
                    // _cancelInProgress is cleared, and then the cancel callback runs.
                    _logger.Warn("Operation Canceled");

                    cancelOperationCompleted = true;

                    DoCancelMaintenanceOperation();

                    _cancelInProgress = false;

                    CancelMaintenanceOperation_Callback();
                }

                #endregion

                #region AggregateException

                catch (AggregateException ae)
                {
                    // A cancellation wrapped by Task.Result is recognised through InnerException
                    // and handled like the direct catch above; any other wrapped failure goes to
                    // the failure handler.
                    if (ae.InnerException is UpdateOperationCancellationException)
                    {
                        _logger.Warn("Operation Canceled");

                        cancelOperationCompleted = true;

                        DoCancelMaintenanceOperation();

                        _cancelInProgress = false;

                        CancelMaintenanceOperation_Callback();
                    }
                    else
                    {
                        OnDeterminingUpdateFailed(ae);
                    }
                }

                #endregion

                #region Exception

                catch (Exception ex)
                {
                    OnDeterminingUpdateFailed(ex);
                }

                #endregion
            }
        }

        #region OnDeterminingUpdateFailed

        /// <summary>
        /// Shared failure path for the determine step. It logs the error, clears the in-progress
        /// flag and the available list, and then picks the finish status from the kind of error.
        /// </summary>
        private void OnDeterminingUpdateFailed(Exception exception)
        {
            _logger.Error("Error Occurred.", exception);

            _isUpdateOperationInProgress = false;

            AvailableUpdates = new List<UpdateComponentViewModel>();

            string unused;

            // The RemoteDownloadException test runs only when there is an inner exception; a match
            // is treated as a connectivity problem and finishes with NetworkError.
            if (exception.InnerException != null && RemoteDownloadException.IsRemoteDownloadException(exception, out unused))
            {
                _logger.Error("A problem occurred attempting to connect to your network. Please check your network settings and try again.");
                CheckForUpdatesFinish(FinishStatus.NetworkError);
            }
            else
            {
                // Every other failure is shown through the main view model as an
                // InsufficientPermissions application error before finishing with Error.
                App.Current.ViewModelLocator.MainViewModel.ApplicationError(ApplicationErrorType.InsufficientPermissions, true);
                CheckForUpdatesFinish(FinishStatus.Error);
            }
        }

        #endregion

        #region DoSelectedUpdates...

        /// <summary>
        /// Start apply updates
        /// </summary>
        /// <returns></returns>
        private async Task ApplyApplicableUpdates()
        {
            // Set by the progress handler when a cancel is seen. At the end it chooses the cancel
            // callback over the success finish, and it lets a null apply result pass without an
            // exception.
            var cancelOperationCompleted = false;                       
            
            try
            {
                var totalFileSize = 0L;

                // LockAutoRestartOption is set to false before any work begins, as in the driver
                // restore path, where a finally block sets it back to true.
                LockAutoRestartOption = false;

                ExtendedUpdatesApplyResult applyResult = null;

                // GetSelectedUpdates runs inside the try, so an error while matching selections
                // ends in OnApplyUpdatesFailed rather than escaping.
                List<TorritixUpdatePackageInfo> updatesToInstall = GetSelectedUpdates(out totalFileSize);

                using (var tokenSource = new CancellationTokenSource())
                {
                    var progress = new Progress<OperationProgress>();

                    // The bar is set to a 0–100 range with the text spinner hidden, and the
                    // per-run counters are reset, before any progress notice can arrive.
                    ProgressMinimum = 0;

                    ProgressMaximum = 100;

                    ProgressTextSpinnerIsVisible = false;

                    _numberOfInstallSuccessful = 0;

                    _numberOfInstallFailed = 0;

                    // The planned install count comes from the selected list; for example, three
                    // selected updates set it to 3 while the success and failure counters start at
                    // 0.
                    _numberOfInstallUpdates = updatesToInstall.Count;

                    #region inner event

                    // Uses the same branch order as the determine handler, plus an extra case for
                    // a cancel that arrives during the ApplyUpdates stage, when installs already
                    // under way can no longer be cancelled.
                    progress.ProgressChanged += (sender, status) =>
                    {
                        #region No cancel requested

                        if (!status.IsCancellationRequested && !status.IsFaulted)
                        {
                            UpdateProgress(status, true);
                        }

                        #endregion

                        #region Cancel Requested

                        // The user Applying canceled                        
                        else if (status.IsCancellationRequested && !status.IsCanceled && status.Stage == ProgressStage.ApplyUpdates)
                        {
                            // TotalItem and CurrentItem are logged so the point at which the user
                            // cancelled can be traced.
                            var totalItem = status.TotalItem;
                            var currentItem = status.CurrentItem;

                            _logger.Info(string.Format("Total Item is {0}", totalItem));
                            _logger.Info(string.Format("Current Item is {0}", currentItem));

                            // The warning is prepared only if none is already showing. If
                            // currentItem has reached totalItem, the single-install message is
                            // used. Otherwise the number of remaining installs is put into the
                            // message; for example, totalItem 5 and currentItem 2 give 3. Only
                            // this second branch sets IsShowCancelWarning, which then keeps later
                            // notices out of this block.
                            if (!IsShowCancelWarning)
                            {
                                _logger.Info("Applying canceled");

                                // The flag is set even though installs continue, so when the
                                // result returns, the cancel callback runs instead of the success
                                // finish.
                                cancelOperationCompleted = true;

                                if(currentItem >= totalItem)
                                {
                                    WarningMessage = (string)App.Current.FindResource("localCancelSingleInstallWarningInfo");
                                    _logger.Info("The current operation can no longer be canceled.");
                                }
                                else
                                {
                                    IsShowCancelWarning = true;
                                    var canceledItem = totalItem - currentItem;
                                    WarningMessage = string.Format((string)App.Current.FindResource("localCancelInstallWarningInfo"), canceledItem);
                                    _logger.Info(string.Format("The current operation can no longer be canceled. Installation of the remaining {0} updates will be canceled", canceledItem));
                                }
                            }

                        }

                        else if (status.IsCancellationRequested && !status.IsCanceled)
                        {
                            // In any other stage, a cancel request puts the view into its
                            // cancelling state and marks the run as cancelled.
                            DoCancelMaintenanceOperation();

                            cancelOperationCompleted = true;
                        }

                        #endregion

                        #region Cancel Completed

                        else if (status.IsCanceled)
                        {
                            // A completed cancel runs the cancel callback straight away.
                            cancelOperationCompleted = true;

                            CancelMaintenanceOperation_Callback();
                        }

                        #endregion

                        #region Operation faulted

                        else if (status.IsFaulted)
                        {
                            // A faulted status ends the install with FinishStatus.Error.
                            InstallUpdatesFinished(FinishStatus.Error);
                        }

                        #endregion  
                    };

                    #endregion

                    #region Apply updates

                    // Install the selected updates       

                    Torritix.App.Core.ServiceAccessor.InstanceHandler instanceHandler = new Torritix.App.Core.ServiceAccessor.InstanceHandler(Torritix.RALTARIO.App.ApplicationInfo);

                    // As in the determine step, an apply operation that is already running is
                    // monitored rather than started again. A new operation receives the selected
                    // packages, this method's token and the AutoRestart setting.
                    if (_isApplyUpdatesOperationInProgress)
                    {
                        // Begin monitoring the progress of the current operation
                        await instanceHandler.ExecuteClientTask(client => applyResult =
                            client.MonitorCurrentOperationProgressAsync<ExtendedUpdatesApplyResult>(progress, CancellationToken.None).Result, false);
                    }
                    else
                    {
                        // Initiate an updates apply operation
                        await instanceHandler.ExecuteClientTask(client =>
                            applyResult = client.ApplyUpdatesAsync(updatesToInstall, tokenSource.Token,
                                AutoRestart, progress,null,null,null,false).Result, true);
                    }

                    #endregion                    

                    #region DisplayUpdateResults

                    // Results are tallied only when the service returned one; the counts were
                    // reset above, so they describe this run only.
                    if (applyResult != null)
                    {
                        List<TorritixUpdatePackageInfo> successfulUpdateComponent = new List<TorritixUpdatePackageInfo>();
                        List<TorritixUpdatePackageInfo> failedUpdateComponent = new List<TorritixUpdatePackageInfo>();
                        Dictionary<ComponentInfo, DownloadStatus> faildDict = new Dictionary<ComponentInfo, DownloadStatus>();                                        

                         // Each per-component code lands in at most one branch, checked in order.
                         // Success counts as installed, and the two reboot-related success codes
                         // also count as installed and set the restart flag. Codes that
                         // ApplyResultCodeUnit reports as failed are counted and recorded as
                         // failed, and PendingSelfUpdate only sets its flag. Codes that match none
                         // of these are not counted. For example, Success, SuccessRebootRequired
                         // and one failure give 2 successes, 1 failure and a pending restart.
                         applyResult.UpdateComponentApplyResultList.ForEach(updateResult =>
                         {
                             if (updateResult.Code == ExtensibleApplyResultCode.Success)
                             {
                                 _numberOfInstallSuccessful++;
                                 successfulUpdateComponent.Add(updateResult.UpdateComponent);
                             }
                             else if (updateResult.Code == ExtensibleApplyResultCode.SuccessRebootRequired || updateResult.Code == ExtensibleApplyResultCode.SuccessRestartOnlyAfterAllUpdates)
                             {
                                 _isRestartRequired = true;
                                 _numberOfInstallSuccessful++;
                                 successfulUpdateComponent.Add(updateResult.UpdateComponent);
                             }
                             else if (new ApplyResultCodeUnit(updateResult.Code).IsFailed)
                             {
                                 _numberOfInstallFailed++;
                                 failedUpdateComponent.Add(updateResult.UpdateComponent);
                                 // Failed components are also mapped to ComponentInfo and paired
                                 // with a Failed download status.
                                 faildDict.Add(MapComponentInfo(updateResult.UpdateComponent), new DownloadStatus(DownloadStatusValue.Failed, string.Empty, 0));

                                 // A failed BIOS update is checked for a required reboot first.
                                 // The incorrect-password check runs only when no reboot is
                                 // needed, so a single failure sets at most one of the two flags.
                                 if (DoesFailedBiosUpdateRequireAReboot(updateResult))
                                 {
                                     _isRestartRequired = true;
                                 }
                                 else if (IsIncorrectPasswordFailedBiosUpdate(updateResult))
                                 {
                                     _isIncorrectBIOSPassword = true;
                                 }
                             }
                             else if (updateResult.Code == ExtensibleApplyResultCode.PendingSelfUpdate)
                             {
                                 _hasPendingSelfUpdate = true;
                             }                             
                         });
                        // The side bar is refreshed only when at least one update installed.
                        if (_numberOfInstallSuccessful >= 1)
                        {
                            App.Current.ViewModelLocator.SideBarViewModel.Refresh();
                        }
                        // A cancel seen during the run takes priority over the success finish,
                        // even when some updates installed.
                        if (cancelOperationCompleted)
                        {
                            CancelMaintenanceOperation_Callback();
                        }
                        else
                        {
                            InstallUpdatesFinished(FinishStatus.Success);
                        }

                    }

                    else
                    {
                        // A null result after a cancel ends without further action. Otherwise the
                        // thrown exception is caught by the general catch below and reported
                        // through OnApplyUpdatesFailed with FinishStatus.Error.
                        if (!cancelOperationCompleted)
                        {
                            throw new Exception("Updates Apply result is returning null from service");
                        }
                    }

                    #endregion


                }
            }

            #region UpdateOperationCancellationException

            catch (UpdateOperationCancellationException)
            {
                // Handled the same way as the matching catch in GetApplicableUpdates.
                _logger.Warn("Operation Canceled");

                cancelOperationCompleted = true;

                DoCancelMaintenanceOperation();

                _cancelInProgress = false;

                CancelMaintenanceOperation_Callback();
            }

            #endregion

            #region AggregateException

            catch (AggregateException ae)
            {
                // A cancellation wrapped by Task.Result is recognised through InnerException;
                // other wrapped errors go to OnApplyUpdatesFailed.
                if (ae.InnerException is UpdateOperationCancellationException)
                {
                    _logger.Warn("Operation Canceled");

                    cancelOperationCompleted = true;

                    DoCancelMaintenanceOperation();

                    _cancelInProgress = false;

                    CancelMaintenanceOperation_Callback();
                }
                else
                {
                    OnApplyUpdatesFailed(ae);
                }
            }

            #endregion

            #region Exception

            catch (Exception ex)
            {
                OnApplyUpdatesFailed(ex);
            }

            #endregion
        }

        #region OnApplyUpdatesFailed

        /// <summary>
        /// Failure path for installs. Network errors, detected the same way as in the determine
        /// step, finish with NetworkError, and everything else finishes with Error. Unlike that
        /// step, it raises no application error and leaves the update list as it is.
        /// </summary>
        private void OnApplyUpdatesFailed(Exception exception)
        {
            _logger.Error("Error Occurred.", exception);

            string unused;

            if (exception.InnerException != null && RemoteDownloadException.IsRemoteDownloadException(exception, out unused))
            {
                _logger.Error("A problem occurred attempting to connect to your network. Please check your network settings and try again.");

                InstallUpdatesFinished(FinishStatus.NetworkError);
            }
            else
            {
                
                InstallUpdatesFinished(FinishStatus.Error);
            }
        }

        #endregion

        /// <summary>
        /// Determines if the failed BIOS update needs a reboot
        /// </summary>
        /// <param name="updateResult">Extensible update result</param>
        /// <returns>bool</returns>
        /// <remarks>Only applies if this update is a BIOS update</remarks>
        private bool DoesFailedBiosUpdateRequireAReboot(ExtensibleUpdateComponentApplyResult updateResult)
        {
            // A failed BIOS update needs a reboot only when BitLocker is enabled and the automatic
            // BitLocker suspend setting is on; any other component type, or either setting off,
            // returns false.
            if (updateResult.UpdateComponent.ComponentType == ComponentType.Bios && IsBitLockerEnabled && IsAutomaticallySuspendBitLockerEnabled)
            {
                _logger.Info($"Failed BIOS update '{updateResult.UpdateComponent.Name}' requires a reboot because BitLocker was automatically suspended prior to attempt to execute the BIOS update.");
                return true;
            }
            return false;
        }

        private bool IsIncorrectPasswordFailedBiosUpdate(ExtensibleUpdateComponentApplyResult updateResult)
        {

            // True only for a BIOS component whose result code is IncorrectBiosPassword.
            if (updateResult.UpdateComponent.ComponentType == ComponentType.Bios && updateResult.Code == ExtensibleApplyResultCode.IncorrectBiosPassword)
            {
                _logger.Info($"BIOS Update '{updateResult.UpdateComponent.Name}' failed due to incorrect BIOS password.");
                return true;
            }
            return false;
        }

        #region GetSelectedUpdates

        /// <summary>
        /// Selections are taken from AvailableUpdates through ToComponentInfo(true) and matched to
        /// the stored service packages by comparing identifier strings. These use the same
        /// Identifier.ToString() form that MapComponentInfo writes, so the lookup depends on
        /// UpdatesFromService from the last determine run.
        /// </summary>
        private List<TorritixUpdatePackageInfo> GetSelectedUpdates(out long totalFileSize)
        {
            var selectedUpdates = new List<TorritixUpdatePackageInfo>();
            var selectedFileSize = 0L;

            AvailableUpdates.ToComponentInfo(true).ForEach(update =>
            {
                selectedUpdates.Add(UpdatesFromService.Find(serviceUpdate => update.SoftwareComponent.Identifier == serviceUpdate.Identifier.ToString()));
            });

            // The total is the sum of the FileSize values; with no selections the list is empty
            // and the total is 0.
            selectedUpdates.ForEach(update =>
            {
                selectedFileSize = selectedFileSize + update.FileSize;
            });

            totalFileSize = selectedFileSize;

            return selectedUpdates;
        }

        #endregion        

        #region MapComponentInfoList
        /// <summary>
        /// Maps each service package in order. If one mapping throws, the error is logged and the
        /// items mapped so far are returned; for example, a failure on the third of five packages
        /// yields two entries. A null list throws on enumeration and yields an empty list.
        /// </summary>
        public override List<ComponentInfo> MapComponentInfoList(List<TorritixUpdatePackageInfo> listUpdateComponent)
        {
            var results = new List<ComponentInfo>();

            try
            {
                foreach (TorritixUpdatePackageInfo updateComponent in listUpdateComponent)
                {
                    results.Add(MapComponentInfo(updateComponent));
                }

                return results;
            }
            catch (System.Exception ex)
            {
                _logger.Error("Error Occurred.", ex);
                return results;
            }
        }

        /// <summary>
        /// Builds the view's ComponentInfo from one service package.
        /// </summary>
        private ComponentInfo MapComponentInfo(TorritixUpdatePackageInfo updateComponent)
        {
            // Criticality is carried as its enum name for display and as its integer value in
            // string form. Component type and category copy their name and value, and the
            // identifier is stored as a string so GetSelectedUpdates can match it back.
            ComponentInfo componentInfo = new ComponentInfo(new SoftwareComponent
            {
                Identifier = updateComponent.Identifier.ToString(),
                ReleaseID = updateComponent.ReleaseId,
                Name = new DisplayString() { Display = (CDataString)updateComponent.Name},
                VendorVersion = updateComponent.VendorVersion,
                TorritixVersion = updateComponent.TorritixVersion,
                ReleaseDate = updateComponent.ReleaseDate,
                Criticality = new ComponentValue { Display = (CDataString)updateComponent.Criticality.ToString(), Value = ((int)updateComponent.Criticality).ToString() },
                ComponentType = new ComponentValue{ Display = (CDataString)updateComponent.ComponentType.Name, Value = (string)updateComponent.ComponentType.Value },
                Category = new ComponentValue { Display = (CDataString)updateComponent.Category.Name, Value = (string)updateComponent.Category.Value },
                FilePath = updateComponent.File,
                Size = updateComponent.FileSize,
                Description = new DisplayString { Display = (CDataString)updateComponent.Description }
            });

            // Null Dependencies leave both RequiredBy and Requires null rather than throwing.
            componentInfo.Dependency = new DependencyTreeNode { RequiredBy = updateComponent.Dependencies?.RequiredBy, Requires = updateComponent.Dependencies?.Requires };
            componentInfo.IsDockUpdate = updateComponent.IsDockUpdate;
            componentInfo.RequiresRebootToContinue = updateComponent.IsRebootRequiredToContinue;
            componentInfo.IsInventoryComponent = updateComponent.IsInventoryComponent;
            // A package counts as a self-update package only if its SharedModules contain
            // TORRITIX_CORE_MODULE_ID; null SharedModules give false.
            componentInfo.IsSelfUpdatePackage = updateComponent.SharedModules?.Contains(TORRITIX_CORE_MODULE_ID) ?? false;

            return componentInfo;
        }
        #endregion

        #endregion

        #region Advanced Driver Restore

        /// <summary>
        /// Start methods that do the heavy lifting for Advanced Driver Restore, inculding all the flags and states of the main window altered to do so
        /// </summary>
        /// <returns></returns>
        private async Task AdvanceDriverRestore()
        {
            // The in-progress flag is raised before any setup and cleared in the finally block, so
            // it drops on every exit path.
            IsUpdateOperationInProgress = true;

            // Shared with the progress handler. Its value when the client call returns decides
            // between Cancel and Success in ProcessAdvanceDriverRestoreResult.
            var cancelOperationCompleted = false;
            _isDetermineUpdateCompleted = false; 

            using (var tokenSource = new CancellationTokenSource())
            {
                DriverRestoreApplyResult driverRestoreResult = null;                
                var progress = new Progress<OperationProgress>();
                // Both stay null unless GetProxyAndADRSettings finds custom proxy or cab source
                // settings, and they are passed to the service as they are.
                ProxyInfo proxyCredential = null;
                Uri catalogLocation = null;
                #region inner event

                // Each notice is first turned into view state, and a cancelled notice then sets
                // the shared flag, so the state method sees the flag's earlier value.
                progress.ProgressChanged += (sender, status) =>
                {
                    // Change the state of the ADR view based on the information received from the operation handler
                    ChangeADRVisualState(status, cancelOperationCompleted);

                    if (status.IsCanceled)
                    {
                        cancelOperationCompleted = true;
                    }
                };

                #endregion

                #region try/catch

                try
                {
                    // LockAutoRestartOption is set to false for the duration of the restore and
                    // set back to true in the finally block.
                    LockAutoRestartOption = false;

                    IsUpdateOperationInProgress = true;
                    
                    GetProxyAndADRSettings(ref proxyCredential, ref catalogLocation);
                    var reboot = false;

                    // Start the ADR operation
                    await new Torritix.App.Core.ServiceAccessor.InstanceHandler(Torritix.RALTARIO.App.ApplicationInfo).ExecuteClientTask(client =>
                        driverRestoreResult = client.ApplyDriverRestoreAsync(tokenSource.Token, progress, reboot, proxyCredential, catalogLocation).Result, true);

                    // Runs only if the client call returns normally; an exception skips result
                    // processing and goes to the catches.
                    ProcessAdvanceDriverRestoreResult(driverRestoreResult, cancelOperationCompleted);
                }

                #endregion

                #region UpdateOperationCancellationException

                catch (UpdateOperationCancellationException)
                {
                    // A cancellation thrown directly ends in DoCancelRestoreOperation rather than
                    // in a finish status.
                    _logger.Warn("Operation Canceled");

                    cancelOperationCompleted = true;

                    DoCancelRestoreOperation();
                }

                #endregion

                #region AggregateException

                catch (AggregateException ae)
                {
                    // A cancellation wrapped by Task.Result is unwrapped through InnerException
                    // and treated the same way as the direct catch above.
                    if (ae.InnerException is UpdateOperationCancellationException)
                    {
                        _logger.Warn("Operation Canceled");

                        cancelOperationCompleted = true;

                        DoCancelRestoreOperation();
                    }
                    else
                    {
                        // Other wrapped errors go to OnAdvanceDriverRestoreFailed.
                        OnAdvanceDriverRestoreFailed(ae);
                    }
                }

                #endregion

                #region Exception

                catch (Exception ex)
                {
                    OnAdvanceDriverRestoreFailed(ex);
                }

                #endregion

                finally
                {
                    // Runs after success, cancel or failure alike, so the busy flag is always
                    // cleared and LockAutoRestartOption returns to true.
                    IsUpdateOperationInProgress = false;

                    LockAutoRestartOption = true;
                }
              
            }
        }

        #region OnAdvanceDriverRestoreFailed

        /// <summary>
        /// Uses the same network-versus-other split as the install path, but ends the restore flow
        /// through RestoreFinished.
        /// </summary>
        private void OnAdvanceDriverRestoreFailed(Exception exception)
        {
            _logger.Error("Error Occurred.", exception);

            string unused;

            if (exception.InnerException != null && RemoteDownloadException.IsRemoteDownloadException(exception, out unused))
            {
                _logger.Error("A problem occurred attempting to connect to your network. Please check your network settings and try again.");

                RestoreFinished(FinishStatus.NetworkError);
            }
            else
            {
                
                RestoreFinished(FinishStatus.Error);
            }
        }

        #endregion

        #region GetProxyAndADRSettings

        /// <summary> Gets the proxy and ADR settings.</summary>
        /// <param name="proxyCredential">The proxy credential.</param>
        /// <param name="catalogLocation">The catalog location.</param>
        private void GetProxyAndADRSettings(ref ProxyInfo proxyCredential, ref Uri catalogLocation)
        {
            // All settings reads sit inside one try, and any exception is logged and swallowed.
            // Whatever was already assigned is kept, so a bad cab path can leave a proxy set while
            // the catalog location stays null.
            try
            {
                #region Proxy Settings

                if (!(bool)Settings.General.CustomProxySettings.UseDefaultProxy)
                {
                    var server = (string)Settings.General.CustomProxySettings.Server;
                    var port = (int?)Settings.General.CustomProxySettings.Port;

                    if (!string.IsNullOrEmpty(server) && port != null)
                    {
                        proxyCredential = new ProxyInfo { Address = new Uri(string.Format("{0}:{1}/", server, port)) };

                        // Authentication is added only when it is enabled and both the user name
                        // and the stored encrypted credential are non-empty; the credential is
                        // passed on still encrypted.
                        if ((bool)Settings.General.CustomProxySettings.UseAuthentication)
                        {
                            var proxyUserName = (string)Settings.General.CustomProxySettings.ProxyAuthentication.UserName;
                            var encryptedCredential = (string)Settings.General.CustomProxySettings.ProxyAuthentication.Credential;

                            if (!string.IsNullOrEmpty(proxyUserName) && !string.IsNullOrEmpty(encryptedCredential))
                            {
                                proxyCredential.Credential.UserName = proxyUserName;

                                proxyCredential.Credential.EncryptedCredential = encryptedCredential;
                            }
                        }
                    }
                }

                #endregion

                #region ADR Settings

                // When IsCabSourceTorritix is false, a non-empty CabPath becomes the catalog
                // location; an empty path leaves it null.
                if (!(bool)Settings.AdvancedDriverRestore.IsCabSourceTorritix)
                {
                    var baseLocation = (string)Settings.AdvancedDriverRestore.CabPath;

                    if (!string.IsNullOrEmpty(baseLocation))
                    {
                        catalogLocation = new Uri(baseLocation);
                    }
                }

                #endregion
            }
            catch (Exception ex)
            {
                _logger.Error("Error Occurred.", ex);
            }
        }

        #endregion

        #region ChangeADRVisualState
        /// <summary> Modifies the UI state of the update view.</summary>
        /// <param name="status">The status.</param>
        /// <param name="cancelOperationCompleted">Indication of whether or not the applicable update determining operation completed.</param>
        private void ChangeADRVisualState(OperationProgress status, bool cancelOperationCompleted)
        {
            // StageCompletion is scaled by 100 to fit the 0–100 range set on the bar, so 0.42
            // shows as 42; a value of exactly 0 shows an indeterminate bar instead.
            var stageCompletion = status.StageCompletion;

            #region No cancel requested

            // Normal progress is mapped stage by stage to progress text, activity and GUI state.
            if (!status.IsCancellationRequested && !status.IsFaulted)
            {
                switch (status.Stage)
                {
                    case ProgressStage.CheckingUpdatingComponents:
                        {
                            ProgressText = (string)App.Current.FindResource("localLiveUpdate");
                            ProgressIsIndeterminate = true;
                            Activity = ActivityState.Initializing;
                            State = GUIUpdateProcessState.Restore_Check_InvColUpdate;
                            break;
                        }
                    case ProgressStage.InventoryCollectionFromADR:
                        {
                            // At zero completion the bar runs indeterminate at 0; after that it
                            // shows the scaled value.
                            if (stageCompletion == 0)
                            {
                                ProgressIsIndeterminate = true;
                                ProgressValue = 0;
                            }
                            else
                            {
                                ProgressIsIndeterminate = false;
                                ProgressValue = stageCompletion * 100;
                            }

                            ProgressMinimum = 0;
                            ProgressMaximum = 100;
                            ProgressText = (string)App.Current.FindResource("localScanningSystem");
                            Activity = ActivityState.Scanning;
                            State = GUIUpdateProcessState.Restore_Scanning;
                            break;
                        }
                    case ProgressStage.DownloadDriverPackage:
                        {
                            ProgressMinimum = 0;
                            ProgressMaximum = 100;
                            // The download is tracked as one item. Once completion is above 0, the
                            // current item and byte counts go to RestoreDownloadDriverCab_Progress
                            // as a DownloadProgress.
                            _numberOfInstallUpdates = 1;
                            if (stageCompletion == 0)
                            {
                                ProgressValue = 0;
                                ProgressIsIndeterminate = true;
                                _numberOfInstallProgress = 1;
                                ProgressText = (string)App.Current.FindResource("localStartingDownload");
                            }
                            else
                            {
                                ProgressIsIndeterminate = false;
                                ProgressValue = stageCompletion * 100;
                                _numberOfInstallProgress = status.CurrentItem;
                                RestoreDownloadDriverCab_Progress(new DownloadProgress(status.CurrentItem, status.TotalItem, status.BytesDownloaded, status.TotalBytesToDownload));
                            }
                            Activity = ActivityState.Downloading;
                            State = GUIUpdateProcessState.Restore_Downloading;
                            break;
                        }
                    // Verification and extraction share one state, with an indeterminate bar and
                    // no text.
                    case ProgressStage.VerifyDriverPackage:
                    case ProgressStage.ExtractDriverPackage:
                        {
                            ProgressIsIndeterminate = true;
                            Activity = ActivityState.ExtractDriverLibrary;
                            ProgressText = string.Empty;
                            State = GUIUpdateProcessState.Restore_Extracting;
                            break;
                        }
                    case ProgressStage.LocateDriverPackageCatalog:
                        {
                            ProgressIsIndeterminate = true;
                            ProgressText = string.Empty;
                            ProgressText = string.Empty;
                            Activity = ActivityState.LocateDriverLibrary;
                            State = GUIUpdateProcessState.Restore_DetermineCabFile;
                            break;
                        }
                    // During installation, the status line shows the current and total driver
                    // counts from the notice, for example item 3 of 10, and the bar text shows the
                    // item name; at zero completion the preparing message is shown instead.
                    case ProgressStage.InstallDriverPackage:
                        {
                            Activity = ActivityState.Installing;
                            ProgressMinimum = 0;
                            State = GUIUpdateProcessState.Restore_Installing;
                            ProgressMaximum = 100;

                            if (stageCompletion == 0)
                            {
                                ProgressIsIndeterminate = true;
                                InstallingStatus = (string)App.Current.FindResource("localPreparingForInstall");
                                ProgressValue = 0;
                            }
                            else
                            {
                                _numberOfInstallProgress = status.CurrentItem;
                                _numberOfInstallUpdates = status.TotalItem;

                                var installingDrivers = (string)App.Current.FindResource("localInstallingDrivers");
                                InstallingStatus = string.Format(installingDrivers, _numberOfInstallProgress, _numberOfInstallUpdates);
                               
                                ProgressIsIndeterminate = false;
                                ProgressValue = stageCompletion * 100;
                                ProgressText = status.ItemName;
                            }
                            break;
                        }
                    // Both restore-point stages show the same text, and State is left as it was.
                    case ProgressStage.SystemRestore:
                    case ProgressStage.CreateRestorePoint:
                        {
                            ProgressText = (string)App.Current.FindResource("localCreatingRestorePoint");
                            ProgressIsIndeterminate = true;
                            break;
                        }
                    default:
                        {
                            // Stages not listed above change nothing in the view and are only
                            // logged.
                            _logger.Info(string.Format("Undo stage notification: {0}", status.Stage));
                            break;
                        }
                }
            }

            #endregion

            #region Cancel Requested

            else if (status.IsCancellationRequested && !status.IsCanceled)
            {
                // A pending cancel switches to the cancelling text and sets _cancelInProgress.
                ProgressText = (string)App.Current.FindResource("localCancelling");

                ProgressIsIndeterminate = true;

                _cancelInProgress = true;
            }

            #endregion

            #region Cancel RequestedAndCompleted
            else if (status.IsCanceled)
            {
                cancelOperationCompleted = true;

                // A completed cancel calls DoCancelRestoreOperation unless the activity is
                // Installing; during installing, the view keeps its install state until
                // ProcessAdvanceDriverRestoreResult runs.
                if(Activity != ActivityState.Installing)
                {
                    DoCancelRestoreOperation();
                }
                
            }
            #endregion

            #region Operation faulted

            else if (status.IsFaulted)
            {
                // A faulted status clears the activity and ends the restore with
                // FinishStatus.Error.
                Activity = ActivityState.None;
                RestoreFinished(FinishStatus.Error);
            }

            #endregion
        }

        #endregion

        #region ProcessAdvanceDriverRestoreResult

        /// <summary> Processes the result of the ADR operation.</summary>
        /// <param name="driverRestoreResult">The driver restore result.</param>
        /// <param name="isUserCancelledOperation">Boolean indicating whether the user cancelled the operation.</param>
        private void ProcessAdvanceDriverRestoreResult(DriverRestoreApplyResult driverRestoreResult, bool isUserCancelledOperation)
        {
            // The counters and the restart flag are reset so the outcome reflects this run only.
            _numberOfInstallSuccessful = 0;

            _numberOfInstallFailed = 0;

            _isRestartRequired = false;

            try
            {
                // A result with a driver list is tallied: a driver counts as successful if it is
                // completed or installed, and as failed otherwise, and any driver needing a reboot
                // sets the restart flag. For example, four drivers with three installed give 3 and
                // 1, and the run still finishes as Success unless the user cancelled.
                if (driverRestoreResult != null && driverRestoreResult.UpdatedDriverList != null)
                {
                    _numberOfInstallUpdates = driverRestoreResult.UpdatedDriverList.Count;

                    foreach (DriverInstallResult result in driverRestoreResult.UpdatedDriverList)
                    {
                        if (result.IsCompleted || result.IsInstalled)
                        {
                            _numberOfInstallSuccessful = _numberOfInstallSuccessful + 1;
                        }
                        else
                        {
                            _numberOfInstallFailed = _numberOfInstallFailed + 1;
                        }

                        if (result.IsRebootRequired)
                        {
                            _isRestartRequired = true;
                        }
                    }

                    DriverLibraryCreationDate = driverRestoreResult.CreateDate;

                    if (isUserCancelledOperation)
                    {
                        _logger.Info("User canceled the restore operation");

                        RestoreFinished(FinishStatus.Cancel);
                    }
                    else
                    {
                        _logger.Info("Restore is successfully completed");

                        RestoreFinished(FinishStatus.Success);
                    }
                }
                else
                {
                    // Without a result or driver list, a user cancel finishes as Cancel and
                    // anything else finishes as Error.
                    if (isUserCancelledOperation)
                    {
                        _logger.Info("Driver restore result is null when user canceled the restore operation");

                        RestoreFinished(FinishStatus.Cancel);
                    }
                    else
                    {
                        _logger.Error("Driver restore result is null and error occurred while performing ADR");

                        RestoreFinished(FinishStatus.Error);
                    }
                }
            }
            catch (Exception exception)
            {
                // Any exception while processing the result ends the restore with Error.
                _logger.Error("Error occurred.", exception);

                RestoreFinished(FinishStatus.Error);
            }
        }
      
     
        #endregion
        #endregion
   
    }
}
