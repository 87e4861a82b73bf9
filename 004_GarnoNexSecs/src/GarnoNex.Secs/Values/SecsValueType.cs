namespace GarnoNex.Secs.Values;

/// <summary>
/// SECS-II item format. The order is fixed (the numbers are stored in templates.json and
/// messages.json): any, the ten numeric types (I1..F8), text (ASCII, Unicode, Boolean), Binary, List.
/// The other names are aliases used across the host; each carries its canonical member's value.
/// </summary>
public enum SecsValueType
{
    ValueAny = 0,
    I1 = 1,
    I2 = 2,
    I4 = 3,
    I8 = 4,
    U1 = 5,
    U2 = 6,
    U4 = 7,
    U8 = 8,
    F4 = 9,
    F8 = 10,
    Ascii = 11,
    Unicode = 12,
    Boolean = 13,
    Binary = 14,
    List = 15,

    None = ValueAny,
    INT1 = I1, INT2 = I2, INT4 = I4, INT8 = I8,
    UINT1 = U1, UINT2 = U2, UINT4 = U4, UINT8 = U8,
    FLOAT4 = F4, FLOAT8 = F8,
    SecsU1 = U1, SecsU4 = U4,
    A = Ascii, ASCII = Ascii, AsciiString = Ascii, SecsAscii = Ascii, ValueAsciiString = Ascii,
    ValueUnicodeString = Unicode,
    Bo = Boolean, BOOLEAN = Boolean, Bool = Boolean, ValueBoolean = Boolean,
    Bi = Binary, B = Binary, BINARY = Binary, ValueBinary = Binary,
    L = List, LIST = List, SecsList = List, ValueList = List,
}
