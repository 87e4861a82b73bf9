using System.Globalization;

namespace FactoryHostClient.Wpf.Helpers;

/// <summary>
/// Report IDs (RPTIDs) observed from equipment and common defaults for S2F34/S2F36 — not SEMI enums.
/// </summary>
public sealed class SecsReportIdCatalog
{
    /// <summary>
    /// SortedSet keeps choices ascending and ignores duplicates. The seed 1–5 is always offered.
    /// </summary>
    private readonly SortedSet<uint> _ids = new() { 1, 2, 3, 4, 5 };

    /// <summary>
    /// Builds a new list on every read.
    /// </summary>
    public IReadOnlyList<string> Choices =>
        _ids.Select(id => id.ToString(CultureInfo.InvariantCulture)).ToList();

    public string Default => "1";

    public void Remember(uint rptid) => _ids.Add(rptid);

    public void RememberFromRaw(string? raw)
    {
        foreach (var id in SecsReportMessageBuilder.ParseU4List(raw))
        {
            _ids.Add(id);
        }
    }
}
