using System;
using GarnoNex.Secs.Values;

namespace GarnoNex.Secs.Sml;

/// <summary>
/// Thrown when SML text cannot be parsed back into a SECS-II body value.
/// </summary>
public sealed class SmlParseException : FormatException
{
    /// <summary>Parse position (0-based) at which the offending token was found.</summary>
    public int Position { get; }

    /// <summary>The literal text of the offending token.</summary>
    public string OffendingToken { get; }

    public SmlParseException(string message, int position, string offendingToken)
        : base(FormatMessage(message, position, offendingToken))
    {
        Position = position;
        // A null token is stored as empty, so this property is never null.
        OffendingToken = offendingToken ?? string.Empty;
    }

    private static string FormatMessage(string message, int position, string token)
    {
        // A null or empty token shows as "<EOF>" in the message, while the position still shows
        // the given number.
        string safe = string.IsNullOrEmpty(token) ? "<EOF>" : token;
        return $"{message} (at position {position}, token '{safe}')";
    }
}
