using PadForge.Common.Input;
using PadForge.Common.Input.Peripherals;
using PadForge.Common.Input.ScreenColor;
using PadForge.Engine.Data;
using PadForge.ViewModels;

namespace PadForge.Tests;

/// <summary>
/// Engine parts joined to the places that use them: a lightbar that reads the screen colours the
/// peripherals linked to its row.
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
}
