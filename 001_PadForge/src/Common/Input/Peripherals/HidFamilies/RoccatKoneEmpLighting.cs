/*
 * Overlays colours on the mouse's selected on-board profile and later puts that profile's prior
 * lighting back. Match builds one cached lighting model whose Begin opens a Session. Paint saves
 * the active profile's 41-byte block to the backup store, writes a fixed-effect copy and reads it
 * back to check. HandBack restores every painted profile and drops the backup. Backups are kept as
 * 42-byte records, so Begin and Repair can restore blocks left painted by an earlier run, but only
 * where a block still looks like this overlay's work.
 */
namespace PadForge.Common.Input.Peripherals.HidFamilies;

/// <summary>
/// Roccat Kone EMP. The selected profile's settings block carries four lanes;
/// lane <c>j</c> sits at <c>[23 + 4 * j]</c>. The overlay paints into that block
/// and hands the original back.
/// </summary>
internal sealed class RoccatKoneEmpLighting : IHidLightingFamily
{
    internal const ushort VendorId = 0x1E7D;
    internal const ushort ProductId = 0x2E24;
    internal const byte ReportConfigure = 0x04;
    internal const byte ReportProfile = 0x05;
    internal const byte ReportSettings = 0x06;
    internal const byte ConfigSettings = 0x80;
    /// <summary>
    /// Bytes 0–38 are summed for the checksum, which sits in bytes 39–40.
    /// </summary>
    internal const int SettingsLength = 41;
    internal const int Leds = 4;
    const int StatusAt = 19;
    const int FlowAt = 20;
    const int EffectAt = 21;
    /// <summary>
    /// Lane j holds four bytes from 23 + 4 * j: a type byte, then three colour bytes, so the four
    /// lanes end at byte 38.
    /// </summary>
    const int LedsAt = 23;
    const byte UserColor = 0x1E;
    const byte EffectFixed = 0x01;
    const int ReadyPolls = 10;
    const int ReadyWaitMs = 10;
    const int BusyWaitMs = 100;

    internal const string Product = "roccat:kone-emp";
    /// <summary>Bad puts allowed before the device is left alone.</summary>
    internal const int RepairTries = 3;
    internal const int LastProfile = 5;
    /// <summary>
    /// One backup record is a profile byte followed by its 41-byte block.
    /// </summary>
    const int RecordLength = 1 + SettingsLength;

    public static readonly RoccatKoneEmpLighting Instance = new();

    public string Name => "Roccat Kone EMP";

    /// <summary>
    /// Built on the first match and reused for every later matching collection.
    /// </summary>
    HidLightingModel? _model;

    public HidLightingModel? Match(HidCollectionInfo collection)
    {
        if (collection is null || collection.VendorId != VendorId || collection.ProductId != ProductId) return null;
        // A feature report shorter than a settings block could not carry one, so the device is not
        // claimed.
        if (collection.FeatureReportLength < SettingsLength) return null;
        // Owed reports a leftover backup while fewer than RepairTries failures are noted against
        // it, and Repair works from the same device key.
        return _model ??= new HidLightingModel
        {
            Family = this,
            Name = Name,
            Map = new LightMap(
                [
                    new LightInfo(0, LightKind.Edge, 0, LightKeySource.None),
                    new LightInfo(1, LightKind.Edge, 0, LightKeySource.None),
                    new LightInfo(2, LightKind.Edge, 0, LightKeySource.None),
                    new LightInfo(3, LightKind.Edge, 0, LightKeySource.None),
                ],
                "libratbag src/driver-roccat-kone-emp.c") { Product = Product },
            Programs = [VendorPrograms.RoccatSwarm],
            HoldMs = 150,
            RepaintMs = 500,
            Begin = Begin,
            Owed = path => KeyboardProfileBackups.Get(KeyboardProfileBackups.DeviceKey(Product, path)) is not null
                           && KeyboardProfileBackups.Failures(KeyboardProfileBackups.DeviceKey(Product, path)) < RepairTries,
            Repair = (io, wait) => Repair(io, wait, KeyboardProfileBackups.DeviceKey(Product, io?.Path)),
        };
    }

