/*
 * Builds the prerequisite notice for an update component. The localized "localPrereqInfoFormat"
 * text is filled with two display versions: argument {0} is the version of the component this one
 * is a prerequisite for, and argument {1} is its own. Anything that is not a prerequisite view
 * model yields an empty string.
 */
namespace Torritix.RALTARIO.Converters
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;
    using ViewModels.Base;

    [ValueConversion(typeof(UpdateComponentViewModel), typeof(string))]
    public class UpdateComponentToPrereqInfoString : IValueConverter

    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string prereqInfoString = string.Empty;

            UpdateComponentViewModel model = value as UpdateComponentViewModel;

            // Null input, or any object that is not an UpdateComponentViewModel, leaves the result
            // empty.
            if (model != null && model.IsPrerequisite == true)
            {
                prereqInfoString = string.Format((string)App.Current.FindResource("localPrereqInfoFormat"), model.Info.PrerequisiteFor.DisplayVersion, model.Info.DisplayVersion);
            }

            return prereqInfoString;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
