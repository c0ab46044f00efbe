using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using static PadForge.Common.Input.OnScreenKeyboard.OskWindowsOutput;

namespace PadForge.Common.Input.OnScreenKeyboard;

/// <summary>
/// The OSK's own output path: keyboard events handed to the input manager's
/// SendInput queue. Keys are translated to virtual keys through the current
/// Windows layout; text goes as Unicode characters.
/// </summary>
public sealed class OskWindowsOutput : IOskOutput
{
    const uint KEYEVENTF_EXTENDEDKEY = 0x1, KEYEVENTF_KEYUP = 0x2, KEYEVENTF_UNICODE = 0x4;
    const uint MAPVK_VSC_TO_VK_EX = 3;
    const ushort VK_LSHIFT = 0xA0, VK_LCONTROL = 0xA2, VK_LMENU = 0xA4, VK_RMENU = 0xA5, VK_LWIN = 0x5B, VK_RETURN = 0x0D, VK_TAB = 0x09;

    [DllImport("user32.dll")]
    static extern uint MapVirtualKeyExW(uint uCode, uint uMapType, nint dwhkl);

    readonly Func<nint> _layout;
    readonly Func<bool> _allowed;

    /// <param name="layout">Current Windows layout handle - captured per call, because the user changes it at runtime.</param>
    /// <param name="allowed">False while nothing may be sent.</param>
    public OskWindowsOutput(Func<nint> layout, Func<bool> allowed)
    {
        _layout = layout;
        _allowed = allowed;
    }

    /// <summary>One SendInput element: virtual key, scancode and flags.</summary>
    static (ushort Vk, ushort Scan, uint Flags) Key(ushort vk, ushort scan, bool extended, bool up) =>
        (vk, scan, (extended ? KEYEVENTF_EXTENDEDKEY : 0) | (up ? KEYEVENTF_KEYUP : 0));

    /// <summary>
    /// The press and its release, modifiers pressed before the key and released
    /// after it in reverse order. AltGr is sent as left Control plus the extended
    /// right Alt.
    /// </summary>
    internal static List<(ushort Vk, ushort Scan, bool Extended, bool Up)> TapEvents(ushort vk, ushort scan, OskMods mods)
    {
        // Modifiers are pressed in this order and released in reverse, so Shift goes up first and
        // Control last.
        var leads = new List<(ushort Vk, ushort Scan, bool Extended)>();
        // Ctrl and AltGr share one left Control, so asking for both presses it only once.
        if ((mods & (OskMods.Ctrl | OskMods.AltGr)) != 0) leads.Add((VK_LCONTROL, 0x1D, false));
        if ((mods & OskMods.Alt) != 0) leads.Add((VK_LMENU, 0x38, false));
        // Right Alt has the same scancode as left Alt and is told apart only by the extended flag.
        if ((mods & OskMods.AltGr) != 0) leads.Add((VK_RMENU, 0x38, true));
        if ((mods & OskMods.Win) != 0) leads.Add((VK_LWIN, 0x5B, true));
        if ((mods & OskMods.Shift) != 0) leads.Add((VK_LSHIFT, 0x2A, false));

        // Extended keys carry the E0 prefix in the high byte, e.g. 0xE01C is sent as scancode 0x1C
        // with the extended flag.
        var extended = (scan & 0xE000) != 0;
        var basic = (ushort)(scan & 0xFF);

        var seq = new List<(ushort Vk, ushort Scan, bool Extended, bool Up)>();
        foreach (var (v, s, ext) in leads) seq.Add((v, s, ext, false));
        seq.Add((vk, basic, extended, false));
        seq.Add((vk, basic, extended, true));
        for (var i = leads.Count - 1; i >= 0; i--) seq.Add((leads[i].Vk, leads[i].Scan, leads[i].Extended, true));
        return seq;
    }

    /// <summary>The layout's virtual key for a scancode, extended prefix kept.</summary>
    internal static ushort VirtualKeyOf(ushort scan, nint hkl) =>
        (ushort)MapVirtualKeyExW((scan & 0xE000) != 0 ? 0xE000u | (uint)(scan & 0xFF) : scan, MAPVK_VSC_TO_VK_EX, hkl);

    public void TapKey(ushort scan, OskMods mods)
    {
        if (!_allowed()) return;

        // The layout is read on every tap, so a layout switch applies to the next key.
        var vk = VirtualKeyOf(scan, _layout());
        // With no virtual key in this layout nothing is sent, modifiers included.
        if (vk == 0) return;

        var tap = TapEvents(vk, scan, mods);
        var inputs = new (ushort Vk, ushort Scan, uint Flags)[tap.Count];
        for (var i = 0; i < tap.Count; i++) inputs[i] = Key(tap[i].Vk, tap[i].Scan, tap[i].Extended, tap[i].Up);
        // The whole sequence goes in one call, keeping modifiers and key together and in order.
        InputManager.QueueKeyboardOutputs(inputs);
    }

    public void TypeText(string text)
    {
        if (string.IsNullOrEmpty(text) || !_allowed()) return;

        // Two events per character: press and release.
        var inputs = new List<(ushort Vk, ushort Scan, uint Flags)>(text.Length * 2);
        for (var c = 0; c < text.Length; c++)
        {
            var ch = text[c];
            if (ch is '\n' or '\t')
            {
                // Return and tab go as their own keys rather than as Unicode characters.
                var vk = ch == '\n' ? VK_RETURN : VK_TAB;
                var scan = (ushort)(ch == '\n' ? 0x1C : 0x0F);
                inputs.Add(Key(vk, scan, false, false));
                inputs.Add(Key(vk, scan, false, true));
            }
            else
            {
                // Unicode events carry the UTF-16 unit in the scancode field with virtual key 0; a
                // character outside the BMP goes as its two surrogate halves, each pressed and
                // released.
                inputs.Add((0, (ushort)ch, KEYEVENTF_UNICODE));
                inputs.Add((0, (ushort)ch, KEYEVENTF_UNICODE | KEYEVENTF_KEYUP));
            }
        }
        // The span covers the list's storage and stays valid only while the list is unchanged.
        InputManager.QueueKeyboardOutputs(CollectionsMarshal.AsSpan(inputs));
    }
}
