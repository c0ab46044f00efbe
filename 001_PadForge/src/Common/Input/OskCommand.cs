using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace PadForge.Common.Input;

/// <summary>
/// One On-Screen-Keyboard action.
/// </summary>
internal readonly record struct OskCommand(
    OskCommandKind Kind, int A = 0, int B = 0, int C = 0, string Shape = null);

/// <summary>
/// Keyboard/mouse/consumer capabilities of a HID device's report layout, parsed from the
/// profile's descriptor bytes and cached per profile id.
/// </summary>
internal sealed class KbmDeviceCaps
{
    // ---- HID usage pages ----
    private const ushort PageGenericDesktop = 0x01;
    private const ushort PageKeyboard = 0x07;
    private const ushort PageLed = 0x08;
    private const ushort PageButton = 0x09;
    private const ushort PageConsumer = 0x0C;

    /// <summary>Number of pointer buttons tracked (buttons 1-5).</summary>
    internal const int WindowsMouseButtons = 5;

    /// <summary>Keyboard page (0x07) input fields are declared.</summary>
    public bool HasKeyboard { get; private set; }

    /// <summary>LED page (0x08) output fields are declared in the keyboard collection.</summary>
    public bool HasKeyboardLeds { get; private set; }

    /// <summary>Keyboard page array slots summed across array fields (`Report Count` per field).</summary>
    public int KeyArraySlots { get; private set; }

    /// <summary>
    /// True when every declared key has its own bit, with no array slots limiting how many can be
    /// held at once.
    /// </summary>
    public bool NKeyRollover => HasKeyboard && KeyArraySlots == 0;

    /// <summary>Consumer-control page (0x0C) usages are declared.</summary>
    public bool HasConsumer { get; private set; }

    /// <summary>Consumer page array slots summed across array fields (`Report Count` per field).</summary>
    public int ConsumerArraySlots { get; private set; }

    /// <summary>At least one mouse button or mouse axis field is declared.</summary>
    public bool HasMouse { get; private set; }

    /// <summary>Generic Desktop Wheel (0x01/0x38) declared as an input field.</summary>
    public bool HasWheel { get; private set; }

    /// <summary>Consumer-Control AC Pan (0x0C/0x238) declared as an input field.</summary>
    public bool HasPan { get; private set; }

    /// <summary>Highest declared mouse button number (up to five), 0 = none.</summary>
    public int MouseButtonCount
    {
        get
        {
            int count = 0;
            for (int i = 0; i < _mouseButtons.Length; i++)
                if (_mouseButtons[i]) count = i + 1;
            return count;
        }
    }

    public bool CanSendKey(byte usage) => _keys[usage];

    /// <summary>
    /// A bit key can be held with any number of others. A key that is only in _keys must occupy one
    /// of KeyArraySlots.
    /// </summary>
    public bool IsKeyBit(byte usage) => _keyBits[usage];

    public bool CanSendConsumer(ushort usage) => _consumer.Contains(usage);

    public bool IsConsumerBit(ushort usage) => _consumerBits.Contains(usage);

    /// <summary>One pointer-button index (0-based, up to `WindowsMouseButtons - 1`) is
    /// backed by a descriptor field.</summary>
    public bool CanSendMouseButton(int index)
        => index >= 0 && index < _mouseButtons.Length && _mouseButtons[index];

    /// <summary>Keyboard usages declared (0x00..0xFF).</summary>
    private readonly bool[] _keys = new bool[256];
    private readonly bool[] _keyBits = new bool[256];

    /// <summary>Consumer-control usages declared.</summary>
    private readonly HashSet<ushort> _consumer = new HashSet<ushort>();
    private readonly HashSet<ushort> _consumerBits = new HashSet<ushort>();

    /// <summary>Mouse buttons 1-5 (index 0-4).</summary>
    private readonly bool[] _mouseButtons = new bool[5];

    /// <summary>Profile id -> caps. Never persisted.</summary>
    private static readonly ConcurrentDictionary<string, KbmDeviceCaps> s_byProfile =
        new ConcurrentDictionary<string, KbmDeviceCaps>(StringComparer.OrdinalIgnoreCase);

