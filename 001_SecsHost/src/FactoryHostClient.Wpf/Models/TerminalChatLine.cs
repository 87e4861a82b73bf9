namespace FactoryHostClient.Wpf.Models
{
    /// <summary>
    /// Which bubble side to render in the terminal chat log.
    /// </summary>
    public enum TerminalChatSide
    {
        /// <summary>Messages the host sends to the equipment (left).</summary>
        Host,
        /// <summary>Messages received from the equipment (right).</summary>
        Equipment,
        /// <summary>Log entries and other system messages (center).</summary>
        System
    }
}
