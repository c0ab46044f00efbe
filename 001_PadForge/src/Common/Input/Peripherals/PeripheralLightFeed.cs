using System;
using System.Collections.Generic;
using System.Threading;
using PadForge.Common.Input.ScreenColor;
using PadForge.Engine;
using PadForge.ViewModels;

namespace PadForge.Common.Input.Peripherals;

/// <summary>
/// Feeds <see cref="PeripheralOutputs"/> from the slots: which slot each device row sits on, and
/// the colour and key frame each row of a created slot asks the peripherals linked to it to show.
/// The colour is what the row's lighting settings resolve to (<see cref="PeripheralLightingColor"/>):
/// a game mod's lightbar on the slot first, the game's last lightbar (<see cref="GameLightbarCapture"/>)
/// where the settings leave the lightbar to the game, the screen's colour where it reads the screen,
/// else the lightbar effect (<see cref="Ds4EffectSynthesizer"/>), fed with the slot's button presses,
/// the bass heard (<see cref="AudioBassDetector"/>), the pad's battery, the slot's number and a
/// macro's lightbar colour. The key frame is the row's key lighting for the slot's engaged layer,
/// with the keys a macro colours (<see cref="KeyColorsOf"/>) over it.
/// The colour of each row whose settings turn its own lightbar on is kept for the engine, which
/// sends it to the pad (<see cref="PadLightbarOf"/>). Runs every <see cref="FeedMs"/> and at once
/// when a slot's game effects or game light change.
/// </summary>
internal static class PeripheralLightFeed
{
    /// <summary>How often the slots are read again.</summary>
    internal const int FeedMs = 50;

    private static readonly object s_sync = new();
    private static Timer? s_timer;
    private static Dictionary<Guid, int> s_slotOf = new();
    private static HashSet<Guid> s_lit = new();
    private static Dictionary<Guid, (string Spec, IReadOnlyList<int> Counts)> s_strips = new();
    private static Dictionary<(int Slot, Guid Device), DeviceSlotConfig> s_live = new();
    private static Dictionary<(int Slot, Guid Device), int> s_pads = new();
    private static readonly SlotEffects[] s_effects = Enumerable.Range(0, PeripheralOutputs.SlotCount).Select(_ => new SlotEffects()).ToArray();
    private static readonly MacroKeyColorState[] s_keyColors = Enumerable.Range(0, PeripheralOutputs.SlotCount).Select(slot => new MacroKeyColorState(slot)).ToArray();

    /// <summary>The keys the slot's macros colour, laid over the key frame of each row of the slot; null past the slots.</summary>
    internal static MacroKeyColorState? KeyColorsOf(int slot) => (uint)slot < (uint)s_keyColors.Length ? s_keyColors[slot] : null;

    /// <summary>What a slot's effects remember: its last press, its random colour and a macro's colour.</summary>
    private sealed class SlotEffects
    {
        public ushort Buttons;
        public long PressedAt = long.MinValue;
        public int Presses;
        public int Draw;
        public int Random = 0xFFFFFF;
        public bool Loud;
        public (byte R, byte G, byte B, MacroLightbarHoldMode Mode, DateTime Start, DateTime HoldEnd, DateTime Expires) Macro;
    }

    /// <summary>Starts feeding; a second start does nothing.</summary>
    public static void Start()
    {
        lock (s_sync)
        {
            if (s_timer != null) return;
            UserEffectsDispatcher.PeripheralRefreshRequested += OnRefresh;
            UserEffectsDispatcher.ModEffectsChanged += OnModEffects;
            MacroKeyColorState.Changed += OnModEffects;
            s_timer = new Timer(static _ => Feed(), null, 0, FeedMs);
        }
    }

