/*
 * Maps a service status string to one of four settable brushes, comparing the text without regard
 * to case.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace SyleRen.Controls.Converters;

/// <summary>
/// Converter to convert a Service Status to a corresponding brush.
/// </summary>
public class ServiceStatusToColorConverter : IValueConverter
{
    public Brush OkBrush { get; set; } = Brushes.LimeGreen;
    public Brush WarningBrush { get; set; } = Brushes.Gold;
    public Brush ErrorBrush { get; set; } = Brushes.OrangeRed;
    public Brush UnknownBrush { get; set; } = Brushes.Gray;

    public object? Convert(object? value, Type? targetType, object? parameter, CultureInfo? culture)
    {
        var status = value as string;
        // Null, and any value that is not a string (such as a boxed enum), makes the "as" cast
        // yield null, so the result is UnknownBrush.
        if (status is null)
        {
            return UnknownBrush;
        }
        // Lowercasing lets "Online" and "ONLINE" both reach OkBrush; any unlisted text falls to
        // UnknownBrush.
        return status.ToLowerInvariant() switch
        {
            "ok" or "online" => OkBrush,
            "warning" => WarningBrush,
            "error" or "offline" => ErrorBrush,
            _ => UnknownBrush
        };
    }

    public object? ConvertBack(object? value, Type? targetType, object? parameter, CultureInfo? culture)
    {
        // The converter is one-way, so the binding source is never written back.
        return Binding.DoNothing;
    }
}
