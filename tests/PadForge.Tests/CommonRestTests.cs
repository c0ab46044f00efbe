/*
 * Groups small test classes for shared pieces, each driving one type with hand-built input and
 * checking its result. ChatGamepadPlacementTests changes the static chat command registry and
 * resets it around its checks. DeferredRemoteToneQueueTests captures scheduled pumps in a list and
 * runs them by hand, so the order of builds is exact. WinUsbKeyboardChannelTests replaces USB
 * transfers with a fake that answers from a fixed configuration, a fixed report descriptor and a
 * queue of reads. The remaining classes call static helpers and parsers on literal values.
 */
using PadForge.Common;
using PadForge.Common.Input;
using PadForge.Common.Input.Twitch;
using PadForge.Common.Input.WinUsbKeyboards;
using PadForge.Engine;
using PadForge.Engine.Data;
using PadForge.Services;
using PadForge.ViewModels;

namespace PadForge.Tests;

/// <summary>The default chat words placed on the gamepad picture by the buttons they press.</summary>
[Collection(SettingsCollectionDefinition.Name)]
public sealed class ChatGamepadPlacementTests
{
    [Fact]
    public void Each_usual_word_lands_on_its_control_and_a_removed_word_leaves_its_slot_empty()
    {
        // Loads the registry the expected placement is built from; the same call in finally undoes
        // the Remove below, and the shared test collection keeps tests that touch this static
        // state from running in parallel.
        ChatCommandRegistry.LoadRegistry(null!);
        try
        {
            var placement = ChatGamepadPlacement.For();
            Assert.Equal("Button 1", placement.Buttons[0]);   // a
            Assert.Equal("Button 10", placement.Buttons[7]);  // start
            Assert.Equal("Button 12", placement.Buttons[9]);  // rs
            // Index 10 has no word by default, so its slot stays null.
            Assert.Null(placement.Buttons[10]);
            Assert.Equal("Button 7", placement.Triggers[2]);  // lt
            Assert.Equal("Button 8", placement.Triggers[5]);  // rt
            Assert.Null(placement.Triggers[0]);
            Assert.Equal(new string?[] { "Button 13", "Button 14", "Button 15", "Button 16" }, placement.Dpad);
            // Directions are four separate buttons, not a hat.
            Assert.False(placement.DpadIsHat);

            ChatCommandRegistry.Remove("x");
            // With "x" removed, its slot at index 2 is empty rather than taken by another word.
            Assert.Null(ChatGamepadPlacement.For().Buttons[2]);
        }
        finally
        {
            ChatCommandRegistry.LoadRegistry(null!);
        }
    }
}

/// <summary>Whether a controller is on Bluetooth: known IDs first, then the path's markers, then the Switch 2 IDs.</summary>
public sealed class DeviceTransportTests
{
    /// <summary>
    /// A HID path with no Bluetooth marker, paired below with different IDs.
    /// </summary>
    private const string UsbPath = @"\\?\HID#VID_057E&PID_2069#7&1&0000#{4d1e55b2-f16f-11cf-88cb-001111000030}";

    [Fact]
    public void Ids_decide_before_the_path_and_a_path_decides_before_the_Switch_2_ids()
    {
        Assert.True(DeviceTransport.IsBluetooth(UsbPath, 0x045E, 0x0B13));        // Xbox in Bluetooth mode
        Assert.True(DeviceTransport.IsBluetooth(UsbPath, 0x057E, 0x2007));        // a Joy-Con
        Assert.True(DeviceTransport.IsBluetooth(@"\\?\BTHENUM#{00001124-0000}", 0x054C, 0x09CC));
        // The path decides before the fallback IDs: it shows no Bluetooth here, so false, though
        // the same IDs count as Bluetooth below when no path is given.
        Assert.False(DeviceTransport.IsBluetooth(UsbPath, 0x057E, 0x2069));       // Pro Controller 2 on USB
        Assert.True(DeviceTransport.IsBluetooth("", 0x057E, 0x2069));             // the same with no path
        // No ID rule and no path marker, so not Bluetooth.
        Assert.False(DeviceTransport.IsBluetooth("", 0x054C, 0x09CC));
    }
}

/// <summary>Feedback builds per device: a burst costs one build of the latest request, one build in flight at a time.</summary>
public sealed class DeferredRemoteToneQueueTests
{
    private readonly UserDevice _pad = new() { InstanceGuid = Guid.NewGuid() };
    /// <summary>
    /// Pump actions the queue asks to schedule; the tests run them by hand.
    /// </summary>
    private readonly List<Action> _scheduled = [];
    /// <summary>
    /// Amplitude of each request that reached the build delegate, in order.
    /// </summary>
    private readonly List<float> _built = [];

