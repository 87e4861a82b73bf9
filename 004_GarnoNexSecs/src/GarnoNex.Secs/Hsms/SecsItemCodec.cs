/*
 * Converts SecsValue trees to and from SECS-II body bytes. Encode walks the tree depth first,
 * writing for each item a format byte, one to three length bytes and then the children or
 * big-endian data. Decode takes the parser's boxed item tree and rebuilds SecsValue objects,
 * turning multi-element numeric or boolean arrays into an L of single-value items.
 */
using System.Buffers.Binary;
using System.Text;
using GarnoNex.Secs.Values;
using SyleRen.Core.SecsGem;

namespace GarnoNex.Secs.Hsms;

/// <summary>
/// SECS-II body codec for <see cref="SecsValue"/>: the encoder writes the item tree in SECS-II
/// wire form; decoding reuses SyleRen.Core's <see cref="Secs2Parser"/> and maps its items onto
/// <see cref="SecsValue"/> (an array item of other than one element becomes an L of scalars,
/// as the SML parser does).
/// </summary>
public static class SecsItemCodec
{
    /// <summary>
    /// A null value gives an empty array, the body of a header-only message.
    /// </summary>
    public static byte[] Encode(SecsValue? value)
    {
        var output = new List<byte>();
        if (value != null)
        {
            Write(output, value);
        }
        return output.ToArray();
    }

    /// <summary>
    /// Returns null when the parser yields no item, for example on an empty body.
    /// </summary>
    public static SecsValue? Decode(byte[] body)
    {
        Secs2Item? item = new Secs2Parser().Parse(body);
        return item == null ? null : ToValue(item);
    }

    private static void Write(List<byte> output, SecsValue value)
    {
        switch (value)
        {
            case LValue l:
                // For a list, the length counts child items, not bytes.
                WriteHeader(output, 0x00, l.Value.Count);
                foreach (SecsValue child in l.Value)
                {
                    Write(output, child);
                }
                return;
            case AValue a:
                // Encoding.ASCII replaces each non-ASCII character with '?', so such text does not
                // round-trip.
                WriteData(output, 0x10, Encoding.ASCII.GetBytes(a.Value));
                return;
            case BiValue b:
                WriteData(output, 0x08, b.Value);
                return;
            case BoValue bo:
                WriteData(output, 0x09, new[] { (byte)(bo.Value ? 1 : 0) });
                return;
            case U1Value u1:
                WriteData(output, 0x29, new[] { u1.Value });
                return;
            case I1Value i1:
                WriteData(output, 0x19, new[] { (byte)i1.Value });
                return;
        }

        // An eight-byte scratch buffer fits every numeric type; only the first size bytes are
        // written out.
        byte[] data = new byte[8];
        byte code;
        switch (value)
        {
            case U2Value v: code = 0x2A; BinaryPrimitives.WriteUInt16BigEndian(data, v.Value); break;
            case U4Value v: code = 0x2C; BinaryPrimitives.WriteUInt32BigEndian(data, v.Value); break;
            case U8Value v: code = 0x28; BinaryPrimitives.WriteUInt64BigEndian(data, v.Value); break;
            case I2Value v: code = 0x1A; BinaryPrimitives.WriteInt16BigEndian(data, v.Value); break;
            case I4Value v: code = 0x1C; BinaryPrimitives.WriteInt32BigEndian(data, v.Value); break;
            case I8Value v: code = 0x18; BinaryPrimitives.WriteInt64BigEndian(data, v.Value); break;
            case F4Value v: code = 0x24; BinaryPrimitives.WriteSingleBigEndian(data, v.Value); break;
            case F8Value v: code = 0x20; BinaryPrimitives.WriteDoubleBigEndian(data, v.Value); break;
            default: throw new NotSupportedException($"Cannot encode SECS-II item {value.GetType().Name}.");
        }
        // Example: I4 uses code 0x1C, so size is 4 and only the first four big-endian bytes are
        // emitted; U8, I8 and F8 fall to the default of 8.
        int size = code switch { 0x2A or 0x1A => 2, 0x2C or 0x1C or 0x24 => 4, _ => 8 };
        WriteData(output, code, data.AsSpan(0, size).ToArray());
    }

    private static void WriteData(List<byte> output, byte formatCode, byte[] data)
    {
        WriteHeader(output, formatCode, data.Length);
        output.AddRange(data);
    }

    private static void WriteHeader(List<byte> output, byte formatCode, int length)
    {
        // Length 300 needs two bytes; 70000 needs three; anything up to 255 needs one.
        int lengthBytes = length > 0xFFFF ? 3 : length > 0xFF ? 2 : 1;
        // The format code fills the top six bits and the low two hold the length-byte count: ASCII
        // (0x10) of length 300 gives 0x42, then 0x01 0x2C.
        output.Add((byte)((formatCode << 2) | lengthBytes));
        for (int i = lengthBytes - 1; i >= 0; i--)
        {
            output.Add((byte)(length >> (8 * i)));
        }
    }

    private static SecsValue ToValue(Secs2Item item)
    {
        switch (item.Format)
        {
            case Secs2Format.List:
                // Recurses, so nested lists keep their shape.
                return new LValue(((List<Secs2Item>)item.Value!).Select(ToValue).ToList());
            case Secs2Format.ASCII:
                return new AValue((string)item.Value!);
            case Secs2Format.Binary:
                return new BiValue((byte[])item.Value!);
            case Secs2Format.Boolean:
                // A single boolean becomes BoValue; a list of booleans becomes an L of BoValue
                // items.
                return item.Value is bool b ? new BoValue(b) : Many(((List<bool>)item.Value!).Select(v => new BoValue(v)));
        }

        // String data is handled above, so this catches only numeric arrays.
        if (item.Value is System.Collections.IEnumerable many)
        {
            return Many(many.Cast<object>().Select(v => Scalar(item.Format, v)));
        }
        return Scalar(item.Format, item.Value!);
    }

    private static LValue Many(IEnumerable<SecsValue> values) => new LValue(values.ToList());

    /// <summary>
    /// Unboxing needs integers boxed as long and floats as double; another boxed type throws
    /// InvalidCastException. The narrowing casts are unchecked, so out-of-range values wrap.
    /// </summary>
    private static SecsValue Scalar(Secs2Format format, object value) => format switch
    {
        Secs2Format.U1 => new U1Value((byte)(long)value),
        Secs2Format.U2 => new U2Value((ushort)(long)value),
        Secs2Format.U4 => new U4Value((uint)(long)value),
        Secs2Format.U8 => new U8Value((ulong)(long)value),
        Secs2Format.I1 => new I1Value((sbyte)(long)value),
        Secs2Format.I2 => new I2Value((short)(long)value),
        Secs2Format.I4 => new I4Value((int)(long)value),
        Secs2Format.I8 => new I8Value((long)value),
        Secs2Format.F4 => new F4Value((float)(double)value),
        _ => new F8Value((double)value)
    };
}
