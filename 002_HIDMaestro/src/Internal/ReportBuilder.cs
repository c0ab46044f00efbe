using System;
using System.Collections.Generic;

namespace HIDMaestro.Internal;

/// <summary>
/// Builds a gamepad profile's input report from an <see cref="HMGamepadState"/> by the profile's
/// own HID descriptor and layout: the report its gamepad (or joystick) collection sends, each
/// axis, hat and button field filled from the state. A profile whose model carries report
/// programs runs those instead; this is the report of a profile that only declares a descriptor.
/// </summary>
internal sealed class ReportBuilder
{
    private const ushort PageGenericDesktop = 0x01;
    private const ushort PageSimulation = 0x02;
    private const ushort PageButton = 0x09;
    private const ushort UsageHat = 0x39;
    private const ushort UsageAccelerator = 0xC4;
    private const ushort UsageBrake = 0xC5;

    /// <summary>What one element of a field carries.</summary>
    private enum Source : byte { Zero, Slot, SlotInverted, CombinedTriggers, Hat, Button }

    private readonly record struct Element(HidField Field, int Index, Source Source, int Slot, uint Mask);

    private readonly HidReportLayout? _report;
    private readonly Element[] _elements;

    /// <summary>The input report the builder fills, null when the descriptor declares none.</summary>
    public HidReportLayout? Report => _report;

    /// <summary>The report's id, 0 when the descriptor numbers no reports.</summary>
    public byte ReportId => _report?.ReportId ?? 0;

    /// <summary>Bytes of one input report, the id byte included.</summary>
    public int InputReportByteSize => _report?.FrameBytes ?? 0;

    public ReportBuilder(HidReportMap map, HMLayout? layout)
    {
        _report = InputReportOf(map);
        var elements = new List<Element>();
        if (_report == null)
        {
            _elements = [];
            return;
        }
        var roles = new Roles(layout);
        foreach (var f in _report.Fields)
        {
            if (f.Constant) continue;
            for (int i = 0; i < f.Count; i++)
            {
                uint usage = f.Variable ? f.UsageAt(i) : 0;
                ushort page = HidField.PageOf(usage), id = HidField.IdOf(usage);
                Element e = new(f, i, Source.Zero, 0, 0);
                if (page == PageGenericDesktop && id == UsageHat)
                    e = e with { Source = Source.Hat };
                else if (page == PageGenericDesktop && id >= 0x30 && id <= 0x37)
                    e = roles.Axis(id - 0x30, e);
                else if (page == PageSimulation && (id == UsageBrake || id == UsageAccelerator))
                    // Brake is the left trigger's pedal and Accelerator the right's.
                    e = e with { Source = Source.Slot, Slot = id == UsageBrake ? 4 : 5 };
                else if (page == PageButton && id > 0)
                    e = e with { Source = Source.Button, Mask = roles.ButtonMask(id - 1) };
                elements.Add(e);
            }
        }
        // A trigger the layout puts on an axis the report lacks, or on a stick's axis, rides on
        // the Simulation pedal of its side when the report has one.
        _elements = elements.ToArray();
    }

    /// <summary>The report a gamepad sends: the first input report of the gamepad or joystick
    /// collection, else the first input report.</summary>
    private static HidReportLayout? InputReportOf(HidReportMap map)
    {
        var collection = map.FirstCollection(PageGenericDesktop, 0x05) ?? map.FirstCollection(PageGenericDesktop, 0x04);
        if (collection != null)
            foreach (var r in map.ReportsOf(collection, HidReportKind.Input))
                return r;
        foreach (var r in map.Reports)
            if (r.Kind == HidReportKind.Input) return r;
        return null;
    }

