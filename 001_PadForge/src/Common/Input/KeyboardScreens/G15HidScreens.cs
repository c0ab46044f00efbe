using System.Buffers.Binary;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using static PadForge.Common.Input.SonyHeadsetHid;

namespace PadForge.Common.Input.KeyboardScreens;

/// <summary>
/// Logitech G15-family monochrome keyboard screens over HID: SetupAPI enumerates the collections
/// (VID_046D, grouped by container id), <see cref="VendorHidReader"/> reads the screen keys, and raw
/// HID output writes frames to every screen collection of a keyboard. The reads feed the key mailbox;
/// the writes run paced by the owner's step.
/// </summary>
internal sealed class G15HidScreens : IDisposable
{
    /// <summary>Enumeration cadence (appear/leave runtime).</summary>
    internal const int ScanMs = 3000;

    /// <summary>Source tag for the screen keys reported to the key mailbox.</summary>
    private const string KeysSource = "hid";

    /// <summary>Keys carried in a keyboard's screen-key bitmask.</summary>
    private const int MonoKeys = 5;

    /// <summary>The applet key's bit.</summary>
    private const int AppletKeyMask = 1 << 4;

    /// <summary>Report version of the blank frame.</summary>
    private const long BlankVersion = -2;

    private const ushort ScreenOutputLength = 992;
    private const ushort GenericDesktopPage = 1;
    private const ushort KeyboardUsage = 6;
    private const ushort MouseUsage = 2;
    private const uint HidpStatusSuccess = 0x00110000;
    private const uint DigcfPresent = 0x02;
    private const uint DigcfDeviceInterface = 0x10;
    private const ushort LogitechVendorId = 0x046D;

    /// <summary>An all-off 160x43 frame.</summary>
    private static readonly byte[] BlankReport = KeyboardScreenFormats.ToG15Report(new byte[6880]);

    /// <summary>Keyboards with a live screen, ordered by id.</summary>
    public IReadOnlyList<KeyboardScreenInfo> Screens { get; private set; } = [];

    private readonly G15HidScreens.Hid _io;
    private long _nextScan;

    /// <summary>
    /// Reader gate, written each paced step by the owner: while set, only the applet key's bit is
    /// reported and the rest stay clear of the host.
    /// </summary>
    private volatile bool _appletKeyOnly;

    private readonly Dictionary<string, Collection> _collections = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, Keyboard> _keyboards = new(StringComparer.Ordinal);
    private readonly Dictionary<string, ushort> _inputLengths = new(StringComparer.OrdinalIgnoreCase);

    public G15HidScreens(Hid? io = null) => _io = io ?? Hid.Real;

    /// <summary>Marks every collection unwritten so the current frame resends; owner on bind transitions.</summary>
    public void ForgetWrites()
    {
        foreach (var keyboard in _keyboards.Values)
        {
            // Cleared so a frame-less pass after this doesn't owe a blank.
            keyboard.WroteFrame = false;
            // -1 forces the next frame to rebuild even if its version hasn't changed.
            keyboard.ReportVersion = -1;
        }

        foreach (var col in _collections.Values) col.Written = -1;
    }

    /// <summary>
    /// One service pass, owner-paced: enumerate on <see cref="ScanMs"/>; probe new collections, watch
    /// the live ones; and, with <paramref name="draw"/>, build each keyboard's report once per frame
    /// version and write it to every screen collection that hasn't shown it yet.
    /// </summary>
    public void Step(Func<string, (byte[]? Frame, long Version)> frameOf, bool draw, bool appletKeyOnly, long now)
    {
        // Set before scanning so readers opened during this pass already see the gate.
        _appletKeyOnly = appletKeyOnly;
        if (now >= _nextScan)
        {
            _nextScan = now + ScanMs;
            Scan();
        }

        if (!draw) return;

        foreach (var keyboard in _keyboards.Values)
        {
            if (!keyboard.HasScreen) continue;
            var (frame, version) = frameOf(keyboard.Info.Id);
            switch (frame)
            {
                // Rebuild only when the frame version moves; one report then serves every screen
                // collection. After ForgetWrites the version is -1, so even an unchanged frame
                // rebuilds.
                case not null when keyboard.ReportVersion != version:
                    keyboard.Report = KeyboardScreenFormats.ToG15Report(KeyboardScreenFormats.ToLgsMono(frame));
                    keyboard.ReportVersion = version;
                    keyboard.WroteFrame = true;
                    break;
                // A frame has reached the device and none is shown now, so the blank goes out once
                // and WroteFrame clears.
                case null when keyboard.WroteFrame:
                    keyboard.Report = BlankReport;
                    keyboard.ReportVersion = BlankVersion;
                    keyboard.WroteFrame = false;
                    break;
                // Nothing is drawn and the blank isn't pending, so there is nothing to write.
                // Every other case falls through and re-presents the current report to collections
                // that lack it.
                case null when keyboard.ReportVersion != BlankVersion:
                    continue;
            }

            // Report stays null until a frame is built, for example a non-null frame whose version
            // equals the initial -1.
            if (keyboard.Report == null) continue;
            foreach (var col in keyboard.Collections)
            {
                // Written equal to ReportVersion means this collection already shows these bytes;
                // a failed write leaves Written alone, so it retries next pass.
                if (!col.Screen || col.Written == keyboard.ReportVersion) continue;
                if (_io.Write(col.Path, keyboard.Report)) col.Written = keyboard.ReportVersion;
                else
                {
                    // Rejected: hand the handle back so the next pass reopens.
                    _io.Reset(col.Path);
                    // Zero forces a rescan on the next Step instead of waiting up to ScanMs.
                    _nextScan = 0;
                }
            }
        }
    }

