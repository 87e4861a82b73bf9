using System.Windows;
using System.Windows.Controls;
using FactoryHostClient.Wpf.Helpers;
using FactoryHostClient.Wpf.Models;
using FactoryHostClient.Wpf.Services;

namespace FactoryHostClient.Wpf.Views;

/// <summary>
/// The message templates the back end serves, and the body of the one selected.
/// </summary>
public partial class TemplatesView : UserControl
{
    private readonly SecsBackendService _backend = new();

    public TemplatesView()
    {
        InitializeComponent();
        Loaded += async (_, _) => await LoadTemplatesAsync();
    }

    private async void OnRefreshClicked(object sender, RoutedEventArgs e) => await LoadTemplatesAsync();

    private async Task LoadTemplatesAsync()
    {
        try
        {
            var templates = await _backend.GetTemplatesWithInfoAsync();
            TemplateGrid.ItemsSource = templates
                .OrderBy(t => t.StreamNumber).ThenBy(t => t.FunctionNumber).ThenBy(t => t.Name)
                .ToList();
            StatusText.Text = $"{templates.Count} template(s)";
        }
        catch (Exception ex)
        {
            StatusText.Text = $"Could not load templates: {ex.Message}";
        }
    }

    private async void OnTemplateSelected(object sender, SelectionChangedEventArgs e)
    {
        if (TemplateGrid.SelectedItem is not TemplateInfoDto info)
            return;

        DescriptionText.Text = $"S{info.StreamNumber}F{info.FunctionNumber} — " +
                               MessageDescriptionHelper.GetMessageTypeDescription(info.StreamNumber, info.FunctionNumber);
        try
        {
            var template = await _backend.GetTemplateAsync(info.Name);
            BodyGrid.ItemsSource = template?.Value?.OrderBy(b => b.OrderPosition).ToList();
        }
        catch (Exception ex)
        {
            StatusText.Text = $"Could not load '{info.Name}': {ex.Message}";
        }
    }
}