    /// <summary>Checksum of 16 bits over the first 39 bytes, stored little-endian at 39.</summary>
    internal static void PutChecksum(byte[] report)
    {
        // Example: 39 bytes of 0xFF sum to 9945 (0x26D9), giving 0xD9 at 39 and 0x26 at 40; only
        // the low 16 bits are kept.
        int sum = 0;
        for (int i = 0; i < 39; i++) sum += report[i];
        report[39] = (byte)sum;
        report[40] = (byte)(sum >> 8);
    }

    /// <summary>The settings the overlay writes: a fixed effect and the user colour on each lane.</summary>
    internal static byte[] Written(byte[] settings, IReadOnlyList<LightInfo> lights, IReadOnlyList<int> colors)
    {
        // Works on a clone, so the caller's block stays usable as the original.
        var copy = (byte[])settings.Clone();
        // Effect on, no flow, fixed.
        copy[StatusAt] = 0xFF;
        copy[FlowAt] = 0x00;
        copy[EffectAt] = EffectFixed;

        // Lights and colours pair by index; a null list paints no lane, but the effect bytes and
        // the checksum are still written.
        int n = Math.Min(lights?.Count ?? 0, colors?.Count ?? 0);
        for (int i = 0; i < n; i++)
        {
            int a = lights![i].Address;
            // Addresses outside 0–3 are skipped rather than written past the lanes.
            if (a < 0 || a >= Leds) continue;
            // Example: address 2 with colour 0x112233 puts UserColor at 31, then 0x11, 0x22 and
            // 0x33 at 32–34.
            int o = LedsAt + a * 4;
            copy[o + 0] = UserColor;
            copy[o + 1] = (byte)(colors![i] >> 16);
            copy[o + 2] = (byte)(colors[i] >> 8);
            copy[o + 3] = (byte)colors[i];
        }

        PutChecksum(copy);
        return copy;
    }

    /// <summary>
    /// A block is PadForge's when its effect stands and its lanes carry the user colour.
    /// Whatever else those lanes hold means something else put them there.
    /// </summary>
    internal static bool LooksOurs(byte[] settings)
    {
        // Only the effect bytes and each lane's type byte are checked; the colour bytes may hold
        // anything.
        if (settings[StatusAt] != 0xFF || settings[FlowAt] != 0x00 || settings[EffectAt] != EffectFixed) return false;
        for (int a = 0; a < Leds; a++)
            if (settings[LedsAt + a * 4] != UserColor) return false;
        return true;
    }

    /// <summary>The lanes of a settings block.</summary>
    internal static byte[] LightingOf(byte[] settings) => settings.AsSpan(LedsAt, Leds * 4).ToArray();

    /// <summary>The old status, flow, effect and lighting, put back before the write.</summary>
    internal static byte[] Restored(byte[] now, byte[] original)
    {
        var copy = (byte[])now.Clone();
        // Copies bytes 19 through 38, from status to the last lane, out of the original; bytes
        // 0–18 keep their current values.
        Array.Copy(original, StatusAt, copy, StatusAt, LedsAt + Leds * 4 - StatusAt);
        PutChecksum(copy);
        return copy;
    }

    internal static bool WaitReady(IHidReportChannel io, Action<int>? wait)
    {
        var report = new byte[Math.Max(3, io.FeatureReportLength)];
        wait?.Invoke(ReadyWaitMs);
        // Polls up to ten times: 0x01 returns true and 0x02 returns false, while 0x03 adds the
        // longer BusyWaitMs pause before the usual wait. Running out of polls returns false.
        for (int i = 0; i < ReadyPolls; i++)
        {
            if (!io.GetFeature(ReportConfigure, report)) return false;
            if (report[1] == 0x03) wait?.Invoke(BusyWaitMs);
            if (report[1] == 0x02) return false;
            if (report[1] == 0x01) return true;
            wait?.Invoke(ReadyWaitMs);
        }
        return false;
    }

    /// <summary>Which profile the mouse is on.</summary>
    internal static byte? ReadActive(IHidReportChannel io)
    {
        var report = new byte[Math.Max(3, io.FeatureReportLength)];
        // A failed read, or a profile number above LastProfile, yields null.
        return io.GetFeature(ReportProfile, report) && report[2] <= LastProfile ? report[2] : null;
    }

    /// <summary>The selected profile's settings.</summary>
    internal static byte[]? ReadSettings(IHidReportChannel io, Action<int>? wait)
    {
        if (ReadActive(io) is not { } active) return null;
        return ReadSettings(io, wait, active);
    }

