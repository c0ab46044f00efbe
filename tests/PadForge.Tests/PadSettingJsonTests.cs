/*
 * Tests PadSetting's clipboard JSON, pending MIDI rows, deep cloning, descriptor clearing and
 * legacy prefix stripping, mostly by driving a setting through one method and asserting the fields
 * that come back. CopiedSlot builds one setting that touches plain descriptors, slot-wide data,
 * nested rows, per-layer gesture settings and raw and keyboard/mouse rows. The round-trip and
 * clone tests share it, so each of those kinds is covered there. The remaining tests start from a
 * fresh PadSetting and check one rule each: empty, null or foreign input, or which text a prefix
 * is stripped from.
 */
using PadForge.Engine;
using PadForge.Engine.Common.Mapping;
using PadForge.Engine.Data;
using PadForge.Services;

namespace PadForge.Tests;

public sealed class PadSettingJsonTests
{
    /// <summary>
    /// Fills one field of each kind the JSON and clone code must carry: descriptors, a dead zone,
    /// gyro engage data, slot-wide profile, menus and macros, a multi-source row with an inverted
    /// source, and a gesture layer.
    /// </summary>
    private static PadSetting CopiedSlot()
    {
        var ps = new PadSetting
        {
            ButtonA = "Button 1",
            RightThumbAxisYNeg = "IHAxis 3",
            LeftDeadZoneX = "15",
            FalconKick = "140",
            GyroAimEngageButton = "Button 6",
            GyroAimEngageDeviceGuid = "aaaaaaaa-0000-0000-0000-000000000001",
            SlotProfileId = "dualshock-4-v2",
            SlotMenusJson = "[{\"MenuId\":1}]",
            SlotMacrosJson = SettingsService.SerializeMacrosToClipboard(new[] { new MacroData { Name = "m" } }),
            SlotMultiSourceRows = new[]
            {
                new MappingRow { Target = "ButtonB", Sources = { new MappingSource { Descriptor = "Button 2", Invert = true } } },
            },
            MouseGestureSettings = new[]
            {
                new MouseGestureLayerSettings { LayerMask = "Shift1", Settings = { Enabled = true, CustomEngageButton = "Button 4" } },
            },
        };
        // Raw and keyboard/mouse rows go in through their setters rather than the initializer, so
        // the test reads them back through RawMappingEntries and KbmMappingEntries.
        ps.SetRawMapping("Raw 1", "Button 8");
        ps.SetKbmMapping("Key A", "Button 9");
        return ps;
    }

    [Fact]
    public void CopyThenPaste_GivesTheSlotsSettingBackWithItsSourceType()
    {
        var copied = CopiedSlot();

        // Copied as a HidMaestro_DS4 slot with isDsBundle set; the paste must report PlayStation
        // as the source type and wantSlotWide as true.
        var json = copied.ToJson(VirtualControllerType.HidMaestro_DS4, isDsBundle: true);
        var pasted = PadSetting.FromJson(json, out var sourceType, out var wantSlotWide);

        Assert.NotNull(pasted);
        Assert.Equal(VirtualControllerType.PlayStation, sourceType);
        Assert.True(wantSlotWide);
        // A tuple compares four pasted fields in one assertion.
        Assert.Equal(("Button 1", "IHAxis 3", "15", "140"),
            (pasted!.ButtonA, pasted.RightThumbAxisYNeg, pasted.LeftDeadZoneX, pasted.FalconKick));
        Assert.Equal(("Button 6", copied.GyroAimEngageDeviceGuid), (pasted.GyroAimEngageButton, pasted.GyroAimEngageDeviceGuid));
        Assert.Equal("dualshock-4-v2", pasted.SlotProfileId);
        Assert.Equal(copied.SlotMenusJson, pasted.SlotMenusJson);
        // Macros travel as macro-clipboard text, so they are checked by parsing SlotMacrosJson
        // back with TryParseMacroClipboard.
        Assert.Equal("m", Assert.Single(SettingsService.TryParseMacroClipboard(pasted.SlotMacrosJson)!.Macros).Name);
        var row = Assert.Single(pasted.SlotMultiSourceRows!);
        Assert.True(Assert.Single(row.Sources).Invert);
        Assert.Equal("Button 4", Assert.Single(pasted.MouseGestureSettings!).Settings.CustomEngageButton);
        Assert.Equal("Button 8", Assert.Single(pasted.RawMappingEntries).Value);
        Assert.Equal("Button 9", Assert.Single(pasted.KbmMappingEntries).Value);

        // Only the original is updated here, so the pasted setting must already carry the same
        // checksum straight out of FromJson.
        copied.UpdateChecksum();
        Assert.Equal(copied.PadSettingChecksum, pasted.PadSettingChecksum);
    }

