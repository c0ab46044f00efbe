using System.Text.Json;
using PadForge.Common.ConfigImport;
using PadForge.Common.Input;
using PadForge.Engine;
using PadForge.Engine.Data;
using PadForge.Resources.Strings;
using PadForge.Services;

namespace PadForge.Tests;

/// <summary>A reWASD profile file, made for these tests, imported as a profile.</summary>
[Collection(SettingsCollectionDefinition.Name)]
public sealed class RewasdImportTests : IDisposable
{
    public RewasdImportTests() => SettingsManager.Clear();
    public void Dispose() => SettingsManager.Clear();

    // A: the button A (gamepad input 1) presses B on the virtual pad, held as long as A is.
    // B: the left stick's x axis drives the right stick's x axis.
    // C: a double press of X (input 3) runs a macro: A down, a 100 ms pause, B down; both are let go
    //    when X is released.
    // D: holding LB (input 5) engages the shift "Aim", in which Y (input 4) presses X.
    // Plus a step that names a pad button the virtual pad lacks (skipped) and a remote virtual pad
    // (partial).
    internal const string Profile = """
        {
          "schemaVersion": "3.1",
          "config": { "appName": "Race", "processNames": ["race.exe"] },
          "devices": { "virtual": { "gamepads": [ { "id": 1, "type": "360", "external": true } ] } },
          "masks": [
            { "id": 1, "set": [ { "deviceId": 1, "buttonId": 1 } ] },
            { "id": 2, "set": [ { "deviceId": 1, "buttonId": 3 } ] },
            { "id": 3, "set": [ { "deviceId": 1, "buttonId": 4 } ] }
          ],
          "shifts": [ { "id": 1, "type": "default", "description": "Aim", "set": [ { "deviceId": 1, "buttonId": 5 } ] } ],
          "mappings": [
            { "condition": { "shiftId": 0, "mask": { "id": 1 } }, "macros": [ { "gamepad": { "buttonId": 2 } } ] },
            { "condition": { "shiftId": 0, "hardware": { "deviceId": 1, "stick": "left", "axis": "x" } },
              "hardware": { "stick": "right", "axis": "x" } },
            { "condition": { "shiftId": 0, "mask": { "id": 2, "activator": { "type": "double" } } },
              "macros": [ { "gamepad": { "buttonId": 1 } }, { "pause": { "value": 100 } }, { "gamepad": { "buttonId": 2 } },
                          { "gamepad": { "buttonId": 60, "description": "Paddle" } } ] },
            { "condition": { "shiftId": 1, "mask": { "id": 3 } }, "macros": [ { "gamepad": { "buttonId": 3 } } ] }
          ]
        }
        """;

    private static ForeignImportResult Import(string text, string path = "Race.rewasd") =>
        ForeignProfileImport.Translate(text, path);

