using System.Diagnostics;
using HIDMaestro;
using HIDMaestro.Internal;
using HIDMaestro.Internal.Usbip;
using static HIDMaestro.Internal.Usbip.ProtocolEngine;

namespace HIDMaestro.Tests;

public class ProtocolEngineTests
{
    private static ProtocolEngine Engine(string groups = ProtocolProfiles.EchoProtocol) =>
        new(CompiledProtocol.Compile(ProtocolProfiles.Load(groups), ProtocolProfiles.Usb())!, "SN1", 0);

    /// <summary>The host's next read of the input endpoint: the packet, or null for a NAK.</summary>
    private static byte[]? Read(ProtocolEngine engine)
    {
        var room = new byte[64];
        PollResult r = engine.Poll(Stopwatch.GetTimestamp(), 0, room, out int written, out _);
        return r == PollResult.Packet ? room[..written] : null;
    }

    [Fact]
    public void AHostCommandIsAnsweredAndOpensTheInputStream()
    {
        ProtocolEngine engine = Engine();
        engine.SetReport(new byte[] { 0x01, 0x10, 0x20, 0x30 }, Stopwatch.GetTimestamp(), 0);
        // Input stays closed until the host sets mode 1.
        Assert.Null(Read(engine));

        CommandResult result = engine.HandleCommand(new byte[] { 0x01, 0x01 }, Stopwatch.GetTimestamp());

        Assert.Equal(Effect.Reply | Effect.InputOpened | Effect.StateChanged, result.Effect);
        Assert.Equal((0, false, -1), (result.Rule, result.Consume, result.Emit));
        // The reply goes ahead of input: 81, the mode, the command echoed, zeros to its length.
        Assert.Equal(new byte[] { 0x81, 0x01, 0x01, 0x01, 0x00, 0x00 }, Read(engine));
        Assert.Equal(new byte[] { 0x01, 0x10, 0x20, 0x30 }, Read(engine));

        CommandResult rumble = engine.HandleCommand(new byte[] { 0x02, 0x7F }, Stopwatch.GetTimestamp());
        Assert.Equal((Effect.StateChanged, 1, true), (rumble.Effect, rumble.Rule, rumble.Consume));
        var observed = new HMDeviceProtocol(engine);
        Assert.Equal((0x7Fu, true), (observed.GetRegister("rumble"), observed.GetState("mode")));
    }

    [Fact]
    public void ACommandNoRuleAcceptsChangesNothing()
    {
        ProtocolEngine engine = Engine();
        engine.HandleCommand(new byte[] { 0x01, 0x01 }, Stopwatch.GetTimestamp());
        engine.TakeReply(64, new byte[64]);

        // Too short for the commands' minLength, and a first byte no rule matches.
        Assert.Equal(-1, engine.HandleCommand(new byte[] { 0x01 }, Stopwatch.GetTimestamp()).Rule);
        CommandResult unknown = engine.HandleCommand(new byte[] { 0x07, 0x00 }, Stopwatch.GetTimestamp());

        Assert.Equal((Effect.None, -1, -1), (unknown.Effect, unknown.Rule, unknown.Decoder));
        Assert.False(engine.HasReply);
        Assert.Equal(1u, engine.GetRegister(0));
    }

    [Fact]
    public void TheInputStreamClosesWhenTheRegisterLeavesItsCondition()
    {
        ProtocolEngine engine = Engine();
        engine.HandleCommand(new byte[] { 0x01, 0x01 }, Stopwatch.GetTimestamp());
        Assert.True(engine.InputOpenSince(out _));

        CommandResult closed = engine.HandleCommand(new byte[] { 0x01, 0x00 }, Stopwatch.GetTimestamp());

        Assert.True(closed.Effect.HasFlag(Effect.InputClosed));
        Assert.False(closed.Effect.HasFlag(Effect.InputOpened));
        Assert.False(engine.InputOpenSince(out _));
        // The two replies still go out, and then the host is NAKed.
        Assert.NotNull(Read(engine));
        Assert.Equal(new byte[] { 0x81, 0x00, 0x01, 0x00, 0x00, 0x00 }, Read(engine));
        Assert.Null(Read(engine));
    }

    [Fact]
    public void AFullReplyQueueKeepsWhatItsOverflowRuleKeeps()
    {
        byte[] Mode(byte m) => [0x01, m];
        foreach ((string overflow, byte first) in new[] { ("dropNewest", (byte)1), ("dropOldest", (byte)2) })
        {
            ProtocolEngine engine = Engine(ProtocolProfiles.EchoProtocol.Replace("dropNewest", overflow));
            engine.HandleCommand(Mode(1), Stopwatch.GetTimestamp());
            engine.HandleCommand(Mode(2), Stopwatch.GetTimestamp());

            CommandResult third = engine.HandleCommand(Mode(3), Stopwatch.GetTimestamp());

            // The third reply finds both slots full: dropped itself, or the oldest made way for it.
            Assert.Equal(overflow == "dropOldest", third.Effect.HasFlag(Effect.Reply));
            var reply = new byte[6];
            engine.TakeReply(6, reply);
            Assert.Equal(first, reply[1]);
        }
    }
}
