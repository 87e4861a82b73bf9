/*
 * Picks one of two settable brushes for a message row, returning the user brush when the bound
 * value is true and the other brush otherwise.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace SyleRen.Controls.Converters;

/// <summary>
/// Converter to pick a message background brush: user messages when true, others otherwise.
/// </summary>
public class MessageBackgroundConverter : IValueConverter
{
    /// <summary>
    /// The defaults are dark grays, 56 and 37 on every channel, so user rows appear slightly
    /// lighter than the others.
    /// </summary>
    public Brush UserBrush { get; set; } = new SolidColorBrush(Color.FromRgb(56, 56, 56));
    public Brush OtherBrush { get; set; } = new SolidColorBrush(Color.FromRgb(37, 37, 37));

    public object? Convert(object? value, Type? targetType, object? parameter, CultureInfo? culture)
    {
        // Null or any non-bool value counts as false and gets OtherBrush.
        bool isUser = value is bool && (bool)value;
        return isUser ? UserBrush : OtherBrush;
    }

    public object? ConvertBack(object? value, Type? targetType, object? parameter, CultureInfo? culture)
    {
        // The converter is one-way; Binding.DoNothing leaves the source unchanged.
        return Binding.DoNothing;
    }
}