    /// <summary>
    /// current becomes the request's staleness check; false marks it stale when its turn comes.
    /// </summary>
    private RemoteToneRequest Tone(float amplitude, bool current = true) => new(_pad, amplitude, () => current);

    [Fact]
    public void A_burst_builds_only_the_latest_and_a_request_during_a_build_gets_one_more_pass()
    {
        RemoteToneRequest? midBuild = null;
        DeferredRemoteToneQueue queue = null!;
        queue = new DeferredRemoteToneQueue((request, _) =>
        {
            _built.Add(request.Amplitude);
            // Submits one extra request while a build is in flight, then clears midBuild so this
            // happens only once.
            if (midBuild is { } next) { midBuild = null; queue.Submit(next, needsBuild: false); }
        }, _scheduled.Add);

        queue.Submit(Tone(0.5f), needsBuild: false);          // idle and needs no build: dropped
        Assert.Empty(_scheduled);

        queue.Submit(Tone(0.2f), needsBuild: true);
        // With a pump already pending, even a request needing no build replaces the pending one.
        queue.Submit(Tone(0.3f), needsBuild: false);          // replaces the pending one
        queue.Submit(Tone(0.4f), needsBuild: true);
        // Three submits, one scheduled pump.
        Assert.Single(_scheduled);

        midBuild = Tone(0.9f);
        // Running the pump builds 0.4, the latest of the burst, and then 0.9 from the submit made
        // during that build; 0.2 and 0.3 are never built.
        _scheduled[0]();
        Assert.Equal([0.4f, 0.9f], _built);

        queue.Submit(Tone(0.6f), needsBuild: true);           // idle again: a new pump
        // The pump has drained, so the next request schedules a second one.
        Assert.Equal(2, _scheduled.Count);
    }

    [Fact]
    public void Silent_or_stale_requests_build_nothing_and_a_failed_build_does_not_strand_the_device()
    {
        var queue = new DeferredRemoteToneQueue((request, _) =>
        {
            _built.Add(request.Amplitude);
            throw new InvalidOperationException("device gone");
        }, _scheduled.Add);

        queue.Submit(Tone(0f), needsBuild: true);
        // Zero amplitude still schedules a pump, which then builds nothing.
        _scheduled[0]();
        queue.Submit(Tone(0.7f, current: false), needsBuild: true);
        // Scheduled, but stale when run, so no build.
        _scheduled[1]();
        Assert.Empty(_built);

        queue.Submit(Tone(0.8f), needsBuild: true);
        // The build's exception leaves the pump; _scheduled[2] exists because every submit in this
        // test scheduled its own pump.
        Assert.Throws<InvalidOperationException>(() => _scheduled[2]());
        queue.Submit(Tone(0.1f), needsBuild: true);
        // A fourth pump is scheduled after the failure, so the device is not left stuck as in
        // flight.
        Assert.Equal(4, _scheduled.Count);
    }
}

/// <summary>A lettered profile's raw state lights the preview controls its buttons, hat and axes drive.</summary>
public sealed class DisplayPoseTests
{
    [Fact]
    public void A_Switch_Pro_raw_state_lights_its_letters_hat_and_digital_triggers()
    {
        var buttons = new bool[14];
        buttons[1] = true;   // A
        buttons[6] = true;   // ZL
        buttons[13] = true;  // Capture
        // Hat value 4500 lights two directions; axes 32767 and -32768 are the two ends of the
        // range.
        var raw = new RawHidState { Buttons = buttons, Povs = [4500], Axes = [32767, -32768, 0, 0] };

        var pose = DisplayPose.FromRaw(raw, "switch-pro");

        // Capture shows as ButtonShare; ZL is not in Lit but drives LeftTrigger to 1.
        Assert.Equal(new[] { "ButtonA", "ButtonShare", "DPadUp", "DPadRight" }, pose.Lit);
        Assert.Equal(1, pose.LeftTrigger);
        Assert.Equal(0, pose.RightTrigger);
        // Raw X 32767 maps to 1 and raw Y -32768 also to 1, so Y is inverted.
        Assert.Equal(1, pose.LeftX);
        Assert.Equal(1, pose.LeftY);   // up is positive on the preview

        var unmapped = DisplayPose.FromRaw(raw, "some-other-profile");
        // An unknown profile maps no buttons, triggers or axes; only the hat still lights.
        Assert.Equal(new[] { "DPadUp", "DPadRight" }, unmapped.Lit);
        Assert.Equal(0, unmapped.LeftTrigger);
        Assert.Equal(0, unmapped.LeftX);
    }
}

/// <summary>A macro trigger's expression variables: their stored specs, and the macro keeping its specs in step with them.</summary>
public sealed class MacroExpressionVariableTests
{
    private const string Pad = "bbbbbbbb-0000-0000-0000-000000000001";

