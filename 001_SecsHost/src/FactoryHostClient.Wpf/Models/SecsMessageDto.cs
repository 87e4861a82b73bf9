/*
 * List entry for a SECS message with its stream, function and ordered body items, plus a
 * description looked up from the stream and function numbers.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using FactoryHostClient.Wpf.Helpers;

namespace FactoryHostClient.Wpf.Models
{
    /// <summary>
    /// メッセージ一覧用
    /// </summary>
    public class SecsMessageDto
    {
        public int Id { get; set; }
        public string Name { get; set; } = string.Empty;
        public byte StreamNumber { get; set; }
        public byte FunctionNumber { get; set; }
        public bool ExpectsReply { get; set; }
        public List<SecsMessageBodyDto> Value { get; set; } = new();

        /// <summary>
        /// Recomputed on every read; no description is stored.
        /// </summary>
        public string Description => MessageDescriptionHelper.GetMessageTypeDescription(StreamNumber, FunctionNumber);
    }

    /// <summary>
    /// メッセージボディ（Value 配列の 1 要素）
    /// </summary>
    public class SecsMessageBodyDto
    {
        public int OrderPosition { get; set; }
        /// <summary>
        /// DataTypeConverter handles reading and writing this field as JSON.
        /// </summary>
        [JsonConverter(typeof(DataTypeConverter))]
        public string DataType { get; set; } = string.Empty;
        public string Label { get; set; } = string.Empty;
        /// <summary>
        /// Typed as object, so callers must inspect the runtime type before use.
        /// </summary>
        public object? Value { get; set; }
    }
}
