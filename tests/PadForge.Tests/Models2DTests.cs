/*
 * Checks the 2D controller pictures in three ways. The colourway table for each of DS4, DualSense
 * and Xbox 360 must start on that layout's own base image and replace only images its overlays
 * draw. Every hit outline across the layouts must use coordinates that are fractions of its box.
 * ControllerLayout2D.For must choose a picture from a slot's type and profile, and Show must turn
 * a gamepad pose into a value and a canvas offset for each overlay.
 */
using PadForge.Engine;
using PadForge.Models2D;
using PadForge.Services;

namespace PadForge.Tests;

public class Models2DTests
{
    /// <summary>
    /// Each key passed to Controller2DColorways.For comes with the base path and overlays of the
    /// layout its colourways must agree with.
    /// </summary>
    public static TheoryData<string, string, OverlayElement[]> Layouts => new()
    {
        { "DS4", DS4Layout.BasePath, DS4Layout.Overlays },
        { "DualSense", DualSenseLayout.BasePath, DualSenseLayout.Overlays },
        { "XBOX360", Xbox360Layout.BasePath, Xbox360Layout.Overlays },
    };

    [Theory]
    [MemberData(nameof(Layouts))]
    public void ColorwaysStartOnTheStockBaseAndSwapOnlyOverlaysTheLayoutDraws(string key, string basePath, OverlayElement[] overlays)
    {
        var (_, colorways) = Controller2DColorways.For(key);

        // Only file names are compared, since BasePath includes the folder and BaseFile does not.
        Assert.Equal(Path.GetFileName(basePath), colorways[0].BaseFile);
        // Substitution keys name stock images; a key that no overlay draws would swap nothing on
        // screen.
        var drawn = overlays.Select(o => o.ImageFile).ToHashSet();
        foreach (var colorway in colorways)
            foreach (var stock in colorway.Substitutions.Keys)
                Assert.Contains(stock, drawn);
    }

    [Fact]
    public void OutlinesAreFractionsOfTheirOwnBox()
    {
        OverlayElement[][] all =
        [
            DS4Layout.Overlays, DualSenseLayout.Overlays, DualShock3Layout.Overlays, Xbox360Layout.Overlays,
            SwitchProLayout.Overlays, Switch2ProLayout.Overlays, SteamDeckLayout.Overlays,
            SteamControllerLayout.Overlays, SteamController2Layout.Overlays,
        ];
        // Only overlays that carry a HitPath have an outline to check.
        var outlines = all.SelectMany(l => l).Where(o => o.HitPath != null).ToList();

        Assert.NotEmpty(outlines);
        foreach (var o in outlines)
            foreach (var pair in o.HitPath!.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            {
                // HitPath holds space-separated "x,y" pairs, parsed with the invariant culture so
                // that '.' is the decimal point whatever the machine's culture.
                var xy = pair.Split(',').Select(v => double.Parse(v, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
                Assert.Equal(2, xy.Length);
                // Each coordinate must lie between 0 and 1 inclusive, a fraction of the overlay's
                // own box.
                Assert.All(xy, v => Assert.InRange(v, 0.0, 1.0));
            }
    }

    [Fact]
    public void A_slot_gets_its_profiles_or_its_types_picture_and_the_picture_shows_the_slots_output()
    {
        // A profile id picks its own picture; with a null profile a type falls back to a default,
        // the DS4 folder for PlayStation, and a keyboard-mouse slot gets no picture.
        Assert.Equal(DualShock3Layout.BasePath, ControllerLayout2D.For(VirtualControllerType.PlayStation, "dualshock-3")!.BasePath);
        Assert.Equal(SwitchProLayout.BasePath, ControllerLayout2D.For(VirtualControllerType.Extended, "switch-pro")!.BasePath);
        Assert.Equal(Xbox360Layout.BasePath, ControllerLayout2D.For(VirtualControllerType.Xbox, "xbox-360-wired")!.BasePath);
        Assert.Equal("2DModels/DS4/", ControllerLayout2D.For(VirtualControllerType.PlayStation, null)!.Folder);
        Assert.Null(ControllerLayout2D.For(VirtualControllerType.KeyboardMouse, null));

        var layout = ControllerLayout2D.For(VirtualControllerType.PlayStation, null)!;
        // The asserts below show which overlays this pose lights: ButtonA, the left trigger at
        // full travel, and the left stick with both axes at their maximum of 32767.
        var pose = DisplayPose.FromGamepad(new Gamepad { Buttons = 0x1000 | 0x0040, LeftTrigger = 65535, ThumbLX = 32767, ThumbLY = 32767 });
        OverlayElement Of(string target, OverlayElementType type) => layout.Overlays.Single(o => o.TargetName == target && o.ElementType == type);

        // The first value of each Show triple is the overlay's show amount, and the other two are
        // its x and y offsets on the canvas.
        Assert.Equal((1.0, 0.0, 0.0), layout.Show(Of("ButtonA", OverlayElementType.Button), pose));
        Assert.Equal((0.0, 0.0, 0.0), layout.Show(Of("ButtonB", OverlayElementType.Button), pose));
        Assert.Equal((1.0, 0.0, 0.0), layout.Show(Of("LeftTrigger", OverlayElementType.Trigger), pose));
        Assert.Equal((0.0, 0.0, 0.0), layout.Show(Of("RightTrigger", OverlayElementType.Trigger), pose));
        // A stick pushed right and up moves its ring and click layer right and up the canvas.
        Assert.Equal((1.0, 25.0, -25.0), layout.Show(Of("LeftThumbRing", OverlayElementType.StickRing), pose));
        Assert.Equal((1.0, 25.0, -25.0), layout.Show(Of("LeftThumbButton", OverlayElementType.StickClick), pose));
        // The right ring reads 1 with no offset even though its stick sits centred.
        Assert.Equal((1.0, 0.0, 0.0), layout.Show(Of("RightThumbRing", OverlayElementType.StickRing), pose));
    }
}
