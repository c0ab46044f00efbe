using PadForge.Common.Input;
using PadForge.Engine;
using PadForge.Engine.Data;
using PadForge.Engine.Menus;
using PadForge.Services;
using PadForge.SteamWorkshop.Translation;
using PadForge.ViewModels;

namespace PadForge.Common.ConfigImport;

/// <summary>
/// Collects translated bindings, layers, macros, shift activators and menus, and builds an imported
/// profile from them: one mapping set per declared virtual pad, plus a keyboard/mouse slot when
/// something binds to it.
/// </summary>
internal sealed class ImportBuilder
{
    /// <summary>The authoring layer every MappingSet has. Layer masks are comma-separated layer ids.</summary>
    public const string BaseLayer = "Base";

    private sealed class Binding
    {
        public string Layer = BaseLayer;
        public string Control = "";
        public string Target = "";
        public int PadId = 1;                 // 0 = the KBM pad
        public MappingSource Source = null!;
        public List<(string Descriptor, string Label)>? Reads;   // the inputs the card reads: primary + gates
        public bool ReplacesNative;           // the key's own output is replaced, so holding it back loses nothing
    }

    private sealed class LayerInfo
    {
        public string Mask = "";
        public string Name = "";
        public bool Expand;                   // the layer renders standalone instead of inheriting Base
        public bool UnlocksKeyboard;          // base bindings of keyboard keys count as the layer's own
        public bool UnlocksMouse;             // base bindings of mouse inputs count as the layer's own
        public readonly HashSet<string> Blocked = new(StringComparer.Ordinal);  // controls it unbinds
    }

    private sealed class PadSlot
    {
        public int Id;
        public VirtualControllerType Type;
        public string ProfileId = "";
    }

    public static readonly string AllKeyboardsGuid = SdlKeyboardWrapper.BuildGuid("aggregate://keyboards").ToString();
    public static readonly string AllMiceGuid = SdlKeyboardWrapper.BuildGuid("aggregate://mice").ToString();

    private readonly List<Binding> _bindings = [];
    private readonly List<LayerInfo> _layers = [];
    private readonly List<ImportMacro> _macros = [];
    private readonly List<ShiftActivator> _activators = [];
    private readonly List<MenuDefinitionEntry> _menus = [];
    private readonly List<PadSlot> _pads = [];
    private readonly HashSet<string> _sumRows = new(StringComparer.Ordinal);
    private readonly List<(ImportInput Input, string Name, string Layer)> _blocks = [];
    /// <summary>
    /// Device GUIDs are matched case-insensitively, like Same.
    /// </summary>
    private readonly HashSet<string> _consumeAdvised = new(StringComparer.OrdinalIgnoreCase);

    public TranslationReport Report { get; } = new();

    public string GyroEngageDescriptor { get; set; } = "";

    // labels of the programs the profile's actions run
    public List<string> Runs { get; } = [];

    // target -> curve points
    public Dictionary<string, string> Curves { get; } = new(StringComparer.Ordinal);

    public string RumblePercent { get; set; } = "";
    public string IdleDisconnectSeconds { get; set; } = "";
    public string GyroDeadZone { get; set; } = "";
    public string TouchpadGlide { get; set; } = "";
    public string BatteryColors { get; set; } = "";

    // labels of the programs run when the profile loads
    public List<string> Starts { get; } = [];

    // targets already reported as carrying a curve on their rows
    private readonly HashSet<string> _curvesOnRows = new(StringComparer.Ordinal);

    /// <summary>
    /// Keyed by layer and target; a repeated StickShape call replaces the earlier shape.
    /// </summary>
    private readonly Dictionary<(string Layer, string Target), (double Floor, double Scale, int PadId)> _stickShapes = new();
    /// <summary>
    /// Keys start at 1, so a PairKey of 0 always means unpaired.
    /// </summary>
    private int _pairSeq;

    public bool ReadsKeyboard { get; set; }

    public bool ReadsMouse { get; set; }

    /// <summary>Whether a binding or macro reads an input that names no device (a controller read).</summary>
    public bool ReadsController { get; private set; }

    public bool GyroEngageInvert { get; set; }

    public bool GyroEngageToggle { get; set; }

    public bool EnableDsu { get; set; }

    /// <summary>
    /// A RunProgram action. Its label is logged once — in Starts when it runs on load, otherwise in Runs.
    /// </summary>
    public ActionData Run(string label, string path, string args = "", string workDir = "", bool onLoad = false)
    {
        var log = onLoad ? Starts : Runs;
        if (!log.Contains(label)) log.Add(label);
        return new ActionData
        {
            Type = MacroActionType.RunProgram,
            ProgramPath = path,
            ProgramArgs = args ?? "",
            ProgramWorkingDir = workDir ?? "",
        };
    }

    /// <summary>Stamps each curve's fitted exponent on the card-reading sources of rows whose target keeps
    /// its rows; the curves of the other targets are written to the set as target=points.</summary>
    private void WriteCurves(MappingSet set)
    {
        var kept = WorkshopTuningApplier.TargetsKeepingTheirRows(set);
        var applied = new List<string>();
        foreach (var (target, points) in Curves)
        {
            // Curves of targets without their own rows are stored as target=points entries joined
            // by '|'.
            if (!kept.Contains(target)) { applied.Add(target + "=" + points); continue; }
            var exponent = PowerFit(points);
            foreach (var row in set.Rows.Where(r => r.Target == target))
            {
                foreach (var s in row.Sources.Where(s => s.ParamCurveExponent <= 0 && ReadsTheCard(s.Descriptor)))   // never overwrite a stated one
                    s.ParamCurveExponent = exponent;
            }
            // Reported once per target, even though this runs for every set.
            if (_curvesOnRows.Add(target))
                Partial("Import_Tr_CurveOnRows", target, "Curve", "", target);
        }
        set.WorkshopCurves = string.Join("|", applied);
    }

    /// <summary>Stick and trigger reads off the gamepad card — the sources a curve exponent applies to.</summary>
    private static bool ReadsTheCard(string descriptor) =>
        descriptor == "Gamepad LeftStickX" || descriptor == "Gamepad LeftStickY" || descriptor == "Gamepad RightStickX" ||
        descriptor == "Gamepad RightStickY" || descriptor == "Gamepad LeftTrigger" || descriptor == "Gamepad RightTrigger";

