/*
 * Builds a machine identity from local network adapters so licence files can be bound to one
 * computer. GetAdapters enumerates interfaces, keeps only adapters that are up and look physical,
 * and formats each MAC both as colon-separated hex and as a separator-free upper-case Security ID.
 * The first Ethernet or Gigabit Ethernet candidate is flagged preferred and moved to the front of
 * the list. The other public members all work from that list, and ToSecurityId normalises any
 * incoming ID so comparisons ignore separators and case.
 */
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;

namespace GarnoNex.SECSHost.Licensing;

/// <summary>
/// Microsoft Windows network adapter identity for licence Security ID binding.
/// </summary>
public static class MachineIdentity
{
    /// <summary>
    /// Matches the three separators ToSecurityId strips: colon, hyphen and dot.
    /// </summary>
    private static readonly Regex MacSeparatorPattern = new(@"[:\-\.]", RegexOptions.Compiled);

    /// <summary>
    /// Returns the preferred adapter Security ID (hex, no separators) for this machine.
    /// </summary>
    public static string? GetPreferredSecurityId() =>
        GetPreferredAdapter()?.SecurityId;

    /// <summary>
    /// Local network adapter candidates, preferred ethernet first.
    /// </summary>
    public static IReadOnlyList<AdapterInfo> GetAdapters()
    {
        // Holds non-preferred candidates in enumeration order; the preferred one is kept apart and
        // inserted at index 0 at the end.
        var list = new List<AdapterInfo>();
        AdapterInfo? preferred = null;

        foreach (var nic in NetworkInterface.GetAllNetworkInterfaces())
        {
            if (!IsCandidate(nic))
                continue;

            var physical = nic.GetPhysicalAddress();
            if (physical is null)
                continue;

            var bytes = physical.GetAddressBytes();
            // Skips adapters with no address or an all-zero address, since those cannot identify
            // the machine.
            if (bytes.Length == 0 || bytes.All(b => b == 0))
                continue;

            var mac = FormatMac(bytes);
            // Example: bytes 0A 1B 2C 3D 4E 5F give MacAddress "0A:1B:2C:3D:4E:5F" and SecurityId
            // "0A1B2C3D4E5F".
            var securityId = ToSecurityId(mac);
            var adapter = new AdapterInfo
            {
                Name = nic.Name,
                MacAddress = mac,
                SecurityId = securityId,
                IsPreferred = false
            };

            // Only the first Ethernet-type adapter found becomes preferred; later Ethernet
            // adapters are added to the list with IsPreferred false.
            if (preferred is null && IsPreferredEthernet(nic))
            {
                preferred = new AdapterInfo
                {
                    Name = nic.Name,
                    MacAddress = mac,
                    SecurityId = securityId,
                    IsPreferred = true
                };
                // Skips the Add below so the preferred adapter appears once, at the front.
                continue;
            }

            list.Add(adapter);
        }

        if (preferred is not null)
            list.Insert(0, preferred);

        return list;
    }

    /// <summary>
    /// Converts a colon-separated MAC into a SecsHost Security ID.
    /// </summary>
    public static string ToSecurityId(string macOrSecurityId) =>
        MacSeparatorPattern.Replace(macOrSecurityId, string.Empty).ToUpperInvariant();

    /// <summary>
    /// True when <paramref name="securityId"/> matches any local network adapter.
    /// </summary>
    public static bool MatchesLocalMachine(string securityId)
    {
        // Blank input is rejected up front rather than normalised to an empty string.
        if (string.IsNullOrWhiteSpace(securityId))
            return false;

        // Normalising lets "0a-1b-2c-3d-4e-5f" match a stored "0A1B2C3D4E5F"; every current
        // candidate is checked, not just the preferred one, but adapters that are down or filtered
        // out never match.
        var target = ToSecurityId(securityId);
        return GetAdapters().Any(a =>
            string.Equals(a.SecurityId, target, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Returns the flagged adapter, otherwise the first candidate, or null when there are no
    /// candidates at all.
    /// </summary>
    private static AdapterInfo? GetPreferredAdapter() =>
        GetAdapters().FirstOrDefault(a => a.IsPreferred) ?? GetAdapters().FirstOrDefault();

    private static bool IsCandidate(NetworkInterface nic)
    {
        if (nic.OperationalStatus != OperationalStatus.Up)
            return false;

        if (nic.NetworkInterfaceType is NetworkInterfaceType.Ppp or
            NetworkInterfaceType.Loopback or
            NetworkInterfaceType.Tunnel)
            return false;

        var description = nic.Description ?? string.Empty;
        // Case-insensitive substring checks on the description exclude virtual, hypervisor and
        // Bluetooth adapters even when their interface type looks ordinary.
        if (description.IndexOf("virtual", StringComparison.OrdinalIgnoreCase) >= 0 ||
            description.IndexOf("hyper-v", StringComparison.OrdinalIgnoreCase) >= 0 ||
            description.IndexOf("vmware", StringComparison.OrdinalIgnoreCase) >= 0 ||
            description.IndexOf("vethernet", StringComparison.OrdinalIgnoreCase) >= 0 ||
            description.IndexOf("bluetooth", StringComparison.OrdinalIgnoreCase) >= 0)
            return false;

        return true;
    }

    private static bool IsPreferredEthernet(NetworkInterface nic) =>
        nic.NetworkInterfaceType is NetworkInterfaceType.Ethernet or
            NetworkInterfaceType.GigabitEthernet;

    private static string FormatMac(byte[] bytes) =>
        string.Join(":", bytes.Select(b => b.ToString("X2")));

    /// <summary>
    /// Snapshot of one candidate adapter as shown to callers and licence status displays.
    /// </summary>
    public sealed class AdapterInfo
    {
        public string Name { get; init; } = string.Empty;

        public string MacAddress { get; init; } = string.Empty;

        public string SecurityId { get; init; } = string.Empty;

        public bool IsPreferred { get; init; }
    }
}
