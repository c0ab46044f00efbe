using System;

namespace PadForge.Common.Input.Peripherals;

/// <summary>
/// Tracks whether a vendor program is installed and running without re-reading the running programs on
/// every poll: the running process ids are compared with those of the last snapshot, and the image names
/// are read again only when the ids changed.
/// </summary>
internal sealed class VendorProgramWatch
{
    private readonly System.Func<PeripheralPresence> _installed;
    private readonly System.Func<uint[]> _processIds;
    private readonly System.Func<System.Collections.Generic.List<string>> _imageNames;

    private readonly object _sync = new();

    private uint[]? _seen;
    private int _snapshots; // image-name snapshots taken; read through Snapshots

    public VendorProgramWatch() : this(installed: null, processIds: null, imageNames: null) { }

    // Every source is injectable, so the dedup and failure paths can run against synthetic sources.
    internal VendorProgramWatch(
        System.Func<PeripheralPresence>? installed, System.Func<uint[]>? processIds, System.Func<System.Collections.Generic.List<string>?>? imageNames)
    {
        _installed = installed ?? PeripheralPresence.ReadInstalled;
        _processIds = processIds ?? RunningProcesses.ProcessIds;
        _imageNames = imageNames ?? RunningProcesses.ImageNames;
    }

    /// <summary>
    /// Incremented under the lock but read without it, hence the volatile read.
    /// </summary>
    internal int Snapshots => System.Threading.Volatile.Read(ref _snapshots);

    public PeripheralPresence Read(PeripheralPresence last)
    {
        var installed = _installed();
        // Read always takes a new snapshot without comparing ids, and the install check runs
        // outside the lock.
        lock (_sync)
            return PeripheralPresence.WithSnapshot(installed, Snapshot(Ids()), last);
    }

    /// <summary>
    /// Refreshes the running-program names of <paramref name="current"/>, reading them again only when
    /// the running process ids differ from those of the last snapshot. Returns null for a null input.
    /// </summary>
    public PeripheralPresence? ReadRunning(PeripheralPresence? current)
    {
        if (current is null) return null;

        lock (_sync)
        {
            var ids = Ids();
            // Reuse needs both a valid id list and a prior successful snapshot; failed or empty id
            // reads never match, so the names are read again.
            if (ids is not null && _seen is not null && ids.AsSpan().SequenceEqual(_seen))
                return current;
            return PeripheralPresence.WithSnapshot(current, Snapshot(ids), current);
        }
    }

    private uint[]? Ids()
    {
        try
        {
            var ids = _processIds();
            // An empty id list is treated like a failed read, so it can never match a remembered
            // list.
            return ids is null or { Length: 0 } ? null : ids;
        }
        catch
        {
            return null;
        }
    }

    private System.Collections.Generic.List<string>? Snapshot(uint[]? ids)
    {
        System.Collections.Generic.List<string>? names;
        try
        {
            names = _imageNames();
        }
        catch // a failed read must not abort enumeration, and must leave the read redone next time
        {
            names = null;
        }

        // Counts every attempt, including failed ones.
        System.Threading.Interlocked.Increment(ref _snapshots);
        // Ids are remembered only when the names were read, so a failed read leaves _seen null and
        // the next ReadRunning reads the names again even if the ids are unchanged.
        _seen = names is null ? null : ids;
        return names;
    }
}

/// <summary>
/// The running executables' names and process ids, taken from the running process list.
/// </summary>
internal static class RunningProcesses
{
    /// <summary>The running executable names, or null when the snapshot fails.</summary>
    internal static System.Collections.Generic.List<string>? ImageNames()
    {
        var entries = RunningProcessList.Read();
        if (entries is null) return null;

        var names = new System.Collections.Generic.List<string>(entries.Count);
        foreach (var entry in entries)
        {
            var name = entry.FileName;
            if (!string.IsNullOrEmpty(name))
                names.Add(name);
        }
        return names;
    }

    /// <summary>Every running process id.</summary>
    internal static uint[]? ProcessIds() => RunningProcessList.Ids();
}

/// <summary>What the watch reads first: the vendor SDKs installed on this machine.</summary>
internal sealed partial class PeripheralPresence
{
    /// <summary>The installed SDKs, no programs running.</summary>
    public static PeripheralPresence ReadInstalled() => new()
    {
        AsusAuraSdk = Safe(AuraSdkNative.Registered),
        CorsairIcueSdk = Safe(PadForge.Services.IcueSdkNative.Installed),
        MsiMysticLightSdk = Safe(MysticLightNative.Installed),
    };

    private static bool Safe(Func<bool> check)
    {
        try { return check(); }
        catch (Exception) { return false; }
    }
}