    /// <summary>Least-squares power-curve exponent for a LUT's points (positive x only), searched within
    /// 0.05..20; 1 when there are no points.</summary>
    internal static double PowerFit(string points)
    {
        // x = 0 is dropped, since 0^e is 0 for every positive e and cannot inform the fit.
        var pts = CurveLut.Parse(points).Where(p => p.X > 0).ToList();
        // When the points fit x^e exactly, the error reaches 0 at e; "0.5,0.25" gives 2, since
        // 0.5^2 = 0.25.
        double Error(double e) => pts.Sum(p => (Math.Pow(p.X, e) - p.Y) * (Math.Pow(p.X, e) - p.Y));
        if (pts.Count == 0) return 1;
        // golden section in log space: the error is unimodal in the exponent
        var lo = Math.Log(0.05); var hi = Math.Log(20.0);
        // Each pass keeps two thirds of the interval. The log range ln(400) ≈ 6 narrows to about
        // 6·(2/3)^80 ≈ 5e-14, well past double precision in the exponent.
        for (int i = 0; i < 80; i++)
        {
            var m1 = lo + (hi - lo) / 3; var m2 = hi - (hi - lo) / 3;
            if (Error(Math.Exp(m1)) < Error(Math.Exp(m2))) hi = m2; else lo = m1;
        }
        return Math.Exp((lo + hi) / 2);
    }

    /// <summary>A curve sampled as steps + 1 "x,y" points joined by ';' (x in 0..1, y clamped to 0..1).</summary>
    public static string CurvePoints(Func<double, double> curve, int steps = 16)
    {
        // With steps 2 and x => x*x the result is "0,0;0.5,0.25;1,1".
        var parts = new List<string>(steps + 1);
        for (int i = 0; i <= steps; i++)
        {
            var x = (double)i / steps;
            var y = Math.Clamp(curve(x), 0.0, 1.0);
            parts.Add(x.ToString("0.####", System.Globalization.CultureInfo.InvariantCulture) + ","
                    + y.ToString("0.####", System.Globalization.CultureInfo.InvariantCulture));
        }
        return string.Join(";", parts);
    }

    public int NextPairKey() => ++_pairSeq;

    /// <summary>A virtual pad the profile emits to; a repeated id keeps its first declaration.</summary>
    public void DeclarePad(int id, VirtualControllerType type, string profileId)
    {
        // The first declaration wins; a later type or profile id for the same id is ignored.
        if (_pads.Any(p => p.Id == id)) return;
        _pads.Add(new PadSlot { Id = id, Type = type, ProfileId = profileId });
    }

    public bool HasPad => _pads.Count > 0;

    /// <summary>Drops every pad binding and declared pad; keyboard/mouse bindings stay.</summary>
    public void DropPads()
    {
        // Pad id 0 is the KBM pad, so keyboard/mouse bindings survive.
        _bindings.RemoveAll(b => b.PadId != 0);
        _pads.Clear();
    }

    /// <summary>A declared pad's type, or the first declared pad's when the id is unknown.</summary>
    public VirtualControllerType? PadTypeOf(int id) =>
        _pads.FirstOrDefault(p => p.Id == id)?.Type ?? _pads.FirstOrDefault()?.Type;

    /// <summary>Declares a layer by its mask; a repeated mask keeps its first name.</summary>
    public void AddLayer(string mask, string name)
    {
        if (_layers.Any(l => l.Mask == mask)) return;
        _layers.Add(new LayerInfo { Mask = mask, Name = name });
    }

    /// <summary>
    /// A mask with no declared layer is shown as the mask itself.
    /// </summary>
    public string LayerName(string mask) => mask == BaseLayer ? BaseLayer : _layers.FirstOrDefault(l => l.Mask == mask)?.Name ?? mask;

    public void Bind(string layer, string control, string target, MappingSource source, int padId = 1)
    {
        _bindings.Add(new Binding { Layer = layer, Control = control, Target = target, PadId = padId, Source = source });
    }

    /// <summary>
    /// Binds an input to an output: button, trigger and stick outputs take their direction from the
    /// Negative flag, up to two gates ride on the source, and the inputs read are kept for reporting.
    /// </summary>
    public void Bind(string layer, ImportInput input, ImportOutput output, IReadOnlyList<ImportInput>? gates = null, bool replacesNative = false)
    {
        var src = input.ToSource();
        // Only these output kinds take their direction from Negative; other kinds leave the
        // source's invert settings untouched.
        if (output.Kind is ImportOutputKind.PadButton or ImportOutputKind.TriggerValue or ImportOutputKind.StickX or ImportOutputKind.StickY)
            SetOutputDirection(src, output.Negative);
        var reads = new List<(string, string)> { (input.Descriptor, input.Label) };
        if (gates != null)
        {
            // Gates beyond the second are ignored, both on the source and in Reads.
            if (gates.Count > 0) src.GateDescriptor = gates[0].Descriptor;
            if (gates.Count > 1) src.Gate2Descriptor = gates[1].Descriptor;
            for (int i = 0; i < gates.Count && i < 2; i++) reads.Add((gates[i].Descriptor, gates[i].Label));
        }
        // Keyboard/mouse outputs always go to pad 0 whatever PadId they carry.
        Bind(layer, input.Control, output.Target, src, output.IsKbm ? 0 : output.PadId);
        // ^1 is the binding the call above just appended.
        _bindings[^1].Reads = reads;
        _bindings[^1].ReplacesNative = replacesNative;
    }

    /// <summary>A device whose mapped buttons the host withholds from games; they are reported when the
    /// profile builds.</summary>
    public void AdviseConsume(string deviceGuid) => _consumeAdvised.Add(deviceGuid ?? "");

    /// <summary>A fixed, reactive lightbar color held for 250 ms.</summary>
    public static ActionData ProfileColor(byte r, byte g, byte b) => new()
    {
        Type = MacroActionType.LightbarColor,
        LightbarHoldMode = MacroLightbarHoldMode.Reactive,
        LightbarColorSource = MacroLightbarColorSource.Fixed,
        LightbarHoldMs = 250,
        LightbarFadeMs = 0,
        LightbarR = r, LightbarG = g, LightbarB = b,
    };

