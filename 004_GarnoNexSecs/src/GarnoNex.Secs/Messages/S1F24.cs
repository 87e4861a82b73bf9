namespace GarnoNex.Secs.Messages;

/// <summary>
/// S1F24 – Collection Event Descriptions (equipment reply to S1F23).
/// The body is a LIST of <c>&lt;L {CEID, CEIDname, ...}&gt;</c> entries; each CEID may
/// carry a descriptive name.
/// </summary>
public sealed class S1F24 : SecsMessage
{
    /// <summary>
    /// Empty after construction. Only From fills it, and later changes to Body do not refresh it.
    /// </summary>
    public List<CollectionEventDescription> CollectionEventDescriptions { get; } = new List<CollectionEventDescription>();

    public S1F24()
    {
        Stream = 1;
        Function = 24;
    }

    /// <summary>
    /// Promotes a raw <c>S1F24</c> to a typed message, projecting the CEID/name
    /// pairs onto <see cref="CollectionEventDescriptions"/>.
    /// </summary>
    public static S1F24 From(SecsMessage message)
    {
        var typed = new S1F24
        {
            Stream = message.Stream,
            Function = message.Function,
            Body = message.Body,
            ExpectsReply = message.ExpectsReply,
            TransactionId = message.TransactionId,
        };

        // A body that is not a list leaves the collection empty rather than throwing.
        if (message.Body is GarnoNex.Secs.Values.LValue reports)
        {
            foreach (var item in reports.Value)
            {
                // Entries that are not lists, or hold fewer than two items, are skipped without
                // error. Items after the name are ignored.
                if (item is GarnoNex.Secs.Values.LValue report && report.Value.Count >= 2)
                {
                    typed.CollectionEventDescriptions.Add(new CollectionEventDescription
                    {
                        Id = SecsValueReader.ToUInt64(report.Value[0]),
                        Name = SecsValueReader.ToText(report.Value[1]),
                    });
                }
            }
        }

        return typed;
    }
}
