using GarnoNex.Secs;

namespace FactoryHostBackEnd.Interfaces
{
    /// <summary>
    /// Represents the status of a message reply validation
    /// </summary>
    public enum ReplyValidationStatus
    {
        Success,
        Timeout,
        S9Error,
        Invalid,
        NoReplyExpected
    }

    /// <summary>
    /// Script execution status enumeration
    /// </summary>
    public enum ScriptExecutionStatus
    {
        NotStarted,
        Running,
        Completed,
        Failed,
        Cancelled,
        Paused
    }

    /// <summary>
    /// Script item execution status enumeration
    /// </summary>
    public enum ScriptItemExecutionStatus
    {
        /// <summary>
        /// Unlike ScriptItemExecutionState below, this has Skipped, which has no matching state
        /// there.
        /// </summary>
        NotStarted,
        Running,
        Completed,
        Failed,
        Skipped
    }
}

namespace FactoryHostBackEnd.Models
{
    /// <summary>
    /// Same members as the WPF ScriptItemExecutionState; keep the two in step when adding a value.
    /// </summary>
    public enum ScriptItemExecutionState
    {
        Pending,
        Running,
        Completed,
        Failed
    }
}
