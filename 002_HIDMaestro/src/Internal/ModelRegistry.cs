using System.Globalization;
using System.Reflection;
using System.Text.Json;

namespace HIDMaestro.Internal;

/// <summary>
/// Device Models and the identity-defaults table the SDK carries as data.
///
/// A Device Model is a JSON file of its own, named for its Id. The SDK carries them as embedded resources
/// under Models/; a folder an operator passes is read on top of what they hold. identity-defaults.json
/// gives a profile's identity its model.
///
/// A profile may name a model in deviceModelFrom: a model file's name, or a catalog profile's Id. A group
/// the profile does not carry itself is filled from the named model first, then from the model its
/// identity gives it.
/// </summary>
internal sealed class ModelRegistry
{
    internal const string ResourcePrefix = "HIDMaestro.Models.";
    internal const string IdentityDefaultsName = "identity-defaults.json";

    private readonly Dictionary<string, (Lazy<DeviceModelFile> Model, string Origin)> _models;
    private readonly List<(string File, IdentityDefaultsFile Table, bool Catalog)> _tables;
    private readonly Func<string, ControllerProfile> _profiles;

    private ModelRegistry(
        Dictionary<string, (Lazy<DeviceModelFile> Model, string Origin)> models,
        List<(string File, IdentityDefaultsFile Table, bool Catalog)> tables,
        Func<string, ControllerProfile> profiles)
    {
        _models = models;
        _tables = tables;
        _profiles = profiles;
    }

    private static readonly Lazy<(Dictionary<string, (Lazy<DeviceModelFile> Model, string Origin)> Models,
            List<(string File, IdentityDefaultsFile Table, bool Catalog)> Tables)>
        s_embedded = new(ReadEmbedded, LazyThreadSafetyMode.ExecutionAndPublication);
    /// <summary>A registry with no models, no identity tables and no profiles to name.</summary>
    internal static readonly ModelRegistry Empty = new(
        new Dictionary<string, (Lazy<DeviceModelFile> Model, string Origin)>(StringComparer.OrdinalIgnoreCase),
        [], _ => null);

    internal static ModelRegistry ForCatalog(IReadOnlyList<ControllerProfile> catalog)
    {
        // Ids are keyed case-insensitively. Two catalog profiles whose Ids differ only by case
        // make ToDictionary throw.
        var byId = catalog.ToDictionary(p => p.Id, StringComparer.OrdinalIgnoreCase);
        // An unknown id gives null, which Find reads as "no profile holds this name".
        ControllerProfile Profile(string id) => byId.TryGetValue(id, out var p) ? p : null;
        var (models, tables) = s_embedded.Value;
        return new ModelRegistry(models, tables, Profile);
    }

    private static (Dictionary<string, (Lazy<DeviceModelFile> Model, string Origin)> Models,
        List<(string File, IdentityDefaultsFile Table, bool Catalog)> Tables) ReadEmbedded()
    {
        // A file the SDK cannot carry fails what reads it: an SDK release ships models that pass.
        var models = new Dictionary<string, (Lazy<DeviceModelFile> Model, string Origin)>(StringComparer.OrdinalIgnoreCase);
        var tables = new List<(string File, IdentityDefaultsFile Table, bool Catalog)>();
        var asm = typeof(ModelRegistry).Assembly;
        foreach (var name in asm.GetManifestResourceNames()
                                .Where(n => n.StartsWith(ResourcePrefix, StringComparison.Ordinal)
                                            && n.EndsWith(".json", StringComparison.OrdinalIgnoreCase))
                                .OrderBy(n => n, StringComparer.Ordinal))
        {
            var label = "catalog:models/" + name[ResourcePrefix.Length..].Replace('\\', '/');
            // The label always holds "catalog:models/", so a top-level table resource still ends
            // in "/identity-defaults.json".
            if (label.EndsWith("/" + IdentityDefaultsName, StringComparison.OrdinalIgnoreCase))
            {
                // Carried tables get an empty File and Catalog false. MatchIdentity therefore
                // consults them for every profile and labels their entries "identity:<name>",
                // while page tables (Catalog true) are consulted only when outsideCatalog is set.
                tables.Add(("", ReadTable(ReadResource(asm, name, label), label), Catalog: false));
                continue;
            }
            // Example: "HIDMaestro.Models.pad.json" gives "pad"; only the part after the last
            // slash is kept.
            var id = name[ResourcePrefix.Length..^".json".Length];
            id = id[(id.LastIndexOfAny(['\\', '/']) + 1)..];
            // Each embedded model is parsed and checked on first need.
            var resource = name;
            // A parse or id failure surfaces only on first Value, from AllModels or Find, not when
            // the registry is built. The id check compares case-insensitively.
            var lazy = new Lazy<DeviceModelFile>(() =>
            {
                var parsed = ReadModel(ReadResource(asm, resource, label), label);
                if (!string.Equals(parsed.Id, id, StringComparison.OrdinalIgnoreCase))
                    throw new InvalidOperationException(
                        $"{label}: the model id '{parsed.Id}' is not the file's name. The SDK finds a model by its file name.");
                return parsed;
            }, LazyThreadSafetyMode.ExecutionAndPublication);
            // Ids compare case-insensitively, so two resources in different folders, or named
            // apart only by case, collide. The first read of s_embedded then throws, and Lazy
            // keeps rethrowing that same exception.
            if (!models.TryAdd(id, (lazy, label)))
                throw new InvalidOperationException($"{label}: the model id '{id}' repeats one the SDK already carries.");
        }
        return (models, tables);
    }

