using System.Text.Json;

namespace FactoryHostClient.Wpf.Models
{
    /// <summary>
    /// Direction of SECS message
    /// </summary>
    public enum MessageDirection
    {
        Host,      // Messages sent by the host
        Equipment  // Messages received from equipment
    }

    /// <summary>
    /// Log entry level
    /// </summary>
    public enum LogLevel
    {
        /// <summary>
        /// This is the client's own LogLevel, not Microsoft.Extensions.Logging's, and includes
        /// Success.
        /// </summary>
        Info,
        Success,
        Warning,
        Error,
        Debug
    }
}
