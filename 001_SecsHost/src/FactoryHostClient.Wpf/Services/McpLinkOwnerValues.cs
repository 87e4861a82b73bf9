namespace FactoryHostClient.Wpf.Services
{
    /// <summary>
    /// HSMS link interlock: SecsHost owns the active data link, or MCP (MINI) owns the terminal link.
    /// </summary>
    public static class McpLinkOwnerValues
    {
        /// <summary>
        /// Stored as-is in the hint file; a saved value that no longer matches one of these shows
        /// as Idle.
        /// </summary>
        public const string SecsHost = "SecsHost";
        public const string Mcp = "Mcp";
        public const string Idle = "Idle";
    }
}
