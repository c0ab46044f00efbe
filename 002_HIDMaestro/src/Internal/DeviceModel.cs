using System.Collections.Generic;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using HIDMaestro.Internal.Usbip;

namespace HIDMaestro.Internal;

/// <summary>
/// The groups a device model fills, each taken whole from one tier (the profile's own, the model
/// it names, the model its identity gives it).
/// </summary>
internal enum ModelGroup
{
    /// <summary>protocol, stateBlock, inputReports, liveFeatureReports.</summary>
    Protocol,
    /// <summary>featureStubs and the valueSources they read.</summary>
    Answers,
    /// <summary>xinput and driverPid.</summary>
    Presentation,
}

/// <summary>
/// A device model as a value: the groups it covers and what each holds. A profile's resolved model
/// is built group by group with <see cref="With"/>.
/// </summary>
internal sealed record DeviceModel
{
    /// <summary>Every group, in resolution order.</summary>
    public static readonly IReadOnlyList<ModelGroup> Groups = [ModelGroup.Protocol, ModelGroup.Answers, ModelGroup.Presentation];

    /// <summary>The model that covers no group.</summary>
    public static readonly DeviceModel Empty = new();

    private ModelGroup[] Covered { get; init; } = [];

    /// <summary>The protocol group's four parts; null when the group is not covered.</summary>
    public DeviceModelGroups? Programs { get; private init; }
    public FeatureStubSpec? FeatureStubs { get; private init; }
    public Dictionary<string, ValueSourceSpec>? ValueSources { get; private init; }
    public XInputSpec? XInput { get; private init; }
    public string? DriverPid { get; private init; }

    public bool IsEmpty => Covered.Length == 0;

    public bool Covers(ModelGroup group) => System.Array.IndexOf(Covered, group) >= 0;

    /// <summary>The group's name as sources and notes spell it.</summary>
    public static string GroupName(ModelGroup group) => group switch
    {
        ModelGroup.Protocol => "protocol",
        ModelGroup.Answers => "answers",
        _ => "presentation",
    };

    /// <summary>This model with <paramref name="group"/> taken from <paramref name="from"/>.</summary>
    public DeviceModel With(ModelGroup group, DeviceModel from)
    {
        var covered = new List<ModelGroup>(Covered);
        if (!covered.Contains(group)) covered.Add(group);
        DeviceModel next = this with { Covered = [.. covered] };
        return group switch
        {
            ModelGroup.Protocol => next with { Programs = from.Programs },
            ModelGroup.Answers => next with { FeatureStubs = from.FeatureStubs, ValueSources = from.ValueSources },
            _ => next with { XInput = from.XInput, DriverPid = from.DriverPid },
        };
    }

    private static DeviceModel Build(DeviceModelGroups? programs, FeatureStubSpec? stubs,
        Dictionary<string, ValueSourceSpec>? sources, XInputSpec? xinput, string? driverPid)
    {
        var covered = new List<ModelGroup>();
        // A group is covered when any of its parts is given.
        if (programs is { IsEmpty: false }) covered.Add(ModelGroup.Protocol);
        if (stubs is not null || sources is not null) covered.Add(ModelGroup.Answers);
        if (xinput is not null || driverPid is not null) covered.Add(ModelGroup.Presentation);
        return new DeviceModel
        {
            Covered = [.. covered],
            Programs = programs is { IsEmpty: false } ? programs : null,
            FeatureStubs = stubs,
            ValueSources = sources,
            XInput = xinput,
            DriverPid = driverPid,
        };
    }

    /// <summary>The groups a model file carries.</summary>
    public static DeviceModel Of(DeviceModelFile file) => Build(
        new DeviceModelGroups
        {
            Protocol = file.Protocol,
            StateBlock = file.StateBlock,
            InputReports = file.InputReports,
            LiveFeatureReports = file.LiveFeatureReports,
        },
        file.FeatureStubs, file.ValueSources, file.XInput, file.DriverPid);

    /// <summary>The groups a profile carries itself; the driverMode alias counts as its own xinput.</summary>
    public static DeviceModel OwnOf(ControllerProfile p) => Build(
        new DeviceModelGroups
        {
            Protocol = p.Protocol,
            StateBlock = p.StateBlock,
            InputReports = p.InputReports,
            LiveFeatureReports = p.LiveFeatureReports,
        },
        p.FeatureStubs, p.ValueSources, XInputPresentation.OwnBlock(p), p.DriverPid);
}

/// <summary>What a profile's model resolved to, where each group came from, and what did not fit.</summary>
internal sealed class ResolvedModel
{
    public DeviceModel Model { get; init; } = DeviceModel.Empty;
    /// <summary>Per group name: own, named:&lt;name&gt;, identity:&lt;entry&gt; or none.</summary>
    public IReadOnlyDictionary<string, string> Sources { get; init; } = new Dictionary<string, string>();
    /// <summary>The identity entry that matched, when the profile takes identity models.</summary>
    public string? IdentityEntry { get; init; }
    /// <summary>The model that entry gives.</summary>
    public string? IdentityModel { get; init; }
    /// <summary>Why a named or identity model was dropped; null when none was.</summary>
    public string? Problem { get; init; }
    /// <summary>The model file the problem lies in; null when it lies in the profile.</summary>
    public string? ProblemFile { get; init; }
    public string ProblemPath { get; init; } = "$";
    public IReadOnlyDictionary<ModelGroup, string> GroupFiles { get; init; } = new Dictionary<ModelGroup, string>();
    public IReadOnlyList<string> Notes { get; init; } = [];
}