    /// <summary>Ask for one profile's settings and hand back its block.</summary>
    internal static byte[]? ReadSettings(IHidReportChannel io, Action<int>? wait, byte profile)
    {
        // Requests the profile's settings with the configure report and waits until ready before
        // ReportSettings is read.
        if (!io.SetFeature([ReportConfigure, profile, ConfigSettings])) return null;
        if (!WaitReady(io, wait)) return null;
        var report = new byte[Math.Max(SettingsLength, io.FeatureReportLength)];
        if (!io.GetFeature(ReportSettings, report)) return null;
        // Trimmed to 41 bytes, so the checksum and lane offsets line up whatever feature length
        // the device reports.
        var actual = new byte[SettingsLength];
        Array.Copy(report, actual, SettingsLength);
        return actual;
    }

    /// <summary>The kept blocks as 42 bytes each: the profile, then its block.</summary>
    internal static byte[] BackupOf(IReadOnlyDictionary<byte, byte[]> originals)
    {
        // Example: two kept profiles give 84 bytes, with profile bytes at 0 and 42, in the
        // dictionary's enumeration order.
        var content = new byte[originals.Count * RecordLength];
        int offset = 0;
        foreach (var (profile, block) in originals)
        {
            content[offset] = profile;
            block.CopyTo(content, offset + 1);
            offset += RecordLength;
        }
        return content;
    }

    /// <summary>The records back, at most one per profile.</summary>
    static SortedDictionary<byte, byte[]>? RecordsOf(byte[] contents)
    {
        // Empty content, or a length that is not a multiple of 42, is unreadable; a repeated
        // profile byte keeps the later record.
        if (contents.Length == 0 || contents.Length % RecordLength != 0) return null;
        var records = new SortedDictionary<byte, byte[]>();
        for (int offset = 0; offset < contents.Length; offset += RecordLength)
            records[contents[offset]] = contents.AsSpan(offset + 1, SettingsLength).ToArray();
        return records;
    }

    /// <summary>Ask for one profile, put its block back and wait it done.</summary>
    static bool PutBack(IHidReportChannel io, Action<int>? wait, byte profile, byte[] original)
    {
        var now = ReadSettings(io, wait, profile);
        // Reads the current block first, so bytes outside the restored range keep their present
        // values.
        return now is not null && io.SetFeature(Restored(now, original)) && WaitReady(io, wait);
    }

    internal static HidLightingSession? Begin(IHidReportChannel io, Action<int>? wait)
    {
        // Returns null when the active profile or its block can't be read; that block becomes the
        // active profile's original.
        if (io is null) return null;
        if (ReadActive(io) is not { } active) return null;
        if (ReadSettings(io, wait, active) is not { } activeSettings) return null;
        string key = KeyboardProfileBackups.SessionKey(Product, io.Path);

        var originals = new SortedDictionary<byte, byte[]>();
        if (KeyboardProfileBackups.Get(key) is { } owed)
        {
            var records = RecordsOf(owed.Contents);
            if (records is not null)
            {
                foreach (var (profile, settings) in records)
                {
                    // Any unreadable profile aborts Begin; the active profile reuses the block
                    // already read.
                    if ((profile == active ? activeSettings : ReadSettings(io, wait, profile)) is not { } now) return null;
                    // Only a block that still shows our own lighting keeps its owed original.
                    if (!now.SequenceEqual(settings) && LooksOurs(now)
                        && KeyboardProfileBackups.MayBePadForges(key, LightingOf(now), profile))
                        originals[profile] = settings;
                }
            }
            // Drops a backup with nothing left to restore and rewrites it when records were
            // discarded, so the store holds only what the session keeps.
            if (originals.Count == 0) KeyboardProfileBackups.Drop(key);
            else if (originals.Count != records!.Count) KeyboardProfileBackups.Take(key, (byte)originals.Count, BackupOf(originals));
        }

        return new Session(key, originals, active, activeSettings);
    }

