/*
 * Builds profile and model files in a fresh temporary folder, with the models in its "models"
 * subfolder, and loads them through ProfileDatabase to check how a device model is resolved. Each
 * resolved model records, per group, where its contents came from: "own", "none", "named:" plus a
 * model id, or "identity:" plus the defaults file and entry name. The tests cover a model named by
 * deviceModelFrom and a match in identity-defaults.json. They also cover models that fail or only
 * partly fit, a catalog profile used as a model, and the refusal of contradictory keys.
 */
using HIDMaestro;
using HIDMaestro.Internal;

namespace HIDMaestro.Tests;

public class ModelRegistryTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test and disposes it afterwards, so every test gets its
    /// own folder, which Dispose removes with all its contents.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("hm-models-").FullName;
    private readonly string _models;

    public ModelRegistryTests()
    {
        _models = Path.Combine(_dir, "models");
        Directory.CreateDirectory(_models);
    }

    public void Dispose() => Directory.Delete(_dir, recursive: true);

    // The pad with one 8-byte feature report, id 3.
    private const string FeatureDescriptor =
        "05 01 09 05 A1 01 85 01 09 30 09 31 15 00 26 FF 00 75 08 95 02 81 02 " +
        "85 03 06 00 FF 09 01 95 08 B1 02 C0";

    /// <summary>
    /// extra is pasted after the descriptor as raw JSON, so it must begin with a comma or be empty.
    /// </summary>
    private static string Profile(string id, string extra) =>
        $$"""{ "id": "{{id}}", "vendorId": "0x1234", "productId": "0x5678", "descriptor": "{{FeatureDescriptor}}"{{extra}} }""";

    private const string AnswerModel =
        """{ "id": "pad-answers", "featureStubs": { "match": "reportId", "reports": [ { "id": "0x03", "data": "0102030405060708" } ] } }""";

    private void Write(string dir, string name, string text) => File.WriteAllText(Path.Combine(dir, name), text);

    [Fact]
    public void NamedModelFillsTheGroupsTheProfileLeavesEmpty()
    {
        Write(_models, "pad-answers.json", AnswerModel);
        Write(_dir, "pad.json", Profile("pad", """, "deviceModelFrom": "pad-answers", "xinput": { "via": "xinputhid" }"""));

        // The catalog test below omits ModelRegistry.Empty so that it can resolve a catalog id.
        // Here pad-answers comes from the models subfolder, as the GroupFiles path shows.
        ProfileDatabase db = ProfileDatabase.Load(_dir, ModelRegistry.Empty);

        Assert.Empty(db.Issues);
        ResolvedModel r = Assert.Single(db.All).Resolved;
        Assert.Equal("named:pad-answers", r.Sources["answers"]);
        // The profile's own xinput keeps the presentation group, while the named model fills only
        // the answers group it supplies.
        Assert.Equal("own", r.Sources["presentation"]);
        Assert.Equal("none", r.Sources["protocol"]);
        Assert.Equal("0x03", Assert.Single(r.Model.FeatureStubs!.Reports).Id);
        Assert.Equal(Path.Combine(_models, "pad-answers.json"), r.GroupFiles[ModelGroup.Answers]);
    }

    [Fact]
    public void IdentityDefaultsGiveAMatchingProfileItsModelAndPassOthersBy()
    {
        Write(_models, "pad-answers.json", AnswerModel);
        Write(_models, "identity-defaults.json",
            """{ "entries": [ { "name": "pads", "match": { "vid": "0x1234", "pid": [ "0x5678" ], "keys": { "connection": "usb", "builtInCode": false, "versionNumber": "0x0100" } }, "model": "pad-answers" } ] }""");
        // Only usb matches the entry's keys: bt differs in connection, rev has 257 where the entry
        // wants 0x0100 (256), and none opts out with deviceModel none.
        Write(_dir, "usb.json", Profile("usb", """, "connection": "usb", "versionNumber": 256 """));
        Write(_dir, "bt.json", Profile("bt", """, "connection": "bluetooth", "versionNumber": 256 """));
        Write(_dir, "rev.json", Profile("rev", """, "connection": "usb", "versionNumber": 257 """));
        Write(_dir, "none.json", Profile("none", """, "connection": "usb", "versionNumber": 256, "deviceModel": "none" """));

        ProfileDatabase db = ProfileDatabase.Load(_dir, ModelRegistry.Empty);

        Assert.Empty(db.Issues);
        var byId = db.All.ToDictionary(p => p.Id);
        // An identity source names the defaults file and, after #, the entry's name.
        string entry = $"identity:{Path.Combine(_models, "identity-defaults.json")}#pads";
        Assert.Equal(entry, byId["usb"].Resolved.Sources["answers"]);
        Assert.Equal("pad-answers", byId["usb"].Resolved.IdentityModel);
        Assert.Equal("none", byId["bt"].Resolved.Sources["answers"]);
        Assert.Equal("none", byId["rev"].Resolved.Sources["answers"]);
        Assert.Null(byId["none"].Resolved.IdentityEntry);
        Assert.Null(byId["none"].Resolved.Model.FeatureStubs);
    }

    [Fact]
    public void AModelThatDoesNotFitIsDroppedWithAProblemAndTheProfileStays()
    {
        // The model's message runs past the 9 bytes of report 0x03.
        Write(_models, "wrong.json",
            """{ "id": "wrong", "featureStubs": { "reports": [ { "id": "0x03", "data": "01", "message": { "onReport": "0x03", "value": "AABB", "at": 8 } } ] } }""");
        // This one answers report 0x07, which the descriptor does not declare: a taken model keeps it, with a note.
        Write(_models, "extra.json",
            """{ "id": "extra", "featureStubs": { "match": "reportId", "reports": [ { "id": "0x07", "data": "01" } ] } }""");
        Write(_dir, "taker.json", Profile("taker", """, "deviceModelFrom": "extra" """));
        Write(_models, "broken.json", """{ "id": "broken", "featureStub": {} }""");
        Write(_dir, "named.json", Profile("named", """, "deviceModelFrom": "wrong" """));
        Write(_dir, "unknown.json", Profile("unknown", """, "deviceModelFrom": "nowhere" """));

        ProfileDatabase db = ProfileDatabase.Load(_dir, ModelRegistry.Empty);

        // Every profile stays loaded even when its model fails. Only the broken model file itself
        // is refused outright.
        Assert.Equal(["named", "taker", "unknown"], db.All.Select(p => p.Id));
        Assert.Collection(db.Issues,
            i =>
            {
                // The model file itself is refused at the key it does not know.
                Assert.Equal((HMProfileLoadIssueKind.Refused, "$.featureStub"), (i.Kind, i.Path));
                Assert.EndsWith("broken.json", i.File);
            },
            i =>
            {
                Assert.Equal((HMProfileLoadIssueKind.ModelProblem, "named"), (i.Kind, i.ProfileId));
                Assert.EndsWith("wrong.json", i.File);
                Assert.Equal("$.featureStubs.reports[0].message.at", i.Path);
            },
            i =>
            {
                Assert.Equal((HMProfileLoadIssueKind.ModelProblem, "$.deviceModelFrom"), (i.Kind, i.Path));
                Assert.Contains("'nowhere', which no loaded model", i.Detail);
            });
        // named lost its model, so its answers group is "none". taker keeps extra, with a single
        // note naming the undeclared report.
        Assert.Equal("none", db.All[0].Resolved.Sources["answers"]);
        Assert.Equal("named:extra", db.All[1].Resolved.Sources["answers"]);
        Assert.Contains("0x07", Assert.Single(db.All[1].Resolved.Notes));
    }

    [Fact]
    public void AProfileMayNameACatalogProfileForItsModel()
    {
        Write(_dir, "clone.json", Profile("clone", """, "deviceModelFrom": "xbox-one-s-bt" """));

        // Without ModelRegistry.Empty the load can resolve a catalog profile id, and that profile
        // supplies the presentation group's xinputhid setting.
        ProfileDatabase db = ProfileDatabase.Load(_dir);

        Assert.Empty(db.Issues);
        ResolvedModel r = Assert.Single(db.All).Resolved;
        Assert.Equal("named:xbox-one-s-bt", r.Sources["presentation"]);
        Assert.Equal("xinputhid", r.Model.XInput!.Via);
    }

    [Fact]
    public void DeviceModelNoneAndANameRefuseTheProfile()
    {
        var db = ProfileDatabase.LoadTexts(
            [("p.json", Profile("p", """, "deviceModel": "none", "deviceModelFrom": "x" """))], ModelRegistry.Empty);
        // deviceModel none and deviceModelFrom contradict each other, so the whole profile is
        // refused and the issue is reported at $.deviceModel.
        Assert.Empty(db.All);
        var issue = Assert.Single(db.Issues);
        Assert.Equal((HMProfileLoadIssueKind.Refused, "$.deviceModel"), (issue.Kind, issue.Path));
    }
}
