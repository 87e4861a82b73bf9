/*
 * Maps a template name to its stream group label for WPF binding; only that direction is
 * supported.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Data;

namespace FactoryHostClient.Wpf.Converters;

/// <summary>
/// Groups templates by stream: "S1F13" -> "Stream 1".
/// </summary>
public class StreamFunctionGroupConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var match = Regex.Match(value as string ?? string.Empty, @"^S(\d+)", RegexOptions.IgnoreCase);
        // The match is anchored at the start and ignores case, so "s6F11" gives "Stream 6", while
        // null, a non-string or "X1" gives "Other".
        return match.Success ? $"Stream {match.Groups[1].Value}" : "Other";
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
