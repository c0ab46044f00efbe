using System;
using System.Collections.Generic;

namespace HIDMaestro.Internal;

/// <summary>
/// Packs keyboard, mouse and consumer-control state into the input reports of whatever
/// descriptor a device declared (a keyboard, a mouse, or both), and decodes the
/// keyboard LED output report.
/// </summary>
internal sealed class KeyboardMousePacker
{
    private const ushort PageGenericDesktop = 0x01;
    private const ushort PageKeyboard = 0x07;
    private const ushort PageLed = 0x08;
    private const ushort PageButton = 0x09;
    private const ushort PageConsumer = 0x0C;

    public readonly HidReportMap Map;

    // ----- mouse layout: buttons as 1-bit fields over one usage, motion clamped -----
    private readonly List<HidReportLayout> _mouseReports = [];
    private readonly Dictionary<int, (HidField Field, int Index)> _mouseButtons = [];
    private readonly (HidField Field, int Index)? _x, _y, _wheel, _pan;
    private readonly int _mouseButtonMax; // largest button number on that layout
    private readonly Dictionary<int, (HidField Field, int Index)> _extraButtons = [];
    private readonly HidReportLayout? _extraButtonReport; // an input report the extras ride on

    // ----- keyboard layout: modifier bits + key arrays -----
    private readonly HidReportLayout? _keyboardReport;
    private readonly HidReportLayout? _keyboardLedReport;

    // ----- consumer control -----
    private readonly HidReportLayout? _consumerReport;

    private readonly int _maxInputFrameBytes;

    public bool HasMouse => _mouseReports.Count > 0;
    public bool HasKeyboard => _keyboardReport != null;
    public bool HasConsumer => _consumerReport != null;
    public bool HasKeyboardLeds => _keyboardLedReport != null;
    public int ButtonCount => _mouseButtonMax + _extraButtons.Count;

    public KeyboardMousePacker(byte[] descriptor)
        : this(HidReportMap.Parse(descriptor)) { }

    public KeyboardMousePacker(HidReportMap map)
    {
        Map = map;

        if (Map.FirstCollection(PageGenericDesktop, 0x02) is { } mouse)
        {
            // A mouse's input report is the one carrying the usages a mouse adds to any
            // pointing device (buttons, X/Y motion, wheels)—independent of the report id.
            foreach (var r in Map.ReportsOf(mouse, HidReportKind.Input))
            {
                var lead = false;
                foreach (var f in r.Fields)
                {
                    // Only non-constant variable fields directly in the mouse collection count.
                    if (f.Collection != mouse.Index || f.Constant || !f.Variable) continue;
                    for (var j = 0; j < f.Count; j++)
                    {
                        var u = f.UsageAt(j);
                        var pg = HidField.PageOf(u);
                        var id = HidField.IdOf(u);
                        if (pg == PageButton && id > 0)
                        {
                            // TryAdd keeps the first field for each button number; a report leads
                            // only if it adds something no earlier report had.
                            lead |= _mouseButtons.TryAdd(id, (f, j));
                            continue;
                        }
                        // The first X, Y, wheel and pan found win; a later report repeating one of
                        // them is not added for it.
                        if (pg == PageGenericDesktop && id == 0x30 && _x == null) { _x = (f, j); lead = true; }
                        else if (pg == PageGenericDesktop && id == 0x31 && _y == null) { _y = (f, j); lead = true; }
                        else if (pg == PageGenericDesktop && id == 0x38 && _wheel == null) { _wheel = (f, j); lead = true; }
                        else if (pg == PageConsumer && id == 0x238 && _pan == null) { _pan = (f, j); lead = true; }
                    }
                }
                if (lead) _mouseReports.Add(r);
            }
            // Frames are emitted in ascending report id order, whatever order the map listed them
            // in.
            _mouseReports.Sort((a, b) => a.ReportId.CompareTo(b.ReportId));
            foreach (var id in _mouseButtons.Keys) _mouseButtonMax = Math.Max(_mouseButtonMax, id);

            // Buttons past the mouse collection (multi-function mice)?
            foreach (var c in Map.Collections)
            {
                // Mouse, keyboard, system control and consumer collections are skipped so their
                // usages are not taken as extra mouse buttons.
                if (c.Index == mouse.Index || IsSystemCollection(c)) continue;
                foreach (var r in Map.ReportsOf(c, HidReportKind.Input))
                {
                    foreach (var f in r.Fields)
                    {
                        if (f.Collection != c.Index || f.Constant || !f.Variable) continue;
                        for (var j = 0; j < f.Count; j++)
                        {
                            var u = f.UsageAt(j);
                            if (HidField.PageOf(u) != PageButton || HidField.IdOf(u) == 0) continue;
                            // Extra buttons are numbered after the mouse's highest button: with
                            // mouse buttons 1..5, Button 1 of another collection becomes button 6.
                            _extraButtons.TryAdd(_mouseButtonMax + HidField.IdOf(u), (f, j));
                            _extraButtonReport ??= r;
                        }
                    }
                    // Only the first input report found with such buttons is used; the scan stops
                    // at the first collection that has one.
                    if (_extraButtonReport != null) break;
                }
                if (_extraButtonReport != null) break;
            }
        }

        if (Map.FirstCollection(PageGenericDesktop, 0x06) is { } keyboard)
        {
            foreach (var r in Map.ReportsOf(keyboard, HidReportKind.Input))
                if (HasPage(r, keyboard, PageKeyboard)) { _keyboardReport = r; break; }
            foreach (var r in Map.ReportsOf(keyboard, HidReportKind.Output))
                if (HasPage(r, keyboard, PageLed)) { _keyboardLedReport = r; break; }
        }

        if (Map.FirstCollection(PageConsumer, 0x01) is { } consumer)
            foreach (var r in Map.ReportsOf(consumer, HidReportKind.Input))
                if (HasPage(r, consumer, PageConsumer)) { _consumerReport = r; break; }

        foreach (var r in Map.Reports)
            if (r.Kind == HidReportKind.Input) _maxInputFrameBytes = Math.Max(_maxInputFrameBytes, r.FrameBytes);
    }

