using System;
using System.Globalization;
using System.Windows.Data;

namespace Torritix.GUI.Core.Converters
{
    /// <summary>
    /// Converts a number of bytes (a number or its string) to a readable size such as "1.5 MB".
    /// </summary>
    [ValueConversion(typeof(string), typeof(string))]
    public class ByteSizeConverter : IValueConverter
    {
        private static readonly string[] _Units = { "B", "KB", "MB", "GB", "TB" };

        /// <summary>
        /// Converts a number of bytes to a readable size in the largest unit (of 1024) that keeps the value at least 1.
        /// </summary>
        /// <param name="value">The number of bytes, as a number or a string of digits.</param>
        /// <param name="targetType">Not used.</param>
        /// <param name="parameter">Not used.</param>
        /// <param name="culture">The culture used to format the number.</param>
        /// <returns>The readable size; a value that is not a number is returned as its string.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return string.Empty;
            }

            long bytes;
            // Going through an invariant string lets numbers and digit strings share one parse; a
            // fraction such as 1.5 fails and is returned as given.
            if (!long.TryParse(System.Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Integer, CultureInfo.InvariantCulture, out bytes))
            {
                return value.ToString();
            }

            // Taking the magnitude as a double keeps long.MinValue from overflowing, and lets
            // negative sizes scale like positive ones; the sign is put back afterwards.
            double size = Math.Abs((double)bytes);
            int unit = 0;
            // Stops at TB, so larger values stay in TB above 1024.
            while (size >= 1024 && unit < _Units.Length - 1)
            {
                size /= 1024;
                unit++;
            }

            if (bytes < 0)
            {
                size = -size;
            }

            // Bytes are whole; larger units keep at most one decimal, e.g. 1536 gives "1.5 KB".
            string format = unit == 0 ? "{0:0} {1}" : "{0:0.#} {1}";
            return string.Format(culture ?? CultureInfo.CurrentCulture, format, size, _Units[unit]);
        }

        /// <summary>
        /// Not supported: a readable size is not converted back to bytes.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("ByteSizeConverter converts one way only.");
        }
    }
}
