using System.ComponentModel;

namespace FactoryHostClient.Wpf.ViewModels;

/// <summary>
/// One row of the message workspace's template list.
/// </summary>
public class MessageTemplateSample : INotifyPropertyChanged
{
    private bool _hasSavedMessages;

    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string StreamFunction { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public string Direction { get; set; } = string.Empty;

    /// <summary>
    /// Only this property raises PropertyChanged, and only on an actual change. The others never
    /// notify, so a bound view keeps the values it first read.
    /// </summary>
    public bool HasSavedMessages
    {
        get => _hasSavedMessages;
        set
        {
            if (_hasSavedMessages == value) return;
            _hasSavedMessages = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(HasSavedMessages)));
        }
    }

    public event PropertyChangedEventHandler? PropertyChanged;
}