    /// <summary>
    /// Writes the state into <paramref name="frame"/>, which is <see cref="InputReportByteSize"/>
    /// long: the id byte first when the report has one. The six slots are the sticks and triggers
    /// resolved to 0..1, NaN at rest.
    /// </summary>
    public void Build(in HMGamepadState st, ReadOnlySpan<float> slots, byte[] frame)
    {
        if (_report == null) return;
        Array.Clear(frame);
        if (_report.ReportId != 0) frame[0] = _report.ReportId;
        uint buttons = (uint)st.Buttons | DerivedButtons(st, slots);
        foreach (var e in _elements)
        {
            var f = e.Field;
            int value = e.Source switch
            {
                Source.Slot => WireArith.Linear(slots[e.Slot], f.LogicalMin, f.LogicalMax, false, e.Slot >= 4 ? 0 : 0.5),
                Source.SlotInverted => WireArith.Linear(slots[e.Slot], f.LogicalMin, f.LogicalMax, true, 0.5),
                // One axis for both triggers: the left pulls it toward the maximum, the right
                // toward the minimum, and both at rest leave it centred.
                Source.CombinedTriggers => WireArith.Linear(
                    0.5 + (Rest0(slots[4]) - Rest0(slots[5])) / 2, f.LogicalMin, f.LogicalMax, false, 0.5),
                Source.Hat => HatValue(st.Hat, f),
                Source.Button => (buttons & e.Mask) != 0 ? Math.Max(1, f.LogicalMin) : f.LogicalMin,
                _ => f.LogicalMin > 0 ? f.LogicalMin : 0,
            };
            HidReportMap.Write(frame, f, e.Index, value);
        }
    }

    private static double Rest0(float v) => float.IsNaN(v) ? 0 : Math.Clamp(v, 0f, 1f);

    /// <summary>Buttons the state implies without naming them: a dpad the layout puts on buttons,
    /// and a trigger's click once it is pulled past half way.</summary>
    private uint DerivedButtons(in HMGamepadState st, ReadOnlySpan<float> slots)
    {
        uint bits = 0;
        if (st.Hat != HMHat.None)
        {
            int h = (int)st.Hat;
            if (h is 8 or 1 or 2) bits |= DpadUp;
            if (h is 2 or 3 or 4) bits |= DpadRight;
            if (h is 4 or 5 or 6) bits |= DpadDown;
            if (h is 6 or 7 or 8) bits |= DpadLeft;
        }
        if (Rest0(slots[4]) > 0.5) bits |= (uint)HMButton.LeftTriggerClick;
        if (Rest0(slots[5]) > 0.5) bits |= (uint)HMButton.RightTriggerClick;
        return bits;
    }

    /// <summary>The dpad's directions, past every <see cref="HMButton"/> bit, so a layout's dpad
    /// buttons read them like any other button.</summary>
    private const uint DpadUp = 1u << 28, DpadRight = 1u << 29, DpadDown = 1u << 30, DpadLeft = 1u << 31;

    /// <summary>North is the hat's logical minimum and the directions go clockwise; a centred hat
    /// is the first value past the maximum (the null state), or 0 when 0 is outside the range.</summary>
    private static int HatValue(HMHat hat, HidField f)
    {
        if (hat == HMHat.None)
            return f.LogicalMin > 0 ? 0 : f.LogicalMax + 1;
        return f.LogicalMin + (int)hat - 1;
    }

    /// <summary>The layout's reading of axes and buttons.</summary>
    private sealed class Roles
    {
        private readonly Dictionary<int, (int Slot, bool Inverted)> _axes = new();
        private readonly HashSet<int> _combined = new();
        private readonly Dictionary<int, uint> _buttons = new();

