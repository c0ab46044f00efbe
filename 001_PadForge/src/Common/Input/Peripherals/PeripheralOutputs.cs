using System;
using System.Collections.Generic;
using System.Threading;

namespace PadForge.Common.Input.Peripherals;

/// <summary>
/// The hub between the program's slots and the peripheral backends. The slots put in which device
/// rows link to which output paths, the colour and key frame each row wants, haptic amplitudes and
/// Chroma macros; the backends read them on their own threads and report back how far they got.
/// Every table is replaced whole, so a reader always sees one consistent version.
/// </summary>
internal static class PeripheralOutputs
{
    /// <summary>Who a resolved colour is for: the linked row that claims the path, and what it asks for.</summary>
    internal readonly record struct Claimant(Guid Device, KeyFrame Keys, IReadOnlyList<int> Strips, bool KeepsChanging);

    /// <summary>What one device row wants shown on the paths it lights.</summary>
    internal sealed record RowLight(int Rgb, KeyFrame Keys = null, IReadOnlyList<int> Strips = null, bool KeepsChanging = false);

    private sealed record ChromaMacro(int Rgb, long Until);

    private static readonly object s_sync = new();
    private static LinkTable s_links = LinkTable.Empty;
    private static HidppSnapshot s_hidpp = HidppSnapshot.Empty;
    private static PeripheralPresence s_presence = PeripheralPresence.None;
    private static Dictionary<Guid, RowLight> s_lights = new();
    private static Dictionary<OutputPath, KeyFrame> s_probes = new();
    private static Dictionary<Guid, float> s_amplitudes = new();
    private static ChromaMacro[] s_macros = new ChromaMacro[SlotCount];
    private static Dictionary<Guid, int> s_slotOf = new();
    private static Dictionary<OutputFamily, BackendState> s_states = new();
    private static Dictionary<OutputFamily, ProgramRefusal> s_refusals = new();
    private static Func<int, int> s_slotNumber = slot => slot + 1;
    private static int s_openRgbPortTried;

    /// <summary>The number of slots a Chroma macro can play on.</summary>
    internal const int SlotCount = 16;

    /// <summary>A row's colour, key frame or a probe changed.</summary>
    public static event Action LightingChanged;

    /// <summary>The link table changed.</summary>
    public static event Action LinksChanged;

    /// <summary>A haptic amplitude changed.</summary>
    public static event Action HapticsChanged;

    /// <summary>A Chroma macro started or was cleared.</summary>
    public static event Action ChromaMacroChanged;

    /// <summary>A backend's state or a program's refusal changed.</summary>
    public static event Action BackendStateChanged;

    public static LinkTable Links => Volatile.Read(ref s_links);

    public static PeripheralPresence Presence => Volatile.Read(ref s_presence);

    /// <summary>The HID++ devices the last pass read.</summary>
    public static HidppSnapshot Hidpp => Volatile.Read(ref s_hidpp);

    /// <summary>The OpenRGB server port the backend last tried, for the UI.</summary>
    public static int OpenRgbPortTried
    {
        get => Volatile.Read(ref s_openRgbPortTried);
        set => Volatile.Write(ref s_openRgbPortTried, value);
    }

    // ---- Fed by the slots ---------------------------------------------------------------

    /// <summary>Replaces the link table; nothing is raised when it is the same as before.</summary>
    public static void SetLinks(LinkTable links)
    {
        links ??= LinkTable.Empty;
        lock (s_sync)
        {
            if (links.SameAs(s_links)) return;
            Volatile.Write(ref s_links, links);
        }
        LinksChanged?.Invoke();
    }

    public static void SetPresence(PeripheralPresence presence)
    {
        Volatile.Write(ref s_presence, presence ?? PeripheralPresence.None);
        LinksChanged?.Invoke();
    }

    /// <summary>Replaces the HID++ facts; nothing is raised when they read the same.</summary>
    public static void SetHidpp(HidppSnapshot hidpp)
    {
        hidpp ??= HidppSnapshot.Empty;
        lock (s_sync)
        {
            if (hidpp.SameAs(s_hidpp)) return;
            Volatile.Write(ref s_hidpp, hidpp);
        }
        LinksChanged?.Invoke();
    }

