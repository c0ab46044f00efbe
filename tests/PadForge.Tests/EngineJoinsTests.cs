using PadForge.Common.Input;
using PadForge.Common.Input.KeyboardScreens;
using PadForge.Common.Input.Peripherals;
using PadForge.Common.Input.ScreenColor;
using PadForge.Common.Input.WinUsbKeyboards;
using PadForge.Engine;
using PadForge.Engine.Data;
using PadForge.Services;
using PadForge.ViewModels;
using FakeUsb = PadForge.Tests.WinUsbKeyboardTests.FakeMouseUsb;

namespace PadForge.Tests;

/// <summary>
/// Engine parts joined to the places that use them: a lightbar that reads the screen colours the
/// peripherals linked to its row, a keyboard or mouse taken over onto WinUSB becomes a row the
/// engine reads, and each keyboard screen found becomes a row of its keys.
/// </summary>
[Collection(SettingsCollectionDefinition.Name)]
public sealed class EngineJoinsTests : IDisposable
{
    private const int Slot = 1;
    private readonly SettingsTestFolder _settings = new();
    private readonly Guid _pad = Guid.NewGuid();
    private readonly OutputPath _padPath = new(OutputFamily.HidLightingUnit, "screen-pad-light");

    public EngineJoinsTests()
    {
        PeripheralOutputs.ResetForTest();
        PeripheralLightFeed.ResetForTest();
        GameModEffects.ResetForTest();
        ScreenColorSource.ResetForTest();
        KeyboardTakeovers.Apply(null!);
        SettingsManager.SlotCreated[Slot] = true;
        PeripheralOutputs.SetLinks(new LinkTable([new DeviceLinks { Device = _pad, Lighting = [_padPath] }]));
    }

    public void Dispose()
    {
        ScreenColorSource.GrabberSeam = null!;
        ScreenColorSource.StartSeam = null!;
        ScreenColorSource.ResetForTest();
        PeripheralLightFeed.ResetForTest();
        PeripheralOutputs.ResetForTest();
        GameModEffects.ResetForTest();
        KeyboardTakeovers.Apply(null!);
        _settings.Dispose();
    }

    /// <summary>A display whose every grab is one frame of a single colour.</summary>
    private sealed class OneColourScreen(int rgb) : IScreenGrabber
    {
        public string Kind => "test";
        public string Output => @"\\.\DISPLAY9";
        public long LastWorkMs => 1;
        public ScreenGrabResult Grab(int timeoutMs, out ScreenFrame? frame)
        {
            frame = new ScreenFrame(4, 4, Enumerable.Repeat(rgb, 16).ToArray());
            return ScreenGrabResult.Frame;
        }
        public void Dispose() { }
    }

    private DeviceSlotConfigData MapLit(LightbarMode mode)
    {
        lock (SettingsManager.UserSettings.SyncRoot)
            SettingsManager.UserSettings.Items.Add(new UserSetting { InstanceGuid = _pad, MapTo = Slot });
        var cfg = new DeviceSlotConfigData
        {
            SlotIndex = Slot, DeviceGuid = _pad, PeripheralLightingEnabled = true, LightbarMode = mode,
            LightbarRed = 0x10, LightbarGreen = 0x20, LightbarBlue = 0x30, ScreenColorDisplay = @"\\.\DISPLAY9",
        };
        SettingsManager.Settings.DeviceSlotConfigs = [cfg];
        return cfg;
    }

