using System.Text.Json;
using System.Text.Json.Serialization;

namespace FactoryHostClient.Wpf.Helpers;

/// <summary>
/// Reads a body's DataType as the client shows it ("U4", "A", "Bo", "Bi", "L", ...): the back end
/// writes SecsValueType as its number, in the enum's fixed order; a name is kept as it is.
/// Writes the name, which the back end's SecsValueTypeJsonConverter reads.
/// </summary>
public sealed class DataTypeConverter : JsonConverter<string>
{
    /// <summary>
    /// The order must match the back end's SecsValueType numbering, because the index is the
    /// number. For example, 7 reads as "U4" and 15 as "L".
    /// </summary>
    private static readonly string[] Names =
        ["Any", "I1", "I2", "I4", "I8", "U1", "U2", "U4", "U8", "F4", "F8", "A", "W", "Bo", "Bi", "L"];

    public override string Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        if (reader.TokenType == JsonTokenType.Number)
        {
            int number = reader.GetInt32();
            // A number outside the table comes back as its digits, so 16 reads as "16" and not as
            // an error.
            return number >= 0 && number < Names.Length ? Names[number] : number.ToString();
        }

        return reader.GetString() ?? string.Empty;
    }

    public override void Write(Utf8JsonWriter writer, string value, JsonSerializerOptions options) =>
        writer.WriteStringValue(value);
}
