namespace PadForge.Common.Input.Falcon;

internal sealed record FalconSweepStatus(
    string LibraryReason, string LibraryPath, string SdkVersion, string SdkRoot,
    int InUse, string[] NodeDrivers, string DriverPackage,
    bool PickNotLoaded = false, int OwnDriverNodes = 0, string OpenError = null)
{
    /// <summary>An empty string is a node no driver claims.</summary>
    public bool HasDriverlessNode => System.Array.IndexOf(NodeDrivers, string.Empty) >= 0;
    public string OtherDrivers => string.Join(", ", System.Array.FindAll(NodeDrivers, d => d.Length > 0));

    public static readonly FalconSweepStatus None = new("missing", "", "", null, 0, [], null);
}

/// <summary>A loaded native library with its path and SDK version.</summary>
internal sealed record FalconLibrary(PadForge.Engine.Common.ForceDimension.IFalconLink Link, string Path, string Version);

/// <summary>Owns the native library: loads it lazily, retries after a cooldown on a miss, and stages a changed pick for a swap.</summary>
internal static class FalconRuntime
{
    /// <summary>
    /// Guards the library, the stage, the pending flag, the backoff and the reason, and serialises
    /// loads.
    /// </summary>
    private static readonly object _libraryLock = new();
    private static string _reason = "missing";
    private const int LoadRetryMs = 30000;
    private static volatile bool _enabled;
    /// <summary>Bumped when Enabled changes, so readers can tell the answer changed.</summary>
    private static int _version;
    /// <summary>The library path the user picked; null is the installed one.</summary>
    private static volatile string _picked;
    private static FalconLibrary _library;
    private static long _nextLoad;
    /// <summary>Test seam, null in the product. Swaps the own loader for a
    /// scripted one.</summary>
    private static volatile System.Func<string, FalconLibrary> _loaderForTest;
    private static bool _pickPending;
    private static FalconLibrary _staged;

    /// <summary>True while a test owns the library.</summary>
    internal static bool ScriptedForTest => _loaderForTest != null;

    internal static void UseLoaderForTest(System.Func<string, FalconLibrary> loader)
    {
        // Clears all state so the next Acquire loads straight through the scripted loader.
        lock (_libraryLock)
        {
            _loaderForTest = loader;
            _staged = null;
            _library = null;
            _pickPending = false;
            _reason = "missing";
            _nextLoad = 0;
            _status = FalconSweepStatus.None;
        }
    }

    private static FalconLibrary Load(string picked, out string reason)
    {
        // Read once, since the volatile field can change between the check and the call.
        var scripted = _loaderForTest;
        if (scripted != null)
        {
            var fake = scripted(picked);
            // A scripted loader that returns null reports the reason "load".
            reason = fake == null ? "load" : string.Empty;
            return fake;
        }

        var native = PadForge.Engine.Common.ForceDimension.ForceDimensionLibrary.TryLoad(picked, out reason);
        if (native == null)
        {
            return null;
        }

        reason = string.Empty;
        return new FalconLibrary(native, native.Path, native.SdkVersion);
    }

    public static bool Enabled
    {
        get => _enabled;
        set
        {
            if (_enabled == value)
            {
                return;
            }
            _enabled = value;
            // Bumped only on a real change, so readers comparing Version see no false changes.
            System.Threading.Interlocked.Increment(ref _version);
        }
    }

    public static int Version => System.Threading.Volatile.Read(ref _version);

    public static string PickedLibrary
    {
        get => _picked;
        set
        {
            // The comparison ignores case, so a pick that differs only in case is no change. Two
            // nulls count as equal.
            if (string.Equals(_picked, value, System.StringComparison.OrdinalIgnoreCase))
            {
                return;
            }
            _picked = value;
            lock (_libraryLock)
            {
                // With nothing loaded yet, clearing the backoff lets the next Acquire load the new
                // pick at once. Otherwise StagePick loads it later.
                if (_library == null)
                {
                    _nextLoad = 0;
                    return;
                }
                _pickPending = true;
            }
        }
    }

