/*
 * States of a performance alert, numbered from 0 (Active) to 5 (Escalated); reordering the members
 * changes any stored numeric value.
 */
namespace SyleRen.Core.Enums
{
    public enum PerformanceAlertStatus
    {
        /// <summary>Active</summary>
        Active,
        /// <summary>Acknowledged</summary>
        Acknowledged,
        /// <summary>Resolved</summary>
        Resolved,
        /// <summary>Suppressed</summary>
        Suppressed,
        /// <summary>Closed</summary>
        Closed,
        /// <summary>Escalated</summary>
        Escalated
    }
}
