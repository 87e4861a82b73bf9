using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace GarnoNex.Secs.Values;

/// <summary>
/// Base type for all SECS-II data items carried in the body of a SECS-II message.
/// </summary>
/// <remarks>
/// <para>
/// The data item types (see <see cref="SecsValueType"/>) are represented by a closed hierarchy of
/// <see cref="SecsValue"/> subclasses, one per leaf type. The abstract <see cref="Type"/> accessor
/// lets callers dispatch on a leaf without relying on a C# pattern match; the concrete types also
/// expose their payload through a typed <c>Value</c> property (for example <c>AValue.Value</c> is a
/// <see cref="string"/> and <c>LValue.Value</c> is a list of <see cref="SecsValue"/>).
/// </para>
/// </remarks>
public abstract class SecsValue
{
    /// <summary>
    /// The SECS-II item type (and therefore this leaf's variant) for this value.
    /// </summary>
    public abstract SecsValueType Type { get; }

    /// <summary>
    /// Protected so that only subclasses can create instances.
    /// </summary>
    protected SecsValue()
    {
    }
}

/// <summary>
/// SECS-II L item: a hierarchical container holding zero or more other <see cref="SecsValue"/>
/// children. (L, 0, ...) is the conventional empty list.
/// </summary>
/// <remarks>
/// The element type is <c>SecsValue</c> itself (not generic) because SECS-II lists
/// may mix arbitrary leaf types, including nested lists of any depth. The underlying
/// <see cref="List{T}"/> is exposed directly as <see cref="Value"/>.
/// </remarks>
public sealed class LValue : SecsValue
{
    /// <summary>The ordered list of child items.</summary>
    public List<SecsValue> Value { get; }

    /// <summary>
    /// The list is stored by reference, not copied. Later changes to the caller's list show up in
    /// this item.
    /// </summary>
    public LValue(List<SecsValue>? value)
    {
        // Null becomes a new empty list, so Value is never null and the formatter can read Count
        // directly.
        Value = value ?? new List<SecsValue>();
    }

    /// <summary>Creates an empty list (L 0).</summary>
    public LValue() : this(new List<SecsValue>())
    {
    }

    public override SecsValueType Type => SecsValueType.L;

    /// <summary>
    /// Children use their own ToString. A U1 5 followed by A "x" gives: L[2] {U1 5 A "x"}.
    /// </summary>
    public override string ToString()
        => $"L[{Value.Count}] {{{string.Join(" ", Value.Select(v => v.ToString()))}}}";
}

/// <summary>
/// SECS-II A item: an ASCII string.
/// </summary>
public sealed class AValue : SecsValue
{
    public string Value { get; }

    /// <param name="value">A <see cref="string"/>; <c>null</c> is stored as an empty string.</param>
    public AValue(string value)
    {
        // Stored as empty rather than null, so formatting and escaping never see a null string.
        Value = value ?? string.Empty;
    }

    public override SecsValueType Type => SecsValueType.A;

    /// <summary>
    /// Quotes inside Value are not escaped here. SmlFormatter produces the escaped SML form.
    /// </summary>
    public override string ToString() => $"A \"{Value}\"";
}

/// <summary>
/// SECS-II B (binary) item: an arbitrary octet sequence.
/// </summary>
public sealed class BiValue : SecsValue
{
    public byte[] Value { get; }

    /// <summary>
    /// The array is stored by reference. Writes to the caller's array change this item's bytes.
    /// </summary>
    public BiValue(byte[] value)
    {
        // Null becomes an empty array, so Value.Length is always usable.
        Value = value ?? Array.Empty<byte>();
    }

    /// <summary>
    /// The type member is Bi, matching the class name, while the SML tag is "B".
    /// </summary>
    public override SecsValueType Type => SecsValueType.Bi;

    /// <summary>
    /// Bytes print in decimal here, so { 10, 255 } gives "B[2] 10 255", unlike the hex form in SML
    /// output.
    /// </summary>
    public override string ToString()
        => $"B[{Value.Length}] {string.Join(" ", Value.Select(b => b.ToString(CultureInfo.InvariantCulture)))}";
}