    static bool Repair(IHidReportChannel io, Action<int>? wait, string key)
    {
        // With no backup nothing is owed, which counts as success.
        if (KeyboardProfileBackups.Get(key) is not { } backup) return true;
        if (RecordsOf(backup.Contents) is { } records)
        {
            foreach (var (profile, settings) in records)
            {
                var now = ReadSettings(io, wait, profile);
                // A profile is rewritten only when it differs from its stored block and still
                // looks painted by this overlay. An unreadable profile or a failed write notes a
                // failure and keeps the backup for another try.
                if (now is null || !now.SequenceEqual(settings) && LooksOurs(now)
                    && KeyboardProfileBackups.MayBePadForges(key, LightingOf(now), profile)
                    && (!io.SetFeature(Restored(now, settings)) || !WaitReady(io, wait)))
                {
                    KeyboardProfileBackups.NoteFailure(key);
                    return false;
                }
            }
        }
        // Reached once every record is restored or left alone, and also for content that can't be
        // parsed.
        KeyboardProfileBackups.Drop(key);
        return true;
    }

    internal sealed class Session : HidLightingSession
    {
        readonly string _key;
        // Keyed by profile: the one the mouse is on may change.
        readonly SortedDictionary<byte, byte[]> _originals;
        /// <summary>
        /// Profiles painted by this session or by an earlier run; only these are restored on
        /// hand-back and kept as crash frames.
        /// </summary>
        readonly SortedSet<byte> _ours;
        /// <summary>
        /// Set when _originals gains a profile that the stored backup lacks.
        /// </summary>
        bool _unsaved;
        byte[][] _crash = [];

        public Session(string key, SortedDictionary<byte, byte[]> owed, byte active, byte[] settings)
        {
            _key = key;
            _originals = new(owed);
            _ours = new(owed.Keys);
            // An owed original wins over the block just read, since that block may already be
            // painted.
            _originals.TryAdd(active, settings);
            _unsaved = _originals.Count != owed.Count;
            Track();
        }

        public override bool Feature => true;
        public override byte[][] CrashFrames => _crash;

        /// <summary>
        /// The originals of the profiles painted, kept as crash frames.
        /// </summary>
        void Track()
        {
            // _ours only grows or is cleared, so a matching count means the frames are current.
            if (_crash.Length == _ours.Count) return;
            var frames = new byte[_ours.Count][];
            int i = 0;
            foreach (byte profile in _ours) frames[i++] = _originals[profile];
            _crash = frames;
        }

        public override HidLightingPaint Paint(IHidReportChannel io, Action<int>? wait, IReadOnlyList<LightInfo> lights, IReadOnlyList<int> colors)
        {
            if (ReadActive(io) is not { } active) return HidLightingPaint.Failed;
            // A profile first seen after a switch has its current block taken as its original.
            if (!_originals.ContainsKey(active))
            {
                if (ReadSettings(io, wait, active) is not { } fresh) return HidLightingPaint.Failed;
                _originals[active] = fresh;
                _unsaved = true;
            }

            // The backup is written before any paint, and written again if something removed it.
            if (_unsaved || KeyboardProfileBackups.Get(_key) is null)
            {
                KeyboardProfileBackups.Take(_key, (byte)_originals.Count, BackupOf(_originals));
                _unsaved = false;
            }

            // Nothing is written until the backup is persisted and this profile's shown record is
            // cleared; the caller is told to retry after 100 ms.
            if (!KeyboardProfileBackups.IsPersisted(_key) || !KeyboardProfileBackups.ClearShown(_key, active))
            {
                LaterMs = BusyWaitMs;
                return HidLightingPaint.Later;
            }

            // Read again after the waits, so the write starts from the block as it stands now.
            if (ReadSettings(io, wait, active) is not { } actualSettings) return HidLightingPaint.Failed;
            // Marked ours before writing, so a crash during the write still leaves its original
            // among the crash frames.
            _ours.Add(active);
            Track();

            var settings = Written(actualSettings, lights, colors);
            if (!io.SetFeature(settings) || !WaitReady(io, wait)) return HidLightingPaint.Failed;

            // Only a read-back whose lanes match is recorded as shown; a mismatch still returns
            // Sent.
            if (ReadSettings(io, wait, active) is { } actual && LightingOf(actual).SequenceEqual(LightingOf(settings)))
                KeyboardProfileBackups.NoteShown(_key, LightingOf(settings), active);
            return HidLightingPaint.Sent;
        }

        public override bool HandBack(IHidReportChannel io, Action<int>? wait)
        {
            // Stops at the first profile that can't be restored, leaving _ours and the backup in
            // place for another attempt.
            foreach (byte profile in _ours)
                if (!PutBack(io, wait, profile, _originals[profile])) return false;
            _ours.Clear();
            Track();
            KeyboardProfileBackups.Drop(_key);
            return true;
        }
    }
}