    /// <summary>Summarized keyboard/mouse capabilities of <paramref name="profile"/>;
    /// `null` when no profile is given.</summary>
    public static KbmDeviceCaps For(HIDMaestro.HMProfile profile)
    {
        if (profile == null) return null;
        // Ids are compared case-insensitively, and a null id shares the empty-id entry. Entries
        // are never removed, so a descriptor read that throws caches empty caps for that id. Under
        // a race the factory may run more than once, but only one result is stored.
        return s_byProfile.GetOrAdd(profile.Id ?? string.Empty, _ =>
        {
            byte[] descriptorBytes;
            try { descriptorBytes = profile.GetDescriptorBytes(); }
            catch { descriptorBytes = null; }
            return FromDescriptor(descriptorBytes);
        });
    }

    /// <summary>Structural core of <see cref="For"/>. A missing page/field is simply an
    /// absent capability.</summary>
    public static KbmDeviceCaps FromDescriptor(byte[] descriptor)
    {
        var caps = new KbmDeviceCaps();
        // A missing or empty descriptor gives caps with every capability absent.
        if (descriptor == null || descriptor.Length == 0) return caps;

        var map = ReportMap.Parse(descriptor);

        // ---- Mouse: scan the Mouse application collection ----
        if (map.FirstCollection(PageGenericDesktop, 0x02) is int mouseCol)
        {
            foreach (Report r in map.ReportsOf(mouseCol, Kind.Input))
            {
                foreach (Field f in r.Fields)
                {
                    // Mouse support is read only from variable data fields in the mouse
                    // collection. Array-style buttons are not counted.
                    if (f.Collection != mouseCol || f.Constant || !f.Variable) continue;
                    for (int i = 0; i < f.Count; i++)
                    {
                        uint u = f.UsageAt(i);
                        ushort page = (ushort)(u >> 16), usage = (ushort)u;
                        // Buttons above 5 are ignored because _mouseButtons holds five.
                        if (page == PageButton && usage >= 1 && usage <= WindowsMouseButtons)
                        { caps._mouseButtons[usage - 1] = true; caps.HasMouse = true; }
                        else if (page == PageGenericDesktop && (usage == 0x30 || usage == 0x31)) { caps.HasMouse = true; }
                        else if (page == PageGenericDesktop && usage == 0x38) { caps.HasWheel = caps.HasMouse = true; }
                        else if (page == PageConsumer && usage == 0x238) { caps.HasPan = caps.HasMouse = true; }
                    }
                }
            }
        }

        // ---- Keyboard: scan the Keyboard application collection ----
        if (map.FirstCollection(PageGenericDesktop, 0x06) is int kbCol)
        {
            foreach (Report r in map.ReportsOf(kbCol, Kind.Input))
            {
                if (!HasPage(r, kbCol, PageKeyboard)) continue;
                foreach (Field f in r.Fields)
                {
                    if (f.Constant) continue;
                    if (f.Variable)
                    {
                        // each usage its own 1-bit slot
                        for (int i = 0; i < f.Count; i++)
                        {
                            uint u = f.UsageAt(i);
                            // Usage ids above 0xFF are skipped because _keys is indexed by byte.
                            if (u >> 16 == PageKeyboard && (u & 0xFFFF) <= 0xFF)
                            {
                                caps._keys[(byte)(u & 0xFF)] = true;
                                caps._keyBits[(byte)(u & 0xFF)] = true;
                                caps.HasKeyboard = true;
                            }
                        }
                        continue;
                    }
                    // An array field whose first range is not on the keyboard page is skipped.
                    if (f.Usages.Length == 0 || f.Usages[0].Min >> 16 != PageKeyboard) continue;
                    int reachable = 0;
                    foreach (uint u in f.ReachableArrayUsages())
                    {
                        if (u >> 16 != PageKeyboard || (u & 0xFFFF) > 0xFF) continue;
                        // Keyboard array values 0x00-0x03 are the HID reserved and error codes,
                        // not keys.
                        if ((u & 0xFF) <= 3) continue;
                        caps._keys[u & 0xFF] = true;
                        reachable++;
                    }
                    // Slots count only when the array can reach at least one key. An array of
                    // reserved codes alone adds nothing.
                    if (reachable > 0) { caps.HasKeyboard = true; caps.KeyArraySlots += f.Count; }
                }
                // Only the first input report carrying keyboard-page fields is scanned, so slots
                // from other reports are not added.
                break;   // only the main input report for KeyArraySlots' own count
            }

            // ---- LEDs: any Keyboard-collection output field on page 0x08 (LEDs) ----
            foreach (Report r in map.ReportsOf(kbCol, Kind.Output))
            {
                // One LED-page output field in the keyboard collection is enough.
                if (HasPage(r, kbCol, PageLed)) { caps.HasKeyboardLeds = true; break; }
            }
        }

        // ---- Consumer control: scan the Consumer Control application collection ----
        if (map.FirstCollection(PageConsumer, 1) is int ccCol)
        {
            foreach (Report r in map.ReportsOf(ccCol, Kind.Input))
            {
                if (!HasPage(r, ccCol, PageConsumer)) continue;
                foreach (Field f in r.Fields)
                {
                    if (f.Constant) continue;
                    if (f.Variable)
                    {
                        for (int i = 0; i < f.Count; i++)
                        {
                            uint u = f.UsageAt(i);
                            // Usage 0 is skipped, since it names no control.
                            if (u >> 16 == PageConsumer && (u & 0xFFFF) != 0)
                            { caps._consumer.Add((ushort)u); caps._consumerBits.Add((ushort)u); }
                        }
                        continue;
                    }
                    int reachable = 0;
                    foreach (uint u in f.ReachableArrayUsages())
                    {
                        if (u >> 16 != PageConsumer || (u & 0xFFFF) == 0) continue;
                        caps._consumer.Add((ushort)u); reachable++;
                    }
                    if (reachable > 0) caps.ConsumerArraySlots += f.Count;
                }
                caps.HasConsumer = caps._consumer.Count > 0;
                // HasConsumer and the slot count come only from the first input report with
                // consumer-page fields.
                break;   // only the main input report for ConsumerArraySlots' own count
            }
        }

        return caps;
    }