    private static bool IsSystemCollection(HidCollection c) =>
        (c.UsagePage == PageGenericDesktop && c.Usage is 0x02 or 0x06 or 0x80) || // mouse, keyboard, system control
        (c.UsagePage == PageConsumer && c.Usage == 0x01);

    private static bool HasPage(HidReportLayout r, HidCollection c, ushort page)
    {
        foreach (var f in r.Fields)
        {
            if (f.Collection != c.Index || f.Constant) continue;
            foreach (var u in f.Usages)
                if (HidField.PageOf(u.Min) == page) return true;
        }
        return false;
    }

    // ===================================================================
    // Input
    // ===================================================================

    private static byte[] Frame(ref byte[]? buffer, HidReportLayout r)
    {
        // A reused buffer is cleared so fields not written this time read as 0; byte 0 holds the
        // id only when the report has one.
        if (buffer == null || buffer.Length != r.FrameBytes) buffer = new byte[r.FrameBytes];
        else Array.Clear(buffer);
        if (r.ReportId != 0) buffer[0] = r.ReportId;
        return buffer;
    }

    // Reuse the i-th frame of a list, adding one when the list is that short.
    private static byte[] FrameAt(List<byte[]> frames, int i, HidReportLayout r)
    {
        // Callers ask for indexes in order from 0, so i is never past the end of the list.
        if (i == frames.Count) frames.Add(new byte[r.FrameBytes]);
        var frame = frames[i];
        Frame(ref frame, r);
        frames[i] = frame;
        return frame;
    }

    // Add a usage to a distinct-usage list (the report's slots carry usages, not scan codes).
    private static int AddOnce(uint[] usages, int n, uint u)
    {
        for (var i = 0; i < n; i++) if (usages[i] == u) return n;
        usages[n] = u;
        return n + 1;
    }

