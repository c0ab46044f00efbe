using System.Diagnostics;
using System.Net;
using HIDMaestro.Device;
using PadForge.Common.Input;
using PadForge.Common.Input.Peripherals;
using PadForge.Engine;
using PadForge.Resources.Strings;
using PadForge.Services;
using PadForge.ViewModels;

namespace PadForge.Tests;

/// <summary>
/// A slot's lighting from the pad page to the devices, joined as the program joins it: the engine
/// links its rows to the units the backends read (a row lights the units in its device container),
/// the executor reads which vendor programs run, and the feed resolves the row's colour.
/// </summary>
[Collection(SettingsCollectionDefinition.Name)]
public sealed class PeripheralLinksJoinTests : IDisposable
{
    private readonly SettingsTestFolder _settings = new();

    public PeripheralLinksJoinTests()
    {
        PeripheralOutputs.ResetForTest();
        PeripheralLightFeed.ResetForTest();
        LearnedKeyMaps.ResetForTest();
        OpenRgbBackend.ForgetCarriedForTest();
        StandInHost.Install();
    }

    public void Dispose()
    {
        PeripheralLightFeed.ResetForTest();
        PeripheralOutputs.ResetForTest();
        StandInHost.Uninstall();
        _settings.Dispose();
    }

    /// <summary>A process named OpenRGB (a copy of the system's sleep), as the OpenRGB program shows in the process list, or named as another program's image.</summary>
    private Process StartOpenRgbProgram(string name = "OpenRGB")
    {
        var image = Path.Combine(_settings.Folder, name);
        File.Copy(File.Exists("/bin/sleep") ? "/bin/sleep" : "/usr/bin/sleep", image);
        return Process.Start(image, "60");
    }

    /// <summary>A G600 mouse on the bus in the container, and the HID lighting backend that lights it.</summary>
    private static (HidCollectionInfo, PeripheralLightingTests.MemoryChannel, HidLightingBackend) G600(Guid container)
    {
        const string mousePath = @"\\?\hid#vid_046d&pid_c24a&mi_01#7&1a2b3c4d&0&0000#{4d1e55b2-f16f-11cf-88cb-001111000030}";
        var collection = new HidCollectionInfo
        {
            Path = mousePath, VendorId = 0x046D, ProductId = 0xC24A, UsagePage = 0xFF80, Usage = 0x80,
            InterfaceNumber = 1, FeatureReportLength = 154,
        };
        var mouse = new PeripheralLightingTests.MemoryChannel { Path = mousePath, FeatureReportLength = 154 };
        mouse.Answers[0xF0] = [0xF0, 0x10];
        mouse.Answers[0xF4] = [0xF4, 0x11, 0x22, 0x33, 0x01, 0x02];
        return (collection, mouse, new HidLightingBackend([LogitechG600Lighting.Instance],
            open: p => p == mousePath ? mouse : null, containerOf: _ => container, ticks: null,
            setFeatureOnce: (_, _, _) => false, writeOutputOnce: (_, _, _) => false,
            wait: ms => Thread.Sleep(Math.Min(ms, 5)), idleTickMs: 10, query: p => p == mousePath ? mouse : null));
    }

    /// <summary>
    /// A keyboard row in <c>container</c> fed to slot 1 with its peripheral lighting on, joined as
    /// MainWindow joins it: the engine links it over the started executor's units, the Devices page
    /// assigns it and the pad page lists its lighting routes.
    /// </summary>
    private sealed class LitKeyboardSlot : IDisposable
    {
        private const int Slot = 1;
        private readonly DeviceDiscovery _discovery = new();
        private readonly InputManager _engine;
        private readonly InputService _input;
        public readonly SdlKeyboardWrapper Keyboard = new("kbd-path", "Keyboard", _ => false);
        public readonly PadViewModel Pad;

        public LitKeyboardSlot(PeripheralExecutor executor, Guid container)
        {
            Assert.True(_discovery.AddRow(Keyboard));
            _engine = new InputManager(_discovery) { Peripherals = executor, ContainerOf = p => p == "kbd-path" ? container : Guid.Empty };
            executor.Start();
            SettingsManager.SlotCreated[Slot] = true;
            var vm = new MainViewModel();
            new DeviceService(vm, null).AssignDeviceToSlot(Keyboard.InstanceGuid, Slot);
            _input = new InputService(vm) { Peripherals = executor };
            _input.SyncDeviceRows();
            Pad = vm.Pads[Slot];
            Pad.DeviceConfig!.PeripheralLightingEnabled = true;
        }

