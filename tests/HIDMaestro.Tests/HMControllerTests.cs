using HIDMaestro;
using HIDMaestro.Device;
using HIDMaestro.Internal;

namespace HIDMaestro.Tests;

/// <summary>A device that keeps the input reports written to it and lets a test play the host's
/// side of output.</summary>
internal sealed class RecordingDevice : IVirtualDevice
{
    public readonly List<byte[]> Inputs = new();
    public byte[]? Feature;
    public IVirtualDeviceOwner Owner = null!;
    public bool Disposed;

    public static VirtualDeviceFactory Into(List<RecordingDevice> made) => (profile, owner) =>
    {
        var device = new RecordingDevice { Owner = owner };
        made.Add(device);
        return device;
    };

    public void WriteInput(ReadOnlySpan<byte> report) { lock (Inputs) Inputs.Add(report.ToArray()); }
    public void WriteFeature(ReadOnlySpan<byte> report) => Feature = report.ToArray();
    public void Dispose() => Disposed = true;
}

public class HMControllerTests
{
    internal static (HMController Controller, RecordingDevice Device) Open(HMProfile profile)
    {
        var made = new List<RecordingDevice>();
        var controller = HMController.Create(profile, RecordingDevice.Into(made));
        return (controller, made.Single());
    }

    internal static (HMController Controller, StandInDevice Device) OnStandIn(HMProfile profile)
    {
        StandInDevice? device = null;
        var controller = HMController.Create(profile, (p, owner) => device = new StandInDevice(p, owner));
        return (controller, device!);
    }

    private static HMProfile Catalog(string id) => HMProfile.FromCatalog(id) ?? throw new InvalidOperationException(id);

    [Fact]
    public void ASubmittedStateArrivesAtTheDeviceAsTheProfilesInputReport()
    {
        var (controller, device) = Open(Catalog("xbox-360-wired"));
        var state = new HMGamepadState
        {
            Buttons = HMButton.A, Hat = HMHat.North,
            LeftStickX = 1, LeftStickY = 1, LeftTrigger = 1,
        };
        controller.SubmitState(in state);
        // X full right; Y full up, which HID reads as its minimum; Rx and Ry at rest; the shared
        // Z axis pulled to its maximum by the left trigger; button 1 (A); the hat's North (1) in
        // bits 2-5 of byte 11.
        Assert.Equal(new byte[] { 0xFF, 0xFF, 0x00, 0x00, 0x00, 0x80, 0x00, 0x80, 0xFF, 0xFF, 0x01, 0x04, 0x00, 0x00 },
            device.Inputs.Single());

        controller.Dispose();
        Assert.True(device.Disposed);
        Assert.Throws<ObjectDisposedException>(() => controller.SubmitState(in state));
    }

    [Fact]
    public void TheLayoutPlacesLabelledButtonsTriggerClicksAndACentredHat()
    {
        var (controller, device) = Open(Catalog("dualshock-4-v2"));
        controller.SubmitState(new HMGamepadState { Buttons = HMButton.A, LeftTrigger = 0.75f, RightTrigger = 0.25f });
        byte[] report = device.Inputs.Single();
        Assert.Equal(1, report[0]);
        // The hat's null state is 8 (its range is 0-7), and Cross, the layout's A, is button 2:
        // bit 5 of the byte the hat shares with the first buttons.
        Assert.Equal(0x28, report[5]);
        // L2 (button 7) is held once the left trigger is past half way; R2 (button 8) is not.
        Assert.Equal(0x04, report[6] & 0x0C);
        // The triggers ride on Rx and Ry.
        Assert.Equal(191, report[8]);
        Assert.Equal(64, report[9]);

        // Right trigger alone pulls the Xbox 360's shared Z axis below its centre.
        var (xbox, pad) = Open(Catalog("xbox-360-wired"));
        xbox.SubmitState(new HMGamepadState { RightTrigger = 1, Hat = HMHat.None });
        Assert.Equal(new byte[] { 0x00, 0x00 }, pad.Inputs.Single()[8..10]);
        // A centred hat whose range starts at 1 is sent as 0.
        Assert.Equal(0, pad.Inputs.Single()[11] & 0x3C);

        // A trigger the layout puts on a stick's axis rides on its side's pedal: the left on
        // Brake (10 bits from byte 9), while the right stick's Rz stays centred.
        var (bt, link) = Open(Catalog("xbox-one-s-bt"));
        bt.SubmitState(new HMGamepadState { LeftTrigger = 1 });
        byte[] frame = link.Inputs.Single();
        Assert.Equal((0x00, 0x80), (frame[7], frame[8]));
        Assert.Equal((0xFF, 0x03), (frame[9], frame[10] & 0x03));
        Assert.Equal((0x00, 0x00), (frame[11], frame[12] & 0x03));
    }