    private static string ReadResource(Assembly asm, string name, string label)
    {
        using var s = asm.GetManifestResourceStream(name)
            ?? throw new InvalidOperationException($"The SDK's {label} cannot be opened.");
        using var r = new StreamReader(s);
        return r.ReadToEnd();
    }

    /// <summary>The carried models, for the audit.</summary>
    internal IEnumerable<(string Id, DeviceModelFile File, string Origin)> AllModels =>
        _models.Select(kv => (kv.Key, kv.Value.Model.Value, kv.Value.Origin));

    /// <summary>The registry with a seat's extra pages read on top.</summary>
    internal ModelRegistry WithDirectory(string modelsDir, List<HMProfileLoadIssue> issues)
    {
        // The carried dictionary is copied, never written to: every registry built from s_embedded
        // shares the same instance. Carried ids win, because TryAdd keeps the entry already
        // present.
        var merged = new Dictionary<string, (Lazy<DeviceModelFile> Model, string Origin)>(_models, StringComparer.OrdinalIgnoreCase);
        var tables = new List<(string File, IdentityDefaultsFile Table, bool Catalog)>();
        if (Directory.Exists(modelsDir))
        {
            // Every file in the seat is read and checked: the identity table for its entries, any other
            // file as a model. A file that fails is refused.
            foreach (var file in Directory.EnumerateFiles(modelsDir, "*.json", SearchOption.AllDirectories)
                                          .OrderBy(f => f, StringComparer.Ordinal))
            {
                // Stays null until the file is read, so the catch knows whether a path can be
                // spelled against its text.
                string text = null;
                try
                {
                    // A file the registry already carries is stepped over.
                    if (_tables.Any(t => string.Equals(t.File, file, StringComparison.OrdinalIgnoreCase))
                        || _models.Values.Any(l => string.Equals(l.Origin, file, StringComparison.OrdinalIgnoreCase)))
                        continue;
                    text = File.ReadAllText(file);
                    if (Path.GetFileName(file).Equals(IdentityDefaultsName, StringComparison.OrdinalIgnoreCase))
                    {
                        // Entry names are unique across the carried tables and this page: an entry whose name
                        // is already loaded is refused and left out, the rest of the page is kept.
                        var def = ReadTable(text, file);
                        // Only names from carried tables count, not names from other pages read in
                        // this call.
                        var carried = _tables.SelectMany(t => t.Table.Entries ?? [])
                            .Select(e => e.Name).ToHashSet(StringComparer.OrdinalIgnoreCase);
                        var page = new List<IdentityDefaultEntry>();
                        for (int n = 0; def.Entries != null && n < def.Entries.Count; n++)
                        {
                            if (!carried.Contains(def.Entries[n].Name))
                                page.Add(def.Entries[n]);
                            else
                                issues.Add(new HMProfileLoadIssue(file, null,
                                    ProfileDefects.Spell(text, $"$.entries[{n}].name"),
                                    $"the entry name '{def.Entries[n].Name}' is already loaded. Give the entry a name of its own.",
                                    HMProfileLoadIssueKind.Refused));
                        }
                        // Entries is non-null from here on, even when the page had none.
                        def.Entries = page;
                        tables.Add((file, def, Catalog: true));
                        continue;
                    }
                    DeviceModelFile m = ReadModel(text, file);
                    // In ordinal order the earlier file keeps the id. The model is already parsed,
                    // so its Lazy only hands it back.
                    if (!merged.TryAdd(m.Id, (new Lazy<DeviceModelFile>(() => m), file)))
                        issues.Add(new HMProfileLoadIssue(file, null, ProfileDefects.Spell(text, "$.id"),
                            $"the model id '{m.Id}' is already loaded from {merged[m.Id].Origin}. Give the model an id of its own.",
                            HMProfileLoadIssueKind.Refused));
                }
                catch (Exception ex)
                {
                    var (p, w) = ex is (IOException or UnauthorizedAccessException) ? ProfileDefects.Locate(ex) : ProfileDefects.LocateAny(ex);
                    if (text != null) p = ProfileDefects.Spell(text, p);
                    issues.Add(new HMProfileLoadIssue(file, null, p, w, HMProfileLoadIssueKind.Refused));
                }
            }
        }
        // The carried tables follow the page's own, so a page's entry is matched first.
        tables.AddRange(_tables);
        return new ModelRegistry(merged, tables, _profiles);
    }

