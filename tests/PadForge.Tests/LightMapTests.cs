/*
 * Tests PeripheralLightMaps as a static registry from output path to LightMap that raises Changed
 * when its contents change, and LightRenderer, which turns a map and a layered KeyFrame into one
 * colour per light. It also tests the KeyLightingSettings text form and LearnedKeyMaps, which maps
 * light addresses to usages per product and overlays them onto indicators. The registry tests
 * reset the statics they touch before and after.
 */
using PadForge.Common.Input.Peripherals;

namespace PadForge.Tests;

/// <summary>
/// Light maps for the UI: published per output path, found for a device row and rendered from a
/// key frame; and learned key maps, which lay what the user taught over indicator lights and save
/// and load.
/// </summary>
[Collection("PeripheralOutputs")]
public sealed class LightMapTests
{
    [Fact]
    public void KeyboardMap_IsPublishedForItsPath_FoundForTheRow_AndRendered()
    {
        PeripheralLightMaps.ResetForTest();
        var path = new OutputPath(OutputFamily.LampArrayUnit, "lamp");
        var map = new LightMap(new[]
        {
            new LightInfo(0, LightKind.Key, 0x04, LightKeySource.Device),   // A
            new LightInfo(1, LightKind.Key, 0x16, LightKeySource.Device),   // S
            new LightInfo(2, LightKind.Logo),
        }, "test");
        // Counts Changed events; the handler is removed in finally so it cannot leak into other
        // tests.
        var raised = 0;
        Action count = () => raised++;
        PeripheralLightMaps.Changed += count;
        try
        {
            PeripheralLightMaps.Publish(path, map);
            // Publishing the same map a second time does not raise Changed again.
            PeripheralLightMaps.Publish(path, map);
            Assert.Equal(1, raised);

            // The first lighting path has no map, so ForRow passes over it and reports the path
            // where a map was found.
            var row = new DeviceLinks { Device = Guid.NewGuid(), Lighting = new[] { new OutputPath(OutputFamily.HidLightingUnit, "none"), path } };
            Assert.Same(map, PeripheralLightMaps.ForRow(row, out var found));
            Assert.Equal(path, found);

            var frame = new KeyFrame(new Dictionary<ushort, int> { [0x04] = 0xFF0000 },
                new Dictionary<string, int> { [LightGroups.Logo] = 0x00FF00 }, null, 0x0000FF);
            // The A key takes its key colour, the logo its group colour, and the S key, which the
            // frame does not name, takes the frame's own fallback 0x0000FF rather than the base
            // 0x123456.
            Assert.Equal(new[] { 0xFF0000, 0x0000FF, 0x00FF00 }, LightRenderer.Render(PeripheralLightMaps.For(path), 0x123456, frame));

            PeripheralLightMaps.Remove(path);
            Assert.Null(PeripheralLightMaps.For(path));
            // Remove raises Changed too, bringing the count to 2.
            Assert.Equal(2, raised);
        }
        finally { PeripheralLightMaps.Changed -= count; PeripheralLightMaps.ResetForTest(); }
    }

    [Fact]
    public void Render_ALayerUnderneath_FillsWhatTheTopLeavesOut()
    {
        var map = new LightMap(new[]
        {
            new LightInfo(7, LightKind.Key, 0x04, LightKeySource.Device),
            new LightInfo(8, LightKind.Zone) { Zone = 2 },
        }, "test");
        // The third dictionary is keyed by light id: here it gives light 8 its colour, and the key
        // dictionary gives usage 0x04 (light 7) 0x111111.
        var under = new KeyFrame(new Dictionary<ushort, int> { [0x04] = 0x111111 }, null, new Dictionary<int, int> { [8] = 0x222222 }, null);
        // The top layer names only light 7, so light 7 takes 0x333333 over the lower layer's key
        // colour, and light 8 falls through to the lower layer.
        var top = new KeyFrame(null, null, new Dictionary<int, int> { [7] = 0x333333 }, null, under);

        Assert.Equal(new[] { 0x333333, 0x222222 }, LightRenderer.Render(map, 0x444444, top));
        // With no frame, every light shows the base colour.
        Assert.Equal(new[] { 0x444444, 0x444444 }, LightRenderer.Render(map, 0x444444, null));
    }

    [Fact]
    public void LedSdkKeyboardSeat_ShowsThePartTheRowsHidppKeyboardLights()
    {
        PeripheralLightMaps.ResetForTest();
        PeripheralOutputs.ResetForTest();
        var seat = new OutputPath(OutputFamily.LedSdkType, "keyboard");
        PeripheralLightMaps.Publish(seat, LogiLedKeys.MapOf("keyboard")!);
        // One RGB keyboard unit with a per-key feature, which the row below names by its key "kb".
        PeripheralOutputs.SetHidpp(new HidppSnapshot(new[]
        {
            new HidppUnit { Key = "kb", HasRgb = true, IsKeyboardKind = true, PerKeyFeatureId = 0x8081 },
        }, Array.Empty<Guid>()));
        var row = new DeviceLinks { Device = Guid.NewGuid(), Lighting = new[] { seat }, HidppUnits = new[] { "kb" } };
        try
        {
            var map = PeripheralLightMaps.ForRow(row, out var found);

            Assert.Equal(seat, found);
            Assert.NotNull(map);
            // ForRow returns a cut-down map that holds only key lights, fewer than the full seat
            // map.
            Assert.All(map!.Lights, l => Assert.True(LogiLedKeys.IsKey(l)));
            Assert.True(map.Lights.Count < LogiLedKeys.MapOf("keyboard")!.Lights.Count);
        }
        finally { PeripheralLightMaps.ResetForTest(); PeripheralOutputs.ResetForTest(); }
    }

