using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using PadForge.Common.Input.Macro;
using PadForge.Engine;
using PadForge.Engine.Common.Mapping;
using PadForge.Engine.Data;
using PadForge.Services;
using PadForge.SteamWorkshop.Translation;
using PadForge.ViewModels;

namespace PadForge.Common.Input;

// The mapping pass: one slot's devices through its mapping set, shift layers, macros and tuning.
public sealed partial class InputManager
{
    /// <summary>The base layer's mask; a row with no layer belongs to it too.</summary>
    public const string BaseLayer = "Base";

    /// <summary>What the engine keeps per slot between polls.</summary>
    private sealed class SlotRuntime
    {
        public Gamepad Output;
        public string ActiveLayer = BaseLayer;
        /// <summary>The layer a macro switched to; null while none did.</summary>
        public string? MacroLayer;
        public readonly Dictionary<ShiftActivator, bool> ActivatorWasDown = new();
        public readonly HashSet<ShiftActivator> ToggledOn = new();
        public readonly Dictionary<MacroData, MacroRun> Macros = new();
        public ushort LatchedButtons;
        /// <summary>Axes a macro set and keeps set until it releases them.</summary>
        public readonly Dictionary<MacroAxisTarget, short> LatchedAxes = new();
        /// <summary>Keys a macro holds down.</summary>
        public readonly HashSet<ushort> HeldKeys = new();
        /// <summary>The motor levels the slot's virtual controller was last sent.</summary>
        public ushort RumbleLow, RumbleHigh;
        /// <summary>A macro's Rumble: its levels, held until HoldEnd, then faded out until FadeEnd; null while none plays.</summary>
        public (ushort Low, ushort High, long HoldEnd, long FadeEnd)? MacroRumble;
        /// <summary>The game mod's lightbar colour on the slot at the last poll.</summary>
        public byte[]? SentLightbar;
        public bool ConnectFailureLogged;
        /// <summary>When the slot's state came to rest (engine clock), and whether its controller was removed for resting.</summary>
        public long RestingSince = long.MinValue;
        public bool Idle;
        /// <summary>Set by another thread: the poll removes the slot's controller before it maps.</summary>
        public volatile bool ResetRequested;
        /// <summary>What each Incremental or Ramped source of the slot holds between polls.</summary>
        public readonly ConditionalWeakTable<MappingSource, HeldSource> Held = new();
        /// <summary>The gyro of each of the slot's devices as this poll reads it (<see cref="UpdateGyro"/>).</summary>
        public readonly Dictionary<Guid, GyroState> Gyro = new();
        /// <summary>Whether gyro reads count this poll; whether SetGyroEngaged left the gyro on; a GyroRecenter waiting for the next poll.</summary>
        public bool GyroEngaged = true, GyroSwitchedOn = true, GyroRecenter;
        /// <summary>The set's engage input and the pad's (0 and 1): held at the last poll, and toggled on.</summary>
        public readonly bool[] GyroEngageWasDown = new bool[2], GyroEngageToggled = new bool[2];
    }

    /// <summary>The value an Incremental or Ramped source holds, and its Up and Down inputs at the last poll.</summary>
    private sealed class HeldSource
    {
        public double Value;
        public bool Up, Down;
        public long At;
    }

    /// <summary>One macro's trigger state and, while it runs, its place in its actions.</summary>
    private sealed class MacroRun
    {
        public bool WasDown;
        public bool ToggledOn;
        public bool Running;
        public int Next;
        public long WaitUntil;
        /// <summary>When the trigger was last pressed, and how many presses came each within the double-press time of the one before.</summary>
        public long PressedAt, LastPressAt = long.MinValue / 2;
        public int Presses;
        public bool HoldFired, SinglePending;
        /// <summary>Whether the trigger was released since the run began (a ComboBreak ends the run then).</summary>
        public bool Released;
        /// <summary>A fired macro that repeats: until its trigger is released, or until it is pressed again.</summary>
        public bool Repeating;
        public long RepeatAt;
        /// <summary>Whether the macro works on the slot's layer now.</summary>
        public bool OnLayer;
        /// <summary>Axis scales the macro applies, each until its time runs out.</summary>
        public readonly Dictionary<MacroAxisTarget, (double Factor, long Until)> Scales = new();
        /// <summary>Values the macro adds to axes, each until its time runs out.</summary>
        public readonly Dictionary<MacroAxisTarget, (short Value, long Until)> Adds = new();
        public readonly List<(long At, ushort Vk)> PendingKeyUps = new();
        /// <summary>Output buttons a KeyPress presses, each until its time runs out.</summary>
        public readonly List<(long Until, ushort Buttons)> PressedButtons = new();
        /// <summary>The device trigger inputs, parsed from the specs they were read from.</summary>
        public string? TriggerSpecs;
        public MacroItem.TriggerInputEntry[] TriggerEntries = [];
    }

