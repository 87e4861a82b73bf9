/*
 * Client-side shapes of templates, which SecsBackendService fills through a JSON round trip from
 * the back end's template, so a property gets a value only when its name matches there.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using FactoryHostClient.Wpf.Helpers;

namespace FactoryHostClient.Wpf.Models
{
    /// <summary>
    /// メッセージテンプレート（SECSMessageTemplate のクライアント側の形）
    /// </summary>
    public class SecsTemplateDto
    {
        public string Name { get; set; } = string.Empty;
        public byte StreamNumber { get; set; }
        public byte FunctionNumber { get; set; }
        public List<SecsTemplateBodyDto> Value { get; set; } = new();
    }

    /// <summary>
    /// テンプレートボディ（Value 配列の 1 要素）
    /// </summary>
    public class SecsTemplateBodyDto
    {
        public int OrderPosition { get; set; }
        /// <summary>
        /// The back end may write DataType as an enum number, which DataTypeConverter turns into a
        /// name such as "U4"; a number outside the name table comes through as its digits.
        /// </summary>
        [JsonConverter(typeof(DataTypeConverter))]
        public string DataType { get; set; } = string.Empty;
        public string Label { get; set; } = string.Empty;
        public int? ParentId { get; set; }
        public List<SecsTemplateBodyDto>? List { get; set; }
    }

    /// <summary>
    /// テンプレート一覧用（名前と Stream/Function）
    /// </summary>
    public class TemplateInfoDto
    {
        public string Name { get; set; } = string.Empty;
        public byte StreamNumber { get; set; }
        public byte FunctionNumber { get; set; }
    }
}