    [Fact]
    public void Import_ButtonStickMacroAndShift_BecomeRowsMacrosAndAnActivator()
    {
        var result = Import(Profile);

        var profile = result.Profile!;
        Assert.True(result.HasSlots);
        Assert.Equal("Race", profile.Name);
        Assert.Equal("race.exe", profile.ExecutableNames);
        Assert.True(profile.SlotCreated![0]);
        Assert.Equal((int)VirtualControllerType.Xbox360, profile.SlotControllerTypes![0]);
        Assert.False(profile.SlotCreated[1]);

        var set = profile.SlotMappingSets![0];
        var buttonB = Assert.Single(set.Rows, r => r.Target == "ButtonB" && r.LayerMask == "Base");
        Assert.Equal("Gamepad ButtonA", Assert.Single(buttonB.Sources).Descriptor);
        var stick = Assert.Single(set.Rows, r => r.Target == "RightThumbAxisX" && r.LayerMask == "Base");
        Assert.Equal("Gamepad LeftStickX", Assert.Single(stick.Sources).Descriptor);
        var shifted = Assert.Single(set.Rows, r => r.LayerMask == "Shift1");
        Assert.Equal("ButtonX", shifted.Target);
        Assert.Equal("Gamepad ButtonY", Assert.Single(shifted.Sources).Descriptor);

        var activator = Assert.Single(set.ShiftActivators);
        Assert.Equal(("Hold", "Shift1", "Gamepad LeftShoulder", "Aim"),
            (activator.Mode, activator.LayerMask, activator.Descriptor, activator.LayerName));

        // The double press presses A and B and holds them; its paired release lets both go.
        Assert.Equal(2, profile.Macros!.Length);
        var press = Assert.Single(profile.Macros, m => m.TriggerMode == MacroTriggerMode.DoublePress);
        var release = Assert.Single(profile.Macros, m => m.TriggerMode == MacroTriggerMode.OnRelease);
        Assert.Equal(press.PairId, release.PairId);
        Assert.NotEqual(0, press.PairId);
        Assert.Equal(
            [(MacroActionType.ToggleVcButton, Gamepad.A), (MacroActionType.Delay, (ushort)0), (MacroActionType.ToggleVcButton, Gamepad.B)],
            press.Actions.Select(a => (a.Type, a.ButtonFlags)));
        Assert.All(release.Actions, a => Assert.Equal(MacroLatchDirection.Off, a.LatchDirection));
        Assert.Equal([Gamepad.B, Gamepad.A], release.Actions.Select(a => a.ButtonFlags));

        var report = result.Report;
        Assert.Equal((3, 0, 2, 1), (report.XboxRowCount, report.KbmRowCount, report.MacroCount, report.ShiftActivatorCount));
        Assert.Equal(3, report.SchemaVersion);
        // Clean: the button, the stick, the macro, the shift's activator and the shifted button.
        Assert.Equal((5, 1, 1), (report.CleanCount, report.PartialCount, report.SkippedCount));
        Assert.Equal("Import_Tr_RemoteTarget", Assert.Single(report.Entries, e => e.Status == TranslationStatus.Partial).ReasonKey);
        var skipped = Assert.Single(report.Entries, e => e.Status == TranslationStatus.Skipped);
        Assert.Equal("Import_Tr_NoSuchPadButton", skipped.ReasonKey);
        // The reason names the button, formatted with its arguments as the import dialog shows it.
        Assert.Equal("No such pad button: Paddle.", string.Format(Strings.Get(skipped.ReasonKey), skipped.ReasonArgs.Cast<object>().ToArray()));
    }

    [Fact]
    public void Import_KeypadEnter_PressesEnter()
    {
        // The pad's A types the keypad Enter (DirectInput scan code 0x9C).
        var result = Import("""
            {
              "schemaVersion": "3.1",
              "masks": [ { "id": 1, "set": [ { "deviceId": 1, "buttonId": 1 } ] } ],
              "mappings": [ { "condition": { "shiftId": 0, "mask": { "id": 1 } }, "macros": [ { "keyboard": { "buttonId": 156 } } ] } ]
            }
            """);

        var row = Assert.Single(result.Profile!.SlotMappingSets!.SelectMany(s => s.Rows));
        Assert.Equal(("KbmKey13", "Gamepad ButtonA"), (row.Target, Assert.Single(row.Sources).Descriptor));
    }

    [Theory]
    [InlineData("""{ "schemaVersion": 4, "mappings": [] }""", "Import_Tr_RewasdOtherVersion")]
    [InlineData("""{ "mappings": [] }""", "Import_Tr_RewasdOtherVersion")]
    [InlineData("""{ "schemaVersion": 3, "mappings": [ """, "Import_Tr_FileUnreadable")]
    public void Import_OtherVersionOrBrokenJson_IsRefusedWithItsReason(string text, string reason)
    {
        var result = Import(text);

        Assert.Null(result.Profile);
        Assert.False(result.HasSlots);
        var entry = Assert.Single(result.Report.Entries);
        Assert.Equal((TranslationStatus.Skipped, reason), (entry.Status, entry.ReasonKey));
    }
}
