using HIDMaestro;
using HIDMaestro.Internal;
using HIDMaestro.Internal.Programs;
using HIDMaestro.Internal.Usbip;

namespace HIDMaestro.Tests;

/// <summary>The protocol profiles the protocol tests load: one pad, served on USB/IP or by the HID driver.</summary>
internal static class ProtocolProfiles
{
    // Input report 0x01 (three 8-bit axes, 4 bytes with its id) and output report 0x02 (1 byte).
    public const string Descriptor =
        "05 01 09 05 A1 01 85 01 09 30 09 31 09 32 15 00 26 FF 00 75 08 95 03 81 02 85 02 09 01 95 01 91 02 C0";

    // Configuration 1: one HID interface with interrupt IN 0x81 and interrupt OUT 0x02, 64-byte
    // packets, polled every frame.
    public static UsbDescriptorSet Usb() => new(
    [
        0x09, 0x02, 0x29, 0x00, 0x01, 0x01, 0x00, 0x80, 0x32,
        0x09, 0x04, 0x00, 0x00, 0x02, 0x03, 0x00, 0x00, 0x00,
        0x09, 0x21, 0x11, 0x01, 0x00, 0x01, 0x22, 0x21, 0x00,
        0x07, 0x05, 0x81, 0x03, 0x40, 0x00, 0x01,
        0x07, 0x05, 0x02, 0x03, 0x40, 0x00, 0x01,
    ], speed: 2);

    // A pad that sends the SDK's report while its mode is 1: command 01 sets the mode and is
    // answered with 81, the mode and the command echoed; command 02 stores a rumble level.
    public const string EchoProtocol = """
        "protocol": {
          "state": [ { "name": "mode", "bits": 8 }, { "name": "rumble", "bits": 8 } ],
          "input": { "endpoint": "0x81", "while": "mode == 1" },
          "commands": { "endpoint": "0x02", "minLength": 2, "rules": [
            { "match": "01 ..", "store": { "mode": { "byte": 1 } },
              "reply": [ { "hex": "81" }, { "register": "mode" }, { "echo": "0-1" } ], "replyLength": 6 },
            { "match": "02", "store": { "rumble": { "byte": 1 } }, "consume": true }
          ] },
          "replies": { "pending": 2, "overflow": "dropNewest" }
        }
        """;

    // A pad driven by the HID driver that builds its report on a 2 ms clock from its state block,
    // and answers output report 02 with input report 01 echoing the command's byte.
    public const string ClockedModel = """
        "protocol": {
          "state": [ { "name": "mode", "bits": 8, "initial": "0x01" } ],
          "input": { "clock": { "periodMs": 2 } },
          "commands": { "minLength": 2, "rules": [
            { "match": "02 ..", "reply": [ { "hex": "01" }, { "echo": "1-1" } ], "replyLength": 4 }
          ] }
        },
        "stateBlock": { "size": 3, "fields": [
          { "byte": 0, "type": "uint8-axis", "semantic": "leftStickX" },
          { "byte": 1, "type": "uint8-axis", "semantic": "leftStickY" },
          { "byte": 2, "type": "uint8-trigger", "semantic": "rightTrigger" }
        ] },
        "inputReports": [ { "name": "main", "reportId": "0x01", "size": 4, "send": "clock", "while": "mode == 1",
          "program": [ { "const": { "0": "01" } }, { "copy": "0-2", "to": 1 } ] } ]
        """;

    /// <summary>The pad with the model groups given, loaded as a profile file is.</summary>
    public static ControllerProfile Load(string groups)
    {
        var db = ProfileDatabase.LoadTexts(
        [
            ("pad.json", $$"""
                { "id": "pad", "name": "Protocol pad", "type": "gamepad", "vendorId": "0x1209", "productId": "0x0003",
                  "descriptor": "{{Descriptor}}", {{groups}} }
                """),
        ], ModelRegistry.Empty);
        Assert.Empty(db.Issues);
        return Assert.Single(db.All);
    }
}

public class CompiledProtocolTests
{
    private static string Refusal(string groups, UsbDescriptorSet? usb) =>
        Assert.Throws<InvalidOperationException>(() => CompiledProtocol.Compile(ProtocolProfiles.Load(groups), usb!)).Message;