    /// <summary>One step of a light pattern: the color, then a delay before the next step.</summary>
    public static ActionData[] LightStep(byte r, byte g, byte b, int holdMs, int fadeMs, int waitMs) =>
    [
        new() { Type = MacroActionType.LightbarColor, LightbarHoldMode = MacroLightbarHoldMode.Reactive,
            LightbarColorSource = MacroLightbarColorSource.Fixed, LightbarHoldMs = holdMs, LightbarFadeMs = fadeMs,
            LightbarR = r, LightbarG = g, LightbarB = b },
        new() { Type = MacroActionType.Delay, DurationMs = waitMs },
    ];

    /// <summary>A hue cycle of 36 steps of 10 degrees over about periodMs, scaled by brightness.</summary>
    public static List<ActionData> RainbowPattern(int periodMs, double brightness = 1.0)
    {
        // The step is at least 10 ms. A 3600 ms period gives 100 ms steps: each color is held 200
        // ms and the next one follows after 100 ms, so a hold outlasts the wait by 100 ms.
        int step = Math.Max(10, periodMs / 36);
        brightness = Math.Clamp(brightness, 0, 1);
        var acts = new List<ActionData>(72);
        for (int i = 0; i < 36; i++)
        {
            var (r, g, b) = FromHue(i * 360.0 / 36);
            // The byte cast truncates: 255 at brightness 0.5 gives 127.
            acts.AddRange(LightStep((byte)(r * brightness), (byte)(g * brightness), (byte)(b * brightness), step + 100, 0, step));
        }
        return acts;
    }

    private static (byte R, byte G, byte B) FromHue(double hue)
    {
        // Hue 90 gives hue/60 = 1.5, so x = 1 - |1.5 - 1| = 0.5; that is sector 1, (0.5, 1, 0),
        // which becomes (127, 255, 0).
        double x = 1 - Math.Abs(hue / 60 % 2 - 1), rr, g, b;
        (rr, g, b) = (int)(hue / 60) switch
        {
            0 => (1d, x, 0d),
            1 => (x, 1d, 0d),
            2 => (0d, 1d, x),
            3 => (0d, x, 1d),
            4 => (x, 0d, 1d),
            _ => (1d, 0d, x),
        };
        return ((byte)(rr * 255), (byte)(g * 255), (byte)(b * 255));
    }

    /// <summary>
    /// Where the read consumes the invert itself (SourceCoercion.InvertConsumedByHalfAxisRead) the direction
    /// is the row's output direction; otherwise it is the card's Invert box.
    /// </summary>
    public static void SetOutputDirection(MappingSource src, bool negative)
    {
        if (Engine.Common.Mapping.SourceCoercion.InvertConsumedByHalfAxisRead(src))
            src.InvertOutput = negative;
        else src.Invert = negative;
    }

    /// <summary>Unbinds a control on a layer; on a layer other than Base the control is also blocked from
    /// inheriting its base binding.</summary>
    public void Remove(string layer, string control)
    {
        _bindings.RemoveAll(b => b.Layer == layer && b.Control == control);
        // Base has no Blocked set, and a mask not yet declared by AddLayer blocks nothing.
        if (layer != BaseLayer)
            _layers.FirstOrDefault(l => l.Mask == layer)?.Blocked.Add(control);
    }

    /// <summary>Lets a layer claim the base bindings of keyboard keys and/or mouse inputs as its own.</summary>
    public void Unlock(string layer, bool keyboard, bool mouse)
    {
        var info = _layers.FirstOrDefault(l => l.Mask == layer);
        // Unlocking an undeclared layer does nothing.
        if (info == null) return;
        info.UnlocksKeyboard |= keyboard;
        info.UnlocksMouse |= mouse;
    }

    public bool HasLayer(string mask) => mask == BaseLayer || _layers.Any(l => l.Mask == mask);

    /// <summary>Moves a control's bindings from one layer to another.</summary>
    public void MoveBindings(string control, string fromLayer, string toLayer)
    {
        foreach (var b in _bindings.Where(b => b.Layer == fromLayer && b.Control == control)) b.Layer = toLayer;
    }

    /// <summary>Copies a control's bindings onto another layer; the change applies to the copies' sources only.</summary>
    public void CopyBindings(string control, string fromLayer, string toLayer, Action<MappingSource> change)
    {
        // ToList is needed because the loop adds to _bindings, and enumerating a list while adding
        // to it throws.
        foreach (var b in _bindings.Where(b => b.Layer == fromLayer && b.Control == control).ToList())
        {
            var src = b.Source.Clone();
            change(src);
            // The copies carry no Reads, so ReportKeysTheSwitchHoldsBack skips them.
            _bindings.Add(new Binding { Layer = toLayer, Control = b.Control, Target = b.Target, PadId = b.PadId, Source = src });
        }
    }

    /// <summary>An input the profile consumes without mapping it, unless something maps it on that layer.</summary>
    public void Block(ImportInput input, string name, string layer = BaseLayer) => _blocks.Add((input, name, layer));

    public void StickShape(string layer, string target, double floor, double scale, int padId) =>
        _stickShapes[(layer, target)] = (floor, scale, padId);

    public void SumRow(string target) => _sumRows.Add(target);

