/*
 * Turns a direction string bound from the view into one arrow glyph for display. Several spellings
 * of two-way traffic all collapse to the same double arrow.
 */
using System.Globalization;
using System.Windows.Data;

namespace FactoryHostClient.Wpf.Converters;

public class DirectionIconConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Any value that is not a string, including null, gets "?", and so does an unknown
        // spelling.
        if (value is string direction)
        {
            return direction switch
            {
                "H→E" => "→",
                "E→H" => "←",
                "Bidirectional" => "↔",
                "Both" => "↔",
                "H<->E" => "↔",
                "↔" => "↔",
                _ => "?"
            };
        }

        return "?";
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
