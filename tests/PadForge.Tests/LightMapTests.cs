using PadForge.Common.Input.Peripherals;

namespace PadForge.Tests;

/// <summary>Learned key maps: what the user taught lays over a device's indicator lights, and it saves and loads.</summary>
public sealed class LightMapTests
{
    private static LightMap Keyboard() => new(new[]
    {
        new LightInfo(10, LightKind.Indicator),
        new LightInfo(11, LightKind.Indicator),
        new LightInfo(12, LightKind.Key, 0x04, LightKeySource.Device),
    }, "test") { Product = "test:1234" };

    [Fact]
    public void Learned_Names_AreAppliedToIndicators_AndSurviveASaveAndLoad()
    {
        LearnedKeyMaps.ResetForTest();
        LearnedKeyMaps.Set("test:1234", 10, 0x39); // Caps Lock
        LearnedKeyMaps.Set("test:1234", 12, 0x05); // a key light is not an indicator: never renamed

        var saved = LearnedKeyMaps.SaveRegistry();
        LearnedKeyMaps.ResetForTest();
        Assert.Empty(LearnedKeyMaps.For("test:1234"));
        LearnedKeyMaps.LoadRegistry(saved);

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
        LearnedKeyMaps.Set("p", 2, 0x53, moveFromOthers: true);

        Assert.Equal(new Dictionary<int, ushort> { [2] = 0x53 }, LearnedKeyMaps.For("p"));
    }

    [Fact]
    public void Parse_SkipsBadTokens_AndTheLastRepeatWins()
    {
        var parsed = LearnedKeyMaps.Parse("58=39, -1=10, x=2, 7=0, 8=10000, 58=47,9=1F");

        Assert.Equal(new Dictionary<int, ushort> { [58] = 0x47, [9] = 0x1F }, parsed);
        Assert.Equal("9=1F,58=47", LearnedKeyMaps.Format(parsed));
    }

    [Fact]
    public void Apply_WithNothingLearned_ReturnsTheSameMap()
    {
        LearnedKeyMaps.ResetForTest();
        var map = Keyboard();

        Assert.Same(map, LearnedKeyMaps.Apply(map));
    }
}
