using System.ComponentModel.DataAnnotations;

namespace FactoryHostBackEnd.Models
{
    /// <summary>
    /// スクリプト一覧表示用のDTOクラス
    /// </summary>
    public class ScriptDto
    {
        /// <summary>
        /// スクリプトのID
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// スクリプトの名前
        /// </summary>
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// スクリプトの説明
        /// </summary>
        public string? Description { get; set; }

        /// <summary>
        /// スクリプトの作成日時
        /// </summary>
        public DateTime CreatedAt { get; set; }

        /// <summary>
        /// スクリプトの最終更新日時
        /// </summary>
        public DateTime? UpdatedAt { get; set; }

        /// <summary>
        /// スクリプトに含まれる項目のリスト
        /// </summary>
        public List<ScriptItemDto> Items { get; set; } = new List<ScriptItemDto>();
    }

    /// <summary>
    /// スクリプト項目の表示用DTOクラス
    /// </summary>
    public partial class ScriptItemDto
    {
        /// <summary>
        /// 項目のID
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// 項目の順序（実行順序）
        /// </summary>
        public int OrderPosition { get; set; }

        /// <summary>
        /// 項目のタイプ
        /// </summary>
        public ScriptItemType Type { get; set; }

        /// <summary>
        /// SECSメッセージの場合のメッセージID
        /// </summary>
        public int? MessageId { get; set; }

        /// <summary>
        /// SECSテンプレートの場合のテンプレート名
        /// </summary>
        public string? TemplateName { get; set; }

        /// <summary>
        /// スクリプトの場合の参照先スクリプトID
        /// </summary>
        public int? ChildScriptId { get; set; }

        /// <summary>
        /// デレイの場合の待機時間（ミリ秒）
        /// </summary>
        public int? DelayMs { get; set; }

        /// <summary>
        /// SECSメッセージの表示名（名称 + ストリーム/ファンクション）
        /// </summary>
        public string? MessageName { get; set; }

        /// <summary>
        /// テンプレートの表示名
        /// </summary>
        public string? TemplateDisplayName { get; set; }

        /// <summary>
        /// 参照先スクリプトの表示名
        /// </summary>
        public string? ChildScriptName { get; set; }

        /// <summary>
        /// ストリーム/ファンクション情報をスペース区切りで表示する文字列
        /// </summary>
        public string? StreamFunction { get; set; }

        /// <summary>
        /// 項目の実行状態
        /// </summary>
        public ScriptItemExecutionState ExecutionState { get; set; } = ScriptItemExecutionState.Pending;
    }

    /// <summary>
    /// スクリプト作成用のDTOクラス
    /// </summary>
    public class CreateScriptDto
    {
        /// <summary>
        /// スクリプトの名前
        /// </summary>
        [Required]
        [MaxLength(100)]
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// スクリプトの説明
        /// </summary>
        [MaxLength(500)]
        public string? Description { get; set; }
    }

    /// <summary>
    /// スクリプト更新用のDTOクラス
    /// </summary>
    public class UpdateScriptDto
    {
        /// <summary>
        /// スクリプトのID
        /// </summary>
        [Required]
        public int Id { get; set; }

        /// <summary>
        /// スクリプトの名前
        /// </summary>
        [Required]
        [MaxLength(100)]
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// スクリプトの説明
        /// </summary>
        [MaxLength(500)]
        public string? Description { get; set; }

        /// <summary>
        /// スクリプトに含まれる項目のリスト
        /// </summary>
        public List<ScriptItemDto> Items { get; set; } = new List<ScriptItemDto>();
    }
}
