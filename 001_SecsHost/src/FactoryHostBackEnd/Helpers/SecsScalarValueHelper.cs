/*
 * Converts scalar values between loose input and a message body that holds each value in one of
 * four nullable fields: IntValue, Int64Value, UInt64Value or DoubleValue. The TryApply methods
 * parse CLR objects or JSON, check the range for the declared SECS type and pick the field by type
 * and size. MapScalarToDto and ConvertBodyScalarToSecsValue read that same choice of field back.
 * The range constants below are shared by these paths and by the string checks in
 * ValidateParameterValue and ParseParameterValue.
 */
using System.Globalization;
using System.Text.Json;
using FactoryHostBackEnd.Models;
using GarnoNex.Secs.Values;

namespace FactoryHostBackEnd.Helpers;

public static class SecsScalarValueHelper
{
    /// <summary>
    /// The limits are widened to long and ulong so that each check compares an already-parsed
    /// 64-bit value against them.
    /// </summary>
    public const long I1Min = sbyte.MinValue;
    public const long I1Max = sbyte.MaxValue;
    public const long I2Min = short.MinValue;
    public const long I2Max = short.MaxValue;
    public const long I4Min = int.MinValue;
    public const long I4Max = int.MaxValue;
    public const long I8Min = long.MinValue;
    public const long I8Max = long.MaxValue;
    public const ulong U1Max = byte.MaxValue;
    public const ulong U2Max = ushort.MaxValue;
    public const ulong U4Max = uint.MaxValue;
    public const ulong U8Max = ulong.MaxValue;

    /// <summary>
    /// Applies a CLR scalar value (including EQ slider doubles) to a template body.
    /// </summary>
    public static bool TryApplyScalarFromObject(
        SECSMessageBody body,
        SecsValueType dataType,
        object rawValue,
        out string error)
    {
        // A null input succeeds without touching the body.
        error = null;
        if (rawValue == null)
        {
            return true;
        }

        if (rawValue is JsonElement json)
        {
            return TryApplyScalarFromJson(body, dataType, json, out error);
        }

        // Integers go through their text so that every source shares one parse and range path.
        // Types not listed, such as A or L, succeed without a write.
        switch (dataType)
        {
            case SecsValueType.F4:
            case SecsValueType.F8:
                return TryApplyFloating(body, dataType, rawValue, out error);
            case SecsValueType.U1:
            case SecsValueType.U2:
            case SecsValueType.U4:
            case SecsValueType.U8:
                return TryApplyUnsigned(body, dataType, rawValue.ToString() ?? string.Empty, out error);
            case SecsValueType.I1:
            case SecsValueType.I2:
            case SecsValueType.I4:
            case SecsValueType.I8:
                return TryApplySigned(body, dataType, rawValue.ToString() ?? string.Empty, out error);
            case SecsValueType.Bo:
                return TryApplyBoolean(body, rawValue, out error);
            default:
                return true;
        }
    }