    [Fact]
    public void ScreenColourLightbar_LightsTheLinkedPeripheralWithTheScreensColour_AndSpreadsItsPicture()
    {
        // The capture is stepped once as it starts, so the first frame is there without a thread.
        ScreenColorSource.GrabberSeam = _ => new OneColourScreen(0x336699);
        ScreenColorSource.StartSeam = worker => worker.Step();
        var cfg = MapLit(LightbarMode.ScreenColor);

        PeripheralLightFeed.Feed();

        Assert.True(PeripheralOutputs.TryResolveColor(_padPath, out var rgb, out var claimant));
        Assert.Equal(0x336699, rgb);
        Assert.True(claimant.KeepsChanging);
        Assert.NotNull(claimant.Keys?.Picture);
        Assert.Equal(0x336699, claimant.Keys!.Picture!.At(0.5f, 0.5f));

        // Without spread the row shows the one colour and lays no picture over the lamps.
        cfg.ScreenColorSpread = false;
        PeripheralLightFeed.Feed();
        Assert.True(PeripheralOutputs.TryResolveColor(_padPath, out rgb, out claimant));
        Assert.Equal(0x336699, rgb);
        Assert.Null(claimant.Keys?.Picture);

        // Another lightbar mode no longer reads the screen.
        cfg.LightbarMode = LightbarMode.Static;
        PeripheralLightFeed.Feed();
        Assert.True(PeripheralOutputs.TryResolveColor(_padPath, out rgb, out claimant));
        Assert.Equal(0x102030, rgb);
        Assert.False(claimant.KeepsChanging);
    }

    private const string KeyboardPath = @"\\?\usb#vid_04d9&pid_0169&mi_00#7&1f2e3d4c&0&0000#{dee824ef-729b-4a0e-9c14-b7117d33a817}";
    private const string MousePath = @"\\?\usb#vid_046d&pid_c077#5&2a3b4c5d&0&3#{dee824ef-729b-4a0e-9c14-b7117d33a817}";

    // A boot keyboard: modifiers as bits, a reserved byte, then six key slots.
    private static readonly byte[] KeyboardDescriptor =
    [
        0x05, 0x01, 0x09, 0x06, 0xA1, 0x01,
        0x05, 0x07, 0x19, 0xE0, 0x29, 0xE7, 0x15, 0x00, 0x25, 0x01, 0x75, 0x01, 0x95, 0x08, 0x81, 0x02,
        0x95, 0x01, 0x75, 0x08, 0x81, 0x01,
        0x95, 0x06, 0x75, 0x08, 0x15, 0x00, 0x25, 0x65, 0x19, 0x00, 0x29, 0x65, 0x81, 0x00,
        0xC0,
    ];

    // A mouse: buttons 1-3 and 5 bits of padding, then relative X, Y and wheel.
    private static readonly byte[] MouseDescriptor =
    [
        0x05, 0x01, 0x09, 0x02, 0xA1, 0x01, 0x09, 0x01, 0xA1, 0x00,
        0x05, 0x09, 0x19, 0x01, 0x29, 0x03, 0x15, 0x00, 0x25, 0x01, 0x75, 0x01, 0x95, 0x03, 0x81, 0x02,
        0x75, 0x05, 0x95, 0x01, 0x81, 0x03,
        0x05, 0x01, 0x09, 0x30, 0x09, 0x31, 0x09, 0x38, 0x15, 0x81, 0x25, 0x7F, 0x75, 0x08, 0x95, 0x03, 0x81, 0x06,
        0xC0, 0xC0,
    ];

    private static KeyboardTakeoverEntry Takeover(string path, Guid row, string name, bool mouse) => new()
    {
        NodeId = string.Join('\\', path[4..].Split('#')[..3]),
        BindId = "bind-" + name, RowId = row.ToString(), Name = name, Kind = mouse ? KeyboardTakeoverEntry.MouseKind : null,
    };

