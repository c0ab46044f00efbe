using HIDMaestro;
using HIDMaestro.Internal;

namespace HIDMaestro.Tests;

public class ProfileDatabaseTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("hm-profiles-").FullName;

    public void Dispose() => Directory.Delete(_dir, recursive: true);

    // A two-axis, eight-button gamepad with no report ids: three input bytes.
    internal const string PadDescriptor =
        "05 01 09 05 A1 01 09 30 09 31 15 00 26 FF 00 75 08 95 02 81 02 " +
        "05 09 19 01 29 08 25 01 75 01 95 08 81 02 C0";

    internal static string Pad(string id, string extra = "") =>
        $$"""{ "id": "{{id}}", "name": "Pad {{id}}", "type": "gamepad", "vendorId": "0x1234", "productId": "0x5678", "descriptor": "{{PadDescriptor}}"{{extra}} }""";

    private void Write(string name, string text) => File.WriteAllText(Path.Combine(_dir, name), text);

    [Fact]
    public void EmbeddedCatalogCarriesThePadsAndKeyboardAndMouseTheAppAsksFor()
    {
        ProfileDatabase db = ProfileDatabase.LoadEmbedded();
        Assert.Empty(db.Issues);
        Assert.Equal(["dualshock-3", "dualshock-4-v2", "keyboard", "mouse", "switch-pro", "xbox-360-wired", "xbox-one-s-bt"],
            db.All.Select(p => p.Id));

        // Each descriptor parses to the device's own input report.
        HidReportMap ds4 = HMProfile.FromCatalog("dualshock-4-v2")!.Inner.GetOrBuildReportMap();
        Assert.Equal(64, ds4.Find(HidReportKind.Input, 0x01).FrameBytes);
        Assert.Equal(32, ds4.Find(HidReportKind.Output, 0x05).FrameBytes);
        Assert.Equal(14, HMProfile.FromCatalog("xbox-360-wired")!.Inner.GetOrBuildReportMap()
            .Find(HidReportKind.Input, 0).FrameBytes);
        Assert.Equal(49, HMProfile.FromCatalog("dualshock-3")!.Inner.GetOrBuildReportMap().Find(HidReportKind.Input, 0x01).FrameBytes);
        Assert.Equal(64, HMProfile.FromCatalog("switch-pro")!.Inner.GetOrBuildReportMap().Find(HidReportKind.Input, 0x30).FrameBytes);
        Assert.Equal(17, HMProfile.FromCatalog("xbox-one-s-bt")!.Inner.GetOrBuildReportMap().Find(HidReportKind.Input, 0x01).FrameBytes);

        // The keyboard and mouse profiles pack through their own descriptors.
        var keyboard = new KeyboardMousePacker(HMProfile.FromCatalog("keyboard")!.GetDescriptorBytes());
        Assert.Equal(new byte[] { 0x01, 0x02, 0x00, 0x04, 0x00, 0x00, 0x00, 0x00, 0x00 },
            keyboard.PackKeyboard(HMKeyModifiers.LeftShift, [HMKey.A], new KeyboardMouseBuffers()));
        Assert.Equal("mouse", HMProfile.FromCatalog("MOUSE")!.Type);
    }

    [Fact]
    public void FolderLoadKeepsGoodProfilesAndReportsEachBadFileWithItsReason()
    {
        Write("a.json", Pad("pad-a"));
        Write("b.json", Pad("pad-b", """, "colour": "red" """));
        Write("c.json", """{ "name": "no id here" }""");
        Write("d.json", Pad("PAD-A"));
        Write("e.json", "{ \"id\": \"broken\", ");
        Write("schema.json", "{}");

        ProfileDatabase db = ProfileDatabase.Load(_dir, ModelRegistry.Empty);

        Assert.Equal(["pad-a"], db.All.Select(p => p.Id));
        Assert.Collection(db.Issues,
            i =>
            {
                Assert.EndsWith("b.json", i.File);
                Assert.Equal(HMProfileLoadIssueKind.Refused, i.Kind);
                Assert.Equal("$.colour", i.Path);
                Assert.Contains("colour", i.Detail);
            },
            i => Assert.Equal((HMProfileLoadIssueKind.NotAProfile, "$.id"), (i.Kind, i.Path)),
            i =>
            {
                Assert.Equal((HMProfileLoadIssueKind.Refused, "$.id", "PAD-A"), (i.Kind, i.Path, i.ProfileId));
                Assert.Contains("already loaded", i.Detail);
            },
            // Text that does not parse names no id, and the parser's own words say why.
            i => Assert.Equal((HMProfileLoadIssueKind.Refused, null, "$", "Expected start of a property name or value, but instead reached end of data."),
                (i.Kind, i.ProfileId, i.Path, i.Detail)));
    }

    [Fact]
    public void LoadChecksRefuseProfilesTheDeviceCouldNotPresent()
    {
        var db = ProfileDatabase.LoadTexts(
        [
            ("nodesc.json", """{ "id": "nodesc" }"""),
            ("badhex.json", """{ "id": "badhex", "descriptor": "05 0" }"""),
            ("dupbutton.json", Pad("dupbutton", """, "layout": { "kind": "gamepad", "faceButtons": [ { "index": 0 }, { "index": 0 } ] }""")),
            ("driverpid.json", Pad("driverpid", """, "driverPid": "xyz" """)),
        ], ModelRegistry.Empty);

        Assert.Empty(db.All);
        Assert.Equal(
            [("nodesc", "$.descriptor"), ("badhex", "$.descriptor"),
             ("dupbutton", "$.layout.faceButtons[1].index"), ("driverpid", "$.driverPid")],
            db.Issues.Select(i => (i.ProfileId, i.Path)));
        Assert.All(db.Issues, i => Assert.Equal(HMProfileLoadIssueKind.Refused, i.Kind));
    }

    [Fact]
    public void ModelGroupKeysAreReadThroughTheirStrictForm()
    {
        var db = ProfileDatabase.LoadTexts(
        [
            ("spelled.json", Pad("spelled", """, "StateBlock": { "size": 4 }""")),
            ("unknown.json", Pad("unknown", """, "stateBlock": { "size": 4, "bytes": 2 }""")),
            ("fine.json", Pad("fine", """, "stateBlock": { "size": 4 }""")),
        ], ModelRegistry.Empty);

        Assert.Equal(4, Assert.Single(db.All).StateBlock!.Size);
        Assert.Equal(
            [("spelled", "$.StateBlock"), ("unknown", "$.stateBlock.bytes")],
            db.Issues.Select(i => (i.ProfileId, i.Path)));
    }
}
