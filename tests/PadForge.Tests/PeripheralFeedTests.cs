/*
 * Tests PeripheralLightFeed, which on each Feed pass reads the slot's device configs and any
 * captured game or mod lightbar, then publishes a colour for each linked output path in
 * PeripheralOutputs. Every hub is static, so the constructor resets all four, marks the slot
 * created and links each device to one lighting path, and Dispose resets them again. Map registers
 * a device on the slot with a lighting config. Tests then change that config between Feed calls
 * and read the resolved colour back through Shown.
 */
using PadForge.Common.Input;
using PadForge.Common.Input.Peripherals;
using PadForge.Engine.Data;
using PadForge.ViewModels;

namespace PadForge.Tests;

/// <summary>
/// The output hub fed from the slots: a row's lighting settings, or the game's lightbar, become the
/// colour its linked peripheral's path shows.
/// </summary>
[Collection(SettingsCollectionDefinition.Name)]
public sealed class PeripheralFeedTests : IDisposable
{
    private const int Slot = 2;
    private readonly SettingsTestFolder _settings = new();
    private readonly Guid _pad = Guid.NewGuid();
    private readonly Guid _keyboard = Guid.NewGuid();
    private readonly OutputPath _padPath = new(OutputFamily.HidLightingUnit, "pad-light");
    private readonly OutputPath _keyboardPath = new(OutputFamily.HidLightingUnit, "keyboard-light");

    /// <summary>
    /// The reset runs before any setup, so claims, captured lightbars and mod effects from earlier
    /// tests cannot leak in.
    /// </summary>
    public PeripheralFeedTests()
    {
        PeripheralOutputs.ResetForTest();
        PeripheralLightFeed.ResetForTest();
        GameLightbarCapture.ResetForTest();
        GameModEffects.ResetForTest();
        SettingsManager.SlotCreated[Slot] = true;
        PeripheralOutputs.SetLinks(new LinkTable([
            new DeviceLinks { Device = _pad, Lighting = [_padPath] },
            new DeviceLinks { Device = _keyboard, Lighting = [_keyboardPath] },
        ]));
    }

    public void Dispose()
    {
        PeripheralLightFeed.ResetForTest();
        PeripheralOutputs.ResetForTest();
        GameLightbarCapture.ResetForTest();
        GameModEffects.ResetForTest();
        _settings.Dispose();
    }

    /// <summary>
    /// Maps the device to Slot and appends a config with peripheral lighting on. It returns the
    /// config so a test can change it between passes, which each later Feed pass reads.
    /// </summary>
    private DeviceSlotConfigData Map(Guid device, LightbarMode mode, byte r, byte g, byte b)
    {
        lock (SettingsManager.UserSettings.SyncRoot)
            SettingsManager.UserSettings.Items.Add(new UserSetting { InstanceGuid = device, MapTo = Slot });
        var cfg = new DeviceSlotConfigData
        {
            SlotIndex = Slot, DeviceGuid = device, PeripheralLightingEnabled = true,
            LightbarMode = mode, LightbarRed = r, LightbarGreen = g, LightbarBlue = b,
        };
        SettingsManager.Settings.DeviceSlotConfigs = [.. SettingsManager.Settings.DeviceSlotConfigs ?? [], cfg];
        return cfg;
    }

    /// <summary>
    /// Gives the resolved colour, or null when nothing claims the path.
    /// </summary>
    private static int? Shown(OutputPath path) =>
        PeripheralOutputs.TryResolveColor(path, out var rgb, out _) ? rgb : null;

