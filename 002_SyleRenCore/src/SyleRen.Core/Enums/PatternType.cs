/*
 * Kinds of event pattern, numbered from 0 (Sequential) to 4 (Predictive) in declaration order.
 */
namespace SyleRen.Core.Enums
{
    public enum PatternType
    {
        /// <summary>Sequential</summary>
        Sequential,
        /// <summary>Concurrent</summary>
        Concurrent,
        /// <summary>Cyclical</summary>
        Cyclical,
        /// <summary>Causal</summary>
        Causal,
        /// <summary>Predictive</summary>
        Predictive
    }
}
