using PadForge.Common.Input.Peripherals;
using PadForge.ViewModels;

namespace PadForge.Tests;

/// <summary>The key colours card: what is painted on the map is what the device's lights are given.</summary>
public sealed class KeyLightsViewModelTests
{
    private static LightMap Keyboard() => new(new[]
    {
        new LightInfo(0, LightKind.Key, 0x04, LightKeySource.Device),   // A
        new LightInfo(1, LightKind.Key, 0x16, LightKeySource.Device),   // S
        new LightInfo(2, LightKind.Edge),
        new LightInfo(3, LightKind.Edge),
    }, "test");

    /// <summary>The colours the device's lights render with while <paramref name="engaged"/> is held, as the backends take them.</summary>
    private static int[] Lit(DeviceSlotConfig config, LightMap map, string? engaged = null)
        => LightRenderer.Render(map, 0x000010, config.KeyLightingParsed.FrameFor(engaged));

    [Fact]
    public void A_colour_picked_for_a_key_reaches_the_lights_the_device_renders()
    {
        var config = new DeviceSlotConfig();
        LightMap map = Keyboard();
        var card = new KeyColorsCardViewModel();
        card.Attach(config, map, null);
        Assert.True(card.IsVisible);

        IKeyLightsSource source = card;
        source.Toggle(0);
        card.PaintHex = "00FF00";

        Assert.Equal([0x00FF00, 0x000010, 0x000010, 0x000010], Lit(config, map));
        Assert.Equal(0x00FF00, source.OwnColorOf(0));

        // Pressing S picks its light; the paint then colours both keys.
        card.PickByPressing = true;
        Assert.True(source.TogglePressed(0x16));
        Assert.False(source.TogglePressed(0x05));
        card.PaintHex = "#0000FF";
        Assert.Equal([0x0000FF, 0x0000FF, 0x000010, 0x000010], Lit(config, map));
    }

    [Fact]
    public void A_whole_group_takes_one_entry_and_clearing_one_member_splits_it()
    {
        var config = new DeviceSlotConfig();
        LightMap map = Keyboard();
        var card = new KeyColorsCardViewModel();
        card.Attach(config, map, null);

        card.SelectEdgeCommand.Execute(null);
        card.PaintHex = "FF8000";
        Assert.Contains("gedge=", config.KeyLighting);
        Assert.Equal(0xFF8000, Lit(config, map)[3]);

        // The other member keeps the group's colour on its own.
        card.SetSelection([2]);
        card.ClearSelectedColorsCommand.Execute(null);
        Assert.Equal([0x000010, 0x000010, 0x000010, 0xFF8000], Lit(config, map));
    }

    [Fact]
    public void A_shift_layer_paints_over_the_base_only_while_it_is_held()
    {
        var config = new DeviceSlotConfig();
        LightMap map = Keyboard();
        var card = new KeyColorsCardViewModel();
        card.Attach(config, map, [new ShiftLayerInfo { LayerMask = "Shift1", LayerName = "Aim" }]);

        card.SetSelection([0]);
        card.PaintHex = "FFFFFF";
        card.SelectedLayerMask = "Shift1";
        Assert.Equal(KeyBackgroundRule.BaseLayer, card.BackgroundRule);
        // The Base layer's colour shows through where the Shift layer has none.
        Assert.Equal(0xFFFFFF, ((IKeyLightsSource)card).BaseColorOf(0));

        card.SetSelection([1]);
        card.PaintHex = "00FFFF";
        Assert.Equal([0xFFFFFF, 0x00FFFF, 0x000010, 0x000010], Lit(config, map, "Shift1"));
        Assert.Equal([0xFFFFFF, 0x000010, 0x000010, 0x000010], Lit(config, map));

        // Off on the Shift layer darkens what it does not colour.
        card.BackgroundRule = KeyBackgroundRule.Off;
        Assert.Equal([0, 0x00FFFF, 0, 0], Lit(config, map, "Shift1"));
    }
}
