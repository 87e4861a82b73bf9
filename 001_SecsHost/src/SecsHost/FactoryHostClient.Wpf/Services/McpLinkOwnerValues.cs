namespace FactoryHostClient.Wpf.Services
{
    /// <summary>
    /// F11 HSMS Link interlock: SecsHost owns the active data link, or MCP (MINI) owns the terminal link.
    /// </summary>
    public static class McpLinkOwnerValues
    {
        public const string SecsHost = "SecsHost";
        public const string Mcp = "Mcp";
        public const string Idle = "Idle";
    }
}
