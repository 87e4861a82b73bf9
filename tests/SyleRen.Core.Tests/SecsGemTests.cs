/*
 * Checks the building and decoding of HSMS frames: SecsGemEventFactory turns a data frame into an
 * alarm event and a control frame into a control event, and HsmsStreamReader reads length-prefixed
 * frames from a stream one at a time.
 */
using SyleRen.Core.SecsGem;

public class SecsGemTests
{
    // <L[3] <B 0x80> <U4 1001> <A "Door open">>: S5F1 alarm set, ALID 1001
    private static readonly byte[] S5F1Body =
        [0x01, 0x03, 0x21, 0x01, 0x80, 0xB1, 0x04, 0x00, 0x00, 0x03, 0xE9, 0x41, 0x09, .."Door open"u8];

    [Fact]
    public void EventFactoryDecodesAlarmAndControlFrames()
    {
        var factory = new SecsGemEventFactory();

        // Stream 5, function 1, W-bit set and system bytes 42; the system bytes reappear on the
        // decoded event.
        var alarm = factory.FromHsms(HsmsFrame.BuildData(1, 5, 1, wBit: true, 42, S5F1Body), "EQ-1")!;
        Assert.Equal(SecsGemEventKind.AlarmSet, alarm.Kind);
        Assert.Equal("1001", alarm.AlarmCode);
        Assert.Equal("Door open", alarm.AlarmText);
        Assert.Equal(4, alarm.Severity);
        Assert.Equal(42u, alarm.SystemBytes);

        var select = factory.FromHsms(HsmsFrame.BuildSelectReq(1, 7), "EQ-1")!;
        Assert.Equal(SecsGemEventKind.Control, select.Kind);
        Assert.Equal("Select.req", select.Description);

        // Five bytes are shorter than an HSMS header, so the factory returns null instead of
        // throwing.
        Assert.Null(factory.FromHsms(new byte[5], "EQ-1"));
    }

    [Fact]
    public async Task FramesRoundTripThroughTheStreamReader()
    {
        // BuildS10F1 produces stream 10, function 1 with the W-bit set, and the assertion below
        // checks every header field.
        var data = HsmsFrame.BuildS10F1(3, 0x01020304, 2, "hello");
        var stream = new MemoryStream([.. data, .. HsmsFrame.BuildLinktestReq(3, 9)]);

        var frame = await HsmsStreamReader.ReadFrameAsync(stream, default);
        Assert.Equal(data, frame);
        var header = HsmsHeader.Parse(frame);
        Assert.Equal((3, 10, 1, true, 0x01020304u, false), (header.SessionId, header.Stream, header.Function, header.WBit, header.SystemBytes, header.IsControl));

        var linktest = HsmsHeader.Parse(await HsmsStreamReader.ReadFrameAsync(stream, default));
        Assert.Equal(HsmsSType.LinktestReq, linktest.SType);
        // Null is returned only when the stream ends exactly between frames.
        Assert.Null(await HsmsStreamReader.ReadFrameAsync(stream, default)); // clean EOF

        // A frame cut two bytes short throws EndOfStreamException, and a declared length of 3,
        // less than the 10-byte header, throws InvalidDataException.
        await Assert.ThrowsAsync<EndOfStreamException>(() => HsmsStreamReader.ReadFrameAsync(new MemoryStream(data[..^2]), default));
        await Assert.ThrowsAsync<InvalidDataException>(() => HsmsStreamReader.ReadFrameAsync(new MemoryStream([0, 0, 0, 3, 0, 0, 0]), default));
    }
}
