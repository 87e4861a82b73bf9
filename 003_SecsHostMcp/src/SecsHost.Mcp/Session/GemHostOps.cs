using System.Text;
using System.Text.Json;
using GarnoNex.Secs.Values;

namespace SecsHost.Mcp.Session;

/// <summary>
/// Host-initiated GEM transactions for the MCP server.
///
/// Higher-level, equipment-independent operations:
///   S1F13 / S1F1 link checks, S2F33/S2F35/S2F37 report/link setup,
///   S5F3/S5F5 alarm arming and enumeration, S2F41 demo fire.
///
/// All transactions go through HostSession.SendSmlAsync.
/// </summary>
public static class GemHostOps
{
    /// <summary>S1F13/S1F14 Establish Communications (Host → Equipment).</summary>
    public static Task<SendResult> EstablishCommunicationsAsync(HostSession session)
        => session.SendSmlAsync("S1F13 W\n<L [0]>\n.");

    /// <summary>
    /// S1F1/S1F2 Are You There / On-Line Identification.
    /// A bare S1F1 — an on-line-identification request carries no data.
    /// </summary>
    public static Task<SendResult> AreYouThereAsync(HostSession session)
        => session.SendSmlAsync("S1F1 W.");

    /// <summary>
    /// S2F33 + S2F35 + S2F37 in one call (SEMI standard order).
    /// • S2F33 Define Report — RPTID → VID list.
    /// • S2F35 Link Event Report — CEID → RPTID list.
    /// • S2F37 Enable event reports for the given CEIDs.
    /// Stops at the first failed step; returns the outcome + per-step rows so callers can diagnose.
    /// </summary>
    public static async Task<(bool Ok, IReadOnlyList<object> Steps)> ConfigureEventReportsAsync(
        HostSession session,
        uint dataId,
        IReadOnlyList<(uint Rptid, IReadOnlyList<uint> Vids)> reports,
        IReadOnlyList<(uint Ceid, IReadOnlyList<uint> Rptids)> links,
        IReadOnlyList<uint> enableCeids)
    {
        // The steps run in this order because S2F35 links refer to RPTIDs defined by S2F33, and
        // S2F37 enables CEIDs that S2F35 linked. Stopping at the first failure keeps later steps
        // from being sent against a definition the equipment refused.
        var steps = new List<object>();
        var rptSml = BuildS2F33(dataId, reports);
        var rptRes = await session.SendSmlAsync(rptSml).ConfigureAwait(false);
        steps.Add(Step("S2F33", rptRes));
        // ReadAck returns null when the reply has no binary body. A lifted null != 0 is true, so a
        // missing ack counts as a failure.
        if (!rptRes.Success || ReadAck(rptRes.ReplyMessage?.Body) != 0) return (false, steps);

        var linkSml = BuildS2F35(dataId, links);
        var linkRes = await session.SendSmlAsync(linkSml).ConfigureAwait(false);
        steps.Add(Step("S2F35", linkRes));
        if (!linkRes.Success || ReadAck(linkRes.ReplyMessage?.Body) != 0) return (false, steps);

        var enableSml = BuildS2F37(enableCeids);
        var enableRes = await session.SendSmlAsync(enableSml).ConfigureAwait(false);
        steps.Add(Step("S2F37", enableRes));
        return (enableRes.Success && ReadAck(enableRes.ReplyMessage?.Body) == 0, steps);
    }

    /// <summary>Outcome of <see cref="EnableAlarmsAsync"/>.</summary>
    public sealed class EnableAlarmsResult
    {
        /// <summary>"explicit-alids" | "wildcard-alid-empty" | "enumerate-s5f5-per-alid" | "wildcard-alid-zero" | "fallback-failed"</summary>
        public string Path { get; }

        public bool Ok { get; }
        public SendResult? Primary { get; }
        public byte? Ack { get; }
        public List<uint>? Alids { get; }
        public byte? WildcardEmptyAck { get; }
        public string? EnumerateError { get; init; }
        public List<object>? PerAlid { get; init; }

        public EnableAlarmsResult(string path, bool ok, SendResult? primary, byte? ack,
                                  List<uint>? alids, byte? wildcardAck)
        {
            Path = path; Ok = ok; Primary = primary; Ack = ack;
            Alids = alids; WildcardEmptyAck = wildcardAck;
        }
    }