        /// <summary>The keyboard's name on the pad page.</summary>
        public string Name => Pad.SelectedMappedDevice!.DeviceName;

        /// <summary>Polls the engine, feeds the lights and lists the routes until <paramref name="done"/> holds or <paramref name="ms"/> pass.</summary>
        public bool Pass(Func<bool> done, int ms = 10000) =>
            TouchSenseTests.WaitFor(() => { _engine.Poll(); PeripheralLightFeed.Feed(); _input.SyncLightingRoutes(); return done(); }, ms);

        public void Dispose()
        {
            _engine.Dispose();
            _discovery.Dispose();
        }
    }

    [Fact]
    public void ASlotsLightbarColour_SetOnThePadPage_ReachesAHidFamilysWrite_AndTheOpenRgbServer()
    {
        const int slot = 1;
        var container = Guid.NewGuid();
        // A G600 mouse on the bus and an OpenRGB server with one keyboard, both in the container of
        // the keyboard row that feeds the slot.
        using var server = new OpenRgbTests.SdkServer();
        var (collection, mouse, hid) = G600(container);
        var openRgb = new OpenRgbBackend(connect: null, containerOf: _ => container, ticks: null, runs: null,
            address: () => new OpenRgbServerAddress(IPAddress.Loopback, server.Port), idleTickMs: 20);
        using var program = StartOpenRgbProgram();
        using var executor = new PeripheralExecutor(() => [hid, openRgb], () => [collection], null, new VendorProgramWatch());
        using var discovery = new DeviceDiscovery();
        var keyboard = new SdlKeyboardWrapper("kbd-path", "Keyboard", _ => false);
        Assert.True(discovery.AddRow(keyboard));
        using var engine = new InputManager(discovery) { Peripherals = executor, ContainerOf = p => p == "kbd-path" ? container : Guid.Empty };
        try
        {
            executor.Start();
            SettingsManager.SlotCreated[slot] = true;
            var vm = new MainViewModel();
            new DeviceService(vm, null).AssignDeviceToSlot(keyboard.InstanceGuid, slot);
            new InputService(vm).SyncDeviceRows();

            // The pad page: the keyboard is the slot's selected device; its lightbar is set and
            // handed to the peripherals.
            var config = vm.Pads[slot].DeviceConfig!;
            config.LightbarMode = LightbarMode.Static;
            (config.LightbarRed, config.LightbarGreen, config.LightbarBlue) = ((byte)0x12, (byte)0x34, (byte)0x56);
            config.PeripheralLightingEnabled = true;

            bool Pass(Func<bool> done) => TouchSenseTests.WaitFor(() => { engine.Poll(); PeripheralLightFeed.Feed(); return done(); }, 10000);
            Assert.True(Pass(() => mouse.Frames().Any(f => f.SequenceEqual(new byte[] { 0xF1, 0x12, 0x34, 0x56, 0, 0, 0, 0 }))), "the mouse");
            // Block size 18, three LEDs, each red, green, blue and a pad byte.
            Assert.True(Pass(() => OpenRgbTests.Sent(server, 1050).Any(p => p.Data.SequenceEqual(new byte[] { 18, 0, 0, 0, 3, 0, 0x12, 0x34, 0x56, 0, 0x12, 0x34, 0x56, 0, 0x12, 0x34, 0x56, 0 }))), "the OpenRGB keyboard");
            Assert.True(PeripheralOutputs.Presence.Programs.Runs(VendorPrograms.OpenRgb));
            // The claim level picked there goes with the keyboard's links.
            config.PeripheralClaimLevel = PeripheralClaimLevel.Power;
            Assert.True(Pass(() => PeripheralOutputs.Links.For(keyboard.InstanceGuid)?.MaxClaimLevel == 2), "the claim level");

            // The key colours card shows the linked keyboard's keys; a key coloured there goes with the
            // colour as the key lighting of the layer the slot has engaged (the base one).
            var pad = vm.Pads[slot];
            pad.RefreshLighting();
            Assert.True(pad.KeyColors.IsVisible && pad.CanMapKeyLights);
            pad.KeyColors.SetSelection([0]);
            pad.KeyColors.ColorSelection(0xFF0000);
            var keyboardPath = executor.Snapshot.Units.First(u => u.Family == OutputFamily.OpenRgbDevice).Path;
            Assert.True(Pass(() => PeripheralOutputs.TryResolveColor(keyboardPath, out _, out var by) && by.Keys?.Keys.GetValueOrDefault(pad.KeyColors.Map.Lights[0].Usage) == 0xFF0000), "the key colour");
        }
        finally
        {
            executor.Stop();
            program.Kill();
        }
    }

