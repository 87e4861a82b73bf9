/*
 * Tracks one conversation: a new GUID string as its ID, message history, participating agents and
 * free-form context data. StartTime and LastActivityTime are each set to the UTC time at
 * construction, and IsActive starts true.
 */
using SyleRen.Core.Models.Inference;

namespace SyleRen.Core.Models.MetaController;

public class ConversationContext
{
    public string ConversationId { get; set; } = Guid.NewGuid().ToString();
    public string UserId { get; set; } = string.Empty;
    public string? EquipmentId { get; set; }
    public List<ConversationMessage> MessageHistory { get; set; } = new();
    public List<string> ParticipatingAgents { get; set; } = new();
    public Dictionary<string, object> ContextData { get; set; } = new();
    public DateTime StartTime { get; set; } = DateTime.UtcNow;
    public DateTime LastActivityTime { get; set; } = DateTime.UtcNow;
    public bool IsActive { get; set; } = true;
}