    /// <summary>
    /// Enable alarms via S5F3, trying in order:
    ///  1. explicit-alids (caller-known ALID list, one S5F3)
    ///  2. wildcard-alid-empty (S5F3 with an empty ALID list)
    ///  3. enumerate-s5f5-per-alid (S5F5 enumeration, then S5F3 per ALID)
    ///  4. wildcard-alid-zero (S5F3 with ALID 0), else fallback-failed
    /// </summary>
    /// <param name="explicitAlids">
    ///   Caller-known ALID list (skips the wildcard and enumeration paths).
    /// </param>
    public static async Task<EnableAlarmsResult> EnableAlarmsAsync(HostSession session,
        IReadOnlyList<uint>? explicitAlids = null)
    {
        // An empty explicit list is treated like null and falls through to the wildcard path.
        if (explicitAlids != null && explicitAlids.Count > 0)
        {
            var explicitRes = await session.SendSmlAsync(BuildS5F3(true, explicitAlids)).ConfigureAwait(false);
            var explicitOk = explicitRes.Success && ReadAck(explicitRes.ReplyMessage?.Body) == 0;
            return new EnableAlarmsResult("explicit-alids", explicitOk, explicitRes,
                ReadAck(explicitRes.ReplyMessage?.Body), explicitAlids.ToList(), null);
        }

        // Enable every implemented alarm in one shot (empty ALID list).
        var wildcard = await session.SendSmlAsync(BuildS5F3(true, Array.Empty<uint>())).ConfigureAwait(false);
        // The wildcard ack is read even when the send failed. Later paths carry it in the result
        // so the caller can see why the wildcard was refused.
        var wildAck = ReadAck(wildcard.ReplyMessage?.Body);
        if (wildcard.Success && wildAck == 0)
        {
            return new EnableAlarmsResult("wildcard-alid-empty", true, wildcard, wildAck, null, null);
        }

        var enumerated = await session.SendSmlAsync("S5F5 W\n<L [0]>\n.").ConfigureAwait(false);
        var found = ExtractAlids(enumerated.ReplyMessage?.Body);
        // Enumeration is used only when at least one ALID is extracted. An S5F6 reply with no
        // recognisable ALIDs falls through to ALID 0.
        if (enumerated.Success && found.Count > 0)
        {
            var allOk = true;
            var per = new List<object>();
            foreach (var alid in found)
            {
                // ALIDs are enabled one S5F3 at a time, in order. A failure does not stop the
                // remaining ALIDs; it only clears allOk.
                var perAlidRes = await session.SendSmlAsync(BuildS5F3(true, new[] { alid })).ConfigureAwait(false);
                byte? perAck = ReadAck(perAlidRes.ReplyMessage?.Body);
                if (!perAlidRes.Success || perAck != 0) allOk = false;
                per.Add(new { alid, ok = perAlidRes.Success && perAck == 0, ack = perAck });
            }
            // Primary is null on this path because there is no single transaction. Per-ALID
            // outcomes are in PerAlid.
            return new EnableAlarmsResult("enumerate-s5f5-per-alid", allOk, null, wildAck,
                found, wildAck) { PerAlid = per };
        }

        // Enumeration failed — fall back to a single ALID=0. Clearly labeled.
        var fallback = await session.SendSmlAsync(BuildS5F3(true, new uint[] { 0 })).ConfigureAwait(false);
        byte? fbAck = ReadAck(fallback.ReplyMessage?.Body);
        if (fallback.Success && fbAck == 0)
            return new EnableAlarmsResult("wildcard-alid-zero", true, fallback, fbAck,
                null, wildAck);

        return new EnableAlarmsResult("fallback-failed", false, fallback, fbAck, null, wildAck)
        { EnumerateError = enumerated.ErrorMessage ?? "S5F6 returned no ALIDs" };
    }

    /// <summary>S5F5 List Alarms Request — returns the reply and the ALIDs found in the S5F6 body.</summary>
    public static async Task<(SendResult Reply, List<uint> Alids)> EnumerateAlarmsAsync(HostSession session)
    {
        var enumerated = await session.SendSmlAsync("S5F5 W\n<L [0]>\n.").ConfigureAwait(false);
        var found = ExtractAlids(enumerated.ReplyMessage?.Body);
        return (enumerated, found);
    }

    /// <summary>
    /// Host-fired demo probe: S2F41 with command "DEMO-FIRE" and an empty parameter list.
    /// </summary>
    public static Task<SendResult> RequestDemoFireAsync(HostSession session)
        => session.SendSmlAsync("S2F41 W\n<L [2]\n  <A \"DEMO-FIRE\">\n  <L [0]>\n>\n.");

    /// <summary>
    /// Builds one report, one link and one enabled CEID. For example, ceid 5000 with the defaults
    /// gives
    /// {"dataid":0,"reports":[{"rptid":1,"vids":[1001]}],"links":[{"ceid":5000,"rptids":[1]}],"ceids":[5000]}.
    /// </summary>
    public static string BuildMinimalEventPlanJson(uint ceid, uint rptid = 1u, uint vid = 1001u)
    {
        var doc = new
        {
            dataid = 0,
            reports = new[]
            {
                new { rptid, vids = new[] { vid } }
            },
            links = new[]
            {
                new { ceid, rptids = new[] { rptid } }
            },
            ceids = new[] { ceid }
        };
        return JsonSerializer.Serialize(doc);
    }

    // -------------------------------------------------------------------
    // SML builders (exposed for tests)
    // -------------------------------------------------------------------