    private enum TargetKind { Digital, Trigger, Stick }

    private static readonly (string Target, ushort Mask)[] s_buttonTargets =
    {
        (nameof(PadSetting.ButtonA), Gamepad.A), (nameof(PadSetting.ButtonB), Gamepad.B),
        (nameof(PadSetting.ButtonX), Gamepad.X), (nameof(PadSetting.ButtonY), Gamepad.Y),
        (nameof(PadSetting.ButtonBack), Gamepad.Back), (nameof(PadSetting.ButtonStart), Gamepad.Start),
        (nameof(PadSetting.ButtonGuide), Gamepad.Guide),
        (nameof(PadSetting.LeftShoulder), Gamepad.LeftShoulder), (nameof(PadSetting.RightShoulder), Gamepad.RightShoulder),
        (nameof(PadSetting.LeftThumbButton), Gamepad.LeftThumb), (nameof(PadSetting.RightThumbButton), Gamepad.RightThumb),
        (nameof(PadSetting.DPadUp), Gamepad.DPadUp), (nameof(PadSetting.DPadDown), Gamepad.DPadDown),
        (nameof(PadSetting.DPadLeft), Gamepad.DPadLeft), (nameof(PadSetting.DPadRight), Gamepad.DPadRight),
    };

    private static readonly Dictionary<string, PropertyInfo?> s_legacyProperties =
        PadSetting.MappingTargets.ToDictionary(t => t, t => typeof(PadSetting).GetProperty(t));

    /// <summary>Maps the slot's devices into the state its virtual controller gets.</summary>
    private Gamepad MapSlot(int slot, long now)
    {
        var rt = _slots[slot];
        var set = SettingsManager.SlotMappingSets[slot] ?? new MappingSet();
        var devices = SlotDevices(slot);
        var ctx = new ReadContext(this, devices, rt, now);

        rt.ActiveLayer = ResolveLayer(set, rt, ctx);
        UpdateGyro(set, rt, ctx);

        var gp = new Gamepad();
        foreach (var (target, mask) in s_buttonTargets)
            if (Digital(set, rt.ActiveLayer, target, ctx))
                gp.Buttons |= mask;
        gp.Share = Digital(set, rt.ActiveLayer, nameof(PadSetting.ButtonShare), ctx);
        // Each device's tuning shapes the analog targets as that device's reads make them; the strongest device's value counts.
        var imported = ImportedCurves(set.WorkshopCurves);
        string? CurveOf(string? own, string target) => !string.IsNullOrEmpty(own) ? own : imported.GetValueOrDefault(target);
        var analog = new double[6];
        foreach (var (device, tuning) in devices.Count > 0 ? devices : [(null!, null)])
        {
            ctx.Only = device?.InstanceGuid;
            double lt = Trigger(set, rt.ActiveLayer, nameof(PadSetting.LeftTrigger), ctx);
            double rtr = Trigger(set, rt.ActiveLayer, nameof(PadSetting.RightTrigger), ctx);
            double lx = StickAxis(set, rt.ActiveLayer, nameof(PadSetting.LeftThumbAxisX), ctx);
            double ly = StickAxis(set, rt.ActiveLayer, nameof(PadSetting.LeftThumbAxisY), ctx);
            double rx = StickAxis(set, rt.ActiveLayer, nameof(PadSetting.RightThumbAxisX), ctx);
            double ry = StickAxis(set, rt.ActiveLayer, nameof(PadSetting.RightThumbAxisY), ctx);
            if (tuning != null)
            {
                // A stick's centre offset (percent of its travel) is where it rests: the read starts from there.
                lx = Shape(Offset(lx, tuning.LeftCenterOffsetX), tuning.LeftDeadZoneX, tuning.LeftAntiDeadZoneX, tuning.LeftMaxRangeX);
                ly = Shape(Offset(ly, tuning.LeftCenterOffsetY), tuning.LeftDeadZoneY, tuning.LeftAntiDeadZoneY, tuning.LeftMaxRangeY);
                rx = Shape(Offset(rx, tuning.RightCenterOffsetX), tuning.RightDeadZoneX, tuning.RightAntiDeadZoneX, tuning.RightMaxRangeX);
                ry = Shape(Offset(ry, tuning.RightCenterOffsetY), tuning.RightDeadZoneY, tuning.RightAntiDeadZoneY, tuning.RightMaxRangeY);
                lt = Shape(lt, tuning.LeftTriggerDeadZone, tuning.LeftTriggerAntiDeadZone, tuning.LeftTriggerMaxRange);
                rtr = Shape(rtr, tuning.RightTriggerDeadZone, tuning.RightTriggerAntiDeadZone, tuning.RightTriggerMaxRange);
            }
            // The sensitivity curves: the device's own, else the set's imported one; a stick set linear takes none.
            if (tuning?.LeftLinear != "1")
            {
                lx = Curve(lx, CurveOf(tuning?.LeftSensitivityCurveX, nameof(PadSetting.LeftThumbAxisX)));
                ly = Curve(ly, CurveOf(tuning?.LeftSensitivityCurveY, nameof(PadSetting.LeftThumbAxisY)));
            }
            if (tuning?.RightLinear != "1")
            {
                rx = Curve(rx, CurveOf(tuning?.RightSensitivityCurveX, nameof(PadSetting.RightThumbAxisX)));
                ry = Curve(ry, CurveOf(tuning?.RightSensitivityCurveY, nameof(PadSetting.RightThumbAxisY)));
            }
            lt = Curve(lt, CurveOf(tuning?.LeftTriggerSensitivityCurve, nameof(PadSetting.LeftTrigger)));
            rtr = Curve(rtr, CurveOf(tuning?.RightTriggerSensitivityCurve, nameof(PadSetting.RightTrigger)));
            double[] read = [lt, rtr, lx, ly, rx, ry];
            for (int i = 0; i < read.Length; i++)
                if (Math.Abs(read[i]) > Math.Abs(analog[i])) analog[i] = read[i];
        }
        ctx.Only = null;
        gp.LeftTrigger = (ushort)Math.Round(analog[0] * 65535);
        gp.RightTrigger = (ushort)Math.Round(analog[1] * 65535);
        // A game mod's trigger thresholds: under its point a trigger reads as released.
        GameModEffects.ThresholdsForSlot(slot, out byte leftStop, out byte rightStop);
        gp.LeftTrigger = GameModEffects.ApplyThreshold(gp.LeftTrigger, leftStop);
        gp.RightTrigger = GameModEffects.ApplyThreshold(gp.RightTrigger, rightStop);
        gp.ThumbLX = ToShort(analog[2]);
        gp.ThumbLY = ToShort(analog[3]);
        gp.ThumbRX = ToShort(analog[4]);
        gp.ThumbRY = ToShort(analog[5]);
        MapMotion(set, rt, ctx, ref gp);

        RunMacros(slot, rt, ref gp, now, ctx);
        gp.Buttons |= rt.LatchedButtons;
        ApplyAxisActions(rt, ref gp, now);
        return gp;
    }

