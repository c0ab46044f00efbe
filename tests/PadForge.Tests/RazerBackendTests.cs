/*
 * Checks RazerDirectProtocol's report builders and reply checks with no device at all. Rows come
 * from RazerDirectTable by product id, and requests are built from them. A reply is forged by
 * cloning a request and setting its status byte. AssertReport is the shared yardstick: it checks
 * the length, the header bytes, the leading arguments and the checksum of each built report, so
 * each test only lists the bytes it expects. The tests cover probing and claiming, painting per
 * led, handing back stored or spectrum effects, sorting replies into outcomes, and reading then
 * restoring a classic row.
 */
using PadForge.Common.Input.Peripherals;

namespace PadForge.Tests;

/// <summary>
/// Razer rows of the direct table through the protocol the backend speaks: the probe read and its
/// answer, the claim and colour reports per family, the hand-back read from what the device held,
/// and the reply checks.
/// </summary>
public sealed class RazerBackendTests
{
    /// <summary>The device's answer to a request: the same report with a status byte set.</summary>
    private static byte[] Answer(byte[] request, byte status, Action<byte[]>? fill = null)
    {
        // Cloning keeps the request's header, so the reply matches its request unless fill changes
        // a field afterwards. Fill runs after the status is set, so it can also overwrite the
        // status.
        var reply = (byte[])request.Clone();
        reply[RazerDirectProtocol.StatusAt] = status;
        fill?.Invoke(reply);
        return reply;
    }

    private static void AssertReport(byte[] report, byte transaction, byte commandClass, byte command, int size, params byte[] arguments)
    {
        // Only the first arguments.Length argument bytes are compared; the last check ties the
        // byte at CrcAt to whatever Crc computes over the finished report.
        Assert.Equal(RazerDirectProtocol.BufferLength, report.Length);
        Assert.Equal(transaction, report[RazerDirectProtocol.TransactionAt]);
        Assert.Equal(size, report[RazerDirectProtocol.SizeAt]);
        Assert.Equal(commandClass, report[RazerDirectProtocol.ClassAt]);
        Assert.Equal(command, report[RazerDirectProtocol.CommandAt]);
        Assert.Equal(arguments, report.AsSpan(RazerDirectProtocol.ArgumentsAt, arguments.Length).ToArray());
        Assert.Equal(RazerDirectProtocol.Crc(report), report[RazerDirectProtocol.CrcAt]);
    }

    [Fact]
    public void RazerNagaTrinity_IsProbed_ThenClaimedAndGivenItsColourFrame()
    {
        var row = RazerDirectTable.Find(0x0067)!;
        Assert.Equal(RazerFamily.ExtendedFrame, row.Family);
        Assert.True(row.HasColorPath);

        // The first candidate from ProbeIds is used for the probe, the claim and the paint, so all
        // three carry the same transaction byte, which the asserts expect to be 0x1F.
        byte id = RazerDirectProtocol.ProbeIds(row)[0];
        var probe = RazerDirectProtocol.ProbeRead(row, id)!;
        AssertReport(probe, 0x1F, 0x0F, 0x84, 3, 0x01, 0x00, 0x00);
        Assert.Equal(RazerReply.Accepted, RazerDirectProtocol.Check(probe, Answer(probe, RazerDirectProtocol.StatusSuccess)));

        var claim = RazerDirectProtocol.Claim(row, id);
        AssertReport(Assert.Single(claim), 0x1F, 0x0F, 0x02, 12, 0x00, 0x00, 0x08);

        // For this family Paint yields a single report for all of row.Leds. The colour 0xFF8000 is
        // split into its bytes FF, 80, 00, and that triple appears three times at the end of the
        // arguments.
        var frame = Assert.Single(RazerDirectProtocol.Paint(row, id, row.Leds, 0xFF8000));
        AssertReport(frame, 0x1F, 0x0F, 0x03, 14,
            0x00, 0x00, 0x00, 0x00, 0x02, 0xFF, 0x80, 0x00, 0xFF, 0x80, 0x00, 0xFF, 0x80, 0x00);
    }

