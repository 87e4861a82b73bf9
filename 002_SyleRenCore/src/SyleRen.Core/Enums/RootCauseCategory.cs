/*
 * Root cause categories, numbered from 0 (Design) to 7 (Unknown) in declaration order. Unknown
 * sits last, so it is not the default value; default(RootCauseCategory) is Design.
 */
namespace SyleRen.Core.Enums
{
    public enum RootCauseCategory
    {
        /// <summary>Design</summary>
        Design,
        /// <summary>Manufacturing</summary>
        Manufacturing,
        /// <summary>Installation</summary>
        Installation,
        /// <summary>Operation</summary>
        Operation,
        /// <summary>Maintenance</summary>
        Maintenance,
        /// <summary>Environmental</summary>
        Environmental,
        /// <summary>Human</summary>
        Human,
        /// <summary>Unknown</summary>
        Unknown
    }
}