    /// <summary>Loads a changed pick and stages it for the swap. True while a
    /// library is staged.</summary>
    public static bool StagePick()
    {
        lock (_libraryLock)
        {
            if (!_pickPending)
            {
                // Nothing new was picked, so this reports whether an earlier stage still waits for
                // the swap.
                return _staged != null;
            }
            _pickPending = false;
            _staged = null;
            if (_library == null)
            {
                return false;
            }
            // Read once so the checks below compare against the same pick that was loaded.
            var picked = _picked;
            var attempt = Load(picked, out var reason);
            // The loader can return a copy other than the one picked. That counts as a failure,
            // and the current library stays. With no pick, any path is accepted.
            if (attempt == null || (picked != null && !SamePath(attempt.Path, picked)))
            {
                var why = attempt == null ? reason : "another copy loaded in its place";
                PadForge.Engine.SdlDiagLog.WriteLine($"Falcon: {picked ?? "the installed library"} did not load ({why}), so {_library.Path} stays.");
                return false;
            }
            if (SamePath(attempt.Path, _library.Path))
            {
                // Already the library in use: no stage, no swap.
                return false;
            }
            _staged = attempt;
            return true;
        }
    }

    /// <summary>Makes the staged library the current one.</summary>
    public static void SwapToStaged()
    {
        lock (_libraryLock)
        {
            if (_staged == null)
            {
                return;
            }
            _library = _staged;
            _staged = null;
            PadForge.Engine.SdlDiagLog.WriteLine("Falcon: switched to the library at " + _library.Path);
        }
    }

    public static bool PickNotLoaded
    {
        get
        {
            lock (_libraryLock)
            {
                // True when the library in use is not the pick and no stage is waiting to replace
                // it.
                return _library != null && _picked != null && _staged == null
                    && !SamePath(_library.Path, _picked);
            }
        }
    }

    private static bool SamePath(string a, string b)
    {
        // GetFullPath throws on a null or malformed path. In that case the raw strings are
        // compared instead.
        try
        {
            return string.Equals(
                System.IO.Path.GetFullPath(a), System.IO.Path.GetFullPath(b),
                System.StringComparison.OrdinalIgnoreCase);
        }
        catch (System.Exception)
        {
            return string.Equals(a, b, System.StringComparison.OrdinalIgnoreCase);
        }
    }
    private static volatile FalconSweepStatus _status = FalconSweepStatus.None;

    /// <summary>One snapshot for diag, support and UI, so the three cannot disagree.</summary>
    public static FalconSweepStatus Status
    {
        get => _status;
        // Null becomes None, so readers never see a null status.
        set => _status = value ?? FalconSweepStatus.None;
    }

    /// <summary>Library in use, path and version on success, reason on null.</summary>
    public static PadForge.Engine.Common.ForceDimension.IFalconLink Acquire(long now, out string reason, out string path, out string version)
    {
        // Set before the lock so a null return also leaves both empty.
        path = version = string.Empty;
        lock (_libraryLock)
        {
            // _nextLoad is set before loading, so a failed load is not retried until LoadRetryMs
            // later. A failure at 1000 next tries at 31000. A success leaves _library set and
            // stops further loads.
            if (_library == null && now >= _nextLoad)
            {
                _nextLoad = now + LoadRetryMs;
                // The reason from the last attempt is kept and returned on every null until the
                // next try.
                _library = Load(_picked, out _reason);
            }
            if (_library == null)
            {
                reason = _reason;
                return null;
            }
            reason = string.Empty;
            path = _library.Path;
            version = _library.Version;
            return _library.Link;
        }
    }
}

/// <summary>
/// Keeps the engine's Falcon rows in step with the setting and the library. While Falcons are
/// enabled the library is acquired and each device the SDK counts is opened as a row with its
/// serial (and the reach stored for it); once they are disabled, or no library is had, the rows
/// are closed. A changed pick is staged first, and the rows on the old library are closed before
/// the swap, so the new one opens the devices again. The devices are counted again when the
/// setting or the library changed and after each device refresh. InUse is the devices counted
/// that would not open (another program holds them), OpenError the SDK's text for the last miss.
/// </summary>
internal sealed class FalconSweep
{
    private int _versionSeen = -1;
    private PadForge.Engine.Common.ForceDimension.IFalconLink? _linkSeen;
    private volatile bool _rescan = true;

