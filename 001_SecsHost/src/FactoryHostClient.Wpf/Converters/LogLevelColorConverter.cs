/*
 * Maps a LogLevel bound from the view to a solid brush that colours the log text, falling back to
 * white.
 */
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using FactoryHostClient.Wpf.Models;

namespace FactoryHostClient.Wpf.Converters;

public class LogLevelColorConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // A new brush is created on every call. Levels without a case, and any value that is not a
        // LogLevel, get white.
        if (value is LogLevel logLevel)
        {
            return logLevel switch
            {
                LogLevel.Success => new SolidColorBrush(Colors.Green),
                LogLevel.Warning => new SolidColorBrush(Colors.Orange),
                LogLevel.Error => new SolidColorBrush(Colors.Red),
                LogLevel.Debug => new SolidColorBrush(Colors.Gray),
                _ => new SolidColorBrush(Colors.White)
            };
        }

        return new SolidColorBrush(Colors.White);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