    /// <summary>
    /// Empty text, non-JSON, the macro clipboard format, an object with only an OutputType, and a
    /// JSON array must all be refused with null.
    /// </summary>
    [Theory]
    [InlineData("")]
    [InlineData("plain text")]
    [InlineData("{\"Format\":\"PadForge.Macros\",\"Macros\":[]}")]
    [InlineData("{\"OutputType\":\"Xbox\"}")]
    [InlineData("[1,2,3]")]
    public void Paste_OfSomethingElse_GivesNull(string clipboard)
    {
        Assert.Null(PadSetting.FromJson(clipboard, out _, out _));
    }

    [Fact]
    public void PendingRows_CountOnlyOnceFlushed_AndAnEmptyValueRemovesARow()
    {
        var ps = new PadSetting();
        // SetMidiMapping rows are pending: they show in MidiMappingEntries at once, but
        // MidiMappingsJson stays null until FlushMidiMappings.
        ps.SetMidiMapping("Note 60", "Button 1");
        ps.SetMidiMapping("Note 61", "Button 2");
        ps.UpdateChecksum();
        var before = ps.PadSettingChecksum;
        Assert.Equal(2, ps.MidiMappingEntries.Length);
        Assert.Null(ps.MidiMappingsJson);

        ps.FlushMidiMappings();
        ps.UpdateChecksum();
        // The checksum changes only after the flush, so pending rows do not count toward it.
        Assert.NotEqual(before, ps.PadSettingChecksum);

        // A null value and an empty value both remove a row, and once the last row is gone the
        // JSON goes back to null.
        ps.SetMidiMapping("Note 60", null);
        ps.FlushMidiMappings();
        Assert.Equal("Note 61", Assert.Single(ps.MidiMappingEntries).Key);
        ps.SetMidiMapping("Note 61", "");
        ps.FlushMidiMappings();
        Assert.Null(ps.MidiMappingsJson);
        Assert.False(ps.HasAnyMapping);
    }

    [Fact]
    public void CloneDeep_SharesNothingWithTheOriginal()
    {
        var ps = CopiedSlot();
        // Each edit below reaches into a different nested part of the clone: a raw row, a source
        // inside a multi-source row, and a gesture layer's settings.
        var clone = ps.CloneDeep();

        clone.SetRawMapping("Raw 1", null);
        clone.SlotMultiSourceRows![0].Sources[0].Descriptor = "Button 3";
        clone.MouseGestureSettings![0].Settings.CustomEngageButton = "";

        Assert.Equal("Button 8", Assert.Single(ps.RawMappingEntries).Value);
        Assert.Equal("Button 2", ps.SlotMultiSourceRows![0].Sources[0].Descriptor);
        Assert.Equal("Button 4", ps.MouseGestureSettings![0].Settings.CustomEngageButton);
    }

    [Fact]
    public void ClearMappingDescriptors_ClearsEveryTargetThenWritesTheGivenOnes()
    {
        var ps = new PadSetting { ButtonA = "Button 1", DPadUp = "POV 0 Up", LeftTrigger = "Axis 2" };

        // The first map writes descriptors, the second lands in MappingDeadZonesJson and the third
        // in MappingBidirectionalJson.
        ps.ClearMappingDescriptors(
            new Dictionary<string, string> { ["ButtonB"] = "Button 5", ["LeftDeadZoneX"] = "99" },
            new Dictionary<string, string> { ["ButtonB"] = "0.2", ["ButtonA"] = "" },
            new Dictionary<string, string> { ["ButtonB"] = "1" });

        // Targets not in the map are cleared to empty strings. LeftDeadZoneX stays null even
        // though the map has "99" for it, and ButtonA's empty dead zone is left out of the JSON.
        Assert.Equal("", ps.ButtonA);
        Assert.Equal("", ps.DPadUp);
        Assert.Equal("Button 5", ps.ButtonB);
        Assert.Null(ps.LeftDeadZoneX);
        Assert.Equal("{\"ButtonB\":\"0.2\"}", ps.MappingDeadZonesJson);
        Assert.Equal("{\"ButtonB\":\"1\"}", ps.MappingBidirectionalJson);
        Assert.True(ps.HasAnyMapping);
    }

    /// <summary>
    /// "I" sets the negative flag and "H" the half flag. "Hat 1" and a lone "I" come back unchanged
    /// with both flags false.
    /// </summary>
    [Theory]
    [InlineData("IHAxis 1", "Axis 1", true, true)]
    [InlineData("IButton 3", "Button 3", true, false)]
    [InlineData("HGamepad LeftStickX", "Gamepad LeftStickX", false, true)]
    [InlineData("Hat 1", "Hat 1", false, false)]
    [InlineData("I", "I", false, false)]
    public void LegacyPrefix_IsStrippedOnlyBeforeAName(string descriptor, string bare, bool negative, bool half)
    {
        Assert.Equal(bare, SourceCoercion.StripLegacyPrefix(descriptor, out var n, out var h));
        Assert.Equal((negative, half), (n, h));
    }
}