    /// <summary>
    /// Pack one mouse state. Motion that does not fit one report's field widths is
    /// carried in further input frames of the same call.
    /// </summary>
    public List<byte[]> PackMouse(in HMMouseState s, ref uint lastExtraButtons, ref bool extraSent,
        KeyboardMouseBuffers b)
    {
        if (_mouseReports.Count == 0)
            throw new InvalidOperationException(
                "This profile's descriptor declares no mouse collection (Generic Desktop, Mouse).");

        var frames = b.Frames;
        // The list and the byte arrays in it are reused, so the caller must consume them before
        // the next PackMouse call.
        frames.Clear();
        var f = 0;

        // An axis the descriptor lacks must be zeroed here: Put is never called for it, so its
        // remainder would stay non-zero and the do/while below would never end.
        var sx = _x != null ? s.X : 0;
        var sy = _y != null ? s.Y : 0;
        var sw = _wheel != null ? s.Wheel : 0;
        var sp = _pan != null ? s.Pan : 0;

        // One frame per report carrying motion—all pointer buttons included—repeated
        // while motion remains outstanding.
        do
        {
            // Every frame repeats the pointer buttons, so buttons stay held across the extra
            // frames that carry split motion.
            foreach (var r in _mouseReports)
            {
                var frame = FrameAt(b.Motion, f++, r);
                foreach (var (id, (field, idx)) in _mouseButtons)
                    if (id <= 32 && field.ReportId == r.ReportId)
                        HidReportMap.Write(frame, field, idx, ((int)s.Buttons >> (id - 1)) & 1);
                if (In(r, _x)) sx = Put(frame, _x, sx);
                if (In(r, _y)) sy = Put(frame, _y, sy);
                if (In(r, _wheel)) sw = Put(frame, _wheel, sw);
                if (In(r, _pan)) sp = Put(frame, _pan, sp);
                frames.Add(frame);
            }
        } while (sx != 0 || sy != 0 || sw != 0 || sp != 0);

        // Buttons beyond the mouse collection's, on the report they were found in. They
        // are sent the first time and then only when they change.
        if (_extraButtonReport != null)
        {
            uint buttons = 0;
            foreach (var (id, _) in _extraButtons)
                if (id <= 32 && ((int)s.Buttons >> (id - 1) & 1) != 0) buttons |= 1u << (id - 1);

            // lastExtraButtons and extraSent are the caller's per-device state and are updated
            // only when a frame is added.
            if (!extraSent || buttons != lastExtraButtons)
            {
                var frame = Frame(ref b.Extra, _extraButtonReport);
                foreach (var (id, (field, idx)) in _extraButtons)
                    if (id <= 32) HidReportMap.Write(frame, field, idx, ((int)buttons >> (id - 1)) & 1);
                frames.Add(frame);
                lastExtraButtons = buttons;
                extraSent = true;
            }
        }

        return frames;
    }

    private static bool In(HidReportLayout r, (HidField Field, int Index)? at) =>
        at is { } v && v.Field.ReportId == r.ReportId;

    // Write what fits and return the remainder carried to the next frame: relative
    // axes carry their magnitude, absolute ones their (clamped) value.
    private static int Put(byte[] frame, (HidField Field, int Index)? at, int value)
    {
        if (at is not { } a) return 0;
        var (f, i) = a;
        var v = Math.Clamp(value, f.LogicalMin, f.LogicalMax);
        // A relative field whose clamped value flips sign (say logical 1..127 with value -5 gives
        // 1) writes 0 instead, and the zero return then drops the rest, so no motion is sent in
        // the wrong direction.
        if (f.Relative && Math.Sign(v) != Math.Sign(value)) v = 0;
        HidReportMap.Write(frame, f, i, v);
        // Absolute axes never carry a remainder, so they cannot extend the loop.
        if (!f.Relative || v == 0) return 0;
        // Example for a relative field of -127..127 and value 300: this frame gets 127 and returns
        // 173, the next gets 127 and returns 46, the last gets 46 and returns 0.
        var rest = value - v;
        return Math.Sign(rest) != Math.Sign(value) ? 0 : rest;
    }

