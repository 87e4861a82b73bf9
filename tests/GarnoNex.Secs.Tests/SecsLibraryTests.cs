/*
 * Checks the offline parts of the SECS library: SML parsing and its error reports, formatter
 * output that must parse back to the same text, promotion of generic messages to typed classes,
 * and how ConnectionSettings reads a comma-separated settings string.
 */
using GarnoNex.Secs;
using GarnoNex.Secs.Hsms;
using GarnoNex.Secs.Messages;
using GarnoNex.Secs.Sml;
using GarnoNex.Secs.Values;

namespace GarnoNex.Secs.Tests;

public class SecsLibraryTests
{
    [Fact]
    public void SmlParser_reads_header_wbit_and_nested_items()
    {
        SecsMessage m = SmlParser.Parse("S2F33 W <L [2] <U4 7> <L [1] <L [2] <U4 1> <L [2] <U4 1001> <U4 1002>>>>> .");

        Assert.Equal((2, 33, true), (m.Stream, m.Function, m.ExpectsReply));
        var body = Assert.IsType<LValue>(m.Body);
        Assert.Equal(7u, Assert.IsType<U4Value>(body.Value[0]).Value);
        var vids = (LValue)((LValue)((LValue)body.Value[1]).Value[0]).Value[1];
        Assert.Equal(new uint[] { 1001, 1002 }, vids.Value.Cast<U4Value>().Select(v => v.Value));
    }

    [Fact]
    public void SmlParser_reports_malformed_input_with_its_position()
    {
        // The list declares two items but holds only one, and the exception carries the character
        // position where parsing stopped.
        var ex = Assert.Throws<SmlParseException>(() => SmlParser.Parse("S1F1 W <L [2] <A \"x\">> ."));
        Assert.Equal(22, ex.Position);

        // 300 is outside the 0..255 range of U1, so the value token itself is reported.
        var range = Assert.Throws<SmlParseException>(() => SmlParser.ParseItem("<U1 300>"));
        Assert.Equal("300", range.OffendingToken);
    }

    [Fact]
    public void SmlFormatter_output_parses_back_to_the_same_message()
    {
        const string sml = "S6F11 W <L [3] <U4 1> <U4 1001> <L [6] <A \"lot \\\"7\\\"\"> <B 0x01 0x80> <BOOLEAN TRUE> <I2 -5> <F8 2.5> <U8 18446744073709551615>>> .";
        SecsMessage first = SmlParser.Parse(sml);
        string formatted = SmlFormatter.Format(first);
        SecsMessage second = SmlParser.Parse(formatted);

        // Formatting the reparsed message gives the same text, so escaped quotes, binary bytes and
        // the U8 maximum all survive the round trip.
        Assert.Equal(formatted, SmlFormatter.Format(second));
        Assert.Equal(first.ToString(), second.ToString());
    }

    [Fact]
    public void Generic_messages_promote_to_their_typed_classes()
    {
        // The CEID is sent as U2 yet comes back as the ulong 1001, so the typed class accepts
        // unsigned widths other than U4.
        var s6f11 = MessageTypeMap.Promote(SmlParser.Parse("S6F11 W <L [3] <U4 0> <U2 1001> <L [0]>> ."));
        Assert.Equal(1001ul, Assert.IsType<S6F11>(s6f11).CollectionEventId);

        var s1f24 = MessageTypeMap.Promote(SmlParser.Parse("S1F24 <L [2] <L [2] <U4 5> <A \"Start\">> <L [2] <U4 6> <A \"Stop\">>> ."));
        Assert.Equal(new[] { "5:Start", "6:Stop" },
            Assert.IsType<S1F24>(s1f24).CollectionEventDescriptions.Select(d => $"{d.Id}:{d.Name}"));

        var other = SmlParser.Parse("S1F2 <L [0]> .");
        Assert.Same(other, MessageTypeMap.Promote(other));
    }

    [Fact]
    public void ConnectionSettings_parse_mode_timers_in_ms_and_fall_back_on_bad_fields()
    {
        // Mode is read without regard to case. The values x and -1 for T5 and T6 fall back to
        // defaults of 10 s and 5 s, while the valid timer fields are taken as milliseconds.
        var s = ConnectionSettings.CreateFromString("HSMS,7,passive,127.0.0.1,5001,1500,x,-1,2000");
        Assert.Equal((7, HsmsConnectionMode.Passive, 5001), (s.DeviceId, s.Mode, s.Port));
        Assert.Equal(TimeSpan.FromMilliseconds(1500), s.T3Reply);
        Assert.Equal(TimeSpan.FromSeconds(10), s.T5ConnectSeparation);
        Assert.Equal(TimeSpan.FromSeconds(5), s.T6Control);
        Assert.Equal(TimeSpan.FromMilliseconds(2000), s.T7NotSelected);

        var active = ConnectionSettings.CreateFromString("HSMS,bad,Active,,notaport");
        Assert.Equal((0, HsmsConnectionMode.Active, "127.0.0.1", 5000), (active.DeviceId, active.Mode, active.IpAddress, active.Port));
        Assert.Throws<FormatException>(() => ConnectionSettings.CreateFromString("HSMS,1,Active"));
    }
}