    [Fact]
    public void Specs_read_back_as_written_and_a_malformed_one_reads_as_unbound()
    {
        // One spec per form: input button, hat, input axis, output channel and two telemetry
        // forms.
        foreach (var spec in new[] { $"in:{Pad}:btn:0", $"in:{Pad}:pov:9000:1", $"in:{Pad}:ax:LeftTrigger", "out:LT", "tel:SpeedKmh", "tel:var:rpm" })
        {
            var v = new MacroExpressionVariable { Spec = spec };
            Assert.True(v.IsBound, spec);
            Assert.Equal(spec, v.Spec);
        }

        // An unknown output name keeps the source but reads back as an empty, unbound spec.
        var output = new MacroExpressionVariable { Spec = "out:Nope" };
        Assert.Equal(MacroTriggerSource.OutputController, output.Source);
        Assert.False(output.IsBound);
        Assert.Equal("", output.Spec);
        Assert.False(new MacroExpressionVariable { Spec = "tel:var:" }.IsBound);
        // A device that is not a GUID likewise reads back empty.
        Assert.Equal("", new MacroExpressionVariable { Spec = "in:not-a-guid:btn:2" }.Spec);
    }

    [Fact]
    public void A_macro_rebuilds_its_variables_from_the_specs_and_writes_edits_back_in_place()
    {
        // Pipe-separated specs, one per variable, in order.
        var macro = new MacroItem { TriggerExpressionSpecs = $"out:A|in:{Pad}:btn:2|tel:SpeedKmh" };
        Assert.Equal(3, macro.TriggerExpressionVariables.Count);
        Assert.Equal(2, macro.TriggerExpressionVariables[1].RawButton);

        macro.TriggerExpressionVariables[1].RawButton = -1;
        // Unbinding keeps an empty slot so later variables stay at their positions.
        Assert.Equal("out:A||tel:SpeedKmh", macro.TriggerExpressionSpecs);

        macro.TriggerExpressionVariables.Add(new MacroExpressionVariable { Spec = "out:RT" });
        // Adding a variable appends its spec at the end.
        Assert.Equal("out:A||tel:SpeedKmh|out:RT", macro.TriggerExpressionSpecs);

        macro.TriggerExpressionSpecs = null;
        // Null specs give an empty list.
        Assert.Empty(macro.TriggerExpressionVariables);
    }

    [Fact]
    public void Output_channels_take_the_profile_letters_when_numbered()
    {
        // The numbered style with this profile swaps the letters: channel A shows B and channel B
        // shows A.
        Assert.Equal("B", MacroOutputChannelNames.DisplayName(MacroOutputChannel.A, MacroButtonStyle.Numbered, "switch-pro"));
        Assert.Equal("A", MacroOutputChannelNames.DisplayName(MacroOutputChannel.B, MacroButtonStyle.Numbered, "switch-pro"));
        // Another profile keeps the numbered name.
        Assert.Equal("Button 1", MacroOutputChannelNames.DisplayName(MacroOutputChannel.A, MacroButtonStyle.Numbered, "dualsense"));
        // A named style needs no profile.
        Assert.Equal("L2", MacroOutputChannelNames.DisplayName(MacroOutputChannel.LT, MacroButtonStyle.DualShock4));
    }
}

/// <summary>A handheld button's saved form: only the source it has is written, and a damaged one still loads.</summary>
public sealed class HandheldButtonDataTests
{
    [Fact]
    public void A_saved_button_loads_back_and_damaged_fields_fall_back_instead_of_failing()
    {
        var saved = HandheldButtonData.From(new HandheldButtonRegistry.Entry { Name = "Armoury", Button = 3, Keys = [162, 164, 65] });
        // Keys are saved as a comma-joined list; sources the entry lacks stay null and are not
        // written.
        Assert.Equal("162,164,65", saved.Keys);
        Assert.Null(saved.Collection);
        Assert.Null(saved.WmiClass);

        var loaded = new HandheldButtonData { Name = "Mode", Keys = " 162, x,,65 ", Collection = " ", Kind = 7 }.ToEntry();
        // Loading trims, skips blanks and non-numbers, and keeps the rest in order.
        Assert.Equal(new[] { 162, 65 }, loaded.Keys);
        // A whitespace Collection reads as null, kind 7 loads as Toggle, and a missing WMI value
        // becomes an empty string.
        Assert.Null(loaded.Collection);
        Assert.Equal(Engine.Common.VendorButtonKind.Toggle, loaded.ValueKind);
        Assert.Equal("", loaded.WmiValue);
        // When no key parses, Keys is null rather than empty.
        Assert.Null(new HandheldButtonData { Keys = "a,b" }.ToEntry().Keys);
    }
}