    public static bool TryApplyScalarFromJson(
        SECSMessageBody body,
        SecsValueType dataType,
        JsonElement json,
        out string error)
    {
        error = null;
        // JSON null and undefined succeed without touching the body, like a CLR null.
        if (json.ValueKind == JsonValueKind.Null || json.ValueKind == JsonValueKind.Undefined)
        {
            return true;
        }

        if (dataType is SecsValueType.F4 or SecsValueType.F8)
        {
            // Floating types need a JSON number. A quoted numeric string is rejected here, unlike
            // on the integer paths.
            if (json.ValueKind != JsonValueKind.Number)
            {
                error = $"Expected a numeric value for {dataType}, got {json.ValueKind}.";
                return false;
            }

            body.DoubleValue = json.GetDouble();
            return true;
        }

        if (dataType is SecsValueType.U1 or SecsValueType.U2 or SecsValueType.U4 or SecsValueType.U8)
        {
            // The raw text of 5 is "5", and of "5" is the quoted form, which Trim turns into 5, so
            // both are accepted. A fractional JSON value such as 5.0 fails the integer parse.
            return TryApplyUnsigned(body, dataType, json.GetRawText().Trim('"'), out error);
        }

        if (dataType is SecsValueType.I1 or SecsValueType.I2 or SecsValueType.I4 or SecsValueType.I8)
        {
            return TryApplySigned(body, dataType, json.GetRawText().Trim('"'), out error);
        }

        // The "or" here combines patterns on ValueKind, so the test reads as "Bo and (true or
        // false)".
        if (dataType == SecsValueType.Bo && json.ValueKind is JsonValueKind.True or JsonValueKind.False)
        {
            body.IntValue = json.GetBoolean() ? 1 : 0;
            return true;
        }

        // Any remaining non-number succeeds unchanged. A number is parsed into IntValue with the
        // I4 range whatever the declared type. So Bo with JSON 1 stores 1, while a JSON string
        // "true" for Bo is left unchanged.
        return json.ValueKind != JsonValueKind.Number
               || TryApplySigned(body, SecsValueType.I4, json.GetRawText(), out error);
    }

    /// <summary>
    /// Returns the CLR value that represents the body scalar (for EQ UI binding and schema fill).
    /// </summary>
    public static object MapScalarToDto(SECSMessageBody body)
    {
        // Returns whichever field the apply methods filled. U8 and I8 prefer their 64-bit fields
        // and fall back to IntValue, widened. U4 uses UInt64Value only when it was set, which
        // happens for values above int.MaxValue. The last arm returns the first non-null of
        // IntValue, Int64Value and UInt64Value.
        return body.DataType switch
        {
            SecsValueType.F4 or SecsValueType.F8 => body.DoubleValue,
            SecsValueType.U8 => body.UInt64Value ?? (body.IntValue.HasValue ? (ulong)body.IntValue.Value : null),
            SecsValueType.U4 => body.UInt64Value.HasValue ? body.UInt64Value.Value : body.IntValue,
            SecsValueType.I8 => body.Int64Value ?? (body.IntValue.HasValue ? (long)body.IntValue.Value : null),
            SecsValueType.I1 or SecsValueType.I2 or SecsValueType.I4 or SecsValueType.U1 or SecsValueType.U2 or SecsValueType.Bo
                => body.IntValue,
            _ => (object)body.IntValue ?? (object)body.Int64Value ?? body.UInt64Value
        };
    }

    public static SecsValue ConvertBodyScalarToSecsValue(SECSMessageBody body)
    {
        // The label appears only in error messages, with "value" used when the body has no label.
        var label = string.IsNullOrWhiteSpace(body.Label) ? "value" : body.Label;
        // Each Require helper throws for a missing or out-of-range value, so the narrowing casts
        // can't truncate; for example, U1 with IntValue 300 throws with "(0..255)". Bo needs
        // IntValue to be exactly 0 or 1. Types not listed throw InvalidOperationException.
        return body.DataType switch
        {
            SecsValueType.U1 => new U1Value((byte)RequireUnsignedInRange(body, label, U1Max)),
            SecsValueType.U2 => new U2Value((ushort)RequireUnsignedInRange(body, label, U2Max)),
            SecsValueType.U4 => new U4Value((uint)RequireUnsignedInRange(body, label, U4Max)),
            SecsValueType.U8 => new U8Value(RequireUnsignedInRange(body, label, U8Max)),
            SecsValueType.I1 => new I1Value((sbyte)RequireSignedInRange(body, label, I1Min, I1Max)),
            SecsValueType.I2 => new I2Value((short)RequireSignedInRange(body, label, I2Min, I2Max)),
            SecsValueType.I4 => new I4Value((int)RequireSignedInRange(body, label, I4Min, I4Max)),
            SecsValueType.I8 => new I8Value(RequireSignedInRange(body, label, I8Min, I8Max)),
            SecsValueType.F4 => new F4Value((float)RequireDouble(body, label)),
            SecsValueType.F8 => new F8Value(RequireDouble(body, label)),
            SecsValueType.Bo => new BoValue(RequireIntInRange(body, label, 0, 1) != 0),
            _ => throw new InvalidOperationException(
                $"Unsupported scalar data type {body.DataType} for '{label}'.")
        };
    }