    /// <summary>Stops feeding; every row it lit wants nothing again, so its paths go back.</summary>
    public static void Stop()
    {
        lock (s_sync)
        {
            if (s_timer == null) return;
            UserEffectsDispatcher.PeripheralRefreshRequested -= OnRefresh;
            UserEffectsDispatcher.ModEffectsChanged -= OnModEffects;
            MacroKeyColorState.Changed -= OnModEffects;
            s_timer.Dispose();
            s_timer = null;
            foreach (var device in s_lit)
                PeripheralOutputs.SetLight(device, null);
            s_lit = new();
            Volatile.Write(ref s_pads, new());
        }
    }

    private static void OnRefresh(int padIndex, bool flush) => Feed();

    private static void OnModEffects(int slot) => Feed();

    /// <summary>The colour (0xRRGGBB) the pad's own lightbar shows for a device of a slot; null when its settings leave the lightbar alone.</summary>
    internal static int? PadLightbarOf(int slot, Guid device) =>
        Volatile.Read(ref s_pads).TryGetValue((slot, device), out var rgb) ? rgb : null;

    /// <summary>The slot's output buttons this poll: a button that went down flashes the input-reactive lighting.</summary>
    internal static void Buttons(int slot, ushort buttons, long nowMs)
    {
        if ((uint)slot >= (uint)s_effects.Length) return;
        var fx = s_effects[slot];
        lock (fx)
        {
            if ((buttons & ~fx.Buttons) != 0)
            {
                fx.PressedAt = nowMs;
                fx.Presses++;
                fx.Draw = System.Random.Shared.Next(int.MaxValue);
                fx.Random = System.Random.Shared.Next(0x1000000);
            }
            fx.Buttons = buttons;
        }
    }

    /// <summary>
    /// A macro's lightbar colour over the slot's lighting: shown fully for <paramref name="holdMs"/>
    /// (until cleared when Sticky), then fading out over <paramref name="fadeMs"/>.
    /// </summary>
    internal static void StartMacroLightbar(int slot, byte r, byte g, byte b, MacroLightbarHoldMode mode, int holdMs, int fadeMs)
    {
        if ((uint)slot >= (uint)s_effects.Length) return;
        var now = DateTime.UtcNow;
        var holdEnd = now.AddMilliseconds(Math.Max(0, holdMs));
        lock (s_effects[slot]) s_effects[slot].Macro = (r, g, b, mode, now, holdEnd, holdEnd.AddMilliseconds(Math.Max(0, fadeMs)));
    }

    /// <summary>Ends a macro's lightbar colour on the slot.</summary>
    internal static void ClearMacroLightbar(int slot)
    {
        if ((uint)slot < (uint)s_effects.Length) lock (s_effects[slot]) s_effects[slot].Macro = default;
    }

    /// <summary>
    /// One pass: every device row mapped to a created slot is placed on its slot, and each whose
    /// settings turn peripheral lighting on gets its colour and key frame; a row lit before that no
    /// longer is wants nothing. The colour of each row whose settings turn its own lightbar on is
    /// kept for the engine.
    /// </summary>
    internal static void Feed()
    {
        lock (s_sync)
        {
            var slotOf = new Dictionary<Guid, int>();
            var settings = SettingsManager.UserSettings;
            lock (settings.SyncRoot)
                foreach (var setting in settings.Items)
                    if (SettingsManager.OnCreatedSlot(setting) && !slotOf.ContainsKey(setting.InstanceGuid))
                        slotOf[setting.InstanceGuid] = setting.MapTo;

            if (!SameSlots(slotOf, s_slotOf))
            {
                s_slotOf = slotOf;
                PeripheralOutputs.SetSlots(slotOf, SettingsManager.SlotOrders.GetGlobalSlotNumber);
            }

            var configs = SettingsManager.Settings?.DeviceSlotConfigs ?? Array.Empty<DeviceSlotConfigData>();
            var now = Environment.TickCount64;
            var lit = new HashSet<Guid>();
            var live = new Dictionary<(int, Guid), DeviceSlotConfig>();
            var pads = new Dictionary<(int, Guid), int>();
            foreach (var (device, slot) in slotOf)
            {
                var cfg = Array.Find(configs, c => c != null && c.SlotIndex == slot && c.DeviceGuid == device);
                if (cfg == null || !cfg.PeripheralLightingEnabled && !cfg.LightbarEnabled) continue;
                if (!s_live.TryGetValue((slot, device), out var config)) config = new DeviceSlotConfig();
                config.Load(cfg);
                live[(slot, device)] = config;
                var screen = config.LightbarMode == LightbarMode.ScreenColor;
                int rgb = ColorOf(config, slot, device, screen, now);
                if (cfg.LightbarEnabled) pads[(slot, device)] = rgb;
                if (!cfg.PeripheralLightingEnabled) continue;
                PeripheralOutputs.SetLight(device,
                    new PeripheralOutputs.RowLight(rgb, Strips: StripsOf(device, cfg.LedStripCounts),
                        Keys: KeysOf(config, slot, screen, now)!, KeepsChanging: screen || Animated(config) || s_keyColors[slot].AnyTimed));
                lit.Add(device);
            }
            foreach (var device in s_lit)
                if (!lit.Contains(device))
                    PeripheralOutputs.SetLight(device, null);
            s_lit = lit;
            s_live = live;
            Volatile.Write(ref s_pads, pads);
        }
    }

