namespace SyleRen.Core.SecsGem;

/// <summary>
/// One decoded SECS-II item: the format code tells you what produced it, and
/// <see cref="Value"/> holds the natural .NET representation for that format
/// (use <c>GetType()</c> + <see cref="Format"/> to decide how to cast).
/// </summary>
public sealed class Secs2Item
{
    public Secs2Format Format { get; set; }

    /// <summary>
    /// ASCII &#8594; string; Binary &#8594; <c>byte[]</c>; Boolean &#8594; <c>bool</c> or <c>List&lt;bool&gt;</c>;
    /// Integer &#8594; <c>long</c> or <c>List&lt;long&gt;</c>; Floating &#8594; <c>double</c> or <c>List&lt;double&gt;</c>;
    /// List &#8594; <c>List&lt;Secs2Item&gt;</c>.
    /// </summary>
    public object? Value { get; set; }

    /// <summary>
    /// Set by whoever fills the item. ToString prints this value rather than counting Value, so the
    /// two must agree.
    /// </summary>
    public int Count { get; set; }

    public override string ToString()
    {
        if (Value == null)
            return $"<{Format}:null>";

        // Lists stay compact — dumping every S1F3 status var onto the console is useless.
        if (Format == Secs2Format.List && Value is System.Collections.Generic.List<Secs2Item>)
            return $"<L[{Count}]>";

        // Strings are excluded because they would enumerate char by char. byte[] takes this branch
        // and prints each byte as a number.
        if (Value is System.Collections.IEnumerable enumerable and not string)
        {
            var joined = new System.Collections.Generic.List<string>();
            foreach (var v in enumerable)
                joined.Add(v?.ToString() ?? "null");
            return $"<{Format}[{Count}]:{string.Join(", ", joined)}>";
        }

        return $"<{Format}:{Value}>";
    }
}
