// Stand-in for SECS equipment (a device, not rebuilt here). It listens HSMS passive on
// 127.0.0.1 through the project's own HsmsHostConnection and answers the primaries the host's
// jobs send, computing each reply from what it was sent: status variables, equipment
// constants, reports/links/enabled events, alarms, recipes and terminal text. On the remote
// command DEMO-FIRE it sends S6F11 for every enabled CEID and S5F1 set then clear for every
// enabled alarm.
using System.Collections.Concurrent;
using GarnoNex.Secs;
using GarnoNex.Secs.Hsms;
using GarnoNex.Secs.Values;
using static GarnoNex.Secs.Messages.SecsValueReader;

namespace SecsEquipmentStub;

public sealed class EquipmentStub : IDisposable
{
    private const string ModelName = "STUB-EQ";
    private const string SoftwareRevision = "1.0";

    private static readonly Dictionary<ulong, string> StatusVariableNames = new()
    {
        [1] = "Clock", [2] = "ControlState", [3] = "ProcessState", [4] = "EventsSent"
    };

    private static readonly Dictionary<ulong, string> AlarmTexts = new()
    {
        [1] = "Door open", [2] = "Over temperature"
    };

    private readonly ConcurrentDictionary<ulong, SecsValue> _constants = new()
    {
        [1] = new U1Value(1), [2] = new U2Value(10)
    };
    private readonly ConcurrentDictionary<ulong, List<ulong>> _reports = new();
    private readonly ConcurrentDictionary<ulong, List<ulong>> _links = new();
    private readonly ConcurrentDictionary<ulong, bool> _enabledEvents = new();
    private readonly ConcurrentDictionary<ulong, bool> _enabledAlarms = new();
    private readonly ConcurrentDictionary<string, byte[]> _recipes = new();
    private HsmsHostConnection? _connection;
    private int _eventsSent;

    public void Start(int port)
    {
        var settings = ConnectionSettings.CreateFromString($"HSMS,0,Passive,127.0.0.1,{port},45000,10000,5000,10000,5000,3");
        _connection = new HsmsHostConnection("equipment", settings, null);
        _connection.PrimaryMessageReceived += (_, e) => OnPrimary(e.Message);
        _connection.Connect();
    }

    public void Dispose() => _connection?.Dispose();