    /// <summary>A shift activator for the inputs that switch a layer: an analog first input makes an axis
    /// activator, several digital inputs a chord.</summary>
    public static ShiftActivator ActivatorFor(IReadOnlyList<ImportInput> inputs, string mode, string layer)
    {
        // The list must hold at least one input.
        var first = inputs[0];
        var activator = new ShiftActivator { DeviceGuid = first.DeviceGuid ?? "", Descriptor = first.Descriptor, Mode = mode, LayerMask = layer };
        if (first.Gate.Length > 0) activator.GateDescriptor = first.Gate;
        // When both are set, Band wins over Gate.
        if (first.Band.Length > 0) activator.GateDescriptor = first.Band;
        if (first.IsAnalog)
        {
            activator.Kind = "Axis";
            activator.AxisHalf = first.HalfAxis;
            activator.AxisInvert = first.Invert;
            // The dead zone is a percentage; 25 becomes a threshold of 0.25.
            if (first.DeadZone > 0) activator.AxisThreshold = first.DeadZone / 100d;
            // For an axis activator the second input overrides any gate taken from the first.
            if (inputs.Count > 1) activator.GateDescriptor = inputs[1].Descriptor;
            if (inputs.Count > 2) activator.Gate2Descriptor = inputs[2].Descriptor;
        }
        else if (inputs.Count > 1)
        {
            activator.Kind = "Chord";
            activator.ChordSecondDeviceGuid = inputs[1].DeviceGuid ?? "";
            activator.ChordSecondDescriptor = inputs[1].Descriptor;
            if (inputs.Count > 2) activator.Gate2Descriptor = inputs[2].Descriptor;
        }
        return activator;
    }

    public bool HasBinding(string layer, string control) => _bindings.Any(b => b.Layer == layer && b.Control == control);

    public void AddActivator(ShiftActivator activator) => _activators.Add(activator);

    public void AddMenu(MenuDefinitionEntry menu) => _menus.Add(menu);

    /// <summary>Adds a macro; one that repeats until release and latches something gets a paired release
    /// macro undoing the latches (on the next press for a toggle).</summary>
    public void AddMacro(ImportMacro macro)
    {
        var release = ReleaseOf(macro.Actions);
        // PairKey 0 means the macro is not paired yet; a macro that keeps what it holds gets no
        // release.
        bool paired = macro.Repeat == MacroRepeatMode.UntilRelease && macro.PairKey == 0 && release.Count > 0 && !macro.KeepsWhatItHolds;
        if (paired && macro.Mode == MacroTriggerMode.Toggle)
        {
            macro.PairKey = NextPairKey();
            // In a toggle the release runs on the press that turns the macro off. The press macro
            // itself is added at the end of the method.
            _macros.Add(new ImportMacro
            {
                Name = macro.Name + " (release)", Control = macro.Control, Layer = macro.Layer, Inputs = macro.Inputs,
                Mode = MacroTriggerMode.OnPress, PairKey = macro.PairKey, PadId = macro.PadId, Actions = release,
            });
        }
        else if (paired)
        {
            macro.PairKey = NextPairKey();
            _macros.Add(macro);
            _macros.Add(new ImportMacro
            {
                Name = macro.Name + " (release)", Control = macro.Control, Layer = macro.Layer, Inputs = macro.Inputs,
                Mode = MacroTriggerMode.OnRelease, PairKey = macro.PairKey, PadId = macro.PadId, Actions = release,
            });
            // The return keeps the end of the method from adding the macro a second time.
            return;
        }
        _macros.Add(macro);
    }

    /// <summary>The actions that undo what the given ones latch, in reverse order.</summary>
    public static List<ActionData> ReleaseOf(IEnumerable<ActionData> actions)
    {
        var release = new List<ActionData>();
        // Walking in reverse undoes the latches in the opposite order from how they were set.
        foreach (var a in actions.Reverse())
        {
            // Null entries are skipped rather than failing the release list.
            if (a == null) continue;
            switch (a.Type)
            {
                case MacroActionType.ToggleKey when a.LatchDirection == MacroLatchDirection.On:
                    release.Add(new ActionData { Type = a.Type, KeyCode = a.KeyCode, LatchDirection = MacroLatchDirection.Off });
                    break;
                case MacroActionType.ToggleMouseButton when a.LatchDirection == MacroLatchDirection.On:
                    release.Add(new ActionData { Type = a.Type, MouseButton = a.MouseButton, LatchDirection = MacroLatchDirection.Off });
                    break;
                case MacroActionType.ToggleVcButton when a.LatchDirection == MacroLatchDirection.On:
                    release.Add(new ActionData { Type = a.Type, ButtonFlags = a.ButtonFlags, LatchDirection = MacroLatchDirection.Off });
                    break;
                case MacroActionType.AxisSetLatched:
                    release.Add(new ActionData { Type = MacroActionType.AxisLatchRelease, AxisTarget = a.AxisTarget });
                    break;
                case MacroActionType.LightbarColor when a.LightbarHoldMode == MacroLightbarHoldMode.Sticky:
                    release.Add(new ActionData { Type = MacroActionType.LightbarColorClear });
                    break;
            }
        }
        return release;
    }

    /// <summary>A press macro, paired with a release macro when there is something to undo.</summary>
    public void AddHoldPair(ImportMacro press, IReadOnlyList<ActionData> up)
    {
        // With nothing to undo there is no release macro and the press keeps PairKey 0.
        if (up.Count == 0)
        {
            _macros.Add(press);
            return;
        }
        int pairKey = NextPairKey();
        press.PairKey = pairKey;
        _macros.Add(press);
        _macros.Add(new ImportMacro
        {
            Name = press.Name + " (release)", Control = press.Control, Layer = press.Layer, Inputs = press.Inputs,
            Mode = MacroTriggerMode.OnRelease, PairKey = pairKey, PadId = press.PadId, Actions = up,
        });
    }

    public void Clean(string path, string binding, string emitted = "") =>
        Report.Add(TranslationStatus.Clean, "", path, binding, emitted, []);

    public void Partial(string reasonKey, string path, string binding = "", string emitted = "", params string[] extras) =>
        Report.Add(TranslationStatus.Partial, reasonKey, path, binding, emitted, extras);

    public void Skipped(string reasonKey, string path, string binding, params string[] args) =>
        Report.Add(TranslationStatus.Skipped, reasonKey, path, binding, "", args);