    /// <summary>
    /// Returns an error message, or null when the value is valid. The type name is compared after
    /// uppercasing. F4 and F8 only need to parse as a double. Other types, such as Bo, A or L, are
    /// not checked.
    /// </summary>
    public static string ValidateParameterValue(string value, string dataType, bool isRequired)
    {
        if (isRequired && string.IsNullOrWhiteSpace(value))
        {
            return "This field is required";
        }

        if (string.IsNullOrWhiteSpace(value))
        {
            return null;
        }

        return dataType.ToUpperInvariant() switch
        {
            "U1" => ValidateUnsigned(value, U1Max, dataType),
            "U2" => ValidateUnsigned(value, U2Max, dataType),
            "U4" => ValidateUnsigned(value, U4Max, dataType),
            "U8" => ValidateUnsigned(value, U8Max, dataType),
            "I1" => ValidateSigned(value, I1Min, I1Max, dataType),
            "I2" => ValidateSigned(value, I2Min, I2Max, dataType),
            "I4" => ValidateSigned(value, I4Min, I4Max, dataType),
            "I8" => ValidateSigned(value, I8Min, I8Max, dataType),
            "F4" or "F8" => double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out _)
                ? null
                : $"Value must be a valid number for type {dataType}",
            _ => null
        };
    }

    public static object ParseParameterValue(string value, string dataType)
    {
        // The text "<empty list>" counts as empty. The comparison with "L" here is case-sensitive,
        // so "l" gives null rather than an empty list.
        if (string.IsNullOrWhiteSpace(value) || value == "<empty list>")
        {
            return dataType == "L" ? new List<object>() : null;
        }

        switch (dataType.ToUpperInvariant())
        {
            // Returns the full ulong or long without checking the declared width, so "300" as U1
            // gives 300. Unparsable text throws FormatException with the parse message.
            case "U1" or "U2" or "U4" or "U8":
                return TryParseUnsigned(value, out var uint64Value, out var unsignedError)
                    ? uint64Value
                    : throw new FormatException(unsignedError);
            case "I1" or "I2" or "I4" or "I8":
                return TryParseSigned(value, out var int64Value, out var signedError)
                    ? int64Value
                    : throw new FormatException(signedError);
            case "F4" or "F8":
                return double.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture);
            case "BO":
                // bool.Parse accepts "true" or "False" in any case, but "1" throws
                // FormatException.
                return bool.Parse(value);
            case "A" or "W":
                return value;
            case "L":
                // For L, any non-empty text is ignored and an empty list is returned.
                return new List<object>();
            default:
                return value;
        }
    }

    private static bool TryApplyFloating(SECSMessageBody body, SecsValueType dataType, object rawValue, out string error)
    {
        error = null;
        // Only exact double, float and decimal boxes are taken directly. A boxed int such as 3
        // goes through its text and becomes 3.0.
        if (rawValue is double doubleValue)
        {
            body.DoubleValue = doubleValue;
            return true;
        }

        if (rawValue is float floatValue)
        {
            body.DoubleValue = floatValue;
            return true;
        }

        if (rawValue is decimal decimalValue)
        {
            body.DoubleValue = (double)decimalValue;
            return true;
        }

        var text = rawValue.ToString() ?? string.Empty;
        // Parsing uses the invariant culture, so "1.5" is read with a dot and a comma is not taken
        // as the decimal separator.
        if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var parsed))
        {
            error = $"Value '{text}' is not a valid {dataType} number.";
            return false;
        }

        body.DoubleValue = parsed;
        return true;
    }

    private static bool TryApplyUnsigned(SECSMessageBody body, SecsValueType dataType, string text, out string error)
    {
        error = null;
        if (!TryParseUnsigned(text, out var value, out error))
        {
            return false;
        }

        var max = dataType switch
        {
            SecsValueType.U1 => U1Max,
            SecsValueType.U2 => U2Max,
            SecsValueType.U4 => U4Max,
            SecsValueType.U8 => U8Max,
            _ => U8Max
        };
        // For example, "300" as U1 fails with "(0..255)".
        if (value > max)
        {
            error = $"Value {value} is out of range for {dataType} (0..{max}).";
            return false;
        }

        // U8 always goes to UInt64Value, and so does U4 above int.MaxValue, such as 3000000000.
        // Everything else fits in int, since U1 and U2 top out at 65535, so the cast in the else
        // branch is exact. Clearing the other field keeps the reader functions from picking up an
        // older value.
        if (dataType == SecsValueType.U8 || (dataType == SecsValueType.U4 && value > int.MaxValue))
        {
            body.UInt64Value = value;
            body.IntValue = null;
        }
        else
        {
            body.IntValue = (int)value;
            body.UInt64Value = null;
        }

        return true;
    }

    private static bool TryApplySigned(SECSMessageBody body, SecsValueType dataType, string text, out string error)
    {
        error = null;
        if (!TryParseSigned(text, out var value, out error))
        {
            return false;
        }

        var (min, max) = dataType switch
        {
            SecsValueType.I1 => (I1Min, I1Max),
            SecsValueType.I2 => (I2Min, I2Max),
            SecsValueType.I4 => (I4Min, I4Max),
            SecsValueType.I8 => (I8Min, I8Max),
            _ => (I8Min, I8Max)
        };
        // For example, "-129" as I1 fails with "(-128..127)".
        if (value < min || value > max)
        {
            error = $"Value {value} is out of range for {dataType} ({min}..{max}).";
            return false;
        }

        // Only I8 uses Int64Value. Every other signed width has already passed at most the I4
        // range, so the int cast is exact.
        if (dataType == SecsValueType.I8)
        {
            body.Int64Value = value;
            body.IntValue = null;
        }
        else
        {
            body.IntValue = (int)value;
            body.Int64Value = null;
        }

        return true;
    }

    private static bool TryApplyBoolean(SECSMessageBody body, object rawValue, out string error)
    {
        error = null;
        // A bool, or a string that bool.TryParse accepts, maps directly. Otherwise integer text
        // maps nonzero to 1, so "2" gives 1 and "yes" gives an error.
        if (rawValue is bool boolValue)
        {
            body.IntValue = boolValue ? 1 : 0;
            return true;
        }

        if (rawValue is string text && bool.TryParse(text, out var parsed))
        {
            body.IntValue = parsed ? 1 : 0;
            return true;
        }

        if (int.TryParse(rawValue.ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var intValue))
        {
            body.IntValue = intValue != 0 ? 1 : 0;
            return true;
        }

        error = $"Value '{rawValue}' is not a valid boolean.";
        return false;
    }

    /// <summary>
    /// Used only for Bo, with the range 0..1.
    /// </summary>
    private static long RequireIntInRange(SECSMessageBody body, string label, long min, long max)
    {
        if (body.IntValue == null)
        {
            throw CreateMissingScalarError(label, body.DataType);
        }

        var value = body.IntValue.Value;
        if (value < min || value > max)
        {
            throw new InvalidOperationException(
                $"Field '{label}' value {value} is out of range for {body.DataType} ({min}..{max}).");
        }

        return value;
    }

    private static long RequireSignedInRange(SECSMessageBody body, string label, long min, long max)
    {
        long value;
        // I8 prefers Int64Value but accepts a body whose value sits in IntValue. The other widths
        // read only IntValue.
        if (body.DataType == SecsValueType.I8)
        {
            if (body.Int64Value.HasValue)
            {
                value = body.Int64Value.Value;
            }
            else if (body.IntValue.HasValue)
            {
                value = body.IntValue.Value;
            }
            else
            {
                throw CreateMissingScalarError(label, body.DataType);
            }
        }
        else
        {
            if (body.IntValue == null)
            {
                throw CreateMissingScalarError(label, body.DataType);
            }

            value = body.IntValue.Value;
        }

        if (value < min || value > max)
        {
            throw new InvalidOperationException(
                $"Field '{label}' value {value} is out of range for {body.DataType} ({min}..{max}).");
        }

        return value;
    }

    private static ulong RequireUnsignedInRange(SECSMessageBody body, string label, ulong max)
    {
        ulong value;
        // UInt64Value takes priority, matching where TryApplyUnsigned puts U8 and large U4 values.
        if (body.UInt64Value.HasValue)
        {
            value = body.UInt64Value.Value;
        }
        else if (body.IntValue.HasValue)
        {
            // A negative IntValue is rejected before the cast to ulong, which would otherwise turn
            // -1 into 18446744073709551615.
            if (body.IntValue.Value < 0)
            {
                throw new InvalidOperationException(
                    $"Field '{label}' value {body.IntValue.Value} cannot be negative for {body.DataType}.");
            }

            value = (ulong)body.IntValue.Value;
        }
        else
        {
            throw CreateMissingScalarError(label, body.DataType);
        }

        // After this check the caller's narrowing cast to byte, ushort or uint is exact.
        if (value > max)
        {
            throw new InvalidOperationException(
                $"Field '{label}' value {value} is out of range for {body.DataType} (0..{max}).");
        }

        return value;
    }

    private static double RequireDouble(SECSMessageBody body, string label)
    {
        if (body.DoubleValue == null)
        {
            throw CreateMissingScalarError(label, body.DataType);
        }

        return body.DoubleValue.Value;
    }

    private static InvalidOperationException CreateMissingScalarError(string label, SecsValueType dataType)
    {
        return new InvalidOperationException($"Field '{label}' is missing a required {dataType} value.");
    }

    /// <summary>
    /// A parse failure returns the parser's message. Out-of-range values get a message showing the
    /// allowed bounds.
    /// </summary>
    private static string ValidateUnsigned(string value, ulong max, string dataType)
    {
        if (!TryParseUnsigned(value, out var parsed, out var error))
        {
            return error;
        }

        if (parsed > max)
        {
            return $"Value {parsed} is out of range for {dataType} (0..{max})";
        }

        return null;
    }

    private static string ValidateSigned(string value, long min, long max, string dataType)
    {
        if (!TryParseSigned(value, out var parsed, out var error))
        {
            return error;
        }

        if (parsed < min || parsed > max)
        {
            return $"Value {parsed} is out of range for {dataType} ({min}..{max})";
        }

        return null;
    }

    private static bool TryParseUnsigned(string text, out ulong value, out string error)
    {
        error = null;
        // NumberStyles.Integer allows surrounding whitespace and a leading sign. A negative number
        // or a value above ulong.MaxValue fails TryParse, so "18446744073709551616" is reported as
        // not a valid unsigned integer, not as out of range. The message shows the untrimmed text.
        if (ulong.TryParse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
        {
            return true;
        }

        error = $"Value '{text}' is not a valid unsigned integer.";
        value = 0;
        return false;
    }

    private static bool TryParseSigned(string text, out long value, out string error)
    {
        error = null;
        // Text beyond the long range, such as "9223372036854775808", fails here as not a valid
        // signed integer rather than as out of range.
        if (long.TryParse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
        {
            return true;
        }

        error = $"Value '{text}' is not a valid signed integer.";
        value = 0;
        return false;
    }
}
