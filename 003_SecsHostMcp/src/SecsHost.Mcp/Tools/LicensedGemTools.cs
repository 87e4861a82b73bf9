/*
 * Provides four licensed MCP tools that drive GEM exchanges with equipment through the shared
 * HostSession. Every tool first asks McpLicenseGate whether to deny, and if so returns that denial
 * text without sending anything. Each tool then builds SML text with StringBuilder helpers, sends
 * it through SendSmlAsync, and reads acknowledge bytes out of the reply body. Event-report setup
 * runs S2F33, S2F35 and S2F37 strictly in that order and stops at the first step that is not
 * acknowledged with 0. Alarm enabling escalates through explicit ALIDs, an empty-list wildcard,
 * S5F5 enumeration and finally ALID 0. All results are JSON strings built with one shared set of
 * options.
 */
using System.ComponentModel;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text;
using GarnoNex.Secs.Values;
using ModelContextProtocol.Server;
using SecsHost.Mcp.Licensing;
using SecsHost.Mcp.Session;

namespace SecsHost.Mcp.Tools;

/// <summary>
/// Licensed (post-trial) MCP tools that drive GEM host reports: S1F13 comm
/// establish, S2F33/35/37 event reports, S5F3 alarms, S2F41 remote commands.
/// </summary>
[McpServerToolType]
public sealed class LicensedGemTools
{
    /// <summary>
    /// These options are used both to write responses and to read the plan and parameter JSON. With
    /// the camelCase policy and default case-sensitive matching, input keys must look like "dataId"
    /// or "enableCeids". Null-valued response fields, such as a missing commAck, are left out of
    /// the output.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
    };

    private readonly HostSession _session;
    private readonly McpLicenseGate _gate;

    public LicensedGemTools(HostSession session, McpLicenseGate gate)
    {
        _session = session ?? throw new ArgumentNullException(nameof(session));
        _gate = gate ?? throw new ArgumentNullException(nameof(gate));
    }

    [McpServerTool(Name = "establish_communications"),
     Description("Send S1F13 (Establish Communications Request) and wait for S1F14. Returns COMMACK when present. Requires HSMS-SELECTED session. Licensed-tier.")]
    public async Task<string> EstablishCommunications()
    {
        // A non-null string from TryDeny is the complete response, and the session is never
        // touched.
        if (_gate.TryDeny() is { } denied)
        {
            return denied;
        }

        // The request has the wait bit set and an empty list body. Every message built in this
        // class ends with a "." line.
        SendResult sent = await _session.SendSmlAsync("S1F13 W\n<L [0]>\n.").ConfigureAwait(false);
        if (!sent.Success)
        {
            // The timedOut field reports TimedOutTimer from the session, so the caller can tell a
            // timeout apart from other errors.
            return Json(new { success = false, error = sent.ErrorMessage, timedOut = sent.TimedOutTimer });
        }

        byte? commAck = null;
        // COMMACK is taken from the first byte of a binary item that opens a list reply, or from a
        // bare binary body. For example, a reply of <L [2] <B 0x00> <L [0]>> gives commAck 0,
        // which maps to "Accepted". Any other reply shape leaves commAck null.
        if (sent.ReplyMessage?.Body is LValue list && list.Value.Count > 0 && list.Value[0] is BiValue b1 && b1.Value.Length > 0)
        {
            commAck = b1.Value[0];
        }
        else if (sent.ReplyMessage?.Body is BiValue b0 && b0.Value.Length > 0)
        {
            commAck = b0.Value[0];
        }

        return Json(new { success = true, replySml = sent.ReplySml, commAck, commAckMeaning = CommAckMeaning(commAck), transactionId = sent.TransactionId });
    }

    [McpServerTool(Name = "configure_event_reports"),
     Description("Configure collection event reports: S2F33 (define reports) → S2F35 (link CEID→RPTID) → S2F37 (enable CEIDs). Pass plan JSON: { \"dataId\": 0, \"reports\":[{ \"rptid\":1, \"vids\":[1001,1002] }], \"links\":[{ \"ceid\":2001, \"rptids\":[1] }], \"enableCeids\":[2001] }. Returns per-step results. Licensed-tier.")]
    public async Task<string> ConfigureEventReports([Description("Declarative report plan JSON (reports, links, enableCeids).")] string plan)
    {
        if (_gate.TryDeny() is { } denied)
        {
            return denied;
        }

        EventReportPlan? parsed;
        try
        {
            // Parse errors are caught and returned as JSON. The literal JSON null deserializes
            // without throwing and is handled by the null check below.
            parsed = JsonSerializer.Deserialize<EventReportPlan>(plan, JsonOptions);
        }
        catch (Exception ex)
        {
            return Json(new { success = false, error = "Invalid plan JSON: " + ex.Message });
        }

        if (parsed is null)
        {
            return Json(new { success = false, error = "Plan JSON deserialized to null." });
        }

        // A plan without "dataId" uses 0, and that same DATAID is sent in both S2F33 and S2F35.
        uint dataId = parsed.DataId;
        List<object> steps = new();

        // A missing reports array becomes an empty list, so S2F33 is still sent with an empty
        // report list.
        string s2f33 = BuildS2F33(dataId, parsed.Reports ?? new List<ReportDef>());
        SendResult s2f33Result = await _session.SendSmlAsync(s2f33).ConfigureAwait(false);
        steps.Add(StepResult("S2F33", s2f33Result));
        // The sequence aborts on a send failure or on any acknowledge other than 0. A null
        // acknowledge, meaning the reply body was not binary, also counts as non-zero and aborts.
        // The steps completed so far are returned, so the failing step is always the last entry.
        if (!s2f33Result.Success || ReadBinaryAck(s2f33Result.ReplyMessage?.Body) != 0)
        {
            return Json(new { success = false, steps });
        }

        string s2f35 = BuildS2F35(dataId, parsed.Links ?? new List<LinkDef>());
        SendResult s2f35Result = await _session.SendSmlAsync(s2f35).ConfigureAwait(false);
        steps.Add(StepResult("S2F35", s2f35Result));
        if (!s2f35Result.Success || ReadBinaryAck(s2f35Result.ReplyMessage?.Body) != 0)
        {
            return Json(new { success = false, steps });
        }

        // S2F37 carries no DATAID.
        string s2f37 = BuildS2F37(parsed.EnableCeids ?? new List<uint>());
        SendResult s2f37Result = await _session.SendSmlAsync(s2f37).ConfigureAwait(false);
        steps.Add(StepResult("S2F37", s2f37Result));

        // The steps before this one have already succeeded, so overall success depends only on the
        // S2F37 send and its acknowledge.
        return Json(new { success = s2f37Result.Success && ReadBinaryAck(s2f37Result.ReplyMessage?.Body) == 0, steps });
    }

    [McpServerTool(Name = "enable_alarms"),
     Description("Enable alarms via S5F3. Optional alids is a JSON array of ALIDs; omit or [] to enable all. Implements ALID=0 / empty-vector wildcard first; if the equipment rejects or ignores it, enumerates via S5F5/S5F6 and loops S5F3 per ALID. Licensed-tier.")]
    public async Task<string> EnableAlarms(
        [Description("Optional JSON array of ALIDs, e.g. [1,2,3]. Omit for enable-all path.")] string? alids = null)
    {
        if (_gate.TryDeny() is { } denied)
        {
            return denied;
        }

        // The ALID list returned here is null when the argument is blank or nothing parses. The
        // JSON "[]" yields an empty list, which falls through to the wildcard path just like null
        // does.
        List<uint>? explicitAlids = ParseUIntList(alids);
        // An explicit list goes out as a single S5F3 carrying every ALID, and no fallback is
        // tried.
        if (explicitAlids is { Count: > 0 })
        {
            string explicitSml = BuildS5F3(enable: true, explicitAlids);
            SendResult explicitResult = await _session.SendSmlAsync(explicitSml).ConfigureAwait(false);
            return Json(new
            {
                success = explicitResult.Success && ReadBinaryAck(explicitResult.ReplyMessage?.Body) == 0,
                mode = "explicit-alids",
                replySml = explicitResult.ReplySml,
                error = explicitResult.ErrorMessage,
                ackCode = ReadBinaryAck(explicitResult.ReplyMessage?.Body),
                alids = explicitAlids
            });
        }

        string s5f3Empty = BuildS5F3(enable: true, Array.Empty<uint>());
        SendResult wildcard = await _session.SendSmlAsync(s5f3Empty).ConfigureAwait(false);
        byte? wildAck = ReadBinaryAck(wildcard.ReplyMessage?.Body);
        // The wildcard counts as accepted only when the reply is a binary acknowledge of exactly
        // 0.
        if (wildcard.Success && wildAck == 0)
        {
            return Json(new { success = true, mode = "wildcard-alid-empty", replySml = wildcard.ReplySml, ackCode = wildAck });
        }

        // Fallback: enumerate via S5F5, then S5F3 per ALID.
        string s5f5 = "S5F5 W\n<L [0]>\n.";
        SendResult enumerated = await _session.SendSmlAsync(s5f5).ConfigureAwait(false);
        List<uint> found = ExtractAlids(enumerated.ReplyMessage?.Body);

        // ALID 0 is tried when the S5F5 send failed or when its reply contained no ALIDs that
        // ExtractAlids recognises.
        if (!enumerated.Success || found.Count == 0)
        {
            // Try explicit ALID 0 as the final fallback when enumeration is unsupported.
            string s5f3Zero = BuildS5F3(enable: true, new[] { 0u });
            SendResult zero = await _session.SendSmlAsync(s5f3Zero).ConfigureAwait(false);
            byte? zeroAck = ReadBinaryAck(zero.ReplyMessage?.Body);
            if (zero.Success && zeroAck == 0)
            {
                return Json(new { success = true, mode = "wildcard-alid-zero", replySml = zero.ReplySml, ackCode = zeroAck, wildcardAckCode = wildAck, s5f5Error = enumerated.ErrorMessage });
            }

            return Json(new
            {
                success = false,
                mode = "fallback-failed",
                wildcardAckCode = wildAck,
                zeroAckCode = zeroAck,
                s5f5Error = enumerated.ErrorMessage ?? "S5F6 returned no ALIDs",
                hint = "Equipment rejected ALID wildcard and enumeration found no ALIDs."
            });
        }

        // Each ALID is sent one at a time in enumeration order, and a rejection does not stop the
        // loop. A single failure makes the overall success false, and every ALID gets its own
        // entry in perAlid.
        List<object> per = new();
        bool allOk = true;
        foreach (uint alid in found)
        {
            string s5f3 = BuildS5F3(enable: true, new[] { alid });
            SendResult single = await _session.SendSmlAsync(s5f3).ConfigureAwait(false);
            byte? ack = ReadBinaryAck(single.ReplyMessage?.Body);
            if (!single.Success || ack != 0)
            {
                allOk = false;
            }

            per.Add(new { alid, success = single.Success && ack == 0, ackCode = ack, replySml = single.ReplySml, error = single.ErrorMessage });
        }

        return Json(new { success = allOk, mode = "enumerate-s5f5-per-alid", wildcardAckCode = wildAck, enumeratedAlids = found, perAlid = per });
    }

    [McpServerTool(Name = "send_remote_command"),
     Description("Send S2F41 Host Command (RCMD) with optional CPNAME/CPVAL parameters as JSON object map { \"PARAM\": \"value\" }. Decodes HCACK into a human-readable meaning. Licensed-tier.")]
    public async Task<string> SendRemoteCommand(
        [Description("Remote command name (RCMD), e.g. START, STOP, PP-SELECT.")] string rcmd,
        [Description("Optional JSON object of string parameters, e.g. {\"PPID\":\"RecipeA\"}.")] string? parameters = null)
    {
        if (_gate.TryDeny() is { } denied)
        {
            return denied;
        }

        if (string.IsNullOrWhiteSpace(rcmd))
        {
            return Json(new { success = false, error = "rcmd is required" });
        }

        Dictionary<string, string>? map = null;
        if (!string.IsNullOrWhiteSpace(parameters))
        {
            try
            {
                map = JsonSerializer.Deserialize<Dictionary<string, string>>(parameters, JsonOptions);
            }
            catch (Exception ex)
            {
                return Json(new { success = false, error = "Invalid parameters JSON: " + ex.Message });
            }
        }

        string sml = BuildS2F41(rcmd.Trim(), map);
        SendResult result = await _session.SendSmlAsync(sml).ConfigureAwait(false);
        if (!result.Success)
        {
            return Json(new { success = false, error = result.ErrorMessage, timedOut = result.TimedOutTimer });
        }

        byte? hcack = null;
        if (result.ReplyMessage?.Body is LValue list && list.Value.Count > 0 && list.Value[0] is BiValue bi && bi.Value.Length > 0)
        {
            hcack = bi.Value[0];
        }

        return Json(new { success = true, replySml = result.ReplySml, hcack, hcackMeaning = HcackMeaning(hcack), transactionId = result.TransactionId });
    }

    /// <summary>
    /// The message is built as &lt;L [2] &lt;U4 DATAID&gt; &lt;L [n] &lt;L [2] &lt;U4 RPTID&gt;
    /// &lt;L [m] &lt;U4 VID&gt;…&gt;&gt;…&gt;&gt;. The list counts come from Count, so they always
    /// match the items appended. For example, report 1 with VIDs 1001 and 1002 gives "&lt;L [1]"
    /// around one "&lt;L [2]" holding "&lt;U4 1&gt;" and "&lt;L [2]" with both VIDs inside.
    /// </summary>
    private static string BuildS2F33(uint dataId, List<ReportDef> reports)
    {
        StringBuilder sb = new();
        sb.Append("S2F33 W\n<L [2]\n  <U4 ").Append(dataId).Append(">\n  <L [")
          .Append(reports.Count).Append("]\n");
        foreach (ReportDef report in reports)
        {
            List<uint> vids = report.Vids ?? new List<uint>();
            sb.Append("    <L [2]\n      <U4 ").Append(report.Rptid).Append(">\n      <L [")
              .Append(vids.Count).Append("]\n");
            foreach (uint vid in vids)
            {
                sb.Append("        <U4 ").Append(vid).Append(">\n");
            }

            sb.Append("      >\n    >\n");
        }

        sb.Append("  >\n>\n.");
        return sb.ToString();
    }

    /// <summary>
    /// The nesting is the same as in S2F33, except that each entry pairs a U4 CEID with its list of
    /// U4 RPTIDs. A link with no rptids sends an empty list for that CEID.
    /// </summary>
    private static string BuildS2F35(uint dataId, List<LinkDef> links)
    {
        StringBuilder sb = new();
        sb.Append("S2F35 W\n<L [2]\n  <U4 ").Append(dataId).Append(">\n  <L [")
          .Append(links.Count).Append("]\n");
        foreach (LinkDef link in links)
        {
            List<uint> rptids = link.Rptids ?? new List<uint>();
            sb.Append("    <L [2]\n      <U4 ").Append(link.Ceid).Append(">\n      <L [")
              .Append(rptids.Count).Append("]\n");
            foreach (uint rptid in rptids)
            {
                sb.Append("        <U4 ").Append(rptid).Append(">\n");
            }

            sb.Append("      >\n    >\n");
        }

        sb.Append("  >\n>\n.");
        return sb.ToString();
    }

    private static string BuildS2F37(List<uint> enableCeids)
    {
        StringBuilder sb = new();
        // CEED is always TRUE, so this builder can only enable events. An empty CEID list is still
        // sent, with "<L [0]".
        sb.Append("S2F37 W\n<L [2]\n  <BOOLEAN TRUE>\n  <L [").Append(enableCeids.Count).Append("]\n");
        foreach (uint ceid in enableCeids)
        {
            sb.Append("    <U4 ").Append(ceid).Append(">\n");
        }

        sb.Append("  >\n>\n.");
        return sb.ToString();
    }

    private static string BuildS5F3(bool enable, IReadOnlyList<uint> alids)
    {
        // ALED is 0x80 when enabling and 0x00 otherwise. Every caller in this class passes enable:
        // true.
        string aled = enable ? "0x80" : "0x00";
        StringBuilder sb = new();
        sb.Append("S5F3 W\n<L [2]\n  <B ").Append(aled).Append(">\n  <L [").Append(alids.Count).Append("]\n");
        foreach (uint alid in alids)
        {
            sb.Append("    <U4 ").Append(alid).Append(">\n");
        }

        sb.Append("  >\n>\n.");
        return sb.ToString();
    }

    /// <summary>
    /// RCMD is sent as an ASCII item, followed by one two-item list of ASCII CPNAME and CPVAL for
    /// each map entry. The entries follow the dictionary's enumeration order, and a null map sends
    /// "&lt;L [0]".
    /// </summary>
    private static string BuildS2F41(string rcmd, Dictionary<string, string>? parameters)
    {
        Dictionary<string, string> map = parameters ?? new Dictionary<string, string>();
        StringBuilder sb = new();
        sb.Append("S2F41 W\n<L [2]\n  <A \"").Append(EscapeA(rcmd)).Append("\">\n  <L [")
          .Append(map.Count).Append("]\n");
        foreach (KeyValuePair<string, string> kv in map)
        {
            sb.Append("    <L [2]\n      <A \"").Append(EscapeA(kv.Key)).Append("\">\n      <A \"")
              .Append(EscapeA(kv.Value)).Append("\">\n    >\n");
        }

        sb.Append("  >\n>\n.");
        return sb.ToString();
    }

    private static string EscapeA(string value)
    {
        // Each double quote gets a backslash so the value stays inside the quoted A item. For
        // example, Recipe"A becomes Recipe\"A.
        return value.Replace("\"", "\\\"", StringComparison.Ordinal);
    }

    private static object StepResult(string step, SendResult result)
    {
        return new
        {
            step,
            success = result.Success,
            replySml = result.ReplySml,
            error = result.ErrorMessage,
            ackCode = ReadBinaryAck(result.ReplyMessage?.Body)
        };
    }

    private static byte? ReadBinaryAck(SecsValue? body)
    {
        // Only a bare binary body with at least one byte yields an acknowledge, and only its first
        // byte is used. A list body, an empty binary item or a missing reply all give null.
        return body is BiValue bi && bi.Value.Length > 0 ? bi.Value[0] : null;
    }

    private static List<uint> ExtractAlids(SecsValue? body)
    {
        List<uint> alids = new();
        // A reply that is not a list yields no ALIDs, which sends EnableAlarms into its ALID-0
        // fallback.
        if (body is not LValue list)
        {
            return alids;
        }

        foreach (SecsValue item in list.Value)
        {
            switch (item)
            {
                case U4Value u4:
                    alids.Add(u4.Value);
                    break;
                case U2Value u2:
                    alids.Add(u2.Value);
                    break;
                // For a row, the first U4, U2 or U1 item in it becomes the ALID, skipping any
                // items before it. For example, <L [3] <B 0x80> <U4 7> <A "x">> contributes 7.
                // Rows with no unsigned integer are dropped.
                case LValue row when row.Value.Count > 0:
                    uint? first = row.Value.FirstOrDefault(v => v is U4Value or U2Value or U1Value) switch
                    {
                        U4Value u4 => u4.Value,
                        U2Value u2 => u2.Value,
                        U1Value u1 => u1.Value,
                        _ => null
                    };
                    if (first.HasValue)
                    {
                        alids.Add(first.Value);
                    }

                    break;
            }
        }

        return alids;
    }

    private static List<uint>? ParseUIntList(string? json)
    {
        if (string.IsNullOrWhiteSpace(json))
        {
            return null;
        }

        // Accept JSON array or comma-separated.
        try
        {
            // JSON is tried first. A bare number such as "5" fails as a list and then succeeds in
            // the comma fallback as [5].
            return JsonSerializer.Deserialize<List<uint>>(json);
        }
        catch
        {
            // Tokens that are not unsigned integers are silently skipped, so "1, 2, x" gives [1,
            // 2]. If no token parses, the result is null.
            string[] tokens = json.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            List<uint> list = new();
            foreach (string token in tokens)
            {
                if (uint.TryParse(token, NumberStyles.Integer, CultureInfo.InvariantCulture, out uint v))
                {
                    list.Add(v);
                }
            }

            return list.Count > 0 ? list : null;
        }
    }

    /// <summary>
    /// Codes 0 to 2 are named. Any other value appears as "COMMACK=n", and null stays null so the
    /// field is left out.
    /// </summary>
    private static string? CommAckMeaning(byte? ack) => ack switch
    {
        0 => "Accepted",
        1 => "Denied, try again",
        2 => "Equipment already communicating",
        _ => ack is null ? null : $"COMMACK={ack}"
    };

    /// <summary>
    /// Codes 0 to 6 are named. Any other value appears as "HCACK=n", and a missing HCACK stays
    /// null.
    /// </summary>
    private static string? HcackMeaning(byte? ack) => ack switch
    {
        0 => "Acknowledge — command performed",
        1 => "Command does not exist",
        2 => "Cannot perform now",
        3 => "At least one parameter is invalid",
        4 => "Acknowledge — command will be performed later",
        5 => "Rejected — already in desired condition",
        6 => "No such object exists",
        _ => ack is null ? null : $"HCACK={ack}"
    };

    private static string Json(object value)
    {
        return JsonSerializer.Serialize(value, JsonOptions);
    }

    /// <summary>
    /// These are the deserialization targets for the plan JSON. Under the camelCase options, the
    /// property names map to "dataId", "reports", "links", "enableCeids", "rptid", "vids", "ceid"
    /// and "rptids".
    /// </summary>
    private sealed class EventReportPlan
    {
        public uint DataId { get; set; }
        public List<ReportDef>? Reports { get; set; }
        public List<LinkDef>? Links { get; set; }
        public List<uint>? EnableCeids { get; set; }
    }

    private sealed class ReportDef
    {
        public uint Rptid { get; set; }
        public List<uint>? Vids { get; set; }
    }

    private sealed class LinkDef
    {
        public uint Ceid { get; set; }
        public List<uint>? Rptids { get; set; }
    }
}