    /// <summary>Reports the buttons of host-consumed devices that a mapping reads on some layer, unless a
    /// block already consumes them there.</summary>
    private void ReportKeysTheSwitchHoldsBack(Dictionary<LayerInfo, HashSet<string>> ownByLayer)
    {
        if (_consumeAdvised.Count == 0) return;
        var reported = new HashSet<(string, string)>();
        // Null stands for Base so it is walked first, and a button reported there is not reported
        // again under a layer path.
        var layers = new List<LayerInfo?> { null };
        layers.AddRange(_layers);
        foreach (var layer in layers)
        {
            var mask = layer?.Mask ?? BaseLayer;
            // Base has no ownership set; own is used only when a layer is present.
            var own = layer != null ? ownByLayer[layer] : null;
            foreach (var b in _bindings)
            {
                // Base (null) sees only base bindings; a layer sees its own plus the base bindings
                // of controls it does not own. && binds tighter than ||.
                bool active = layer == null
                    ? b.Layer == BaseLayer
                    : b.Layer == mask || b.Layer == BaseLayer && !own!.Contains(b.Control);
                if (!active || b.ReplacesNative || b.Reads == null) continue;
                var device = b.Source.DeviceGuid ?? "";
                if (!_consumeAdvised.Contains(device)) continue;
                foreach (var (descriptor, label) in b.Reads)
                {
                    if (string.IsNullOrEmpty(descriptor) || !descriptor.StartsWith("Button ", StringComparison.Ordinal)) continue;
                    if (_blocks.Any(x => x.Input.Descriptor == descriptor && Same(x.Input.DeviceGuid, device)
                            && (x.Layer == mask || x.Layer == BaseLayer && own != null && !own.Contains(x.Input.Control))))
                        continue;
                    // The key lower-cases the device, so one button is reported once whatever the
                    // layer or the GUID's casing.
                    if (reported.Add((device.ToLowerInvariant(), descriptor)))
                        Partial("Import_Tr_MappedKeyHeldBack", layer == null ? label : LayerName(mask) + " / " + label, label, "", label);
                }
            }
        }
    }

    /// <summary>The controls a layer answers for itself: its blocked ones, its bindings and macros, and with
    /// an unlock the base controls of the unlocked kind.</summary>
    private HashSet<string> OwnControls(LayerInfo layer)
    {
        // Chord controls are split on '+', and one unlocked part is enough for the whole control
        // to count as unlocked.
        bool Unlocked(string control) => control.Split('+').Any(p =>
            layer.UnlocksKeyboard && p.StartsWith("kb:", StringComparison.Ordinal) ||
            layer.UnlocksMouse && (p.StartsWith("ms:", StringComparison.Ordinal) || p.StartsWith("gp:stick:mouse:", StringComparison.Ordinal)));

        var own = new HashSet<string>(layer.Blocked, StringComparer.Ordinal);
        foreach (var b in _bindings)
            if (b.Layer == layer.Mask) own.Add(b.Control);
        foreach (var m in _macros)
            if (m.Layer == layer.Mask && m.Control != null) own.Add(m.Control);
        if (layer.UnlocksKeyboard || layer.UnlocksMouse)
        {
            foreach (var b in _bindings)
                if (b.Layer == BaseLayer && Unlocked(b.Control)) own.Add(b.Control);
            foreach (var m in _macros)
                if (m.Layer == BaseLayer && m.Control != null && Unlocked(m.Control)) own.Add(m.Control);
            foreach (var block in _blocks)
                if (block.Layer == BaseLayer && !string.IsNullOrEmpty(block.Input.Control) && Unlocked(block.Input.Control))
                    own.Add(block.Input.Control);
        }
        return own;
    }

    /// <summary>An always-on axis-scale macro for each stick shape narrower than full range.</summary>
    private void AddStickRangeMacros()
    {
        foreach (var ((layer, target), (floor, scale, padId)) in _stickShapes)
        {
            var origin = "stickrange:" + target;
            if (scale < 1)
            {
                var axis = ImportOutput.Stick(target).AxisPayload().Axis;
                // The label's " Right"/" Down" become " X"/" Y" to name the axis. Scale 0.75 gives
                // round(-0.25·32767) = -8192.
                _macros.Add(new ImportMacro { Name = ImportOutput.Stick(target).Label.Replace(" Right", " X").Replace(" Down", " Y") + " range",
                    Control = origin, Layer = layer, Mode = MacroTriggerMode.Always, PadId = padId, Actions = [
                        new ActionData { Type = MacroActionType.AxisScale, AxisTarget = axis, AxisValue = (short)Math.Round((scale - 1) * 32767), DurationMs = int.MaxValue },
                    ] });
            }
            // a full-range layer shape keeps the base range macro off that layer
            else if (layer != BaseLayer && _stickShapes.TryGetValue((BaseLayer, target), out var outer) && outer.Scale < 1)
                _layers.FirstOrDefault(l => l.Mask == layer)?.Blocked.Add(origin);
        }
    }

    private double? FloorOf(string layer, string target)
    {
        if (_stickShapes.TryGetValue((layer, target), out var own)) return own.Floor;       // the layer's own shape
        return _stickShapes.TryGetValue((BaseLayer, target), out var shared) ? shared.Floor : null;        // else the base one
    }

    private static void SetFloor(IEnumerable<MappingSource> sources, double? floor)
    {
        // Without a shape the sources keep their own anti-deadzone.
        if (!floor.HasValue) return;
        foreach (var s in sources) s.ParamAntiDeadzone = floor.Value;
    }

