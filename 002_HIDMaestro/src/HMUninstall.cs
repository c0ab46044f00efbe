using HIDMaestro.Internal.Uninstall;

namespace HIDMaestro;

/// <summary>What an uninstall takes along.</summary>
public sealed class HMUninstallOptions
{
    /// <summary>Also remove the USB/IP client driver, which other USB/IP software may share.</summary>
    public bool IncludeUsbip { get; init; }
}

/// <summary>What became, or would become, of one item.</summary>
public enum HMUninstallOutcome
{
    /// <summary>A preview: the item would be removed.</summary>
    WouldRemove,
    /// <summary>The item was removed.</summary>
    Removed,
    /// <summary>The item stays: it is shared with software the uninstall leaves alone.</summary>
    KeptShared,
    /// <summary>The item could not be read (preview) or removed (run); the reason says why.</summary>
    Failed,
}

/// <summary>How an uninstall ended, or would end.</summary>
public enum HMUninstallStatus
{
    /// <summary>Everything was removed (a preview: nothing stands in the way).</summary>
    Removed,
    /// <summary>Everything was removed; Windows finishes removing a driver at the next restart.</summary>
    RestartRequired,
    /// <summary>Nothing was removed: other programs use HIDMaestro (<see cref="HMUninstallReport.RunningPrograms"/>).</summary>
    Blocked,
    /// <summary>A preview found other programs using HIDMaestro, or another removal is already under way.</summary>
    Busy,
    /// <summary>The removal ran, but an item is still there afterwards.</summary>
    VerifyFailed,
}

/// <summary>One item of an uninstall: what it is, where it is, what became of it and why.</summary>
public sealed class HMUninstallEntry
{
    internal HMUninstallEntry(string kind, string location, HMUninstallOutcome outcome, string? reason = null)
    {
        Kind = kind;
        Location = location;
        Outcome = outcome;
        Reason = reason;
    }

    /// <summary>What the item is: a device, a driver package, a registry key, …</summary>
    public string Kind { get; }

    /// <summary>Where it is: an instance id, a published INF name, a registry path, a folder.</summary>
    public string Location { get; }

    public HMUninstallOutcome Outcome { get; }

    /// <summary>Why it stays or failed; null when there is nothing to say.</summary>
    public string? Reason { get; }

    internal HMUninstallEntry With(HMUninstallOutcome outcome, string? reason = null) => new(Kind, Location, outcome, reason);

    public override string ToString() => $"{Kind} {Location}: {Outcome}" + (Reason is null ? "" : $" ({Reason})");
}

/// <summary>A running program that uses HIDMaestro.</summary>
public sealed class HMRunningProgram
{
    internal HMRunningProgram(string? imagePath, int processId)
    {
        ImagePath = imagePath;
        ProcessId = processId;
    }

    /// <summary>The program's file, or null when its record names none.</summary>
    public string? ImagePath { get; }

    public int ProcessId { get; }

    public override string ToString() => $"{ImagePath ?? "?"} (process {ProcessId})";
}

/// <summary>The result of <see cref="HMUninstall.Preview"/> or <see cref="HMUninstall.Run"/>.</summary>
public sealed class HMUninstallReport
{
    internal HMUninstallReport(bool isPreview, HMUninstallStatus status, IReadOnlyList<HMUninstallEntry> entries,
        IReadOnlyList<HMRunningProgram> runningPrograms)
    {
        IsPreview = isPreview;
        Status = status;
        Entries = entries;
        RunningPrograms = runningPrograms;
    }

    /// <summary>True for a preview, which changes nothing.</summary>
    public bool IsPreview { get; }

    public HMUninstallStatus Status { get; }

    /// <summary>Every item found, in the order the removal takes them.</summary>
    public IReadOnlyList<HMUninstallEntry> Entries { get; }

    /// <summary>The other programs that use HIDMaestro now.</summary>
    public IReadOnlyList<HMRunningProgram> RunningPrograms { get; }
}

/// <summary>
/// Removes HIDMaestro from the machine: its devices, driver packages, records and staged files
/// (and, if asked, the USB/IP client driver). Nothing is removed while another program uses it.
/// </summary>
public static class HMUninstall
{
    /// <summary>Lists what <see cref="Run"/> would remove and what it would keep, changing nothing.</summary>
    public static HMUninstallReport Preview(HMUninstallOptions? options = null) =>
        Uninstaller.Preview(UninstallMachine.Current, options ?? new HMUninstallOptions());

    /// <summary>Removes HIDMaestro, then checks that everything it removed is gone.</summary>
    public static HMUninstallReport Run(HMUninstallOptions? options = null) =>
        Uninstaller.Run(UninstallMachine.Current, options ?? new HMUninstallOptions());
}