    private static bool HasPage(Report r, int collection, ushort page)
    {
        foreach (Field f in r.Fields)
        {
            if (f.Collection != collection || f.Constant) continue;
            foreach (UsageRange u in f.Usages)
                if (u.Min >> 16 == page) return true;
        }
        return false;
    }

    // ---- minimal report descriptor walker: item headers, globals (usage page / logical /
    // report count / report id / push / pop), local usages and usage ranges, main items,
    // top-level collections ----

    private enum Kind : byte { Input = 0, Output = 1, Feature = 2 }

    private readonly struct UsageRange
    {
        public readonly uint Min, Max;
        public UsageRange(uint min, uint max) { Min = min; Max = max; }
        public int Count => (int)(Max - Min) + 1;
    }

    private sealed class Field
    {
        public Kind Kind;
        public int Collection = -1;
        public int Count;              // ReportCount
        public int LogicalMin, LogicalMax;
        public bool Constant, Variable;
        public UsageRange[] Usages = System.Array.Empty<UsageRange>();

        /// <summary>Full usage (page<<16 | id) of the `i`th element across all the field's ranges.</summary>
        public uint UsageAt(int i)
        {
            foreach (UsageRange u in Usages)
            {
                if (i < u.Count) return u.Min + (uint)i;
                i -= u.Count;
            }
            // Past the last declared usage, the last range's maximum repeats for the remaining
            // elements. A field with no usages reports 0.
            return Usages.Length > 0 ? Usages[Usages.Length - 1].Max : 0;
        }

        /// <summary>Every array usage reachable given LogicalMin/LogicalMax as index bounds.</summary>
        public System.Collections.Generic.IEnumerable<uint> ReachableArrayUsages()
        {
            // Span computed in `long` so a maximal 32-bit logical range doesn't wrap negative.
            // A negative span means nothing is reachable.
            long span = (long)LogicalMax - LogicalMin;
            // An inverted logical range yields no usages.
            if (span < 0) yield break;
            long index = 0;
            foreach (UsageRange u in Usages)
                for (uint v = u.Min; ; v++) { if (index > span) yield break; yield return v; index++; if (v == u.Max) break; }
        }
    }

    private sealed class Report
    {
        public Kind Kind;
        public byte Id;
        public readonly List<Field> Fields = new List<Field>();
    }

    private sealed class ReportMap
    {
        private readonly List<(ushort Page, ushort Usage)> _collections = new List<(ushort, ushort)>();   // (page, usage)
        private readonly List<Report> _reports = new List<Report>();

