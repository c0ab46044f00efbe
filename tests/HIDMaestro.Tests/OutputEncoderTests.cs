using System.Text.Json;
using HIDMaestro;
using HIDMaestro.Internal;
using HIDMaestro.Internal.Programs;

namespace HIDMaestro.Tests;

public unsafe class OutputEncoderTests
{
    private static List<FieldSpec> Fields(string json) => JsonSerializer.Deserialize<List<FieldSpec>>(json)!;

    private const string RumbleFields = """
        [
          { "byte": 1, "type": "uint8", "semantic": "leftMotor" },
          { "byte": 2, "type": "uint8", "semantic": "rightMotor" },
          { "byte": 3, "bits": "4-5", "type": "uint8", "semantic": "led" },
          { "byte": 4, "type": "uint16-le", "semantic": "duration" },
          { "byte": 6, "type": "crc32-le", "scope": { "from": 0, "to": 5 } }
        ]
        """;

    private static ExtendedReportSpec Rumble() => new() { ReportId = "0x05", Size = 10, Fields = Fields(RumbleFields) };

    [Fact]
    public void EncodesNamedValuesIntoTheProfilesOutputReport()
    {
        string profile = """
        {
          "id": "rumble-pad", "name": "Rumble pad", "type": "gamepad", "vendorId": "0x1209", "productId": "0x0002",
          "descriptor": "05 01 09 05 A1 01 85 01 09 30 15 00 26 FF 00 75 08 95 01 81 02 85 05 09 01 95 09 91 02 C0",
          "extendedOutputReport": { "reportId": "0x05", "size": 10, "fields": FIELDS }
        }
        """.Replace("FIELDS", RumbleFields);
        var db = ProfileDatabase.LoadTexts([("rumble-pad.json", profile)], ModelRegistry.Empty);
        Assert.Empty(db.Issues);
        var values = new Dictionary<string, object> { ["leftMotor"] = 0x80, ["rightMotor"] = (byte)0x40, ["led"] = 3, ["duration"] = 300 };
        byte[] report = HMOutputEncoder.Encode(new HMProfile(db.All[0]), values);
        // The id, the motors, the LED in bits 4-5, the duration little-endian, and the CRC-32 of
        // bytes 0 to 5 after them.
        Assert.Equal(new byte[] { 0x05, 0x80, 0x40, 0x30, 0x2C, 0x01, 0x17, 0x66, 0xA0, 0xA1 }, report);

        string without = profile[..profile.IndexOf(",\n  \"extendedOutputReport", StringComparison.Ordinal)] + "\n}";
        var plain = ProfileDatabase.LoadTexts([("p.json", without)], ModelRegistry.Empty);
        Assert.Throws<InvalidOperationException>(() => HMOutputEncoder.Encode(new HMProfile(plain.All[0]), values));
    }

    [Fact]
    public void ANameNoFieldCarriesOrAValueThatIsNoNumberIsRefused()
    {
        Assert.Throws<ArgumentException>(() => VendorBlobCodec.EncodeOutput(Rumble(), new Dictionary<string, object> { ["lefMotor"] = 1 }, null));
        Assert.Throws<ArgumentException>(() => VendorBlobCodec.EncodeOutput(Rumble(), new Dictionary<string, object> { ["leftMotor"] = new object() }, null));
    }

    [Fact]
    public void PortFieldsAreNamedByPortAndDecodeBackTheSame()
    {
        var spec = new ExtendedReportSpec
        {
            ReportId = "0x11",
            Size = 7,
            Ports = new PortsSpec
            {
                Count = 2, Offset = 1, Stride = 3,
                Fields = Fields("""[ { "byte": 0, "type": "uint8", "semantic": "rumble" }, { "byte": 1, "type": "int16-le", "semantic": "force" } ]"""),
            },
        };
        var values = new Dictionary<string, object> { ["port1.rumble"] = 7, ["port2.force"] = -2 };
        byte[] report = VendorBlobCodec.EncodeOutput(spec, values, null);
        Assert.Equal(new byte[] { 0x11, 7, 0, 0, 0, 0xFE, 0xFF }, report);

        var layout = PortLayout.Of(spec, "extendedOutputReport", true);
        Assert.Equal(-2, layout.ReadOutput(1, report.AsSpan(layout.BlockAt(1), 3)));
        Assert.Throws<ArgumentException>(() => VendorBlobCodec.EncodeOutput(spec, new Dictionary<string, object> { ["port3.rumble"] = 1 }, null));
    }