    /// <summary>What a device row wants shown; null when it wants nothing (its paths go back).</summary>
    public static void SetLight(Guid device, RowLight light)
    {
        lock (s_sync)
        {
            s_lights.TryGetValue(device, out var old);
            if (Equals(old, light)) return;
            var next = new Dictionary<Guid, RowLight>(s_lights);
            if (light == null) next.Remove(device); else next[device] = light;
            Volatile.Write(ref s_lights, next);
        }
        LightingChanged?.Invoke();
    }

    /// <summary>A probe frame shown on one path instead of whatever its rows want; null ends it.</summary>
    public static void SetProbe(OutputPath path, KeyFrame probe)
    {
        lock (s_sync)
        {
            s_probes.TryGetValue(path, out var old);
            if (Equals(old, probe)) return;
            var next = new Dictionary<OutputPath, KeyFrame>(s_probes);
            if (probe == null) next.Remove(path); else next[path] = probe;
            Volatile.Write(ref s_probes, next);
        }
        LightingChanged?.Invoke();
    }

    /// <summary>The haptic amplitude (0 to 1) a device row asks of its haptic paths.</summary>
    public static void SetAmplitude(Guid device, float amplitude)
    {
        amplitude = float.IsFinite(amplitude) ? Math.Clamp(amplitude, 0f, 1f) : 0f;
        lock (s_sync)
        {
            s_amplitudes.TryGetValue(device, out var old);
            if (old == amplitude) return;
            var next = new Dictionary<Guid, float>(s_amplitudes);
            if (amplitude == 0f) next.Remove(device); else next[device] = amplitude;
            Volatile.Write(ref s_amplitudes, next);
        }
        HapticsChanged?.Invoke();
    }

    /// <summary>Which slot each device row sits on, and how the UI numbers the slots.</summary>
    public static void SetSlots(IReadOnlyDictionary<Guid, int> slotOf, Func<int, int> slotNumber = null)
    {
        lock (s_sync)
        {
            Volatile.Write(ref s_slotOf, new Dictionary<Guid, int>(slotOf ?? new Dictionary<Guid, int>()));
            if (slotNumber != null) Volatile.Write(ref s_slotNumber, slotNumber);
        }
        ChromaMacroChanged?.Invoke();
    }

    /// <summary>Plays a macro colour on a slot's Razer devices until <paramref name="until"/> (ms ticks).</summary>
    public static void SetChromaMacro(int slot, int rgb, long until)
    {
        if ((uint)slot >= SlotCount) return;
        lock (s_sync)
        {
            var next = (ChromaMacro[])s_macros.Clone();
            next[slot] = new ChromaMacro(rgb & 0xFFFFFF, until);
            Volatile.Write(ref s_macros, next);
        }
        ChromaMacroChanged?.Invoke();
    }

    public static void ClearChromaMacro(int slot)
    {
        if ((uint)slot >= SlotCount) return;
        lock (s_sync)
        {
            if (s_macros[slot] == null) return;
            var next = (ChromaMacro[])s_macros.Clone();
            next[slot] = null;
            Volatile.Write(ref s_macros, next);
        }
        ChromaMacroChanged?.Invoke();
    }

    // ---- Reported by the backends -------------------------------------------------------

    public static void SetBackendState(OutputFamily family, BackendState state)
    {
        lock (s_sync)
        {
            if (s_states.TryGetValue(family, out var old) ? old == state : state == BackendState.Idle) return;
            var next = new Dictionary<OutputFamily, BackendState>(s_states) { [family] = state };
            Volatile.Write(ref s_states, next);
        }
        BackendStateChanged?.Invoke();
    }

    /// <summary>What a vendor program refuses this program, per family; null when it refuses nothing.</summary>
    public static void SetProgramRefusal(OutputFamily family, ProgramRefusal refusal)
    {
        lock (s_sync)
        {
            s_refusals.TryGetValue(family, out var old);
            if (ProgramRefusal.Same(old, refusal)) return;
            var next = new Dictionary<OutputFamily, ProgramRefusal>(s_refusals);
            if (refusal == null) next.Remove(family); else next[family] = refusal;
            Volatile.Write(ref s_refusals, next);
        }
        BackendStateChanged?.Invoke();
    }

    public static BackendState StateOf(OutputFamily family)
        => Volatile.Read(ref s_states).TryGetValue(family, out var state) ? state : BackendState.Idle;