    private void OnPrimary(SecsMessage m)
    {
        List<SecsValue> items = m.Body is LValue l ? l.Value : new List<SecsValue>();
        // Unlike equipment that follows SEMI E5, an empty S1F3 or S2F13 list gets an empty reply
        // here rather than every SV or EC. Any odd function not listed here is acknowledged with a
        // single zero byte, where E5 equipment answers an unknown stream or function with S9F3 or
        // S9F5.
        SecsValue? reply = (m.Stream, m.Function) switch
        {
            (1, 1) => L(new AValue(ModelName), new AValue(SoftwareRevision)),
            (1, 3) => new LValue(Ids(items).Select(StatusValue).ToList()),
            (1, 11) => new LValue((items.Count == 0 ? StatusVariableNames.Keys.ToList() : Ids(items)).Select(id =>
                (SecsValue)L(new U4Value((uint)id), new AValue(StatusVariableNames.GetValueOrDefault(id, "")), new AValue(""))).ToList()),
            (1, 13) => L(Ack(0), L(new AValue(ModelName), new AValue(SoftwareRevision))),
            (2, 13) => new LValue(Ids(items).Select(id => _constants.GetValueOrDefault(id) ?? new LValue()).ToList()),
            (2, 15) => Ack(SetConstants(items)),
            (2, 29) => new LValue((items.Count == 0 ? _constants.Keys.ToList() : Ids(items)).Select(id =>
                (SecsValue)L(new U4Value((uint)id), new AValue($"EC{id}"), new U4Value(0), new U4Value(1000),
                    _constants.GetValueOrDefault(id) ?? new LValue(), new AValue(""))).ToList()),
            (2, 33) => Ack(DefineReports(items)),
            (2, 35) => Ack(LinkReports(items)),
            (2, 37) => Ack(EnableEvents(items)),
            (2, 41) => RemoteCommand(items),
            (5, 3) => Ack(EnableAlarms(items)),
            (5, 5) => new LValue((items.Count == 0 ? AlarmTexts.Keys.ToList() : Ids(items)).Where(AlarmTexts.ContainsKey).Select(id =>
                (SecsValue)L(new BiValue(new byte[] { 1 }), new U4Value((uint)id), new AValue(AlarmTexts[id]))).ToList()),
            (7, 1) => Ack(0),
            (7, 3) => Ack(StoreRecipe(items)),
            (7, 5) => m.Body is AValue ppid && _recipes.TryGetValue(ppid.Value, out var pp) ? L(ppid, new BiValue(pp)) : new LValue(),
            (7, 17) => Ack(DeleteRecipes(items)),
            (7, 19) => new LValue(_recipes.Keys.Select(k => (SecsValue)new AValue(k)).ToList()),
            (7, 25) => L(m.Body ?? new AValue(""), new AValue(ModelName), new AValue(SoftwareRevision), new LValue()),
            (10, 3) => Ack(0),
            (16, 11) or (16, 65) => L(items.Count > 1 ? items[1] : new AValue(""), L(new BoValue(true), new LValue())),
            (9, _) => null, // stream 9 reports errors; nothing answers it
            _ => m.Function % 2 == 1 ? Ack(0) : null
        };

        if (reply == null || !m.ExpectsReply)
        {
            return;
        }
        _connection!.SendMessage(new SecsMessage(m.Stream, m.Function + 1, reply, false, m.TransactionId));

        if ((m.Stream, m.Function) == (10, 3) && items.Count > 1)
        {
            Send(10, 1, L(items[0], new AValue($"Equipment received: {ToText(items[1])}")));
        }
        if ((m.Stream, m.Function) == (2, 41) && ToText(items.FirstOrDefault()!) == "DEMO-FIRE")
        {
            _ = Task.Run(FireDemo);
        }
    }

    private SecsValue RemoteCommand(List<SecsValue> items)
    {
        // HCACK 0 = acknowledged; 1 = invalid command (no RCMD given)
        byte hcack = (byte)(ToText(items.FirstOrDefault()!).Length > 0 ? 0 : 1);
        return L(Ack(hcack), new LValue());
    }

    private void FireDemo()
    {
        foreach (ulong ceid in _enabledEvents.Where(e => e.Value).Select(e => e.Key).OrderBy(c => c))
        {
            var reports = _links.GetValueOrDefault(ceid) ?? new List<ulong>();
            var data = reports.Select(rptid => (SecsValue)L(new U4Value((uint)rptid),
                new LValue((_reports.GetValueOrDefault(rptid) ?? new List<ulong>()).Select(StatusValue).ToList()))).ToList();
            Interlocked.Increment(ref _eventsSent);
            Send(6, 11, L(new U4Value(0), new U4Value((uint)ceid), new LValue(data)));
        }
        foreach (ulong alid in _enabledAlarms.Where(a => a.Value).Select(a => a.Key).OrderBy(a => a))
        {
            Send(5, 1, L(new BiValue(new byte[] { 0x81 }), new U4Value((uint)alid), new AValue(AlarmTexts[alid])));
            Send(5, 1, L(new BiValue(new byte[] { 0x01 }), new U4Value((uint)alid), new AValue(AlarmTexts[alid])));
        }
    }

    private void Send(int stream, int function, SecsValue body)
    {
        try
        {
            _connection!.SendMessageAndWaitForReply(new SecsMessage(stream, function, body, true, 0));
        }
        catch (Exception ex) when (ex is TimeoutException or IOException or InvalidOperationException)
        {
            Console.Error.WriteLine($"S{stream}F{function} not answered: {ex.Message}");
        }
    }

    private SecsValue StatusValue(ulong svid) => svid switch
    {
        1 => new AValue(DateTime.Now.ToString("yyyyMMddHHmmssff")),
        2 => new U1Value(5),
        3 => new U1Value(1),
        4 => new U4Value((uint)_eventsSent),
        _ => new LValue()
    };