    private static short ToShort(double v) => (short)Math.Clamp(Math.Round(v * 32767), -32768, 32767);

    /// <summary>
    /// Dead zone, anti-dead zone and maximum range of one axis, each in percent of its travel:
    /// travel inside the dead zone reads 0, travel past the maximum range reads full, and what
    /// lies between starts at the anti-dead zone.
    /// </summary>
    internal static double Shape(double v, string? deadZone, string? antiDeadZone, string? maxRange)
    {
        double dz = Math.Clamp(Percent(deadZone, 0) / 100, 0, 1);
        double max = Math.Clamp(Percent(maxRange, 100) / 100, 0, 1);
        double anti = Math.Clamp(Percent(antiDeadZone, 0) / 100, 0, 1);
        double m = Math.Abs(v);
        if (m <= dz) return 0;
        m = max > dz ? Math.Min(1, (m - dz) / (max - dz)) : 1;
        m = anti + m * (1 - anti);
        return Math.Sign(v) * m;
    }

    private static double Offset(double v, string? centre) => Math.Clamp(v - Percent(centre, 0) / 100, -1, 1);

    private static readonly Dictionary<string, (double X, double Y)[]> s_curves = new();
    private static readonly Dictionary<string, Dictionary<string, string>> s_importedCurves = new();

    /// <summary>
    /// A response curve applied to a read of -1..1: its travel goes through the curve's points
    /// ("x,y;…", <see cref="CurveLut"/>) joined by straight lines, its sign stays. Fewer than two
    /// points leave the read as it is.
    /// </summary>
    internal static double Curve(double v, string? points)
    {
        if (string.IsNullOrEmpty(points)) return v;
        (double X, double Y)[] curve;
        lock (s_curves)
        {
            if (!s_curves.TryGetValue(points, out curve!))
            {
                if (s_curves.Count > 64) s_curves.Clear();
                s_curves[points] = curve = CurveLut.Parse(points).OrderBy(p => p.X).ToArray();
            }
        }
        if (curve.Length < 2) return v;
        double m = Math.Abs(v);
        int i = 1;
        while (i < curve.Length - 1 && curve[i].X < m) i++;
        var (a, b) = (curve[i - 1], curve[i]);
        double y = b.X > a.X ? a.Y + (Math.Clamp(m, a.X, b.X) - a.X) / (b.X - a.X) * (b.Y - a.Y) : b.Y;
        return Math.Sign(v) * Math.Clamp(y, 0, 1);
    }