        public int? FirstCollection(ushort page, ushort usage)
        {
            for (int i = 0; i < _collections.Count; i++)
                if (_collections[i].Page == page && _collections[i].Usage == usage) return i;
            return null;
        }

        public IEnumerable<Report> ReportsOf(int collection, Kind kind)
        {
            foreach (Report r in _reports)
            {
                if (r.Kind != kind) continue;
                foreach (Field f in r.Fields)
                    if (f.Collection == collection) { yield return r; break; }
            }
        }

        public static ReportMap Parse(byte[] d)
        {
            var map = new ReportMap();
            var g = new Globals();
            var gStack = new Stack<Globals>();
            var locals = new List<LocalUsage>();
            uint? usageMin = null;
            int usageMinSize = 0;
            int blockCount = 0, tlcBlocks = 0, tlcDepth = 0, activeTlc = -1;
            int pos = 0;
            while (pos < d.Length)
            {
                byte prefix = d[pos];
                if (prefix == 0xFE)   // long item
                {
                    if (pos + 1 >= d.Length) break;
                    // Long item layout: prefix, data size, long tag, then data. That is 3 header
                    // bytes plus the size.
                    pos += 3 + d[pos + 1];
                    continue;
                }
                int size = prefix & 0x03;
                // Size code 3 means 4 data bytes.
                if (size == 3) size = 4;
                // A truncated item ends parsing, keeping everything parsed so far.
                if (pos + 1 + size > d.Length) break;
                uint data = 0;
                for (int i = 0; i < size; i++) data |= (uint)d[pos + 1 + i] << (8 * i);
                // Sign-extended copy used for Logical Minimum. Empty items give 0.
                int sdata = size switch { 1 => unchecked((sbyte)data), 2 => unchecked((short)data), 4 => unchecked((int)data), _ => 0 };

                int type = (prefix >> 2) & 3;
                int tag = prefix >> 4;
                pos += 1 + size;
                switch (type)
                {
                case 0:   // main
                    // A Usage Page item can follow the usages it applies to, so short usages are
                    // re-paged here, before the main item turns them into a field.
                    ConcatenateLastUsagePage(locals, g.UsagePage);
                    switch (tag)
                    {
                    case 8:   // Input
                        map.AddField(Kind.Input, data, g, locals, activeTlc);
                        break;
                    case 9:   // Output
                        map.AddField(Kind.Output, data, g, locals, activeTlc);
                        break;
                    case 11:  // Feature
                        map.AddField(Kind.Feature, data, g, locals, activeTlc);
                        break;
                    case 10:  // collection
                        // Only top-level collections get an entry. Fields in nested collections
                        // take the enclosing top-level index.
                        if (tlcDepth == 0)
                        {
                            // With no usage declared, the collection is recorded as usage 0 on the
                            // current page.
                            uint app = locals.Count > 0 ? locals[0].Min : ((uint)g.UsagePage << 16);
                            activeTlc = map._collections.Count;
                            map._collections.Add(((ushort)(app >> 16), (ushort)app));
                        }
                        tlcDepth++;
                        break;
                    case 12:  // end collection
                        if (tlcDepth > 0) tlcDepth--;
                        break;
                    }
                    // clear locals after any main item
                    locals.Clear();
                    usageMin = null;
                    blockCount = tlcBlocks = 0;
                    break;
                case 1:   // global
                    switch (tag)
                    {
                    case 0: g.UsagePage = (ushort)data; break;
                    case 1: g.LogicalMin = sdata; break;
                    // The maximum is kept raw with its size so AddField can choose between signed
                    // and unsigned once the minimum is known.
                    case 2: g.LogicalMaxRaw = data; g.LogicalMaxSize = size; break;
                    case 8: g.ReportId = (byte)data; break;
                    case 9: g.ReportCount = (int)data; break;
                    // Globals is a struct, so the pushed state is a copy unaffected by later
                    // items.
                    case 10: gStack.Push(g); break;
                    // A Pop with nothing pushed is ignored.
                    case 11: if (gStack.Count > 0) g = gStack.Pop(); break;
                    }
                    break;
                case 2:   // local
                    if (tag == 10)   // delimiter
                    {
                        if (data != 0) { blockCount++; tlcBlocks++; }
                        else if (blockCount > 0) blockCount--;
                    }
                    else if (tlcBlocks <= 1 && tag <= 2)
                    switch (tag)
                    {
                    case 0: locals.Add(new LocalUsage{ Min = Complete(data, size, g.UsagePage), Max = Complete(data, size, g.UsagePage), Extended = size == 4 }); break;
                    case 1: usageMin = data; usageMinSize = size; break;
                    case 2:
                        if (usageMin.HasValue)
                        {
                            uint mn = usageMin.Value;
                            uint mx = Complete(data, size, g.UsagePage);
                            // Picks the range start's page. A 4-byte Usage Maximum paired with a
                            // shorter Usage Minimum lends the minimum its page, so Minimum 0x04
                            // with Maximum 0x00070065 gives 0x00070004. Otherwise the minimum is
                            // completed with the current Usage Page.
                            uint from = size == 4 ? (usageMinSize == 4 ? mn : (mx & 0xFFFF0000) | (mn & 0xFFFF)) : Complete(mn, 2, g.UsagePage);
                            // A reversed range is dropped, so every stored range has Min <= Max
                            // and a positive Count.
                            if (mx >= from) locals.Add(new LocalUsage{ Min = from, Max = mx, Extended = size == 4 });
                        }
                        usageMin = null;
                        break;
                    }
                    break;
                }
            }
            return map;
        }

