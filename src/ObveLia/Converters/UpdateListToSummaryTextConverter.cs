/*
 * Builds the summary line for a list of updates. It counts the whole list, keeps the selected
 * entries, and picks a pair of resource format keys from the urgency passed as the parameter; with
 * no urgency it uses the generic selected-updates keys. When anything is selected, the size format
 * gets the selected count, the total and the summed download size. Otherwise the count format gets
 * only the two counts. Input that is not a list, or an unknown urgency, gives an empty string.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using Torritix.RALTARIO.ViewModels.Base;
using Torritix.GUI.Core.Constants;
using Torritix.GUI.Core.Converters;

namespace Torritix.RALTARIO.Converters
{
    /// <summary>
    /// Converts a list of updates to a summary text of the selected updates
    /// </summary>
    [ValueConversion(typeof(List<UpdateComponentViewModel>), typeof(String))]
    public class UpdateListToSummaryTextConverter : IValueConverter
    {
        /// <summary>
        /// One converter instance is kept and reused for every call that needs the size formatted.
        /// </summary>
        private ByteSizeConverter _byteSizeConverter = new ByteSizeConverter();

        /// <summary>
        /// Returns the total download size of the given updates
        /// </summary>
        private long GetSize(List<UpdateComponentViewModel> updates)
        {
            // Sums as long, and an empty list sums to 0. For example, selected sizes of 1000 and
            // 2500 give 3500.
            return updates.Sum(update => update.Info.DownloadSize);
        }

        /// <summary>
        /// Returns the selected updates
        /// </summary>
        private List<UpdateComponentViewModel> GetSelected(List<UpdateComponentViewModel> updates)
        {
            // FindAll builds a new list, so the bound list and its selection state are left
            // unchanged.
            return updates.FindAll(update => update.IsSelected);
        }

        /// <summary>
        /// Returns the number of updates
        /// </summary>
        private int GetTotal(List<UpdateComponentViewModel> updates)
        {
            return updates.Count;
        }

        #region IValueConverter Methods

        /// <summary>
        /// Returns the value for Convert
        /// </summary>
        /// <param name="value">The list of updates</param>
        /// <param name="targetType">Not used</param>
        /// <param name="parameter">The urgency of the update group, if any</param>
        /// <param name="culture">The culture used to format the size</param>
        /// <returns>The summary string of the selected updates</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            String result = string.Empty;

            // The as-cast yields null for any other type, including other collection types, which
            // then falls to the empty result.
            List<UpdateComponentViewModel> updates = value as List<UpdateComponentViewModel>;

            if (updates == null)
            {
                return result;
            }

            int total = GetTotal(updates);
            List<UpdateComponentViewModel> selected = GetSelected(updates);
            int selectedCount = selected.Count;

            string sizeFormatKey;
            string countFormatKey;

            // The type test makes the later unboxing cast safe. A parameter of any other type,
            // such as a string from markup, takes the generic keys.
            if (parameter is ComponentUrgencyType)
            {
                switch ((ComponentUrgencyType)parameter)
                {
                    case ComponentUrgencyType.Critical:
                        sizeFormatKey = "localCriticalUpdatesFormat1";
                        countFormatKey = "localCriticalUpdatesFormat2";
                        break;
                    case ComponentUrgencyType.Security:
                        sizeFormatKey = "localSecurityUpdatesFormat1";
                        countFormatKey = "localSecurityUpdatesFormat2";
                        break;
                    case ComponentUrgencyType.Recommended:
                        sizeFormatKey = "localRecommendedUpdatesFormat1";
                        countFormatKey = "localRecommendedUpdatesFormat2";
                        break;
                    case ComponentUrgencyType.Optional:
                        sizeFormatKey = "localOptionalUpdatesFormat1";
                        countFormatKey = "localOptionalUpdatesFormat2";
                        break;
                    // An urgency value with no matching case returns the empty string before any
                    // resource lookup.
                    default:
                        return result;
                }
            }
            else
            {
                sizeFormatKey = "localSelectedUpdatesFormat1";
                countFormatKey = "localSelectedUpdatesFormat2";
            }

            // For example, 2 of 5 selected fills {0}=2, {1}=5 and {2} with the formatted size.
            // With 0 of 5 selected, the count format gets only {0}=0 and {1}=5.
            if (selectedCount > 0)
            {
                long size = GetSize(selected);
                // FindResource throws when the key is not found. The size is handed to the byte
                // converter as a string, together with the caller's culture.
                result = String.Format((string)App.Current.FindResource(sizeFormatKey),
                    selectedCount, total, _byteSizeConverter.Convert(size.ToString(), typeof(string), null, culture));
            }
            else
            {
                result = String.Format((string)App.Current.FindResource(countFormatKey),
                    selectedCount, total);
            }

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
