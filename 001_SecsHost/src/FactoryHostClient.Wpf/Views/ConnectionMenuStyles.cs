using System.Windows.Controls;
using System.Windows.Media;

namespace FactoryHostClient.Wpf.Views;

/// <summary>
/// Dark look for the context menus that list connections and saved messages.
/// </summary>
public static class ConnectionMenuStyles
{
    /// <summary>
    /// New brushes are created on every call. Only the menu's own background, foreground and border
    /// are set.
    /// </summary>
    public static void ApplyDarkMenuStyle(ContextMenu menu)
    {
        menu.Background = new SolidColorBrush(Color.FromRgb(37, 37, 38));
        menu.Foreground = Brushes.White;
        menu.BorderBrush = new SolidColorBrush(Color.FromRgb(63, 63, 70));
    }
}
