namespace FactoryHostClient.Wpf.Models;

/// <summary>One SECS item parsed from a response body by ResponseViewerWindow.</summary>
public sealed class ParsedItem
{
    public bool IsNestedList { get; set; }
    public string DataType { get; set; } = string.Empty;
    public string Value { get; set; } = string.Empty;
    /// <summary>
    /// Starts empty rather than null, so code that walks the children needs no null check.
    /// </summary>
    public List<ParsedItem> NestedItems { get; set; } = new();
}

/// <summary>One row of ResponseViewerWindow's structured grid.</summary>
public sealed class EquipmentConstantView
{
    /// <summary>
    /// Every column except Index is a display string.
    /// </summary>
    public int Index { get; set; }
    public string ECID { get; set; } = string.Empty;
    public string Value { get; set; } = string.Empty;
    public string DataType { get; set; } = string.Empty;
    public string Status { get; set; } = string.Empty;
}