    private byte SetConstants(List<SecsValue> items)
    {
        foreach (LValue pair in items.OfType<LValue>().Where(p => p.Value.Count == 2))
        {
            ulong ecid = ToUInt64(pair.Value[0]);
            if (!_constants.ContainsKey(ecid))
            {
                return 1; // EAC 1: constant does not exist
            }
            _constants[ecid] = pair.Value[1];
        }
        return 0;
    }

    private byte DefineReports(List<SecsValue> items)
    {
        var reports = items.Count > 1 && items[1] is LValue list ? list.Value.OfType<LValue>().ToList() : new List<LValue>();
        if (reports.Count == 0)
        {
            _reports.Clear();
            return 0;
        }
        foreach (LValue report in reports)
        {
            ulong rptid = ToUInt64(report.Value[0]);
            var vids = Ids(((LValue)report.Value[1]).Value);
            if (vids.Count == 0)
            {
                _reports.TryRemove(rptid, out _);
            }
            else if (!_reports.TryAdd(rptid, vids))
            {
                return 3; // DRACK 3: RPTID already defined
            }
        }
        return 0;
    }

    private byte LinkReports(List<SecsValue> items)
    {
        var links = items.Count > 1 && items[1] is LValue list ? list.Value.OfType<LValue>().ToList() : new List<LValue>();
        foreach (LValue link in links)
        {
            ulong ceid = ToUInt64(link.Value[0]);
            var rptids = Ids(((LValue)link.Value[1]).Value);
            if (rptids.Any(r => !_reports.ContainsKey(r)))
            {
                return 5; // LRACK 5: RPTID does not exist
            }
            if (rptids.Count == 0)
            {
                _links.TryRemove(ceid, out _);
            }
            else
            {
                _links[ceid] = rptids;
            }
        }
        return 0;
    }

    private byte EnableEvents(List<SecsValue> items)
    {
        bool enable = items.Count > 0 && items[0] is BoValue b && b.Value;
        var ceids = items.Count > 1 && items[1] is LValue list ? Ids(list.Value) : new List<ulong>();
        // An empty CEID list here changes only the CEIDs that currently have links, and every CEID
        // is accepted with ERACK 0. Under E5, an empty list covers all of the equipment's CEIDs
        // and an unknown CEID gets ERACK 1.
        foreach (ulong ceid in ceids.Count == 0 ? _links.Keys.ToList() : ceids)
        {
            _enabledEvents[ceid] = enable;
        }
        return 0;
    }

    private byte EnableAlarms(List<SecsValue> items)
    {
        bool enable = items.Count > 0 && items[0] is BiValue b && b.Value.Length > 0 && (b.Value[0] & 0x80) != 0;
        var alids = items.Count > 1 ? (items[1] is LValue list ? Ids(list.Value) : new List<ulong> { ToUInt64(items[1]) }) : new List<ulong>();
        alids.RemoveAll(a => a == 0);
        if (alids.Any(a => !AlarmTexts.ContainsKey(a)))
        {
            return 1; // ACKC5 1: unknown ALID
        }
        foreach (ulong alid in alids.Count == 0 ? AlarmTexts.Keys.ToList() : alids)
        {
            _enabledAlarms[alid] = enable;
        }
        return 0;
    }

    private byte StoreRecipe(List<SecsValue> items)
    {
        if (items.Count < 2)
        {
            return 1;
        }
        _recipes[ToText(items[0])] = items[1] is BiValue body ? body.Value : System.Text.Encoding.ASCII.GetBytes(ToText(items[1]));
        return 0;
    }

    private byte DeleteRecipes(List<SecsValue> items)
    {
        if (items.Count == 0)
        {
            _recipes.Clear();
        }
        return (byte)(items.Select(ToText).Count(ppid => !_recipes.TryRemove(ppid, out _)) == 0 ? 0 : 4); // ACKC7 4: PPID not found
    }

    private static LValue L(params SecsValue[] items) => new(items.ToList());

    private static BiValue Ack(byte code) => new(new[] { code });

    private static List<ulong> Ids(List<SecsValue> items) => items.Select(ToUInt64).ToList();
}
