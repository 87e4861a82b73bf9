/*
 * Converts SECS message body DTOs, whose Value may be a JsonElement, a CLR value or a collection,
 * into SECSMessageBody models, and converts models back into DTO-friendly values.
 * MapToSECSMessageBody first checks the runtime type of Value and only then uses DataType to
 * choose a field: ListValue, BinaryValue, StringValue or one set through SecsScalarValueHelper.
 * List bodies recurse, so nested DTOs become nested bodies. MapBodyValue reverses this by reading
 * whichever field is filled, and Mapping.BodyToDto relies on it. Any Binary body leaves
 * MapToSECSMessageBody with at least one byte.
 */
using FactoryHostBackEnd.Models;
using GarnoNex.Secs.Values;
using System.Text.Json;

namespace FactoryHostBackEnd.Helpers
{
    public static class CustomMapper
    {
        /// <summary>
        /// Recursive: list items go back through this method, so depth follows the input's nesting.
        /// Branch order matters. A boxed int with DataType F4 takes the int branch, not the I1..F8
        /// branch further down. Input that matches no branch, or fails to parse, leaves the value
        /// fields unset, except for Binary.
        /// </summary>
        public static SECSMessageBody MapToSECSMessageBody(SECSMessageBodyDto messagebodyDto)
        {
            var body = new SECSMessageBody
            {
                Label = messagebodyDto.Label,
                DataType = messagebodyDto.DataType,
                OrderPosition = messagebodyDto.OrderPosition
            };

            // Values deserialized into an object property arrive as JsonElement, so this branch
            // chooses a field from the JSON kind together with DataType.
            if (messagebodyDto.Value is JsonElement element)
            {
                if (messagebodyDto.DataType == SecsValueType.List && element.ValueKind == JsonValueKind.Array)
                {
                    // The raw array text is read as nested DTOs with case-insensitive property
                    // names. A JSON null inside yields a list that stays empty, not null.
                    var items = System.Text.Json.JsonSerializer.Deserialize<List<SECSMessageBodyDto>>(element.GetRawText(), new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
                    body.ListValue = new List<SECSMessageBody>();
                    if (items != null) foreach (var item in items) body.ListValue.Add(MapToSECSMessageBody(item));
                }
                else if (element.ValueKind == JsonValueKind.String)
                {
                    var str = element.GetString();
                    // For Binary, the string is parsed as one decimal byte, a 0x hex byte or
                    // Base64. Every other type stores the text unchanged.
                    if (messagebodyDto.DataType == SecsValueType.Binary)
                        body.BinaryValue = ParseBinaryStringValue(str);
                    else
                        body.StringValue = str;
                }
                else if (element.ValueKind == JsonValueKind.Number)
                {
                    if (messagebodyDto.DataType == SecsValueType.Binary)
                    {
                        // A JSON number under Binary becomes a single byte, e.g. 12 gives {12}.
                        body.BinaryValue = new byte[] { element.GetByte() };
                    }
                    else if (messagebodyDto.DataType >= SecsValueType.I1 && messagebodyDto.DataType <= SecsValueType.F8)
                    {
                        // The helper's success flag and out value are discarded. On failure the
                        // body keeps its fields unset.
                        if (!SecsScalarValueHelper.TryApplyScalarFromJson(body, messagebodyDto.DataType, element, out _))
                        {
                            // leave null on invalid input
                        }
                    }
                    else
                        body.IntValue = element.GetInt32();
                }
                else if (element.ValueKind == JsonValueKind.True || element.ValueKind == JsonValueKind.False)
                {
                    // JSON booleans are stored as 1 or 0 in IntValue whatever the DataType.
                    body.IntValue = element.GetBoolean() ? 1 : 0;
                }
                else if (element.ValueKind == JsonValueKind.Array && messagebodyDto.DataType == SecsValueType.Binary)
                {
                    // A JSON array is first read directly as byte[]. An empty or null result
                    // becomes {0}.
                    try
                    {
                        var arrBytes = System.Text.Json.JsonSerializer.Deserialize<byte[]>(element.GetRawText());
                        body.BinaryValue = NormalizeBinaryValue(arrBytes);
                    }
                    catch (Exception)
                    {
                        // If the byte[] read throws, the array is read as ints and each is masked
                        // to its low byte, e.g. [1, 256, 258] gives {1, 0, 2}. An empty array
                        // leaves BinaryValue null here, and the final check then sets {0}.
                        try
                        {
                            var intArr = System.Text.Json.JsonSerializer.Deserialize<int[]>(element.GetRawText());
                            if (intArr is not null && intArr.Length > 0)
                                body.BinaryValue = intArr.Select(i => (byte)(i & 0xFF)).ToArray();
                        }
                        catch (Exception) { }
                    }
                }
            }
            else if (messagebodyDto.Value is byte[] bytes)
            {
                body.BinaryValue = bytes;
            }
            else if (messagebodyDto.Value is string stringValue)
            {
                body.StringValue = stringValue;
            }
            else if (messagebodyDto.Value is int intVal)
            {
                // Only the low byte is kept, e.g. 300 & 0xFF gives {44}.
                if (messagebodyDto.DataType == SecsValueType.Binary)
                {
                    body.BinaryValue = new byte[] { (byte)(intVal & 0xFF) };
                }
                else
                {
                    // Non-binary ints are converted by the helper for the declared type. The
                    // outcome is ignored.
                    SecsScalarValueHelper.TryApplyScalarFromObject(body, messagebodyDto.DataType, intVal, out _);
                }
            }
            else if (messagebodyDto.Value is long longValue)
            {
                SecsScalarValueHelper.TryApplyScalarFromObject(body, messagebodyDto.DataType, longValue, out _);
            }
            else if (messagebodyDto.Value is ulong ulValue)
            {
                SecsScalarValueHelper.TryApplyScalarFromObject(body, messagebodyDto.DataType, ulValue, out _);
            }
            else if (messagebodyDto.Value is double dValue)
            {
                SecsScalarValueHelper.TryApplyScalarFromObject(body, messagebodyDto.DataType, dValue, out _);
            }
            else if (messagebodyDto.Value is float fValue)
            {
                SecsScalarValueHelper.TryApplyScalarFromObject(body, messagebodyDto.DataType, fValue, out _);
            }
            else if (messagebodyDto.Value is decimal decimalValue)
            {
                SecsScalarValueHelper.TryApplyScalarFromObject(body, messagebodyDto.DataType, decimalValue, out _);
            }
            else if (messagebodyDto.Value is bool boolVal)
            {
                body.IntValue = boolVal ? 1 : 0;
            }
            else if (messagebodyDto.Value != null && messagebodyDto.DataType == SecsValueType.List)
            {
                // A string is also IEnumerable, so it is excluded and handled in the else branch
                // below, which parses the text as JSON.
                if (messagebodyDto.Value is System.Collections.IEnumerable enumerable && !(messagebodyDto.Value is string))
                {
                    body.ListValue = new List<SECSMessageBody>();
                    foreach (var item in enumerable)
                    {
                        // Items that are already DTOs recurse directly. Anything else is
                        // serialized and read back as a DTO, and an item that fails either step is
                        // skipped without error.
                        if (item is SECSMessageBodyDto dto)
                        {
                            body.ListValue.Add(MapToSECSMessageBody(dto));
                            continue;
                        }

                        try
                        {
                            var itemJson = System.Text.Json.JsonSerializer.Serialize(item);
                            var itemBody = System.Text.Json.JsonSerializer.Deserialize<SECSMessageBodyDto>(itemJson, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
                            if (itemBody != null)
                                body.ListValue.Add(MapToSECSMessageBody(itemBody));
                        }
                        catch { }
                    }
                }
                else
                {
                    // The value's text is parsed as a JSON DTO array. Invalid text gives an empty
                    // ListValue rather than null.
                    try
                    {
                        var s = messagebodyDto.Value.ToString();
                        var items = System.Text.Json.JsonSerializer.Deserialize<List<SECSMessageBodyDto>>(s, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
                        body.ListValue = new List<SECSMessageBody>();
                        if (items is not null)
                        {
                            foreach (var item in items) body.ListValue.Add(MapToSECSMessageBody(item));
                        }
                    }
                    catch { body.ListValue = new List<SECSMessageBody>(); }
                }
            }
            else if (messagebodyDto.DataType == SecsValueType.Binary)
            {
                if (messagebodyDto.Value is int singleByte)
                {
                    body.BinaryValue = new byte[] { (byte)(singleByte & 0xFF) };
                }
                else if (messagebodyDto.Value is byte[] byteArray)
                {
                    body.BinaryValue = byteArray;
                }
                else if (messagebodyDto.Value is System.Collections.IEnumerable enumerable && !(messagebodyDto.Value is string))
                {
                    // Every element must convert to a byte. One failure, e.g. 256 or a non-numeric
                    // element, discards the whole array.
                    try
                    {
                        var list = enumerable.Cast<object>().Select(o => Convert.ToByte(o)).ToArray();
                        if (list.Length > 0)
                            body.BinaryValue = list;
                    }
                    catch (Exception) { }
                }
                else if (messagebodyDto.Value != null && int.TryParse(messagebodyDto.Value.ToString(), out var parsedOne))
                {
                    // Text such as "5" becomes {5}. Larger values are masked to their low byte.
                    body.BinaryValue = new byte[] { (byte)(parsedOne & 0xFF) };
                }
            }
            else if (messagebodyDto.DataType >= SecsValueType.I1 && messagebodyDto.DataType <= SecsValueType.F8)
            {
                // The I1..F8 range check relies on the enum declaring all numeric types between I1
                // and F8.
                if (messagebodyDto.Value != null && !SecsScalarValueHelper.TryApplyScalarFromObject(body, messagebodyDto.DataType, messagebodyDto.Value, out _))
                {
                    // leave null on invalid input
                }
            }
            else if (messagebodyDto.DataType >= SecsValueType.Ascii && messagebodyDto.DataType < SecsValueType.Binary && messagebodyDto.Value != null)
            {
                // The text types are those declared from Ascii up to, but not including, Binary.
                // They store the value's ToString().
                body.StringValue = messagebodyDto.Value.ToString();
            }

            // Guarantees Binary bodies carry at least one byte, e.g. a null Value with DataType
            // Binary yields {0}.
            if (messagebodyDto.DataType == SecsValueType.Binary && (body.BinaryValue == null || body.BinaryValue.Length == 0))
                body.BinaryValue = new byte[] { 0 };
            return body;
        }

        /// <summary>
        /// Tries the formats in order: a decimal byte ("255" gives {255}), a 0x-prefixed hex byte
        /// ("0x1F" gives {31}), then Base64 ("AQID" gives {1,2,3}). Blank text, or text that fits
        /// none of these such as "300", yields {0}.
        /// </summary>
        private static byte[] ParseBinaryStringValue(string? str)
        {
            if (string.IsNullOrWhiteSpace(str))
                return new byte[] { 0 };

            if (byte.TryParse(str, out var decimalByte))
                return new[] { decimalByte };

            var trimmed = str.Trim();
            if (trimmed.StartsWith("0x", StringComparison.OrdinalIgnoreCase) &&
                byte.TryParse(trimmed[2..], System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out var hexByte))
                return new[] { hexByte };

            try
            {
                var decoded = Convert.FromBase64String(str);
                return decoded.Length > 0 ? decoded : new byte[] { 0 };
            }
            catch (FormatException)
            {
                return new byte[] { 0 };
            }
        }

        /// <summary>
        /// Replaces null or empty arrays with {0}, which matches the final Binary default above.
        /// </summary>
        private static byte[] NormalizeBinaryValue(byte[]? bytes)
        {
            if (bytes is null || bytes.Length <= 0)
                return new byte[] { 0 };
            return bytes;
        }

        /// <summary>
        /// Reverse of MapToSECSMessageBody. Fields are checked in a fixed order (list, binary,
        /// string, numeric), and the first one filled wins.
        /// </summary>
        public static object? MapBodyValue(SECSMessageBody body)
        {
            // For lists we use ListValue to display a DTO array
            if (body.DataType == SecsValueType.List && body.ListValue != null)
                return body.ListValue.Select(b => new SECSMessageBodyDto
                {
                    Label = b.Label,
                    OrderPosition = b.OrderPosition,
                    DataType = b.DataType,
                    Value = MapBodyValue(b)
                }).ToList();
            // A one-byte array is returned as a bare byte, e.g. {7} becomes 7, while longer arrays
            // are returned whole.
            if (body.BinaryValue != null && body.BinaryValue.Length > 0)
                return body.BinaryValue.Length == 1 ? body.BinaryValue[0] : body.BinaryValue;
            if (body.StringValue != null) return body.StringValue;
            // Numeric types are read only through the scalar helper. Other types fall back to
            // IntValue, then DoubleValue, so a boolean stored as 1 returns 1.
            if (body.DataType >= SecsValueType.I1 && body.DataType <= SecsValueType.F8)
            {
                var scalar = SecsScalarValueHelper.MapScalarToDto(body);
                if (scalar != null)
                    return scalar;
            }
            else
            {
                if (body.IntValue.HasValue) return body.IntValue.Value;
                if (body.DoubleValue.HasValue) return body.DoubleValue.Value;
            }
            return null;
        }

        /// <summary>Parses DataType names from request DTOs such as "I4", "ASCII", "List".</summary>
        private static SecsValueType ParseSecsValueType(string? dataType)
        {
            // A null name becomes "" and falls through to Enum.TryParse, which fails, so the
            // result is ValueAny. Names outside the alias table are matched case-insensitively
            // against the enum, and anything unmatched is also ValueAny.
            var dt = dataType?.ToUpperInvariant() ?? "";
            return dt switch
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
                "ASCII" or "A" => SecsValueType.Ascii,
                "UNICODE" or "W" => SecsValueType.Unicode,
                "BO" or "BOOLEAN" => SecsValueType.Boolean,
                "BI" or "BINARY" => SecsValueType.Binary,
                "LIST" or "L" => SecsValueType.List,
                _ => Enum.TryParse<SecsValueType>(dataType, ignoreCase: true, out var parsed) ? parsed : SecsValueType.ValueAny
            };
        }
    }
}