    /// <summary>
    /// Pack one keyboard state: the modifiers become their single-bit usages and the
    /// distinct keys are spread across the report's array fields and variable usages.
    /// A key no field holds is not reported; more keys than an array field has slots
    /// fill its slots with the rollover error usage.
    /// </summary>
    public byte[] PackKeyboard(HMKeyModifiers modifiers, ReadOnlySpan<HMKey> keys, KeyboardMouseBuffers b)
    {
        if (_keyboardReport == null)
            throw new InvalidOperationException(
                "This profile's descriptor declares no keyboard collection (Generic Desktop, Keyboard).");

        var frame = Frame(ref b.Keyboard, _keyboardReport);
        // Room for up to 8 modifier usages plus every key.
        b.Reserve(8 + keys.Length);
        var usages = b.Usages;

        // Distinct 0x0007 usages: modifiers (0xE0-0xE7), then keys.
        var n = 0;
        for (var i = 0; i < 8; i++)
            if (((byte)modifiers & (1 << i)) != 0) n = AddOnce(usages, n, (uint)PageKeyboard << 16 | 0xE0u + (uint)i);
        foreach (var k in keys)
            if ((byte)k != 0) n = AddOnce(usages, n, (uint)PageKeyboard << 16 | (byte)k);

        // Variable usages take their key as a 0/1 flag; array usages are claimed, left over.
        var kept = b.Flags;
        Array.Clear(kept, 0, n);
        foreach (var f in _keyboardReport.Fields)
        {
            if (f.Constant || !f.Variable) continue;
            for (var j = 0; j < f.Count; j++)
            {
                var u = f.UsageAt(j);
                if (HidField.PageOf(u) != PageKeyboard) continue;
                // Keys taken by a variable usage are marked kept, so they are not placed in an
                // array slot as well.
                var i = Array.IndexOf(usages, u, 0, n);
                HidReportMap.Write(frame, f, j, i >= 0 ? 1 : 0);
                if (i >= 0) kept[i] = true;
            }
        }

        var rest = b.Rest;
        var rn = 0;
        for (var i = 0; i < n; i++) if (!kept[i]) rest[rn++] = usages[i];
        // Sorting makes the slot order ascending usage, whatever order the keys came in.
        Array.Sort(rest, 0, rn);

        // Array fields hold an Index range: a report holds as many keys of its own
        // usage range as it has slots for, spilling the usages out of that range over
        // to the report's other array fields.
        var fit = b.Fits;
        foreach (var f in _keyboardReport.Fields)
        {
            if (f.Constant || f.Variable) continue;
            // Only array fields whose first usage range is on the keyboard page take keys.
            if (f.Usages.Length == 0 || HidField.PageOf(f.Usages[0].Min) != PageKeyboard) continue;
            var m = 0;
            var o = 0;
            for (var i = 0; i < rn; i++)
                if (f.IndexOf(rest[i]) >= 0) fit[m++] = rest[i]; else rest[o++] = rest[i];
            rn = o;

            var empty = EmptyArrayValue(f);
            // Every slot then holds ErrorRollOver (usage 0x01), or the empty value when the field
            // cannot index it.
            if (m > f.Count) // more keys than slots: every slot reports phantom state
            {
                var rollover = f.IndexOf((uint)PageKeyboard << 16 | 0x01u);
                for (var j = 0; j < f.Count; j++)
                    HidReportMap.Write(frame, f, j, rollover >= 0 ? f.LogicalMin + rollover : empty);
            }
            else for (var j = 0; j < f.Count; j++)
                HidReportMap.Write(frame, f, j, j < m ? f.LogicalMin + f.IndexOf(fit[j]) : empty);
        }

        return frame;
    }

    // What an unused array slot reads as: the value of the page's usage 0 when the
    // field maps it, else 0 when the logical range excludes 0, else one past the
    // logical maximum when the field's bits can hold it (0 otherwise).
    private static int EmptyArrayValue(HidField f)
    {
        if (f.Usages.Length > 0)
        {
            // Usage 0 of the field's page, for example id 0 on the keyboard page.
            var idx = f.IndexOf((uint)HidField.PageOf(f.Usages[0].Min) << 16);
            if (idx >= 0) return f.LogicalMin + idx;
        }
        // Example: logical 1..101 gives 0, logical 0..101 in 8 bits gives 102, and logical 0..255
        // in 8 bits gives 0.
        if (f.LogicalMin > 0 || f.LogicalMax < 0) return 0;
        // Capping at 31 bits keeps the result within int.
        var bitMax = f.BitSize >= 31 ? int.MaxValue : (1L << f.BitSize) - 1;
        return f.LogicalMax < bitMax ? f.LogicalMax + 1 : 0;
    }

    /// <summary>
    /// Pack the held consumer-control usages the same way. A usage the report cannot
    /// hold is simply not reported (consumer controls carry no overflow semantics).
    /// </summary>
    public byte[] PackConsumer(ReadOnlySpan<ushort> usages, KeyboardMouseBuffers b)
    {
        if (_consumerReport == null)
            throw new InvalidOperationException(
                "This profile's descriptor declares no consumer control collection (Consumer, Consumer Control).");

        var frame = Frame(ref b.Consumer, _consumerReport);
        b.Reserve(usages.Length);
        var all = b.Usages;
        var n = 0;
        foreach (var u in usages)
            if (u != 0) all[n++] = (uint)PageConsumer << 16 | u;

        var kept = b.Flags;
        Array.Clear(kept, 0, n);
        foreach (var f in _consumerReport.Fields)
        {
            if (f.Constant || !f.Variable) continue;
            for (var j = 0; j < f.Count; j++)
            {
                var u = f.UsageAt(j);
                var hit = false;
                for (var i = 0; i < n; i++)
                    if (all[i] == u) { hit = true; kept[i] = true; }
                HidReportMap.Write(frame, f, j, hit ? 1 : 0);
            }
        }

        var rest = b.Rest;
        var rn = 0;
        for (var i = 0; i < n; i++) if (!kept[i]) rest[rn++] = all[i];
        var fit = b.Fits;
        foreach (var f in _consumerReport.Fields)
        {
            if (f.Constant || f.Variable) continue;
            var m = 0;
            var o = 0;
            for (var i = 0; i < rn; i++)
                if (f.IndexOf(rest[i]) >= 0) fit[m++] = rest[i]; else rest[o++] = rest[i];
            rn = o;

            var empty = EmptyArrayValue(f);
            // Here the usages are neither sorted nor checked for rollover: slots fill in the
            // caller's order and usages past f.Count are dropped.
            for (var j = 0; j < f.Count; j++)
                HidReportMap.Write(frame, f, j, j < m ? f.LogicalMin + f.IndexOf(fit[j]) : empty);
        }

        return frame;
    }

