using GarnoNex.Secs.Values;

namespace GarnoNex.Secs.Messages;

/// <summary>
/// S1F23 – Collection Event Request (host to equipment, empty list body).
/// The host requests the equipment's Collection Event Descriptions
/// (CEIDs and their names). The reply is an S1F24 LIST of
/// <c>&lt;L {CEID, CEIDname}&gt;</c>.
/// </summary>
public sealed class S1F23 : SecsMessage
{
    public S1F23()
    {
        Stream = 1;
        Function = 23;
        ExpectsReply = true;
        // The body is an empty list item rather than null; the request carries no CEIDs.
        Body = new LValue();
    }
}