    [Fact]
    public void HostOutputComesBackAsAnOutputEventAndAsKeyboardLeds()
    {
        var (controller, device) = Open(Catalog("keyboard"));
        var packets = new List<HMOutputPacket>();
        var leds = new List<HMKeyboardLeds>();
        controller.OutputReceived += (c, p) => packets.Add(p);
        controller.KeyboardLedsChanged += (c, l) => leds.Add(l);
        Assert.Null(controller.KeyboardLeds);

        controller.SubmitKeyboard(HMKeyModifiers.LeftShift, [HMKey.A]);
        Assert.Equal(new byte[] { 0x01, 0x02, 0x00, 0x04, 0, 0, 0, 0, 0 }, device.Inputs.Single());

        device.Owner.OnOutput(HMOutputSource.OutputReport, 0x01, [0x02]);
        device.Owner.OnOutput(HMOutputSource.OutputReport, 0x01, [0x02]);
        var packet = Assert.Single(packets.Take(1));
        Assert.Equal((HMOutputSource.OutputReport, (byte)0x01), (packet.Source, packet.ReportId));
        Assert.Equal(new byte[] { 0x02 }, packet.Data.ToArray());
        Assert.Equal(2, packets.Count);
        Assert.NotEqual(packets[0].SeqNo, packets[1].SeqNo);
        // The same LEDs twice raise one change.
        Assert.Equal(new[] { HMKeyboardLeds.CapsLock }, leds);
        Assert.Equal(HMKeyboardLeds.CapsLock, controller.KeyboardLeds);

        // A feature report is an output event, never an LED change.
        device.Owner.OnOutput(HMOutputSource.FeatureReport, 0x01, [0x01]);
        Assert.Equal(3, packets.Count);
        Assert.Single(leds);
    }