    [Fact]
    public void FixedColour_IsPublishedForTheLinkedPath_AndGoesBackWhenTheRowNoLongerLights()
    {
        var cfg = Map(_keyboard, LightbarMode.Static, 0x12, 0x34, 0x56);
        // "4,,6" comes back as strips [4, 0, 6]: the empty entry becomes 0.
        cfg.LedStripCounts = "4,,6";

        PeripheralLightFeed.Feed();

        Assert.True(PeripheralOutputs.TryResolveColor(_keyboardPath, out var rgb, out var claimant));
        // Bytes 0x12, 0x34 and 0x56 pack into one int as 0x123456.
        Assert.Equal(0x123456, rgb);
        Assert.Equal(_keyboard, claimant.Device);
        Assert.Equal([4, 0, 6], claimant.Strips);
        Assert.Contains(_keyboard, PeripheralOutputs.DevicesOnSlot(Slot));

        // A pass that finds nothing changed wakes no backend.
        var raised = 0;
        Action count = () => raised++;
        PeripheralOutputs.LightingChanged += count;
        // try/finally unsubscribes the handler from the static event even if Feed throws.
        try { PeripheralLightFeed.Feed(); }
        finally { PeripheralOutputs.LightingChanged -= count; }
        Assert.Equal(0, raised);

        // Off still publishes a claim, with colour 0. Turning peripheral lighting off, or the slot
        // no longer being created, removes the claim and gives null.
        cfg.LightbarMode = LightbarMode.Off;
        PeripheralLightFeed.Feed();
        Assert.Equal(0, Shown(_keyboardPath));

        cfg.PeripheralLightingEnabled = false;
        PeripheralLightFeed.Feed();
        Assert.Null(Shown(_keyboardPath));

        cfg.PeripheralLightingEnabled = true;
        PeripheralLightFeed.Feed();
        SettingsManager.SlotCreated[Slot] = false;
        PeripheralLightFeed.Feed();
        Assert.Null(Shown(_keyboardPath));
        Assert.Empty(PeripheralOutputs.DevicesOnSlot(Slot));
    }

    [Fact]
    public void FollowingTheGame_TheGamesLightbarReplacesTheSettingsColour()
    {
        // In PlayerNumber mode the path shows the settings colour 0x0000FF until a game lightbar
        // is published for the slot.
        var follows = Map(_pad, LightbarMode.PlayerNumber, 0, 0, 0xFF);
        Map(_keyboard, LightbarMode.Static, 0x12, 0x34, 0x56);

        PeripheralLightFeed.Feed();
        Assert.Equal(0x0000FF, Shown(_padPath));

        GameLightbarCapture.Publish(Slot, new GameLightbar(0xFF, 0x80, 0x40));
        PeripheralLightFeed.Feed();
        // The following row takes the game colour while the Static keyboard row keeps its own
        // 0x123456.
        Assert.Equal(0xFF8040, Shown(_padPath));
        Assert.Equal(0x123456, Shown(_keyboardPath));

        // Input-reactive lighting is an effect of the settings' own: the game light does not take over.
        follows.InputReactiveMode = InputReactiveMode.Fixed;
        PeripheralLightFeed.Feed();
        Assert.Equal(0x0000FF, Shown(_padPath));

        // A game mod's lightbar on the slot is the game's colour this frame: it wins for every row.
        GameModEffects.OrderedSlotsOverrideForTest = () => [Slot];
        // The last three bytes 10, 20 and 30 are 0x0A, 0x14 and 0x1E, so both paths must show
        // 0x0A141E.
        GameModEffects.Apply(new GameModProtocol.Instruction(GameModProtocol.InstructionType.SetLightbar, [0, 10, 20, 30]), null!);
        PeripheralLightFeed.Feed();
        Assert.Equal(0x0A141E, Shown(_padPath));
        Assert.Equal(0x0A141E, Shown(_keyboardPath));
    }

    [Fact]
    public void APress_FlashesTheReactivePalettesNextColourForTheHold_AndFadesOverTheDecay()
    {
        // Cycle mode with no randomizing walks the palette red then green, holding each flash 10 s
        // and fading it over 100 s.
        var cfg = Map(_keyboard, LightbarMode.Static, 0, 0, 0);
        (cfg.InputReactiveMode, cfg.LightbarInputRandomize, cfg.LightbarInputHoldMs, cfg.LightbarInputDecayMs) = (InputReactiveMode.Cycle, false, 10_000, 100_000);
        cfg.LightbarInputReactivePalette = [new() { R = 0xFF }, new() { G = 0xFF }];
        // Reports button 0 at time zero, then button 1 at the given age, and runs one Feed pass.
        int? PressedAgo(long ms)
        {
            PeripheralLightFeed.Buttons(Slot, 0, 0);
            PeripheralLightFeed.Buttons(Slot, 1, Environment.TickCount64 - ms);
            PeripheralLightFeed.Feed();
            return Shown(_keyboardPath);
        }

        // The first press is within its hold, so it shows the first palette colour, full red.
        Assert.Equal(0xFF0000, PressedAgo(0));
        // The next press flashes the next colour; halfway through the decay it is half gone, past it gone.
        Assert.InRange(PressedAgo(60_000)!.Value, 0x007000, 0x008000);
        // 200 s is past hold plus decay (110 s), so nothing is left.
        Assert.Equal(0, PressedAgo(200_000));
    }
}
