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

            UpdateResult updates = value as UpdateResult;

            if (updates != null)
            {
                if ((updates.Succeeded == 0) && (updates.Total == 0))
                {
                    if (updates.IsRestartRequired)
                    {
                        return (string)App.Current.FindResource("localSystemRebootMessage");
                    }
                    else
                    {
                        return (string)App.Current.FindResource("localSystemUpdatesApplied");
                    }
                }
                if (updates.Succeeded != 0)
                {
                    result += String.Format((string)App.Current.FindResource("localUpdateResultSuccessFormat"),
                        updates.Succeeded, updates.Total);
                }

                if (updates.IsRestartRequired)
                {
                    result += String.Format(" {0} ", App.Current.FindResource("localUpdateResultRebootRequired"));
                }

                if (!updates.AllSuccessful)
                {
                    result += Environment.NewLine;
                    result += String.Format((string)App.Current.FindResource("localUpdateResultFailedFormat"),
                        updates.Failed);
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