    [Fact]
    public void ThePadPage_ListsALitDevicesLightsWithTheirRoute_AndAnOpenRgbServerThatDoesNotAnswer()
    {
        var container = Guid.NewGuid();
        // A G600 mouse in the container of the keyboard row that feeds the slot; the OpenRGB program
        // runs, but nothing answers on the port its server is looked for at.
        var closed = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
        closed.Start();
        int port = ((IPEndPoint)closed.LocalEndpoint).Port;
        closed.Stop();
        var (collection, _, hid) = G600(container);
        var openRgb = new OpenRgbBackend(connect: null, containerOf: _ => container, ticks: null, runs: null,
            address: () => new OpenRgbServerAddress(IPAddress.Loopback, port), idleTickMs: 20);
        using var program = StartOpenRgbProgram();
        using var executor = new PeripheralExecutor(() => [hid, openRgb], () => [collection], null, new VendorProgramWatch());
        using var lit = new LitKeyboardSlot(executor, container);
        try
        {
            var pad = lit.Pad;

            // The keyboard reaches the mouse directly, and says the OpenRGB server does not answer, with the port tried.
            var s = Strings.Instance;
            var name = lit.Name;
            Assert.True(lit.Pass(() =>
            {
                return PeripheralOutputs.Links.For(lit.Keyboard.InstanceGuid)?.WaitsForOpenRgbServer == true && pad.LightingRoutes.SequenceEqual(
                [
                    new(name, executor.Snapshot.Units.FirstOrDefault()?.Name ?? "", s.Pad_Lighting_RouteDirect),
                    new(name, "", s.Pad_Lighting_RouteOpenRgbServerNoAnswer, s.Dashboard_Port + " " + port),
                ]);
            }), string.Join(" | ", pad.LightingRoutes));
        }
        finally
        {
            executor.Stop();
            program.Kill();
        }
    }

    [Fact]
    public void WhileTheOpenRgbServerServesAMouse_TheHidBackendWritesItNoColour_AndThePadPageLeavesItToOpenRgb()
    {
        var container = Guid.NewGuid();
        // The G600 mouse in the container of the keyboard row that feeds the slot, and an OpenRGB
        // server that lists the same mouse (its location is the mouse's HID path).
        var (collection, mouse, hid) = G600(container);
        using var server = new OpenRgbTests.SdkServer { Location = "HID: " + collection.Path };
        var openRgb = new OpenRgbBackend(connect: null, containerOf: _ => container, ticks: null, runs: null,
            address: () => new OpenRgbServerAddress(IPAddress.Loopback, server.Port), idleTickMs: 20);
        using var program = StartOpenRgbProgram();
        using var executor = new PeripheralExecutor(() => [hid, openRgb], () => [collection], null, new VendorProgramWatch());
        using var lit = new LitKeyboardSlot(executor, container);
        try
        {
            var pad = lit.Pad;
            var config = pad.DeviceConfig!;
            config.LightbarMode = LightbarMode.Static;
            (config.LightbarRed, config.LightbarGreen, config.LightbarBlue) = ((byte)0x12, (byte)0x34, (byte)0x56);

            bool ByOpenRgb(byte r) => OpenRgbTests.Sent(server, 1050).Any(p => p.Data.Length > 6 && p.Data[6] == r);
            var s = Strings.Instance;
            var name = lit.Name;
            Assert.True(lit.Pass(() => ByOpenRgb(0x12) && pad.LightingRoutes.SequenceEqual(
            [
                new(name, executor.Snapshot.Units.First(u => u.Family == OutputFamily.HidLightingUnit).Name ?? "", s.Pad_Lighting_RouteLeftToOpenRgb),
                new(name, "Test Keyboard", s.Pad_Lighting_RouteThroughOpenRgb, s.Dashboard_Port + " " + server.Port),
            ])), string.Join(" | ", pad.LightingRoutes));

            // A new colour goes to OpenRGB; the HID backend sends the mouse none.
            (config.LightbarRed, config.LightbarGreen, config.LightbarBlue) = ((byte)0x65, (byte)0x43, (byte)0x21);
            Assert.True(lit.Pass(() => ByOpenRgb(0x65)), "OpenRGB");
            lit.Pass(() => false, 300);
            Assert.DoesNotContain(mouse.Frames(), f => f[0] == 0xF1 && f[1] == 0x65);
        }
        finally
        {
            executor.Stop();
            program.Kill();
        }
    }

