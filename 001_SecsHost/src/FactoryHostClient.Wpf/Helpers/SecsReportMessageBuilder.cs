/*
 * Turns free-text form input into nested SecsMessageBodyDto trees for the S2F33, S2F35 and S2F37
 * message bodies. Each public builder parses its raw strings with ParseU4OrDefault, ParseU4List or
 * ParseCeed. Blank or unparsable input falls back to a default instead of throwing. The builder
 * then assembles a fixed list structure whose leaves carry item type codes such as "U4", "L" or
 * "Bo". BuildU4Items turns a parsed id list into ordered U4 leaves, and the public ParseU4List is
 * also reused by the trace builder.
 */
using System.Globalization;
using FactoryHostClient.Wpf.Models;

namespace FactoryHostClient.Wpf.Helpers;

public static class SecsReportMessageBuilder
{
    public static List<SecsMessageBodyDto> BuildS2F33(string dataIdRaw, string rptidRaw, string vidsRaw)
    {
        // A blank or non-numeric DATAID becomes 0, and RPTID falls back to 1.
        var dataId = ParseU4OrDefault(dataIdRaw, 0u);
        var rptid = ParseU4OrDefault(rptidRaw, 1u);
        // Unlike BuildS2F35, an empty VID list is kept as it is, so the report is defined with an
        // empty VIDList.
        var vids = ParseU4List(vidsRaw);

        return
        [
            new SecsMessageBodyDto
            {
                // The outer list holds DATAID and a ReportList with exactly one ReportDef, so each
                // call defines a single report; OrderPosition numbers siblings from 0 within their
                // parent list.
                Label = "ReportDefinitions",
                OrderPosition = 0,
                DataType = "L",
                Value = new List<SecsMessageBodyDto>
                {
                    new SecsMessageBodyDto { Label = "DATAID", OrderPosition = 0, DataType = "U4", Value = dataId },
                    new SecsMessageBodyDto
                    {
                        Label = "ReportList",
                        OrderPosition = 1,
                        DataType = "L",
                        Value = new List<SecsMessageBodyDto>
                        {
                            new SecsMessageBodyDto
                            {
                                Label = "ReportDef",
                                OrderPosition = 0,
                                DataType = "L",
                                Value = new List<SecsMessageBodyDto>
                                {
                                    new SecsMessageBodyDto { Label = "RPTID", OrderPosition = 0, DataType = "U4", Value = rptid },
                                    new SecsMessageBodyDto { Label = "VIDList", OrderPosition = 1, DataType = "L", Value = BuildU4Items(vids, "VID") }
                                }
                            }
                        }
                    }
                }
            }
        ];
    }

    public static List<SecsMessageBodyDto> BuildS2F35(string dataIdRaw, string ceidRaw, string rptidsRaw)
    {
        var dataId = ParseU4OrDefault(dataIdRaw, 0u);
        // CEID defaults to 2001 when blank or unparsable.
        var ceid = ParseU4OrDefault(ceidRaw, 2001u);
        var rptids = ParseU4List(rptidsRaw);
        // An empty report list is replaced with RPTID 1, so the event link always names at least
        // one report; input such as "abc" or "<empty list>" also ends up as [1].
        if (rptids.Count == 0)
        {
            rptids.Add(1u);
        }

        return
        [
            new SecsMessageBodyDto
            {
                // Same shape as BuildS2F33: DATAID plus a one-entry LinkList that ties one CEID to
                // its RPTIDs.
                Label = "EventLinks",
                OrderPosition = 0,
                DataType = "L",
                Value = new List<SecsMessageBodyDto>
                {
                    new SecsMessageBodyDto { Label = "DATAID", OrderPosition = 0, DataType = "U4", Value = dataId },
                    new SecsMessageBodyDto
                    {
                        Label = "LinkList",
                        OrderPosition = 1,
                        DataType = "L",
                        Value = new List<SecsMessageBodyDto>
                        {
                            new SecsMessageBodyDto
                            {
                                Label = "EventLink",
                                OrderPosition = 0,
                                DataType = "L",
                                Value = new List<SecsMessageBodyDto>
                                {
                                    new SecsMessageBodyDto { Label = "CEID", OrderPosition = 0, DataType = "U4", Value = ceid },
                                    new SecsMessageBodyDto { Label = "RPTIDList", OrderPosition = 1, DataType = "L", Value = BuildU4Items(rptids, "RPTID") }
                                }
                            }
                        }
                    }
                }
            }
        ];
    }