    /// <summary>
    /// Builds the profile: one mapping set per declared pad plus a keyboard/mouse set when needed, the
    /// base and layer rows, shift activators, menus, macros and the blocks consuming unmapped inputs.
    /// </summary>
    public ProfileData Finish(string name, string executables)
    {
        AddStickRangeMacros();
        // Must run before ownByLayer is built: the range macros it adds and the origins it blocks
        // on layers feed OwnControls, so computing ownership first would leave layers unaware of
        // their own range macros.
        var ownByLayer = _layers.ToDictionary(l => l, OwnControls);

        foreach (var layer in _layers)
        {
            var own = ownByLayer[layer];
            // A layer must render standalone when it owns a control that a base macro or block
            // also uses, or when it redefines a macro that Base also has on that control;
            // inheriting would keep the base one active.
            if (_macros.Any(m => m.Layer == BaseLayer && !m.RunsBesideLayers && m.Control != null && own.Contains(m.Control)))
                layer.Expand = true;
            if (_blocks.Any(b => b.Layer == BaseLayer && own.Contains(b.Input.Control)))
                layer.Expand = true;
            if (_macros.Any(m => m.Layer == layer.Mask && m.Control != null && !m.RunsBesideLayers
                    && _macros.Any(b => b.Layer == BaseLayer && b.Control == m.Control)))
                layer.Expand = true;
        }

        const int slots = 16;
        var created = new bool[slots];
        var enabled = new bool[slots];
        var types = new int[slots];
        var profileIds = new string[slots];
        var sets = new MappingSet[slots];

        // This has to run before needsKbm is computed: once a default Xbox 360 pad exists, macros
        // and blocks no longer force a keyboard/mouse slot.
        if (!_pads.Any() && _bindings.Any(b => b.PadId != 0))
            DeclarePad(1, VirtualControllerType.Xbox360, InputManager.GetDefaultProfileId(VirtualControllerType.Xbox360));

        // Operator precedence makes this "any KBM binding, or (macros or blocks exist and no pad
        // was declared)", so macros and blocks get a slot to live on when there is no pad to host
        // them; a macro that moves the pointer or turns the wheel needs the keyboard/mouse output it moves.
        bool needsKbm = _bindings.Any(b => b.PadId == 0) || (_macros.Count > 0 || _blocks.Count > 0) && !_pads.Any()
            || _macros.Any(m => m.Actions.Any(a => a?.Type is MacroActionType.MouseNudge or MacroActionType.MouseWheelTap));

        var slotOfPad = new Dictionary<int, int>();
        int next = 0;
        foreach (var pad in _pads)
        {
            // Pads past the sixteenth get no slot; SlotOf then sends their bindings and macros to
            // the first pad's slot.
            if (next >= slots) break;
            slotOfPad[pad.Id] = next;
            created[next] = true;
            enabled[next] = true;
            types[next] = (int)pad.Type;
            profileIds[next] = pad.ProfileId;
            sets[next] = new MappingSet { Authoritative = true };
            next++;
        }

        int kbmSlot = -1;
        // The KBM slot takes the slot after the pads. With all 16 taken, kbmSlot stays -1 and KBM
        // bindings are skipped at the slot check below.
        if (needsKbm && next < slots)
        {
            kbmSlot = next++;
            created[kbmSlot] = true;
            enabled[kbmSlot] = true;
            types[kbmSlot] = (int)VirtualControllerType.KeyboardMouse;
            profileIds[kbmSlot] = InputManager.GetDefaultProfileId(VirtualControllerType.KeyboardMouse);
            sets[kbmSlot] = new MappingSet { Authoritative = true };
        }

        int SlotOf(int padId)
        {
            if (padId == 0) return kbmSlot;
            if (slotOfPad.TryGetValue(padId, out var found)) return found;
            // An unknown pad id falls back to the first declared pad; with no pads at all the
            // result is -1 and the binding is dropped.
            return slotOfPad.Count > 0 ? slotOfPad.Values.First() : -1;
        }

        // Grouping is by resolved slot, so bindings from different pad ids that land on the same
        // slot merge into one row per target.
        foreach (var group in _bindings.Where(b => b.Layer == BaseLayer).GroupBy(b => (Slot: SlotOf(b.PadId), b.Target)))
        {
            if (group.Key.Slot < 0) continue;
            var row = new MappingRow { Target = group.Key.Target, LayerMask = BaseLayer };
            if (_sumRows.Contains(group.Key.Target)) row.CombineMode = "Sum";
            row.Sources.AddRange(Distinct(group.Select(b => b.Source)));
            // Base rows take the floor of the base shape only.
            SetFloor(row.Sources, _stickShapes.TryGetValue((BaseLayer, row.Target), out var shape) ? shape.Floor : null);
            sets[group.Key.Slot].Rows.Add(row);
        }

        var baseBindings = _bindings.Where(b => b.Layer == BaseLayer).ToList();
        foreach (var layer in _layers)
        {
            var own = ownByLayer[layer];
            var layerBindings = _bindings.Where(b => b.Layer == layer.Mask).ToList();
            var inherited = baseBindings.Where(b => !own.Contains(b.Control)).ToList();
            var targets = new List<(int Slot, string Target)>();
            void AddTarget(int slot, string target)
            {
                if (slot >= 0 && !targets.Contains((slot, target))) targets.Add((slot, target));
            }

            foreach (var b in layerBindings)
                AddTarget(SlotOf(b.PadId), b.Target);
            foreach (var b in baseBindings)
            {
                // An expanded layer renders standalone, so it needs a row for every base target,
                // not only the ones it owns.
                if (layer.Expand || own.Contains(b.Control))
                    AddTarget(SlotOf(b.PadId), b.Target);
            }
            foreach (var ((shapeLayer, shapeTarget), shape) in _stickShapes)
            {
                if (shapeLayer != layer.Mask) continue;
                var shapeSlot = SlotOf(shape.PadId);
                // A layer's stick shape adds a row only when something on that slot binds the
                // target; a shape alone never creates a row.
                if (baseBindings.Concat(layerBindings).Any(b => SlotOf(b.PadId) == shapeSlot && b.Target == shapeTarget))
                    AddTarget(shapeSlot, shapeTarget);
            }

            foreach (var (slot, target) in targets)
            {
                var sources = Distinct(inherited.Concat(layerBindings)
                    .Where(b => SlotOf(b.PadId) == slot && b.Target == target)
                    .Select(b => b.Source.Clone()));
                var row = new MappingRow { Target = target, LayerMask = layer.Mask };
                if (_sumRows.Contains(target)) row.CombineMode = "Sum";
                // A layer without its own shape falls back to the base floor.
                SetFloor(sources, FloorOf(layer.Mask, target));
                // With no sources, an expanded layer simply omits the row, while an inheriting
                // layer keeps an empty row marked NoInherit so the target is not filled from its
                // base binding.
                if (sources.Count == 0)
                {
                    if (layer.Expand) continue;
                    row.NoInherit = true;
                }
                else row.Sources.AddRange(sources);
                sets[slot].Rows.Add(row);
            }
        }

        foreach (var layer in _layers)
        {
            // Every layer needs an activator to exist in the set; a Passive one is added when none
            // was declared, and the report notes it when no macro switches to the layer either.
            if (_activators.Any(a => a.LayerMask == layer.Mask)) continue;
            _activators.Add(new ShiftActivator { Mode = "Passive", LayerMask = layer.Mask, Descriptor = "" });
            if (!_macros.Any(m => m.Actions.Any(a => a.Type == MacroActionType.SwitchLayer && a.SwitchLayerMask == layer.Mask)))
                Partial("Import_Tr_LayerNoInput", layer.Name, layer.Name, "");
        }

        // Activators equal on these fields collapse to the first one added.
        var activators = _activators
            .GroupBy(a => (a.Descriptor, a.DeviceGuid, a.Mode, a.LayerMask, a.HostLayerMask, a.Kind, a.ChordSecondDescriptor))
            .Select(g => g.First())
            .ToList();

        for (int i = 0; i < slots; i++)
        {
            var set = sets[i];
            if (set == null) continue;
            foreach (var act in activators)
            {
                var copy = act.Clone();
                // Expanded layers must not fill unmapped controls from Base, since their rows
                // already hold the base targets they keep.
                copy.InheritUnmapped = !_layers.Any(l => l.Mask == act.LayerMask && l.Expand);
                if (string.IsNullOrEmpty(copy.LayerName)) copy.LayerName = LayerName(act.LayerMask);
                set.ShiftActivators.Add(copy);
            }
            foreach (var menu in _menus)
                set.Menus.Add(menu.Clone());
            if (!string.IsNullOrEmpty(GyroEngageDescriptor))
            {
                set.WorkshopGyroEngageDescriptor = GyroEngageDescriptor;
                set.WorkshopGyroEngageInvert = GyroEngageInvert;
                set.WorkshopGyroEngageToggle = GyroEngageToggle;
            }
            // WriteCurves runs once per set; _curvesOnRows keeps its report to one entry per
            // target across all sets.
            if (Curves.Count > 0) WriteCurves(set);
            set.WorkshopRumblePercent = RumblePercent ?? "";
            set.WorkshopIdleDisconnectSeconds = IdleDisconnectSeconds ?? "";
            set.WorkshopBatteryColors = BatteryColors ?? "";
            set.WorkshopGyroDeadZone = GyroDeadZone ?? "";
            set.WorkshopTouchpadGlide = TouchpadGlide ?? "";
        }
        // Empty sets are filled in only after the loop, so unused slots get no activators, menus
        // or tuning.
        for (int i = 0; i < slots; i++)
            sets[i] ??= new MappingSet();

        var macros = new List<MacroData>();
        // Macros whose pad id has no slot go to the first pad's slot, else to the KBM slot, else
        // to slot 0.
        int firstPadSlot = slotOfPad.Count > 0 ? slotOfPad.Values.First() : Math.Max(kbmSlot, 0);
        int MacroSlot(ImportMacro m) => slotOfPad.TryGetValue(m.PadId, out var found) ? found : firstPadSlot;

        foreach (var m in _macros)
        {
            var data = ToMacroData(m, m.Layer, m.PairKey, MacroSlot(m));
            if (data != null) macros.Add(data);
        }
        // a standalone layer carries the base macros it doesn't answer for itself
        foreach (var layer in _layers.Where(l => l.Expand))
        {
            var own = ownByLayer[layer];
            // Pair keys are remapped per expanded layer: the copies of a press/release pair share
            // one new key, distinct from the base pair's key and from other layers' copies. A base
            // key of 0 stays 0.
            var pairKeys = new Dictionary<int, int>();
            foreach (var m in _macros)
            {
                if (m.Layer != BaseLayer) continue;
                if (m.Control != null && own.Contains(m.Control)) continue;
                int pairKey = 0;
                if (m.PairKey != 0 && !pairKeys.TryGetValue(m.PairKey, out pairKey))
                    pairKeys[m.PairKey] = pairKey = NextPairKey();
                var data = ToMacroData(m, layer.Mask, pairKey, MacroSlot(m));
                if (data != null) macros.Add(data);
            }
        }

        var blocks = new List<(ImportInput Input, string Name, string Layer)>(_blocks);
        foreach (var layer in _layers.Where(l => l.Expand))
        {
            var own = ownByLayer[layer];
            foreach (var block in _blocks)
            {
                if (block.Layer == BaseLayer && !own.Contains(block.Input.Control))
                    blocks.Add((block.Input, block.Name, layer.Mask));
            }
        }

        bool MappedOnLayer(LayerInfo info, ImportInput input)
        {
            var owned = ownByLayer[info];
            return _bindings.Any(b => (b.Layer == info.Mask || b.Layer == BaseLayer && !owned.Contains(b.Control))
                && b.Source.Descriptor == input.Descriptor && Same(b.Source.DeviceGuid, input.DeviceGuid));
        }

        bool MappedUnder(ImportInput input, string blockLayer)
        {
            if (blockLayer != BaseLayer)
            {
                var info = _layers.FirstOrDefault(l => l.Mask == blockLayer);
                return info != null && MappedOnLayer(info, input);
            }
            // A base block is skipped when Base maps the input or when any inheriting layer maps
            // it, since those layers run on top of Base.
            return _bindings.Any(b => b.Layer == BaseLayer && b.Source.Descriptor == input.Descriptor && Same(b.Source.DeviceGuid, input.DeviceGuid))
                || _layers.Any(l => !l.Expand && MappedOnLayer(l, input));
        }

        var emittedBlocks = new HashSet<(string, string, string)>();
        foreach (var (input, blockName, blockLayer) in blocks)
        {
            if (MappedUnder(input, blockLayer)) continue;
            // The device is lower-cased so GUIDs differing only in case do not emit the same block
            // twice on one layer.
            if (!emittedBlocks.Add((input.Descriptor, (input.DeviceGuid ?? "").ToLowerInvariant(), blockLayer))) continue;
            var data = ToMacroData(new ImportMacro { Name = blockName, Inputs = [input], ConsumesTrigger = true }, blockLayer, 0, firstPadSlot);
            if (data != null) macros.Add(data);
        }

        ReportKeysTheSwitchHoldsBack(ownByLayer);
        var (entries, padSettings) = AssignMergedDevices(sets, created, macros);

        // A source with no device GUID reads a controller, except menu reads, which start with
        // "Menu ".
        ReadsController = _bindings.Any(b => string.IsNullOrEmpty(b.Source.DeviceGuid) && !b.Source.Descriptor.StartsWith("Menu ", StringComparison.Ordinal))
            || _macros.Any(m => m.Inputs.Any(i => string.IsNullOrEmpty(i.DeviceGuid)));

        Report.XboxRowCount = 0;
        Report.KbmRowCount = kbmSlot >= 0 ? sets[kbmSlot].Rows.Count : 0;
        // Every pad slot counts toward XboxRowCount, whatever its controller type.
        foreach (var padSlot in slotOfPad.Values)
            Report.XboxRowCount += sets[padSlot].Rows.Count;
        Report.MacroCount = macros.Count;
        Report.MenuCount = _menus.Count;
        Report.ShiftActivatorCount = _activators.Count;

        return new ProfileData
        {
            Name = string.IsNullOrWhiteSpace(name) ? "Imported profile" : name.Trim(),
            ExecutableNames = executables ?? string.Empty,
            SlotCreated = created,
            SlotEnabled = enabled,
            SlotControllerTypes = types,
            SlotProfileIds = profileIds,
            SlotModel3DAppearances = SlotAppearancePersistence.Empty(slots),
            SlotMappingSets = sets,
            Macros = macros.ToArray(),
            Entries = entries,
            PadSettings = padSettings,
            EnableDsuMotionServer = EnableDsu,
        };
    }

