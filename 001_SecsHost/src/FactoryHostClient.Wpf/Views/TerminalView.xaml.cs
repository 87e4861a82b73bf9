using System.Windows.Controls;
using System.Windows.Threading;
using FactoryHostClient.Wpf.ViewModels;

namespace FactoryHostClient.Wpf.Views;

/// <summary>
/// Terminal services (S10): host text out as S10F3, equipment text in from S10F1.
/// </summary>
public partial class TerminalView : UserControl
{
    public TerminalView()
    {
        InitializeComponent();
        var vm = new TerminalViewModel();
        DataContext = vm;
        vm.ChatScrollRequested += (_, _) =>
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => ChatScrollViewer.ScrollToEnd()));
        Loaded += (_, _) => vm.RefreshLogDisplay();
    }
}