    /// <summary>An imported set's curves (<see cref="MappingSet.WorkshopCurves"/>, "target=points" joined by '|') by target.</summary>
    private static Dictionary<string, string> ImportedCurves(string? curves)
    {
        if (string.IsNullOrEmpty(curves)) return s_noCurves;
        lock (s_importedCurves)
        {
            if (s_importedCurves.TryGetValue(curves, out var found)) return found;
            if (s_importedCurves.Count > 64) s_importedCurves.Clear();
            var table = new Dictionary<string, string>(StringComparer.Ordinal);
            foreach (var entry in curves.Split('|'))
                if (entry.IndexOf('=') is int at and > 0)
                    table[entry[..at]] = entry[(at + 1)..];
            return s_importedCurves[curves] = table;
        }
    }

    private static readonly Dictionary<string, string> s_noCurves = new();

    // ----- Layers -----

    private static bool IsBase(string? layer) => string.IsNullOrEmpty(layer) || layer == BaseLayer;

    /// <summary>
    /// The layer in effect: a held "Hold" activator's layer (the last one listed wins), else a
    /// "Toggle" activator toggled on, else the layer a macro switched to, else the base layer.
    /// An activator works only on its host layer when it names one, and only while its gates are held.
    /// </summary>
    private static string ResolveLayer(MappingSet set, SlotRuntime rt, ReadContext ctx)
    {
        string? held = null, toggled = null;
        string previous = rt.ActiveLayer;
        foreach (var a in set.ShiftActivators)
        {
            if (a == null || string.IsNullOrEmpty(a.Descriptor) || string.Equals(a.Mode, "Passive", StringComparison.OrdinalIgnoreCase))
                continue;
            bool down = ActivatorDown(a, ctx);
            bool wasDown = rt.ActivatorWasDown.TryGetValue(a, out bool w) && w;
            rt.ActivatorWasDown[a] = down;
            bool onHost = string.IsNullOrEmpty(a.HostLayerMask) || a.HostLayerMask == previous || a.HostLayerMask == a.LayerMask;
            if (string.Equals(a.Mode, "Toggle", StringComparison.OrdinalIgnoreCase))
            {
                if (down && !wasDown && onHost && !rt.ToggledOn.Remove(a))
                    rt.ToggledOn.Add(a);
                if (rt.ToggledOn.Contains(a)) toggled = a.LayerMask;
            }
            else if (down && onHost)
            {
                held = a.LayerMask;
            }
        }
        return held ?? toggled ?? rt.MacroLayer ?? BaseLayer;
    }

    private static bool ActivatorDown(ShiftActivator a, ReadContext ctx)
    {
        if (!GatesHeld(a.GateDescriptor, a.Gate2Descriptor, a.DeviceGuid, ctx)) return false;
        if (string.Equals(a.Kind, "Axis", StringComparison.OrdinalIgnoreCase))
        {
            double threshold = a.AxisThreshold > 0 ? a.AxisThreshold / 100 : 0.5;
            double v = ctx.Read(a.Descriptor, a.DeviceGuid, r => Magnitude(r, a.AxisInvert, a.AxisHalf));
            return v >= threshold;
        }
        bool first = ctx.Pressed(a.Descriptor, a.DeviceGuid);
        if (string.Equals(a.Kind, "Chord", StringComparison.OrdinalIgnoreCase))
            return first && ctx.Pressed(a.ChordSecondDescriptor, string.IsNullOrEmpty(a.ChordSecondDeviceGuid) ? a.DeviceGuid : a.ChordSecondDeviceGuid);
        return first;
    }

    private static bool GatesHeld(string? gate, string? gate2, string? deviceGuid, ReadContext ctx) =>
        GateHeld(gate, deviceGuid, ctx) && GateHeld(gate2, deviceGuid, ctx);

    /// <summary>
    /// A gate holds while its input is pressed or, for a bounded read (<see cref="BoundedReads"/>),
    /// while the read is inside its bounds: a sector while the stick points within HalfWidth of
    /// Center between the inner and outer edges of its ring, a "below" read while it is under its limit.
    /// </summary>
    private static bool GateHeld(string? gate, string? deviceGuid, ReadContext ctx)
    {
        if (string.IsNullOrEmpty(gate)) return true;
        if (BoundedReads.Parse(gate) is not { } band) return ctx.Pressed(gate, deviceGuid);
        // A stick's ring is read from the gamepad's axis pair (left 0/1, right 2/3), up positive.
        int pair = band.Inner.EndsWith("LeftStickRing", StringComparison.Ordinal) ? 0
            : band.Inner.EndsWith("RightStickRing", StringComparison.Ordinal) ? 2 : -1;
        double x = 100 * (pair < 0 ? ctx.Read(band.Inner, deviceGuid, r => Magnitude(r, false, false)) : ctx.Read("Axis " + pair, deviceGuid, r => r.Value));
        double y = pair < 0 ? 0 : -100 * ctx.Read("Axis " + (pair + 1), deviceGuid, r => r.Value);
        bool insideOuter = band.NextX <= 0 || Ellipse(x, y, band.NextX, band.NextY) < 1;
        if (band.Kind == BoundedReadKind.Below) return Math.Sqrt(x * x + y * y) < band.NextX;
        if (x == 0 && y == 0) return false;
        double off = Math.Abs(((Math.Atan2(y, x) * 180 / Math.PI - band.Center) % 360 + 540) % 360 - 180);
        return off <= band.HalfWidth && (band.X <= 0 || band.Y <= 0 || Ellipse(x, y, band.X, band.Y) >= 1) && insideOuter;
    }

