/*
 * JSON shapes for SECS messages: body entries carry an untyped Value, and a converter accepts
 * DataType either as a type name or as a number but always writes it as a number.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using GarnoNex.Secs.Values;

namespace FactoryHostBackEnd.Models
{
    // ✅ ValueAnyに対応したDTO
    public class SECSMessageDto
    {
        public int Id { get; set; }
        public string Name { get; set; } = string.Empty;
        public byte StreamNumber { get; set; }
        public byte FunctionNumber { get; set; }
        public bool ExpectsReply { get; set; }
        public List<SECSMessageBodyDto>? Value { get; set; }

    }
    public class SECSMessageBodyDto
    {
        public string Label { get; set; } = string.Empty;
        public int OrderPosition { get; set; }

        [JsonConverter(typeof(SecsValueTypeJsonConverter))]
        public SecsValueType DataType { get; set; }

        /// <summary>
        /// Typed as object, so System.Text.Json deserializes it as a JsonElement, not a typed
        /// value.
        /// </summary>
        public object? Value { get; set; }  // ✅ ValueAnyに対応

    }
    public class SecsValueTypeJsonConverter : JsonConverter<SecsValueType>
    {
        public override SecsValueType Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            if (reader.TokenType == JsonTokenType.String)
            {
                var stringValue = reader.GetString() ?? "ValueAny";
                return ParseSecsValueType(stringValue);
            }
            else if (reader.TokenType == JsonTokenType.Number)
            {
                // A number is cast directly, so an integer outside the defined members still
                // becomes an enum value.
                return (SecsValueType)reader.GetInt32();
            }

            // A null or true/false token yields ValueAny.
            return SecsValueType.ValueAny;
        }

        public override void Write(Utf8JsonWriter writer, SecsValueType value, JsonSerializerOptions options)
        {
            // Writes the underlying integer, so a type read as "I4" is written back as a number.
            writer.WriteNumberValue((int)value);
        }

        private static SecsValueType ParseSecsValueType(string dataType)
        {
            // Matching ignores case, e.g. "a" becomes "A" and maps to ValueAsciiString; other
            // names fall through to Enum.TryParse, which also accepts numeric strings, and
            // anything still unmatched becomes ValueAny.
            return dataType?.ToUpperInvariant() switch
            {
                "VALUEANY" or "ANY" => SecsValueType.ValueAny,
                "I1" => SecsValueType.I1,
                "I2" => SecsValueType.I2,
                "I4" => SecsValueType.I4,
                "I8" => SecsValueType.I8,
                "U1" => SecsValueType.U1,
                "U2" => SecsValueType.U2,
                "U4" => SecsValueType.U4,
                "U8" => SecsValueType.U8,
                "F4" => SecsValueType.F4,
                "F8" => SecsValueType.F8,
                "ASCII" or "A" => SecsValueType.ValueAsciiString,
                "UNICODE" or "W" => SecsValueType.ValueUnicodeString,
                "BO" or "BOOLEAN" => SecsValueType.ValueBoolean,
                "BI" or "BINARY" => SecsValueType.ValueBinary,
                "LIST" or "L" => SecsValueType.ValueList,
                _ => Enum.TryParse<SecsValueType>(dataType, true, out var result) ? result : SecsValueType.ValueAny
            };
        }
    }

}
