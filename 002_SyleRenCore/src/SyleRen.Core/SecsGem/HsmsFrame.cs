using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Text;

namespace SyleRen.Core.SecsGem;

/// <summary>
/// Builds complete HSMS frames (length prefix + 10-byte header + body) as byte
/// arrays, ready to hand to a single <c>NetworkStream.WriteAsync</c>.
/// <para>
/// Writing each frame with one WriteAsync matters on real sockets: writing the
/// 4-byte length and the body separately triggers the Nagle/TCP-delayed-ACK
/// stall that costs 100–200 ms per response and can blow a 1 000 ms T3 timeout.
/// </para>
/// </summary>
public static class HsmsFrame
{
    /// <summary>
    /// Builds a bodyless HSMS control message.
    /// </summary>
    /// <param name="sessionId">Echoed from the triggering request.</param>
    /// <param name="sType">Control message type.</param>
    /// <param name="byte2">Control messages: status byte (0 = success).</param>
    /// <param name="byte3">Control messages: select/deselect status, or linktest 0.</param>
    /// <param name="systemBytes">Echoed from the triggering request so the host can match the response.</param>
    public static byte[] BuildControl(ushort sessionId, HsmsSType sType, byte byte2, byte byte3, uint systemBytes)
        => Build(sessionId, byte2, byte3, 0, sType, systemBytes, ReadOnlySpan<byte>.Empty);

    /// <summary>Select.rsp with the given status (0 = success).</summary>
    public static byte[] BuildSelectRsp(ushort sessionId, uint systemBytes, byte selectStatus = 0x00)
        => BuildControl(sessionId, HsmsSType.SelectRsp, 0, selectStatus, systemBytes);

    /// <summary>Linktest.rsp.</summary>
    public static byte[] BuildLinktestRsp(ushort sessionId, uint systemBytes)
        => BuildControl(sessionId, HsmsSType.LinktestRsp, 0, 0, systemBytes);

    /// <summary>Linktest.req — the active end sends these so it can detect a one-way gone-deaf link.</summary>
    public static byte[] BuildLinktestReq(ushort sessionId, uint systemBytes)
        => BuildControl(sessionId, HsmsSType.LinktestReq, 0, 0, systemBytes);

    /// <summary>Select.req — HSMS-SS active establishment over TCP/IP.</summary>
    public static byte[] BuildSelectReq(ushort sessionId, uint systemBytes)
        => BuildControl(sessionId, HsmsSType.SelectReq, 0, 0, systemBytes);

    /// <summary>Deselect.rsp with the given status (0 = success).</summary>
    public static byte[] BuildDeselectRsp(ushort sessionId, uint systemBytes, byte status = 0x00)
        => BuildControl(sessionId, HsmsSType.DeselectRsp, 0, status, systemBytes);

    /// <summary>Builds an HSMS data-message frame from a SECS-II body.</summary>
    public static byte[] BuildData(
        ushort sessionId, byte stream, byte function, bool wBit,
        uint systemBytes, ReadOnlySpan<byte> body)
    {
        // The W bit sits in bit 7 and the stream is masked to 7 bits, so only streams 0–127
        // survive intact. Stream 10 with W set gives 0x80 | 0x0A = 0x8A.
        byte byte2 = (byte)((wBit ? 0x80 : 0) | (stream & 0x7F));
        return Build(sessionId, byte2, function, 0,
                     HsmsSType.DataMessage, systemBytes, body);
    }

    /// <summary>
    /// S10F1 (Terminal Request) with a LIST(2) body: &lt;L[2] &lt;TID&gt; &lt;text&gt;&gt;, reply expected.
    /// </summary>
    public static byte[] BuildS10F1(ushort sessionId, uint systemBytes, byte terminalId, string text)
    {
        byte[] body = EncodeTerminalBody(terminalId, text);
        // S10F1 is a primary that expects a reply, hence W set. The caller must keep systemBytes
        // to match the S10F2 that answers it.
        return BuildData(sessionId, 10, 1, wBit: true, systemBytes, body);
    }

    /// <summary>
    /// Encodes the LIST(2) body used by S10F1/S10F3: &lt;L[2] &lt;U1 TID&gt; &lt;A text&gt;&gt;.
    /// Uses the 1-byte length form when the text fits in 255 bytes.
    /// </summary>
    public static byte[] EncodeTerminalBody(byte terminalId, string text)
    {
        // Null text encodes as a zero-length ASCII item. Encoding.ASCII turns non-ASCII characters
        // into '?', one byte each.
        byte[] textBytes = Encoding.ASCII.GetBytes(text ?? string.Empty);
        // 8 covers the largest fixed overhead: 2 list-header bytes, 3 for the U1 item, and 3 for
        // an ASCII header with 2 length bytes.
        var body = new List<byte>(textBytes.Length + 8);

        // L[2]
        body.Add(0x01); // format code List, 1 length byte
        body.Add(0x02); // 2 items
        // U1 terminal id
        body.Add(0xA5); // Unsigned, 1 byte
        body.Add(0x01); // 1 byte
        body.Add(terminalId);
        // A text
        if (textBytes.Length <= 0xFF)
        {
            body.Add(0x41); // ASCII, 1 length byte
            body.Add((byte)textBytes.Length);
        }
        else
        {
            // The 2-byte length form holds up to 65 535 bytes. For example, 300 bytes of text is
            // written as 0x42 0x01 0x2C.
            body.Add(0x42); // ASCII, 2 length bytes
            body.Add((byte)((textBytes.Length >> 8) & 0xFF));
            body.Add((byte)(textBytes.Length & 0xFF));
        }
        body.AddRange(textBytes);

        return body.ToArray();
    }

    /// <summary>
    /// Every public builder passes pType 0, so frames built here always carry presentation type 0.
    /// </summary>
    private static byte[] Build(
        ushort sessionId, byte byte2, byte byte3, byte pType,
        HsmsSType sType, uint systemBytes, ReadOnlySpan<byte> body)
    {
        // The length prefix counts the 10-byte header plus the body but not itself. A 5-byte body
        // gives length 15 and a 19-byte array.
        int messageLength = 10 + body.Length;
        var frame = new byte[4 + messageLength];

        BinaryPrimitives.WriteUInt32BigEndian(frame.AsSpan(0, 4), (uint)messageLength);

        frame[4] = (byte)((sessionId >> 8) & 0xFF);     // Session ID high
        frame[5] = (byte)(sessionId & 0xFF);            // Session ID low
        frame[6] = byte2;                               // W + stream, or Status
        frame[7] = byte3;                               // Function, or Reason
        frame[8] = pType;
        frame[9] = (byte)sType;
        // System bytes fill offsets 10–13, which is why the body copy below starts at 14.
        BinaryPrimitives.WriteUInt32BigEndian(frame.AsSpan(10, 4), systemBytes);

        if (body.Length > 0)
            body.CopyTo(frame.AsSpan(14));

        return frame;
    }
}