    /// <summary>Where (x, y) lies against the ellipse with half-axes (a, b): below 1 inside.</summary>
    private static double Ellipse(double x, double y, double a, double b) => x * x / (a * a) + y * y / (b * b);

    /// <summary>
    /// The sources feeding a target on the layer: the layer's own row; on a shift layer with no
    /// row of its own, the base row unless the layer's activator keeps unmapped targets unmapped;
    /// a layer row marked NoInherit with no sources leaves the target unmapped. Null when the set
    /// has no row for the target at all.
    /// </summary>
    private static List<MappingSource>? SourcesFor(MappingSet set, string layer, string target)
    {
        MappingRow? baseRow = null, layerRow = null;
        bool any = false;
        foreach (var row in set.Rows)
        {
            if (row == null || row.Target != target) continue;
            any = true;
            if (IsBase(row.LayerMask)) baseRow ??= row;
            else if (row.LayerMask == layer) layerRow ??= row;
        }
        if (!any) return null;
        if (IsBase(layer)) return baseRow?.Sources ?? new List<MappingSource>();
        if (layerRow != null && (layerRow.Sources.Count > 0 || layerRow.NoInherit))
            return layerRow.Sources;
        var activator = set.ShiftActivators.FirstOrDefault(a => a != null && a.LayerMask == layer);
        bool inherit = activator?.InheritUnmapped ?? true;
        return inherit ? baseRow?.Sources ?? new List<MappingSource>() : new List<MappingSource>();
    }

    // ----- Targets -----

    private static bool Digital(MappingSet set, string layer, string target, ReadContext ctx)
    {
        var sources = SourcesFor(set, layer, target);
        if (sources != null)
        {
            foreach (var s in sources)
                if (s != null && SourceValue(s, TargetKind.Digital, ctx) >= 0.5) return true;
            return false;
        }
        if (set.Authoritative) return false;
        return LegacyValue(target, TargetKind.Digital, ctx) >= 0.5;
    }

    private static double Trigger(MappingSet set, string layer, string target, ReadContext ctx)
    {
        var sources = SourcesFor(set, layer, target);
        if (sources != null)
            return Math.Clamp(Combine(set, layer, target, sources, TargetKind.Trigger, ctx), 0, 1);
        return set.Authoritative ? 0 : Math.Clamp(LegacyValue(target, TargetKind.Trigger, ctx), 0, 1);
    }

    /// <summary>
    /// A stick axis: its own row pushes positive, its "Neg" row pushes negative (a whole axis on
    /// the "Neg" row reads inverted).
    /// </summary>
    private static double StickAxis(MappingSet set, string layer, string target, ReadContext ctx)
    {
        string neg = target + "Neg";
        double pos = 0, negative = 0;
        var sources = SourcesFor(set, layer, target);
        if (sources != null) pos = Combine(set, layer, target, sources, TargetKind.Stick, ctx);
        else if (!set.Authoritative) pos = LegacyValue(target, TargetKind.Stick, ctx);
        var negSources = SourcesFor(set, layer, neg);
        if (negSources != null) negative = Combine(set, layer, neg, negSources, TargetKind.Stick, ctx);
        else if (!set.Authoritative) negative = LegacyValue(neg, TargetKind.Stick, ctx);
        return Math.Clamp(pos - negative, -1, 1);
    }

    /// <summary>Several sources of one row: the strongest, or their sum on a "Sum" row.</summary>
    private static double Combine(MappingSet set, string layer, string target, List<MappingSource> sources, TargetKind kind, ReadContext ctx)
    {
        var row = set.Rows.FirstOrDefault(r => r != null && r.Target == target && r.Sources == sources);
        bool sum = string.Equals(row?.CombineMode, "Sum", StringComparison.OrdinalIgnoreCase);
        double result = 0;
        foreach (var s in sources)
        {
            if (s == null) continue;
            double v = SourceValue(s, kind, ctx);
            if (sum) result += v;
            else if (Math.Abs(v) > Math.Abs(result)) result = v;
        }
        return result;
    }

