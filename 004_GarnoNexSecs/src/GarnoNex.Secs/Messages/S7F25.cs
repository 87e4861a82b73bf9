using GarnoNex.Secs.Values;

namespace GarnoNex.Secs.Messages;

/// <summary>
/// S7F25 – Formatted process program (recipe) request; a reply is expected.
/// </summary>
public sealed class S7F25 : SecsMessage
{
    private string _recipeName = string.Empty;

    /// <summary>
    /// Recipe name – the body of the S7F25 (ASCII item).
    /// </summary>
    public string RecipeName
    {
        get => _recipeName;
        set
        {
            // Null becomes an empty string, so Body always holds an A item.
            _recipeName = value ?? string.Empty;
            Body = new AValue(_recipeName);
        }
    }

    public S7F25()
    {
        Stream = 7;
        Function = 25;
        ExpectsReply = true;
        // Set directly rather than through RecipeName. The two start in step because _recipeName
        // is also empty.
        Body = new AValue(string.Empty);
    }
}