    private static DeviceModelFile ReadModel(string text, string label)
    {
        var m = JsonSerializer.Deserialize(text, HMJsonContext.Default.DeviceModelFile)
            ?? throw new ProfileDefectException("$", "the model file is empty.");
        if (string.IsNullOrWhiteSpace(m.Id))
            throw new ProfileDefectException("$.id", "a model needs an id.");
        return m;
    }

    /// <summary>
    /// A table file, checked: entry names unique, each entry with a name, a match and a model, and each
    /// match's ids and text fields valid.
    /// </summary>
    private static IdentityDefaultsFile ReadTable(string text, string label)
    {
        var t = JsonSerializer.Deserialize(text, HMJsonContext.Default.IdentityDefaultsFile)
            ?? throw new ProfileDefectException("$", "the identity table is empty.");
        var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        for (int i = 0; i < (t.Entries?.Count ?? 0); i++)
        {
            var e = t.Entries[i] ?? throw new ProfileDefectException($"$.entries[{i}]", "an entry is null.");
            if (string.IsNullOrWhiteSpace(e.Name))
                throw new ProfileDefectException($"$.entries[{i}].name", "an entry needs a name.");
            if (!names.Add(e.Name))
                throw new ProfileDefectException($"$.entries[{i}].name", $"the entry name '{e.Name}' repeats.");
            if (e.Match == null)
                throw new ProfileDefectException($"$.entries[{i}].match", "an entry needs a match.");
            if (string.IsNullOrWhiteSpace(e.Model))
                throw new ProfileDefectException($"$.entries[{i}].model", "an entry names the model it gives.");
            CheckMatch(e.Match, $"$.entries[{i}].match");
        }
        return t;
    }

    private static void CheckMatch(IdentityMatchSpec m, string at)
    {
        // ids are refused when they cannot be parsed: such an entry would never match.
        if (m.Vid != null) ParseId(m.Vid, at + ".vid");
        if (m.Pid != null)
            for (int i = 0; i < m.Pid.Count; i++) ParseId(m.Pid[i], $"{at}.pid[{i}]");
        // Text fields are checked only when TextContains is set. With TextContains set and no
        // fields given, Matches never succeeds.
        if (m.TextContains != null)
            foreach (var f in m.TextFields ?? [])
                if (f != "id" && f != "name" && f != "productString")
                    throw new ProfileDefectException($"{at}.textFields", $"'{f}' is not id, name or productString.");
    }