    [Fact]
    public void ThePadPage_SaysALitDeviceLinkedToNothingCannotBeLit_WhileTheOpenRgbServerDoesNotAnswer()
    {
        // The OpenRGB program runs, nothing answers on its port, and the keyboard row sits in no container.
        var closed = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
        closed.Start();
        int port = ((IPEndPoint)closed.LocalEndpoint).Port;
        closed.Stop();
        var openRgb = new OpenRgbBackend(connect: null, containerOf: _ => Guid.Empty, ticks: null, runs: null,
            address: () => new OpenRgbServerAddress(IPAddress.Loopback, port), idleTickMs: 20);
        using var program = StartOpenRgbProgram();
        using var executor = new PeripheralExecutor(() => [openRgb], () => [], null, new VendorProgramWatch());
        using var lit = new LitKeyboardSlot(executor, Guid.Empty);
        try
        {
            var pad = lit.Pad;

            var s = Strings.Instance;
            var name = lit.Name;
            Assert.True(lit.Pass(() =>
            {
                return pad.LightingRoutes.SequenceEqual(
                [
                    new(name, "", s.Pad_Lighting_RouteOpenRgbServerNoAnswer, s.Dashboard_Port + " " + port),
                    new(name, "", s.Pad_Lighting_RouteCannotLight),
                ]);
            }), string.Join(" | ", pad.LightingRoutes));
        }
        finally
        {
            executor.Stop();
            program.Kill();
        }
    }

    [Fact]
    public void WhileTheMousesVendorProgramRuns_ThePadPageLeavesTheMouseToIt_AndOpenRgbLightsItsKeyboard()
    {
        var container = Guid.NewGuid();
        // The G600 mouse and an OpenRGB keyboard in the container of the keyboard row that feeds the
        // slot, while Logitech G HUB (the mouse's program) runs.
        using var server = new OpenRgbTests.SdkServer();
        var (collection, _, hid) = G600(container);
        var openRgb = new OpenRgbBackend(connect: null, containerOf: _ => container, ticks: null, runs: null,
            address: () => new OpenRgbServerAddress(IPAddress.Loopback, server.Port), idleTickMs: 20);
        using var program = StartOpenRgbProgram();
        using var hub = StartOpenRgbProgram("lghub");
        using var executor = new PeripheralExecutor(() => [hid, openRgb], () => [collection], null, new VendorProgramWatch());
        using var lit = new LitKeyboardSlot(executor, container);
        try
        {
            var pad = lit.Pad;
            var config = pad.DeviceConfig!;
            config.LightbarMode = LightbarMode.Static;
            (config.LightbarRed, config.LightbarGreen, config.LightbarBlue) = ((byte)0x33, (byte)0x66, (byte)0x99);

            var s = Strings.Instance;
            var name = lit.Name;
            Assert.True(lit.Pass(() =>
            {
                return OpenRgbTests.Sent(server, 1050).Any(p => p.Data.Length > 8 && p.Data[6..9].SequenceEqual(new byte[] { 0x33, 0x66, 0x99 }))
                    && pad.LightingRoutes.SequenceEqual(
                [
                    new(name, executor.Snapshot.Units.First(u => u.Family == OutputFamily.HidLightingUnit).Name ?? "", s.Pad_Lighting_RouteLeftToProgram),
                    new(name, "Test Keyboard", s.Pad_Lighting_RouteThroughOpenRgb, s.Dashboard_Port + " " + server.Port),
                ]);
            }), string.Join(" | ", pad.LightingRoutes));
        }
        finally
        {
            executor.Stop();
            program.Kill();
            hub.Kill();
        }
    }

