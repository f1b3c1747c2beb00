/*
 * Builds the system details list shown to the user from an inventory scan. GetInventoryData asks a
 * client for inventory data and adds one entry for the operating system when one is reported. It
 * then adds one entry per device of six recognised kinds and publishes the collected list to
 * DetailListing. UpdateDeviceDetailsInfo fills the fields every device entry shares, and the
 * calling branch adds one type-specific identifier. Failures are logged and, for most exception
 * kinds, turned into a localized InventoryScanWarningMessage. The method ends by clearing
 * IsLoading and publishing whatever list was built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.ServiceShell.Core;
using Torritix.Obviria.Update;
using Torritix.Obviria.UpdateClient;
using Torritix.Obviria.WindowsManagement;
using Torritix.App.Core.ServiceAccessor;
using Torritix.App.Core.Utilities;
using Torritix.RALTARIO.ViewModels.Base;
using Torritix.GUI.Core.Extensions;

namespace Torritix.RALTARIO.ViewModels.Concrete
{
    public sealed class SystemDetailsViewModel : SystemDetailsViewModelBase
    {
        /// <summary>
        /// Entries go into a local list and are published only at the end. If an exception stops
        /// the loop partway, the entries added before it are still shown.
        /// </summary>
        public override async void GetInventoryData()
        {
            var detailListing = new List<SystemDetailsEntryItem>();
            // Clears the displayed entries before the scan starts; the null-conditional covers a
            // listing that was never set.
            this.DetailListing?.Clear();

            try
            {

                InventoryData inventoryData = null;
                var handler = new InstanceHandler(App.ApplicationInfo);

                IsLoading = true;
                // IsLoading is raised just before the call. The lambda stores the task's Result
                // into inventoryData, which is read after the await.
                await handler.ExecuteClientTask(client => inventoryData = client.GetInventoryDataAsync(CancellationToken.None, new Progress<OperationProgress>()).Result, true);

                // Cleared here on success and again after the catch blocks, so it also ends false
                // when an exception skips this line.
                IsLoading = false;

                // A null result leaves the list empty and sets no warning message.
                if (inventoryData != null)
                {
                    var osInfo = string.Empty;
                    var os = inventoryData.Inventory.OperatingSystem;
                    if (os != null)
                    {
                        var osEntry = new SystemDetailsEntryItem();
                        // The caption comes from a separate management service, not from the
                        // inventory data; if the command leaves osInfo empty, the localized
                        // fallback below is used.
                        new ServiceHandler<IWin32_OperatingSystem>(ServiceFactoryPool.Get("WindowsManagement.Principal")).ExecuteCommand(operatingSystem =>
                        {
                            osInfo = operatingSystem.Get().Caption;
                        }, 3);

                        osEntry.ComponentType = (string) App.Current.FindResource("localSysDetailsOS");
                        // The service pack is appended only when present, with no space before the
                        // parenthesis. For example, Version "6.1" and SpVersion "1" give "6.1(SP
                        // 1)". A null Version with no service pack gives "".
                        if (string.IsNullOrWhiteSpace(os.SpVersion))
                        {
                            osEntry.Version = os.Version ?? "";
                        }
                        else
                        {
                            osEntry.Version = os.Version + "(SP " + os.SpVersion + ")";
                        }

                        if (string.IsNullOrWhiteSpace(osInfo))
                        {
                            osInfo = (string) App.Current.FindResource("localMicrosoftWindows");
                        }

                        // Combines the caption and architecture as "caption (architecture)". For
                        // example, caption "C" and architecture "64-bit" give "C (64-bit)".
                        osEntry.Display = string.Format("{0} ({1})", osInfo, os.Architecture);
                        detailListing.Add(osEntry);
                    }

                    // The type checks run in order, so a device matching several types is handled
                    // by the first. Devices matching none of the six types are skipped and produce
                    // no entry.
                    foreach (var device in inventoryData.Inventory.DeviceList)
                    {
                        if (device is InventoryPciDevice)
                        {
                            InventoryPciDevice pci = device as InventoryPciDevice;
                            SystemDetailsEntryItem entry;
                            UpdateDeviceDetailsInfo(pci, out entry);
                            entry.Device = pci.DeviceId;
                            detailListing.Add(entry);
                        }
                        else if (device is InventoryAcpiPnpDevice)
                        {
                            InventoryAcpiPnpDevice acpi = device as InventoryAcpiPnpDevice;
                            SystemDetailsEntryItem entry;
                            UpdateDeviceDetailsInfo(acpi, out entry);
                            entry.HardwareID = acpi.HardwareId;
                            detailListing.Add(entry);
                        }
                        else if (device is InventoryComponentDevice)
                        {
                            InventoryComponentDevice comp = device as InventoryComponentDevice;
                            SystemDetailsEntryItem entry;
                            UpdateDeviceDetailsInfo(comp, out entry);
                            entry.ServiceTag = comp.ServiceTag;
                            detailListing.Add(entry);
                        }
                        else if (device is InventoryApplicationComponentDevice)
                        {
                            InventoryApplicationComponentDevice appcomp = device as InventoryApplicationComponentDevice;
                            SystemDetailsEntryItem entry;
                            UpdateDeviceDetailsInfo(appcomp, out entry);
                            entry.PackageFamilyName = appcomp.PackageFamilyName;
                            detailListing.Add(entry);
                        }
                        else if (device is InventoryExtensionDevice)
                        {
                            InventoryExtensionDevice exten = device as InventoryExtensionDevice;
                            SystemDetailsEntryItem entry;
                            UpdateDeviceDetailsInfo(exten, out entry);
                            entry.ExtensionID = exten.ExtensionID;
                            detailListing.Add(entry);
                        }
                        else if (device is InventorySoftwareComponentDevice)
                        {
                            InventorySoftwareComponentDevice softComp = device as InventorySoftwareComponentDevice;
                            SystemDetailsEntryItem entry;
                            UpdateDeviceDetailsInfo(softComp, out entry);
                            entry.SoftwareComponentClassID = softComp.SoftwareComponentClassID;
                            detailListing.Add(entry);
                        }
                    }
                }
            }
            catch (ServiceBusyException ex)
            {
                _logger.Error(ex.Message, ex);
                InventoryScanWarningMessage = (String) App.Current.FindResource("localInventoryCollectorServiceBusyWarning");
            }
            catch (RemoteDownloadException ex)
            {
                _logger.Error(ex.Message, ex);
                InventoryScanWarningMessage = (string) App.Current.FindResource("localNetworkConnectionErrorMessage");
            }
            catch (OperationCanceledException ex)
            {
                _logger.Error(ex.Message, ex);
                InventoryScanWarningMessage = (String) App.Current.FindResource("localCancelling");
            }
            catch (ServiceBlockedException ex)
            {
                _logger.Error(ex.Message, ex);
                InventoryScanWarningMessage = (string) App.Current.FindResource("localInventoryCollectorServiceBusyWarning");
            }
            catch (AggregateException exception)
            {
                // An AggregateException whose inner exception is an update cancellation is
                // reported as a completed operation rather than an error.
                if (exception.InnerException is UpdateOperationCancellationException)
                {
                    InventoryScanWarningMessage = (string)App.Current.FindResource("localOperationCompletedInfo");
                    _logger.Info("Service operation has been canceled. Service is available now.");
                }
                else
                {
                    InventoryScanWarningMessage = (string)App.Current.FindResource("localProblemCheckingOperationProgressWarning");
                    _logger.Error("Error occurred while checking if the service operation has completed.", exception);
                    _logger.Warn("Exiting checking for service busy state.");
                }
            }
            catch (Exception ex)
            {
                string message = string.Empty;

                if (ex.InnerException != null)
                {
                    if (ServiceBusyException.IsServiceBusyException(ex, out message))
                    {
                        _logger.Error(message, ex);
                        InventoryScanWarningMessage = (string)App.Current.FindResource("localInventoryCollectorServiceBusyWarning");
                    }
                    else if (RemoteDownloadException.IsRemoteDownloadException(ex, out message))
                    {
                        _logger.Error(message, ex);
                        InventoryScanWarningMessage = (string)App.Current.FindResource("localNetworkConnectionErrorMessage");
                    }
                    else if (ExceptionUtility.CheckExceptionType<OperationCanceledException>(ex, out message))
                    {
                        _logger.Error(message, ex);
                        InventoryScanWarningMessage = (string)App.Current.FindResource("localCancelling");
                    }
                    else if (ServiceBlockedException.IsExceptionServiceInit(ex))
                    {
                        _logger.Error(ex.Message, ex);
                        InventoryScanWarningMessage = (string)App.Current.FindResource("localInventoryCollectorServiceBusyWarning");
                    }
                    else
                    {
                        _logger.Error(message, ex);
                        InventoryScanWarningMessage = (string)App.Current.FindResource("localSysDetailsNoInventory");
                    }
                }
                else
                {
                    _logger.Error(ex.Message, ex);
                }
            }

            // Reached after success and after every catch block, so the loading flag is cleared
            // and the possibly empty list is published in all handled cases.
            this.IsLoading = false;
            this.DetailListing = detailListing;
        }

        /// <summary>
        /// Takes the shared fields from the device's first Application entry. First() throws when
        /// Application is empty, which ends the loop and lands in the caller's general catch.
        /// </summary>
        private static void UpdateDeviceDetailsInfo(InventoryDevice inventoryDevice, out SystemDetailsEntryItem deviceDetails)
        {
            deviceDetails = new SystemDetailsEntryItem();

            // The component type's name forms a resource key: a type named "Driver" looks up
            // "localSysDetailsDriver". TryFindResource gives null when the key is missing, and the
            // `as` cast gives null for a non-string resource; in both cases the raw name is kept.
            var compType = inventoryDevice.Application.First().ComponentType.ToString();
            var localCompType = App.Current.TryFindResource("localSysDetails" + compType) as String;

            if (localCompType != null)
            {
                compType = localCompType;
            }

            deviceDetails.ComponentType = compType;
            // A PackageVersion of "0" falls back to Version. For example, PackageVersion "0" and
            // Version "1.2" show "1.2", while PackageVersion "3.1" shows "3.1".
            deviceDetails.Version = inventoryDevice.Application.First().PackageVersion == "0" ? inventoryDevice.Application.First().Version : inventoryDevice.Application.First().PackageVersion;
            deviceDetails.Display = inventoryDevice.Description;
        }
    }
}
