/*
 * Urgency levels run from Low (0) to Emergency (4), so numeric comparison follows urgency.
 */
namespace SyleRen.Core.Enums
{
    public enum UrgencyLevel
    {
        /// <summary>Low</summary>
        Low,
        /// <summary>Medium</summary>
        Medium,
        /// <summary>High</summary>
        High,
        /// <summary>Critical</summary>
        Critical,
        /// <summary>Emergency</summary>
        Emergency
    }
}
