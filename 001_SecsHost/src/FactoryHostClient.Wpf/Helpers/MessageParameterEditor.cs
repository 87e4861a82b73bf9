/*
 * Turns SECS message templates into editable parameter rows kept in the observable Parameters
 * collection, and turns the edited rows back into nested message body DTOs. ApplyTemplate clears
 * and refills Parameters for one stream function: fixed rows for S2F23, S2F33, S2F35 and S2F37,
 * otherwise rows derived from the template bodies, with list containers skipped and hints and
 * defaults added. BuildParameterValues later reads those same rows by case-insensitive name
 * substring and sends them to a per-function builder or to a flat conversion. Because the two
 * methods share Parameters, a build must follow an ApplyTemplate for the same stream function, and
 * the row names written there must still contain the keys the builders search for. The static
 * helpers TemplateBodiesToMessageBodies and ConvertTemplateBody turn a stored template's
 * parent/child rows into message bodies.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using FactoryHostBackEnd.Helpers;
using FactoryHostClient.Wpf.Models;

namespace FactoryHostClient.Wpf.Helpers;

/// <summary>
/// Infrastructure-level helper for generic SECS message parameter editing.
/// Applies to any template regardless of stream function, parameter count, or data types.
/// </summary>
public sealed class MessageParameterEditor
{
    /// <summary>SECS-II functions with dedicated WPF body builders.</summary>
    private static readonly HashSet<string> ConfiguredStreamFunctions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
    {
        "S1F3", "S1F11", "S1F19", "S2F13", "S2F15", "S2F23", "S2F29", "S2F33", "S2F35", "S2F37",
        "S5F3", "S10F3"
    };

    /// <summary>Header-only functions that have no message body parameters.</summary>
    private static readonly HashSet<string> HeaderOnlyStreamFunctions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
    {
        "S1F1", "S1F13", "S1F17"
    };

    /// <summary>
    /// Shared state between ApplyTemplate, the user's edits to each row's Value, and the Build*
    /// methods. Builders locate rows by substring of Name, so the label-plus-hint text is
    /// load-bearing.
    /// </summary>
    public ObservableCollection<ParameterSample> Parameters { get; } = new ObservableCollection<ParameterSample>();

    /// <summary>
    /// Null or whitespace input returns false before the lookup. The configured set names exactly
    /// the twelve functions that BuildParameterValues routes to a dedicated builder, though the set
    /// matches case-insensitively.
    /// </summary>
    public static bool RequiresConfiguration(string streamFunction)
    {
        return !string.IsNullOrWhiteSpace(streamFunction) && ConfiguredStreamFunctions.Contains(streamFunction);
    }

    /// <summary>
    /// Same guard as RequiresConfiguration, against the header-only set. S1F1, for example, returns
    /// true, and an empty string returns false.
    /// </summary>
    public static bool IsHeaderOnly(string streamFunction)
    {
        return !string.IsNullOrWhiteSpace(streamFunction) && HeaderOnlyStreamFunctions.Contains(streamFunction);
    }

    /// <summary>
    /// A null or empty Value list gives an empty result. Parent links compare ParentId with the
    /// parent's OrderPosition, not with any id. A child therefore appears twice: nested inside its
    /// parent's Value by ConvertTemplateBody, and again as its own entry. Example: a root L at
    /// position 0 with children at 1 and 2 (ParentId 0) yields [L(0) holding 1 and 2, item 1, item
    /// 2].
    /// </summary>
    public static List<SecsMessageBodyDto> TemplateBodiesToMessageBodies(SecsTemplateDto template)
    {
        List<SecsMessageBodyDto> result = new List<SecsMessageBodyDto>();
        if (template.Value == null || template.Value.Count == 0)
        {
            return result;
        }

        // Roots are bodies with no ParentId, taken in position order. Each root is followed
        // directly by its first-level children, and this pass does no duplicate check.
        foreach (SecsTemplateBodyDto body in template.Value.Where(b => !b.ParentId.HasValue).OrderBy(b => b.OrderPosition).ToList())
        {
            result.Add(ConvertTemplateBody(body, template.Value));
            foreach (SecsTemplateBodyDto item in template.Value.Where(c => c.ParentId == body.OrderPosition).OrderBy(c => c.OrderPosition).ToList())
            {
                result.Add(ConvertTemplateBody(item, template.Value));
            }
        }

        // Catch-up pass for bodies not yet emitted, such as grandchildren or rows whose ParentId
        // matches no root. It skips any body whose OrderPosition is already present, so a second
        // body sharing a position is dropped here.
        foreach (SecsTemplateBodyDto body in template.Value.OrderBy(b => b.OrderPosition).ToList())
        {
            if (!result.Any(existing => existing.OrderPosition == body.OrderPosition))
            {
                result.Add(ConvertTemplateBody(body, template.Value));
            }
        }

        // The final sort by OrderPosition discards the root-then-children grouping built above.
        return result.OrderBy(b => b.OrderPosition).ToList();
    }

    /// <summary>
    /// Apply template to editable parameter rows. Any stream function and parameter count is supported.
    /// </summary>
    public void ApplyTemplate(
        string templateName,
        string streamFunction,
        IReadOnlyList<SecsMessageBodyDto>? templateBody,
        Action<string>? log = null)
    {
        // Clearing first means every early return below leaves the editor with no rows, including
        // the missing-template case.
        Parameters.Clear();
        if (log != null)
        {
            log($">> Applying template: {templateName} ({streamFunction})");
        }

        // Report functions ignore templateBody and get fixed rows. They return before the null
        // check, so they work even with no template data.
        if (streamFunction is "S2F33" or "S2F35" or "S2F37")
        {
            ApplyReportFunctionParameters(streamFunction);
            return;
        }

        // S2F23 likewise uses fixed rows from ApplyS2F23Parameters, whatever the template holds.
        if (streamFunction == "S2F23")
        {
            ApplyS2F23Parameters();
            return;
        }

        // Without body data no rows are produced. A later build then sees an empty Parameters
        // collection.
        if (templateBody == null || templateBody.Count == 0)
        {
            if (log != null)
            {
                log($">> Warning: Template data not found for {templateName}");
            }
            return;
        }

        if (log != null)
        {
            log($">> Found template data: {templateBody.Count} parameter(s)");
        }

        // Rows are added in template position order. Only the S5F3 ALID row below copies
        // OrderPosition; every other row leaves it unset.
        foreach (SecsMessageBodyDto body in templateBody.OrderBy(b => b.OrderPosition))
        {
            // For S5F3, the ALIDVECTOR list collapses into one editable U4 ALID row. EnableAll
            // templates prefill it with "0", which BuildS5F3ParameterValues treats as an empty
            // vector.
            if (streamFunction == "S5F3" && body.DataType == "L" && IsAlidVectorBody(body))
            {
                Parameters.Add(new ParameterSample
                {
                    Name = templateName.Contains("EnableAll") ? "ALID (0 = all alarms)" : "ALID (Alarm ID)",
                    Code = string.Empty,
                    Type = "U4",
                    Value = templateName.Contains("EnableAll") ? "0" : string.Empty,
                    OrderPosition = body.OrderPosition
                });
                continue;
            }

            // List containers whose label contains List, Vector or Pairs, or ends with Pair, get
            // no row. Other L bodies fall through and do get a row, which the S5F5 and S5F9
            // branches rely on.
            if (body.DataType == "L" && !string.IsNullOrEmpty(body.Label) &&
                (body.Label.Contains("List", StringComparison.OrdinalIgnoreCase) ||
                 body.Label.Contains("Vector", StringComparison.OrdinalIgnoreCase) ||
                 body.Label.Contains("Pairs", StringComparison.OrdinalIgnoreCase) ||
                 body.Label.EndsWith("Pair", StringComparison.OrdinalIgnoreCase)))
            {
                continue;
            }

            // Defaults for a plain row: empty value, no hint, no choice list. Only the first
            // matching branch below changes them.
            string currentValue = string.Empty;
            string descriptiveText = string.Empty;
            IReadOnlyList<string>? choices = null;
            if (streamFunction == "S5F5" && body.DataType == "L")
            {
                // The S5F5 list row shows a placeholder value instead of an editable item list.
                descriptiveText = " (Leave empty for all alarms)";
                currentValue = "<empty list>";
            }
            else if (streamFunction == "S5F9" && body.DataType == "L")
            {
                // The S5F9 row only describes the nested exception-data layout in its name;
                // nothing here builds that structure.
                descriptiveText = " (Exception Data: {L:5 TIMESTAMP EXID EXTYPE EXMESSAGE {L:n EXRECVRA}})";
                currentValue = "<exception data list>";
            }
            else if (templateName.Contains("EnableAll") && body.DataType == "L" && body.Label?.Contains("ALIDVECTOR") == true)
            {
                descriptiveText = " (Leave empty for all alarms)";
                currentValue = "<empty list>";
            }
            else if (streamFunction == "S5F3" && body.Label?.Contains("ALED", StringComparison.OrdinalIgnoreCase) == true)
            {
                // The default 0x80 is later parsed by ParseBinaryParameterValue into the single
                // byte 0x80.
                descriptiveText = " (B:1 0x80=Enable, 0x00=Disable)";
                currentValue = "0x80";
            }
            else if ((streamFunction == "S2F13" || streamFunction == "S2F29") &&
                     body.DataType == "U4" && body.Label?.Contains("ECID") == true)
            {
                descriptiveText = " (Leave empty or enter comma-separated ECIDs, empty = request all)";
                currentValue = "";
            }
            else if (streamFunction == "S2F15" && body.DataType == "U4" &&
                     body.Label?.Contains("ECID", StringComparison.OrdinalIgnoreCase) == true)
            {
                // BuildS2F15ParameterValues falls back to "1" when this row is blank. This branch
                // is checked before the ECV branch, so a U4 label containing both keys lands here.
                descriptiveText = " (equipment constant ID to set)";
                currentValue = "1";
            }
            else if (streamFunction == "S2F15" && body.Label?.Contains("ECV", StringComparison.OrdinalIgnoreCase) == true)
            {
                // The ECV type is decided later by InferEcvParameter, not by the template
                // DataType.
                descriptiveText = " (numeric → U4, or type text for A)";
                currentValue = "0";
            }
            else if ((streamFunction == "S1F3" || streamFunction == "S1F11") && body.DataType == "U4" &&
                     body.Label?.Contains("SVID") == true)
            {
                // Same empty-means-all convention as the ECID lists; the SVIDs are built by
                // BuildU4IdListParameterValues.
                descriptiveText = " (Leave empty or enter comma-separated SVIDs, empty = request all)";
                currentValue = "";
            }
            else if (streamFunction == "S1F19" && body.DataType == "A" &&
                     body.Label?.Contains("OBJTYPE", StringComparison.OrdinalIgnoreCase) == true)
            {
                descriptiveText = " (select or type object class)";
                // The OBJTYPE row offers the catalog's common values as choices and starts at the
                // catalog default.
                currentValue = SecsObjTypeCatalog.Default;
                choices = SecsObjTypeCatalog.CommonValues;
            }
            else if (streamFunction == "S1F19" && body.DataType == "A" &&
                     body.Label?.Contains("OBJID", StringComparison.OrdinalIgnoreCase) == true)
            {
                // Typed IDs are split by BuildAsciiIdListItems; blank gives an empty OBJID_List.
                descriptiveText = " (Comma-separated object IDs; empty = all objects)";
                currentValue = "";
            }
            else if (streamFunction == "S1F19" && body.DataType == "A" &&
                     body.Label?.Contains("ATTRID", StringComparison.OrdinalIgnoreCase) == true)
            {
                // Same splitting for attribute IDs into ATTRID_List.
                descriptiveText = " (Comma-separated attribute IDs; empty = all attributes)";
                currentValue = "";
            }
            else if (streamFunction == "S10F3" && body.Label?.Contains("TID", StringComparison.OrdinalIgnoreCase) == true)
            {
                // The TID is sent as one binary byte, so values outside 0-255 end up as a zero
                // byte.
                descriptiveText = " (Terminal ID 0-255)";
                currentValue = "0";
            }

            // Name is the label plus any hint. BuildFlatParameterValues recovers the label by
            // cutting at " (", so a hint must start with that separator. Code stays empty and
            // OrderPosition is not set.
            Parameters.Add(new ParameterSample
            {
                Name = (body.Label ?? string.Empty) + descriptiveText,
                Code = string.Empty,
                Type = body.DataType ?? string.Empty,
                Value = currentValue,
                ValueChoices = choices
            });
        }
    }

    /// <summary>
    /// Build message body from current parameter values.
    /// Nested structures shown as L with comma-separated child values are expanded for configured functions.
    /// </summary>
    public List<SecsMessageBodyDto> BuildParameterValues(string streamFunction, string templateName)
    {
        // For EnableAll templates, S5F3 always sends an empty ALID vector, whatever the ALID row
        // holds.
        if (templateName.Contains("EnableAll") && streamFunction is "S5F3")
        {
            return BuildS5F3ParameterValues(forceEmptyAlidVector: true);
        }

        // The switch is case-sensitive. Any function not listed, such as S5F5, goes through the
        // flat row-by-row conversion.
        return streamFunction switch
        {
            "S5F3" => BuildS5F3ParameterValues(forceEmptyAlidVector: false),
            "S10F3" => BuildS10F3ParameterValues(),
            "S2F13" or "S2F29" => BuildU4IdListParameterValues("ECID", "ECIDList"),
            "S1F3" or "S1F11" => BuildU4IdListParameterValues("SVID", "SVID_List"),
            "S1F19" => BuildS1F19ParameterValues(),
            "S2F15" => BuildS2F15ParameterValues(),
            "S2F23" => BuildS2F23ParameterValues(),
            "S2F33" => BuildS2F33ParameterValues(),
            "S2F35" => BuildS2F35ParameterValues(),
            "S2F37" => BuildS2F37ParameterValues(),
            _ => BuildFlatParameterValues()
        };
    }

    /// <summary>
    /// Recursive. Scalar bodies always get a null Value, so template sample values are not carried
    /// over. For L bodies an inline List wins. Otherwise children come from allBodies whose
    /// ParentId equals this body's OrderPosition. An L with neither keeps a null Value rather than
    /// an empty list.
    /// </summary>
    private static SecsMessageBodyDto ConvertTemplateBody(SecsTemplateBodyDto body, IReadOnlyList<SecsTemplateBodyDto> allBodies)
    {
        SecsMessageBodyDto converted = new SecsMessageBodyDto
        {
            Label = body.Label ?? string.Empty,
            OrderPosition = body.OrderPosition,
            DataType = body.DataType ?? string.Empty,
            Value = null
        };

        if (body.DataType == "L")
        {
            if (body.List != null && body.List.Count > 0)
            {
                converted.Value = body.List.OrderBy(c => c.OrderPosition)
                    .Select(c => ConvertTemplateBody(c, allBodies)).ToList();
            }
            else
            {
                List<SecsMessageBodyDto> children = allBodies.Where(c => c.ParentId == body.OrderPosition)
                    .OrderBy(c => c.OrderPosition).Select(c => ConvertTemplateBody(c, allBodies)).ToList();
                if (children.Count > 0)
                {
                    converted.Value = children;
                }
            }
        }

        return converted;
    }

    /// <summary>
    /// Each row becomes one flat body, in row OrderPosition order. Example: a row named "ALID
    /// (Alarm ID)" with type U4 and value "5" gives label "ALID" with the value parsed as U4.
    /// </summary>
    private List<SecsMessageBodyDto> BuildFlatParameterValues()
    {
        List<SecsMessageBodyDto> result = new List<SecsMessageBodyDto>();
        foreach (ParameterSample param in Parameters.OrderBy(p => p.OrderPosition))
        {
            string labelName = param.Name;
            if (labelName.Contains(" ("))
            {
                // Cuts at the first " (", which removes the hint appended by ApplyTemplate.
                labelName = labelName.Substring(0, labelName.IndexOf(" (", StringComparison.Ordinal));
            }
            labelName = labelName.Trim();

            // A null Value is treated as an empty string before parsing.
            object parsedValue = ParseParameterValue(param.Value ?? string.Empty, param.Type);
            result.Add(new SecsMessageBodyDto
            {
                Label = labelName,
                OrderPosition = param.OrderPosition,
                DataType = param.Type,
                Value = parsedValue
            });
        }

        return result;
    }

    /// <summary>
    /// Parsing goes through the shared scalar helper. On FormatException the raw text is returned,
    /// so the body carries a string instead of a number. Other exception types are not caught here.
    /// </summary>
    private static object ParseParameterValue(string value, string dataType)
    {
        try
        {
            return SecsScalarValueHelper.ParseParameterValue(value, dataType);
        }
        catch (FormatException)
        {
            return value;
        }
    }

    /// <summary>
    /// The result is always a one-byte array. Examples: "0x80" gives {0x80}, "200" gives {200}, and
    /// blank, "abc", "300" or "0x1FF" each give {0}, since the value must fit in a byte.
    /// </summary>
    public static object ParseBinaryParameterValue(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return new byte[1];
        }

        string normalized = value.Trim();
        // A "0x" prefix selects hex parsing of the remaining characters; otherwise the text is
        // read as a decimal integer.
        if (normalized.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
        {
            return byte.TryParse(normalized.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out byte hex)
                ? new[] { hex }
                : new byte[1];
        }

        return byte.TryParse(normalized, NumberStyles.Integer, CultureInfo.InvariantCulture, out byte decimalValue)
            ? new[] { decimalValue }
            : new byte[1];
    }

    /// <summary>
    /// Leading whitespace is ignored and the prefix match is case-insensitive, so "alidvector_list"
    /// also counts.
    /// </summary>
    private static bool IsAlidVectorBody(SecsMessageBodyDto body)
    {
        return body.Label?.TrimStart().StartsWith("ALIDVECTOR", StringComparison.OrdinalIgnoreCase) == true;
    }

    #region Report functions S2F33/S2F35/S2F37

    /// <summary>
    /// Per-editor report ID catalog. It supplies the default and choices for RPTID rows and is
    /// given the raw RPTID text on each S2F33 and S2F35 build.
    /// </summary>
    private readonly SecsReportIdCatalog _reportIds = new SecsReportIdCatalog();

    /// <summary>
    /// Fixed rows at explicit positions 0 to 4. DSPER is kept as text in the HHMMSS form its label
    /// names.
    /// </summary>
    private void ApplyS2F23Parameters()
    {
        Parameters.Add(new ParameterSample { Name = "TRID (trace ID)", Type = "U4", Value = "1", OrderPosition = 0 });
        Parameters.Add(new ParameterSample { Name = "DSPER (sample period HHMMSS)", Type = "A", Value = "000001", OrderPosition = 1 });
        Parameters.Add(new ParameterSample { Name = "TOTSMP (total samples)", Type = "U4", Value = "10", OrderPosition = 2 });
        Parameters.Add(new ParameterSample { Name = "REPGSZ (samples per S6F1 report)", Type = "U4", Value = "1", OrderPosition = 3 });
        Parameters.Add(new ParameterSample { Name = "SVIDs (comma-separated status variable IDs)", Type = "U4", Value = "1", OrderPosition = 4 });
    }

    /// <summary>
    /// Each lookup takes the first row whose name contains the key. A missing row passes null to
    /// SecsTraceMessageBuilder, and "SVID" matches the "SVIDs" row.
    /// </summary>
    private List<SecsMessageBodyDto> BuildS2F23ParameterValues()
    {
        string? trid = Parameters.FirstOrDefault(p => p.Name.Contains("TRID", StringComparison.OrdinalIgnoreCase))?.Value;
        string? dsper = Parameters.FirstOrDefault(p => p.Name.Contains("DSPER", StringComparison.OrdinalIgnoreCase))?.Value;
        string? totsmp = Parameters.FirstOrDefault(p => p.Name.Contains("TOTSMP", StringComparison.OrdinalIgnoreCase))?.Value;
        string? repgsz = Parameters.FirstOrDefault(p => p.Name.Contains("REPGSZ", StringComparison.OrdinalIgnoreCase))?.Value;
        string? svids = Parameters.FirstOrDefault(p => p.Name.Contains("SVID", StringComparison.OrdinalIgnoreCase))?.Value;
        return SecsTraceMessageBuilder.BuildS2F23(trid, dsper, totsmp, repgsz, svids);
    }

    /// <summary>
    /// Rows are fixed per function with explicit positions. Values are sample defaults the user
    /// edits, apart from the RPTID defaults taken from the catalog.
    /// </summary>
    private void ApplyReportFunctionParameters(string streamFunction)
    {
        if (streamFunction == "S2F33")
        {
            Parameters.Add(new ParameterSample
            {
                Name = "DATAID (data set id; usually 0)",
                Type = "U4",
                Value = "0",
                OrderPosition = 0
            });
            // The default and choices come from _reportIds, so an RPTID remembered by an earlier
            // build can appear here.
            Parameters.Add(new ParameterSample
            {
                Name = "RPTID (report number)",
                Type = "U4",
                Value = _reportIds.Default,
                OrderPosition = 1,
                ValueChoices = _reportIds.Choices
            });
            Parameters.Add(new ParameterSample
            {
                Name = "VIDs (comma-separated variable IDs)",
                Type = "U4",
                Value = "30001,30002",
                OrderPosition = 2
            });
        }
        else if (streamFunction == "S2F35")
        {
            Parameters.Add(new ParameterSample
            {
                Name = "DATAID (data set id; usually 0)",
                Type = "U4",
                Value = "0",
                OrderPosition = 0
            });
            Parameters.Add(new ParameterSample
            {
                Name = "CEID (collection event ID)",
                Type = "U4",
                Value = "2001",
                OrderPosition = 1
            });
            Parameters.Add(new ParameterSample
            {
                Name = "RPTIDs (comma-separated report numbers)",
                Type = "U4",
                Value = _reportIds.Default,
                OrderPosition = 2,
                ValueChoices = _reportIds.Choices
            });
        }
        else if (streamFunction == "S2F37")
        {
            // Type Bo with a TRUE/FALSE choice list. The raw text goes to
            // SecsReportMessageBuilder.BuildS2F37 unchanged.
            Parameters.Add(new ParameterSample
            {
                Name = "CEED (TRUE=enable, FALSE=disable)",
                Type = "Bo",
                Value = "TRUE",
                OrderPosition = 0,
                ValueChoices = new[] { "TRUE", "FALSE" }
            });
            Parameters.Add(new ParameterSample
            {
                Name = "CEIDs (comma-separated; empty = all events)",
                Type = "U4",
                Value = "2001",
                OrderPosition = 1
            });
        }
    }

    /// <summary>
    /// Row lookups are substring-based and stop at the first match.
    /// </summary>
    private List<SecsMessageBodyDto> BuildS2F33ParameterValues()
    {
        string? dataId = Parameters.FirstOrDefault(p => p.Name.Contains("DATAID", StringComparison.OrdinalIgnoreCase))?.Value;
        // Names containing "RPTIDs" are excluded, so only a single-report row is picked up.
        string? rpt = Parameters.FirstOrDefault(p => p.Name.Contains("RPTID", StringComparison.OrdinalIgnoreCase) &&
                                                   !p.Name.Contains("RPTIDs", StringComparison.OrdinalIgnoreCase))?.Value;
        // "VID" matches the "VIDs" row; the DATAID and RPTID row names do not contain it.
        string? vid = Parameters.FirstOrDefault(p => p.Name.Contains("VID", StringComparison.OrdinalIgnoreCase))?.Value;
        // The raw RPTID text is recorded before building, so later report rows can offer it.
        _reportIds.RememberFromRaw(rpt);
        return SecsReportMessageBuilder.BuildS2F33(dataId, rpt, vid);
    }

    private List<SecsMessageBodyDto> BuildS2F35ParameterValues()
    {
        string? dataId = Parameters.FirstOrDefault(p => p.Name.Contains("DATAID", StringComparison.OrdinalIgnoreCase))?.Value;
        // Names containing "CEIDs" are excluded, so only the single-event CEID row is read.
        string? ceid = Parameters.FirstOrDefault(p => p.Name.Contains("CEID", StringComparison.OrdinalIgnoreCase) &&
                                                    !p.Name.Contains("CEIDs", StringComparison.OrdinalIgnoreCase))?.Value;
        // "RPTID" matches the "RPTIDs" row here, and its raw text is handed to the catalog as
        // well.
        string? rpt = Parameters.FirstOrDefault(p => p.Name.Contains("RPTID", StringComparison.OrdinalIgnoreCase))?.Value;
        _reportIds.RememberFromRaw(rpt);
        return SecsReportMessageBuilder.BuildS2F35(dataId, ceid, rpt);
    }

    private List<SecsMessageBodyDto> BuildS2F37ParameterValues()
    {
        string? ceed = Parameters.FirstOrDefault(p => p.Name.Contains("CEED", StringComparison.OrdinalIgnoreCase))?.Value;
        // "CEID" matches the "CEIDs" row; the CEED row name does not contain it.
        string? ceid = Parameters.FirstOrDefault(p => p.Name.Contains("CEID", StringComparison.OrdinalIgnoreCase))?.Value;
        return SecsReportMessageBuilder.BuildS2F37(ceed, ceid);
    }

    #endregion

    #region U4 ID list functions

    /// <summary>
    /// Builds exactly one pair: L[ L[ U4 ECID, ECV ] ]. A missing or blank ECID row becomes "1",
    /// and a missing or blank ECV row becomes "0".
    /// </summary>
    private List<SecsMessageBodyDto> BuildS2F15ParameterValues()
    {
        // The ECV exclusion keeps this lookup from returning the value row.
        string rawId = Parameters.FirstOrDefault(p => p.Name.Contains("ECID", StringComparison.OrdinalIgnoreCase) &&
                                                   !p.Name.Contains("ECV", StringComparison.OrdinalIgnoreCase))?.Value ?? "1";
        if (string.IsNullOrWhiteSpace(rawId))
        {
            rawId = "1";
        }

        string rawValue = Parameters.FirstOrDefault(p => p.Name.Contains("ECV", StringComparison.OrdinalIgnoreCase))?.Value ?? "0";
        if (string.IsNullOrWhiteSpace(rawValue))
        {
            rawValue = "0";
        }

        (string ecvType, object ecvVal) = InferEcvParameter(rawValue);

        return new List<SecsMessageBodyDto>
        {
            new SecsMessageBodyDto
            {
                Label = "ECID_ECV_Pairs",
                OrderPosition = 0,
                DataType = "L",
                Value = new List<SecsMessageBodyDto>
                {
                    new SecsMessageBodyDto
                    {
                        Label = "ECID_ECV_Pair",
                        OrderPosition = 0,
                        DataType = "L",
                        Value = new List<SecsMessageBodyDto>
                        {
                            new SecsMessageBodyDto
                            {
                                Label = "ECID",
                                OrderPosition = 0,
                                DataType = "U4",
                                Value = ParseParameterValue(rawId.Trim(), "U4")
                            },
                            new SecsMessageBodyDto
                            {
                                Label = "ECV",
                                OrderPosition = 1,
                                DataType = ecvType,
                                Value = ecvVal
                            }
                        }
                    }
                }
            }
        };
    }

    /// <summary>
    /// Examples: "\"5\"" gives A "5" with the quotes stripped. "42" gives U4 with a ulong 42. "-3"
    /// and "1.5" fail the unsigned parse and give F8. "abc" and a lone quote character fall through
    /// to A.
    /// </summary>
    private static (string dataType, object value) InferEcvParameter(string raw)
    {
        string trimmed = raw.Trim();
        if (trimmed.Length >= 2 && trimmed.StartsWith("\"", StringComparison.Ordinal) && trimmed.EndsWith("\"", StringComparison.Ordinal))
        {
            return ("A", trimmed.Substring(1, trimmed.Length - 2));
        }

        if (ulong.TryParse(trimmed, NumberStyles.Integer, CultureInfo.InvariantCulture, out ulong u4Val))
        {
            return ("U4", u4Val);
        }

        if (double.TryParse(trimmed, NumberStyles.Float, CultureInfo.InvariantCulture, out double fVal))
        {
            return ("F8", fVal);
        }

        return ("A", trimmed);
    }

    /// <summary>
    /// Shape is L[ A OBJTYPE, L OBJID_List, L ATTRID_List ]. Missing rows give an empty OBJTYPE and
    /// empty lists.
    /// </summary>
    private List<SecsMessageBodyDto> BuildS1F19ParameterValues()
    {
        string objType = Parameters.FirstOrDefault(p => p.Name.Contains("OBJTYPE", StringComparison.OrdinalIgnoreCase))?.Value ?? string.Empty;
        // Names containing List or OBJTYPE are excluded, so only the editable OBJID row is read.
        string objIds = Parameters.FirstOrDefault(p => p.Name.Contains("OBJID", StringComparison.OrdinalIgnoreCase) &&
                                                      !p.Name.Contains("List", StringComparison.OrdinalIgnoreCase) &&
                                                      !p.Name.Contains("OBJTYPE", StringComparison.OrdinalIgnoreCase))?.Value ?? string.Empty;
        string attrIds = Parameters.FirstOrDefault(p => p.Name.Contains("ATTRID", StringComparison.OrdinalIgnoreCase) &&
                                                       !p.Name.Contains("List", StringComparison.OrdinalIgnoreCase))?.Value ?? string.Empty;
        return new List<SecsMessageBodyDto>
        {
            new SecsMessageBodyDto
            {
                Label = "GetAttribute",
                OrderPosition = 0,
                DataType = "L",
                Value = new List<SecsMessageBodyDto>
                {
                    new SecsMessageBodyDto { Label = "OBJTYPE", OrderPosition = 0, DataType = "A", Value = objType.Trim() },
                    new SecsMessageBodyDto
                    {
                        Label = "OBJID_List",
                        OrderPosition = 1,
                        DataType = "L",
                        Value = BuildAsciiIdListItems(objIds, "OBJID")
                    },
                    new SecsMessageBodyDto
                    {
                        Label = "ATTRID_List",
                        OrderPosition = 2,
                        DataType = "L",
                        Value = BuildAsciiIdListItems(attrIds, "ATTRID")
                    }
                }
            }
        };
    }

    /// <summary>
    /// Splits on comma, semicolon and space. Example: "A, B;C" gives three A items at positions 0,
    /// 1 and 2. Blank input or "&lt;empty list&gt;" in any case gives no items.
    /// </summary>
    private static List<SecsMessageBodyDto> BuildAsciiIdListItems(string? rawValue, string itemLabel)
    {
        if (string.IsNullOrWhiteSpace(rawValue) || rawValue.Equals("<empty list>", StringComparison.OrdinalIgnoreCase))
        {
            return new List<SecsMessageBodyDto>();
        }

        return rawValue.Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries)
            .Select((value, idx) => new SecsMessageBodyDto
            {
                Label = itemLabel,
                OrderPosition = idx,
                DataType = "A",
                Value = value.Trim()
            })
            .ToList();
    }

    /// <summary>
    /// Always returns one L wrapper named listLabel. Example: "1, 2 3" gives U4 items 1, 2 and 3 at
    /// positions 0 to 2. Blank input or the placeholder leaves the list empty. A token the helper
    /// rejects with FormatException is kept as its raw string.
    /// </summary>
    private List<SecsMessageBodyDto> BuildU4IdListParameterValues(string idLabel, string listLabel)
    {
        // Names containing "List" are skipped, so the first editable ID row is used.
        string rawValue = Parameters.FirstOrDefault(p => p.Name.Contains(idLabel, StringComparison.OrdinalIgnoreCase) &&
                                                      !p.Name.Contains("List", StringComparison.OrdinalIgnoreCase))?.Value ?? string.Empty;
        var listItem = new SecsMessageBodyDto
        {
            Label = listLabel,
            OrderPosition = 0,
            DataType = "L",
            Value = new List<SecsMessageBodyDto>()
        };

        if (!string.IsNullOrWhiteSpace(rawValue) && !rawValue.Equals("<empty list>", StringComparison.OrdinalIgnoreCase))
        {
            listItem.Value = rawValue.Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Select((value, idx) => new SecsMessageBodyDto
                {
                    Label = idLabel,
                    OrderPosition = idx,
                    DataType = "U4",
                    Value = ParseParameterValue(value.Trim(), "U4")
                })
                .ToList();
        }

        return new List<SecsMessageBodyDto> { listItem };
    }

    #endregion

    #region S5F3

    /// <summary>
    /// Shape is L[ Bi ALED, L ALIDVECTOR ]. A missing or blank ALED row falls back to 0x80.
    /// </summary>
    private List<SecsMessageBodyDto> BuildS5F3ParameterValues(bool forceEmptyAlidVector)
    {
        string alidDataType = "U4";
        string? alidVal = Parameters.FirstOrDefault(p => p.Name.Contains("ALID", StringComparison.OrdinalIgnoreCase))?.Value ?? string.Empty;
        string aledVal = Parameters.FirstOrDefault(p => p.Name.Contains("ALED", StringComparison.OrdinalIgnoreCase))?.Value ?? "0x80";
        if (string.IsNullOrWhiteSpace(aledVal))
        {
            aledVal = "0x80";
        }

        List<SecsMessageBodyDto> alidVectorItems;
        // The vector is sent empty when forced, when the row is blank or the placeholder, or when
        // the value is exactly "0", the EnableAll default.
        if (forceEmptyAlidVector || string.IsNullOrWhiteSpace(alidVal) ||
            alidVal.Equals("<empty list>", StringComparison.OrdinalIgnoreCase) || alidVal == "0")
        {
            alidVectorItems = new List<SecsMessageBodyDto>();
        }
        else
        {
            alidVectorItems = BuildAlidVectorItems(alidVal);
            // Splitting yields nothing only when the value is all separators, such as ",;". One
            // ALID item is then built from the raw text.
            if (alidVectorItems.Count == 0)
            {
                alidVectorItems.Add(new SecsMessageBodyDto
                {
                    Label = "ALID",
                    OrderPosition = 0,
                    DataType = alidDataType,
                    Value = ParseParameterValue(alidVal, alidDataType)
                });
            }
        }

        return new List<SecsMessageBodyDto>
        {
            new SecsMessageBodyDto
            {
                Label = "ALED_ALIDVECTOR_List",
                OrderPosition = 0,
                DataType = "L",
                Value = new List<SecsMessageBodyDto>
                {
                    new SecsMessageBodyDto
                    {
                        Label = "ALED",
                        OrderPosition = 0,
                        DataType = "Bi",
                        Value = ParseBinaryParameterValue(aledVal)
                    },
                    new SecsMessageBodyDto
                    {
                        Label = "ALIDVECTOR",
                        OrderPosition = 1,
                        DataType = "L",
                        Value = alidVectorItems
                    }
                }
            }
        };
    }

    /// <summary>
    /// Also splits on tab, carriage return and line feed, so "1\n2,3" gives ALIDs 1, 2 and 3. Here
    /// the placeholder check is an exact, case-sensitive match.
    /// </summary>
    private List<SecsMessageBodyDto> BuildAlidVectorItems(string? alidVectorValue)
    {
        if (string.IsNullOrWhiteSpace(alidVectorValue) || alidVectorValue == "<empty list>")
        {
            return new List<SecsMessageBodyDto>();
        }

        return alidVectorValue.Split(new[] { ',', ';', ' ', '\r', '\n', '\t' }, StringSplitOptions.RemoveEmptyEntries)
            .Select((alid, index) => new SecsMessageBodyDto
            {
                Label = "ALID",
                OrderPosition = index,
                DataType = "U4",
                Value = ParseParameterValue(alid.Trim(), "U4")
            })
            .ToList();
    }

    #endregion

    #region S10F3

    /// <summary>
    /// Shape is L[ Bi TID, A TEXT ]. A missing TID row gives "0", which encodes as byte {0}. The
    /// TEXT row is matched by "TEXT" or "Message text", and a missing one sends empty text.
    /// </summary>
    private List<SecsMessageBodyDto> BuildS10F3ParameterValues()
    {
        string? tidVal = Parameters.FirstOrDefault(p => p.Name.Contains("TID", StringComparison.OrdinalIgnoreCase))?.Value ?? "0";
        string? txtVal = Parameters.FirstOrDefault(p => p.Name.Contains("TEXT", StringComparison.OrdinalIgnoreCase) ||
                                                       p.Name.Contains("Message text", StringComparison.OrdinalIgnoreCase))?.Value ?? string.Empty;
        return new List<SecsMessageBodyDto>
        {
            new SecsMessageBodyDto
            {
                Label = "TID_TEXT_List",
                OrderPosition = 0,
                DataType = "L",
                Value = new List<SecsMessageBodyDto>
                {
                    new SecsMessageBodyDto { Label = "TID", OrderPosition = 0, DataType = "Bi", Value = ParseBinaryParameterValue(tidVal ?? "0") },
                    new SecsMessageBodyDto { Label = "TEXT", OrderPosition = 1, DataType = "A", Value = txtVal ?? string.Empty }
                }
            }
        };
    }

    #endregion
}
