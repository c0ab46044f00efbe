using PadForge.Models2D;

namespace PadForge.Tests;

public class Models2DTests
{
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

        Assert.Equal(Path.GetFileName(basePath), colorways[0].BaseFile);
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
        var outlines = all.SelectMany(l => l).Where(o => o.HitPath != null).ToList();

        Assert.NotEmpty(outlines);
        foreach (var o in outlines)
            foreach (var pair in o.HitPath!.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            {
                var xy = pair.Split(',').Select(v => double.Parse(v, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
                Assert.Equal(2, xy.Length);
                Assert.All(xy, v => Assert.InRange(v, 0.0, 1.0));
            }
    }
}
