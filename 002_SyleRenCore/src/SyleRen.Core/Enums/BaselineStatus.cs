namespace SyleRen.Core.Enums
{
    /// <summary>
    /// Status of a baseline
    /// </summary>
    public enum BaselineStatus
    {
        /// <summary>Active</summary>
        Active,
        /// <summary>Establishing</summary>
        Establishing,
        /// <summary>NeedsRefresh</summary>
        NeedsRefresh,
        /// <summary>Expired</summary>
        Expired,
        /// <summary>Deprecated</summary>
        Deprecated,
        /// <summary>Invalid</summary>
        Invalid
    }
}
