using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace FactoryHostClient.Wpf.Converters
{
    /// <summary>
    /// bool 값을 Visibility로 변환하는 컨버터
    /// true = Visible, false = Collapsed
    /// Parameter에 "Invert" 지정 시 반대로 동작
    /// </summary>
    public class BoolToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null or non-bool input counts as false, so it shows Collapsed, or Visible when
            // inverted.
            bool boolValue = value is bool b && b;
            bool invert = parameter is string str &&
                          str.Equals("Invert", StringComparison.OrdinalIgnoreCase);

            if (invert)
                boolValue = !boolValue;

            return boolValue ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Ignores the Invert parameter: only Visible maps to true, while Hidden and Collapsed map
        /// to false.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Visibility -> bool 역변환 필요 시 사용
            return value is Visibility v && v == Visibility.Visible;
        }
    }
}