    /// <summary>The legacy descriptor of the target on each of the slot's devices, strongest first.</summary>
    private static double LegacyValue(string target, TargetKind kind, ReadContext ctx)
    {
        if (!s_legacyProperties.TryGetValue(target, out var property) || property == null) return 0;
        double best = 0;
        foreach (var (device, setting) in ctx.Devices)
        {
            if (setting == null) continue;
            if (property.GetValue(setting) is not string descriptor || descriptor.Length == 0) continue;
            var source = new MappingSource { Descriptor = descriptor, DeviceGuid = device.InstanceGuid.ToString() };
            double v = SourceValue(source, kind, ctx);
            if (Math.Abs(v) > Math.Abs(best)) best = v;
        }
        return best;
    }

    /// <summary>
    /// One source's contribution to a target of the kind: 0/1 for a digital target, 0..1 for a
    /// trigger, -1..1 for a stick. A "Gyro ..." read is scaled by the source's GyroSensitivity. A legacy "I"/"H" prefix on the descriptor adds to the source's
    /// Invert and HalfAxis. A half-axis read takes the upper half of the axis, or the lower one
    /// when inverted; InvertOutput turns the result round. DeadZone (percent of the travel) and
    /// Sensitivity (a factor) shape analog reads; the source counts only while its gates are held.
    /// </summary>
    private static double SourceValue(MappingSource s, TargetKind kind, ReadContext ctx)
    {
        bool held = s.Kind is "Incremental" or "Ramped";
        if (!held && string.IsNullOrEmpty(s.Descriptor)) return 0;
        if (!GatesHeld(s.GateDescriptor, s.Gate2Descriptor, s.DeviceGuid, ctx)) return 0;
        // In one device's pass (MapSlot) a source reads that device; a held value, and a source
        // naming a device off the slot, count in the first device's pass.
        bool first = ctx.Only is not { } only || only == ctx.Devices[0].Device.InstanceGuid;
        if (held) return first ? HeldValue(s, kind, ctx) : 0;
        string descriptor = SourceCoercion.StripLegacyPrefix(s.Descriptor, out bool prefixInvert, out bool prefixHalf);
        bool invert = s.Invert || prefixInvert;
        // An invert-on-hold source reads the other way while its modifier is held.
        if (s.Kind == "InvertOnHold" && ctx.Pressed(s.ParamModifier, SourceKindRuntime.KeyDevice(s.ParamModifierDeviceGuid, s)))
            invert = !invert;
        bool half = s.HalfAxis || prefixHalf;
        string? device = !string.IsNullOrEmpty(s.DescriptorDeviceGuid) ? s.DescriptorDeviceGuid : s.DeviceGuid;
        if (ctx.Only is { } pass)
        {
            if (!Guid.TryParse(device, out var named)) device = pass.ToString();
            else if (ctx.Devices.Exists(d => d.Device.InstanceGuid == named) ? named != pass : !first) return 0;
        }
        double gyro = descriptor.StartsWith("Gyro ", StringComparison.Ordinal) && s.GyroSensitivity > 0 ? s.GyroSensitivity : 1;
        double v = ctx.Read(descriptor, device, r =>
        {
            if (r.Kind == ReadKind.Axis) r = r with { Value = r.Value * gyro };
            if (r.Kind != ReadKind.Axis)
            {
                // On a stick an inverted button pushes the other way.
                if (kind == TargetKind.Stick) return invert ? -r.Value : r.Value;
                return invert ? 1 - r.Value : r.Value;
            }
            if (half) return Magnitude(r, invert, true);
            return kind switch
            {
                TargetKind.Stick => invert ? -r.Value : r.Value,
                TargetKind.Trigger => invert ? (1 - r.Value) / 2 : (r.Value + 1) / 2,
                _ => (invert ? -r.Value : r.Value) >= 0.5 ? 1 : 0,
            };
        });
        if (kind != TargetKind.Digital)
        {
            double m = Math.Abs(v);
            double dz = Math.Clamp(s.DeadZone / 100, 0, 1);
            m = m <= dz ? 0 : dz > 0 ? (m - dz) / (1 - dz) : m;
            if (s.ParamCurveExponent > 0) m = Math.Pow(m, s.ParamCurveExponent);
            m = Math.Min(1, m * (s.Sensitivity > 0 ? s.Sensitivity : 1));
            v = Math.Sign(v) * m;
        }
        if (s.InvertOutput)
            v = kind == TargetKind.Stick ? -v : 1 - v;
        return v;
    }

