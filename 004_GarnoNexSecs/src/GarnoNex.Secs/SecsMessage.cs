using System;
using GarnoNex.Secs.Values;

namespace GarnoNex.Secs;

/// <summary>
/// Top-level container for a single SECS-II message: stream/function, optional body, and
/// HSMS transport metadata.
/// </summary>
/// <remarks>
/// <para>
/// The body is optional. An "S8F1" (Object Capability Request) has no body, while every
/// "reply" message (Fn+1) may carry one. Empty bodies are represented by <see cref="Body"/>
/// being <c>null</c>.
/// </para>
/// <para>
/// <see cref="ExpectsReply"/> corresponds to the W-bit on primary messages. <see cref="TransactionId"/>
/// is the HSMS session-layer correlation id used to match replies to requests; it is
/// <b>not</b> serialized into the SML format, which is SECS-II only.
/// </para>
/// </remarks>
public class SecsMessage
{
    /// <summary>Stream number (S in SnFm).</summary>
    public int Stream { get; set; }

    /// <summary>Function number (F in SnFm). Odd for primary, even for secondary.</summary>
    public int Function { get; set; }

    /// <summary>
    /// Optional body. <c>null</c> denotes an empty body; an <see cref="LValue"/> is the
    /// typical container for a structured body.
    /// </summary>
    public SecsValue? Body { get; set; }

    /// <summary>
    /// HSMS W-bit. When <c>true</c> the host is expected to return a reply with the same
    /// <see cref="TransactionId"/> (Fn+1).
    /// </summary>
    public bool ExpectsReply { get; set; }

    /// <summary>HSMS session-correlation id; matches a reply to its originating primary.</summary>
    public int TransactionId { get; set; }

    /// <summary>
    /// Leaves Stream, Function and TransactionId at 0, Body null (empty) and ExpectsReply false.
    /// </summary>
    public SecsMessage()
    {
    }

    /// <summary>
    /// Nothing is validated: Stream, Function and a TransactionId of 0 are stored as given. The
    /// connection tests show that sending assigns a nonzero id.
    /// </summary>
    public SecsMessage(int stream, int function, SecsValue? body, bool wbit, int transactionId)
    {
        Stream = stream;
        Function = function;
        Body = body;
        ExpectsReply = wbit;
        TransactionId = transactionId;
    }

    /// <summary>Human-readable form, e.g. "S1F13 W (&lt;empty&gt;)".</summary>
    public override string ToString()
        => $"S{Stream}F{Function}{(ExpectsReply ? " W" : string.Empty)} ({Body?.ToString() ?? "<empty>"})";
}
