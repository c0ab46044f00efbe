using System.IO;
using System.Text.Json;
using PadForge.Common.Input;
using PadForge.Resources.Strings;
using PadForge.Services;

namespace PadForge.Common.ConfigImport;

/// <summary>
/// Imports another tool's configuration file as a profile: reads the file, picks the translator by
/// its extension or content, runs it, and adds the translated profile to the saved profiles. A file
/// no translator takes, or that does not parse, comes back refused with its reason.
/// </summary>
internal static class ForeignProfileImport
{
    /// <summary>Reads and translates the file at <paramref name="path"/>.</summary>
    public static ForeignImportResult Read(string path)
    {
        string text;
        try { text = File.ReadAllText(path); }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException or NotSupportedException)
        {
            return ForeignImportResult.Refuse(ForeignConfigKind.Rewasd, nameof(Strings.Import_Tr_FileUnreadable));
        }
        return Translate(text, path);
    }

    /// <summary>Translates a file's text; <paramref name="path"/> names the file (its extension picks
    /// the translator, its name the profile).</summary>
    public static ForeignImportResult Translate(string text, string path)
    {
        JsonDocument document;
        try { document = JsonDocument.Parse(text); }
        catch (JsonException)
        {
            return ForeignImportResult.Refuse(ForeignConfigKind.Rewasd, nameof(Strings.Import_Tr_FileUnreadable));
        }
        using (document)
        {
            if (KindOf(path, document.RootElement) != ForeignConfigKind.Rewasd)
                return ForeignImportResult.Refuse(ForeignConfigKind.Rewasd, nameof(Strings.Import_Tr_FileNotConfig));
            return RewasdTranslator.Translate(document.RootElement, path);
        }
    }

    /// <summary>A `.rewasd` file, or a JSON object carrying a reWASD schema version, is a reWASD
    /// profile; null for anything else.</summary>
    private static ForeignConfigKind? KindOf(string path, JsonElement root)
    {
        if (string.Equals(Path.GetExtension(path), ".rewasd", StringComparison.OrdinalIgnoreCase))
            return ForeignConfigKind.Rewasd;
        return root.ValueKind == JsonValueKind.Object && root.TryGetProperty("schemaVersion", out _) ? ForeignConfigKind.Rewasd : null;
    }

    /// <summary>Adds the profile to the saved profiles under a name no other profile has, and returns
    /// that name.</summary>
    public static string Add(ProfileData profile)
    {
        profile.Name = SettingsManager.UniqueProfileName(profile.Name);
        SettingsManager.Profiles.Add(profile);
        return profile.Name;
    }
}
