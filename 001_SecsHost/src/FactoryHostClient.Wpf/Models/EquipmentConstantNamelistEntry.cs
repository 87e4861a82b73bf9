/*
 * One row of an equipment constant name list, with every descriptive field held as text that
 * defaults to empty.
 */
namespace FactoryHostClient.Wpf.Models;

public sealed class EquipmentConstantNamelistEntry
{
    public int Index { get; set; }
    public string Ecid { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Min { get; set; } = string.Empty;
    public string Max { get; set; } = string.Empty;
    public string Default { get; set; } = string.Empty;
    public string Units { get; set; } = string.Empty;
    public string Types { get; set; } = string.Empty;
    /// <summary>
    /// A new entry starts with status "OK" until something sets it otherwise.
    /// </summary>
    public string Status { get; set; } = "OK";
}
