/*
 * Broadcasts log lines: WriteLog prefixes a local-time timestamp with milliseconds and raises
 * LogMessage. If nothing is subscribed, the line goes nowhere.
 */
namespace SyleRen.Core.Services
{
    public static class AppLogService
    {
        public static event Action<string>? LogMessage;

        public static void WriteLog(string message)
        {
            string timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
            LogMessage?.Invoke($"[{timestamp}] {message}");
        }
    }
}
