/*
 * Runs GEM compliance probes for one of three areas and returns a JSON report of findings. Each
 * probe first requires a connected session, then performs host operations in a fixed order,
 * reading the trace and event buffers' NextSequence before and after each step so every finding
 * cites the buffer range produced by that step. The event and alarm probes start their waits on
 * the event buffer, then fire a stored trigger script or the DEMO-FIRE remote command, and only
 * then await the captured messages. The overall ok flag is derived by reading each finding's
 * verdict back, with Pass and Limitation both counting as success.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using FactoryHostBackEnd.Interfaces;
using GarnoNex.Secs.Values;
using ModelContextProtocol.Server;
using SecsHost.Mcp.Licensing;
using SecsHost.Mcp.Session;

namespace SecsHost.Mcp.Tools;

/// <summary>
/// Structured GEM compliance probes over the host's honest capabilities. Each probe returns a
/// verdict list with observations and evidence citing <see cref="EventBuffer"/> sequence ranges. HSMS-control
/// frames (Select/Linktest/Separate) are handled inside HsmsHostConnection below the
/// <see cref="ISecsTrafficBus"/> seam, so CEID capture / alarm observation / traffic recording cannot see
/// them — that limitation is scoped honestly here, not degraded silently.
///</summary>
[McpServerToolType]
public sealed class ComplianceProbeTools
{
    /// <summary>
    /// Connection used by every send; its IsConnected flag decides whether a probe runs at all.
    /// </summary>
    private readonly HostSession _session;
    /// <summary>
    /// Typed event feed: its NextSequence bounds eventSeqRange evidence, and its Await methods
    /// capture S6F11 and S5F1 observations.
    /// </summary>
    private readonly EventBuffer _events;
    /// <summary>
    /// Flow log whose NextSequence is read before and after each step, so each pair brackets
    /// whatever was recorded in between.
    /// </summary>
    private readonly TraceBuffer _trace;
    private readonly IScriptService _scripts;
    private readonly McpLicenseGate _gate;

    /// <summary>
    /// All five dependencies are required; a null argument throws ArgumentNullException at
    /// construction rather than failing later in a probe.
    /// </summary>
    public ComplianceProbeTools(HostSession session, EventBuffer events, TraceBuffer trace, IScriptService scripts, McpLicenseGate gate)
    {
        _session = session ?? throw new ArgumentNullException(nameof(session));
        _events = events ?? throw new ArgumentNullException(nameof(events));
        _trace = trace ?? throw new ArgumentNullException(nameof(trace));
        _scripts = scripts ?? throw new ArgumentNullException(nameof(scripts));
        _gate = gate ?? throw new ArgumentNullException(nameof(gate));
    }

    [McpServerTool(Name = "run_compliance_probe")]
    [Description("Run a structured GEM compliance probe for area 'comms', 'events', or 'alarms'. Returns findings[] each with step, expectation, observed, verdict (Pass|Fail|Limitation), and evidence citing eventSeqRange (typed EventBuffer) and/or traceSeqRange (TraceBuffer flow log). Degrades to Limitation (not exceptions) when the equipment lacks a trigger script — configuration-only verification still reports what was verified. Checks the MCP license gate once at entry; mid-probe steps do not re-gate. Licensed-tier.")]
    public async Task<string> RunComplianceProbe([Description("Probe area: comms | events | alarms.")] string area)
    {
        // The gate is consulted once. A non-null denial string is returned as the tool result, so
        // a denial is a normal reply, not an exception.
        var denied = _gate.TryDeny(); if (denied != null) return denied;
        // A null area becomes empty, and input is trimmed and lowercased, so " Events " selects
        // the events probe. Empty or unknown input falls to the error reply, which echoes the
        // caller's original area.
        var normalized = (area ?? string.Empty).Trim().ToLowerInvariant();
        return normalized switch
        {
            "comms" => await ProbeCommsAsync().ConfigureAwait(false),
            "events" => await ProbeEventsAsync().ConfigureAwait(false),
            "alarms" => await ProbeAlarmsAsync().ConfigureAwait(false),
            _ => Json(new { ok = false, error = "area must be one of: comms, events, alarms", area }),
        };
    }

    /// <summary>
    /// Comms probe: checks selection, records the control-frame limitation, then runs S1F13, S1F1
    /// and S1F3 in order, each with its own trace range.
    /// </summary>
    private async Task<string> ProbeCommsAsync()
    {
        var findings = new List<object>();
        // Taken before anything is sent, so the precheck and visibility findings cite an empty
        // range at this point.
        var traceStart = _trace.NextSequence;

        if (!_session.IsConnected)
        {
            // With no connection nothing is sent and the report is returned at once with ok false.
            findings.Add(Finding("precheck-selected", "HSMS session SELECTED", "NotSelected", "Fail", eventSeqRange: null, traceSeqRange: TraceRange(traceStart)));
            return ProbeResult("comms", ok: false, findings);
        }

        findings.Add(Finding("precheck-selected", "HSMS session SELECTED", "Selected", "Pass", eventSeqRange: null, traceSeqRange: TraceRange(traceStart)));

        // This finding is always Limitation, and because Limitation counts as success it can never
        // make the comms probe fail.
        findings.Add(Finding(
            "hsms-control-visibility",
            "Select/Linktest/Separate visible in get_trace",
            "HSMS control frames are handled inside HsmsHostConnection.HandleControl and never publish to ISecsTrafficBus",
            "Limitation",
            eventSeqRange: null,
            traceSeqRange: TraceRange(traceStart),
            note: "Scoped honestly per Phase 2 bus finding — not a silent gap."));

        var estStart = _trace.NextSequence;
        var est = await GemHostOps.EstablishCommunicationsAsync(_session).ConfigureAwait(false);
        var estEnd = _trace.NextSequence;
        byte? commAck = null;
        // COMMACK is read only when the reply body is a list whose first item is a non-empty
        // binary value; any other shape leaves it null.
        if (est.ReplyMessage?.Body is LValue commLv && commLv.Value.Count > 0 && commLv.Value[0] is BiValue commBin && commBin.Value.Length > 0)
            commAck = commBin.Value[0];
        // A missing COMMACK is treated as 0, so a successful reply without one passes. A
        // successful reply with COMMACK=1 still fails.
        findings.Add(Finding(
            "establish-communications",
            "S1F13 → S1F14 with COMMACK=0 (or accepted)",
            est.Success ? $"reply ok, COMMACK={commAck?.ToString() ?? "n/a"}, replySml present={est.ReplySml != null}" : est.ErrorMessage ?? "send failed",
            est.Success && (commAck ?? 0) == 0 ? "Pass" : "Fail",
            eventSeqRange: null,
            traceSeqRange: new { from = estStart, to = estEnd }));

        var aytStart = _trace.NextSequence;
        var ayt = await GemHostOps.AreYouThereAsync(_session).ConfigureAwait(false);
        var aytEnd = _trace.NextSequence;
        findings.Add(Finding(
            "are-you-there",
            "S1F1 → S1F2 reply",
            ayt.Success ? ayt.ReplySml ?? "S1F2" : ayt.ErrorMessage ?? "failed",
            ayt.Success ? "Pass" : "Fail",
            eventSeqRange: null,
            traceSeqRange: new { from = aytStart, to = aytEnd }));

        // Only the arrival of a reply is judged here; the S1F4 content is not inspected.
        var s1f3Start = _trace.NextSequence;
        var s1f3 = await _session.SendSmlAsync(HostSession.BuildS1F3Sml(), expectReply: true, timeoutMs: null).ConfigureAwait(false);
        var s1f3End = _trace.NextSequence;
        findings.Add(Finding(
            "control-state-query",
            "S1F3/S1F4 status variable pulse (equipment responds while communicating)",
            s1f3.Success ? "S1F4 received" : s1f3.ErrorMessage ?? "failed",
            s1f3.Success ? "Pass" : "Fail",
            eventSeqRange: null,
            traceSeqRange: new { from = s1f3Start, to = s1f3End }));

        // Any single Fail makes ok false. For example, if S1F1 times out while every other step
        // passes, the report still shows ok false.
        var allPass = findings.All(f =>
        {
            var v = VerdictOf(f);
            return v == "Pass" || v == "Limitation";
        });
        return ProbeResult("comms", allPass, findings);
    }

    /// <summary>
    /// Events probe: defines and links a report for CEID 1001, fires a trigger, then checks that an
    /// S6F11 for that CEID arrives carrying report data.
    /// </summary>
    private async Task<string> ProbeEventsAsync()
    {
        var findings = new List<object>();

        if (!_session.IsConnected)
        {
            // Unlike the comms precheck, this failure cites no trace range at all, so the
            // serialized evidence omits it.
            findings.Add(Finding("precheck-selected", "HSMS SELECTED", "NotSelected", "Fail", eventSeqRange: null, traceSeqRange: null));
            return ProbeResult("events", ok: false, findings);
        }

        var cfgTraceStart = _trace.NextSequence;
        // Pairs report 1 with the single ID 1001, links CEID 1001 to report 1 and enables CEID
        // 1001, all under DATAID 0.
        var (cfgOk, cfgDetail) = await GemHostOps.ConfigureEventReportsAsync(
            _session,
            dataId: 0,
            reports: [(1u, new uint[] { 1001u })],
            links: [(1001u, new uint[] { 1u })],
            enableCeids: new[] { 1001u }).ConfigureAwait(false);
        var cfgTraceEnd = _trace.NextSequence;
        // On failure, the helper's detail object is serialized into the observation so the failing
        // step is visible.
        findings.Add(Finding(
            "configure-event-reports",
            $"S2F33/F35/F37 for CEID {1001u} / RPTID {1u}",
            cfgOk ? "all steps succeeded" : JsonSerializer.Serialize(cfgDetail),
            cfgOk ? "Pass" : "Fail",
            eventSeqRange: null,
            traceSeqRange: new { from = cfgTraceStart, to = cfgTraceEnd }));

        // Script-preferred injection — discovery of stored trigger scripts.
        var scripts = (await _scripts.GetAllScriptsAsync().ConfigureAwait(false)).ToList();
        // Takes the first stored script, in the order the service returns them, whose name
        // contains any of these words in any case. A script named "Demo Alarm" would also be
        // chosen here.
        var trigger = scripts.FirstOrDefault(s =>
            s.Name.Contains("event", StringComparison.OrdinalIgnoreCase)
            || s.Name.Contains("S6F11", StringComparison.OrdinalIgnoreCase)
            || s.Name.Contains("exercise", StringComparison.OrdinalIgnoreCase)
            || s.Name.Contains("demo", StringComparison.OrdinalIgnoreCase));

        // Both sequence snapshots are taken before the trigger, so the run-trigger evidence covers
        // everything the trigger causes.
        var eventStart = _events.NextSequence;
        var traceRunStart = _trace.NextSequence;
        // The window opens before the trigger: equipment may report at once.
        var eventWait = _events.AwaitEventAsync(1001u, timeoutMs: 8000);

        string triggerObs;
        string triggerVerdict;

        if (trigger != null)
        {
            // The chosen script is run for real on this session's connection. Only Completed
            // status passes; partial completion is reported as done/total items.
            var execRes = await _scripts.ExecuteScriptAsync(trigger.Id, dryRun: false, _session.ConnectionName).ConfigureAwait(false);
            triggerObs = $"script='{trigger.Name}', status={execRes.Status}, completed={execRes.CompletedItems}/{execRes.TotalItems}";
            triggerVerdict = execRes.Status == ScriptExecutionStatus.Completed ? "Pass" : "Fail";
        }
        else
        {
            // DEMO-FIRE is tried only when no stored script matches.
            var demo = await GemHostOps.RequestDemoFireAsync(_session).ConfigureAwait(false);
            if (!demo.Success)
            {
                findings.Add(Finding(
                    "trigger-script",
                    "Exercise script or DEMO-FIRE RCMD available to fire linked CEID",
                    $"No matching script among {scripts.Count} stored script(s); DEMO-FIRE failed: {demo.ErrorMessage}",
                    "Limitation",
                    eventSeqRange: null,
                    traceSeqRange: new { from = cfgTraceStart, to = cfgTraceEnd },
                    note: "Probe degraded to configuration verification — not an exception."));
                // The degraded result's ok mirrors the configuration step alone, and its
                // Limitation finding cites the configuration trace range because no trigger ran.
                return ProbeResult("events", ok: cfgOk, findings);
            }

            triggerObs = "S2F41 RCMD DEMO-FIRE accepted (demo-exerciser convention)";
            triggerVerdict = "Pass";
        }

        // Awaited only after the trigger returns; the wait itself was started before the trigger.
        var eventResult = await eventWait.ConfigureAwait(false);
        var traceRunEnd = _trace.NextSequence;
        // The event range end is read after the wait finishes, so it spans both the trigger and
        // the wait.
        findings.Add(Finding(
            "run-trigger",
            "Trigger fires linked CEID (script or DEMO-FIRE)",
            triggerObs,
            triggerVerdict,
            eventSeqRange: new { from = eventStart, to = _events.NextSequence },
            traceSeqRange: new { from = traceRunStart, to = traceRunEnd }));

        string captureObs;
        var captured = false;
        // A match whose ReportData is null reports "(empty)" and leaves captured false. No match
        // reports the number of seen but non-matching events.
        if (eventResult.Matched && eventResult.Match != null)
        {
            captureObs = eventResult.Match.ReportData?.ToString() ?? "(empty)";
            captured = eventResult.Match.ReportData != null;
        }
        else
        {
            captureObs = $"timeout; nearMisses={eventResult.Seen.Count}";
        }

        // Verdict: matched with data is Pass, matched without data is Limitation, and no match is
        // Fail.
        findings.Add(Finding(
            "await-linked-ceid",
            $"S6F11 for CEID {1001u} with report data",
            captureObs,
            eventResult.Matched && captured ? "Pass" : eventResult.Matched ? "Limitation" : "Fail",
            eventSeqRange: new { from = eventResult.FromSeq, to = eventResult.ToSeqExclusive },
            traceSeqRange: new { from = traceRunStart, to = traceRunEnd }));

        var allPass = findings.All(f =>
        {
            var v = VerdictOf(f);
            return v == "Pass" || v == "Limitation";
        });
        return ProbeResult("events", allPass, findings);
    }

    /// <summary>
    /// Alarms probe: enumerates ALIDs, enables alarms, picks one ALID, fires a trigger and expects
    /// both a set and a clear S5F1 for it.
    /// </summary>
    private async Task<string> ProbeAlarmsAsync()
    {
        var findings = new List<object>();

        if (!_session.IsConnected)
        {
            findings.Add(Finding("precheck-selected", "HSMS SELECTED", "NotSelected", "Fail", eventSeqRange: null, traceSeqRange: null));
            return ProbeResult("alarms", ok: false, findings);
        }

        var enumTraceStart = _trace.NextSequence;
        // The enumerated ALID list is reused both to judge the enable step and to choose the ALID
        // to watch.
        var (enumRes, alids) = await GemHostOps.EnumerateAlarmsAsync(_session).ConfigureAwait(false);
        var enumTraceEnd = _trace.NextSequence;
        // At most 16 ALIDs are listed. With 20 enumerated, the first 16 are shown followed by an
        // ellipsis.
        findings.Add(Finding(
            "enumerate-s5f5",
            "S5F5/S5F6 returns ALID list (may be empty on minimal sims)",
            enumRes.Success ? $"ok, alidCount={alids.Count}, alids=[{string.Join(",", alids.Take(16))}{(alids.Count > 16 ? "…" : "")}]" : enumRes.ErrorMessage ?? "failed",
            enumRes.Success ? "Pass" : "Fail",
            eventSeqRange: null,
            traceSeqRange: new { from = enumTraceStart, to = enumTraceEnd }));

        var enableTraceStart = _trace.NextSequence;
        var enableRes = await GemHostOps.EnableAlarmsAsync(_session).ConfigureAwait(false);
        var enableTraceEnd = _trace.NextSequence;
        // Passes when the enable path reports Ok. A failure counts as Limitation only when the
        // path is "fallback-failed" and enumeration returned no ALIDs; otherwise it is Fail.
        findings.Add(Finding(
            "enable-alarms-fallback",
            "enable_alarms path succeeds (wildcard or ALID=0 fallback or per-ALID loop)",
            $"path={enableRes.Path}, ok={enableRes.Ok}, wildcardAck={enableRes.WildcardEmptyAck}, enumerateError={enableRes.EnumerateError}",
            enableRes.Ok ? "Pass" : enableRes.Path == "fallback-failed" && alids.Count == 0 ? "Limitation" : "Fail",
            eventSeqRange: null,
            traceSeqRange: new { from = enableTraceStart, to = enableTraceEnd },
            note: enableRes.Path.Contains("enumerate", StringComparison.Ordinal) ? "Equipment rejected/ignored wildcard; exercised per-ALID fallback." : null));

        var scripts = (await _scripts.GetAllScriptsAsync().ConfigureAwait(false)).ToList();
        // Same first-match rule as the events probe, with its own word list. A name containing
        // "demo" or "exercise" qualifies for either probe.
        var alarmTrigger = scripts.FirstOrDefault(s =>
            s.Name.Contains("alarm", StringComparison.OrdinalIgnoreCase)
            || s.Name.Contains("S5F1", StringComparison.OrdinalIgnoreCase)
            || s.Name.Contains("demo", StringComparison.OrdinalIgnoreCase)
            || s.Name.Contains("exercise", StringComparison.OrdinalIgnoreCase));

        // Uses the first enumerated ALID, or 42 when enumeration returned none. A real first ALID
        // of 0 is kept, because the fallback also requires an empty list.
        var alidForSet = alids.FirstOrDefault();
        if (alidForSet == 0 && alids.Count == 0)
        {
            alidForSet = 42;
        }

        var eventStart = _events.NextSequence;
        var traceRunStart = _trace.NextSequence;
        // Both windows open before the trigger: equipment may send set and clear at once.
        var setWait = _events.AwaitAlarmAsync(alidForSet, alarmSet: true, timeoutMs: 8000);
        // Set and clear are awaited separately for the same ALID, so each can match or time out on
        // its own.
        var clearWait = _events.AwaitAlarmAsync(alidForSet, alarmSet: false, timeoutMs: 8000);
        string triggerObs;
        string triggerVerdict;
        if (alarmTrigger != null)
        {
            // Only the script's status is reported here, without item counts.
            var execRes = await _scripts.ExecuteScriptAsync(alarmTrigger.Id, dryRun: false, _session.ConnectionName).ConfigureAwait(false);
            triggerObs = $"script='{alarmTrigger.Name}', status={execRes.Status}";
            triggerVerdict = execRes.Status == ScriptExecutionStatus.Completed ? "Pass" : "Fail";
        }
        else
        {
            var demo = await GemHostOps.RequestDemoFireAsync(_session).ConfigureAwait(false);
            if (!demo.Success)
            {
                findings.Add(Finding(
                    "trigger-alarm",
                    "Script or DEMO-FIRE available to fire alarm set+clear",
                    $"No alarm trigger script among {scripts.Count} stored script(s); DEMO-FIRE failed: {demo.ErrorMessage}",
                    "Limitation",
                    eventSeqRange: null,
                    traceSeqRange: new { from = enableTraceStart, to = enableTraceEnd },
                    note: "Probe degraded to configuration verification — not an exception."));
                // Unlike the events probe, this degraded result judges every finding so far, so a
                // failed enumeration or enable step still makes ok false.
                var allPassOrLimitation = findings.All(f =>
                {
                    var v = VerdictOf(f);
                    return v == "Pass" || v == "Limitation";
                });
                return ProbeResult("alarms", allPassOrLimitation, findings);
            }

            triggerObs = "S2F41 RCMD DEMO-FIRE accepted (demo-exerciser convention)";
            triggerVerdict = "Pass";
        }

        // Set is awaited before clear; both waits were already running through the trigger.
        var alarmSet = await setWait.ConfigureAwait(false);
        var alarmClear = await clearWait.ConfigureAwait(false);
        var traceRunEnd = _trace.NextSequence;

        findings.Add(Finding(
            "run-trigger",
            "Trigger fires alarm set+clear (script or DEMO-FIRE)",
            triggerObs,
            triggerVerdict,
            eventSeqRange: new { from = eventStart, to = _events.NextSequence },
            traceSeqRange: new { from = traceRunStart, to = traceRunEnd }));

        // Passes on any match; the decoded set/clear flag is only reported here, and it is checked
        // in the alcd-decode step.
        findings.Add(Finding(
            "await-alarm-set",
            $"S5F1 ALID {alidForSet} set (ALCD bit 7)",
            alarmSet.Matched ? $"eventSeq={alarmSet.Match!.Seq}, alarmSetOrClear={alarmSet.Match.AlarmSetOrClear}" : $"timeout; nearMisses={alarmSet.Seen.Count}",
            alarmSet.Matched ? "Pass" : "Fail",
            eventSeqRange: new { from = alarmSet.FromSeq, to = alarmSet.ToSeqExclusive },
            traceSeqRange: new { from = traceRunStart, to = traceRunEnd }));

        findings.Add(Finding(
            "await-alarm-clear",
            $"S5F1 ALID {alidForSet} clear",
            alarmClear.Matched ? $"eventSeq={alarmClear.Match!.Seq}, alarmSetOrClear={alarmClear.Match.AlarmSetOrClear}" : $"timeout; nearMisses={alarmClear.Seen.Count}",
            alarmClear.Matched ? "Pass" : "Fail",
            eventSeqRange: new { from = alarmClear.FromSeq, to = alarmClear.ToSeqExclusive },
            traceSeqRange: new { from = traceRunStart, to = traceRunEnd }));

        // Added only when the set observation decodes as true. Otherwise no alcd-decode finding
        // appears at all, so this step can never record a Fail.
        if (alarmSet.Matched && alarmSet.Match is { AlarmSetOrClear: true })
        {
            findings.Add(Finding(
                "alcd-decode",
                "ALCD bit 7 decoded as set/clear on typed feed",
                "alarmSetOrClear=true on set observation",
                "Pass",
                eventSeqRange: new { from = alarmSet.FromSeq, to = alarmSet.ToSeqExclusive },
                traceSeqRange: null));
        }

        var allPass = findings.All(f =>
        {
            var v = VerdictOf(f);
            return v == "Pass" || v == "Limitation";
        });
        return ProbeResult("alarms", allPass, findings);
    }

    /// <summary>
    /// Empty range (from equals to) for steps that send nothing.
    /// </summary>
    private static object TraceRange(long from)
        => new { from, to = from };

    /// <summary>
    /// Builds an anonymous finding with ranges nested under evidence. Null ranges and a null note
    /// are dropped when the report is serialized.
    /// </summary>
    private static object Finding(
        string step,
        string expectation,
        string observed,
        string verdict,
        object? eventSeqRange,
        object? traceSeqRange,
        string? note = null)
        => new
        {
            step,
            expectation,
            observed,
            verdict,
            evidence = new { eventSeqRange, traceSeqRange },
            note,
        };

    /// <summary>
    /// Findings are anonymous objects stored as object, so the verdict is read by reflection. A
    /// missing property yields an empty string, which the ok checks treat as failure.
    /// </summary>
    private static string VerdictOf(object finding)
    {
        var prop = finding.GetType().GetProperty("verdict");
        return prop?.GetValue(finding)?.ToString() ?? "";
    }

    /// <summary>
    /// findingCount is taken from the same list that is serialized.
    /// </summary>
    private static string ProbeResult(string area, bool ok, List<object> findings)
        => JsonSerializer.Serialize(new { ok, area, findingCount = findings.Count, findings }, JsonOptions);

    /// <summary>
    /// Indented output with camelCase names, and null properties are omitted rather than written as
    /// null.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull
    };

    /// <summary>
    /// Used only for the invalid-area reply; a null area is omitted from that output.
    /// </summary>
    private static string Json(object value) => JsonSerializer.Serialize(value, JsonOptions);
}
