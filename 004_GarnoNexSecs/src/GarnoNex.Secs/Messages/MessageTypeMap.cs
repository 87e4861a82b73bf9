using GarnoNex.Secs.Values;

namespace GarnoNex.Secs.Messages;

/// <summary>
/// Promotes a raw <see cref="SecsMessage"/> to a
/// strongly typed message class when the <c>SxFy</c> function is one that this
/// library supports.
/// </summary>
public static class MessageTypeMap
{
    /// <summary>
    /// Returns a strongly typed copy of <paramref name="message"/> when its
    /// stream/function is one we recognise; otherwise returns the input unchanged.
    /// </summary>
    public static SecsMessage Promote(SecsMessage message)
    {
        int stream = message.Stream;
        int function = message.Function;

        // Only S1F24 and S6F11 are promoted. Every other SxFy returns the same instance it was
        // given.
        if (stream == 1 && function == 24)
        {
            return S1F24.From(message);
        }

        if (stream == 6 && function == 11)
        {
            return S6F11.From(message);
        }

        return message;
    }
}

/// <summary>
/// Reads an integer from any integer item type (<c>U1</c>..<c>U8</c>, <c>I1</c>..<c>I8</c>,
/// or the first byte of a <c>B</c> item) and text from an <c>A</c> item.
/// Any other item type yields 0 or an empty string.
/// </summary>
internal static class SecsValueReader
{
    public static ulong ToUInt64(SecsValue value)
    {
        // Signed values are cast, so a negative one wraps: I1 -1 reads as 18446744073709551615. A
        // B item gives only its first byte. An empty B item, or any non-integer item, gives 0.
        return value switch
        {
            U1Value u1 => u1.Value,
            U2Value u2 => u2.Value,
            U4Value u4 => u4.Value,
            U8Value u8 => u8.Value,
            I1Value i1 => (ulong)i1.Value,
            I2Value i2 => (ulong)i2.Value,
            I4Value i4 => (ulong)i4.Value,
            I8Value i8 => (ulong)i8.Value,
            BiValue bin when bin.Value.Length > 0 => bin.Value[0],
            _ => 0UL,
        };
    }

    /// <summary>
    /// Returns empty, never null, for a non-A item.
    /// </summary>
    public static string ToText(SecsValue value)
    {
        return value is AValue a ? a.Value : string.Empty;
    }
}

/// <summary>
/// A single Collection Event Description (CEID + name) returned in S1F24.
/// </summary>
public sealed class CollectionEventDescription
{
    /// <summary>
    /// Widened to 64 bits whatever integer width the CEID was sent in.
    /// </summary>
    public ulong Id { get; set; }

    public string Name { get; set; } = string.Empty;
}
