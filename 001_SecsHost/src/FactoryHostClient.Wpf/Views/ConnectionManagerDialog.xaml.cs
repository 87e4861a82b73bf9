using System.Windows;
using System.Windows.Controls;
using FactoryHostClient.Wpf.Models;
using FactoryHostClient.Wpf.Services;

namespace FactoryHostClient.Wpf.Views;

/// <summary>
/// Adds, edits and deletes the HSMS connection records.
/// </summary>
public partial class ConnectionManagerDialog : Window
{
    /// <summary>
    /// Uses its own backend instance, separate from the view models.
    /// </summary>
    private readonly SecsBackendService _backend = new();

    public ConnectionManagerDialog()
    {
        InitializeComponent();
        // LoadAsync catches its own errors, so nothing escapes this async handler.
        Loaded += async (_, _) => await LoadAsync();
    }

    /// <summary>Raised after a record was saved or deleted.</summary>
    public event EventHandler? ConnectionsChanged;

    private DeviceStatusDto? Selected => ConnectionsGrid.SelectedItem as DeviceStatusDto;

    private async Task LoadAsync()
    {
        try
        {
            ConnectionsGrid.ItemsSource = await _backend.GetDevicesAsync();
        }
        catch (Exception ex)
        {
            MessageBox.Show($"Could not load connections:\n{ex.Message}", "Connections",
                MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private void OnConnectionSelected(object sender, SelectionChangedEventArgs e)
    {
        // A selection that changes to null, after New or a reload, leaves the edit boxes
        // unchanged.
        if (Selected is not { } record)
            return;

        NameBox.Text = record.Name;
        IpBox.Text = record.IPAddress ?? string.Empty;
        PortBox.Text = record.Port?.ToString() ?? string.Empty;
        DeviceIdBox.Text = record.DeviceId?.ToString() ?? string.Empty;
    }

    private void OnNewClick(object sender, RoutedEventArgs e)
    {
        // With no selection, Save passes a null original name and the record is saved as new. Only
        // the name is cleared; IP, port and device ID remain as a starting point.
        ConnectionsGrid.SelectedItem = null;
        NameBox.Text = string.Empty;
        NameBox.Focus();
    }

    private async void OnSaveClick(object sender, RoutedEventArgs e)
    {
        // Port and device ID only have to parse as int; no range is checked here.
        if (string.IsNullOrWhiteSpace(NameBox.Text) || string.IsNullOrWhiteSpace(IpBox.Text) ||
            !int.TryParse(PortBox.Text, out var port) || !int.TryParse(DeviceIdBox.Text, out var deviceId))
        {
            MessageBox.Show("Enter a name, an IP address, a port and a device ID (numbers).", "Connections",
                MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }

        try
        {
            // Selected?.Name names the record being edited; null means create.
            await _backend.SaveConnectionAsync(new ConnectDeviceRequest
            {
                ConnectionName = NameBox.Text.Trim(),
                IPAddress = IpBox.Text.Trim(),
                Port = port,
                DeviceId = deviceId
            }, Selected?.Name);
            // The reload replaces ItemsSource, which clears the grid selection before listeners
            // are notified.
            await LoadAsync();
            ConnectionsChanged?.Invoke(this, EventArgs.Empty);
        }
        catch (Exception ex)
        {
            MessageBox.Show($"Could not save the connection:\n{ex.Message}", "Connections",
                MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private async void OnDeleteClick(object sender, RoutedEventArgs e)
    {
        if (Selected is not { } record ||
            MessageBox.Show($"Delete the connection '{record.Name}'?", "Connections",
                MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
            return;

        try
        {
            await _backend.DeleteConnectionAsync(record.Name);
            await LoadAsync();
            ConnectionsChanged?.Invoke(this, EventArgs.Empty);
        }
        catch (Exception ex)
        {
            MessageBox.Show($"Could not delete the connection:\n{ex.Message}", "Connections",
                MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
