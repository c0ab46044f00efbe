using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace PadForge.Common.Input.OnScreenKeyboard;

/// <summary>
/// The installed Windows layout: what every key produces with no modifier,
/// with Shift, behind AltGr and behind Shift+AltGr. The keys are read once,
/// when the layout object is created.
/// </summary>
public sealed class OskWindowsLayout : IOskLayout
{
    const uint MAPVK_VSC_TO_VK_EX = 3;
    /// <summary>
    /// Bit 2 tells ToUnicodeEx to leave the keyboard state alone, so reading a dead key here does
    /// not leave an accent pending for the user's next keystroke.
    /// </summary>
    const uint ToUnicodeNoStateChange = 1 << 2;
    const int VK_SHIFT = 0x10, VK_CONTROL = 0x11, VK_MENU = 0x12;
    const int VK_LSHIFT = 0xA0, VK_LCONTROL = 0xA2, VK_RMENU = 0xA5;

    [DllImport("user32.dll")]
    static extern uint MapVirtualKeyExW(uint uCode, uint uMapType, nint dwhkl);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    static extern int ToUnicodeEx(uint wVirtKey, uint wScanCode, byte[] lpKeyState,
        [Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pwszBuff, int cchBuff,
        uint wFlags, nint dwhkl);

    public nint Handle { get; }
    public string Name { get; }
    public string LanguageTag { get; }
    public bool HasAltGr { get; }
    readonly Dictionary<ushort, OskKeyText> _texts = new();

    volatile bool _capsOn;

    /// <summary>
    /// The layout's own Caps Lock position, set by the keyboard rather than
    /// read from the system.
    /// </summary>
    public bool CapsOn => _capsOn;
    public void SetCaps(bool on) => _capsOn = on;

    public OskWindowsLayout(nint hkl)
    {
        Handle = hkl;
        // The low word of an HKL is the language identifier, e.g. 0x04090409 gives 0x0409.
        var lcid = (int)(hkl.ToInt64() & 0xFFFF);
        CultureInfo culture = null;
        try { if (lcid != 0) culture = CultureInfo.GetCultureInfo(lcid); }
        catch (CultureNotFoundException) { } // custom layouts with no culture behind them
        LanguageTag = culture?.Name ?? "en-US";
        Name = culture?.DisplayName ?? LanguageTag;

        // The three extra scancodes are read along with the character rows; a scancode listed
        // twice is simply read again.
        foreach (var sc in OskLayoutFrame.CharRows.SelectMany(r => r).Concat(new ushort[] { 0x56, 0x7D, 0x73 }))
            _texts[sc] = Read(hkl, sc);

        // True when any key yields text at either AltGr level.
        HasAltGr = _texts.Values.Any(t => t.AltGr != null || t.ShiftAltGr != null);
    }

    public OskKeyText Text(ushort scan) =>
        _texts.TryGetValue(scan, out var t) ? t : default;

    static OskKeyText Read(nint hkl, ushort scan)
    {
        var vk = MapVirtualKeyExW(scan, MAPVK_VSC_TO_VK_EX, hkl);
        // Zero means this layout has no key at the scancode, and every level is then empty.
        if (vk == 0) return default;

        var (bare, bareDead) = Level(hkl, vk, scan, shift: false, altGr: false);
        var (shift, shiftDead) = Level(hkl, vk, scan, shift: true, altGr: false);
        var (altGr, altGrDead) = Level(hkl, vk, scan, shift: false, altGr: true);
        var (shiftAltGr, shiftAltGrDead) = Level(hkl, vk, scan, shift: true, altGr: true);

        return new OskKeyText(bare, shift, altGr, shiftAltGr, bareDead, shiftDead, altGrDead, shiftAltGrDead);
    }

    /// <summary>
    /// One modifier level of one key, asked with a fresh key state and with
    /// ToUnicodeEx told not to change the keyboard state.
    /// </summary>
    static (string Char, bool Dead) Level(nint hkl, uint vk, ushort scan, bool shift, bool altGr)
    {
        var state = new byte[256];
        // 0x80 is the pressed bit; both the generic and the left-hand key are set.
        if (shift) { state[VK_SHIFT] = 0x80; state[VK_LSHIFT] = 0x80; }
        if (altGr)
        {
            // AltGr is asked as Control plus Alt with the right Alt down, the state Windows
            // reports for AltGr.
            state[VK_CONTROL] = 0x80; state[VK_LCONTROL] = 0x80;
            state[VK_MENU] = 0x80;    state[VK_RMENU] = 0x80;
        }

        var buf = new StringBuilder(8);
        var n = ToUnicodeEx(vk, scan, state, buf, buf.Capacity, ToUnicodeNoStateChange, hkl);
        // Zero means the key produces nothing at this level.
        if (n == 0) return (null, false);

        var dead = n < 0;
        // A negative count marks a dead key, whose accent is the buffer's first character;
        // otherwise the count is clamped to what the buffer holds.
        var str = dead ? (buf.Length > 0 ? buf.ToString(0, 1) : null) : buf.ToString(0, Math.Min(n, buf.Length));
        // Control characters, including 0x7F, count as no text.
        if (string.IsNullOrEmpty(str) || str.Any(c => c < 0x20 || c == 0x7F)) return (null, false);
        return (str, dead);
    }
}
