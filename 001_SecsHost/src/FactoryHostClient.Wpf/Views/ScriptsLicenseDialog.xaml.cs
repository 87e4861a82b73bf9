using System.Windows;
using FactoryHostClient.Wpf.Services;
using Microsoft.Win32;

namespace FactoryHostClient.Wpf.Views;

/// <summary>
/// Shows the scripts licence status and installs a .clic licence file.
/// </summary>
public partial class ScriptsLicenseDialog : Window
{
    /// <summary>
    /// This dialog creates its own backend service rather than taking one from the caller.
    /// </summary>
    private readonly SecsBackendService _backend = new();

    public ScriptsLicenseDialog()
    {
        InitializeComponent();
        // The returned status becomes the DataContext. If loading fails, the DataContext stays
        // unset.
        Loaded += async (_, _) =>
        {
            try
            {
                DataContext = await _backend.GetScriptsLicenseStatusAsync();
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Could not read the license status:\n{ex.Message}", "Scripts License",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        };
    }

    private async void OnInstallClick(object sender, RoutedEventArgs e)
    {
        var dialog = new OpenFileDialog
        {
            Filter = "License files (*.clic)|*.clic|All files (*.*)|*.*",
            Title = "Install Scripts License"
        };
        // Closing the file picker without choosing a file leaves the status unchanged.
        if (dialog.ShowDialog(this) != true)
            return;

        try
        {
            // The status returned by the install replaces the DataContext. If the install fails,
            // the previous status stays shown.
            DataContext = await _backend.InstallScriptsLicenseAsync(dialog.FileName);
        }
        catch (Exception ex)
        {
            MessageBox.Show($"Could not install the license:\n{ex.Message}", "Scripts License",
                MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