        private static uint Complete(uint data, int size, ushort page)
        {
            // Short usage data takes the current page. Only the low 16 bits are kept.
            return size == 4 ? data : ((uint)page << 16) | (data & 0xFFFF);
        }

        /// <summary>Moves the trailing non-extended local usages onto the current usage page,
        /// stopping at the first one already on it.</summary>
        private static void ConcatenateLastUsagePage(List<LocalUsage> locals, ushort page)
        {
            for (int i = locals.Count - 1; i >= 0; i--)
            {
                LocalUsage u = locals[i];
                // A 4-byte usage names its own page and is never re-paged.
                if (u.Extended) continue;
                // Everything earlier than a usage already on this page is taken as declared under
                // it, so the walk stops there.
                if ((ushort)(u.Max >> 16) == page) break;
                u.Min = ((uint)page << 16) | (u.Min & 0xFFFF);
                u.Max = ((uint)page << 16) | (u.Max & 0xFFFF);
                locals[i] = u;
            }
        }

        private struct Globals { public ushort UsagePage; public int LogicalMin; public uint LogicalMaxRaw; public int LogicalMaxSize, ReportCount; public byte ReportId; }
        private struct LocalUsage { public uint Min, Max; public bool Extended; }

        private void AddField(Kind kind, uint flags, Globals g, List<LocalUsage> locals, int tlc)
        {
            Report report = null;
            foreach (Report existing in _reports)
                if (existing.Kind == kind && existing.Id == g.ReportId) { report = existing; break; }
            if (report == null) { report = new Report { Kind = kind, Id = g.ReportId }; _reports.Add(report); }

            int logicalMax = g.LogicalMaxSize switch { 1 => unchecked((sbyte)g.LogicalMaxRaw), 2 => unchecked((short)g.LogicalMaxRaw), 4 => unchecked((int)g.LogicalMaxRaw), _ => 0 };
            // A non-negative minimum with a sign-extended maximum below it: read the maximum as unsigned.
            if (g.LogicalMin >= 0 && logicalMax < g.LogicalMin)
                logicalMax = (int)System.Math.Min(g.LogicalMaxRaw, int.MaxValue);   // honor the declared-unsigned bound, not a blind sign cast of its bit pattern
            UsageRange[] ranges = new UsageRange[locals.Count];
            for (int i = 0; i < locals.Count; i++) ranges[i] = new UsageRange(locals[i].Min, locals[i].Max);
            // Main-item flag bit 0 is Constant and bit 1 is Variable. A clear bit 1 means an array
            // field.
            report.Fields.Add(new Field{ Kind = kind, Count = g.ReportCount, LogicalMin = g.LogicalMin, LogicalMax = logicalMax, Constant = (flags & 1) != 0, Variable = (flags & 2) != 0, Collection = tlc, Usages = ranges });
        }
    }
}
