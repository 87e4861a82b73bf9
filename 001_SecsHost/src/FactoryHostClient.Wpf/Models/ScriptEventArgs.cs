/*
 * Immutable payloads for script run notifications, each tagged with the script id so listeners can
 * match them to a script. They are plain classes rather than EventArgs subclasses; SignalRService
 * builds them from bus arguments and passes them to its Action events.
 */
namespace FactoryHostClient.Wpf.Models
{
    /// <summary>Raised when a script run has started.</summary>
    public sealed class ScriptStartedEventArgs
    {
        public ScriptStartedEventArgs(int scriptId, string scriptName)
        {
            ScriptId = scriptId;
            ScriptName = scriptName;
        }

        public int ScriptId { get; }
        public string ScriptName { get; }
    }

    /// <summary>Raised when single-step mode pauses before an item.</summary>
    public sealed class ScriptWaitingForUserEventArgs
    {
        public ScriptWaitingForUserEventArgs(int scriptId, int orderPosition)
        {
            ScriptId = scriptId;
            OrderPosition = orderPosition;
        }

        public int ScriptId { get; }

        /// <summary>
        /// Position of the item the run is paused before, not its id.
        /// </summary>
        public int OrderPosition { get; }
    }

    /// <summary>Raised when a script run finishes.</summary>
    public sealed class ScriptCompletedEventArgs
    {
        public ScriptCompletedEventArgs(int scriptId, bool success, string? errorMessage)
        {
            ScriptId = scriptId;
            Success = success;
            // Null when no error text was supplied.
            ErrorMessage = errorMessage;
        }

        public int ScriptId { get; }
        public bool Success { get; }
        public string? ErrorMessage { get; }
    }

    /// <summary>Raised when a script run is stopped.</summary>
    public sealed class ScriptStoppedEventArgs
    {
        public ScriptStoppedEventArgs(int scriptId)
        {
            ScriptId = scriptId;
        }

        public int ScriptId { get; }
    }

    /// <summary>Per-step lifecycle updates while a script is running.</summary>
    public sealed class ScriptItemStateEventArgs
    {
        /// <summary>
        /// One type serves both item-started and item-completed updates; SignalRService passes
        /// Success as true for every started update.
        /// </summary>
        public ScriptItemStateEventArgs(
            int scriptId,
            int itemId,
            int orderPosition,
            bool success,
            string? errorMessage)
        {
            ScriptId = scriptId;
            ItemId = itemId;
            OrderPosition = orderPosition;
            Success = success;
            ErrorMessage = errorMessage;
        }

        public int ScriptId { get; }
        public int ItemId { get; }
        public int OrderPosition { get; }
        /// <summary>
        /// For completed items this is true unless the bus sent an explicit false.
        /// </summary>
        public bool Success { get; }
        public string? ErrorMessage { get; }
    }
}