    /// <summary>
    /// Two indicators and one key light, with the product id that the learned-map tests use.
    /// </summary>
    private static LightMap Keyboard() => new(new[]
    {
        new LightInfo(10, LightKind.Indicator),
        new LightInfo(11, LightKind.Indicator),
        new LightInfo(12, LightKind.Key, 0x04, LightKeySource.Device),
    }, "test") { Product = "test:1234" };

    [Fact]
    public void KeyLighting_ReadsBackWhatItWrites_AndAHeldMaskDrawsOverTheBase()
    {
        // Layers are separated by |, each named before >; entries are bg for the background, k
        // plus a hex usage, g plus a group, l plus a light id, with RRGGBB colours.
        var text = "Base>bg=off,k04=FF0000,glogo=00FF00|Shift>k16=0000FF,l7=123456";
        var settings = KeyLightingSettings.Parse(text);

        Assert.Equal(text, settings.Format());
        var map = new LightMap(new[]
        {
            new LightInfo(0, LightKind.Key, 0x04, LightKeySource.Device),
            new LightInfo(1, LightKind.Key, 0x16, LightKeySource.Device),
            new LightInfo(2, LightKind.Logo),
            new LightInfo(7, LightKind.Other),
        }, "test");
        // In the base layer bg=off turns unnamed lights black instead of the 0xFFFFFF base, so the
        // S key and light 7 read 0.
        Assert.Equal(new[] { 0xFF0000, 0x000000, 0x00FF00, 0x000000 }, LightRenderer.Render(map, 0xFFFFFF, settings.FrameFor(null)));
        // A mask with no background of its own shows the base layer where it says nothing.
        Assert.Equal(new[] { 0xFF0000, 0x0000FF, 0x00FF00, 0x123456 }, LightRenderer.Render(map, 0xFFFFFF, settings.FrameFor("Shift")));
    }

    [Fact]
    public void KeyLighting_SkipsEntriesItCannotRead()
    {
        // Dropped: usage 00, non-hex kZZ, a negative light id, the three-digit colour and bg=pink,
        // plus the whole layer whose name holds "="; k06 survives and its colour is written back
        // in upper case.
        var settings = KeyLightingSettings.Parse("Base>k00=FF0000,kZZ=FF0000,l-1=FF0000,k05=FFF,bg=pink,k06=00ff00|Bad=mask>k04=FF0000");

        Assert.Equal("Base>k06=00FF00", settings.Format());
    }

    [Fact]
    public void Learned_Names_AreAppliedToIndicators_AndSurviveASaveAndLoad()
    {
        LearnedKeyMaps.ResetForTest();
        LearnedKeyMaps.Set("test:1234", 10, 0x39); // Caps Lock
        LearnedKeyMaps.Set("test:1234", 12, 0x05); // a key light is not an indicator: never renamed

        // Saves to the registry form, clears everything, then loads, so what Apply sees below must
        // have survived the round trip.
        var saved = LearnedKeyMaps.SaveRegistry();
        LearnedKeyMaps.ResetForTest();
        Assert.Empty(LearnedKeyMaps.For("test:1234"));
        LearnedKeyMaps.LoadRegistry(saved);

        // Indicator 10 takes the learned 0x39 marked Learned, indicator 11 stays unnamed, and key
        // light 12 keeps its device usage 0x04.
        var map = LearnedKeyMaps.Apply(Keyboard());
        Assert.Equal((ushort)0x39, map.Lights[0].Usage);
        Assert.Equal(LightKeySource.Learned, map.Lights[0].KeySource);
        Assert.Equal((ushort)0, map.Lights[1].Usage);
        Assert.Equal(LightKeySource.None, map.Lights[1].KeySource);
        Assert.Equal((ushort)0x04, map.Lights[2].Usage);
        Assert.Equal("test:1234", map.Product);
    }

    [Fact]
    public void Set_MovingAUsage_LeavesItOnOneAddressOnly()
    {
        LearnedKeyMaps.ResetForTest();
        LearnedKeyMaps.Set("p", 1, 0x53);
        // With moveFromOthers the usage is removed from address 1 as it is set on address 2.
        LearnedKeyMaps.Set("p", 2, 0x53, moveFromOthers: true);

        Assert.Equal(new Dictionary<int, ushort> { [2] = 0x53 }, LearnedKeyMaps.For("p"));
    }

    [Fact]
    public void Parse_SkipsBadTokens_AndTheLastRepeatWins()
    {
        // Addresses are decimal and usages hex: -1, x, a zero usage and 0x10000 (past 16 bits) are
        // skipped, the spaces are tolerated, and the second 58 replaces the first.
        var parsed = LearnedKeyMaps.Parse("58=39, -1=10, x=2, 7=0, 8=10000, 58=47,9=1F");

        Assert.Equal(new Dictionary<int, ushort> { [58] = 0x47, [9] = 0x1F }, parsed);
        // Format writes the entries in ascending address order.
        Assert.Equal("9=1F,58=47", LearnedKeyMaps.Format(parsed));
    }

    [Fact]
    public void Apply_WithNothingLearned_ReturnsTheSameMap()
    {
        LearnedKeyMaps.ResetForTest();
        var map = Keyboard();

        // With nothing learned, Apply returns the very instance it was given.
        Assert.Same(map, LearnedKeyMaps.Apply(map));
    }
}
