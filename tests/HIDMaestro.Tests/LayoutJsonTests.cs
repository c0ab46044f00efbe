/*
 * Round-trips layouts through HMJsonContext, where the "kind" property chooses which HMLayout
 * record is read and is written back on output. It then checks that profiles whose layout lacks a
 * known kind, or has a malformed axis, are refused with issues at the JSON path concerned.
 */
using System.Text.Json;
using HIDMaestro;
using HIDMaestro.Internal;

namespace HIDMaestro.Tests;

public class LayoutJsonTests
{
    [Fact]
    public void ALayoutReadsAsTheRecordItsKindNamesAndWritesBack()
    {
        var pad = Assert.IsType<HMGamepadLayout>(HMProfile.FromCatalog("xbox-360-wired")!.Layout);
        Assert.Equal(["A", "B", "X", "Y"], pad.FaceButtons.Select(b => b.Label));
        Assert.Equal((HMStickSide.Right, new HMAxis(3), new HMAxis(4)), (pad.Sticks[1].Side, pad.Sticks[1].XAxis, pad.Sticks[1].YAxis));
        Assert.Equal(HMRumbleKind.DualMotor, pad.Haptics!.Rumble);

        HMLayout wheel = JsonSerializer.Deserialize("""
            { "kind": "single_axis_accessory", "axis": 2, "role": "handbrake", "source": "test" }
            """, HMJsonContext.Default.HMLayout)!;
        // Record equality compares every field, so this confirms that "single_axis_accessory"
        // selects HMSingleAxisAccessoryLayout and that "handbrake" maps to HMAxisRole.Handbrake.
        Assert.Equal(new HMSingleAxisAccessoryLayout { Axis = new HMAxis(2), Role = HMAxisRole.Handbrake, Source = "test" }, wheel);

        string written = JsonSerializer.Serialize(wheel, HMJsonContext.Default.HMLayout);
        Assert.Contains("\"kind\":\"single_axis_accessory\"", written);
        Assert.Equal(wheel, JsonSerializer.Deserialize(written, HMJsonContext.Default.HMLayout));
    }

    [Fact]
    public void ALayoutWithoutAKnownKindOrWithABadAxisIsRefused()
    {
        var db = ProfileDatabase.LoadTexts(
        [
            ("nokind.json", ProfileDatabaseTests.Pad("nokind", """, "layout": { "sticks": [] }""")),
            ("badkind.json", ProfileDatabaseTests.Pad("badkind", """, "layout": { "kind": "steering_yoke" }""")),
            ("badaxis.json", ProfileDatabaseTests.Pad("badaxis", """, "layout": { "kind": "handbrake", "axis": "w" }""")),
        ], ModelRegistry.Empty);

        // All three profiles are refused. The last issue points at the axis value itself, while
        // the first two point at the layout object.
        Assert.Empty(db.All);
        Assert.Equal(["$.layout", "$.layout", "$.layout.axis"], db.Issues.Select(i => i.Path));
        Assert.Contains("needs a kind", db.Issues[0].Detail);
        Assert.Contains("steering_yoke", db.Issues[1].Detail);
        Assert.Contains("An axis is", db.Issues[2].Detail);
    }
}