    /// <summary>
    /// The colour (0xRRGGBB) a row's settings resolve to: the game mod's lightbar on the slot
    /// first, then the screen's colour when the lightbar reads the screen, then
    /// <see cref="PeripheralLightingColor.Resolve"/> with the game's last light and the slot's effects.
    /// </summary>
    private static int ColorOf(DeviceSlotConfig cfg, int slot, Guid device, bool screen, long now)
    {
        int? mod = GameModEffects.ForSlotCached(slot)?.Lightbar is { Length: >= 3 } bar ? Pack(bar[0], bar[1], bar[2]) : null;
        if (mod == null && screen)
        {
            var (sr, sg, sb) = ScreenColorSource.ColorFor(cfg);
            return Pack(sr, sg, sb);
        }
        int? game = GameLightbarCapture.LightOf(slot) is { } light ? Pack(light.R, light.G, light.B) : null;
        float peak = cfg.AudioLightbarEnabled ? AudioBassDetector.Level : 0f;
        var fx = s_effects[slot];
        int random, pulse;
        float intensity;
        lock (fx)
        {
            // A loud beat after a quiet spell draws a new random colour.
            float heard = peak * (float)cfg.AudioLightbarSensitivity;
            if (heard >= 0.6f && !fx.Loud) { fx.Loud = true; fx.Random = System.Random.Shared.Next(0x1000000); }
            else if (heard < 0.3f) fx.Loud = false;
            random = fx.Random;
            (pulse, intensity) = PulseOf(cfg, fx, now);
            (cfg.MacroOverrideR, cfg.MacroOverrideG, cfg.MacroOverrideB, cfg.MacroOverrideHoldMode) = (fx.Macro.R, fx.Macro.G, fx.Macro.B, fx.Macro.Mode);
            (cfg.MacroOverrideHoldEndUtc, cfg.MacroOverrideExpiresAtUtc, cfg.MacroOverrideStartUtc) = (fx.Macro.HoldEnd, fx.Macro.Expires, fx.Macro.Start);
        }
        int battery = UserEffectsDispatcher.SlotBatteryPercentProvider?.Invoke(slot, device) ?? 100;
        PeripheralLightingColor.Resolve(cfg, mod, game, peak, now, (uint)random, (uint)pulse, intensity,
            (byte)Math.Clamp(battery, 0, 100), PeripheralOutputs.DisplayedSlotNumber(slot), out var r, out var g, out var b);
        return Pack(r, g, b);
    }

