/*
 * Finds an HP Omen laptop keyboard with four lighting zones through BIOS calls, then drives its
 * colors through a lighting session. Look checks that the WMI class exists and asks the BIOS about
 * lighting and keyboard type, caching the answer only when it is conclusive. Begin reads the
 * current color table and starts a Session. Paint saves the original table to disk before writing,
 * and HandBack writes it back and drops the backups. Repair runs while a backup is owed and
 * restores it only if the keyboard still shows what was painted. The flags _leftAlone and
 * _leftColors are shared between the family and its sessions.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using PadForge.Engine;

namespace PadForge.Common.Input.Peripherals;

// Paints the four keyboard zones through the HP WMI BIOS class, reading the color table back and writing it whole.
internal sealed class HpOmenLaptopLighting : IOwnLookFamily, IHidLightingFamily
{
    internal const int KeyboardCommand = 0x00020009;
    internal const int DefaultCommand = 0x00020008;
    internal const int HasLighting = 0x01;
    internal const int GetColorTable = 0x02;
    internal const int SetColorTable = 0x03;
    internal const int GetKeyboardType = 0x2b;
    internal const byte TenKeyLess = 0x02;
    /// <summary>
    /// Zone colors start at byte 25, three bytes per zone, so a usable table has at least 25 + 12 =
    /// 37 bytes, as IsTable checks.
    /// </summary>
    internal const int ColorsAt = 25;
    internal const string Product = "hp:omen-4zone";
    internal const int SavingMs = 100;
    internal const string Key = "ROOT\\\\WMI:hpqBIntM";
    internal const int RepaintMs = 100;
    internal const string ShownKey = "hp:omen-4zone:shown";
    /// <summary>
    /// A painted table is stored as shown only after it has stood unchanged this long; the model
    /// also uses it as its recheck interval.
    /// </summary>
    internal const int ShownStandsMs = 10000;

    private readonly Func<bool> _classPresent;
    private readonly Func<IHpBiosChannel> _open;
    private readonly Func<int, int, byte[], int, bool> _callOnce;
    private readonly Func<long> _ticks;
    /// <summary>
    /// Set when Repair finds colors it did not paint, which makes Owed false so repair stops; Begin
    /// clears it.
    /// </summary>
    private volatile bool _leftAlone;
    /// <summary>
    /// True from a session's first paint until HandBack or a successful Repair; while set, Repair
    /// restores the backup without comparing against the shown table.
    /// </summary>
    private volatile bool _leftColors;
    /// <summary>
    /// Detection result, published with Volatile so concurrent Look calls see a complete array.
    /// </summary>
    private OwnDevice[] _found;

    public HpOmenLaptopLighting() : this(null, null, null, null) { }

    internal HpOmenLaptopLighting(
        Func<bool> classPresent, Func<IHpBiosChannel> open,
        Func<int, int, byte[], int, bool> callOnce, Func<long> ticks = null)
    {
        // Each dependency falls back to the real BIOS channel helpers when null, so tests can
        // inject fakes.
        _classPresent = classPresent ?? OwnLightingChannels.HpBiosClassPresent;
        _open = open ?? OwnLightingChannels.OpenHpBios;
        _callOnce = callOnce ?? OwnLightingChannels.HpBiosCallOnce;
        _ticks = ticks ?? (() => Environment.TickCount64);

        Model = new HidLightingModel
        {
            Family = this,
            Name = "Omen 4-Zone Laptop Keyboard",
            Map = new LightMap(Lights(), "OpenRGB HPOmenLaptopController") { Product = Product },
            Programs = new[] { VendorPrograms.OmenGamingHub },
            RepaintMs = RepaintMs,
            Open = _ => _open(),
            BeginOwn = (channel, _) => channel is not IHpBiosChannel bios ? null : Begin(bios),
            WriteOnce = (_, frame, timeoutMs) => _callOnce(KeyboardCommand, SetColorTable, frame, timeoutMs),
            Owed = _ => !_leftAlone && KeyboardProfileBackups.Get(Product).HasValue,
            RepairOwn = (channel, _) => channel is IHpBiosChannel bios && Repair(bios),
            RecheckMs = ShownStandsMs
        };
    }

    public string Name => "HP Omen Laptop";

    internal HidLightingModel Model { get; }
    /// <summary>
    /// HID collections never match this family; the keyboard is found only through Look.
    /// </summary>
    public HidLightingModel Match(HidCollectionInfo collection) => null;

    /// <summary>
    /// Addresses run 3 down to 0, and Painted takes the color by list index, so color 0 lands in
    /// zone 3.
    /// </summary>
    internal static IReadOnlyList<LightInfo> Lights() => new LightInfo[]
    {
        new(Address: 3, Kind: LightKind.Zone, Usage: 0, KeySource: LightKeySource.None),
        new(Address: 2, Kind: LightKind.Zone, Usage: 0, KeySource: LightKeySource.None),
        new(Address: 1, Kind: LightKind.Zone, Usage: 0, KeySource: LightKeySource.None),
        new(Address: 0, Kind: LightKind.Zone, Usage: 0, KeySource: LightKeySource.None)
    };

    public IReadOnlyList<OwnDevice> Look()
    {
        var found = Volatile.Read(ref _found);
        if (found != null) return found;
        if (!_classPresent())
            found = Array.Empty<OwnDevice>();
        else
        {
            using var bios = _open();
            // A null result leaves _found unset, so a later Look tries again.
            if (bios == null) return null;
            // Asks first whether lighting is supported, then which keyboard type answers.
            var present = bios.Call(KeyboardCommand, HasLighting, Array.Empty<byte>());
            var type = bios.Call(DefaultCommand, GetKeyboardType, Array.Empty<byte>());
            // No reply is not taken as proof of absence, so nothing is cached.
            if (present == null || present.Length == 0 || type == null || type.Length == 0) return null;
            // The keyboard is offered only when the lighting bit is set and the type is
            // TenKeyLess; any other conclusive answer caches an empty list.
            found = ((present[0] & HasLighting) == HasLighting && type[0] == TenKeyLess)
                ? new[] { new OwnDevice(Key, Model) { Container = PeripheralLinker.LocalMachineContainer, BuiltInKeyboard = true } }
                : Array.Empty<OwnDevice>();
        }
        Volatile.Write(ref _found, found);
        return found;
    }

    private HidLightingSession Begin(IHpBiosChannel bios)
    {
        var original = bios.Call(KeyboardCommand, GetColorTable, Array.Empty<byte>());
        if (!IsTable(original)) return null;
        _leftAlone = false;
        // A stored backup of the same size means an earlier session still owes the user's colors.
        if (KeyboardProfileBackups.Get(Product) is not { } owned || owned.Contents.Length != original.Length)
            return new Session(this, bios, original, _ticks);
        // With ours set, the session starts with crash frames, so colors an earlier session still
        // owes can be restored even before this one paints.
        return new Session(this, bios, owned.Contents, _ticks, ours: true);
    }

    private bool Repair(IHpBiosChannel bios)
    {
        // No backup means nothing is owed, which counts as success.
        if (KeyboardProfileBackups.Get(Product) is not { } kept) return true;
        var table = bios.Call(KeyboardCommand, GetColorTable, Array.Empty<byte>());
        if (!IsTable(table)) return false;
        // The backup is written back only while the keyboard still shows what was last painted.
        if (_leftColors || (KeyboardProfileBackups.Get(ShownKey) is { } shown && SameColors(table, shown.Contents)))
        {
            // On a failed write the backups stay, so repair is still owed and can be retried.
            if (bios.Call(KeyboardCommand, SetColorTable, kept.Contents) == null) return false;
            _leftColors = false;
            KeyboardProfileBackups.Drop(Product);
            KeyboardProfileBackups.Drop(ShownKey);
            return true;
        }
        // Leaves the user's colors in place and makes Owed false; the backups themselves are not
        // dropped.
        _leftAlone = true;
        SdlDiagLog.WriteLine("PERIPHERAL HidLighting HP Omen keyboard holds colors other than the ones PadForge kept, and they stay");
        return true;
    }

    /// <summary>
    /// Compares only the twelve color bytes 25 to 36; the first table is expected to have passed
    /// IsTable already.
    /// </summary>
    private static bool SameColors(byte[] table, byte[] other) =>
        IsTable(other) && ((ReadOnlySpan<byte>)table).Slice(ColorsAt, 4 * 3).SequenceEqual(((ReadOnlySpan<byte>)other).Slice(ColorsAt, 4 * 3));

    private static bool IsTable(byte[] table) => table is { Length: >= ColorsAt + 4 * 3 };

    // Copies the table and writes each light's RGB into its zone, leaving the rest untouched.
    internal static byte[] Painted(byte[] table, IReadOnlyList<LightInfo> lights, IReadOnlyList<int> colors)
    {
        var frame = (byte[])table.Clone();
        // Extra lights or colors beyond the shorter list are ignored, and a null list paints
        // nothing.
        var count = Math.Min(lights?.Count ?? 0, colors?.Count ?? 0);
        for (var light = 0; light < count; light++)
        {
            var zone = lights[light].Address;
            // An address outside zones 0 to 3 is skipped rather than writing outside the color
            // area.
            if (zone is < 0 or > 3) continue;
            var color = colors[light];
            // For color 0x00FF8000 in zone 2, bytes 31, 32 and 33 become 0xFF, 0x80 and 0x00; bits
            // above the low 24 are dropped.
            frame[ColorsAt + zone * 3] = (byte)(color >> 16);
            frame[ColorsAt + zone * 3 + 1] = (byte)(color >> 8);
            frame[ColorsAt + zone * 3 + 2] = (byte)color;
        }
        return frame;
    }

    /// <summary>
    /// Shared instance, so the detection cache and both flags are common to everyone using it.
    /// </summary>
    public static readonly HpOmenLaptopLighting Instance = new HpOmenLaptopLighting();

    internal sealed class Session : HidLightingSession
    {
        private readonly IHpBiosChannel _bios;
        private readonly HpOmenLaptopLighting _family;
        private readonly byte[] _original;
        private readonly Func<long> _ticks;
        private long _paintedAt;
        private bool _painted;
        // Latest painted table, stored as shown only once it has stood unchanged long enough.
        private byte[] _notKept;
        /// <summary>
        /// Frames the host writes if the process ends without HandBack; empty until a paint happens
        /// or an owed backup is inherited.
        /// </summary>
        private byte[][] _crash = Array.Empty<byte[]>();

        public Session(HpOmenLaptopLighting family, IHpBiosChannel bios, byte[] original, Func<long> ticks, bool ours = false)
        {
            _family = family;
            _bios = bios;
            _original = original;
            _ticks = ticks;
            if (ours) _crash = new[] { (byte[])original.Clone() };
        }

        public override bool Recheck(IHidReportChannel io, Action<int> wait)
        {
            // Persists the latest table as shown once ShownStandsMs have passed since the last
            // paint; it always reports success.
            if (_notKept != null && _ticks() - _paintedAt >= ShownStandsMs)
            {
                KeyboardProfileBackups.Take(ShownKey, 0, _notKept);
                _notKept = null;
            }
            return true;
        }

        public override bool Feature => true;
        public override byte[][] CrashFrames => _crash;

        public override HidLightingPaint Paint(IHidReportChannel io, Action<int> wait, IReadOnlyList<LightInfo> lights, IReadOnlyList<int> colors)
        {
            // The original colors must be on disk before anything is painted.
            if (KeyboardProfileBackups.Get(Product) == null) KeyboardProfileBackups.Take(Product, 0, _original);
            // Painting waits, asking to be retried after RepaintMs, until the backup is persisted.
            if (!KeyboardProfileBackups.IsPersisted(Product)) { LaterMs = HpOmenLaptopLighting.RepaintMs; return HidLightingPaint.Later; }
            // Painting onto the current table keeps every byte outside the color area as the
            // keyboard reports it.
            var now = _bios.Call(KeyboardCommand, GetColorTable, Array.Empty<byte>());
            if (!IsTable(now)) return HidLightingPaint.Failed;
            // The crash frame is set before the first write, so a crash right after it still
            // restores the original.
            if (_crash.Length == 0) _crash = new[] { (byte[])_original.Clone() };
            // Set before the write, so Repair restores unconditionally even if this write fails.
            _family._leftColors = true;
            var painted = Painted(now, lights, colors);
            if (_bios.Call(KeyboardCommand, SetColorTable, painted) == null) return HidLightingPaint.Failed;
            // The first paint is stored as shown at once; later ones wait in _notKept for Recheck,
            // so rapid repaints are not each stored.
            if (_painted) _notKept = painted;
            else KeyboardProfileBackups.Take(ShownKey, 0, painted);
            _painted = true;
            _paintedAt = _ticks();
            return HidLightingPaint.Sent;
        }

        public override bool HandBack(IHidReportChannel io, Action<int> wait)
        {
            // The original is written back only when crash frames exist; if that write fails,
            // false is returned and the backups stay.
            if (_crash.Length != 0)
            {
                if (_bios.Call(KeyboardCommand, SetColorTable, _original) == null) return false;
                _crash = Array.Empty<byte[]>();
            }
            _family._leftColors = false;
            KeyboardProfileBackups.Drop(Product);
            KeyboardProfileBackups.Drop(ShownKey);
            return true;
        }
    }
}
