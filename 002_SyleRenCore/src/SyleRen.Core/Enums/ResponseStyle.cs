namespace SyleRen.Core.Enums
{
    /// <summary>
    /// Response style variants
    /// </summary>
    public enum ResponseStyle
    {
        /// <summary>A</summary>
        A,
        /// <summary>B</summary>
        B,
        /// <summary>C</summary>
        C
    }
}
