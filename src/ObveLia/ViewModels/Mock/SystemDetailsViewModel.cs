/*
 * Mock system details view model that publishes a fixed list of component entries as its detail
 * listing, so the details view has rows to show without inspecting the machine.
 */
using System.Collections.Generic;
using Torritix.RALTARIO.ViewModels.Base;
using Torritix.GUI.Core.Extensions;

namespace Torritix.RALTARIO.ViewModels.Mock
{
    public sealed class SystemDetailsViewModel : SystemDetailsViewModelBase
    {
        /// <summary>
        /// Creates mock data for the details view of the RALTARIO
        /// </summary>
        public SystemDetailsViewModel()
        {
            // The list holds seven rows: one operating system row, one BIOS row and five driver
            // rows. Device is empty for the first two, and each driver row carries a
            // four-character device code. Every row gives its Display text and a Version string.
            List<SystemDetailsEntryItem> mockDetailsItems = new List<SystemDetailsEntryItem>
            {
                new SystemDetailsEntryItem {ComponentType = "Operating System", Device = "", Display = "Microsoft Windows 10 Enterprise (x64)", Version = "10.0"},
                new SystemDetailsEntryItem {ComponentType = "BIOS", Device = "", Display = "BIOS", Version = "A08"},
                new SystemDetailsEntryItem {ComponentType = "Driver", Device = "8C02", Display = "Standard SATA AHCI Controller Driver", Version = "10.0.15063.0"},
                new SystemDetailsEntryItem {ComponentType = "Driver", Device = "8168", Display = "Realtek PCIe GBE Family Controller Driver", Version = "9.1.406.2015"},
                new SystemDetailsEntryItem {ComponentType = "Driver", Device = "0402", Display = "Intel(R) HD Graphics Driver", Version = "10.18.15.4248"},
                new SystemDetailsEntryItem {ComponentType = "Driver", Device = "8C20", Display = "High Definition Audio Controller Driver", Version = "10.0.15063.0"},
                new SystemDetailsEntryItem {ComponentType = "Driver", Device = "8C31", Display = "Intel(R) USB 3.0 extensible Host Controller - 1.0 (Microsoft) Driver", Version = "10.0.15063.0"}
            };
            // The listing is assigned once, here in the constructor, and nothing in this class
            // changes it afterwards.
            DetailListing = mockDetailsItems;
        }
    }
}
