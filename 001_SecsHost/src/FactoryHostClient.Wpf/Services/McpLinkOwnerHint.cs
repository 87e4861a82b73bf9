/*
 * Serialisable owner hint holding the owning side, the yielded connection name and a UTC
 * timestamp, defaulting to Idle and construction time.
 */
using System.Text.Json.Serialization;

namespace FactoryHostClient.Wpf.Services;

public sealed class McpLinkOwnerHint
{
    [JsonPropertyName("owner")]
    public string Owner { get; set; } = McpLinkOwnerValues.Idle;

    [JsonPropertyName("yieldedConnectionName")]
    public string? YieldedConnectionName { get; set; }

    [JsonPropertyName("updatedUtc")]
    public DateTime UpdatedUtc { get; set; } = DateTime.UtcNow;
}