    /// <summary>
    /// The value an Incremental or Ramped source holds between polls, within the target's range
    /// (-1..1 on a stick, else 0..1; it starts at 0): each press of its Up input raises an
    /// Incremental source by a tenth and each press of Down lowers it; a Ramped one rises while Up
    /// is held and falls while Down is, the whole range a second.
    /// </summary>
    private static double HeldValue(MappingSource s, TargetKind kind, ReadContext ctx)
    {
        if (ctx.Runtime == null) return 0;
        long now = ctx.Now;
        var held = ctx.Runtime.Held.GetValue(s, _ => new HeldSource { At = now });
        bool up = ctx.Pressed(s.ParamUp, SourceKindRuntime.KeyDevice(s.ParamUpDeviceGuid, s));
        bool down = ctx.Pressed(s.ParamDown, SourceKindRuntime.KeyDevice(s.ParamDownDeviceGuid, s));
        double step = s.Kind == "Ramped"
            ? ((up ? 1 : 0) - (down ? 1 : 0)) * Math.Max(0, now - held.At) / 1000.0 * (kind == TargetKind.Stick ? 2 : 1)
            : ((up && !held.Up ? 1 : 0) - (down && !held.Down ? 1 : 0)) * 0.1;
        held.Value = Math.Clamp(held.Value + step, kind == TargetKind.Stick ? -1 : 0, 1);
        (held.Up, held.Down, held.At) = (up, down, now);
        return held.Value;
    }

    /// <summary>A read as 0..1: a button or hat direction as is, an axis by its upper half (lower when inverted) or, not halved, over its full travel.</summary>
    private static double Magnitude(InputRead r, bool invert, bool half)
    {
        if (r.Kind != ReadKind.Axis) return invert ? 1 - r.Value : r.Value;
        if (half) return Math.Max(0, invert ? -r.Value : r.Value);
        return invert ? (1 - r.Value) / 2 : (r.Value + 1) / 2;
    }

    // ----- Reading descriptors -----

    internal enum ReadKind { None, Button, Axis, Pov }

    /// <summary>One input's reading: a button or hat direction 0 or 1, an axis -1..1 from its centre.</summary>
    internal readonly record struct InputRead(ReadKind Kind, double Value);

    /// <summary>The hat directions a "POV N Dir" read names, by quarter turn from up.</summary>
    internal static readonly string[] PovDirections = { "Up", "Right", "Down", "Left" };

    /// <summary>
    /// The "Gamepad ..." reads (as the import writes them) on a gamepad's state in SDL's gamepad
    /// layout (<see cref="SdlDeviceWrapper"/>): buttons by SDL_GamepadButton, axes by SDL_GamepadAxis.
    /// "LeftStick"/"RightStick" are the stick clicks; Paddle1..4 are right upper, left upper, right lower, left lower.
    /// </summary>
    private static readonly Dictionary<string, string> s_gamepadReads = new(StringComparer.Ordinal)
    {
        ["ButtonA"] = "Button 0", ["ButtonB"] = "Button 1", ["ButtonX"] = "Button 2", ["ButtonY"] = "Button 3",
        ["ButtonBack"] = "Button 4", ["ButtonGuide"] = "Button 5", ["ButtonStart"] = "Button 6",
        ["LeftStick"] = "Button 7", ["RightStick"] = "Button 8", ["LeftShoulder"] = "Button 9", ["RightShoulder"] = "Button 10",
        ["DPadUp"] = "Button 11", ["DPadDown"] = "Button 12", ["DPadLeft"] = "Button 13", ["DPadRight"] = "Button 14",
        ["Paddle1"] = "Button 16", ["Paddle2"] = "Button 17", ["Paddle3"] = "Button 18", ["Paddle4"] = "Button 19",
        ["LeftStickX"] = "Axis 0", ["LeftStickY"] = "Axis 1", ["RightStickX"] = "Axis 2", ["RightStickY"] = "Axis 3",
        ["LeftTrigger"] = "Axis 4", ["RightTrigger"] = "Axis 5",
    };

