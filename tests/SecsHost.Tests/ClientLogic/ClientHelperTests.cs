/*
 * Checks three pieces of client logic without the UI: where the MCP link-owner hint is stored and
 * read back, the order in which templates sort, and how equipment-constant namelist entries are
 * mapped from (type, value) pairs.
 */
using FactoryHostClient.Wpf.Helpers;
using FactoryHostClient.Wpf.Services;
using FactoryHostClient.Wpf.ViewModels;
using GarnoNex.SECSHost;

namespace SecsHost.Tests.ClientLogic;

public class ClientHelperTests
{
    [Fact]
    public void The_link_owner_hint_is_kept_in_the_data_directory()
    {
        using var host = new TestHost();
        // AppServices.Current is static; pointing it at this host makes the hint store use the
        // host's data folder.
        AppServices.Current = host.Provider;
        // With no file saved yet, Load returns an Idle owner.
        Assert.Equal(McpLinkOwnerValues.Idle, McpLinkOwnerHintStore.Load().Owner);

        McpLinkOwnerHintStore.Save(new McpLinkOwnerHint { Owner = McpLinkOwnerValues.Mcp, YieldedConnectionName = "EQ" });
        Assert.Equal(Path.Combine(host.Dir, "data", McpLinkOwnerHintStore.FileName), McpLinkOwnerHintStore.FilePath);
        var hint = McpLinkOwnerHintStore.Load();
        Assert.Equal((McpLinkOwnerValues.Mcp, "EQ"), (hint.Owner, hint.YieldedConnectionName));
    }

    [Fact]
    public void Templates_sort_by_stream_then_function_as_numbers_then_name()
    {
        var templates = new[] { "S10F1 a", "S2F41 a", "S2F3 b", "S2F3 a", "S1F13 a" }
            .Select(s => new MessageTemplateSample { StreamFunction = s.Split(' ')[0], Name = s }).ToList();
        // Numbers are compared, not text: as text "S10F1" sorts before "S1F13" (because '0' <
        // 'F'), but stream 10 comes after streams 1 and 2; the two S2F3 entries are then ordered
        // by name.
        templates.Sort(new StreamFunctionComparer().Compare);
        Assert.Equal(["S1F13 a", "S2F3 a", "S2F3 b", "S2F41 a", "S10F1 a"], templates.Select(t => t.Name));
    }

    [Fact]
    public void Equipment_constant_namelist_entries_are_mapped_with_or_without_a_leading_count()
    {
        (string, string)[] plain = [("U4", "7"), ("A", "Speed"), ("U4", "0"), ("U4", "9"), ("U4", "3"), ("A", "rpm")];
        // Six fields map to ECID 7, name, min 0, max 9, default 3 and units, with status OK.
        var entry = SecsEcNamelistParser.TryMapEntry(plain, 0)!;
        Assert.Equal(("7", "Speed", "0", "9", "3", "rpm", "OK"), (entry.Ecid, entry.Name, entry.Min, entry.Max, entry.Default, entry.Units, entry.Status));

        (string, string)[] counted = [("U1", "5"), ("A", "EC7"), ("A", "Speed"), ("U4", "0"), ("U4", "9"), ("U4", "3")];
        // U1 5 is taken as a leading count and skipped, so ECID is "EC7" and the default is 3;
        // only five fields follow it, so Units is empty.
        entry = SecsEcNamelistParser.TryMapEntry(counted, 1)!;
        Assert.Equal(("EC7", "Speed", "3", ""), (entry.Ecid, entry.Name, entry.Default, entry.Units));
        // Two fields fill only ECID and name, which gives the status Partial.
        Assert.Equal("Partial", SecsEcNamelistParser.TryMapEntry([("U4", "7"), ("A", "Speed")], 2)!.Status);

        // ECID 4 in a five-field entry is an ECID, not a leading count.
        entry = SecsEcNamelistParser.TryMapEntry([("U4", "4"), ("A", "Speed"), ("U4", "0"), ("U4", "9"), ("U4", "3")], 3)!;
        // Here a U4 4 heads five fields and is kept as the ECID, unlike the U1 count above, so
        // Default comes from the fifth field.
        Assert.Equal(("4", "Speed", "3"), (entry.Ecid, entry.Name, entry.Default));
    }
}
