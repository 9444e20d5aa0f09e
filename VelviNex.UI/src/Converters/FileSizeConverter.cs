/*
 * Formats a byte count as text in B, KB, MB or GB, with 1024 as the step between units, and parses
 * that text back into a byte count for two-way WPF bindings. The binding Convert turns the bound
 * value into a long and hands it to the static Convert, which does the formatting.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace VelviNex.UI.Converters
{
    [ValueConversion(typeof(long), typeof(string))]
    public class FileSizeConverter : IValueConverter
    {
        public const long KB = 1024;
        public const long MB = 1024 * KB;
        public const long GB = 1024 * MB;

        /// <summary>
        /// Picks the largest unit the size reaches. For example, 1536 is below MB, so it becomes
        /// 1536 / 1024 = 1.5 and prints "1.50 KB". A null culture leaves string.Format on the
        /// current culture.
        /// </summary>
        public static string Convert(long sizeInBytes, CultureInfo culture = null)
        {
            var size = (decimal)sizeInBytes;

            if (size < KB)
                return string.Format(culture, "{0} B", size);

            if (size < MB)
                return string.Format(culture, "{0:0.00} KB", size / KB);

            if (size < GB)
                return string.Format(culture, "{0:0.00} MB", size / MB);

            return string.Format(culture, "{0:0.00} GB", size / GB);
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Convert(System.Convert.ToInt64(value, culture), culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return 0L;

            // Get the size and unit from the formatted string.
            var parts = value.ToString().Split(' ');

            // Only the exact "number unit" shape that Convert writes is read back; any other
            // shape, or an unknown unit, yields 0.
            if (parts.Length != 2)
                return 0L;

            if (!decimal.TryParse(parts[0], out decimal size))
                return 0L;

            // Convert the size in the specified unit to bytes.
            if (string.Equals(parts[1], "B", StringComparison.Ordinal))
                return (long)size;

            // The cast to long drops any fraction toward zero, so "1.50 KB" gives 1.5 * 1024 =
            // 1536 but "0.50 B" gives 0.
            if (string.Equals(parts[1], "KB", StringComparison.Ordinal))
                return (long)(size * KB);

            if (string.Equals(parts[1], "MB", StringComparison.Ordinal))
                return (long)(size * MB);

            if (string.Equals(parts[1], "GB", StringComparison.Ordinal))
                return (long)(size * GB);

            return 0L;
        }
    }
}