    /// <summary>Maps the all-keyboards and all-mice devices to every created slot that reads them.</summary>
    private (ProfileEntry[]? Entries, PadSetting[]? PadSettings) AssignMergedDevices(MappingSet[] sets, bool[] created, List<MacroData> macros)
    {
        var template = new PadSetting();
        // The checksum is taken once, and every entry points at this single template setting.
        template.UpdateChecksum();
        var entries = new List<ProfileEntry>();

        void Claim(string guid)
        {
            for (int slot = 0; slot < sets.Length; slot++)
            {
                if (!created[slot]) continue;
                var set = sets[slot];
                bool reads = set.Rows.Any(r => r.Sources.Any(s => Same(s.DeviceGuid, guid)))
                    || set.ShiftActivators.Any(a => Same(a.DeviceGuid, guid) || Same(a.ChordSecondDeviceGuid, guid))
                    || macros.Any(m => m.PadIndex == slot && (m.TriggerInputs ?? "").Contains(guid, StringComparison.OrdinalIgnoreCase));
                if (reads)
                    entries.Add(new ProfileEntry
                    {
                        InstanceGuid = Guid.Parse(guid),
                        ProductGuid = Guid.Empty,
                        MapTo = slot,
                        PadSettingChecksum = template.PadSettingChecksum,
                    });
            }
        }

        Claim(AllKeyboardsGuid);
        Claim(AllMiceGuid);
        // With no slot reading either aggregate device, both arrays stay null.
        if (entries.Count <= 0) return (null, null);
        return (entries.ToArray(), new[] { template });
    }

