using System.Text.Json;
using HIDMaestro;
using HIDMaestro.Internal;

namespace HIDMaestro.Tests;

public class ProfileDefectsTests
{
    [Fact]
    public void ADefectIsPlacedAtItsPathInTheFilesOwnSpelling()
    {
        const string text = """
            { "ID": "pad", "descriptor": "05 01 09 05 A1 01 09 30 75 08 95 01 81 02 C0",
              // a comment the placing skips
              "ExtendedReport": { "reportId": "0x01", "SIZE": "big" } }
            """;
        var parsed = ProfileDatabase.Parse("pad.json", text);

        Assert.Null(parsed.Profile);
        Assert.Equal("pad", parsed.Issue!.ProfileId);
        Assert.Equal("$.ExtendedReport.SIZE", parsed.Issue.Path);
        Assert.DoesNotContain("Path:", parsed.Issue.Detail);
    }

    [Fact]
    public void EachKindOfFaultFindsItsPath()
    {
        Assert.Equal(("$.ports[2].name", "no name"),
            ProfileDefects.Locate(new ProfileDefectException("$.ports[2].name", "no name")));
        Assert.Equal(("$.layout.faceButtons[1].index", "button 0 is already bound."),
            ProfileDefects.Locate(new HMLayoutValidationException("layout/faceButtons[1].index: button 0 is already bound.")));
        Assert.Equal(("$.extendedReport.ports", "extendedReport.ports is null."),
            ProfileDefects.Locate(new InvalidOperationException("Profile 'pad': extendedReport.ports is null.")));
        Assert.Equal(("$", "0x42 is odd"),
            ProfileDefects.Locate(new InvalidOperationException("Profile 'pad': 0x42 is odd")));

        // A serializer path with an odd name is carried over in this process's form.
        var json = Assert.Throws<JsonException>(() =>
            JsonSerializer.Deserialize("""{ "valueSources": { "a.b": { "kind": 3 } } }""", HMJsonContext.Default.DeviceModelFile));
        Assert.Equal("$.valueSources['a.b'].kind", ProfileDefects.Locate(json).Path);

        // Anything that is not a profile defect is reported at the root, named by its type.
        Assert.Equal(("$", "a load check failed with IOException: disk"), ProfileDefects.LocateAny(new IOException("disk")));
        Assert.True(ProfileDefects.IsDefect(new FormatException()));
        Assert.False(ProfileDefects.IsDefect(new IOException()));
    }

    [Fact]
    public void PathsRoundTripThroughTheirSteps()
    {
        Assert.Equal("$.a['b.c'][3]['it\\'s']", ProfileDefects.Write(ProfileDefects.Steps("$.a['b.c'][3]['it\\'s']", stj: false)!));
        Assert.Equal("it's", ProfileDefects.Steps("$['it\\'s']", stj: false)![0].Text);
        Assert.Null(ProfileDefects.Steps("$.a[x]", stj: false));
        Assert.Null(ProfileDefects.Steps("a.b", stj: false));
        Assert.Equal("$.a['b c']", FormException.Member("$.a", "b c"));

        // Respelling walks arrays and stops at a member the text does not have.
        const string text = """{ "Outer": [ { "Inner": 1 } ] }""";
        Assert.Equal("$.Outer[0].Inner", ProfileDefects.Spell(text, "$.outer[0].inner"));
        Assert.Equal("$.Outer[5].inner", ProfileDefects.Spell(text, "$.outer[5].inner"));
        Assert.Equal("$.outer", ProfileDefects.Spell("not json", "$.outer"));
    }

    [Fact]
    public void AProfileExceptionNamesTheProfileItsFileAndPlace()
    {
        var p = ProfileDatabase.Parse("pad.json", ProfileDatabaseTests.Pad("pad")).Profile!;
        HMProfileException e = ProfileDefects.ToProfileException(p, new ProfileDefectException("$.xinput.via", "no route"));
        Assert.Equal(("pad", "pad.json", "$.xinput.via", "no route"), (e.ProfileId, e.File, e.JsonPath, e.Reason));
        Assert.Same(e, ProfileDefects.ToProfileException(p, e));
    }
}