    [Fact]
    public void RazerExtendedRows_PaintEachLed_HandBackWhatTheyHeld_OrTheirSpectrum()
    {
        var row = RazerDirectTable.Find(0x0059)!;   // Lancehead: leds 04, 01, 11, 10
        // Unlike the single frame above, this row gets one report per led. paint.Count equals
        // row.Leds.Length, report i names row.Leds[i] as its second argument, and the colour
        // 0x123456 ends the report as 12 34 56.
        var paint = RazerDirectProtocol.Paint(row, row.TransactionId, row.Leds, 0x123456);
        Assert.Equal(row.Leds.Length, paint.Count);
        for (int i = 0; i < paint.Count; i++)
            AssertReport(paint[i], 0x3F, 0x0F, 0x02, 9, 0x00, row.Leds[i], 0x01, 0x00, 0x00, 0x01, 0x12, 0x34, 0x56);

        // A led that held a breathing effect in one colour gets that effect back.
        var read = RazerDirectProtocol.StoredReads(row, row.TransactionId, new byte[] { 0x04 })[0];
        // The fill puts into the argument bytes what the device would report holding for led 0x04.
        // The rebuilt report below keeps every one of these argument bytes except the first, which
        // becomes 0x00.
        var held = Answer(read, RazerDirectProtocol.StatusSuccess, r =>
        {
            var a = r.AsSpan(RazerDirectProtocol.ArgumentsAt);
            a[0] = 0x01; a[1] = 0x04; a[2] = 0x02; a[3] = 0x01; a[4] = 0x28; a[5] = 1; a[6] = 0xAA; a[7] = 0xBB; a[8] = 0xCC;
        });
        Assert.True(RazerDirectProtocol.TryStoredEffect(row.TransactionId, 0x04, held, out var back));
        AssertReport(back!, 0x3F, 0x0F, 0x02, 9, 0x00, 0x04, 0x02, 0x01, 0x28, 0x01, 0xAA, 0xBB, 0xCC);
        // The custom-frame effect is not one to hand back.
        held[RazerDirectProtocol.ArgumentsAt + 2] = 0x08;
        // Only the third argument byte changed from the accepted case, so this refusal turns on
        // that byte alone.
        Assert.False(RazerDirectProtocol.TryStoredEffect(row.TransactionId, 0x04, held, out _));

        // Without a stored effect, every spectrum led goes back to its own cycle.
        var spectrum = RazerDirectProtocol.SpectrumBack(row, row.TransactionId);
        // SpectrumBack builds one report per entry of row.SpectrumLeds, not per entry of row.Leds;
        // only the first report is checked, for led 0x04.
        Assert.Equal(row.SpectrumLeds.Length, spectrum.Count);
        AssertReport(spectrum[0], 0x3F, 0x0F, 0x02, 6, 0x00, 0x04, 0x03, 0x00, 0x00, 0x00);
    }

    [Fact]
    public void RazerReplies_OtherRequestsAndUnfinishedRelaysAreEarly_FailuresAreTold()
    {
        var row = RazerDirectTable.Find(0x0067)!;
        // Every case below forges a reply to this one probe request and varies just the command
        // byte or the status, so each assert shows how Check maps a single field.
        var request = RazerDirectProtocol.ProbeRead(row, row.TransactionId)!;

        // A reply whose command byte differs from the request's counts as Early rather than as a
        // failure; a reply still at StatusNew counts as Early too.
        var other = Answer(request, RazerDirectProtocol.StatusSuccess, r => r[RazerDirectProtocol.CommandAt] = 0x85);
        Assert.Equal(RazerReply.Early, RazerDirectProtocol.Check(request, other));
        Assert.Equal(RazerReply.Early, RazerDirectProtocol.Check(request, Answer(request, RazerDirectProtocol.StatusNew)));
        Assert.Equal(RazerReply.NotSupported, RazerDirectProtocol.Check(request, Answer(request, RazerDirectProtocol.StatusNotSupported)));
        Assert.Equal(RazerReply.Timeout, RazerDirectProtocol.Check(request, Answer(request, RazerDirectProtocol.StatusTimeout)));
        Assert.Equal(RazerReply.Failure, RazerDirectProtocol.Check(request, Answer(request, RazerDirectProtocol.StatusFailure)));

        var busy = Answer(request, RazerDirectProtocol.StatusBusy);
        // The same busy reply is Accepted by Check but Early by CheckRelayed, so busy ends a
        // direct exchange yet leaves a relayed one unfinished.
        Assert.Equal(RazerReply.Accepted, RazerDirectProtocol.Check(request, busy));
        Assert.Equal(RazerReply.Early, RazerDirectProtocol.CheckRelayed(request, busy));
    }

    [Fact]
    public void RazerClassicRows_ReadTheirColourBack_AndRestoreStateLast()
    {
        var row = RazerDirectTable.Find(0x0037)!;   // DeathAdder 2013, Classic with state
        byte id = row.TransactionId;
        // For this row with state, one led yields three reads. The forged answers below take them
        // as state, colour and effect, in the order TryClassicStored takes its arguments.
        var reads = RazerDirectProtocol.StoredReads(row, id, new byte[] { 0x01 });
        Assert.Equal(3, reads.Count);
        AssertReport(reads[1], id, 0x03, 0x81, 5, 0x01, 0x01);

        var state = Answer(reads[0], RazerDirectProtocol.StatusSuccess, r => r[11] = 0x01);
        // The forged answers carry their values from byte 11. Here bytes 11 to 13 hold 10 20 30,
        // and these reappear as the last three arguments of back[0].
        var color = Answer(reads[1], RazerDirectProtocol.StatusSuccess, r => { r[11] = 0x10; r[12] = 0x20; r[13] = 0x30; });
        var effect = Answer(reads[2], RazerDirectProtocol.StatusSuccess, r => r[11] = 0x00);
        Assert.True(RazerDirectProtocol.TryClassicStored(id, 0x01, state, color, effect, withState: true, out var back));
        // The restore also comes out as three reports; back[1] is not checked, and back[2] is the
        // last one written.
        Assert.Equal(3, back!.Length);
        AssertReport(back[0], id, 0x03, 0x01, 5, 0x00, 0x01, 0x10, 0x20, 0x30);
        AssertReport(back[2], id, 0x03, 0x00, 3, 0x00, 0x01, 0x01);
    }
}
