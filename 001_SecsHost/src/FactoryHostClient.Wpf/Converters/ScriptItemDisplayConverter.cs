/*
 * Combines four bound values into one display string for a script item. It picks the first
 * non-blank name and appends the script content in parentheses.
 */
using System.Globalization;
using System.Windows.Data;

namespace FactoryHostClient.Wpf.Converters;

/// <summary>
/// 스크립트 항목 표시를 위한 컨버터
/// </summary>
public class ScriptItemDisplayConverter : IMultiValueConverter
{
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        try
        {
            // The values array is read by position as label, parameter name, original name and
            // script content. Fewer than four bindings, or a null array, yields an empty string.
            if (values == null || values.Length < 4)
                return "";

            // 우선순위: Label > ParameterName > 원본이름
            var label = values[0]?.ToString() ?? "";
            var parameterName = values[1]?.ToString() ?? "";
            var originalName = values[2]?.ToString() ?? "";
            var scriptContent = values[3]?.ToString() ?? "";

            // 표시할 기본 텍스트 결정 (우선순위 순)
            string displayText = null;

            if (!string.IsNullOrWhiteSpace(label))
                displayText = label;
            else if (!string.IsNullOrWhiteSpace(parameterName))
                displayText = parameterName;
            else if (!string.IsNullOrWhiteSpace(originalName))
                displayText = originalName;

            // When all three names are blank the item shows nothing, even if script content
            // exists. Example: label "", parameter name "Temp" and content "x+1" give "Temp
            // (x+1)".
            if (string.IsNullOrEmpty(displayText))
                return ""; // 스크립트 내용을 표시하지 않음

            // 스크립트 내용이 있으면 괄호로 표시
            if (!string.IsNullOrWhiteSpace(scriptContent))
            {
                return $"{displayText} ({scriptContent})";
            }

            return displayText;
        }
        catch (Exception)
        {
            // An exception thrown while reading the bound values is swallowed and shown as empty
            // text instead of breaking the binding.
            return "";
        }
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