    [Fact]
    public void WhileWindowsLightsTheDevicesLampArray_ThePadPageSaysWindowsLightsItsOtherLights()
    {
        var container = Guid.NewGuid();
        // The G600 mouse and a LampArray that Windows' Dynamic Lighting lights, both in the container
        // of the keyboard row that feeds the slot.
        var (collection, _, hid) = G600(container);
        var lamps = new LampArrayTests.MemoryLampArray(LampArrayTests.Attributes(1, 1_000, LampArrayProtocol.KindKeyboard),
            [LampArrayTests.Lamp(0, 1000, LampArrayProtocol.PurposeControl, 0)]);
        var lampArray = new LampArrayBackend(new LampArrayBackend.Seams
        {
            Descriptors = new LampArrayTests.Descriptors(), OpenQuery = _ => lamps, OpenClaim = _ => lamps,
            ContainerOf = _ => container, WindowsLit = _ => true, SetFeatureOnce = (_, _, _) => false,
            Pause = ms => Thread.Sleep(Math.Min(ms, 5)), IdleTickMs = 10,
        });
        var lampCollection = new HidCollectionInfo { Path = "lamp", VendorId = 0x1234, ProductId = 0x5678, UsagePage = 0x59, Usage = 0x01 };
        using var executor = new PeripheralExecutor(() => [hid, lampArray], () => [collection, lampCollection], null, new VendorProgramWatch());
        using var lit = new LitKeyboardSlot(executor, container);
        try
        {
            var pad = lit.Pad;

            var s = Strings.Instance;
            var name = lit.Name;
            Assert.True(lit.Pass(() =>
            {
                var units = executor.Snapshot.Units;
                return units.Count == 2 && pad.LightingRoutes.SequenceEqual(
                [
                    new(name, units[0].Name ?? "", s.Pad_Lighting_RouteWindowsLighting),
                    new(name, units[1].Name ?? "", s.Pad_Lighting_RouteWindowsLighting),
                ]);
            }), string.Join(" | ", pad.LightingRoutes));
        }
        finally { executor.Stop(); }
    }

    [Fact]
    public void ThePadPagesModePicker_TurnsAudioLightingOnWithAnAudioMode_AndOffWithALightbarMode_AndAPaletteResets()
    {
        SettingsManager.SlotCreated[2] = true;
        var pad = new MainViewModel().Pads[2];
        pad.SelectedMappedDevice = new DeviceRowViewModel { InstanceGuid = Guid.NewGuid() };
        var config = pad.DeviceConfig!;

        pad.LightingMode = "AudioThresholds";
        Assert.True(config.AudioLightbarEnabled);
        Assert.Equal(AudioLightbarMode.Thresholds, config.AudioLightbarMode);
        pad.LightingMode = nameof(LightbarMode.Breathing);
        Assert.Equal((false, LightbarMode.Breathing), (config.AudioLightbarEnabled, config.LightbarMode));

        pad.AddPaletteColorCommand.Execute(config.LightbarPalette);
        pad.ResetPaletteCommand.Execute(config.LightbarPalette);
        Assert.Equal(Ds4EffectSynthesizer.DefaultPalette, config.LightbarPalette.Select(e => e.R << 16 | e.G << 8 | e.B));
        pad.RemovePaletteColorCommand.Execute(config.LightbarPalette[0]);
        Assert.Equal(Ds4EffectSynthesizer.DefaultPalette.Length - 1, Assert.Single(SettingsManager.Settings.DeviceSlotConfigs!).LightbarPalette!.Length);
    }
}

/// <summary>The keys learnt on the key-light map and the lighting the devices showed before they were taken over are saved with the settings.</summary>
[Collection(SettingsCollectionDefinition.Name)]
public sealed class LightingSettingsTests : IDisposable
{
    private readonly SettingsTestFolder _settings = new();

    public void Dispose()
    {
        LearnedKeyMaps.ResetForTest();
        KeyboardProfileBackups.ResetForTest();
        _settings.Dispose();
    }

    [Fact]
    public void LearntKeysAndKeptLighting_AreSavedAndLoaded_AndAKeptLightingCountsAsSavedOnceWritten()
    {
        LearnedKeyMaps.ResetForTest();
        KeyboardProfileBackups.ResetForTest();
        LearnedKeyMaps.Set("aoc:3938:1234", 5, 0x04);
        KeyboardProfileBackups.Take(AsusLegacyUsbLighting.SagarisProduct, 0, [1, 2, 3, 4]);
        Assert.False(KeyboardProfileBackups.IsPersisted(AsusLegacyUsbLighting.SagarisProduct));

        new SettingsService(_settings.File).Save();
        Assert.True(KeyboardProfileBackups.IsPersisted(AsusLegacyUsbLighting.SagarisProduct));

        LearnedKeyMaps.ResetForTest();
        KeyboardProfileBackups.ResetForTest();
        new SettingsService(_settings.File).Initialize();
        Assert.Equal((ushort)0x04, LearnedKeyMaps.For("aoc:3938:1234")[5]);
        Assert.Equal(new byte[] { 1, 2, 3, 4 }, KeyboardProfileBackups.Get(AsusLegacyUsbLighting.SagarisProduct)!.Value.Contents);
    }
}
