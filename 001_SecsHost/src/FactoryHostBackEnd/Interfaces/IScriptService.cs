using FactoryHostBackEnd.Models;

namespace FactoryHostBackEnd.Interfaces
{
    /// <summary>
    /// スクリプト管理のビジネスロジックを定義するインターフェース
    /// </summary>
    public partial interface IScriptService
    {
    }

    /// <summary>
    /// スクリプト作成用のDTOクラス
    /// </summary>
    public class CreateScriptItemDto
    {
        /// <summary>
        /// Which of MessageId, TemplateName, ChildScriptId or DelayMs applies depends on Type, as
        /// on ScriptItem. The others can stay null.
        /// </summary>
        public int OrderPosition { get; set; }
        public ScriptItemType Type { get; set; }
        public int? MessageId { get; set; }
        public string? TemplateName { get; set; }
        public int? ChildScriptId { get; set; }
        public int? DelayMs { get; set; }
    }

    /// <summary>
    /// スクリプト更新用のDTOクラス
    /// </summary>
    public class UpdateScriptItemDto
    {
        /// <summary>
        /// Unlike CreateScriptItemDto, OrderPosition and Type are nullable here, so a request can
        /// leave them out. In the create DTO an omitted OrderPosition binds to 0.
        /// </summary>
        public int? OrderPosition { get; set; }
        public ScriptItemType? Type { get; set; }
        public int? MessageId { get; set; }
        public string? TemplateName { get; set; }
        public int? ChildScriptId { get; set; }
        public int? DelayMs { get; set; }
    }

    /// <summary>
    /// スクリプト実行結果の詳細情報
    /// </summary>
    public class ScriptExecutionSummary
    {
        /// <summary>
        /// スクリプトID
        /// </summary>
        public int ScriptId { get; set; }

        /// <summary>
        /// スクリプト名
        /// </summary>
        public string ScriptName { get; set; } = string.Empty;

        /// <summary>
        /// 実行開始時刻
        /// </summary>
        public DateTime StartTime { get; set; }

        /// <summary>
        /// 実行終了時刻（実行中はnull）
        /// </summary>
        public DateTime? EndTime { get; set; }

        /// <summary>
        /// 実行状態
        /// </summary>
        public ScriptExecutionStatus Status { get; set; }

        /// <summary>
        /// 実行結果メッセージ
        /// </summary>
        public string? ErrorMessage { get; set; }

        /// <summary>
        /// 実行された項目数
        /// </summary>
        public int TotalItems { get; set; }

        /// <summary>
        /// 成功した項目数
        /// </summary>
        public int CompletedItems { get; set; }

        /// <summary>
        /// 実行時間
        /// </summary>
        public TimeSpan? TotalDuration { get; set; }

        /// <summary>
        /// 個別項目の実行結果
        /// </summary>
        public List<ScriptItemExecutionResult> ItemResults { get; set; } = new List<ScriptItemExecutionResult>();
    }

    /// <summary>
    /// スクリプト項目の実行結果
    /// </summary>
    public class ScriptItemExecutionResult
    {
        /// <summary>
        /// スクリプト項目ID
        /// </summary>
        public int ItemId { get; set; }

        /// <summary>
        /// 実行順序
        /// </summary>
        public int OrderPosition { get; set; }

        /// <summary>
        /// 項目タイプ
        /// </summary>
        public ScriptItemType Type { get; set; }

        /// <summary>
        /// 実行開始時刻
        /// </summary>
        public DateTime StartTime { get; set; }

        /// <summary>
        /// 実行終了時刻
        /// </summary>
        public DateTime? EndTime { get; set; }

        /// <summary>
        /// 実行状態
        /// </summary>
        public ScriptItemExecutionStatus Status { get; set; }

        /// <summary>
        /// 実行結果メッセージ
        /// </summary>
        public string? Result { get; set; }

        /// <summary>
        /// エラーメッセージ
        /// </summary>
        public string? ErrorMessage { get; set; }

        /// <summary>
        /// 実行時間
        /// </summary>
        public TimeSpan? Duration { get; set; }

        /// <summary>
        /// SECSメッセージの場合の返信検証状態
        /// </summary>
        public ReplyValidationStatus? ReplyStatus { get; set; }
    }

    /// <summary>
    /// スクリプト依存関係情報
    /// </summary>
    public class ScriptDependencyInfo
    {
        /// <summary>
        /// 対象スクリプトID
        /// </summary>
        public int ScriptId { get; set; }

        /// <summary>
        /// 対象スクリプト名
        /// </summary>
        public string ScriptName { get; set; } = string.Empty;

        /// <summary>
        /// このスクリプトを参照しているスクリプト一覧
        /// </summary>
        public List<ScriptReference> ReferencedByScripts { get; set; } = new List<ScriptReference>();

        /// <summary>
        /// このスクリプトが参照しているスクリプト一覧
        /// </summary>
        public List<ScriptReference> ReferencesScripts { get; set; } = new List<ScriptReference>();

        /// <summary>
        /// このスクリプトが参照しているメッセージ一覧
        /// </summary>
        public List<MessageReference> ReferencesMessages { get; set; } = new List<MessageReference>();

        /// <summary>
        /// 循環参照が検出されたかどうか
        /// </summary>
        public bool HasCircularReferences { get; set; }
    }

    /// <summary>
    /// スクリプト参照情報
    /// </summary>
    public class ScriptReference
    {
        /// <summary>
        /// スクリプトID
        /// </summary>
        public int ScriptId { get; set; }

        /// <summary>
        /// スクリプト名
        /// </summary>
        public string ScriptName { get; set; } = string.Empty;

        /// <summary>
        /// 参照回数（同じスクリプトを複数回参照している場合）
        /// </summary>
        public int ReferenceCount { get; set; }
    }

    /// <summary>
    /// メッセージ参照情報
    /// </summary>
    public class MessageReference
    {
        /// <summary>
        /// メッセージID
        /// </summary>
        public int MessageId { get; set; }

        /// <summary>
        /// メッセージ名
        /// </summary>
        public string MessageName { get; set; } = string.Empty;

        /// <summary>
        /// 参照回数（同じメッセージを複数回参照している場合）
        /// </summary>
        public int ReferenceCount { get; set; }
    }

    /// <summary>
    /// SECSメッセージ送信結果
    /// </summary>
    public class SecsMessageResult
    {
        /// <summary>
        /// Response, ErrorMessage and SentContent are non-nullable strings with no initializer, so
        /// they stay null until a caller assigns them. Readers should not assume a non-null value.
        /// </summary>
        public bool Success { get; set; }
        public string Response { get; set; }
        public string ErrorMessage { get; set; }
        /// <summary>
        /// Nullable, so a result can exist without any measured response time.
        /// </summary>
        public TimeSpan? ResponseTime { get; set; }
        public string SentContent { get; set; }
        
        // ✅ Recipe受信用の新規プロパティ
        public int? TransactionId { get; set; }
        /// <summary>
        /// Holds the library's raw reply message so callers can read its items directly. It stays
        /// null unless assigned.
        /// </summary>
        public GarnoNex.Secs.SecsMessage ReplyMessage { get; set; }
        public string TimedOutTimer { get; set; }
    }
}