    private static bool Same(string? a, string? b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

    /// <summary>Sources with duplicate reads removed; a plain half-axis read is dropped where the full axis
    /// of the same input is read as well.</summary>
    private static List<MappingSource> Distinct(IEnumerable<MappingSource> sources)
    {
        var kept = new List<MappingSource>();
        var all = sources.ToList();
        foreach (var s in all)
        {
            if (kept.Any(k => SameRead(k, s))) continue;
            if (s.HalfAxis && s.Sensitivity == 1
                && all.Any(w => !w.HalfAxis && !w.Invert && w.Descriptor == s.Descriptor && Same(w.DeviceGuid, s.DeviceGuid) && s.Invert == s.InvertOutput))
                continue;
            kept.Add(s);
        }
        return kept;
    }

    private static bool SameRead(MappingSource a, MappingSource b) =>
        a.Descriptor == b.Descriptor && Same(a.DeviceGuid, b.DeviceGuid) && a.HalfAxis == b.HalfAxis &&
        a.Invert == b.Invert && a.InvertOutput == b.InvertOutput && a.DeadZone == b.DeadZone &&
        a.Sensitivity == b.Sensitivity && a.GateDescriptor == b.GateDescriptor && a.Gate2Descriptor == b.Gate2Descriptor;

    /// <summary>The stored macro for an import macro; null when an input has no trigger spec, or when there
    /// are no inputs and the macro does not run always.</summary>
    private static MacroData? ToMacroData(ImportMacro m, string layerMask, int pairId, int slot)
    {
        var inputs = new List<string>(m.Inputs.Count);
        foreach (var input in m.Inputs)
        {
            var spec = input.ToTriggerEntry().Spec;
            // One input without a trigger spec discards the whole macro.
            if (string.IsNullOrEmpty(spec)) return null;
            inputs.Add(spec);
            // A gate is stored as a trigger input of its own, right after the input it gates.
            if (input.Gate.Length > 0)
                inputs.Add(new MacroItem.TriggerInputEntry { SourceDescriptor = input.Gate }.Spec);
        }
        bool always = m.Mode == MacroTriggerMode.Always;
        if (inputs.Count == 0 && !always) return null;
        return new MacroData
        {
            PadIndex = slot,
            Name = string.IsNullOrWhiteSpace(m.Name) ? "Imported macro" : m.Name,
            IsEnabled = true,
            TriggerSource = MacroTriggerSource.InputDevice,
            TriggerInputs = inputs.Count > 0 ? string.Join("|", inputs) : null,
            TriggerButtons = 0,
            TriggerAxisTargets = null,
            ConsumeTriggerButtons = m.ConsumesTrigger,
            TriggerMode = m.Mode,
            TriggerHoldMs = Math.Clamp(m.HoldMs, 50, 10000),
            TriggerDoublePressMs = Math.Clamp(m.DoublePressMs, 50, 5000),
            RepeatMode = m.Repeat,
            RepeatDelayMs = m.RepeatDelayMs,
            PairId = pairId,
            LayerMask = layerMask,
            Actions = m.Actions.ToArray(),
        };
    }
}