    public static List<SecsMessageBodyDto> BuildS2F37(string ceedRaw, string ceidsRaw)
    {
        var ceed = ParseCeed(ceedRaw);
        // An empty CEID list is sent as an empty CEIDList, with no default added.
        var ceids = ParseU4List(ceidsRaw);

        return
        [
            new SecsMessageBodyDto
            {
                Label = "EnableDisableParameters",
                OrderPosition = 0,
                DataType = "L",
                Value = new List<SecsMessageBodyDto>
                {
                    new SecsMessageBodyDto { Label = "CEED", OrderPosition = 0, DataType = "Bo", Value = ceed },
                    new SecsMessageBodyDto { Label = "CEIDList", OrderPosition = 1, DataType = "L", Value = BuildU4Items(ceids, "CEID") }
                }
            }
        ];
    }

    /// <summary>
    /// Blank input and any word outside the two lists below give true, so only FALSE, 0, NO,
    /// DISABLE or DISABLED (case-insensitive after trimming) yield false; "off", for example,
    /// returns true.
    /// </summary>
    public static bool ParseCeed(string? raw)
    {
        if (string.IsNullOrWhiteSpace(raw))
        {
            return true;
        }

        var value = raw.Trim();
        if (value.Equals("TRUE", StringComparison.OrdinalIgnoreCase) ||
            value.Equals("1", StringComparison.Ordinal) ||
            value.Equals("YES", StringComparison.OrdinalIgnoreCase) ||
            value.Equals("ENABLE", StringComparison.OrdinalIgnoreCase) ||
            value.Equals("ENABLED", StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        if (value.Equals("FALSE", StringComparison.OrdinalIgnoreCase) ||
            value.Equals("0", StringComparison.Ordinal) ||
            value.Equals("NO", StringComparison.OrdinalIgnoreCase) ||
            value.Equals("DISABLE", StringComparison.OrdinalIgnoreCase) ||
            value.Equals("DISABLED", StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        return true;
    }

    public static List<uint> ParseU4List(string? raw)
    {
        // The literal "<empty list>", in any case, is treated like blank input.
        if (string.IsNullOrWhiteSpace(raw) || raw.Equals("<empty list>", StringComparison.OrdinalIgnoreCase))
        {
            return [];
        }

        // Commas, semicolons and whitespace all separate ids, and tokens that fail unsigned
        // parsing (negative, fractional, over-range or words) are dropped silently, so "10, 20;abc
        // -5 30" gives [10, 20, 30]; order and duplicates are kept.
        var tokens = raw.Split([',', ';', ' ', '\t', '\r', '\n'], StringSplitOptions.RemoveEmptyEntries);
        return tokens
            .Select(token => uint.TryParse(token.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value)
                ? value
                : (uint?)null)
            .Where(u => u.HasValue)
            .Select(u => u!.Value)
            .ToList();
    }

    /// <summary>
    /// Trims, then parses with invariant culture, so " 7 " gives 7 while "x", "-1" or blank give
    /// defaultValue.
    /// </summary>
    private static uint ParseU4OrDefault(string? raw, uint defaultValue)
    {
        if (string.IsNullOrWhiteSpace(raw))
        {
            return defaultValue;
        }

        return uint.TryParse(raw.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var parsed)
            ? parsed
            : defaultValue;
    }

    /// <summary>
    /// Each id becomes a U4 leaf with the given label and its list index as OrderPosition, so [5,
    /// 9] gives positions 0 and 1; an empty list gives no items.
    /// </summary>
    private static List<SecsMessageBodyDto> BuildU4Items(IReadOnlyList<uint> ids, string label)
    {
        return ids
            .Select((id, idx) => new SecsMessageBodyDto
            {
                Label = label,
                OrderPosition = idx,
                DataType = "U4",
                Value = id
            })
            .ToList();
    }
}
