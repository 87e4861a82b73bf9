/*
 * Reloads a bound list of connected device names from the backend, then keeps the current
 * selection if that name is still listed.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using FactoryHostClient.Wpf.Services;

namespace FactoryHostClient.Wpf.Helpers;

public static class ConnectionListHelper
{
    public static async Task<int> RefreshNamesAsync(
        ObservableCollection<string> target,
        SecsBackendService backend)
    {
        var names = await backend.GetConnectedDeviceNamesAsync();
        // Cleared only after the await returns, so the old list stays shown meanwhile; blank names
        // are dropped and the rest sorted.
        target.Clear();
        foreach (var n in names
                     .Where(n => !string.IsNullOrWhiteSpace(n))
                     .OrderBy(n => n))
        {
            target.Add(n);
        }

        return target.Count;
    }

    public static string ResolveSelection(ObservableCollection<string> connections, string? currentSelection)
    {
        if (!string.IsNullOrWhiteSpace(currentSelection) && connections.Contains(currentSelection))
            return currentSelection;
        // Falls back to the first name, or an empty string when the list is empty.
        return connections.FirstOrDefault() ?? string.Empty;
    }
}
