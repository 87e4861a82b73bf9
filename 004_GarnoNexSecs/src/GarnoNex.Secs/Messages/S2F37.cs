using GarnoNex.Secs.Values;

namespace GarnoNex.Secs.Messages;

/// <summary>
/// S2F37 – Enable/Disable events for S6Fn reporting (host to equipment).
/// Per SEMI E30 the body is a two-item list:
/// <c>&lt;L &lt;BOOLEAN enable&gt; &lt;L ceid-list&gt;&gt;</c>.
/// An empty CEID list (<c>&lt;L &gt;</c>) applies the enable flag to all events.
/// </summary>
public sealed class S2F37 : SecsMessage
{
    private bool _enable;

    /// <summary>
    /// When <c>true</c> the equipment enables event reporting (S6Fn),
    /// when <c>false</c> it disables it. Applies to all event IDs because
    /// the CEID list is supplied empty.
    /// </summary>
    public bool Enable
    {
        get => _enable;
        set
        {
            _enable = value;
            // The body is rebuilt on every set so it always matches Enable. Assigning Body
            // directly would let the two diverge.
            Body = BuildBody(_enable);
        }
    }

    public S2F37()
    {
        Stream = 2;
        Function = 37;
        ExpectsReply = true;
        // Built without the setter. It matches the false default of _enable.
        Body = BuildBody(false);
    }

    private static SecsValue BuildBody(bool enable)
    {
        return new LValue(new List<SecsValue>
        {
            new BoValue(enable),
            new LValue(),
        });
    }
}
