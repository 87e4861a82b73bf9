/*
 * Code-behind for a WPF user control; its constructor only loads the control's XAML-defined
 * layout.
 */
using System.Windows.Controls;

namespace FactoryHostClient.Wpf.Views
{
    public partial class RunLogsView : UserControl
    {
        public RunLogsView()
        {
            InitializeComponent();
        }
    }
}
