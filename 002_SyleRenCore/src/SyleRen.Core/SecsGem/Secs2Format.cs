namespace SyleRen.Core.SecsGem;

/// <summary>
/// SECS-II data item format codes (SEMI E5 / SECS-II).
/// </summary>
public enum Secs2Format
{
    /// <summary>List (container).</summary>
    List = 0,

    /// <summary>ASCII string.</summary>
    ASCII = 1,

    /// <summary>Binary byte string.</summary>
    Binary = 2,

    /// <summary>Boolean array (0 or 1 bytes).</summary>
    Boolean = 3,

    /// <summary>1-byte signed integer.</summary>
    I1 = 4,

    /// <summary>2-byte signed integer.</summary>
    I2 = 5,

    /// <summary>4-byte signed integer.</summary>
    I4 = 6,

    /// <summary>8-byte signed integer.</summary>
    I8 = 7,

    /// <summary>1-byte unsigned integer.</summary>
    U1 = 8,

    /// <summary>2-byte unsigned integer.</summary>
    U2 = 9,

    /// <summary>4-byte unsigned integer.</summary>
    U4 = 10,

    /// <summary>8-byte unsigned integer.</summary>
    U8 = 11,

    /// <summary>4-byte float.</summary>
    F4 = 12,

    /// <summary>8-byte double.</summary>
    F8 = 13
}