/// <summary>SECS-II Bo (boolean) item.</summary>
public sealed class BoValue : SecsValue
{
    public bool Value { get; }

    public BoValue(bool value)
    {
        Value = value;
    }

    public override SecsValueType Type => SecsValueType.Bo;

    /// <summary>
    /// Prints 1 or 0, e.g. "Bo 1", not the TRUE/FALSE words used in SML.
    /// </summary>
    public override string ToString() => $"Bo {(Value ? 1 : 0)}";
}

/// <summary>SECS-II U1 (unsigned 8-bit integer) item.</summary>
public sealed class U1Value : SecsValue
{
    public byte Value { get; }

    public U1Value(byte value)
    {
        Value = value;
    }

    public override SecsValueType Type => SecsValueType.U1;

    public override string ToString() => $"U1 {Value}";
}

/// <summary>SECS-II U2 (unsigned 16-bit integer) item.</summary>
public sealed class U2Value : SecsValue
{
    public ushort Value { get; }

    public U2Value(ushort value)
    {
        Value = value;
    }

    public override SecsValueType Type => SecsValueType.U2;

    public override string ToString() => $"U2 {Value}";
}

/// <summary>SECS-II U4 (unsigned 32-bit integer) item.</summary>
public sealed class U4Value : SecsValue
{
    public uint Value { get; }

    public U4Value(uint value)
    {
        Value = value;
    }

    public override SecsValueType Type => SecsValueType.U4;

    public override string ToString() => $"U4 {Value}";
}

/// <summary>SECS-II U8 (unsigned 64-bit integer) item.</summary>
public sealed class U8Value : SecsValue
{
    public ulong Value { get; }

    public U8Value(ulong value)
    {
        Value = value;
    }

    public override SecsValueType Type => SecsValueType.U8;

    public override string ToString() => $"U8 {Value}";
}

/// <summary>SECS-II I1 (signed 8-bit integer) item.</summary>
public sealed class I1Value : SecsValue
{
    public sbyte Value { get; }

    public I1Value(sbyte value)
    {
        Value = value;
    }

    public override SecsValueType Type => SecsValueType.I1;

    public override string ToString() => $"I1 {Value}";
}

/// <summary>SECS-II I2 (signed 16-bit integer) item.</summary>
public sealed class I2Value : SecsValue
{
    public short Value { get; }

    public I2Value(short value)
    {
        Value = value;
    }

    public override SecsValueType Type => SecsValueType.I2;

    public override string ToString() => $"I2 {Value}";
}

/// <summary>SECS-II I4 (signed 32-bit integer) item.</summary>
public sealed class I4Value : SecsValue
{
    public int Value { get; }

    public I4Value(int value)
    {
        Value = value;
    }

    public override SecsValueType Type => SecsValueType.I4;

    public override string ToString() => $"I4 {Value}";
}

/// <summary>SECS-II I8 (signed 64-bit integer) item.</summary>
public sealed class I8Value : SecsValue
{
    public long Value { get; }

    public I8Value(long value)
    {
        Value = value;
    }

    public override SecsValueType Type => SecsValueType.I8;

    public override string ToString() => $"I8 {Value}";
}

/// <summary>SECS-II F4 (32-bit floating point) item.</summary>
public sealed class F4Value : SecsValue
{
    public float Value { get; }

    public F4Value(float value)
    {
        Value = value;
    }

    public override SecsValueType Type => SecsValueType.F4;

    /// <summary>
    /// Invariant culture keeps "." as the decimal separator. Integer overrides use plain
    /// interpolation instead.
    /// </summary>
    public override string ToString() => $"F4 {Value.ToString(CultureInfo.InvariantCulture)}";
}

/// <summary>SECS-II F8 (64-bit floating point) item.</summary>
public sealed class F8Value : SecsValue
{
    public double Value { get; }

    public F8Value(double value)
    {
        Value = value;
    }

    public override SecsValueType Type => SecsValueType.F8;

    public override string ToString() => $"F8 {Value.ToString(CultureInfo.InvariantCulture)}";
}
