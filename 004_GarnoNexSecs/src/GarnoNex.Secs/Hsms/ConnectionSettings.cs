/*
 * Holds HSMS connection parameters with built-in defaults and builds them from one comma-separated
 * string. CreateFromString checks only that the string is non-blank and has enough fields. Each
 * field then goes through a small helper that falls back to a default instead of throwing, so a
 * malformed value keeps the default rather than failing the whole string.
 */
using System;
using System.Globalization;

namespace GarnoNex.Secs.Hsms;

public sealed class ConnectionSettings
{
    public string IpAddress { get; set; } = "127.0.0.1";
    public int Port { get; set; }
    public ushort DeviceId { get; set; }
    public HsmsConnectionMode Mode { get; set; }
    /// <summary>
    /// These timer defaults remain when the string omits a timer field or gives an unusable one; Ms
    /// also keeps them for zero or negative values.
    /// </summary>
    public TimeSpan T3Reply { get; set; } = TimeSpan.FromSeconds(45);
    public TimeSpan T5ConnectSeparation { get; set; } = TimeSpan.FromSeconds(10);
    public TimeSpan T6Control { get; set; } = TimeSpan.FromSeconds(5);
    public TimeSpan T7NotSelected { get; set; } = TimeSpan.FromSeconds(10);
    public TimeSpan T8NetworkIntercharacter { get; set; } = TimeSpan.FromSeconds(5);
    public int RetryLimit { get; set; } = 3;

    /// <summary>
    /// Parses an HSMS connection string of the form
    /// <c>"HSMS,DeviceId,Mode,IP,Port,T3,T5,T6,T7,T8,RetryLimit"</c>
    /// (T3..T8 in milliseconds; optional trailing T3..RetryLimit fields). The leading
    /// field is not interpreted; this method picks the
    /// remaining fields off the comma-separated tail.
    /// </summary>
    public static ConnectionSettings CreateFromString(string settings)
    {
        if (string.IsNullOrWhiteSpace(settings))
        {
            throw new ArgumentException("Connection settings string is empty.", nameof(settings));
        }

        // Fields are split with no quoting support, and the parse helpers trim each one. parts[0]
        // is never read, and fields past index 10 are ignored.
        string[] parts = settings.Split(',');
        // Only the first five fields are required. The rest are applied by position, so a timer
        // can be set only if every earlier field is present; RetryLimit, for example, needs all
        // eleven fields.
        if (parts.Length < 5)
        {
            throw new FormatException(
                $"Connection settings '{settings}' has too few fields (need at least HSMS,DeviceId,Mode,IP,Port).");
        }

        // Any mode word other than Passive, including a blank one, selects Active. A missing or
        // unparsable port gives 5000 here, whereas the property's own default is 0.
        ConnectionSettings s = new ConnectionSettings
        {
            DeviceId = ParseUShort(parts[1], 0),
            Mode = parts[2].Trim().Equals("Passive", StringComparison.OrdinalIgnoreCase)
                ? HsmsConnectionMode.Passive
                : HsmsConnectionMode.Active,
            IpAddress = string.IsNullOrWhiteSpace(parts[3]) ? "127.0.0.1" : parts[3].Trim(),
            Port = ParseInt(parts[4], 5000)
        };

        if (parts.Length > 5)
        {
            s.T3Reply = Ms(parts[5], s.T3Reply);
        }
        if (parts.Length > 6)
        {
            s.T5ConnectSeparation = Ms(parts[6], s.T5ConnectSeparation);
        }
        if (parts.Length > 7)
        {
            s.T6Control = Ms(parts[7], s.T6Control);
        }
        if (parts.Length > 8)
        {
            s.T7NotSelected = Ms(parts[8], s.T7NotSelected);
        }
        if (parts.Length > 9)
        {
            s.T8NetworkIntercharacter = Ms(parts[9], s.T8NetworkIntercharacter);
        }
        if (parts.Length > 10)
        {
            s.RetryLimit = ParseInt(parts[10], s.RetryLimit);
        }

        return s;
    }

    /// <summary>
    /// "30000" gives 30 seconds, while "0", "-5" or "abc" return the fallback.
    /// </summary>
    private static TimeSpan Ms(string field, TimeSpan fallback)
    {
        if (!int.TryParse(field.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int v) || v <= 0)
        {
            return fallback;
        }
        return TimeSpan.FromMilliseconds(v);
    }

    /// <summary>
    /// Values outside 0..65535, such as "70000" or "-1", fail TryParse and give the fallback.
    /// </summary>
    private static ushort ParseUShort(string field, ushort fallback)
    {
        return ushort.TryParse(field.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out ushort v) ? v : fallback;
    }

    private static int ParseInt(string field, int fallback)
    {
        return int.TryParse(field.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int v) ? v : fallback;
    }

}
