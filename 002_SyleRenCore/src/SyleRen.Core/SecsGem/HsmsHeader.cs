using System;
using System.Buffers.Binary;

namespace SyleRen.Core.SecsGem;

/// <summary>
/// 10-byte HSMS message header (SEMI E37). Every HSMS message—data or control—
/// shares this layout, byte-for-byte from <see cref="SessionId"/> onward (preceded
/// on the wire by the 4-byte big-endian length prefix).
/// <para>
/// SType carries the message KIND; for HSMS-SS it is 0 for every data (SECS-II)
/// message and non-zero only for control messages (<see cref="HsmsSType"/> 1–9).
/// That single byte is what lets a parser triage traffic with no SECS-II decode —
/// the capability the SyleRen training plane wants for free.
/// </para>
/// </summary>
public readonly struct HsmsHeader
{
    /// <summary>Session ID. For HSMS-SS this IS PSType/DeviceID — a session identifier,
    /// NOT the host's equipment ID. Never use it to assert equipment identity.</summary>
    public ushort SessionId { get; }

    /// <summary>
    /// For data messages: bit 7 = W (reply expected), bits 6–0 = stream (S1–S127).
    /// For control messages this same byte is the Status byte (0 for success).
    /// </summary>
    public byte Byte2 { get; }

    /// <summary>For data messages: function F1–F255. For control messages: reason code (select/deselect rsp only).</summary>
    public byte Byte3 { get; }

    /// <summary>Presentation type — always 0 for HSMS-SS.</summary>
    public byte PType { get; }

    /// <summary>Message type / SType. 0 = data message; 1–9 = control message.</summary>
    public HsmsSType SType { get; }

    /// <summary>
    /// System Bytes: Transaction ID + Source ID. The System uses it to match a
    /// request (primary) with its response (secondary).
    /// </summary>
    public uint SystemBytes { get; }

    /// <summary>
    /// Values are stored as given, with no validation, including SType bytes that match no defined
    /// enum member.
    /// </summary>
    public HsmsHeader(ushort sessionId, byte byte2, byte byte3, byte pType,
                      HsmsSType sType, uint systemBytes)
    {
        SessionId    = sessionId;
        Byte2        = byte2;
        Byte3        = byte3;
        PType        = pType;
        SType        = sType;
        SystemBytes  = systemBytes;
    }

    /// <summary>True for any control message (non-zero SType).</summary>
    public bool IsControl => SType != HsmsSType.DataMessage;

    /// <summary>W-Bit: "I expect a reply" — watch for it on S2F31/S2F35/S2F37 requests.</summary>
    public bool WBit => (Byte2 & 0x80) != 0;

    /// <summary>SECS-II stream (S1–S127). Data messages only.</summary>
    public int Stream => Byte2 & 0x7F;

    /// <summary>SECS-II function; odd = primary, even = secondary. Data messages only.</summary>
    public int Function => Byte3;

    /// <summary>
    /// Parses the 10 header bytes of an HSMS frame as returned by
    /// <see cref="HsmsStreamReader"/> (length prefix included, header from byte 4).
    /// </summary>
    public static HsmsHeader Parse(ReadOnlySpan<byte> frame)
    {
        // Only the minimum size is checked. The length prefix in bytes 0–3 is not compared with
        // frame.Length, and trailing body bytes are ignored.
        if (frame.Length < 4 + 10)
            throw new ArgumentException($"HSMS frame too short ({frame.Length} bytes); need >= 14.", nameof(frame));

        // Offsets below are inside the full length-prefixed frame: [0..3] length, [4..5] session id, [6] byte2, ...
        ushort sessionId = (ushort)((frame[4] << 8) | frame[5]);   // big-endian
        byte   byte2     = frame[6];
        byte   byte3     = frame[7];
        byte   pType     = frame[8];
        // Casting a byte to the enum never throws, so an unknown SType arrives as an undefined
        // value; a switch on it needs a default branch.
        var    sType     = (HsmsSType)frame[9];
        // The system bytes occupy 10–13 in the full frame. These are the bytes a response must
        // echo for its request to be matched.
        uint   sysBytes  = BinaryPrimitives.ReadUInt32BigEndian(frame.Slice(10, 4));

        return new HsmsHeader(sessionId, byte2, byte3, pType, sType, sysBytes);
    }
}