    [Fact]
    public void ACallersKeyboardWithoutReportIdsGetsItsLedsAndAnswersTheHostsFeatureReads()
    {
        // A boot keyboard that numbers no reports: modifiers, a reserved byte and six keys in, five
        // LEDs out, and an 8-byte vendor feature.
        const string descriptor =
            "05 01 09 06 A1 01 05 07 19 E0 29 E7 15 00 25 01 75 01 95 08 81 02 95 01 75 08 81 01 " +
            "95 05 75 01 05 08 19 01 29 05 91 02 95 01 75 03 91 01 " +
            "95 06 75 08 15 00 26 FF 00 05 07 19 00 29 FF 81 00 06 00 FF 09 01 95 08 B1 02 C0";
        string dir = Directory.CreateTempSubdirectory("hm-caller-").FullName;
        try
        {
            File.WriteAllText(Path.Combine(dir, "kb.json"), $$"""
                { "id": "caller-kb", "type": "keyboard", "vendorId": "0x1209", "productId": "0x0009", "descriptor": "{{descriptor}}",
                  "featureStubs": { "reports": [
                    { "id": "0x00", "data": "00 00 00 00 00 00 00 00", "patch": [ { "at": 0, "length": 1, "encoding": "uint8", "source": "index", "add": 1 } ] },
                    { "id": "0x00", "message": { "onReport": "0x00", "value": "10", "at": 0 }, "data": "AA BB", "notify": true } ] } }
                """);
            File.WriteAllText(Path.Combine(dir, "broken.json"), """{ "id": "broken", """);
            ProfileDatabase db = ProfileDatabase.Load(dir);
            Assert.Equal("broken.json", Path.GetFileName(Assert.Single(db.Issues).File));

            var (controller, device) = OnStandIn(Assert.Single(db.Profiles));
            using (controller)
            {
                var packets = new List<HMOutputPacket>();
                controller.OutputReceived += (_, p) => packets.Add(p);
                controller.SubmitKeyboard(HMKeyModifiers.LeftShift, [HMKey.A]);
                Assert.Equal(new byte[] { 0x02, 0, 0x04, 0, 0, 0, 0, 0 }, device.InputReports.Single());
                // Report 0 with Caps Lock's bit.
                device.SendOutput(0, [0x02]);
                Assert.Equal(HMKeyboardLeds.CapsLock, controller.KeyboardLeds);

                // Before any SET the plain answer, stamped with the controller's index plus one.
                Assert.Equal(new byte[] { (byte)(controller.Index + 1), 0, 0, 0, 0, 0, 0, 0 }, device.GetFeature(0));
                // A SET carrying the message selects the other answer, whose reads are raised too.
                device.SendFeature(0, [0x10, 0, 0, 0, 0, 0, 0, 0]);
                Assert.Equal(new byte[] { 0xAA, 0xBB }, device.GetFeature(0));
                Assert.Equal([HMOutputSource.OutputReport, HMOutputSource.FeatureReport, HMOutputSource.FeatureRead],
                    packets.Select(p => p.Source));
                Assert.Equal(new byte[] { 0xAA, 0xBB }, packets[^1].Data.ToArray());
            }
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }

    [Fact]
    public void WithoutADeviceHostACreateAsksForTheDriverThisBuildLacks()
    {
        var missing = Assert.Throws<HMPayloadMissingException>(() => HMController.Create(Catalog("xbox-360-wired")));
        Assert.Equal(HMPayload.Driver, missing.Payload);
    }

    [Fact]
    public void ACreateWaitsWhileTheSweepsHoldTheGateForARemoval()
    {
        OwnerSweep.CreateGate.EnterWriteLock();
        Task<(HMController, RecordingDevice)> create;
        try
        {
            create = Task.Run(() => Open(Catalog("xbox-360-wired")));
            Assert.False(create.Wait(300));
        }
        finally { OwnerSweep.CreateGate.ExitWriteLock(); }
        var (controller, device) = create.Result;
        controller.Dispose();
        Assert.True(device.Disposed);
    }

    [Fact]
    public void AProfileWithoutAKeyboardOrAGamepadReportRefusesWhatItCannotSend()
    {
        var (mouse, _) = Open(Catalog("mouse"));
        Assert.Throws<InvalidOperationException>(() => mouse.SubmitKeyboard(HMKeyModifiers.None, [HMKey.A]));
        var (pad, _) = Open(Catalog("xbox-360-wired"));
        Assert.Throws<InvalidOperationException>(() => pad.SubmitMouse(new HMMouseState { X = 1 }));
    }

    private static bool Arrives(RecordingDevice device, byte[] report)
    {
        for (var clock = System.Diagnostics.Stopwatch.StartNew(); clock.ElapsedMilliseconds < 3000; Thread.Sleep(5))
            lock (device.Inputs)
                if (device.Inputs.Any(r => r.AsSpan().SequenceEqual(report)))
                    return true;
        return false;
    }

    [Fact]
    public void AProtocolProfileRunsItsStateAndOutputThroughTheProtocolHost()
    {
        var (controller, device) = Open(new HMProfile(ProtocolProfiles.Load(ProtocolProfiles.ClockedModel)));
        using (controller)
        {
            Assert.Equal(["mode"], controller.Protocol!.StateNames);
            var packets = new List<HMOutputPacket>();
            controller.OutputReceived += (_, p) => packets.Add(p);

            // The state goes into the state block, and the clock sends the report its program builds.
            controller.SubmitState(new HMGamepadState { LeftStickX = 1, RightTrigger = 1 });
            Assert.True(Arrives(device, [0x01, 0xFF, 0x80, 0xFF]));

            // Output report 02 is answered with input report 01 echoing its byte, and passed on.
            device.Owner.OnOutput(HMOutputSource.OutputReport, 0x02, [0x42]);
            Assert.True(Arrives(device, [0x01, 0x42, 0x00, 0x00]));
            var packet = Assert.Single(packets);
            Assert.Equal((byte)0x02, packet.ReportId);
            Assert.Equal(new byte[] { 0x42 }, packet.Data.ToArray());
        }
    }

    [Fact]
    public void AStreamRepeatsTheLastFrameBetweenSubmits()
    {
        var db = ProfileDatabase.LoadTexts([("streamed.json", $$"""
            { "id": "streamed", "name": "Streamed pad", "type": "gamepad", "vendorId": "0x1209", "productId": "0x0004",
              "descriptor": "{{ProtocolProfiles.Descriptor}}", "stream": { "periodMs": 4 } }
            """)], ModelRegistry.Empty);
        Assert.Empty(db.Issues);
        var (controller, device) = Open(new HMProfile(db.All[0]));
        using (controller)
        {
            // Nothing is repeated before the first frame.
            Thread.Sleep(40);
            lock (device.Inputs) Assert.Empty(device.Inputs);

            controller.SubmitState(new HMGamepadState { LeftStickX = 1 });
            byte[] frame = [0x01, 0xFF, 0x80, 0x00];
            for (var clock = System.Diagnostics.Stopwatch.StartNew(); clock.ElapsedMilliseconds < 3000; Thread.Sleep(5))
                lock (device.Inputs)
                    if (device.Inputs.Count >= 4) break;
            lock (device.Inputs)
                Assert.All(device.Inputs, r => Assert.Equal(frame, r));
            Assert.True(device.Inputs.Count >= 4);
        }
        // Disposed, the stream stops.
        int count;
        lock (device.Inputs) count = device.Inputs.Count;
        Thread.Sleep(40);
        lock (device.Inputs) Assert.Equal(count, device.Inputs.Count);
    }
}
