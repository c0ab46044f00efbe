using System;
using System.Collections.Generic;
using System.Threading;
using PadForge.Common.Input.ScreenColor;
using PadForge.ViewModels;

namespace PadForge.Common.Input.Peripherals;

/// <summary>
/// Feeds <see cref="PeripheralOutputs"/> from the slots: which slot each device row sits on, and
/// the colour each row of a created slot asks the peripherals linked to it to show. The colour is
/// the row's lighting settings' lightbar colour; a game mod's lightbar on the slot wins over it,
/// and the game's last lightbar (<see cref="GameLightbarCapture"/>) takes its place when the
/// settings leave the lightbar to the game. Runs every <see cref="FeedMs"/> and at once when a
/// slot's game effects or game light change.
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

    /// <summary>Starts feeding; a second start does nothing.</summary>
    public static void Start()
    {
        lock (s_sync)
        {
            if (s_timer != null) return;
            UserEffectsDispatcher.PeripheralRefreshRequested += OnRefresh;
            UserEffectsDispatcher.ModEffectsChanged += OnModEffects;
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
            s_timer.Dispose();
            s_timer = null;
            foreach (var device in s_lit)
                PeripheralOutputs.SetLight(device, null);
            s_lit = new();
        }
    }

    private static void OnRefresh(int padIndex, bool flush) => Feed();

    private static void OnModEffects(int slot) => Feed();

    /// <summary>
    /// One pass: every device row mapped to a created slot is placed on its slot, and each whose
    /// settings turn peripheral lighting on gets its colour; a row lit before that no longer is
    /// wants nothing.
    /// </summary>
    internal static void Feed()
    {
        lock (s_sync)
        {
            var slotOf = new Dictionary<Guid, int>();
            var settings = SettingsManager.UserSettings;
            lock (settings.SyncRoot)
                foreach (var setting in settings.Items)
                    if (setting != null && setting.MapTo >= 0 && setting.MapTo < SettingsManager.MaxSlots
                        && SettingsManager.SlotCreated[setting.MapTo] && !slotOf.ContainsKey(setting.InstanceGuid))
                        slotOf[setting.InstanceGuid] = setting.MapTo;

            if (!SameSlots(slotOf, s_slotOf))
            {
                s_slotOf = slotOf;
                PeripheralOutputs.SetSlots(slotOf);
            }

            var configs = SettingsManager.Settings?.DeviceSlotConfigs ?? Array.Empty<DeviceSlotConfigData>();
            var lit = new HashSet<Guid>();
            foreach (var (device, slot) in slotOf)
            {
                var cfg = Array.Find(configs, c => c != null && c.SlotIndex == slot && c.DeviceGuid == device);
                if (cfg == null || !cfg.PeripheralLightingEnabled) continue;
                var screen = cfg.LightbarMode == LightbarMode.ScreenColor ? ScreenOf(cfg) : null;
                PeripheralOutputs.SetLight(device,
                    new PeripheralOutputs.RowLight(ColorOf(cfg, slot, screen), Strips: StripsOf(device, cfg.LedStripCounts),
                        Keys: screen != null && cfg.ScreenColorSpread ? KeyFrame.Empty.WithPicture(ScreenColorSource.PictureFor(screen)) : null!,
                        KeepsChanging: screen != null));
                lit.Add(device);
            }
            foreach (var device in s_lit)
                if (!lit.Contains(device))
                    PeripheralOutputs.SetLight(device, null);
            s_lit = lit;
        }
    }

    /// <summary>
    /// The colour (0xRRGGBB) a row's settings resolve to: the game mod's lightbar on the slot
    /// first, then the game's last light when the lightbar follows the player number with
    /// input-reactive lighting off, then the screen's colour when the lightbar reads the screen, then
    /// the configured colour (black when the lightbar is off).
    /// </summary>
    private static int ColorOf(DeviceSlotConfigData cfg, int slot, DeviceSlotConfig? screen)
    {
        if (GameModEffects.ForSlotCached(slot)?.Lightbar is { Length: >= 3 } mod)
            return Pack(mod[0], mod[1], mod[2]);
        if (cfg.LightbarMode == LightbarMode.PlayerNumber && cfg.InputReactiveMode == InputReactiveMode.Off
            && GameLightbarCapture.LightOf(slot) is { } game)
            return Pack(game.R, game.G, game.B);
        if (screen != null && ScreenColorSource.ColorFor(screen) is var (r, g, b))
            return Pack(r, g, b);
        return cfg.LightbarMode == LightbarMode.Off ? 0 : Pack(cfg.LightbarRed, cfg.LightbarGreen, cfg.LightbarBlue);
    }

    /// <summary>The screen-reading settings of a row's saved config, in the form the screen source reads.</summary>
    private static DeviceSlotConfig ScreenOf(DeviceSlotConfigData cfg) => new()
    {
        ScreenColorDisplay = cfg.ScreenColorDisplay, ScreenColorArea = cfg.ScreenColorArea,
        ScreenColorLeft = cfg.ScreenColorLeft, ScreenColorTop = cfg.ScreenColorTop,
        ScreenColorWidth = cfg.ScreenColorWidth, ScreenColorHeight = cfg.ScreenColorHeight,
        ScreenColorMethod = cfg.ScreenColorMethod, ScreenColorSaturation = cfg.ScreenColorSaturation,
        ScreenColorBrightness = cfg.ScreenColorBrightness, ScreenColorSmoothing = cfg.ScreenColorSmoothing,
    };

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
        }
    }
}