/// <summary>A keyboard taken over through WinUSB: its channel finds the HID interface, fetches its report descriptor and reads its reports.</summary>
public sealed class WinUsbKeyboardChannelTests
{
    // The standard boot keyboard: modifiers, a reserved byte, LED outputs and six key slots.
    private static readonly byte[] BootKeyboard =
    [
        0x05, 0x01, 0x09, 0x06, 0xA1, 0x01, 0x05, 0x07, 0x19, 0xE0, 0x29, 0xE7, 0x15, 0x00, 0x25, 0x01,
        0x75, 0x01, 0x95, 0x08, 0x81, 0x02, 0x95, 0x01, 0x75, 0x08, 0x81, 0x01, 0x95, 0x05, 0x75, 0x01,
        0x05, 0x08, 0x19, 0x01, 0x29, 0x05, 0x91, 0x02, 0x95, 0x01, 0x75, 0x03, 0x91, 0x01, 0x95, 0x06,
        0x75, 0x08, 0x15, 0x00, 0x25, 0x65, 0x05, 0x07, 0x19, 0x00, 0x29, 0x65, 0x81, 0x00, 0xC0,
    ];

    private sealed class FakeKeyboardUsb : IKeyboardUsb
    {
        /// <summary>
        /// Each read returns the next queued report with its error code; an empty report makes
        /// ReadPipe return -1.
        /// </summary>
        public readonly Queue<(byte[] Report, int Error)> Reads = new();
        public readonly List<byte[]> ControlOuts = [];
        public bool Disposed;

        public void SetTimeout(byte pipe, int timeoutMs) { }

        public bool DescribeInterface(out byte number, out byte interfaceClass, out byte inPipe, out ushort packetSize)
        {
            // Reports interface 1 with IN pipe 0x81 and 8-byte packets.
            number = 1; interfaceClass = 0x03; inPipe = 0x81; packetSize = 8;
            return true;
        }

        public int ReadConfiguration(byte[] buffer)
        {
            // A fixed configuration descriptor whose report descriptor length entry is taken from
            // BootKeyboard, so the later fetch size matches.
            byte[] configuration =
            [
                0x09, 0x02, 34, 0x00, 0x01, 0x01, 0x00, 0xA0, 0x32,
                0x09, 0x04, 0x01, 0x00, 0x01, 0x03, 0x01, 0x01, 0x00,
                0x09, 0x21, 0x11, 0x01, 0x00, 0x01, 0x22, (byte)BootKeyboard.Length, 0x00,
                0x07, 0x05, 0x81, 0x03, 0x08, 0x00, 0x0A,
            ];
            configuration.CopyTo(buffer, 0);
            return configuration.Length;
        }

        public bool ControlIn(byte[] setup, byte[] buffer, out int read)
        {
            read = 0;
            // Answers only the one request shape expected for interface 1's report descriptor; any
            // other setup fails.
            if (setup[1] != 0x06 || setup[3] != 0x22 || setup[4] != 1) return false;
            BootKeyboard.CopyTo(buffer, 0);
            read = BootKeyboard.Length;
            return true;
        }

        public bool ControlOut(byte[] setup, byte[] data) { ControlOuts.Add(setup); return true; }

        public int ReadPipe(byte pipe, byte[] buffer, out int error)
        {
            var (report, err) = Reads.Dequeue();
            error = err;
            if (report.Length == 0) return -1;
            report.CopyTo(buffer, 0);
            return report.Length;
        }

        public void CancelIo() { }
        public void Dispose() => Disposed = true;
    }

    [Fact]
    public void A_boot_keyboard_opens_reads_its_report_and_stops_when_the_device_is_gone()
    {
        var usb = new FakeKeyboardUsb();
        using var channel = WinUsbKeyboardChannel.Open(@"\\?\usb#vid_1234&pid_5678", usb, readFaultPauseMs: 0);

        Assert.NotNull(channel);
        Assert.NotNull(channel.Reports);
        Assert.Null(channel.Pointer);
        Assert.Contains(usb.ControlOuts, setup => setup[1] == 0x0A && setup[4] == 1);   // SET_IDLE to interface 1

        // An 8-byte report, then an empty read carrying an error code.
        usb.Reads.Enqueue(([0x02, 0x00, 0x04, 0, 0, 0, 0, 0], 0));
        usb.Reads.Enqueue(([], 1167));   // ERROR_DEVICE_NOT_CONNECTED
        var report = new byte[64];
        Assert.True(channel.TryRead(report, out int length));
        Assert.Equal(8, length);
        Assert.Equal(0x04, report[2]);
        // The empty read with its error ends reading, so TryRead returns false.
        Assert.False(channel.TryRead(report, out _));
    }
}
