namespace SyleRen.Core.Services
{
    public static class AppLogService
    {
        public static event Action<string>? LogMessage;

        public static void WriteLog(string message)
        {
            string timeKey = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
            var fullMessage = $"[{timeKey}] {message}";
            LogMessage?.Invoke(fullMessage);
        }
    }
}
