/*
 * Kinds of signal anomaly, numbered from 0 in declaration order, with Unknown last as 5.
 */
namespace SyleRen.Core.Enums
{
    public enum AnomalyType
    {
        /// <summary>Spike</summary>
        Spike,
        /// <summary>Drift</summary>
        Drift,
        /// <summary>Noise</summary>
        Noise,
        /// <summary>Flatline</summary>
        Flatline,
        /// <summary>Oscillation</summary>
        Oscillation,
        /// <summary>Unknown</summary>
        Unknown
    }
}