    [Fact]
    public void AProtocolFileCompilesAgainstTheDevicesDescriptors()
    {
        ControllerProfile pad = ProtocolProfiles.Load(ProtocolProfiles.EchoProtocol);

        CompiledProtocol p = CompiledProtocol.Compile(pad, ProtocolProfiles.Usb())!;

        Assert.Equal(((byte)0x81, 64, 1000), (p.InputEndpoint, p.InputPacketSize, p.DescriptorPollMicros));
        Assert.Equal(((byte)0x02, CommandSource.InterruptOut, 2), (p.CommandEndpoint, p.Source, p.CommandMinLength));
        Assert.Equal(["mode", "rumble"], p.StateNames);
        Assert.Equal(2, p.Rules.Length);
        Assert.Equal((6, 2, 4), (p.MaxReplyLength, p.PendingReplies, p.ReportSize));
        Assert.False(p.BuildsReports);
        Assert.Null(CompiledProtocol.Compile(ProtocolProfiles.Load("\"comment\": \"none\""), ProtocolProfiles.Usb()));
    }

    [Fact]
    public void AProtocolThatCannotRunIsRefusedAtItsPlace()
    {
        string Echo(string from, string to) => ProtocolProfiles.EchoProtocol.Replace(from, to);

        Assert.Equal("Profile 'pad': $.protocol.commands.rules[1].store names 'speed', which protocol.state does not declare.",
            Refusal(Echo("\"rumble\": { \"byte\": 1 }", "\"speed\": { \"byte\": 1 }"), ProtocolProfiles.Usb()));
        Assert.Contains("$.protocol.commands.rules[0].reply[2].echo \"0-2\" reaches byte 2, past the minLength 2",
            Refusal(Echo("\"echo\": \"0-1\"", "\"echo\": \"0-2\""), ProtocolProfiles.Usb()));
        Assert.Contains("$.protocol.input.endpoint 0x83 is not an endpoint of the configuration descriptor",
            Refusal(Echo("\"0x81\"", "\"0x83\""), ProtocolProfiles.Usb()));
        Assert.Contains("$.protocol.input.endpoint goes with the usbip backend",
            Refusal(ProtocolProfiles.EchoProtocol, null));
        // On the HID driver a reply is one of the descriptor's input reports, at its length.
        Assert.Contains("$.protocol.commands.rules[0].replyLength: the reply runs 2 bytes",
            Refusal(ProtocolProfiles.ClockedModel.Replace(", \"replyLength\": 4", ""), null));
        Assert.Contains("$.protocol.input.clock.periodMs",
            Refusal(ProtocolProfiles.ClockedModel.Replace("\"clock\": { \"periodMs\": 2 }", "\"clock\": { }"), null));
    }

    [Fact]
    public void AModelFormErrorIsRefusedAtTheKeyTheFileWrote()
    {
        string Model(string from, string to) => ProtocolProfiles.ClockedModel.Replace(from, to);
        string Path(string groups)
        {
            string message = Refusal(groups, null);
            Assert.IsType<FormException>(
                Assert.Throws<InvalidOperationException>(() => CompiledProtocol.Compile(ProtocolProfiles.Load(groups), null!)).InnerException);
            return message["Profile 'pad': ".Length..message.IndexOf(": ", "Profile 'pad': ".Length, StringComparison.Ordinal)];
        }

        Assert.Equal("$.inputReports[0].program[1].to", Path(Model(", \"to\": 1", "")));
        // ProgramForm's own finding, put back onto the op: the copy reads past the 3-byte block.
        Assert.Equal("$.inputReports[0].program[1].src", Path(Model("\"copy\": \"0-2\"", "\"copy\": \"1-3\"")));
        Assert.Equal("$.inputReports[0].program[1]", Path(Model("\"to\": 1", "\"to\": 2")));
        Assert.Equal("$.inputReports[0].program[1].at", Path(Model("\"to\": 1", "\"to\": 1, \"at\": 1")));
        Assert.Equal("$.inputReports[0].program[1].counter", Path(Model("{ \"copy\": \"0-2\", \"to\": 1 }", "{ \"counter\": \"frames\", \"to\": 1 }")));
        // A block's const of two offsets is two ops, and the op after it keeps its own place.
        Assert.Equal("$.inputReports[0].program[1].ops[1]", Path(Model("{ \"copy\": \"0-2\", \"to\": 1 }",
            "{ \"when\": \"mode == 1\", \"ops\": [ { \"const\": { \"1\": \"02\", \"2\": \"03\" } }, { \"bits\": [[0, 8]] } ] }")));
        Assert.Equal("$.inputReports[0].program[1].when", Path(Model("{ \"copy\": \"0-2\", \"to\": 1 }",
            "{ \"when\": \"speed == 1\", \"ops\": [ { \"copy\": \"0-2\", \"to\": 1 } ] }")));
        Assert.Equal("$.inputReports[0].send", Path(Model("\"send\": \"clock\"", "\"send\": \"often\"")));
        Assert.Equal("$.protocol.state[0].bits", Path(Model("\"bits\": 8, ", "")));
    }