    [Fact]
    public void AKeyboardAndAMouseTakenOverOntoWinUsb_BecomeRowsTheEngineReads()
    {
        Guid keyboardRow = Guid.NewGuid(), mouseRow = Guid.NewGuid();
        KeyboardTakeovers.Apply([Takeover(KeyboardPath, keyboardRow, "Mini keyboard", false), Takeover(MousePath, mouseRow, "Travel mouse", true)]);
        var keyboard = new FakeUsb(KeyboardDescriptor);
        var mouse = new FakeUsb(MouseDescriptor);
        int opened = 0;
        using var discovery = new DeviceDiscovery(new DeviceCollection());
        using var engine = new InputManager(discovery)
        {
            SweepsCommonRows = true,
            // The bus lists both interfaces and one nobody took over.
            FindWinUsbKeyboards = () => WinUsbKeyboardBinding.BoundKeyboards(
                [KeyboardPath, MousePath, @"\\?\usb#vid_1234&pid_5678#1&2&3#{x}"], KeyboardTakeovers.Current),
            OpenWinUsbKeyboard = k =>
            {
                opened++;
                return WinUsbKeyboardChannel.Open(k.Path, k.Path == MousePath ? mouse : keyboard, mouse: k.IsMouse);
            },
        };

        engine.Poll();
        engine.Poll();

        var keyboardDevice = Assert.IsType<WinUsbKeyboardDevice>(discovery.Find(keyboardRow));
        Assert.Equal("Mini keyboard", keyboardDevice.Name);
        Assert.IsType<WinUsbMouseDevice>(discovery.Find(mouseRow));
        Assert.Equal(2, opened);

        // Left Shift and A held: the keys read as the keyboard row's virtual keys.
        keyboard.Reports.Add([0x02, 0, 0x04, 0, 0, 0, 0, 0]);
        Assert.True(SpinWait.SpinUntil(() => { engine.Poll(); return engine.GetDeviceState(keyboardRow)?.Buttons['A'] == true; }, 5000));
        var keys = engine.GetDeviceState(keyboardRow)!;
        Assert.True(keys.Buttons[0xA0]);
        Assert.True(keys.Buttons[0x10]);
        Assert.False(keys.Buttons['B']);

        // Every key let go.
        keyboard.Reports.Add(new byte[8]);
        Assert.True(SpinWait.SpinUntil(() => { engine.Poll(); return engine.GetDeviceState(keyboardRow)?.Buttons['A'] == false; }, 5000));
        Assert.False(engine.GetDeviceState(keyboardRow)!.Buttons[0x10]);

        // Left and right buttons held (the row's left and right click), moved 5 right.
        mouse.Reports.Add([0x03, 0x05, 0x00, 0x00]);
        Assert.True(SpinWait.SpinUntil(() => { engine.Poll(); return engine.GetDeviceState(mouseRow)?.Buttons[0] == true; }, 5000));
        var pointer = engine.GetDeviceState(mouseRow)!;
        Assert.True(pointer.Buttons[2]);
        Assert.False(pointer.Buttons[1]);
        Assert.Equal(5, pointer.MouseRawDX);

        // A row whose device went is dropped at the next refresh and opened again while it stays bound.
        keyboard.Reports.CompleteAdding();
        Assert.True(SpinWait.SpinUntil(() => !keyboardDevice.IsAttached, 5000));
        keyboard = new FakeUsb(KeyboardDescriptor);
        engine.RefreshDevices();
        Assert.Null(discovery.Find(keyboardRow));
        engine.Poll();
        Assert.IsType<WinUsbKeyboardDevice>(discovery.Find(keyboardRow));
        Assert.Equal(3, opened);
    }

    [Fact]
    public void AnIdleKeyboardsTimedOutReads_AreNoFaults_SoItsChannelKeepsReading()
    {
        var usb = new FakeUsb(KeyboardDescriptor);
        using var channel = WinUsbKeyboardChannel.Open(KeyboardPath, usb, maxReadFaults: 2, readFaultPauseMs: 0)!;
        var report = new byte[channel.ReadLength];

        // More timed-out reads in a row than the faults the channel bears.
        for (int i = 0; i < 3; i++)
        {
            Assert.True(channel.TryRead(report, out int none));
            Assert.Equal(0, none);
        }
        usb.Reports.Add([0, 0, 0x04, 0, 0, 0, 0, 0]);
        Assert.True(channel.TryRead(report, out int length));
        Assert.Equal(8, length);
        Assert.Equal(0x04, report[2]);
    }

