/*
 * Carries a help request for one alarm and its surroundings. AlarmCode and ToolId default to empty
 * strings rather than null, while every other field is nullable and may be absent, so consumers
 * must check those before use.
 */
namespace SyleRen.Core.RequestResponse.Model;

/// <summary>
/// Contextual help request with equipment state and recent alarms
/// </summary>
public class AlarmHelpRequest
{
    public string AlarmCode { get; set; } = "";
    public string ToolId { get; set; } = "";
    public string? EquipmentType { get; set; }
    public string? ProcessRecipe { get; set; }
    public string? Description { get; set; }
    public string? Priority { get; set; }
    public Dictionary<string, object>? EquipmentState { get; set; }
    public List<string>? RecentAlarms { get; set; }
    public DateTime? AlarmTimestamp { get; set; }
    public string? ProcessStep { get; set; }
    public string? WaferLotInfo { get; set; }
    public string? OperatorInfo { get; set; }
}
