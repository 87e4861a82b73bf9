using System;
using System.Buffers.Binary;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace SyleRen.Core.SecsGem;

/// <summary>
/// Reads length-prefixed HSMS frames off a TCP stream.
/// <para>
/// TCP is a byte stream — one <c>Read</c> may return any number of bytes from zero
/// up to the whole receive buffer. The 4-byte big-endian Message Length prefix lets us
/// reassemble exact messages regardless of how the bytes were fragmented or coalesced.
/// </para>
/// </summary>
public static class HsmsStreamReader
{
    /// <summary>
    /// Refuse absurd lengths before allocating. A real frame is tens of bytes; a host
    /// bug or a garbage connection should not be able to make us allocate 4 GB. An
    /// exception here leaves the stream misframed, so the caller must treat any throw
    /// as fatal to the socket (close it, go back to Listen) — never try to resync.
    /// </summary>
    public const int MaxFrameLength = 8 * 1024 * 1024;

    /// <summary>
    /// Reads one complete frame: the 4-byte length prefix followed by that many
    /// message bytes, returned including the prefix so callers can index the header
    /// from byte 4.
    /// </summary>
    /// <returns>
    /// The full frame, or <c>null</c> on clean EOF at a frame boundary (peer hung up).
    /// </returns>
    /// <exception cref="EndOfStreamException">Peer hung up mid-frame.</exception>
    /// <exception cref="InvalidDataException">Length prefix is implausible or smaller than a header.</exception>
    public static async Task<byte[]?> ReadFrameAsync(Stream stream, CancellationToken ct)
    {
        // Loop the prefix read: under Nagle a 4-byte write can arrive in several segments.
        var lengthBuf = new byte[4];
        // Null here means EOF before any prefix byte, or a cancellation-driven dispose; a partial
        // prefix throws inside the helper.
        if (!await ReadExactOrEofAsync(stream, lengthBuf, ct).ConfigureAwait(false))
            return null; // clean EOF between frames — peer closed the connection

        uint messageLength = BinaryPrimitives.ReadUInt32BigEndian(lengthBuf);
        // Below 10 there is no room for the header. The upper bound also keeps the int casts below
        // from overflowing. A prefix of 00 00 00 0A is a bodyless control message.
        if (messageLength < 10 || messageLength > MaxFrameLength)
            throw new InvalidDataException($"Implausible HSMS frame length {messageLength}.");

        // The prefix is kept at the front so the header starts at offset 4, the layout
        // HsmsHeader.Parse expects.
        var frame = new byte[4 + (int)messageLength];
        Array.Copy(lengthBuf, frame, 4);

        // False here also covers cancellation during dispose, not only the peer closing right
        // after the prefix.
        if (!await ReadExactOrEofAsync(stream, new ArraySegment<byte>(frame, 4, (int)messageLength), ct).ConfigureAwait(false))
            return null; // peer hung up right after the length prefix

        return frame;
    }

    /// <summary>
    /// Reads exactly <c>buffer.Count</c> bytes, or returns <c>false</c> on EOF.
    /// A stream that closes mid-frame (some bytes read, then EOF) is corruption, not
    /// a clean disconnect, so that case throws rather than returning false.
    /// </summary>
    private static async Task<bool> ReadExactOrEofAsync(Stream stream, ArraySegment<byte> buffer, CancellationToken ct)
    {
        int offset = 0;
        while (offset < buffer.Count)
        {
            int read;
            try
            {
                // The offset is relative to the segment; buffer.Offset shifts it into the backing
                // array. Exceptions other than the two filtered below, including cancellation,
                // propagate to the caller.
                read = await stream.ReadAsync(buffer.Array!.AsMemory(buffer.Offset + offset, buffer.Count - offset), ct)
                                   .ConfigureAwait(false);
            }
            catch (ObjectDisposedException) when (ct.IsCancellationRequested)
            {
                // Graceful shutdown: the caller disposed the socket while awaiting a read.
                return false;
            }
            catch (IOException) when (ct.IsCancellationRequested)
            {
                // NetworkStream.ReadAsync surfaces a mid-read socket shutdown as
                // IOException wrapping ObjectDisposedException, not a bare ODE.
                return false;
            }

            // ReadAsync returning 0 means the peer has closed its sending side; no more bytes will
            // come.
            if (read == 0)
            {
                // Only an EOF with nothing consumed in this buffer counts as clean. When the
                // buffer is the body, the prefix was already consumed.
                if (offset == 0)
                    return false; // clean EOF at the boundary — nothing partial was consumed
                throw new EndOfStreamException("HSMS stream closed mid-frame.");
            }

            offset += read;
        }
        return true;
    }

    /// <summary>Byte[]-taking convenience over the offset/count variant, for header and prefix reads.</summary>
    private static Task<bool> ReadExactOrEofAsync(Stream stream, byte[] buffer, CancellationToken ct)
        => ReadExactOrEofAsync(stream, new ArraySegment<byte>(buffer), ct);
}
