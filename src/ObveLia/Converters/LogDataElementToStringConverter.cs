/*
 * Turns one key/value pair from a log entry into display text. A "Size" value is formatted by
 * ByteSizeConverter, a "Status" or "Reboot" value is translated by
 * LogXmlElementToDescriptionConverter, and any other value is returned unchanged. If anything
 * throws, the localized "localUnknown" text is returned instead.
 */
namespace Torritix.RALTARIO.Converters
{
    using GUI.Core.Converters;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;

    [ValueConversion(typeof(string), typeof(string))]
    public class LogDataElementToStringConverter : IValueConverter
    {
        #region IValueConverter

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // A value that is not a string pair, including null, makes this unboxing cast
                // throw, and the catch below handles it.
                KeyValuePair<string, string> element = (KeyValuePair<string, string>)value;
                if (element.Key == "Size")
                {
                    // The value is passed as a string and formatted by the byte-size converter,
                    // with the caller's culture.
                    return new ByteSizeConverter().Convert(element.Value, typeof(string), null, culture);
                }
                else if (element.Key == "Status" || element.Key == "Reboot")
                {
                    return new LogXmlElementToDescriptionConverter().Convert(element.Value, typeof(string), null, culture);
                }

                return element.Value;
            }
            catch
            {
                // This is the fallback for a bad input type and for either delegated converter
                // throwing.
                return (string)Application.Current.FindResource("localUnknown");
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
