using System;

namespace FactoryHostClient.Wpf.Models
{
    /// <summary>
    /// One bubble of the terminal (S10) chat log.
    /// </summary>
    public class TerminalChatMessage
    {
        public TerminalChatSide Side { get; set; }
        public string Text { get; set; } = string.Empty;
        /// <summary>
        /// Stays DateTime.MinValue unless whoever creates the bubble sets it.
        /// </summary>
        public DateTime Timestamp { get; set; }
    }
}
