/*
 * Kinds of prediction, numbered from 0 (Failure) to 5 (Safety) in declaration order; reordering
 * the members changes any stored numeric value.
 */
namespace SyleRen.Core.Enums
{
    public enum PredictionType
    {
        /// <summary>Failure</summary>
        Failure,
        /// <summary>Degradation</summary>
        Degradation,
        /// <summary>Maintenance</summary>
        Maintenance,
        /// <summary>Performance</summary>
        Performance,
        /// <summary>Quality</summary>
        Quality,
        /// <summary>Safety</summary>
        Safety
    }
}
