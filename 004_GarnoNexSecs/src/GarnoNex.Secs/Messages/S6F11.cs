namespace GarnoNex.Secs.Messages;

/// <summary>
/// S6F11 – Event Report Send (equipment to host).
/// Body shape: <c>&lt;L DATAID CEID &lt;L report...&gt;&gt;</c>.
/// This decoder surfaces the embedded collection-event id on <see cref="CollectionEventId"/>
/// and exposes the report payload on the inherited <see cref="SecsMessage.Body"/>.
/// </summary>
public sealed class S6F11 : SecsMessage
{
    /// <summary>
    /// CEID reported by the equipment.
    /// </summary>
    public ulong CollectionEventId { get; set; }

    public S6F11()
    {
        Stream = 6;
        Function = 11;
        // From overwrites this with the source message's own flag.
        ExpectsReply = true;
    }

    /// <summary>
    /// Promotes a raw <c>S6F11</c> to a typed message, lifting the CEID out of the
    /// body so callers can route on it without re-walking the item tree.
    /// </summary>
    public static S6F11 From(SecsMessage message)
    {
        var typed = new S6F11
        {
            Stream = message.Stream,
            Function = message.Function,
            Body = message.Body,
            ExpectsReply = message.ExpectsReply,
            TransactionId = message.TransactionId,
        };

        if (message.Body is GarnoNex.Secs.Values.LValue outer &&
            outer.Value.Count >= 2)
        {
            // Index 1 because index 0 is DATAID. A non-list or shorter body leaves
            // CollectionEventId at 0, which looks the same as a reported CEID 0.
            typed.CollectionEventId = SecsValueReader.ToUInt64(outer.Value[1]);
        }

        return typed;
    }
}