    /// <summary>True while the keyboard's <paramref name="key"/> is held or went down within
    /// <paramref name="windowMs"/>.</summary>
    public bool KeyRecentlyDown(string screenId, int key, long now, long windowMs)
    {
        // Only bits 0..4 exist in the bitmask and LastDown.
        if (key is < 0 or >= MonoKeys) return false;
        if (!_keyboards.TryGetValue(screenId, out var keyboard)) return false;
        // A held key counts regardless of the window.
        if ((Volatile.Read(ref keyboard.Raw) & (1 << key)) != 0) return true;
        // Zero means never pressed. Stamps come from Environment.TickCount64, so now must use that
        // clock. Example: last 1000, now 1150, window 200 gives true.
        var last = Volatile.Read(in keyboard.LastDown[key]);
        return last != 0 && now - last <= windowMs;
    }

    // --- hotplug & probing ---

    private void Scan()
    {
        var present = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var (path, productId, screenId) in _io.Paths())
        {
            present.Add(path);
            // Known paths are never reprobed; only a detached or unopened reader is revived.
            if (_collections.TryGetValue(path, out var col))
            {
                if (col.Reader is { IsAttached: false })
                {
                    // The reader stopped: dispose it and reopen on a fresh handle.
                    col.Reader.Dispose();
                    col.Reader = null;
                    if (col.Owner is { } owner)
                    {
                        // Release its keys so none stay held while the reader reattaches.
                        KeyboardScreenKeys.Clear(owner.Info.Id, KeysSource);
                        foreach (var sibling in owner.Collections)
                        {
                            sibling.Written = -1; // next draw re-presents on a fresh handle
                            _io.Reset(sibling.Path);
                        }
                    }
                    OpenReader(col);
                }
                // A reader that failed to open retries here; OpenReader skips collections without keys.
                else if (col.Reader == null) OpenReader(col);
                continue;
            }

            var info = KeyboardScreenInfo.Monochrome(productId, screenId, path);
            // Reuse the keyboard for this container id so all its collections group under one
            // Keyboard.
            if (!_keyboards.TryGetValue(info.Id, out var known))
                known = new Keyboard { Info = info };
            var probed = Probe(path, productId, known, out var unreadable);
            switch (probed)
            {
                case null:
                    // A readable collection carrying neither screen nor keys is recorded without
                    // an owner so later scans skip it. An unreadable one is left out so the next
                    // scan probes it again.
                    if (!unreadable) _collections[path] = new Collection { Path = path, ProductId = productId };
                    break;
                default:
                    _collections[path] = probed;
                    known.Collections.Add(probed);
                    // A keyboard is registered only once it owns a collection.
                    _keyboards[info.Id] = known;
                    break;
            }
        }

        // ToList first, because Drop removes from the dictionary being filtered.
        foreach (var path in _collections.Keys.Where(p => !present.Contains(p)).ToList()) Drop(path);