    /// <summary>
    /// Reads a descriptor on a state: "Button N", "Axis N" (0..65535 with 32768 at centre, read
    /// as -1..1), "POV N Up|Right|Down|Left" (a hat's direction, diagonals count for both) and the
    /// "Gamepad ..." reads of <see cref="s_gamepadReads"/>, which read nothing on a
    /// <paramref name="device"/> not read in SDL's gamepad layout, or past its axes and buttons.
    /// Any other descriptor reads nothing.
    /// </summary>
    internal static InputRead ReadDescriptor(CustomInputState state, string descriptor, ISdlInputDevice? device = null)
    {
        if (string.IsNullOrEmpty(descriptor)) return default;
        int buttons = state.Buttons.Length, axes = state.Axis.Length;
        if (descriptor.StartsWith("Gamepad ", StringComparison.Ordinal) && s_gamepadReads.TryGetValue(descriptor["Gamepad ".Length..], out var read))
        {
            if (device is { GamepadHandle: 0 }) return default;
            (descriptor, buttons, axes) = (read, Math.Min(buttons, device?.NumButtons ?? buttons), Math.Min(axes, device?.NumAxes ?? axes));
        }
        var parts = descriptor.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length < 2 || !int.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out int index) || index < 0)
            return default;
        switch (parts[0])
        {
            case "Button" when parts.Length == 2:
                return index < buttons ? new InputRead(ReadKind.Button, state.Buttons[index] ? 1 : 0) : default;
            case "Axis" when parts.Length == 2:
                return index < axes
                    ? new InputRead(ReadKind.Axis, Math.Clamp((state.Axis[index] - 32768) / 32767.0, -1, 1))
                    : default;
            case "POV" when parts.Length == 3:
                int dir = Array.IndexOf(PovDirections, parts[2]);
                if (dir < 0 || index >= state.Povs.Length) return default;
                int pov = state.Povs[index];
                if (pov < 0) return new InputRead(ReadKind.Pov, 0);
                double diff = Math.Abs(((pov / 100.0 - dir * 90) % 360 + 540) % 360 - 180);
                return new InputRead(ReadKind.Pov, diff < 67.5 ? 1 : 0);
        }
        return default;
    }

    /// <summary>
    /// Whether the input counts as pressed (as a mapping reads it) on the named device, or on any
    /// open device when none is named; read on the poll thread.
    /// </summary>
    internal bool InputPressed(string descriptor, string? deviceGuid)
    {
        var devices = _discovery.Devices;
        // The device list is replaced whole when it changes, so its reading context is made once per list.
        if (!ReferenceEquals(devices, _allDevices.Of))
            _allDevices = (devices, new ReadContext(this, devices.Select(d => (d, (PadSetting?)null)).ToList()));
        return _allDevices.Context!.Pressed(descriptor, deviceGuid);
    }

    /// <summary>The device list <see cref="InputPressed"/> last read, and its reading context.</summary>
    private (IReadOnlyList<ISdlInputDevice>? Of, ReadContext? Context) _allDevices;

    /// <summary>Reads descriptors on the slot's devices for one poll.</summary>
    private sealed class ReadContext
    {
        private readonly InputManager _owner;
        public readonly List<(ISdlInputDevice Device, PadSetting? Setting)> Devices;
        /// <summary>The slot's runtime (the values its sources hold) and the poll's time; null outside a slot's pass.</summary>
        public readonly SlotRuntime? Runtime;
        public readonly long Now;
        /// <summary>The slot device whose reads a source counts while MapSlot shapes that device's analog targets; null otherwise.</summary>
        public Guid? Only;

        public ReadContext(InputManager owner, List<(ISdlInputDevice, PadSetting?)> devices, SlotRuntime? runtime = null, long now = 0)
        {
            _owner = owner;
            Devices = devices;
            Runtime = runtime;
            Now = now;
        }

        /// <summary>
        /// The descriptor read on the named device, or, with no device named, on each of the
        /// slot's devices, the strongest value after <paramref name="shape"/>.
        /// </summary>
        public double Read(string? descriptor, string? deviceGuid, Func<InputRead, double> shape)
        {
            if (string.IsNullOrEmpty(descriptor)) return 0;
            double best = 0;
            if (!string.IsNullOrEmpty(deviceGuid) && Guid.TryParse(deviceGuid, out var guid))
            {
                var state = State(guid);
                if (state == null) return 0;
                var r = ReadOn(guid, state, descriptor);
                return r.Kind == ReadKind.None ? 0 : shape(r);
            }
            foreach (var (device, _) in Devices)
            {
                var state = State(device.InstanceGuid);
                if (state == null) continue;
                var r = ReadOn(device.InstanceGuid, state, descriptor);
                if (r.Kind == ReadKind.None) continue;
                double v = shape(r);
                if (Math.Abs(v) > Math.Abs(best)) best = v;
            }
            return best;
        }

        /// <summary>Whether the input counts as pressed: a button or hat direction held, an axis past half its travel.</summary>
        public bool Pressed(string? descriptor, string? deviceGuid)
        {
            string bare = SourceCoercion.StripLegacyPrefix(descriptor ?? "", out bool invert, out bool half);
            return Read(bare, deviceGuid, r => r.Kind == ReadKind.Axis && !half
                ? (invert ? -r.Value : r.Value)
                : Magnitude(r, invert, half)) >= 0.5;
        }

        /// <summary>
        /// A descriptor's reading on a device: the "Gyro ..." reads (<see cref="GyroReads"/>) as the
        /// slot's pass shaped them, 0 while its gyro is not engaged; any other by <see cref="ReadDescriptor"/>.
        /// </summary>
        private InputRead ReadOn(Guid guid, CustomInputState state, string descriptor)
        {
            int read = Array.IndexOf(GyroReads, descriptor);
            if (read < 0)
                return ReadDescriptor(state, descriptor, descriptor.StartsWith("Gamepad ", StringComparison.Ordinal) ? _owner._discovery.Find(guid) : null);
            if (Runtime is not { GyroEngaged: true } || !Runtime.Gyro.TryGetValue(guid, out var g)) return new InputRead(ReadKind.Axis, 0);
            return new InputRead(ReadKind.Axis, g.Read[read]);
        }

        public CustomInputState? State(Guid guid) =>
            _owner._states.TryGetValue(guid, out var s) ? s : null;
    }
}