    [Fact]
    public void FieldsAtByteZeroOfAReportWithAnIdAreRefused()
    {
        var spec = new ExtendedReportSpec { ReportId = "0x05", Size = 4, Fields = Fields("""[ { "byte": 0, "type": "uint8" } ]""") };
        Assert.Throws<InvalidOperationException>(() => VendorBlobProgram.Check(spec, 4, "extendedReport", false, false));
        var past = new ExtendedReportSpec { ReportId = "0x05", Size = 4, Fields = Fields("""[ { "byte": 3, "type": "uint16-le" } ]""") };
        Assert.Contains("past the 4-byte report", Assert.Throws<InvalidOperationException>(() => VendorBlobProgram.Check(past, 4, "extendedReport", false, false)).Message);
        var unknown = new ExtendedReportSpec { ReportId = "0x05", Size = 4, Fields = Fields("""[ { "byte": 1, "type": "uint7" } ]""") };
        Assert.Contains("fields[0]", Assert.Throws<InvalidOperationException>(() => VendorBlobProgram.Check(unknown, 4, "extendedReport", false, false)).Message);
    }

    [Fact]
    public void TheInputCodecWritesWhatTheLoweredStateProgramWrites()
    {
        string json = """
        [
          { "byte": 1, "type": "uint8-axis", "semantic": "leftStickX" },
          { "byte": 2, "type": "uint8-axis", "semantic": "leftStickY", "invert": true, "center": 120 },
          { "byte": 3, "type": "uint16-trigger", "semantic": "rightTrigger" },
          { "byte": 5, "type": "button-mask", "bits": "0-9", "buttons": ["A", "B", "#3", "DPAD_LEFT", "LeftBumper", "_", "Start", "Guide", "LEFTPAD_TOUCH", "RightStick"] },
          { "byte": 7, "type": "hat-octant", "bits": "4-7", "neutralValue": 15 },
          { "byte": 8, "type": "stick12-pair", "semantic": "rightStick", "invert": true },
          { "byte": 11, "type": "int16-le", "semantic": "gyroPitch" },
          { "byte": 13, "type": "uint8-pressure", "semantic": "pressureDpadLeft" },
          { "byte": 14, "type": "uint8-battery", "bits": "0-3", "fullValue": 11 },
          { "byte": 14, "type": "bitfield", "bits": "4-5", "buttons": ["batteryCharging", "micMuted"] },
          { "byte": 15, "type": "touchpad-finger", "semantic": "touchpadFinger1" },
          { "byte": 19, "type": "uint10-be", "semantic": "accelY", "resolution": 1, "sourceResolution": 4 }
        ]
        """;
        ProgramSpec? lowered = StateLowering.Lower(JsonDocument.Parse(json).RootElement, 21, 0x01, false, out _, out string reason);
        Assert.True(lowered != null, reason);
        var runner = new StateRunner(ProgramForm.Validate(lowered), interpretOnly: true);
        var spec = new ExtendedReportSpec { ReportId = "0x01", Size = 21, Fields = Fields(json) };

        HMGamepadState[] states =
        [
            default,
            new() { Buttons = HMButton.A | HMButton.X | HMButton.Guide | HMButton.RightStick, Hat = HMHat.SouthWest, GyroPitch = -300,
                    BatteryLevel = 7, BatteryCharging = true, TouchpadFinger1Active = true, TouchpadFinger1Id = 5,
                    TouchpadFinger1X = 0x123, TouchpadFinger1Y = 0x456, AccelY = -101, TouchpadFinger0Active = true },
            new() { Buttons = HMButton.Start, Hat = HMHat.West, PressureDpadLeft = 40, BatteryFull = true, MicMuted = true, AccelY = 30000 },
        ];
        float[][] slots = [[0.5f, 0.5f, 0.5f, 0.5f, 0f, 0f], [0f, 0.9f, 1f, 0.2f, 0.3f, 0.75f], [float.NaN, 1f, 0.33f, float.NaN, 1f, 1f]];
        for (int i = 0; i < states.Length; i++)
        {
            var program = new byte[21];
            var counters = new uint[8];
            fixed (float* sl = slots[i])
            fixed (byte* d = program)
            fixed (uint* c = counters)
                runner.Run(in states[i], sl, d, c);

            var codec = new byte[21];
            codec[0] = 0x01;
            float[] s = slots[i];
            VendorBlobCodec.EncodeInput(spec, in states[i], s[0], s[1], s[2], s[3], s[4], s[5], codec, new VendorBlobCodec.EncoderState());
            Assert.Equal(program, codec);
        }
    }
}