    /// <summary>
    /// The input-reactive flash: full for the hold after a press, then fading over the decay. It
    /// flashes the fixed colour, a random one, the reactive palette's next colour (or a random one
    /// of them), or in the input-reactive lightbar mode with no reactive mode, the lightbar colour.
    /// </summary>
    private static (int Color, float Intensity) PulseOf(DeviceSlotConfig cfg, SlotEffects fx, long now)
    {
        if (fx.PressedAt == long.MinValue
            || cfg.InputReactiveMode == InputReactiveMode.Off && cfg.LightbarMode != LightbarMode.InputReactive)
            return (0, 0f);
        long elapsed = now - fx.PressedAt, hold = Math.Max(0, cfg.LightbarInputHoldMs), decay = Math.Max(0, cfg.LightbarInputDecayMs);
        float intensity = elapsed <= hold ? 1f : elapsed >= hold + decay ? 0f : 1f - (float)(elapsed - hold) / decay;
        var palette = cfg.LightbarInputReactivePalette;
        int color = cfg.InputReactiveMode switch
        {
            InputReactiveMode.Random => fx.Random,
            InputReactiveMode.Cycle when palette.Count > 0 && palette[(cfg.LightbarInputRandomize ? fx.Draw : fx.Presses - 1) % palette.Count] is { } entry
                => Pack(entry.R, entry.G, entry.B),
            InputReactiveMode.Off => Pack(cfg.LightbarRed, cfg.LightbarGreen, cfg.LightbarBlue),
            _ => Pack(cfg.InputReactiveR, cfg.InputReactiveG, cfg.InputReactiveB),
        };
        return (color, intensity);
    }

    /// <summary>Whether the colour moves by itself: an animated mode, audio lighting or a reactive flash.</summary>
    private static bool Animated(DeviceSlotConfig cfg) =>
        cfg.LightbarMode is LightbarMode.Breathing or LightbarMode.ColorCycle or LightbarMode.Rainbow or LightbarMode.Strobe or LightbarMode.InputReactive
        || cfg.AudioLightbarEnabled || cfg.InputReactiveMode != InputReactiveMode.Off;

    /// <summary>
    /// The row's key frame: its key lighting for the layer the slot has engaged, with the screen's
    /// picture spread over it when the lightbar reads the screen, and the keys the slot's macros
    /// colour over that; null when it paints nothing.
    /// </summary>
    private static KeyFrame? KeysOf(DeviceSlotConfig cfg, int slot, bool screen, long now)
    {
        var frame = cfg.KeyLightingParsed.FrameFor(InputManager.Current?.ActiveLayerOf(slot));
        if (screen && cfg.ScreenColorSpread) frame = frame.WithPicture(ScreenColorSource.PictureFor(cfg));
        frame = s_keyColors[slot].Compose(frame, now);
        return frame.IsEmpty ? null : frame;
    }

    /// <summary>
    /// A row's strip lengths; the same spec keeps the same list, so an unchanged row compares
    /// equal and nothing is raised.
    /// </summary>
    private static IReadOnlyList<int> StripsOf(Guid device, string spec)
    {
        spec ??= string.Empty;
        if (!s_strips.TryGetValue(device, out var known) || known.Spec != spec)
            s_strips[device] = known = (spec, StripCounts.Parse(spec));
        return known.Counts;
    }

    private static int Pack(byte r, byte g, byte b) => r << 16 | g << 8 | b;

    private static bool SameSlots(Dictionary<Guid, int> a, Dictionary<Guid, int> b)
    {
        if (a.Count != b.Count) return false;
        foreach (var pair in a)
            if (!b.TryGetValue(pair.Key, out var slot) || slot != pair.Value) return false;
        return true;
    }

    /// <summary>Stops feeding and forgets what was fed, for a test that starts clean.</summary>
    internal static void ResetForTest()
    {
        Stop();
        lock (s_sync)
        {
            s_slotOf = new();
            s_lit = new();
            s_strips = new();
            s_live = new();
            foreach (var fx in s_effects)
                lock (fx) { fx.Buttons = 0; fx.PressedAt = long.MinValue; fx.Presses = 0; fx.Loud = false; fx.Macro = default; }
            foreach (var keys in s_keyColors)
                keys.Clear();
        }
    }
}
