/*
 * Immutable event data carrying a notification text and its log level, both fixed at construction.
 */
using System;

namespace FactoryHostClient.Wpf.Models
{
    /// <summary>
    /// 通知イベントの引数
    /// </summary>
    public class NotificationEventArgs : EventArgs
    {
        /// <summary>
        /// 通知メッセージ
        /// </summary>
        public string Message { get; }
        
        /// <summary>
        /// ログレベル
        /// </summary>
        public LogLevel Level { get; }
        
        /// <summary>
        /// No checks are made; a null message is stored as given.
        /// </summary>
        public NotificationEventArgs(string message, LogLevel level)
        {
            Message = message;
            Level = level;
        }
    }
}
