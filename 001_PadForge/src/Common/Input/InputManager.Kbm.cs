using System;
using System.Collections.Generic;
using System.Linq;
using HIDMaestro;
using PadForge.Engine;
using PadForge.Engine.Data;
using PadForge.ViewModels;

namespace PadForge.Common.Input;

// Keyboard-and-mouse slots: the slot's "Kbm…" rows drive its virtual keyboard and mouse.
public sealed partial class InputManager
{
    /// <summary>The mouse buttons' row targets, by button bit (left, right, middle, X1, X2).</summary>
    private static readonly string[] s_kbmMouseButtons = { "KbmMouseLeft", "KbmMouseRight", "KbmMouseMiddle", "KbmMouseX1", "KbmMouseX2" };

    /// <summary>Pixels a fully pushed "KbmMouseX"/"KbmMouseY" row moves the pointer per second.</summary>
    public const double KbmMousePixelsPerSecond = 1000;

    /// <summary>Wheel detents a fully pushed "KbmWheelX"/"KbmWheelY" row turns per second.</summary>
    public const double KbmWheelDetentsPerSecond = 10;

    /// <summary>What a keyboard-and-mouse slot holds between polls.</summary>
    private sealed class KbmRuntime : IDisposable
    {
        public string KeyboardProfileId = "", MouseProfileId = "";
        public KbmHidKeyboard? Keyboard;
        public KbmHidMouse? Mouse;
        public long LastAt = long.MinValue;
        /// <summary>Motion and wheel not sent yet (parts of a pixel or a detent).</summary>
        public double Dx, Dy, Wheel, Pan;

        public void Dispose()
        {
            Keyboard?.Dispose();
            Mouse?.Dispose();
            Keyboard = null;
            Mouse = null;
        }
    }

    private readonly KbmRuntime?[] _kbm = new KbmRuntime?[SettingsManager.MaxSlots];

    /// <summary>The host's last keyboard LED report to the slot's virtual keyboard, or null until it sends one.</summary>
    public HMKeyboardLeds? GetKeyboardLeds(int slot) => _kbm[slot]?.Keyboard?.Leds;

    /// <summary>
    /// The keyboard and mouse profiles of a keyboard-and-mouse slot: the slot's own
    /// <see cref="KbmSlotConfigData"/> picks, else the slot's profile (or the catalog's keyboard)
    /// for the keyboard and the catalog's first mouse for the mouse.
    /// </summary>
    internal static (string Keyboard, string Mouse) KbmProfilesOf(int slot)
    {
        var config = SettingsManager.Settings?.KbmSlotConfigs?.FirstOrDefault(c => c != null && c.SlotIndex == slot);
        string keyboard = config?.KeyboardDevice is { Length: > 0 } k ? k
            : SettingsManager.SlotProfileIds[slot] is { Length: > 0 } id ? id
            : GetDefaultProfileId(VirtualControllerType.KeyboardMouse);
        string mouse = config?.MouseDevice is { Length: > 0 } m ? m
            : HMaestroProfileCatalog.MouseProfiles.FirstOrDefault()?.Id ?? "";
        return (keyboard, mouse);
    }

    /// <summary>Makes the slot's virtual keyboard and mouse, again when their profiles changed.</summary>
    private KbmRuntime? EnsureKbm(int slot)
    {
        var (keyboardId, mouseId) = KbmProfilesOf(slot);
        var rt = _kbm[slot];
        if (rt != null && string.Equals(rt.KeyboardProfileId, keyboardId, StringComparison.OrdinalIgnoreCase)
            && string.Equals(rt.MouseProfileId, mouseId, StringComparison.OrdinalIgnoreCase))
            return rt;
        DestroyKbm(slot);
        rt = new KbmRuntime { KeyboardProfileId = keyboardId, MouseProfileId = mouseId };
        try
        {
            var keyboardProfile = KbmDeviceCatalog.ProfileOf(keyboardId);
            var mouseProfile = KbmDeviceCatalog.ProfileOf(mouseId);
            bool shared = keyboardProfile != null && mouseProfile != null
                && string.Equals(keyboardProfile.Id, mouseProfile.Id, StringComparison.OrdinalIgnoreCase);
            IKbmHidSink? keyboardSink = keyboardProfile != null ? new HMControllerSink(HMController.Create(keyboardProfile)) : null;
            IKbmHidSink? mouseSink = null;
            if (shared && keyboardSink != null)
            {
                // One device serves both halves; each half disposes its share.
                var both = new SharedKbmHidSink(keyboardSink, 2);
                keyboardSink = both;
                mouseSink = both;
            }
            else if (mouseProfile != null)
            {
                mouseSink = new HMControllerSink(HMController.Create(mouseProfile));
            }
            if (keyboardSink != null)
                rt.Keyboard = new KbmHidKeyboard(keyboardSink, KbmDeviceCaps.For(keyboardProfile), keyboardProfile!.Id, slot);
            if (mouseSink != null)
                rt.Mouse = new KbmHidMouse(mouseSink, KbmDeviceCaps.For(mouseProfile), mouseProfile!.Id, slot);
        }
        catch (Exception ex) when (ex is PlatformNotSupportedException or HMPayloadMissingException or InvalidOperationException)
        {
            if (!_slots[slot].ConnectFailureLogged)
                SdlDiagLog.WriteLine($"Virtual keyboard/mouse {slot + 1}: {ex.Message}");
            _slots[slot].ConnectFailureLogged = true;
            rt.Dispose();
            _kbm[slot] = rt;
            return rt;
        }
        _slots[slot].ConnectFailureLogged = false;
        _kbm[slot] = rt;
        return rt;
    }