    /// <summary>
    /// The report id of the descriptor's first input report, 0 when it declares none.
    /// </summary>
    public byte FirstInputReportId
    {
        get
        {
            foreach (var r in Map.Reports)
                if (r.Kind == HidReportKind.Input) return r.ReportId;
            return 0;
        }
    }

    /// <summary>
    /// Fill <paramref name="b"/>.<see cref="KeyboardMouseBuffers.Release"/> with a
    /// neutral frame for the input report <paramref name="frame"/> carries: absolute
    /// axes kept, other variable usages set to 0, a hat switch to its null value, and
    /// array fields to their empty-slot value. Returns the frame's length, or -1 when
    /// the report is unknown or the frame too short.
    /// </summary>
    public int ReleaseOf(ReadOnlySpan<byte> frame, KeyboardMouseBuffers b)
    {
        // With no report ids in the descriptor the lookup uses id 0 and byte 0 is data.
        var id = Map.UsesReportIds && frame.Length > 0 ? frame[0] : (byte)0;
        if (Map.Find(HidReportKind.Input, id) is not { } layout || frame.Length < layout.FrameBytes) return -1;

        // Sized to the largest input frame so one buffer serves every input report.
        b.Release ??= new byte[_maxInputFrameBytes];
        var release = b.Release;
        // Copying first keeps constant fields and absolute axes at the values the frame already
        // had.
        frame.Slice(0, layout.FrameBytes).CopyTo(release);
        foreach (var f in layout.Fields)
        {
            if (f.Constant) continue;
            if (!f.Variable)
            {
                var empty = EmptyArrayValue(f);
                for (var i = 0; i < f.Count; i++) HidReportMap.Write(release, f, i, empty);
                continue;
            }
            for (var i = 0; i < f.Count; i++)
            {
                var u = f.UsageAt(i);
                var desktop = HidField.PageOf(u) == PageGenericDesktop;
                var id2 = HidField.IdOf(u);
                // Generic Desktop 0x30 to 0x37 are X through Dial; only their absolute forms are
                // kept, relative ones go to 0.
                var absoluteAxis = !f.Relative && desktop && id2 >= 0x30 && id2 <= 0x37;
                if (absoluteAxis) continue;
                // Absolute axes keep their position; a hat switch goes to its null state.
                var hat = desktop && id2 == 0x39;
                HidReportMap.Write(release, f, i, hat ? EmptyArrayValue(f) : 0);
            }
        }
        return layout.FrameBytes;
    }

    // ===================================================================
    // Output: keyboard LED states (host -> device)
    // ===================================================================

    /// <summary>
    /// Decode an output report naming a keyboard LED. <paramref name="data"/> is the
    /// report's data without its id byte; <see langword="null"/> when the report is not one.
    /// </summary>
    public HMKeyboardLeds? DecodeLeds(byte reportId, ReadOnlySpan<byte> data)
    {
        if (_keyboardLedReport is not { } r) return null;

        // An output report with another id is not the LED report; without report ids the id is 0.
        if (reportId != r.ReportId) return null;

        var leds = 0;
        foreach (var f in r.Fields)
        {
            if (f.Constant || !f.Variable) continue;
            for (var i = 0; i < f.Count; i++)
            {
                var u = f.UsageAt(i);
                if (HidField.PageOf(u) != PageLed) continue;
                var id = HidField.IdOf(u);
                // LED usages 1 to 8 map to bits 0 to 7 of the result: Num Lock (1) to bit 0, Caps
                // Lock (2) to bit 1; others do not fit the byte and are ignored.
                if (id is < 1 or > 8) continue;
                if (HidReportMap.ReadData(data, f, i) != 0) leds |= 1 << (id - 1);
            }
        }
        return (HMKeyboardLeds)(byte)leds;
    }
}
