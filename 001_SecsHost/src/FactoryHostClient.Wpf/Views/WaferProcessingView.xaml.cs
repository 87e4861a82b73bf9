using System.Windows.Controls;
using FactoryHostClient.Wpf.ViewModels;

namespace FactoryHostClient.Wpf.Views;

/// <summary>
/// E127-style wafer flow: init, process job, wafer transfers and PJEnd on one connection.
/// </summary>
public partial class WaferProcessingView : UserControl
{
    public WaferProcessingView()
    {
        InitializeComponent();
        var vm = new WaferProcessingViewModel();
        DataContext = vm;
        vm.LogScrollRequested += (_, _) =>
        {
            if (ActivityLogList.Items.Count > 0)
                ActivityLogList.ScrollIntoView(ActivityLogList.Items[^1]);
        };
    }
}