    internal static ushort ParseId(string s, string at)
    {
        var t = s.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? s[2..] : s;
        // "0x1F" gives 31 and "FFFF" gives 65535. "0x" (no digits) and "10000" (five digits) are
        // refused, and AllowHexSpecifier takes no sign.
        if (t.Length is < 1 or > 4 || !ushort.TryParse(t, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out var id))
            throw new ProfileDefectException(at, $"\"{s}\" is not a hex ID of one to four digits.");
        return id;
    }

    /// <summary>
    /// A name a profile gives a model: a model file's Id (every group from that file) or a catalog profile's Id
    /// (that profile's own resolved model). Null when neither holds the name.
    /// </summary>
    private (DeviceModel Model, IReadOnlyDictionary<ModelGroup, string> GroupFiles)? Find(string name, HashSet<string> resolving)
    {
        // A model file's Id is looked up before a catalog profile's, so a model wins when both
        // hold the same name.
        if (_models.TryGetValue(name, out var byId))
            return (DeviceModel.Of(byId.Model.Value),
                DeviceModel.Groups.ToDictionary(g => g, _ => byId.Origin));
        var p = _profiles(name);
        if (p == null) return null;
        // The set holds every profile Id on the current chain, starting with the profile being
        // resolved. Meeting one again means a loop, which throws instead of recursing without end.
        if (!resolving.Add(p.Id))
            throw new ProfileDefectException("$.deviceModelFrom",
                $"'{name}' names a profile whose model names this one back.");
        try
        {
            // A named profile is resolved with outsideCatalog false, so page identity tables never
            // feed a model reached through a name.
            var r = Resolve(p, this, false, resolving);
            return (r.Model, r.GroupFiles);
        }
        finally
        {
            // The Id is removed again, so the named tier and the identity tier may each reach the
            // same profile without a false loop report.
            resolving.Remove(p.Id);
        }
    }

    private static string FileAt(IReadOnlyDictionary<ModelGroup, string> files, string path) =>
        files.TryGetValue(path == "$.driverPid" || path.StartsWith("$.xinput", StringComparison.Ordinal)
                ? ModelGroup.Protocol : ModelGroup.Answers, out var f) ? f : null;

    private (IdentityDefaultEntry Entry, string File)? MatchIdentity(ControllerProfile p, bool outsideCatalog)
    {
        foreach (var (file, table, catalog) in _tables)
        {
            // Page tables are skipped for catalog profiles, so an operator's page never gives a
            // carried profile its model.
            if (catalog && !outsideCatalog) continue;
            foreach (var e in table.Entries ?? [])
                if (Matches(e.Match, p))
                    return (e, file.Length == 0 ? $"identity:{e.Name}" : $"identity:{file}#{e.Name}");
        }
        return null;
    }

    private static bool Matches(IdentityMatchSpec m, ControllerProfile p)
    {
        // Each criterion that is set must hold and an unset one does not constrain, so an entry
        // with none matches every profile.
        if (m.Vid != null && ParseId(m.Vid, "match.vid") != p.VendorId) return false;
        if (m.Pid != null && !m.Pid.Any(x => ParseId(x, "match.pid") == p.ProductId)) return false;
        if (m.Connection != null && !string.Equals(m.Connection, p.Connection, StringComparison.OrdinalIgnoreCase)) return false;
        if (m.Keys is { Count: > 0 })
            foreach (var (key, value) in m.Keys)
            {
                var prop = ProfileKeys.Find(key);
                var actual = prop?.GetValue(p);
                // A key no profile property answers to, or a property that is null on the profile,
                // fails the match.
                if (actual == null || !ProfileKeys.Holds(actual, prop.PropertyType, value)) return false;
            }
        if (m.TextContains != null)
        {
            bool any = false;
            foreach (var f in m.TextFields ?? [])
            {
                string v = f switch { "id" => p.Id, "name" => p.Name, "productString" => p.ProductString, _ => null };
                if (v != null && v.Contains(m.TextContains, StringComparison.OrdinalIgnoreCase)) { any = true; break; }
            }
            if (!any) return false;
        }
        return true;
    }

