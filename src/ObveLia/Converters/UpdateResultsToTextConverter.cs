/*
 * Turns an UpdateResult into user-facing text built from resource strings. When both the success
 * count and the total are zero, it returns a standalone reboot or updates-applied message.
 * Otherwise it appends, in order, the success count, a reboot notice and a failure line. A null
 * value, or one of another type, gives an empty string.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Torritix.RALTARIO.ViewModels.Extensions;
using Torritix.GUI.Core.Constants;

namespace Torritix.RALTARIO.Converters
{
    /// <summary>
    /// Converts an UpdateResult to its text equivalent
    /// </summary>
    [ValueConversion(typeof(UpdateResult), typeof(String))]
    public class UpdateResultsToTextConverter : IValueConverter
    {
        #region IValueConverter Methods

        /// <summary>
        /// Returns the value for Convert
        /// </summary>
        /// <param name="value">The update result</param>
        /// <param name="targetType">Not used</param>
        /// <param name="parameter">Not used</param>
        /// <param name="culture">Not used</param>
        /// <returns>The string summarizing the update result</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            String result = string.Empty;

            UpdateResult updateResult = value as UpdateResult;

            if (updateResult != null)
            {
                // This case returns early, so none of the concatenated parts below are produced
                // for it.
                if ((updateResult.Succeeded == 0) && (updateResult.Total == 0))
                {
                    if (updateResult.IsRestartRequired)
                    {
                        return (string)App.Current.FindResource("localSystemRebootMessage");
                    }
                    else
                    {
                        return (string)App.Current.FindResource("localSystemUpdatesApplied");
                    }
                }
                // For example, Succeeded 3 and Total 4 fill the format with 3 and 4. With
                // Succeeded 0 but Total 2, this part is skipped, so the text can begin with the
                // reboot notice or a newline.
                if (updateResult.Succeeded != 0)
                {
                    result += String.Format((string)App.Current.FindResource("localUpdateResultSuccessFormat"),
                        updateResult.Succeeded, updateResult.Total);
                }

                if (updateResult.IsRestartRequired)
                {
                    // The resource is padded with a space on each side so it sits apart from the
                    // text before and after it.
                    result += String.Format(" {0} ", App.Current.FindResource("localUpdateResultRebootRequired"));
                }

                // Failure depends on AllSuccessful from the result, not on comparing the counts
                // here. When it applies, the failed count goes on its own line.
                if (!updateResult.AllSuccessful)
                {
                    result += Environment.NewLine;
                    result += String.Format((string)App.Current.FindResource("localUpdateResultFailedFormat"),
                        updateResult.Failed);
                }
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
