using System.Windows.Controls;
using FactoryHostClient.Wpf.ViewModels;

namespace FactoryHostClient.Wpf.Views;

/// <summary>
/// Scripts: list, edit, run step by step, import/export and the scripts licence.
/// </summary>
public partial class ScriptsView : UserControl
{
    public ScriptsView()
    {
        InitializeComponent();
        var vm = new ScriptsViewModel();
        DataContext = vm;
        Loaded += async (_, _) => await vm.LoadScriptsAsync();
    }
}