    public static ProgramRefusal RefusalOf(OutputFamily family)
        => Volatile.Read(ref s_refusals).TryGetValue(family, out var refusal) ? refusal : null;

    // ---- Read by the backends -----------------------------------------------------------

    /// <summary>Whether OpenRGB drives this path for the user.</summary>
    public static bool TakenByOpenRgb(OutputPath path) => Links.TakenByOpenRgb.Contains(path);

    /// <summary>Whether OpenRGB drives a unit with this key, in any family.</summary>
    public static bool TakenByOpenRgb(string key)
    {
        if (string.IsNullOrEmpty(key)) return false;
        foreach (var path in Links.TakenByOpenRgb)
            if (string.Equals(path.Key, key, StringComparison.OrdinalIgnoreCase)) return true;
        return false;
    }

    /// <summary>
    /// The colour a path shows now: a probe first, then the first row linked to the path, in
    /// link order, that wants a colour. False when nothing wants the path lit.
    /// </summary>
    public static bool TryResolveColor(OutputPath path, out int rgb, out Claimant claimant)
    {
        if (Volatile.Read(ref s_probes).TryGetValue(path, out var probe))
        {
            rgb = probe.Background ?? 0;
            claimant = new Claimant(Guid.Empty, probe, StripCounts.None, false);
            return true;
        }
        var lights = Volatile.Read(ref s_lights);
        if (Links.ByPath.TryGetValue(path, out var devices))
            foreach (var device in devices)
                if (lights.TryGetValue(device, out var light))
                {
                    rgb = light.Rgb & 0xFFFFFF;
                    claimant = new Claimant(device, light.Keys, light.Strips ?? StripCounts.None, light.KeepsChanging);
                    return true;
                }
        rgb = 0;
        claimant = default;
        return false;
    }

    /// <summary>Whether a device row wants a colour shown.</summary>
    public static bool IsLit(Guid device) => Volatile.Read(ref s_lights).ContainsKey(device);

    /// <summary>The haptic amplitude a device row asks for (0 to 1); 0 when it asks for none.</summary>
    public static float AmplitudeOf(Guid device) => Volatile.Read(ref s_amplitudes).TryGetValue(device, out var a) ? a : 0f;

    public static bool AnyChromaMacro(long now)
    {
        foreach (var macro in Volatile.Read(ref s_macros))
            if (macro != null && now < macro.Until) return true;
        return false;
    }

    public static bool TryGetChromaMacro(int slot, long now, out int rgb)
    {
        var macros = Volatile.Read(ref s_macros);
        if ((uint)slot < (uint)macros.Length && macros[slot] is { } macro && now < macro.Until)
        {
            rgb = macro.Rgb;
            return true;
        }
        rgb = 0;
        return false;
    }

    /// <summary>When the next playing macro ends; long.MaxValue when none plays.</summary>
    public static long NextChromaMacroLapse(long now)
    {
        var next = long.MaxValue;
        foreach (var macro in Volatile.Read(ref s_macros))
            if (macro != null && now < macro.Until && macro.Until < next) next = macro.Until;
        return next;
    }

    /// <summary>The devices the rows of a slot stand for.</summary>
    public static ISet<Guid> DevicesOnSlot(int slot)
    {
        var found = new HashSet<Guid>();
        foreach (var pair in Volatile.Read(ref s_slotOf))
            if (pair.Value == slot) found.Add(pair.Key);
        return found;
    }

    /// <summary>The number the UI shows for a slot.</summary>
    public static int DisplayedSlotNumber(int slot) => Volatile.Read(ref s_slotNumber)(slot);

    /// <summary>Forgets every table, for a test that starts clean.</summary>
    internal static void ResetForTest()
    {
        lock (s_sync)
        {
            s_links = LinkTable.Empty;
            s_presence = PeripheralPresence.None;
            s_hidpp = HidppSnapshot.Empty;
            s_lights = new();
            s_probes = new();
            s_amplitudes = new();
            s_macros = new ChromaMacro[SlotCount];
            s_slotOf = new();
            s_states = new();
            s_refusals = new();
            s_slotNumber = slot => slot + 1;
            s_openRgbPortTried = 0;
        }
    }
}
