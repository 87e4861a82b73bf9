using System.Windows;

namespace FactoryHostClient.Wpf.Views;

/// <summary>
/// Asks for the name of a message to save.
/// </summary>
public partial class InputDialog : Window
{
    public InputDialog(string defaultName)
    {
        InitializeComponent();
        // MessageName keeps the default unless OK is clicked.
        MessageName = defaultName;
        NameBox.Text = defaultName;
        Loaded += (_, _) =>
        {
            NameBox.Focus();
            NameBox.SelectAll();
        };
    }

    public string MessageName { get; private set; }

    private void OnOkClick(object sender, RoutedEventArgs e)
    {
        MessageName = NameBox.Text.Trim();
        // Setting DialogResult closes the window and makes ShowDialog return true. The stored name
        // may be empty.
        DialogResult = true;
    }
}