    /// <summary>The keyboard/mouse output a macro of the slot moves the pointer and wheel of: the slot's
    /// own, else the first keyboard/mouse slot's; null when no such slot runs.</summary>
    private KbmRuntime? MacroMouse(int slot)
    {
        static bool Kbm(int s) => SettingsManager.SlotCreated[s] && SettingsManager.SlotEnabled[s]
            && SettingsManager.SlotControllerTypes[s] == VirtualControllerType.KeyboardMouse;
        int kbm = Kbm(slot) ? slot : Enumerable.Range(0, SettingsManager.MaxSlots).FirstOrDefault(Kbm, -1);
        return kbm < 0 ? null : EnsureKbm(kbm);
    }

    private void DestroyKbm(int slot)
    {
        var rt = _kbm[slot];
        if (rt == null) return;
        _kbm[slot] = null;
        rt.Dispose();
    }

    /// <summary>
    /// Sends a keyboard-and-mouse slot's rows on its layer in effect: each "KbmKey{vk}" row
    /// held presses that key lane, the "KbmMouse{Left,Right,Middle,X1,X2}" rows the buttons,
    /// "KbmMouseX"/"KbmMouseY" (with their "Neg" rows) move the pointer (right and down
    /// positive) and "KbmWheelY"/"KbmWheelX" turn the wheel (down and right positive), by the
    /// time since the last poll.
    /// </summary>
    private void SubmitKbm(int slot, long now)
    {
        var rt = EnsureKbm(slot);
        if (rt == null) return;
        var set = SettingsManager.SlotMappingSets[slot] ?? new MappingSet();
        var ctx = new ReadContext(this, SlotDevices(slot), _slots[slot], now);
        string layer = _slots[slot].ActiveLayer;

        var words = new ulong[4];
        var seen = new HashSet<int>();
        foreach (var row in set.Rows)
        {
            if (row?.Target == null || !row.Target.StartsWith("KbmKey", StringComparison.Ordinal)) continue;
            if (!int.TryParse(row.Target.AsSpan(6), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out int vk)
                || vk <= 0 || vk > 255 || !seen.Add(vk))
                continue;
            if (Digital(set, layer, row.Target, ctx))
                words[vk / 64] |= 1UL << (vk % 64);
        }
        rt.Keyboard?.Submit(words[0], words[1], words[2], words[3]);

        if (rt.Mouse == null) return;
        byte buttons = 0;
        for (int i = 0; i < s_kbmMouseButtons.Length; i++)
            if (Digital(set, layer, s_kbmMouseButtons[i], ctx))
                buttons |= (byte)(1 << i);
        rt.Mouse.SetButtons(buttons);

        double seconds = rt.LastAt == long.MinValue ? 0 : Math.Max(0, now - rt.LastAt) / 1000.0;
        rt.LastAt = now;
        rt.Dx += StickAxis(set, layer, "KbmMouseX", ctx) * KbmMousePixelsPerSecond * seconds;
        rt.Dy += StickAxis(set, layer, "KbmMouseY", ctx) * KbmMousePixelsPerSecond * seconds;
        rt.Pan += StickAxis(set, layer, "KbmWheelX", ctx) * KbmWheelDetentsPerSecond * seconds;
        rt.Wheel += StickAxis(set, layer, "KbmWheelY", ctx) * KbmWheelDetentsPerSecond * seconds;
        int dx = (int)Math.Truncate(rt.Dx), dy = (int)Math.Truncate(rt.Dy);
        int pan = (int)Math.Truncate(rt.Pan), wheel = (int)Math.Truncate(rt.Wheel);
        rt.Dx -= dx; rt.Dy -= dy; rt.Pan -= pan; rt.Wheel -= wheel;
        rt.Mouse.AddMotion(dx, dy);
        // HID's wheel turns up when positive: a row pushing down sends negative detents.
        rt.Mouse.AddWheel(-wheel);
        rt.Mouse.AddPan(pan);
    }
}
