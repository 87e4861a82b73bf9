using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace SyleRen.Controls.Converters
{
    /// <summary>
    /// Converts a <see cref="bool"/> to a <see cref="Visibility"/>.
    /// </summary>
    public class BooleanToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Invert the logic of true/false.
        /// </summary>
        public bool Invert { get; set; }

        public object? Convert(object? value, Type? targetType, object? parameter, CultureInfo? culture)
        {
            // Null and non-bool values count as false, so they collapse, or show when Invert is
            // set.
            bool flag = value is bool && (bool)value;

            if (Invert)
            {
                flag = !flag;
            }

            return flag ? Visibility.Visible : Visibility.Collapsed;
        }

        public object? ConvertBack(object? value, Type? targetType, object? parameter, CultureInfo? culture)
        {
            // This reads as value is Visibility && ((value == Visible) ^ Invert), so a
            // non-Visibility value is always false, and Hidden counts like Collapsed.
            return value is Visibility && (Visibility)value == Visibility.Visible ^ Invert;
        }
    }

    /// <summary>
    /// Alias of <see cref="BooleanToVisibilityConverter"/>.
    /// </summary>
    public class BoolToVisibilityConverter : BooleanToVisibilityConverter
    {
    }
}
