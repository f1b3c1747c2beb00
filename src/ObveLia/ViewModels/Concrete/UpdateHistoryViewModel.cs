/*
 * Fills HistoryDetail with one UpdateHistoryItem per log entry from GetHistory, in the opposite
 * order to the one GetHistory returns. Both the constructor and Initialize reload the list. A
 * failure while loading sets HistoryDetail to null rather than an empty list. MakeHistoryItem
 * copies fields from each entry's Data by key and marks entries whose Process is AdvDrvRestore.
 */
using System.Collections.Generic;
using Torritix.App.Core.Utilities;
using Torritix.RALTARIO.ViewModels.Base;
using Torritix.RALTARIO.ViewModels.Extensions;
using Torritix.GUI.Core.Constants;
using Torritix.GUI.Core.Extensions;

namespace Torritix.RALTARIO.ViewModels.Concrete
{
    public sealed class UpdateHistoryViewModel : UpdateHistoryViewModelBase
    {
        public UpdateHistoryViewModel()
        {
            LoadHistoryData();
        }
        public override void Initialize()
        {
            LoadHistoryData();
        }

        private void LoadHistoryData()
        {
            List<UpdateHistoryItem> historyItems = new List<UpdateHistoryItem>();

            try
            {
                List<LogEntry> logEntries = GetHistory();
                // Reverses the returned list in place before mapping.
                logEntries.Reverse();
                logEntries.ForEach(entry =>
                {
                    historyItems.Add(MakeHistoryItem(entry));
                });

            }
            catch (System.Exception ex)
            {
                _logger.Error("Error Occurred.", ex);
                historyItems = null;
            }
            this.HistoryDetail = historyItems;
        }

        private UpdateHistoryItem MakeHistoryItem(LogEntry entry)
        {
            UpdateHistoryItem updateHistory = new UpdateHistoryItem();

            try
            {
                // Missing keys leave Title, Type and Version null instead of raising an error.
                string name = null;
                entry.Data.TryGetValue("Name", out name);
                updateHistory.Title = name;

                string updateType = null;
                entry.Data.TryGetValue("UpdateType", out updateType);
                updateHistory.Type = updateType;

                updateHistory.DateUpdated = entry.Timestamp;


                string vendorVersion = null;
                entry.Data.TryGetValue("VendorVersion", out vendorVersion);
                updateHistory.Version = vendorVersion;


                //AdvDrvRestore
                if (entry.Data.ContainsKey("Process"))
                {
                    // The exact string comparison means the Process value must equal the enum
                    // member's name.
                    updateHistory.IsAdvDrvRestoreUpdate = entry.Data["Process"]
                        .Equals(LogDataProcess.AdvDrvRestore.ToString());
                }
                else
                {
                    updateHistory.IsAdvDrvRestoreUpdate = false;
                }
            }
            catch (System.Exception ex)
            {
                // An error keeps the fields already set and still returns the item, so one bad
                // entry does not drop the rest of the history.
                _logger.Error("Error Occurred.", ex);
            }

            return updateHistory;
        }
    }
}
