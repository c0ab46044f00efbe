using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Threading;

namespace HIDMaestro.Internal;

/// <summary>
/// The loaded profile files, in id order. Any file that cannot take part comes back as an
/// issue rather than stopping the rest.
///
/// HIDMaestro's catalog is read once per process and kept. A profile that is added, removed
/// or edited while a host runs is not seen until the host runs again.
/// </summary>
public sealed class ProfileDatabase
{
    private readonly List<ControllerProfile> _profiles = [];
    private readonly List<HMProfileLoadIssue> _issues = [];
    /// <summary>
    /// Keyed by the object itself, not by any equality the profile type defines, so each loaded
    /// instance finds its own text even if two profiles compare equal.
    /// </summary>
    private readonly Dictionary<ControllerProfile, string> _texts = new(ReferenceEqualityComparer.Instance);
    /// <summary>
    /// Case-insensitive, like the duplicate check in Assemble. It is filled only for the catalog,
    /// after resolution, so refused catalog profiles are never found here.
    /// </summary>
    private readonly Dictionary<string, ControllerProfile> _byId = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Key labels a file carries as a group, each in double quotes: the label is serialised
    /// with its quotes, so an unquoted occurrence inside other text is not counted.
    /// </summary>
    private static readonly string[] s_quotedGroupKeys = [.. ProfilePrograms.GroupKeys.Select(k => "\"" + k + "\"")];

    /// <summary>
    /// True while the catalog's own load is reading (<see cref="EmbeddedProfile"/>).
    /// </summary>
    private static readonly AsyncLocal<bool> s_loadingEmbedded = new();

    /// <summary>
    /// In ordinal id order, without the refused profiles.
    /// </summary>
    internal IReadOnlyList<ControllerProfile> All => _profiles;

    private HMProfile[]? _public;

    /// <summary>The loaded profiles, in id order, as a controller takes them.</summary>
    public IReadOnlyList<HMProfile> Profiles => _public ??= [.. _profiles.Select(p => new HMProfile(p))];

    /// <summary>Files that could not be loaded, and why.</summary>
    public IReadOnlyList<HMProfileLoadIssue> Issues => _issues;

    /// <summary>
    /// The models this catalog's profiles resolve against.
    /// </summary>
    internal ModelRegistry Registry { get; private set; } = ModelRegistry.Empty;

    /// <summary>
    /// Loads the profile files under <paramref name="profilesDir"/> against the catalog's models.
    /// </summary>
    public static ProfileDatabase Load(string profilesDir) => Load(profilesDir, ModelRegistry.Catalog);

    /// <summary>
    /// Loads the profile files under <paramref name="profilesDir"/>, against
    /// <paramref name="registry"/> extended with the model files under its "models"
    /// subdirectory.
    /// </summary>
    internal static ProfileDatabase Load(string profilesDir, ModelRegistry registry)
    {
        if (!Directory.Exists(profilesDir))
        {
            throw new DirectoryNotFoundException(
                $"Profiles directory not found: {profilesDir}");
        }

        string root = Path.GetFullPath(profilesDir);
        // The trailing separator keeps the prefix test below from also matching a sibling folder
        // whose name only starts with "models".
        string models = Path.Combine(root, "models") + Path.DirectorySeparatorChar;
        var modelIssues = new List<HMProfileLoadIssue>();
        // Model-file issues are handed to Assemble, so they come before every profile issue in
        // Issues.
        registry = registry.WithDirectory(models, modelIssues);

        // Sorted ordinally, so the order does not depend on how the filesystem enumerates.
        // "schema.json" is skipped at any depth, and everything under the models folder is left to
        // the registry.
        var files = Directory.EnumerateFiles(root, "*.json", SearchOption.AllDirectories)
            .Where(f => !Path.GetFileName(f).Equals("schema.json", StringComparison.OrdinalIgnoreCase)
                     && !f.StartsWith(models, StringComparison.OrdinalIgnoreCase))
            .OrderBy(f => f, StringComparer.Ordinal)
            .ToArray();

        // Read and parse the files in parallel, and build in the order the list above fixed:
        // that order decides which file of two that share an id is refused, and which of the
        // two is kept.
        var read = new Parsed[files.Length];
        // Each iteration writes only its own slot of the array, so the parallel reads share no
        // state.
        System.Threading.Tasks.Parallel.For(0, files.Length, i =>
        {
            string text;
            try
            {
                text = File.ReadAllText(files[i]);
            }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException)
            {
                read[i] = new Parsed(files[i], null, new HMProfileLoadIssue(files[i], null, "$",
                    "the file cannot be read: " + e.Message, HMProfileLoadIssueKind.Refused));
                return;
            }

            read[i] = Parse(files[i], text);
        });

