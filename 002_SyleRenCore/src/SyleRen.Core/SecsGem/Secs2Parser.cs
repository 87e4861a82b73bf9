/*
 * Decodes a SECS-II body into a tree of Secs2Item values. Parse starts at offset zero and calls
 * ParseItem, which reads the format byte and the length bytes and then hands off to one typed
 * reader. Every reader takes the same offset by ref and moves it past what it consumed, so
 * ParseList can read its children one after another. Any exception on the way is caught in Parse,
 * logged, and returned as null.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using Microsoft.Extensions.Logging;

namespace SyleRen.Core.SecsGem;

/// <summary>
/// Decodes a SECS-II message body into a tree of <see cref="Secs2Item"/>s.
/// </summary>
public sealed class Secs2Parser
{
    /// <summary>
    /// Optional; when it is null, decode failures return null without any log entry.
    /// </summary>
    private readonly ILogger? _logger;

    // SECS-II format codes (upper six bits of the format byte)
    private const byte FORMAT_LIST = 0x00;
    /// <summary>
    /// The codes are compared with the format byte shifted right by two, so format byte 0x41
    /// becomes 0x10 (ASCII) and 0xA5 becomes 0x29 (U1).
    /// </summary>
    private const byte FORMAT_BINARY = 0x08;
    private const byte FORMAT_BOOLEAN = 0x09;
    private const byte FORMAT_ASCII = 0x10;
    private const byte FORMAT_JIS8 = 0x11;
    private const byte FORMAT_I8 = 0x18;
    private const byte FORMAT_I1 = 0x19;
    private const byte FORMAT_I2 = 0x1A;
    private const byte FORMAT_I4 = 0x1C;
    private const byte FORMAT_F8 = 0x20;
    private const byte FORMAT_F4 = 0x24;
    private const byte FORMAT_U8 = 0x28;
    private const byte FORMAT_U1 = 0x29;
    private const byte FORMAT_U2 = 0x2A;
    private const byte FORMAT_U4 = 0x2C;

    public Secs2Parser(ILogger? logger = null)
    {
        _logger = logger;
    }

    /// <summary>
    /// Parses the first item of a SECS-II body. Returns <c>null</c> for an empty
    /// body or when the data cannot be decoded.
    /// </summary>
    public Secs2Item? Parse(byte[] data)
    {
        // A null or empty body returns null before any decoding starts.
        if (data == null || data.Length == 0)
            return null;

        // Truncated data, unknown format codes and nesting that is too deep all throw somewhere
        // below, and this block turns each of them into null.
        try
        {
            int offset = 0;
            // Only the first top-level item is decoded, and any bytes after it are ignored.
            return ParseItem(data, ref offset);
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Failed to parse SECS-II message");
            return null;
        }
    }

    private Secs2Item? ParseItem(byte[] data, ref int offset)
    {
        // A list that asks for more children than the data holds reaches this check, and ParseList
        // drops the null it returns.
        if (offset >= data.Length)
            return null;

        byte formatByte = data[offset++];
        byte formatCode = (byte)((formatByte >> 2) & 0x3F);
        // The low two bits give how many length bytes follow, from 0 to 3.
        int lengthBytes = formatByte & 0x03;

        int length = 0;
        for (int i = 0; i < lengthBytes; i++)
        {
            if (offset >= data.Length)
                return null;
            // The length is read big-endian, so the bytes 0x01 0x02 give 258. For a list it counts
            // items, not bytes.
            length = (length << 8) | data[offset++];
        }

        // An unknown code throws NotSupportedException, which Parse catches. JIS8 text is decoded
        // as ASCII and labelled ASCII.
        return formatCode switch
        {
            FORMAT_LIST    => ParseList(data, ref offset, length),
            FORMAT_ASCII   => ParseAscii(data, ref offset, length),
            FORMAT_JIS8    => ParseAscii(data, ref offset, length),
            FORMAT_BINARY  => ParseBinary(data, ref offset, length),
            FORMAT_BOOLEAN => ParseBoolean(data, ref offset, length),
            FORMAT_I1      => ParseInteger(data, ref offset, length, 1, signed: true),
            FORMAT_I2      => ParseInteger(data, ref offset, length, 2, signed: true),
            FORMAT_I4      => ParseInteger(data, ref offset, length, 4, signed: true),
            FORMAT_I8      => ParseInteger(data, ref offset, length, 8, signed: true),
            FORMAT_U1      => ParseInteger(data, ref offset, length, 1, signed: false),
            FORMAT_U2      => ParseInteger(data, ref offset, length, 2, signed: false),
            FORMAT_U4      => ParseInteger(data, ref offset, length, 4, signed: false),
            FORMAT_U8      => ParseInteger(data, ref offset, length, 8, signed: false),
            FORMAT_F4      => ParseFloat(data, ref offset, length, 4),
            FORMAT_F8      => ParseFloat(data, ref offset, length, 8),
            _ => throw new NotSupportedException($"Unknown SECS-II format code: 0x{formatCode:X2}")
        };
    }

    private Secs2Item ParseList(byte[] data, ref int offset, int itemCount)
    {
        // Deeply nested lists raise InsufficientExecutionStackException here instead of
        // overflowing the stack, and Parse turns that into null.
        RuntimeHelpers.EnsureSufficientExecutionStack();
        var items = new List<Secs2Item>();
        for (int i = 0; i < itemCount; i++)
        {
            var item = ParseItem(data, ref offset);
            if (item != null)
                items.Add(item);
        }

        // Count holds the declared item count, even when fewer children were added to the list.
        return new Secs2Item { Format = Secs2Format.List, Value = items, Count = itemCount };
    }

    private static Secs2Item ParseAscii(byte[] data, ref int offset, int length)
    {
        // Every reader checks that its whole payload fits before it reads, and it moves the offset
        // only after the read.
        if (offset + length > data.Length)
            throw new ArgumentException("Data too short for ASCII item");

        string text = Encoding.ASCII.GetString(data, offset, length);
        offset += length;
        return new Secs2Item { Format = Secs2Format.ASCII, Value = text, Count = length };
    }

    private static Secs2Item ParseBinary(byte[] data, ref int offset, int length)
    {
        if (offset + length > data.Length)
            throw new ArgumentException("Data too short for BINARY item");

        var bytes = new byte[length];
        Array.Copy(data, offset, bytes, 0, length);
        offset += length;
        return new Secs2Item { Format = Secs2Format.Binary, Value = bytes, Count = length };
    }

    private static Secs2Item ParseBoolean(byte[] data, ref int offset, int length)
    {
        if (offset + length > data.Length)
            throw new ArgumentException("Data too short for BOOLEAN item");

        var values = new List<bool>();
        for (int i = 0; i < length; i++)
            values.Add(data[offset++] != 0);

        // A single value is stored as a scalar. Any other count, including zero, is stored as a
        // list.
        return new Secs2Item
        {
            Format = Secs2Format.Boolean,
            Value = values.Count == 1 ? (object)values[0] : values,
            Count = length
        };
    }

    private static Secs2Item ParseInteger(byte[] data, ref int offset, int length, int bytesPerValue, bool signed)
    {
        if (offset + length > data.Length)
            throw new ArgumentException("Data too short for INTEGER item");

        // The count is the byte length divided by the value width, rounded down. For example, 8
        // bytes of U2 give 4 values.
        int count = bytesPerValue == 0 ? 0 : length / bytesPerValue;
        var values = new List<long>();

        for (int i = 0; i < count; i++)
        {
            long value = 0;
            for (int b = 0; b < bytesPerValue; b++)
                value = (value << 8) | data[offset++];

            // Sign-extend the narrower signed formats
            if (signed && bytesPerValue < 8)
            {
                // For I1 the byte 0xFF first gives 255. Bit 0x80 is set, so ORing in ~0xFF gives
                // -1.
                long signBit = 1L << (bytesPerValue * 8 - 1);
                if ((value & signBit) != 0)
                    value |= ~((1L << (bytesPerValue * 8)) - 1);
            }

            values.Add(value);
        }

        Secs2Format format = (signed, bytesPerValue) switch
        {
            (true, 1)  => Secs2Format.I1,
            (true, 2)  => Secs2Format.I2,
            (true, 4)  => Secs2Format.I4,
            (true, 8)  => Secs2Format.I8,
            (false, 1) => Secs2Format.U1,
            (false, 2) => Secs2Format.U2,
            (false, 4) => Secs2Format.U4,
            (false, 8) => Secs2Format.U8,
            _ => throw new NotSupportedException()
        };

        return new Secs2Item
        {
            Format = format,
            Value = values.Count == 1 ? (object)values[0] : values,
            Count = count
        };
    }

    private static Secs2Item ParseFloat(byte[] data, ref int offset, int length, int bytesPerValue)
    {
        if (offset + length > data.Length)
            throw new ArgumentException("Data too short for FLOAT item");

        int count = bytesPerValue == 0 ? 0 : length / bytesPerValue;
        var values = new List<double>();

        for (int i = 0; i < count; i++)
        {
            // SECS-II floats are big-endian IEEE 754
            if (bytesPerValue == 4)
            {
                var raw = new byte[4];
                Array.Copy(data, offset, raw, 0, 4);
                // SECS-II sends floats big-endian, so the bytes are reversed on little-endian
                // hosts. F4 values are widened to double.
                if (BitConverter.IsLittleEndian)
                    Array.Reverse(raw);
                values.Add(BitConverter.ToSingle(raw, 0));
                offset += 4;
            }
            else
            {
                var raw = new byte[8];
                Array.Copy(data, offset, raw, 0, 8);
                if (BitConverter.IsLittleEndian)
                    Array.Reverse(raw);
                values.Add(BitConverter.ToDouble(raw, 0));
                offset += 8;
            }
        }

        return new Secs2Item
        {
            Format = bytesPerValue == 4 ? Secs2Format.F4 : Secs2Format.F8,
            Value = values.Count == 1 ? (object)values[0] : values,
            Count = count
        };
    }
}
