/*
 * Two-valued tag marking a report as an event or an alarm.
 */
namespace SecsHost.Mcp.Session;

public enum EventAlarmKind
{
    Event,
    Alarm
}
