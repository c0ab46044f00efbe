/*
 * Holds one profile slot's id, active flag, name, executable lists and per-family slot counts for
 * the profile tab bar. Setting either executable field raises change notices for the properties
 * computed from it, and those getters re-split the pipe-delimited path string on every read.
 * HasNoSlots is re-announced only from the TopologyLabel setter, so bindings refresh it when that
 * label is set.
 */
using System.IO;
using CommunityToolkit.Mvvm.ComponentModel;
using PadForge.Resources.Strings;

namespace PadForge.ViewModels;

/// <summary>
/// Lightweight view model for a profile slot displayed in the profile tab bar.
/// </summary>
public partial class ProfileListItem : ObservableObject
{
    /// <summary>
    /// Reserved id marking the built-in default profile; IsDefault compares Id against it.
    /// </summary>
    public const string DefaultProfileId = "__default__";

    [ObservableProperty] private string _id;
    [ObservableProperty] private bool _isActive;
    [ObservableProperty] private string _name;

    [ObservableProperty] private string _executables;

    /// <summary>Pipe-delimited original paths, e.g. "C:\games\Foo\foo.exe|D:\other\foo.exe".</summary>
    [ObservableProperty] private string _executablePaths;

    public ProfileListItem()
    {
    }

    /// <summary>
    /// Ordinal string equality, so a null Id gives false.
    /// </summary>
    public bool IsDefault => Id == DefaultProfileId;

    /// <summary>
    /// Falls back to an empty string rather than null when Name is unset.
    /// </summary>
    public override string ToString() => Name ?? string.Empty;

    /// <summary>
    /// Generated hook that runs after Executables changes; it notifies the two properties built
    /// from that field so bindings re-read them.
    /// </summary>
    partial void OnExecutablesChanged(string value)
    {
        OnPropertyChanged(nameof(HasExecutables));
        OnPropertyChanged(nameof(AutoSwitchRuleSummary));
    }

    /// <summary>
    /// Same pattern for the four properties derived from ExecutablePaths.
    /// </summary>
    partial void OnExecutablePathsChanged(string value)
    {
        OnPropertyChanged(nameof(FirstExecutablePath));
        OnPropertyChanged(nameof(FirstExecutableName));
        OnPropertyChanged(nameof(SecondExecutableName));
        OnPropertyChanged(nameof(ExtraExecutablesSuffix));
    }

    /// <summary>The first full executable path from <see cref="ExecutablePaths"/> (before the pipe delimiter).</summary>
    public string FirstExecutablePath
    {
        get
        {
            if (string.IsNullOrEmpty(_executablePaths))
                return null;
            // Empty segments and surrounding whitespace are dropped, so "a.exe| |b.exe" yields two
            // parts.
            string[] parts = _executablePaths.Split('|', System.StringSplitOptions.RemoveEmptyEntries | System.StringSplitOptions.TrimEntries);
            return parts.Length > 0 ? parts[0] : null;
        }
    }

    /// <summary>Just the file name of the first executable path, for display.</summary>
    public string FirstExecutableName
    {
        get
        {
            if (string.IsNullOrEmpty(_executablePaths))
                return null;
            string[] parts = _executablePaths.Split('|', System.StringSplitOptions.RemoveEmptyEntries | System.StringSplitOptions.TrimEntries);
            // Example: "C:\games\Foo\foo.exe|D:\x\bar.exe" gives "foo.exe".
            return parts.Length > 0 ? Path.GetFileName(parts[0]) : null;
        }
    }

    public string SecondExecutableName
    {
        get
        {
            if (string.IsNullOrEmpty(_executablePaths))
                return null;
            string[] parts = _executablePaths.Split('|', System.StringSplitOptions.RemoveEmptyEntries | System.StringSplitOptions.TrimEntries);
            // Null when fewer than two non-empty paths remain after splitting.
            return parts.Length > 1 ? Path.GetFileName(parts[1]) : null;
        }
    }

    public string ExtraExecutablesSuffix
    {
        get
        {
            if (string.IsNullOrEmpty(_executablePaths))
                return null;
            string[] parts = _executablePaths.Split('|', System.StringSplitOptions.RemoveEmptyEntries | System.StringSplitOptions.TrimEntries);
            // Counts entries beyond the two shown by name: four paths give "+2", while two or
            // fewer give null.
            return parts.Length > 2 ? $"+{parts.Length - 2}" : null;
        }
    }

    public bool HasExecutables => !string.IsNullOrEmpty(_executables);

    /// <summary>
    /// Full comma-separated auto-switch rule for display/tooltips.
    /// </summary>
    public string AutoSwitchRuleSummary =>
        !string.IsNullOrEmpty(_executables)
            ? string.Format(Strings.Instance.Profiles_AutoSwitchRule_Format, _executables)
            : string.Empty;

    /// <summary>Re-query culture-dependent computed text.</summary>
    internal void RaiseCultureDependentText() => OnPropertyChanged(nameof(AutoSwitchRuleSummary));

    public string TopologyLabel
    {
        get => _topologyLabel;
        set
        {
            // SetProperty returns true only when the value actually differs, so HasNoSlots is not
            // re-raised on identical assignments.
            if (SetProperty(ref _topologyLabel, value))
                OnPropertyChanged(nameof(HasNoSlots));
        }
    }

    /// <summary>
    /// True only when all seven family counts are zero.
    /// </summary>
    public bool HasNoSlots => XboxCount == 0 && PlayStationCount == 0
        && ExtendedCount == 0 && MidiCount == 0 && KbmCount == 0 && NintendoCount == 0 && VrCount == 0;

    // === Slot Counts ===

    [ObservableProperty] private int _xboxCount;
    /// <summary>
    /// Backs PlayStationCount, which is declared by hand below instead of generated; setting it
    /// raises PropertyChanged for PlayStationCount only.
    /// </summary>
    private int _playstationCount;
    [ObservableProperty] private int _extendedCount;
    [ObservableProperty] private int _midiCount;
    [ObservableProperty] private int _kbmCount;
    [ObservableProperty] private int _nintendoCount;
    [ObservableProperty] private int _vrCount;
    private string _topologyLabel;

    public int PlayStationCount
    {
        get => _playstationCount;
        set => SetProperty(ref _playstationCount, value);
    }
}