        // Keys-only keyboards stay tracked for input but aren't listed as screens.
        Screens = [.. _keyboards.Values.Where(k => k.HasScreen).Select(k => k.Info).OrderBy(s => s.Id, StringComparer.Ordinal)];
    }

    private void Drop(string path)
    {
        if (!_collections.Remove(path, out var col)) return;
        col.Reader?.Dispose();
        _io.Reset(path);
        if (col.Owner is not { } owner) return;
        owner.Collections.Remove(col);
        // The keyboard and its keys stay until its last collection leaves.
        if (owner.Collections.Count > 0) return; // another collection still belongs to the keyboard
        _keyboards.Remove(owner.Info.Id);
        KeyboardScreenKeys.ClearScreen(owner.Info.Id);
    }

    /// <summary>
    /// Classifies one collection by its capabilities: a 992-byte output report marks the screen, and
    /// any input collection other than the plain keyboard or mouse carries the keys (its reader opens
    /// here). Null when neither applies; <paramref name="unreadable"/> (retry next enumeration) when
    /// the capabilities can't be read.
    /// </summary>
    private Collection? Probe(string path, ushort pid, Keyboard owner, out bool unreadable)
    {
        // Preset so a null caps result reads as unreadable.
        unreadable = true;
        try
        {
            if (_io.ReadCaps(path) is not { } caps) return null;

            unreadable = false;
            var isScreen = caps.OutputLength == ScreenOutputLength;
            // && binds tighter than ||: any page other than generic desktop, or generic desktop
            // with a usage that is neither keyboard nor mouse.
            var keysOnly = caps.InputLength > 0
                && (caps.UsagePage != GenericDesktopPage
                    || caps.Usage != KeyboardUsage
                    && caps.Usage != MouseUsage);
            if (!isScreen && !keysOnly) return null;

            var col = new Collection { Path = path, ProductId = pid, Screen = isScreen, Owner = owner };
            if (keysOnly) OpenReader(col, caps.InputLength);
            return col;
        }
        catch (Exception)
        {
            unreadable = true; // a transient HidD_ failure, retry next enumeration
            return null;
        }
    }

    /// <summary>A HID collection's report lengths and top-level usage.</summary>
    internal readonly record struct Caps(ushort OutputLength, ushort InputLength, ushort UsagePage, ushort Usage);

    private static Caps? ReadRealCaps(string path)
    {
        // Zero access with read/write sharing opens for queries only, without claiming the device.
        using var handle = CreateFile(path, 0, 3, IntPtr.Zero, 3, 0, IntPtr.Zero);
        if (handle.IsInvalid) return null;
        var preparsed = IntPtr.Zero;
        try
        {
            if (!HidD_GetPreparsedData(handle, out preparsed)) return null;
            if (HidP_GetCaps(preparsed, out var capability) != HidpStatusSuccess) return null;
            return new Caps(
                capability.OutputReportByteLength, capability.InputReportByteLength,
                capability.UsagePage, capability.Usage);
        }
        finally
        {
            // Freed on every path once obtained, including a failed GetCaps.
            if (preparsed != IntPtr.Zero) HidD_FreePreparsedData(preparsed);
        }
    }

    // --- the read side ---

    /// <summary>
    /// Opens the key reader on an owned collection, remembering its input length so a reattach can
    /// reopen it; each packet updates the key state and refires the key mailbox.
    /// </summary>
    private void OpenReader(Collection col, ushort inputLength = 0)
    {
        if (col.Owner is not { } owner) return;
        // A reattach calls without a length and reuses the stored one; with none stored, no reader
        // opens.
        if (inputLength > 0) _inputLengths[col.Path] = inputLength;
        else if (!_inputLengths.TryGetValue(col.Path, out inputLength)) return;

        var pid = col.ProductId;
        var screen = owner.Info.Id;
        // The callback shares Raw and LastDown with KeyRecentlyDown only through Interlocked and
        // Volatile calls, and reads the volatile gate.
        col.Reader = _io.OpenReader(col.Path, pid, inputLength, (report, length) =>
        {
            var keys = KeyboardScreenFormats.DecodeMonoKeys(pid, report.AsSpan(0, length));
            // A negative decode is dropped without touching key state.
            if (keys < 0) return;
            var previous = Interlocked.Exchange(ref owner.Raw, keys);
            // Newly set bits only. Example: previous 0b00011, keys 0b00110 gives pressed 0b00100.
            var pressed = keys & ~previous;
            if (pressed != 0)
            {
                var stamp = Environment.TickCount64;
                for (var bit = 0; bit < MonoKeys; bit++)
                    if ((pressed & (1 << bit)) != 0) Volatile.Write(ref owner.LastDown[bit], stamp);
            }

            // Masking after the stamps keeps Raw and LastDown complete while gated. Example:
            // 0b10011 reports as 0b10000.
            if (_appletKeyOnly) keys &= AppletKeyMask;
            KeyboardScreenKeys.Report(screen, KeysSource, keys);
        });
    }

    // --- the real HID I/O seam ---

    internal sealed class Hid
    {
        /// <summary>(path, pid, container id) per live monochrome collection.</summary>
        public required Func<List<(string Path, ushort Pid, string ScreenId)>> Paths { get; init; }

        /// <summary>Capabilities; null when the path fails to open or the stack rejects the call.</summary>
        public required Func<string, Caps?> ReadCaps { get; init; }

        /// <summary>Opens a key reader on a collection.</summary>
        public required Func<string, ushort, ushort, Action<byte[], int>, IKeyReader?> OpenReader { get; init; }

        /// <summary>The output collection writer.</summary>
        public required Func<string, byte[], bool> Write { get; init; }

        /// <summary>Releases the output collection's handle on a rejected write.</summary>
        public required Action<string> Reset { get; init; }

        public static readonly Hid Real = new()
        {
            Paths = MonochromePaths,
            ReadCaps = ReadRealCaps,
            OpenReader = OpenRealReader,
            Write = RawHidOutput.Write,
            Reset = RawHidOutput.ResetDevice,
        };
    }

    internal interface IKeyReader : IDisposable
    {
        bool IsAttached { get; }
    }

    private sealed class RealReader : IKeyReader
    {
        public required VendorHidReader Reader;

        public bool IsAttached => Reader.IsAttached;
        public void Dispose() => Reader.Dispose();
    }

    private static IKeyReader? OpenRealReader(
        string path, ushort pid, ushort inputLength, Action<byte[], int> onReport)
    {
        var reader = new VendorHidReader(new VendorHidCollection
        {
            Path = path, VendorId = LogitechVendorId, ProductId = pid, InputReportLength = inputLength,
        });
        reader.ReportReceived += (_, report, length) => onReport(report, length);
        if (reader.Open()) return new RealReader { Reader = reader };
        reader.Dispose();
        return null;
    }

    private sealed class Collection
    {
        public required string Path;
        public ushort ProductId;
        public bool Screen;
        public Keyboard? Owner; // the screen's keyboard; null: a collection carrying neither screen nor keys
        public IKeyReader? Reader;
        public long Written = -1; // Keyboard.ReportVersion last presented here
    }

    private sealed class Keyboard
    {
        public KeyboardScreenInfo Info;
        public readonly List<Collection> Collections = [];
        public bool HasScreen => Collections.Exists(c => c.Screen);

        public int Raw; // the latest decoded key bitmask
        public readonly long[] LastDown = new long[MonoKeys]; // backs the lit window
        public byte[]? Report; // the keyboard's one report, built by the owning pass whenever a draw shows new bytes
        public long ReportVersion = -1; // the frame version the report was built from; -2 for the blank
        public bool WroteFrame; // a frame has hit the device, so the next frame-less pass owes the blank
    }

    // --- the real SetupAPI/HidD enumeration ---

    /// <summary>
    /// Live monochrome-keyboard HID collections found through SetupAPI, filtered by vendor and product
    /// id and keyed by the device's container id so one keyboard's collections group together.
    /// </summary>
    private static List<(string Path, ushort Pid, string ScreenId)> MonochromePaths()
    {
        List<(string, ushort, string)> found = [];

        HidD_GetHidGuid(out var guid);
        var devInfo = SetupDiGetClassDevs(ref guid, IntPtr.Zero, IntPtr.Zero, DigcfPresent | DigcfDeviceInterface);
        // Both zero and -1 mean SetupAPI returned no list.
        if (devInfo == IntPtr.Zero || devInfo == new IntPtr(-1)) return found;
        try
        {
            var data = new SP_DEVICE_INTERFACE_DATA { cbSize = Marshal.SizeOf<SP_DEVICE_INTERFACE_DATA>() };
            // The loop ends when enumeration returns false at the end of the list.
            for (uint i = 0; SetupDiEnumDeviceInterfaces(devInfo, IntPtr.Zero, ref guid, i, ref data); i++)
            {
                var path = AnalogKeyboardHidRuntime.GetInterfacePath(devInfo, ref data, out var devData);
                if (TryReadIds(path, out var vid, out var pid) && KeyboardScreenDevices.IsMonochrome(vid, pid))
                    found.Add((path, pid, AnalogKeyboardHidRuntime.ContainerId(devData)));
            }
        }
        finally
        {
            // Destroyed even if reading a path throws.
            SetupDiDestroyDeviceInfoList(devInfo);
        }

        return found;
    }

    internal static bool TryReadIds(string path, out ushort vid, out ushort pid)
    {
        vid = pid = 0;
        if (string.IsNullOrEmpty(path)) return false;
        var vp = path.IndexOf("vid_", StringComparison.OrdinalIgnoreCase);
        var pp = path.IndexOf("pid_", StringComparison.OrdinalIgnoreCase);
        // Four hex digits must follow each marker; only the first match counts. Example:
        // "vid_1234&pid_5678" gives 0x1234 and 0x5678.
        return vp >= 0 && pp >= 0 && vp + 8 <= path.Length && pp + 8 <= path.Length
            && ushort.TryParse(path.AsSpan(vp + 4, 4), System.Globalization.NumberStyles.HexNumber,
                System.Globalization.CultureInfo.InvariantCulture, out vid)
            && ushort.TryParse(path.AsSpan(pp + 4, 4), System.Globalization.NumberStyles.HexNumber,
                System.Globalization.CultureInfo.InvariantCulture, out pid);
    }

    public void Dispose()
    {
        // ToList first, because Drop removes entries. Dropping the last collection also clears
        // each keyboard's keys.
        foreach (var path in _collections.Keys.ToList()) Drop(path);
        Screens = [];
    }
}