    [Fact]
    public void TheStateBlockAtRestIsWhatTheStateProgramWritesForANeutralPad()
    {
        ControllerProfile pad = ProtocolProfiles.Load(ProtocolProfiles.ClockedModel);

        CompiledModel model = pad.GetOrCompileModel();

        Assert.NotNull(model.StateProgram);
        Assert.Equal(new byte[] { 0x80, 0x80, 0x00 }, pad.StateBlockAtRest());
        // Fields that do not lower leave no state program, and the block rests at zeros.
        ControllerProfile raw = ProtocolProfiles.Load(ProtocolProfiles.ClockedModel.Replace("\"uint8-trigger\"", "\"uint8-mystery\""));
        Assert.Null(raw.GetOrCompileModel().StateProgram);
        Assert.Contains("fields[2] is a uint8-mystery", raw.GetOrCompileModel().StateCodecReason);
        Assert.Equal(new byte[3], raw.StateBlockAtRest());
    }
}

public unsafe class ExtendedFieldShapeTests
{
    [Fact]
    public void AProfilesExtendedReportFieldsReadAlikeInTheCodecAndTheStateLowering()
    {
        // The CRC's scope, the trigger threshold and the motion scale in the one shape both read.
        const string fields = """
            [
              { "byte": 1, "type": "button-mask", "bits": "0-2", "buttons": ["A", "LT_DIGITAL", "RT_DIGITAL"], "triggerThreshold": { "max": 100, "at": 40 } },
              { "byte": 2, "type": "int16-le", "semantic": "accelGX", "scale": [8192, 3] },
              { "byte": 4, "type": "crc32-le", "scope": { "prefix": [161, 2], "from": 0, "to": 3 } }
            ]
            """;
        var db = ProfileDatabase.LoadTexts(
        [
            ("ext.json", $$"""
                { "id": "ext", "vendorId": "0x1209", "productId": "0x0004", "descriptor": "{{ProtocolProfiles.Descriptor}}",
                  "extendedReport": { "reportId": "0x01", "size": 8, "fields": {{fields}} } }
                """),
        ], ModelRegistry.Empty);
        Assert.Empty(db.Issues);
        ExtendedReportSpec spec = Assert.Single(db.All).ExtendedReport!;
        ProgramSpec? lowered = StateLowering.Lower(System.Text.Json.JsonDocument.Parse(fields).RootElement, 8, 0x01, false, out _, out string reason);
        Assert.True(lowered != null, reason);
        var runner = new StateRunner(ProgramForm.Validate(lowered), interpretOnly: true);

        // The left trigger past 40 of 100, the right one short of it, and a tilt of a third of a g.
        var st = new HMGamepadState { Buttons = HMButton.A, AccelX = 1000 };
        float[] slots = [0.5f, 0.5f, 0.5f, 0.5f, 0.45f, 0.35f];
        var program = new byte[8 + ProgramForm.Slack + 1];
        var counters = new uint[8];
        fixed (float* sl = slots)
        fixed (byte* d = program)
        fixed (uint* c = counters)
            runner.Run(in st, sl, d, c);
        var codec = new byte[8];
        codec[0] = 0x01;
        VendorBlobCodec.EncodeInput(spec, in st, slots[0], slots[1], slots[2], slots[3], slots[4], slots[5], codec, new VendorBlobCodec.EncoderState());

        Assert.Equal(program[..8], codec);
        Assert.Equal(0b011, codec[1]);
    }
}