/// <summary>A device model file: its id and the groups it carries.</summary>
internal sealed class DeviceModelFile
{
    [JsonPropertyName("id")] public string Id { get; set; } = null!;
    [JsonPropertyName("comment")] public string? Comment { get; set; }
    [JsonPropertyName("protocol")] public ProtocolSpec? Protocol { get; set; }
    [JsonPropertyName("stateBlock")] public StateBlockSpec? StateBlock { get; set; }
    [JsonPropertyName("inputReports")] public List<InputReportSpec>? InputReports { get; set; }
    [JsonPropertyName("liveFeatureReports")] public List<LiveFeatureReportSpec>? LiveFeatureReports { get; set; }
    [JsonPropertyName("featureStubs")] public FeatureStubSpec? FeatureStubs { get; set; }
    [JsonPropertyName("valueSources")] public Dictionary<string, ValueSourceSpec>? ValueSources { get; set; }
    [JsonPropertyName("xinput")] public XInputSpec? XInput { get; set; }
    [JsonPropertyName("driverPid")] public string? DriverPid { get; set; }
    /// <summary>The XUSB answer set of the companion model.</summary>
    [JsonPropertyName("xusbAnswers")] public XusbModelSpec? XusbAnswers { get; set; }
}

/// <summary>identity-defaults.json: the models that profiles of an identity take.</summary>
internal sealed class IdentityDefaultsFile
{
    [JsonPropertyName("comment")] public string? Comment { get; set; }
    [JsonPropertyName("entries")] public List<IdentityDefaultEntry>? Entries { get; set; }
}

internal sealed class IdentityDefaultEntry
{
    [JsonPropertyName("name")] public string Name { get; set; } = null!;
    [JsonPropertyName("match")] public IdentityMatchSpec Match { get; set; } = null!;
    /// <summary>A model file's id or a catalog profile's id.</summary>
    [JsonPropertyName("model")] public string Model { get; set; } = null!;
}

/// <summary>What a profile's identity must hold for an entry to match; an unset criterion holds.</summary>
internal sealed class IdentityMatchSpec
{
    [JsonPropertyName("vid")] public string? Vid { get; set; }
    [JsonPropertyName("pid")] public List<string>? Pid { get; set; }
    [JsonPropertyName("connection")] public string? Connection { get; set; }
    /// <summary>Profile keys and the value each must hold.</summary>
    [JsonPropertyName("keys")] public Dictionary<string, JsonElement>? Keys { get; set; }
    [JsonPropertyName("textContains")] public string? TextContains { get; set; }
    /// <summary>Which of id, name and productString textContains looks in.</summary>
    [JsonPropertyName("textFields")] public List<string>? TextFields { get; set; }
}

/// <summary>A profile's keys as identity matches name them: the JSON name of a profile property.</summary>
internal static class ProfileKeys
{
    private static readonly Dictionary<string, PropertyInfo> s_byKey = Build();

    private static Dictionary<string, PropertyInfo> Build()
    {
        var keys = new Dictionary<string, PropertyInfo>(StringComparer.OrdinalIgnoreCase);
        foreach (PropertyInfo p in typeof(ControllerProfile).GetProperties(BindingFlags.Public | BindingFlags.Instance))
        {
            if (p.GetCustomAttribute<JsonIgnoreAttribute>() is not null || p.GetIndexParameters().Length != 0) continue;
            string name = p.GetCustomAttribute<JsonPropertyNameAttribute>()?.Name
                          ?? JsonNamingPolicy.CamelCase.ConvertName(p.Name);
            keys.TryAdd(name, p);
        }
        return keys;
    }

    /// <summary>The property a key names; null for a key no property answers to.</summary>
    public static PropertyInfo? Find(string key) => s_byKey.TryGetValue(key, out var p) ? p : null;

    /// <summary>
    /// Whether <paramref name="actual"/> holds <paramref name="expected"/>: a flag as true or false,
    /// a number as a JSON number or hex text ("0x045E"), text case-insensitively.
    /// </summary>
    public static bool Holds(object actual, Type type, JsonElement expected)
    {
        Type t = Nullable.GetUnderlyingType(type) ?? type;
        if (t == typeof(bool))
            return expected.ValueKind is JsonValueKind.True or JsonValueKind.False
                && expected.GetBoolean() == (bool)actual;
        if (t == typeof(byte) || t == typeof(ushort) || t == typeof(int) || t == typeof(uint))
        {
            long value = Convert.ToInt64(actual, System.Globalization.CultureInfo.InvariantCulture);
            return expected.ValueKind switch
            {
                JsonValueKind.Number => expected.TryGetInt64(out long n) && n == value,
                JsonValueKind.String => ModelText.TryParseHex(expected.GetString()!, out uint hex) && hex == value,
                _ => false,
            };
        }
        return expected.ValueKind == JsonValueKind.String
            && string.Equals(actual.ToString(), expected.GetString(), StringComparison.OrdinalIgnoreCase);
    }
}

/// <summary>The answers group checked against the profile it serves.</summary>
internal static class AnswerModels
{
    /// <summary>
    /// Checks <paramref name="model"/>'s feature answers and value sources against
    /// <paramref name="p"/>'s descriptor and backend. <paramref name="taken"/> marks a model the
    /// profile takes from elsewhere: an answer its descriptor never asks for becomes a note then,
    /// and an error in the profile's own.
    /// </summary>
    public static void Validate(ControllerProfile p, DeviceModel model, bool taken, List<string> notes)
    {
        if (model.FeatureStubs is { } stubs)
        {
            FeatureStubTable.Validate(stubs, model.ValueSources ?? [], p.RequiresUsbipBackend);
            FeatureStubTable.ValidateAgainst(p, stubs, taken, notes);
        }
        else
        {
            ValueSources.Validate(model.ValueSources, null, p.RequiresUsbipBackend);
        }
    }
}