    /// <summary>The devices are counted again at the next sweep.</summary>
    public void Rescan() => _rescan = true;

    public void Run(PadForge.Engine.DeviceDiscovery discovery, long now)
    {
        int version = FalconRuntime.Version;
        if (!FalconRuntime.Enabled)
        {
            if (version == _versionSeen) return;
            _versionSeen = version;
            _linkSeen = null;
            CloseRows(discovery);
            FalconRuntime.Status = FalconSweepStatus.None;
            return;
        }
        if (FalconRuntime.StagePick())
        {
            CloseRows(discovery);
            FalconRuntime.SwapToStaged();
        }
        var link = FalconRuntime.Acquire(now, out string reason, out string path, out string sdk);
        if (link == null)
        {
            if (_linkSeen == null && version == _versionSeen && !_rescan && FalconRuntime.Status.LibraryReason == reason) return;
            _versionSeen = version;
            _linkSeen = null;
            _rescan = false;
            CloseRows(discovery);
            FalconRuntime.Status = FalconSweepStatus.None with { LibraryReason = reason, NodeDrivers = NodeDrivers() };
            return;
        }
        if (ReferenceEquals(link, _linkSeen) && version == _versionSeen && !_rescan)
        {
            // A pick that did not load leaves the library in use, so only the status learns of it.
            bool pickNotLoaded = FalconRuntime.PickNotLoaded;
            if (FalconRuntime.Status.PickNotLoaded != pickNotLoaded)
                FalconRuntime.Status = FalconRuntime.Status with { PickNotLoaded = pickNotLoaded };
            return;
        }
        if (!ReferenceEquals(link, _linkSeen)) CloseRows(discovery);
        _linkSeen = link;
        _versionSeen = version;
        _rescan = false;
        foreach (var device in discovery.Devices)
            if (device is FalconDevice { IsAttached: false } gone) discovery.RemoveRow(gone.InstanceGuid);

        int count = link.DeviceCount(), inUse = 0;
        string? error = count < 0 ? link.LastErrorText() : null;
        for (int index = 0; index < count; index++)
        {
            if (Held(discovery, index)) continue;
            int id = link.Open(index);
            if (id < 0)
            {
                inUse++;
                error = link.LastErrorText();
                continue;
            }
            ushort? serial = link.GetSerialNumber(id, out ushort number) < 0 ? null : number;
            var row = new FalconDevice(link, id, index, serial);
            string? stored = SettingsManager.FindDeviceByInstanceGuid(row.InstanceGuid)?.FalconCalibration;
            if (!string.IsNullOrEmpty(stored)) row.Reach = FalconDevice.ParseReach(stored);
            if (discovery.AddRow(row))
                PadForge.Engine.SdlDiagLog.WriteLine($"Falcon: device {index} opened ({row.DevicePath})");
        }
        FalconRuntime.Status = new FalconSweepStatus(string.Empty, path, sdk, null, inUse, NodeDrivers(), null,
            FalconRuntime.PickNotLoaded, 0, error);
    }

    /// <summary>The present USB nodes with their driver service; a test stands its own in.</summary>
    internal static System.Func<System.Collections.Generic.List<PadForge.Services.VendorUsbDriverInstaller.UsbNode>?> ListNodes =
        PadForge.Services.VendorUsbDriverInstaller.ListPresentUsbNodes;

    /// <summary>The driver service of each present node with the Falcon's USB ids, empty for a node no driver claims.</summary>
    internal static string[] NodeDrivers()
    {
        var nodes = ListNodes() ?? [];
        return [.. nodes.FindAll(n => n.Vid == FalconDevice.UsbVendorId && n.Pid == FalconDevice.UsbProductId).Select(n => n.Service ?? string.Empty)];
    }

    private static bool Held(PadForge.Engine.DeviceDiscovery discovery, int index)
    {
        foreach (var device in discovery.Devices)
            if (device is FalconDevice falcon && falcon.Index == index && falcon.IsAttached) return true;
        return false;
    }

    private static void CloseRows(PadForge.Engine.DeviceDiscovery discovery)
    {
        foreach (var device in discovery.Devices)
            if (device is FalconDevice falcon) discovery.RemoveRow(falcon.InstanceGuid);
    }
}
