using System;
using System.Globalization;
using System.Text;

namespace Torritix.Obviria.FrameworkCore
{
    /// <summary>
    /// Conversions beyond <see cref="Convert"/>: the textual forms that the configuration storages and the
    /// import files hold (enum names, <see cref="TimeSpan"/> and <see cref="DateTime"/> text, <see cref="Nullable{T}"/>,
    /// numbers as booleans), and hexadecimal text.
    /// </summary>
    public static class ConvertEx
    {
        /// <summary>
        /// Converts <paramref name="value"/> to <paramref name="type"/>. A null value gives null for reference and
        /// nullable types; text is parsed with the invariant culture; an enum is read from its name or number.
        /// </summary>
        /// <param name="value">The value to convert; may be null.</param>
        /// <param name="type">The type to convert to.</param>
        /// <returns>The converted value.</returns>
        /// <exception cref="InvalidCastException">A null value is converted to a non-nullable value type.</exception>
        public static object ChangeType(object value, Type type)
        {
            if (type == null) throw new ArgumentNullException(nameof(type));

            var underlyingType = Nullable.GetUnderlyingType(type);
            if (value == null)
            {
                if (!type.IsValueType || underlyingType != null) return null;
                throw new InvalidCastException("Null cannot be converted to '" + type.FullName + "'");
            }
            if (underlyingType != null)
            {
                if (value is string emptyText && emptyText.Length == 0) return null;
                return ChangeType(value, underlyingType);
            }
            if (type.IsInstanceOfType(value)) return value;

            var text = value as string;
            if (type.IsEnum)
            {
                return text != null
                    ? Enum.Parse(type, text.Trim(), true)
                    : Enum.ToObject(type, System.Convert.ChangeType(value, Enum.GetUnderlyingType(type), CultureInfo.InvariantCulture));
            }
            if (type == typeof(string))
            {
                return System.Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            if (text != null)
            {
                if (type == typeof(TimeSpan)) return TimeSpan.Parse(text, CultureInfo.InvariantCulture);
                if (type == typeof(DateTime)) return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                if (type == typeof(Guid)) return Guid.Parse(text);
                if (type == typeof(bool))
                {
                    if (long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var number)) return number != 0;
                    return bool.Parse(text.Trim());
                }
                if (type == typeof(char) && text.Length == 1) return text[0];
            }
            if (type == typeof(bool) && value is IConvertible && !(value is string))
            {
                return System.Convert.ToDecimal(value, CultureInfo.InvariantCulture) != 0;
            }
            return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Encodes the bytes as lower-case hexadecimal text, two digits per byte.
        /// </summary>
        /// <param name="bytes">The bytes to encode.</param>
        /// <returns>The hexadecimal text; empty for no bytes.</returns>
        public static string HexStringEncode(this byte[] bytes)
        {
            if (bytes == null) throw new ArgumentNullException(nameof(bytes));
            var builder = new StringBuilder(bytes.Length * 2);
            foreach (var item in bytes) builder.Append(item.ToString("x2", CultureInfo.InvariantCulture));
            return builder.ToString();
        }
    }
}