        public Roles(HMLayout? layout)
        {
            if (layout is not HMGamepadLayout g)
            {
                // Without a gamepad layout the axes read X, Y, Z, Rx, Ry, Rz as the sticks and
                // triggers and button n is state bit n - 1.
                _axes[0] = (0, false); _axes[1] = (1, true); _axes[3] = (2, false); _axes[4] = (3, true);
                _axes[2] = (4, false); _axes[5] = (5, false);
                for (int i = 0; i < 25; i++) _buttons[i] = 1u << i;
                return;
            }
            foreach (var s in g.Sticks ?? [])
            {
                int x = s.Side == HMStickSide.Right ? 2 : 0;
                _axes[s.XAxis.Index] = (x, false);
                // HID axes grow downward, where the state's Y grows upward.
                _axes[s.YAxis.Index] = (x + 1, true);
                if (s.ClickButton is int click)
                    Add(click, s.Side == HMStickSide.Right ? HMButton.RightStick : HMButton.LeftStick);
            }
            var analog = new List<HMTrigger>();
            foreach (var t in g.Triggers ?? [])
                if (t.Kind != HMTriggerKind.Digital) analog.Add(t);
            foreach (var t in analog)
            {
                int slot = t.Side == HMTriggerSide.Right ? 5 : 4;
                if (analog.Exists(o => o != t && o.Axis == t.Axis))
                    _combined.Add(t.Axis.Index);
                // A stick's axis stays the stick's; the trigger then rides on its pedal.
                else if (!_axes.ContainsKey(t.Axis.Index))
                    _axes[t.Axis.Index] = (slot, false);
            }
            if (g.Dpad is { Encoding: HMDpadEncoding.Buttons } d)
            {
                if (d.Up is int up) _buttons[up] = Get(up) | DpadUp;
                if (d.Right is int right) _buttons[right] = Get(right) | DpadRight;
                if (d.Down is int down) _buttons[down] = Get(down) | DpadDown;
                if (d.Left is int left) _buttons[left] = Get(left) | DpadLeft;
            }
            foreach (var b in g.FaceButtons ?? [])
                if (b.Label != null && Programs.StateLowering.ButtonNames.TryGetValue(b.Label, out uint mask))
                    _buttons[b.Index] = Get(b.Index) | mask;
            var shoulders = g.ShoulderButtons ?? [];
            for (int i = 0; i < shoulders.Count; i++)
                Add(shoulders[i].Index, i == 0 ? HMButton.LeftBumper : HMButton.RightBumper);
            foreach (var b in g.SystemButtons ?? [])
                _buttons[b.Index] = Get(b.Index) | SystemMask(b.Label);
            int triggerButton = 0;
            foreach (var b in g.ExtraButtons ?? [])
            {
                if (b.Role == HMButtonRole.Trigger)
                    Add(b.Index, triggerButton++ == 0 ? HMButton.LeftTriggerClick : HMButton.RightTriggerClick);
                else if (b.Label != null && Programs.StateLowering.ButtonNames.TryGetValue(b.Label, out uint mask))
                    _buttons[b.Index] = Get(b.Index) | mask;
            }
        }

        private uint Get(int index) => _buttons.TryGetValue(index, out uint m) ? m : 0;
        private void Add(int index, HMButton b) => _buttons[index] = Get(index) | (uint)b;

        /// <summary>The state buttons a system button's label stands for, across the makers' names.</summary>
        private static uint SystemMask(string? label) => label?.ToLowerInvariant() switch
        {
            "back" or "select" or "view" or "minus" => (uint)HMButton.Back,
            "share" => (uint)(HMButton.Back | HMButton.Share),
            "capture" => (uint)HMButton.Share,
            "start" or "options" or "menu" or "plus" => (uint)HMButton.Start,
            "guide" or "ps" or "home" or "xbox" => (uint)HMButton.Guide,
            null => 0,
            _ => Programs.StateLowering.ButtonNames.TryGetValue(label, out uint m) ? m : 0,
        };

        public Element Axis(int index, Element e)
        {
            if (_combined.Contains(index))
                return e with { Source = Source.CombinedTriggers };
            if (_axes.TryGetValue(index, out var a))
                return e with { Source = a.Inverted ? Source.SlotInverted : Source.Slot, Slot = a.Slot };
            return e;
        }

        public uint ButtonMask(int index) => Get(index);
    }
}
