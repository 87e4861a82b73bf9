using System.Text.Json;

namespace FactoryHostClient.Wpf.Models
{
    /// <summary>
    /// Script item execution status for WPF visualization.
    /// </summary>
    public enum ScriptItemExecutionState
    {
        /// <summary>
        /// Same members and order as the backend ScriptItemExecutionState; change both together.
        /// </summary>
        Pending,
        Running,
        Completed,
        Failed
    }

    /// <summary>
    /// Script item types for WPF.
    /// </summary>
    public enum ScriptItemType
    {
        Message,
        Script,
        Delay
    }
}