    public static string BuildS2F33(uint dataId, IReadOnlyList<(uint Rptid, IReadOnlyList<uint> Vids)> reports)
    {
        var sb = new StringBuilder();
        // Shape: L[2] <DATAID, L[n] of L[2] <RPTID, L[VIDs]>>. Each list count is taken from the
        // same collection that is enumerated, so the counts always match the items written.
        sb.Append("S2F33 W\n<L [2]\n  <U4 ").Append(dataId).Append(">\n");
        sb.Append("  <L [").Append(reports.Count).Append("]\n");
        foreach (var (rptid, vids) in reports)
        {
            sb.Append("    <L [2]\n      <U4 ").Append(rptid).Append(">\n");
            sb.Append("      <L [").Append(vids.Count).Append("]\n");
            foreach (var v in vids) sb.Append("        <U4 ").Append(v).Append(">\n");
            sb.Append("      >\n    >\n");
        }
        sb.Append("  >\n>\n.");
        return sb.ToString();
    }

    public static string BuildS2F35(uint dataId, IReadOnlyList<(uint Ceid, IReadOnlyList<uint> Rptids)> links)
    {
        var sb = new StringBuilder();
        sb.Append("S2F35 W\n<L [2]\n  <U4 ").Append(dataId).Append(">\n");
        sb.Append("  <L [").Append(links.Count).Append("]\n");
        foreach (var (ceid, rptids) in links)
        {
            sb.Append("    <L [2]\n      <U4 ").Append(ceid).Append(">\n");
            sb.Append("      <L [").Append(rptids.Count).Append("]\n");
            foreach (var r in rptids) sb.Append("        <U4 ").Append(r).Append(">\n");
            sb.Append("      >\n    >\n");
        }
        sb.Append("  >\n>\n.");
        return sb.ToString();
    }

    public static string BuildS2F37(IReadOnlyList<uint> enableCeids)
    {
        var sb = new StringBuilder();
        // Shape: L[2] <CEED TRUE, L[n] CEIDs>. An empty list still produces a well-formed <L [0]>.
        sb.Append("S2F37 W\n<L [2]\n  <BOOLEAN TRUE>\n  <L [").Append(enableCeids.Count).Append("]\n");
        foreach (var c in enableCeids) sb.Append("    <U4 ").Append(c).Append(">\n");
        sb.Append("  >\n>\n.");
        return sb.ToString();
    }

    /// <summary>
    /// enable=false sends ALED 0x00. Every call in this class passes true.
    /// </summary>
    public static string BuildS5F3(bool enable, IReadOnlyList<uint> alids)
    {
        // ALED<B> 0x80 = Set (enable, SEMI standard bit 7), 0x00 = Clear.
        var alarmEnableByte = enable ? "0x80" : "0x00";
        var sb = new StringBuilder();
        sb.Append("S5F3 W\n<L [2]\n  <B ").Append(alarmEnableByte).Append(">\n");
        sb.Append("  <L [").Append(alids.Count).Append("]\n");
        foreach (var a in alids) sb.Append("    <U4 ").Append(a).Append(">\n");
        sb.Append("  >\n>\n.");
        return sb.ToString();
    }

    // -------------------------------------------------------------------
    // Body shorthands
    // -------------------------------------------------------------------

    public static byte? ReadAck(SecsValue? body)
        => body is BiValue bi && bi.Value.Length > 0 ? bi.Value[0] : null;

    /// <summary>
    /// Extract ALIDs from S5F6 body — takes bare U4/U2 items of the top-level
    /// list, and for nested lists the first item (U4/U2/U1).
    /// </summary>
    public static List<uint> ExtractAlids(SecsValue? body)
    {
        var outList = new List<uint>();
        if (body is not LValue l) return outList;
        foreach (var item in l.Value)
        {
            if (item is U4Value u) outList.Add(u.Value);
            else if (item is U2Value u2) outList.Add(u2.Value);
            else if (item is LValue nested && nested.Value.Count > 0)
            {
                // A typical S5F6 entry is L[3] <ALCD B, ALID U4, ALTX A>. ALCD is binary, so the
                // first numeric item found is the ALID. A bare U1 at the top level is not taken.
                var first = nested.Value.FirstOrDefault(v => v is U4Value or U2Value or U1Value);
                uint? probe = first switch
                {
                    U4Value x => x.Value,
                    U2Value x => x.Value,
                    U1Value x => x.Value,
                    _ => null,
                };
                if (probe.HasValue) outList.Add(probe.Value);
            }
        }
        return outList;
    }

    /// <summary>
    /// Row shape for the Steps list returned by ConfigureEventReportsAsync.
    /// </summary>
    private static object Step(string name, SendResult r)
        => new { step = name, ok = r.Success, reply = r.ReplySml, error = r.ErrorMessage, ack = ReadAck(r.ReplyMessage?.Body) };
}