    [Fact]
    public void LoadedSettings_PublishTheirTakeovers_SoTheEngineFindsTheBoundKeyboardAfterARestart()
    {
        Guid row = Guid.NewGuid();
        new SettingsViewModel().LoadFrom(new AppSettingsData { KeyboardTakeovers = [Takeover(KeyboardPath, row, "Mini keyboard", false)] });

        Assert.True(KeyboardTakeovers.IsTakenOver(row));
        Assert.Equal(row, Assert.Single(WinUsbKeyboardBinding.BoundKeyboards([KeyboardPath], KeyboardTakeovers.Current)).RowId);
    }

    [Fact]
    public void KeyboardScreensTheHostFound_BecomeKeyRows_ThatGoWithTheirScreen()
    {
        var g19 = new KeyboardScreenInfo("hid:046d:c229:test", KeyboardScreenKind.Color, "Logitech G19 Screen", "G19");
        var arx = new KeyboardScreenInfo(KeyboardScreenInfo.ArxId, KeyboardScreenKind.Arx, "Arx Control", "Arx");
        using var discovery = new DeviceDiscovery(new DeviceCollection());
        using var engine = new InputManager(discovery);

        engine.SweepKeyboardScreens([g19]);
        var row = Assert.IsType<KeyboardScreenDevice>(discovery.Find(g19.RowGuid));
        Assert.True(row.IsAttached);

        // A new listing keeps the rows of the screens still in it.
        engine.SweepKeyboardScreens([g19, arx]);
        Assert.Same(row, discovery.Find(g19.RowGuid));
        Assert.IsType<KeyboardScreenDevice>(discovery.Find(arx.RowGuid));

        engine.SweepKeyboardScreens([arx]);
        Assert.Null(discovery.Find(g19.RowGuid));
        Assert.False(row.IsAttached);
        Assert.NotNull(discovery.Find(arx.RowGuid));
    }

    [Fact]
    public void AKeyboardWithNumberedReports_KeepsItsKeysThroughAReportOfNoKeyField()
    {
        // Report 1: modifiers as bits and six key slots; report 2: one consumer-control slot.
        byte[] descriptor =
        [
            0x05, 0x01, 0x09, 0x06, 0xA1, 0x01, 0x85, 0x01,
            0x05, 0x07, 0x19, 0xE0, 0x29, 0xE7, 0x15, 0x00, 0x25, 0x01, 0x75, 0x01, 0x95, 0x08, 0x81, 0x02,
            0x95, 0x06, 0x75, 0x08, 0x15, 0x00, 0x25, 0x65, 0x19, 0x00, 0x29, 0x65, 0x81, 0x00,
            0xC0,
            0x05, 0x0C, 0x09, 0x01, 0xA1, 0x01, 0x85, 0x02,
            0x15, 0x00, 0x26, 0xFF, 0x03, 0x19, 0x00, 0x2A, 0xFF, 0x03, 0x75, 0x10, 0x95, 0x01, 0x81, 0x00,
            0xC0,
        ];
        var channel = WinUsbKeyboardChannel.Open(KeyboardPath, new FakeUsb(descriptor))!;
        using var device = new WinUsbKeyboardDevice(new WinUsbKeyboard(KeyboardPath, 0x04D9, 0x0169, Guid.NewGuid(), "Media keyboard"), channel, start: false);
        Assert.True(device.Open());

        // No key: every slot empty.
        device.Feed([0x01, 0, 0, 0, 0, 0, 0, 0]);
        Assert.DoesNotContain(true, device.GetCurrentState()!.Buttons);

        // Right Ctrl and Z, then a volume-up report.
        device.Feed([0x01, 0x10, 0x1D, 0, 0, 0, 0, 0]);
        device.Feed([0x02, 0xE9, 0x00]);
        var state = device.GetCurrentState()!;
        Assert.True(state.Buttons['Z']);
        Assert.True(state.Buttons[0xA3]);
        Assert.True(state.Buttons[0x11]);
        Assert.False(state.Buttons[0xA2]);
    }
}