    internal static ResolvedModel Resolve(ControllerProfile p, ModelRegistry registry,
        bool outsideCatalog, HashSet<string> resolving = null)
    {
        resolving ??= new HashSet<string>(StringComparer.OrdinalIgnoreCase) { p.Id };
        var keepsIdentity = false;
        if (p.DeviceModel != null)
        {
            // Ordinal comparison: only lower-case "none" is taken.
            if (p.DeviceModel != "none")
                throw new ProfileDefectException("$.deviceModel",
                    $"\"{p.DeviceModel}\" is not a value it takes. The one value is \"none\".");
            if (p.DeviceModelFrom != null)
                throw new ProfileDefectException("$.deviceModel",
                    "\"none\" and deviceModelFrom both given. A profile names a model or says it takes none.");
            keepsIdentity = true;
        }
        var notes = new List<string>();
        var pendingAtNamed = new List<string>();
        var pendingAtIdentity = new List<string>();
        // A group the profile keeps itself is recorded against its own file, or its Id when it has none.
        var ownOrigin = p.SourceFile ?? p.Id;
        var own = DeviceModel.OwnOf(p);
        AnswerModels.Validate(p, own, false, notes);
        (DeviceModel Model, IReadOnlyDictionary<ModelGroup, string> GroupFiles)? named = null, namedFit = null;
        string problem = null, problemFile = null;
        // Where the problem lies: the deviceModelFrom line, or the path at which a model does not fit.
        string problemPath = "$.deviceModelFrom";
        string pn = p.DeviceModelFrom;
        // Null means no name. An empty or blank string is a defect, not a silent absence.
        if (pn != null && string.IsNullOrWhiteSpace(pn))
            throw new ProfileDefectException("$.deviceModelFrom", "names no model.");
        // A name that repeats the profile's own Id is not looked up.
        named = pn == null || string.Equals(pn, p.Id, StringComparison.OrdinalIgnoreCase)
            ? null
            : registry.Find(pn, resolving);
        // A named model that does not fit the profile is dropped with a problem, and the profile takes the
        // model its identity gives it.
        if (p.DeviceModelFrom == null)
            problem = null;
        else if (string.Equals(p.DeviceModelFrom, p.Id, StringComparison.OrdinalIgnoreCase))
            problem = $"deviceModelFrom names the profile itself. The profile takes the model its identity gives it.";
        else if (named == null)
            problem = $"deviceModelFrom names '{p.DeviceModelFrom}', which no loaded model or catalog profile holds. The profile takes the model its identity gives it.";
        else if (named.Value.Model.IsEmpty)
            problem = $"deviceModelFrom names '{p.DeviceModelFrom}', which carries no device model. The profile takes the model its identity gives it.";
        else
            try
            {
                // These notes wait in their own list and are kept only if this tier ends up
                // supplying the answers group.
                AnswerModels.Validate(p, named.Value.Model, true, pendingAtNamed);
                // Unless the profile owns the protocol group, the model's programs are checked against it too.
                if (!own.Covers(ModelGroup.Protocol))
                    named.Value.Model.Programs?.CheckFits(p);
                // Set only once both checks pass. A named model that fails leaves just the
                // identity tier.
                namedFit = named;
            }
            catch (Exception ex) when (ProfileDefects.IsDefect(ex))
            {
                var (path, why) = ProfileDefects.Locate(ex);
                problem = $"{ProfileLabel(p)} names '{p.DeviceModelFrom}' in deviceModelFrom, and the model does not fit it at {path}: {why} The profile takes the model its identity gives it.";
                problemFile = FileAt(named.Value.GroupFiles, path);
                problemPath = path;
            }
        (DeviceModel Model, IReadOnlyDictionary<ModelGroup, string> GroupFiles)? anon = null, anonFit = null;
        string anonEntry = null, anonModel = null;
        var m = registry.MatchIdentity(p, outsideCatalog);
        // A profile that takes no model takes none from its identity either.
        if (!keepsIdentity && m != null)
        {
            anonEntry = m.Value.File;
            anonModel = m.Value.Entry.Model;
            // An identity entry that gives the profile its own Id yields no model and no problem.
            anon = string.Equals(m.Value.Entry.Model, p.Id, StringComparison.OrdinalIgnoreCase) ? null
                : registry.Find(m.Value.Entry.Model, resolving);
            // A missing or empty identity model is passed over without a problem.
            if (anon is { Model.IsEmpty: false })
                try
                {
                    AnswerModels.Validate(p, anon.Value.Model, true, pendingAtIdentity);
                    if (!own.Covers(ModelGroup.Protocol))
                        anon.Value.Model.Programs?.CheckFits(p);
                    anonFit = anon;
                }
                catch (Exception ex) when (ProfileDefects.IsDefect(ex))
                {
                    var (path, why) = ProfileDefects.Locate(ex);
                    // A problem from the named tier is reported first. The identity tier's problem
                    // is recorded only when there is none.
                    if (problem == null)
                    {
                        problem = $"the identity default {m.Value.File} gives {ProfileLabel(p)} '{m.Value.Entry.Model}', and the model does not fit it at {path}: {why}";
                        problemFile = FileAt(anon.Value.GroupFiles, path);
                        problemPath = path;
                    }
                }
        }
        var token = DeviceModel.Empty;
        var sources = new Dictionary<string, string>(StringComparer.Ordinal);
        var groupFiles = new Dictionary<ModelGroup, string>();
        bool filledFromName = false;
        // Each group comes from the first tier covering it: own, then named, then identity. A
        // group no tier covers is marked "none" and left out of groupFiles.
        foreach (var g in DeviceModel.Groups)
        {
            var group = DeviceModel.GroupName(g);
            if (own.Covers(g)) { token = token.With(g, own); sources[group] = "own"; groupFiles[g] = ownOrigin; }
            else if (namedFit is { Model: var ma } && ma.Covers(g)) { token = token.With(g, ma); sources[group] = "named:" + p.DeviceModelFrom; filledFromName = true;
                if (namedFit.Value.GroupFiles.TryGetValue(g, out var f)) groupFiles[g] = f; }
            else if (anonFit is { Model: var mi } && mi.Covers(g)) { token = token.With(g, mi); sources[group] = anonEntry;
                if (anonFit.Value.GroupFiles.TryGetValue(g, out var f)) groupFiles[g] = f; }
            else sources[group] = "none";
        }
        // The notes of the tier that supplies the answers group are kept; the others are dropped.
        var answers = sources[DeviceModel.GroupName(ModelGroup.Answers)];
        // When the answers are the profile's own, or none, both pending lists are dropped.
        if (answers == "named:" + p.DeviceModelFrom) notes.AddRange(pendingAtNamed);
        else if (answers == anonEntry) notes.AddRange(pendingAtIdentity);
        // The named model fitted, but every group it covers was already the profile's own.
        if (namedFit != null && !filledFromName)
            notes.Add($"deviceModelFrom names '{p.DeviceModelFrom}', whose model fills no group this profile leaves empty, so the name is unused.");
        return new ResolvedModel
        {
            Model = token,
            Sources = sources,
            IdentityEntry = keepsIdentity ? null : anonEntry,
            IdentityModel = keepsIdentity ? null : anonModel,
            Problem = problem,
            ProblemFile = problemFile,
            ProblemPath = problemPath,
            GroupFiles = groupFiles,
            Notes = notes,
        };
    }

    private static string ProfileLabel(ControllerProfile p) =>
        p.SourceFile == null ? $"profile '{p.Id}'" : $"profile '{p.Id}' ({p.SourceFile})";

    /// <summary>The catalog as the SDK carries it.</summary>
    internal static ModelRegistry Catalog => s_catalog.Value;

    /// <summary>
    /// The SDK's own registry: the carried models and tables against the SDK's own profiles, built once.
    /// </summary>
    private static readonly Lazy<ModelRegistry> s_catalog = new(() =>
    {
        var (models, tables) = s_embedded.Value;
        // Shares the embedded dictionaries with every ForCatalog registry, and resolves names
        // against the SDK's own profiles.
        return new ModelRegistry(models, tables, ProfileDatabase.EmbeddedProfile);
    }, LazyThreadSafetyMode.ExecutionAndPublication);
}
