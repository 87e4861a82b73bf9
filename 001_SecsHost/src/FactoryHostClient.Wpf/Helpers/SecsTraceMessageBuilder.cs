/*
 * Builds the S2F23 body from form strings: TRID, DSPER, TOTSMP, REPGSZ and an SVID list, each with
 * a default for blank or invalid input. These are packed into one "TraceParameters" list whose
 * five children have fixed OrderPositions 0 to 4. SVIDs are parsed by
 * SecsReportMessageBuilder.ParseU4List, and the private ParseU4OrDefault here behaves like the one
 * in that class.
 */
using System.Globalization;
using FactoryHostClient.Wpf.Models;

namespace FactoryHostClient.Wpf.Helpers;

public static class SecsTraceMessageBuilder
{
    public static List<SecsMessageBodyDto> BuildS2F23(
        string tridRaw,
        string dsperRaw,
        string totsmpRaw,
        string repgszRaw,
        string svidsRaw)
    {
        var trid = ParseU4OrDefault(tridRaw, 1u);
        // DSPER stays text and is sent as an "A" item. After trimming, any surrounding double or
        // single quotes are removed, so "'000010'" becomes 000010, and blank input gives "000001";
        // its digits are not checked.
        var dsper = string.IsNullOrWhiteSpace(dsperRaw) ? "000001" : dsperRaw.Trim().Trim('"', '\'');
        // TOTSMP falls back to 10 and REPGSZ to 1 when blank or unparsable.
        var totsmp = ParseU4OrDefault(totsmpRaw, 10u);
        var repgsz = ParseU4OrDefault(repgszRaw, 1u);
        var svids = SecsReportMessageBuilder.ParseU4List(svidsRaw);
        // An empty or fully unparsable SVID list is replaced with SVID 1, so the trace always
        // names at least one variable.
        if (svids.Count == 0)
        {
            svids.Add(1u);
        }

        return
        [
            new SecsMessageBodyDto
            {
                Label = "TraceParameters",
                OrderPosition = 0,
                DataType = "L",
                Value = new List<SecsMessageBodyDto>
                {
                    new SecsMessageBodyDto { Label = "TRID", OrderPosition = 0, DataType = "U4", Value = trid },
                    new SecsMessageBodyDto { Label = "DSPER", OrderPosition = 1, DataType = "A", Value = dsper },
                    new SecsMessageBodyDto { Label = "TOTSMP", OrderPosition = 2, DataType = "U4", Value = totsmp },
                    new SecsMessageBodyDto { Label = "REPGSZ", OrderPosition = 3, DataType = "U4", Value = repgsz },
                    new SecsMessageBodyDto
                    {
                        Label = "SVIDList",
                        OrderPosition = 4,
                        DataType = "L",
                        Value = svids.Select((id, idx) => new SecsMessageBodyDto
                        {
                            Label = "SVID",
                            OrderPosition = idx,
                            DataType = "U4",
                            Value = id
                        }).ToList()
                    }
                }
            }
        ];
    }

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
}
