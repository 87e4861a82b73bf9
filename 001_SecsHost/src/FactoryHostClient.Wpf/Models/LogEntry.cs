/*
 * Holds one log line for display. The settable fields raise change notifications, and the
 * read-only properties derive labels from them: Direction picks the sender and receiver letters,
 * the stream/function text drives the S9F5 flag and the origin-message check, and the timestamp is
 * shown to the millisecond. The derived properties raise no notifications of their own, so they
 * refresh only when a binding reads them again.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace FactoryHostClient.Wpf.Models
{
    /// <summary>
    /// ログエントリモデル
    /// </summary>
    public class LogEntry : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing fields; each setter below stores the value and notifies unconditionally, even
        /// when the new value equals the old one.
        /// </summary>
        private DateTime _timestamp;
        private LogLevel _level;
        private string _message = string.Empty;
        private MessageDirection _direction;
        private string _streamFunction = string.Empty;
        private string _detailedInfo = string.Empty;

        /// <summary>
        /// ログのタイムスタンプ
        /// </summary>
        public DateTime Timestamp
        {
            get => _timestamp;
            set
            {
                _timestamp = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// ログレベル
        /// </summary>
        public LogLevel Level
        {
            get => _level;
            set
            {
                _level = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// ログメッセージ
        /// </summary>
        public string Message
        {
            get => _message;
            set
            {
                _message = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// メッセージ方向（送信/受信）
        /// </summary>
        public MessageDirection Direction
        {
            get => _direction;
            set
            {
                _direction = value;
                // Only "Direction" is announced here; bindings to Sender, Receiver or
                // DirectionLabel are not told to refresh.
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Stream/Function番号（例: "S1F1", "S1F2"）
        /// </summary>
        public string StreamFunction
        {
            get => _streamFunction;
            set
            {
                _streamFunction = value;
                // Changing this does not announce IsOriginMessage, IsUnsupportedExceptionPost or
                // ActivityStreamLabel, though all three read it.
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 詳細情報（メッセージ内容）
        /// </summary>
        public string DetailedInfo
        {
            get => _detailedInfo;
            set
            {
                _detailedInfo = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// フォーマット済みタイムスタンプ（表示用）
        /// </summary>
        public string FormattedTimestamp => Timestamp.ToString("HH:mm:ss.fff");

        /// <summary>
        /// 送信者（H=Host, E=Equipment）
        /// </summary>
        public string Sender => Direction == MessageDirection.Equipment ? "E" : "H";

        /// <summary>
        /// 受信者（H=Host, E=Equipment）
        /// </summary>
        public string Receiver => Direction == MessageDirection.Equipment ? "H" : "E";

        /// <summary>
        /// 方向表示（例: "H→E", "E→H"）
        /// </summary>
        public string DirectionLabel => $"{Sender}→{Receiver}";

        /// <summary>
        /// True for S9F5 (unrecognized function) messages.
        /// </summary>
        public bool IsUnsupportedExceptionPost =>
            string.Equals(StreamFunction, "S9F5", System.StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// User-facing activity log stream label (adds emoji for S9F5 only).
        /// </summary>
        public string ActivityStreamLabel =>
            IsUnsupportedExceptionPost ? "🟠 " + StreamFunction : StreamFunction;

        /// <summary>
        /// True when Function is odd — origin message; used for blue row highlight.
        /// </summary>
        public bool IsOriginMessage
        {
            get
            {
                // Takes the first "F" followed by digits, so "S1F1" gives 1 and "S6F12" gives 12;
                // the match is case-sensitive, so "s1f1" finds nothing.
                var functionMatch = System.Text.RegularExpressions.Regex.Match(StreamFunction, @"F(\d+)");
                // Odd numbers mark an origin message: "S1F1" gives true and "S1F2" false. Text
                // with no match, or digits too large for an int such as "F99999999999", also
                // counts as origin.
                return !functionMatch.Success
                    || !int.TryParse(functionMatch.Groups[1].Value, out var function)
                    || function % 2 == 1;
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            // CallerMemberName fills in the calling property's name, so the setters pass no
            // argument.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
