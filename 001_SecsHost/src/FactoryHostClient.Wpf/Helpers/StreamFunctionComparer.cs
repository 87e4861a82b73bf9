/*
 * Orders objects for a non-generic sort. MessageTemplateSample items are sorted by the stream and
 * function numbers parsed from StreamFunction, then by Name ignoring case, and any other object
 * sorts ahead of a sample.
 */
using System.Collections;
using System.Text.RegularExpressions;
using FactoryHostClient.Wpf.ViewModels;

namespace FactoryHostClient.Wpf.Helpers;

/// <summary>
/// Sorts templates by stream then function (numeric), then name.
/// </summary>
public sealed class StreamFunctionComparer : IComparer
{
    private static readonly Regex StreamFunctionPattern = new(@"^S(\d+)F(\d+)", RegexOptions.Compiled | RegexOptions.IgnoreCase);

    public int Compare(object? x, object? y)
    {
        if (ReferenceEquals(x, y))
        {
            return 0;
        }

        if (x is not MessageTemplateSample a)
        {
            // Two non-sample objects compare as equal.
            return y is MessageTemplateSample ? -1 : 0;
        }

        if (y is not MessageTemplateSample b)
        {
            return 1;
        }

        ParseStreamFunction(a.StreamFunction, out var aStream, out var aFunction);
        ParseStreamFunction(b.StreamFunction, out var bStream, out var bFunction);
        // Numbers compare as integers, so S2F33 sorts before S10F1, where a plain string
        // comparison would put "S10" first.
        var streamCompare = aStream.CompareTo(bStream);
        if (streamCompare != 0)
        {
            return streamCompare;
        }

        var functionCompare = aFunction.CompareTo(bFunction);
        if (functionCompare != 0)
        {
            return functionCompare;
        }

        return string.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// The pattern is anchored at the start, so "S6F11 Event" parses to 6 and 11; text that does
    /// not match leaves both at 0, which places it before S1 entries.
    /// </summary>
    private static void ParseStreamFunction(string streamFunction, out int stream, out int function)
    {
        stream = 0;
        function = 0;
        var match = StreamFunctionPattern.Match(streamFunction ?? string.Empty);
        if (!match.Success)
        {
            return;
        }

        int.TryParse(match.Groups[1].Value, out stream);
        int.TryParse(match.Groups[2].Value, out function);
    }
}
