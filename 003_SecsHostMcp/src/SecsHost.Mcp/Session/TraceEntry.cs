/*
 * Immutable record of one traced message: sequence number, timestamps, direction, SxFy label, SML
 * text, system bytes and raw payload.
 */
namespace SecsHost.Mcp.Session;

public sealed record TraceEntry
{
    public long Seq { get; init; }
    public DateTime UtcTimestamp { get; init; }
    public string RawTimestamp { get; init; } = string.Empty;
    /// <summary>
    /// Unset text fields default to "?" or empty, never null.
    /// </summary>
    public string Direction { get; init; } = "?";
    public string SxFy { get; init; } = "?";
    public string Sml { get; init; } = string.Empty;
    public int? SystemBytes { get; init; }
    public string RawPayload { get; init; } = string.Empty;
}
