using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace FactoryHostBackEnd.Models
{
    /// <summary>
    /// スクリプトのデータモデル
    /// </summary>
    public class Script
    {
        /// <summary>
        /// スクリプトのID
        /// </summary>
        [Key]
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
        /// スクリプトの作成日時
        /// </summary>
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;

        /// <summary>
        /// スクリプトの最終更新日時
        /// </summary>
        public DateTime? UpdatedAt { get; set; }

        /// <summary>
        /// スクリプトに含まれる項目のリスト
        /// </summary>
        public List<ScriptItem> Items { get; set; } = new List<ScriptItem>();
    }

    /// <summary>
    /// スクリプトの項目のデータモデル
    /// </summary>
    public partial class ScriptItem
    {
        /// <summary>
        /// 項目のID
        /// </summary>
        [Key]
        public int Id { get; set; }

        /// <summary>
        /// 所属するスクリプトのID
        /// </summary>
        [Required]
        public int ScriptId { get; set; }

        /// <summary>
        /// 項目の順序（実行順序）
        /// </summary>
        [Required]
        public int OrderPosition { get; set; }

        /// <summary>
        /// 項目のタイプ
        /// </summary>
        [Required]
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
        /// 所属するスクリプト（ナビゲーションプロパティ）
        /// 外部キー制約により、スクリプト削除時に自動的に削除される
        /// </summary>
        [JsonIgnore]
        public Script Script { get; set; } = null!;

        /// <summary>
        /// 参照先のSECSメッセージ（ナビゲーションプロパティ）
        /// </summary>
        [JsonIgnore]
        public SECSMessage? Message { get; set; }

        /// <summary>
        /// 参照先のSECSテンプレート（ナビゲーションプロパティ）
        /// </summary>
        [JsonIgnore]
        public SECSMessageTemplate? Template { get; set; }

        /// <summary>
        /// 参照先のスクリプト（ナビゲーションプロパティ）
        /// 外部キー制約により、参照先スクリプト削除時に自動的に削除される
        /// </summary>
        [JsonIgnore]
        public Script? ChildScript { get; set; }
    }
}