        // Assemble walks the array in index order, so a parallel finishing order never changes
        // which file claims an id.
        var db = Assemble(read, modelIssues);
        db.ResolveAll(registry, outsideCatalog: true);
        return db;
    }

    /// <summary>
    /// Loads profiles from already-read texts against <paramref name="registry"/>. A read
    /// failure is the caller's to report, so this never reaches the filesystem.
    /// </summary>
    internal static ProfileDatabase LoadTexts(
        IReadOnlyList<(string File, string Text)> files, ModelRegistry registry)
    {
        var read = new Parsed[files.Count];
        for (int i = 0; i < files.Count; i++)
        {
            read[i] = Parse(files[i].File, files[i].Text);
        }

        var db = Assemble(read);
        db.ResolveAll(registry, outsideCatalog: true);
        return db;
    }

    /// <summary>
    /// Resolves every loaded profile against <paramref name="registry"/>; a profile whose
    /// resolution fails is refused, and the kept texts are dropped once resolution is done.
    /// </summary>
    private void ResolveAll(ModelRegistry registry, bool outsideCatalog)
    {
        // Set before resolving, so it holds even if every profile is refused.
        Registry = registry;

        // Resolve every profile's models once, here, in parallel: each is judged on its own.
        // A model that cannot be supported refuses its own file and names it, so the catalog
        // loads around it.
        var refused = new List<ControllerProfile>();
        // One slot per profile, so the parallel resolves never write to the same place. Issues are
        // added afterwards in one pass, in id order.
        var failed = new Exception[_profiles.Count];
        System.Threading.Tasks.Parallel.For(0, _profiles.Count, i =>
        {
            ControllerProfile p = _profiles[i];
            p.Registry = registry;
            p.OutsideCatalog = outsideCatalog;
            try
            {
                p.ResolvedCache = ModelRegistry.Resolve(p, registry, outsideCatalog);
            }
            catch (Exception e)
            {
                failed[i] = e;
            }
        });
        for (int i = 0; i < _profiles.Count; i++)
        {
            ControllerProfile p = _profiles[i];
            if (failed[i] is { } fault)
            {
                (string loc, string detail) = ProfileDefects.LocateAny(fault);
                // A profile without its text keeps the location as the bare path.
                if (_texts.TryGetValue(p, out string? This))
                {
                    loc = ProfileDefects.Spell(This, loc);
                }
                _issues.Add(new HMProfileLoadIssue(p.SourceFile ?? p.Id, p.Id, loc, detail, HMProfileLoadIssueKind.Refused));
                refused.Add(p);
                continue;
            }
            // A model problem is reported but does not refuse the profile: it stays loaded.
            ResolvedModel r = p.ResolvedCache;
            if (r.Problem != null)
            {
                // The wording places itself where the text is: the profile's own, or the
                // file of the model that refused.
                string spot = r.ProblemPath;
                if (r.ProblemFile == null && _texts.TryGetValue(p, out string? text))
                {
                    spot = ProfileDefects.Spell(text, spot);
                }
                else if (r.ProblemFile != null && File.Exists(r.ProblemFile))
                {
                    try
                    {
                        spot = ProfileDefects.Spell(File.ReadAllText(r.ProblemFile), spot);
                    }
                    catch (Exception e) when (e is IOException or UnauthorizedAccessException)
                    {
                        // The wording stays as the comparison produced it.
                    }
                }
                _issues.Add(new HMProfileLoadIssue(
                    r.ProblemFile ?? p.SourceFile ?? p.Id, p.Id, spot, r.Problem,
                    HMProfileLoadIssueKind.ModelProblem));
            }
        }

        // Removed only after the loop, so the indexes into failed stay aligned with _profiles.
        foreach (ControllerProfile p in refused)
        {
            _profiles.Remove(p);
        }
        _texts.Clear();

        foreach (ControllerProfile p in _profiles)
        {
            p.ForgetCompiled();
        }
    }

    /// <summary>One file, as far as comes from holding its bytes.</summary>
    internal readonly record struct Parsed(
        string File, ControllerProfile? Profile, HMProfileLoadIssue? Issue, string? Text = null);

    /// <summary>
    /// Deserializes one profile file. A profile that is refused comes back as the issue that
    /// refused it.
    /// </summary>
    internal static Parsed Parse(string file, string text) => Parse(file, text, builtIn: false);

    /// <summary>
    /// Deserializes one profile file. <paramref name="builtIn"/> marks HIDMaestro's own
    /// catalog, whose model programs are not checked at load.
    /// </summary>
    internal static Parsed Parse(string file, string text, bool builtIn)
    {
        ControllerProfile? profile;
        JsonDocument? doc = null;
        try
        {
            // A false positive only costs the slower full-document path. A false negative would
            // skip ReadModelGroups.
            if (MayHoldModelGroup(text))
            {
                // Model groups need the whole document to read their key labels.
                doc = JsonDocument.Parse(text, ProfilePrograms.DocumentOptions);
                profile = doc.RootElement.Deserialize(HMJsonContext.Default.ControllerProfile);
            }
            else
            {
                profile = JsonSerializer.Deserialize(text, HMJsonContext.Default.ControllerProfile);
            }
        }
        catch (Exception e)
        {
            // The using below is never reached on this path, so the document is released here.
            doc?.Dispose();
            // A malformed file names its own defect. A file whose id key holds no usable id
            // is set aside as not a profile.
            (string? id, bool hasId) = PeekId(text);
            // An id key holding a non-string or an empty string marks a file that is not a
            // profile. With no id key, or unreadable JSON, the parse error itself is reported.
            if (hasId && id is null)
            {
                return new Parsed(file, null, NotAProfile(file));
            }
            (string loc, string detail) = ProfileDefects.LocateAny(e);
            return new Parsed(file, null,
                new HMProfileLoadIssue(file, id, ProfileDefects.Spell(text, loc), detail, HMProfileLoadIssueKind.Refused));
        }
        // A null doc is allowed here: using on null does nothing.
        using (doc)
        {
            // Anything that does not turn this file into a working profile is set aside
            // whole, never repaired.
            if (profile is null || string.IsNullOrEmpty(profile.Id))
            {
                return new Parsed(file, null, NotAProfile(file));
            }

            profile.SourceFile = file;
            try
            {
                if (doc is not null)
                {
                    profile.ReadModelGroups(doc.RootElement);
                }
                profile.ValidateAtLoad(checkModelPrograms: !builtIn);
            }
            catch (Exception e)
            {
                // The text finds the part of the file the reader stopped at.
                (string loc, string detail) = ProfileDefects.LocateAny(e);
                return new Parsed(file, null,
                    new HMProfileLoadIssue(file, profile.Id, ProfileDefects.Spell(text, loc), detail, HMProfileLoadIssueKind.Refused));
            }
        }
        // The text comes back only with a kept profile, for placing later issues.
        return new Parsed(file, profile, null, text);
    }

    /// <summary>
    /// Whether the text could carry a model group: it names one of the quoted group labels,
    /// or holds a JSON escape that could spell one. Every other text deserializes directly.
    /// </summary>
    private static bool MayHoldModelGroup(string text)
    {
        // Any escape sends the file to the full-document path, because a label spelled with
        // escapes would not match the plain search below.
        if (text.Contains("\\u", StringComparison.Ordinal))
        {
            return true;
        }
        foreach (string label in s_quotedGroupKeys)
        {
            // Case-insensitive, which widens the net. A wider net is always the cheaper mistake.
            if (text.Contains(label, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }
        return false;
    }

    private static HMProfileLoadIssue NotAProfile(string file) =>
        new(file, null, "$.id", "the file has no id, so it is not a profile", HMProfileLoadIssueKind.NotAProfile);

    /// <summary>
    /// The id a malformed file still carries as text, and whether it has an id key at all.
    /// </summary>
    private static (string? Id, bool HasIdKey) PeekId(string text)
    {
        // More lenient than a bare parse, so the id can still be read from a file with comments or
        // trailing commas.
        try
        {
            using JsonDocument doc = JsonDocument.Parse(text, new JsonDocumentOptions
            {
                CommentHandling = JsonCommentHandling.Skip,
                AllowTrailingCommas = true
            });
            // A non-object root has no id key, so the caller reports the parse error.
            if (doc.RootElement.ValueKind != JsonValueKind.Object)
            {
                return (null, false);
            }
            foreach (JsonProperty p in doc.RootElement.EnumerateObject())
            {
                // Only the first property named id, in any case, is looked at.
                if (string.Equals(p.Name, "id", StringComparison.OrdinalIgnoreCase))
                {
                    return (p.Value.ValueKind == JsonValueKind.String && p.Value.GetString() is { Length: > 0 } id
                        ? id : null, true);
                }
            }
            return (null, true);
        }
        catch (JsonException)
        {
            // Unparseable text reports as having no id key, so the caller reports the parse error.
            return (null, false);
        }
    }

    private static ProfileDatabase Assemble(Parsed[] read,
        List<HMProfileLoadIssue>? priorIssues = null)
    {
        var db = new ProfileDatabase();
        if (priorIssues is not null)
        {
            db._issues.AddRange(priorIssues);
        }
        // Case-insensitive: "Pad" and "pad" collide, and the issue names the file that claimed the
        // id first.
        var seen = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach ((string file, ControllerProfile? p, HMProfileLoadIssue? issue, string? text) in read)
        {
            if (issue is not null)
            {
                db._issues.Add(issue);
                continue;
            }
            // A later file with an id already loaded is refused: the first file claims the id.
            if (seen.TryGetValue(p!.Id, out string? earlier))
            {
                db._issues.Add(new HMProfileLoadIssue(file, p.Id,
                    text is null ? "$.id" : ProfileDefects.Spell(text, "$.id"),
                    $"the id '{p.Id}' is already loaded from {earlier}. Give the profile an id of its own.",
                    HMProfileLoadIssueKind.Refused));
                continue;
            }

            seen[p.Id] = file;
            db._profiles.Add(p);
            // The text is kept until resolution is done (ResolveAll).
            if (text is not null)
            {
                db._texts[p] = text;
            }
        }
        // Sorted only after ids are claimed: file order decides which duplicate is kept, and id
        // order decides where it sits.
        db._profiles.Sort((a, b) => string.Compare(a.Id, b.Id, StringComparison.Ordinal));
        return db;
    }

    /// <summary>
    /// A catalog profile by id. Throws while the catalog's own load is running and nothing
    /// is cached yet.
    /// </summary>
    internal static ControllerProfile? EmbeddedProfile(string id)
    {
        // The flag flows into the parallel workers the load starts. A lookup from inside a parse
        // or resolve therefore throws, instead of re-entering the load or waiting on the lock the
        // load holds. Other threads never see it set, so they wait on the lock.
        if (s_loadingEmbedded.Value && s_cachedEmbedded is null)
        {
            throw new InvalidOperationException(
                $"Profile '{id}' was looked up in the catalog while the catalog loads. " +
                "A check that runs at load reads the profile's own keys, not the catalog's registry.");
        }

        return LoadEmbedded()._byId.TryGetValue(id, out ControllerProfile? p) ? p : null;
    }

    private static readonly object s_cachedEmbeddedLock = new();
    private static ProfileDatabase? s_cachedEmbedded;

    public static ProfileDatabase LoadEmbedded()
    {
        // Once built, lookups skip the lock.
        if (s_cachedEmbedded is not null)
        {
            return s_cachedEmbedded;
        }

        lock (s_cachedEmbeddedLock)
        {
            if (s_cachedEmbedded is not null)
            {
                return s_cachedEmbedded;
            }
            // Reset in the finally. A load that throws leaves the cache null, so the next call
            // loads again.
            s_loadingEmbedded.Value = true;
            try
            {
                s_cachedEmbedded = LoadEmbeddedFresh();
            }
            finally
            {
                s_loadingEmbedded.Value = false;
            }
            return s_cachedEmbedded;
        }
    }

    private static ProfileDatabase LoadEmbeddedFresh()
    {
        Assembly asm = typeof(ProfileDatabase).Assembly;
        string prefix = "HIDMaestro.Profiles.";

        // `schema.json` is metadata, not a profile.
        string[] names = [.. asm.GetManifestResourceNames()
            .Where(n => n.StartsWith(prefix, StringComparison.Ordinal)
                     && n.EndsWith(".json", StringComparison.OrdinalIgnoreCase)
                     && !n.Equals(prefix + "schema.json", StringComparison.OrdinalIgnoreCase))
            .OrderBy(n => n, StringComparer.Ordinal)];
        var read = new Parsed[names.Length];
        // Read as texts up front, so the parse order can look at each text first.
        string[] texts = new string[names.Length];
        for (int i = 0; i < names.Length; i++)
        {
            using Stream? rs = asm.GetManifestResourceStream(names[i]);
            // Its text stays null and becomes a Refused issue below.
            if (rs is null)
            {
                continue;
            }
            using var sr = new StreamReader(rs);
            texts[i] = sr.ReadToEnd();
        }

        // Files that may hold model groups are the expensive ones, so they are parsed first;
        // the results still build in the order the list fixed, which decides which file of
        // two that share an id is refused, and which of the two is kept.
        {
            // The load-balancing partitioner hands out work a little at a time, so the expensive
            // files at the front spread across threads instead of falling into one static range.
            System.Threading.Tasks.Parallel.ForEach(System.Collections.Concurrent.Partitioner.Create(
                [.. Enumerable.Range(0, names.Length)
                    .OrderBy(i => texts[i] is not null && MayHoldModelGroup(texts[i]) ? 0 : 1)
                    .ThenBy(i => i)], true),
                i =>
            {
                // For example, a resource "HIDMaestro.Profiles.x.json" is labelled
                // "catalog:x.json".
                string label = CatalogLabel + names[i][prefix.Length..].Replace('\\', '/');
                read[i] = texts[i] is { } text
                    ? Parse(label, text, builtIn: true)
                    : new Parsed(label, null, new HMProfileLoadIssue(label, null, "$", "the embedded resource cannot be opened",
                        HMProfileLoadIssueKind.Refused));
            });
        }

        var db = Assemble(read);

        // The catalog profiles' models resolve against the models HIDMaestro itself carries.
        db.ResolveAll(ModelRegistry.ForCatalog(db._profiles), outsideCatalog: false);

        // Built once per process: every later lookup asks a prebuilt table.
        foreach (ControllerProfile p in db._profiles)
        {
            // Filled after ResolveAll, so only profiles that survived resolution can be looked up.
            db._byId[p.Id] = p;
        }

        return db;
    }

    /// <summary>
    /// The prefix of the source label a catalog profile carries.
    /// </summary>
    internal const string CatalogLabel = "catalog:";
}
