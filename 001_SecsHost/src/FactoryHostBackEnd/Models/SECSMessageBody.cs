/*
 * One node of a stored message body tree: DataType selects which typed value field is meaningful,
 * and list nodes hold child nodes.
 */
using GarnoNex.Secs.Values;

namespace FactoryHostBackEnd.Models
{
    public class SECSMessageBody
    {
        public int Id { get; set; }
        public string Label { get; set; } = string.Empty;
        public int? ParentId { get; set; }
        public int? SECSMessageId { get; set; }
        public int OrderPosition { get; set; }
        public SecsValueType DataType { get; set; }
        public int? IntValue { get; set; }
        public long? Int64Value { get; set; }
        public ulong? UInt64Value { get; set; }
        public double? DoubleValue { get; set; }
        public byte[]? BinaryValue { get; set; }
        public string? StringValue { get; set; }
        /// <summary>
        /// Children of a list node, each itself a SECSMessageBody, so the tree can nest.
        /// </summary>
        public List<SECSMessageBody>? ListValue { get; set; }

    }
}
