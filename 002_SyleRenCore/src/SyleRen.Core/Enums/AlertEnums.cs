/*
 * Severity levels and lifecycle states for alerts; members take values from 0 in declaration
 * order.
 */
namespace SyleRen.Core.Enums
{
    public enum AlertSeverity
    {
        Info,
        Low,
        Medium,
        High,
        Critical,
        Emergency
    }
    
    public enum AlertStatus
    {
        Active,
        Acknowledged,
        InProgress,
        Resolved,
        Cleared,
        Escalated
    }
}
