/*
 * Drives HsmsHostConnection over loopback TCP. xUnit builds a new instance of this class for each
 * test, so every test gets its own EquipmentStub listening passive on a port that was just found
 * free. The Host helper builds active or passive connections toward that stub or toward another
 * host. The replies asserted here are the ones the stub computes, such as its model and revision
 * in S1F14 and the fixed U1 5 for SVID 2, so changing the stub changes these expectations.
 */
using System.Net;
using System.Net.Sockets;
using GarnoNex.Secs;
using GarnoNex.Secs.Hsms;
using GarnoNex.Secs.Messages;
using GarnoNex.Secs.Sml;
using GarnoNex.Secs.Values;
using SecsEquipmentStub;

namespace GarnoNex.Secs.Tests;

public sealed class HsmsHostConnectionTests : IDisposable
{
    private readonly EquipmentStub _equipment = new();
    private readonly int _port = FreePort();

    public HsmsHostConnectionTests() => _equipment.Start(_port);

    public void Dispose() => _equipment.Dispose();

    internal static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>
    /// Settings fields in order are HSMS, device ID 1, mode, address and port, then T3, T5, T6 and
    /// T7 in milliseconds, then two more fields. T3 defaults to 45 s and can be lowered so that
    /// timeout tests finish quickly.
    /// </summary>
    private HsmsHostConnection Host(string mode = "Active", int? port = null, int t3 = 45000)
    {
        var settings = ConnectionSettings.CreateFromString($"HSMS,1,{mode},127.0.0.1,{port ?? _port},{t3},10000,5000,10000,5000,3");
        return new HsmsHostConnection("test", settings, null);
    }

    [Fact]
    public void Active_connect_selects_and_S1F13_gets_its_reply()
    {
        using var host = Host();
        host.Connect();
        host.WaitForConnected(TimeSpan.FromSeconds(5));
        Assert.True(host.IsSelected);

        var reply = host.SendMessageAndWaitForReply(SmlParser.Parse("S1F13 W <L [0]> ."));

        Assert.Equal("S1F14 (L[2] {B[1] 0 L[2] {A \"STUB-EQ\" A \"1.0\"}})", reply!.ToString());
    }

    [Fact]
    public async Task Reply_is_matched_by_system_bytes_while_another_waits_and_T3_ends_the_unanswered_one()
    {
        using var host = Host(t3: 800);
        host.Connect();
        host.WaitForConnected(TimeSpan.FromSeconds(5));

        // The stub never replies to a stream 9 primary, so this wait can end only when the 800 ms
        // T3 timer runs out.
        var unanswered = new SecsMessage(9, 1, null, true, 0);
        Task<SecsMessage?> pending = host.SendMessageAndWaitForReplyAsync(unanswered);
        Assert.NotEqual(0, unanswered.TransactionId);

        var reply = await host.SendMessageAndWaitForReplyAsync(new SecsMessage(1, 3, SmlParser.ParseItem("<L [1] <U4 2>>"), true, 0));
        // The S1F3 reply arrives while the S9F1 wait is still open, which shows that replies are
        // matched by system bytes and not by the order of sends.
        Assert.Equal("S1F4 (L[1] {U1 5})", reply!.ToString());
        Assert.False(pending.IsCompleted);

        await Assert.ThrowsAsync<TimeoutException>(() => pending);
        // The token cancels after 50 ms, well before the 800 ms T3, so the wait ends by
        // cancellation. ThrowsAnyAsync also accepts derived types such as TaskCanceledException.
        using var cts = new CancellationTokenSource(50);
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => host.SendMessageAndWaitForReplyAsync(new SecsMessage(9, 3, null, true, 0), cts.Token));
    }

    [Fact]
    public async Task Passive_host_raises_the_promoted_primary_received_then_handled_and_disconnect_fails_the_pending_wait()
    {
        // Two host connections are linked to each other on a fresh port, and the stub started by
        // the constructor takes no part.
        int port = FreePort();
        using var host = Host("Passive", port);
        host.Connect();
        var order = new List<string>();
        var handled = new TaskCompletionSource<SecsMessage>();
        host.PrimaryMessageReceived += (_, e) => order.Add("received");
        host.PrimaryMessageHandled += (_, e) => { order.Add("handled"); handled.TrySetResult(e.Message); };
        using var peer = Host("Active", port);
        peer.Connect();
        host.WaitForConnected(TimeSpan.FromSeconds(5));
        peer.WaitForConnected(TimeSpan.FromSeconds(5));

        Task<SecsMessage?> pending = peer.SendMessageAndWaitForReplyAsync(SmlParser.Parse("S6F11 W <L [3] <U4 0> <U4 1001> <L [0]>> ."));
        Assert.IsType<S6F11>(await handled.Task.WaitAsync(TimeSpan.FromSeconds(5)));
        Assert.Equal(new[] { "received", "handled" }, order);

        peer.Disconnect();
        await Assert.ThrowsAsync<IOException>(() => pending);
        Assert.Throws<InvalidOperationException>(() => peer.SendMessage(SmlParser.Parse("S1F1 W .")));
        // The passive side sees the dropped link on its own thread, so the test polls for up to 2
        // s before asserting.
        SpinWait.SpinUntil(() => !host.IsSelected, 2000);
        Assert.False(host.IsSelected);
    }

    [Fact]
    public void Codec_round_trips_every_item_type()
    {
        var all = SmlParser.ParseItem("<L [14] <L [0]> <A \"text\"> <B 0x00 0xFF> <BOOLEAN TRUE> <U1 255> <U2 65535> <U4 4294967295> <U8 18446744073709551615> <I1 -128> <I2 -32768> <I4 -2147483648> <I8 -9223372036854775808> <F4 1.5> <F8 -2.25>>");

        SecsValue? decoded = SecsItemCodec.Decode(SecsItemCodec.Encode(all));

        Assert.Equal(SmlFormatter.Format(all), SmlFormatter.Format(decoded));
        Assert.Equal(new byte[] { 0x01, 0x02, 0xA5, 0x01, 0x07, 0xA9, 0x02, 0x01, 0x2C },
            SecsItemCodec.Encode(SmlParser.ParseItem("<L [2] <U1 7> <U2 300>>")));
    }
}
