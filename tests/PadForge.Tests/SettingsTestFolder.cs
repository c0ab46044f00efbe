using PadForge.Common.Input;

namespace PadForge.Tests;

/// <summary>The tests that share the static settings run one at a time.</summary>
[CollectionDefinition(Name, DisableParallelization = true)]
public sealed class SettingsCollectionDefinition
{
    public const string Name = "Settings";
}

/// <summary>A temporary folder for a settings file, deleted afterwards; the shared settings start empty.</summary>
public sealed class SettingsTestFolder : IDisposable
{
    public string Folder { get; } = Directory.CreateTempSubdirectory("padforge-settings-").FullName;
    public string File => Path.Combine(Folder, "PadForge.xml");

    public SettingsTestFolder() => SettingsManager.Clear();

    public void Dispose()
    {
        SettingsManager.Clear();
        try { Directory.Delete(Folder, recursive: true); } catch (IOException) { }
    }
}
