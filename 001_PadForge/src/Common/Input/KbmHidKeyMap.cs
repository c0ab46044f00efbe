using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace PadForge.Common.Input;

/// <summary>
/// Translation between the Virtual-Key index space (<c>KeyboardKey</c> slot indices) and
/// the USB HID Usage space the KBM router speaks, plus keyboard-layout-aware legend
/// lookup for the UI.
///
/// <para><b>Fixed keys:</b> editing and navigation keys, modifiers, F1–F24, numpad,
/// lock keys and the media/browser keys map the same on every keyboard layout. They
/// resolve through a hardcoded VK→(page, usage) table (<c>s_fixed</c>).</para>
///
/// <para><b>Character keys:</b> <c>s_usPositional</c> is the US-QWERTY position of each
/// character VK (<c>VK = 'A'+i</c>, <c>VK = '0'+n</c>, OEM punctuation at its fixed VK).
/// <c>Resolve</c> asks the layout where each of those VKs lives
/// (<c>MapVirtualKeyExW(vk, MAPVK_VK_TO_VSC_EX)</c> → scan → usage). The positional
/// table is only the fallback for keys with no scancode.</para>
///
/// <para><c>MapVirtualKeyExW(vk, MAPVK_VK_TO_CHAR)</c> is used for labels only
/// (<see cref="CharacterLegend"/>).</para>
/// </summary>
static class KbmHidKeyMap
{
    private const uint MAPVK_VK_TO_CHAR = 2u;
    private const uint MAPVK_VSC_TO_VK_EX = 3u;
    private const uint MAPVK_VK_TO_VSC_EX = 4u;

    internal readonly struct HidKey
    {
        public readonly ushort Page;
        public readonly ushort Usage;
        public HidKey(ushort page, ushort usage) { Page = page; Usage = usage; }
        /// <summary>
        /// Page 0 marks an empty key, so default(HidKey) equals None.
        /// </summary>
        public bool IsNone => Page == 0;
        public bool IsKeyboard => Page == 7;
        public bool IsConsumer => Page == 12;
        /// <summary>
        /// Modifier usages span 224–231, which is left Control through right GUI.
        /// </summary>
        public bool IsModifier => IsKeyboard && Usage >= 224
                                                 && Usage <= 231;
        /// <summary>
        /// Formatted as hex page and usage; page 7, usage 4 prints "07:04".
        /// </summary>
        public override string ToString() => IsNone
            ? "none"
            : $"{Page:X2}:{Usage:X2}";
    }

    internal static readonly HidKey None = default;

    /// <summary>Keys whose usage does not depend on the keyboard layout.</summary>
    private static readonly HidKey[] s_fixed = BuildFixed();

    /// <summary>
    /// Character keys at their US-QWERTY positions, with uppercase <c>VK = 'A'+i</c>
    /// and digit <c>VK = '0'+n</c>.</summary>
    private static readonly HidKey[] s_usPositional = BuildUsPositional();

    /// <summary>
    /// Built on first use. Lazy's default mode runs the factory once, even under concurrent access.
    /// </summary>
    private static readonly System.Lazy<Dictionary<int, ushort[]>> s_usagesByScanKey = new(() =>
    {
        // Built from the layout-independent usage → scan key table.
        var raw = new Dictionary<int, List<ushort>>();
        // Usage 0 is never indexed. Several usages can share a scan key; 0x31 and 0x32 both give
        // 0x2B, so a list holds both.
        for (int i = 1; i <= 255; i++)
        {
            int code = ScanKeyOf(K(i));
            if (code >= 0)
            {
                if (!raw.TryGetValue(code, out var list))
                    raw[code] = list = new List<ushort>();
                list.Add((ushort)i);
            }
        }
        // Each list is copied to an array, so the lookup returns fixed-size results.
        var readOnly = new Dictionary<int, ushort[]>(raw.Count);
        foreach (var kv in raw)
            readOnly[kv.Key] = kv.Value.ToArray();
        return readOnly;
    });

    private static HidKey K(int usage) => new HidKey(7, (ushort)usage);

    private static HidKey C(int usage) => new HidKey(12, (ushort)usage);

    private static HidKey[] BuildFixed()
    {
        var t = new HidKey[256];
        t[8] = K(42);
        t[9] = K(43);
        t[13] = K(40);
        t[16] = K(225);
        t[17] = K(224);
        t[18] = K(226);
        t[19] = K(72);
        t[20] = K(57);
        t[21] = K(136);
        t[27] = K(41);
        t[28] = K(138);
        t[29] = K(139);
        t[32] = K(44);
        t[33] = K(75);
        t[34] = K(78);
        t[35] = K(77);
        t[36] = K(74);
        t[37] = K(80);
        t[38] = K(82);
        t[39] = K(79);
        t[40] = K(81);
        t[44] = K(70);
        t[45] = K(73);
        t[46] = K(76);
        t[91] = K(227);
        t[92] = K(231);
        t[93] = K(101);
        t[96] = K(98);
        // Numpad 1–9: VK 97 maps to usage 89, and VK 105 to usage 97.
        for (int i = 1; i <= 9; i++)
            t[96 + i] = K(88 + i);
        t[106] = K(85);
        t[107] = K(87);
        t[109] = K(86);
        t[110] = K(99);
        t[111] = K(84);
        // F1–F12: VK 112 maps to usage 58, and VK 123 to usage 69.
        for (int i = 0; i < 12; i++)
            t[112 + i] = K(58 + i);
        // F13–F24: VK 124 maps to usage 104, and VK 135 to usage 115.
        for (int i = 0; i < 12; i++)
            t[124 + i] = K(104 + i);
        t[136] = K(88);
        t[144] = K(83);
        t[145] = K(71);
        t[160] = K(225);
        t[161] = K(229);
        t[162] = K(224);
        t[163] = K(228);
        t[164] = K(226);
        t[165] = K(230);
        t[243] = K(53);
        t[166] = C(548);
        t[167] = C(549);
        t[168] = C(551);
        t[169] = C(550);
        t[170] = C(545);
        t[171] = C(554);
        t[172] = C(547);
        t[173] = C(226);
        t[174] = C(234);
        t[175] = C(233);
        t[176] = C(181);
        t[177] = C(182);
        t[178] = C(183);
        t[179] = C(205);
        t[180] = C(394);
        t[181] = C(387);
        t[182] = C(404);
        t[183] = C(402);
        return t;
    }

    private static HidKey[] BuildUsPositional()
    {
        var t = new HidKey[256];
        // VK 65 ('A') maps to usage 4, and VK 90 ('Z') to usage 29.
        for (int i = 0; i < 26; i++)
            t[65 + i] = K(4 + i);
        // VK 49 ('1') maps to usage 30, and VK 57 ('9') to usage 38. '0' follows '9' as usage 39.
        for (int n = 1; n <= 9; n++)
            t[48 + n] = K(29 + n);
        t[48] = K(39);
        t[186] = K(51);
        t[187] = K(46);
        t[188] = K(54);
        t[189] = K(45);
        t[190] = K(55);
        t[191] = K(56);
        t[192] = K(53);
        t[219] = K(47);
        t[220] = K(49);
        t[221] = K(48);
        t[222] = K(52);
        t[226] = K(100);
        return t;
    }

    /// <summary>
    /// True only for VKs that have a US-positional entry.
    /// </summary>
    internal static bool IsCharacterKey(int index)
        => index >= 0 && index < 256 && !s_usPositional[index].IsNone;

    // ── VK index → HID usage ─────────────────────────────────────────────────

    /// <summary>The layout-independent answer: the fixed key itself, or – for
    /// character keys – the US-QWERTY positional key.</summary>
    internal static HidKey Nominal(int index)
    {
        // Both tables have 256 entries, so out-of-range indices return None instead of throwing.
        if (index < 0 || index > 255) return None;
        // A fixed entry takes precedence. Otherwise the positional entry is returned, which is
        // None for unmapped VKs.
        return s_fixed[index] is { IsNone: false } f ? f : s_usPositional[index];
    }

    /// <summary>
    /// The foreground layout is queried again on every call, so results follow layout switches.
    /// </summary>
    internal static HidKey Resolve(int index) => Resolve(index, ForegroundLayout());

    /// <summary>Character keys: where is this VK <i>physically</i> on the given
    /// layout? <c>MapVirtualKeyExW(VK→scan)</c> then that scan's usage.
    /// Anything without a usable scancode keeps the positional table.</summary>
    internal static HidKey Resolve(int index, IntPtr layout)
    {
        if (index < 0 || index > 255) return None;
        if (s_fixed[index] is { IsNone: false } f) return f;
        var positional = s_usPositional[index];

        var scan = LayoutScanCode((uint)index, layout);
        // Zero means the layout gave no scancode or the call threw. In either case the positional
        // table answers.
        if (scan != 0)
        {
            var key = UsageOfScanCode(scan);
            // Extended or unlisted scancodes come back as None and also fall back to the
            // positional key.
            if (!key.IsNone) return key;
        }
        return positional;
    }

    /// <summary>Scancode (0xE0 prefix in the high byte) → HID usage for the
    /// non-extended character keys. Extended and unclaimed codes return
    /// <see cref="None"/>.</summary>
    internal static HidKey UsageOfScanCode(uint scan)
    {
        // Only an E0 high byte counts as extended. Any other high byte is dropped and the low byte
        // is matched.
        bool ext = (scan & 0xFF00u) == 0xE000u;
        uint code = scan & 0xFFu;
        if (ext)
            return None;
        // Letters are usage 4 plus their offset from 'A'; scancode 0x10 gives K(4 + 16) = usage
        // 20.
        return code switch
        {
            0x02 => K(29 + 1), 0x03 => K(29 + 2), 0x04 => K(29 + 3), 0x05 => K(29 + 4), 0x06 => K(29 + 5),
            0x07 => K(29 + 6), 0x08 => K(29 + 7), 0x09 => K(29 + 8), 0x0A => K(29 + 9), 0x0B => K(39),
            0x0C => K(45), 0x0D => K(46),
            0x10 => K(4 + 'Q' - 'A'), 0x11 => K(4 + 'W' - 'A'), 0x12 => K(4 + 'E' - 'A'), 0x13 => K(4 + 'R' - 'A'),
            0x14 => K(4 + 'T' - 'A'), 0x15 => K(4 + 'Y' - 'A'), 0x16 => K(4 + 'U' - 'A'), 0x17 => K(4 + 'I' - 'A'),
            0x18 => K(4 + 'O' - 'A'), 0x19 => K(4 + 'P' - 'A'), 0x1A => K(47), 0x1B => K(48),
            0x1E => K(4 + 'A' - 'A'), 0x1F => K(4 + 'S' - 'A'), 0x20 => K(4 + 'D' - 'A'), 0x21 => K(4 + 'F' - 'A'),
            0x22 => K(4 + 'G' - 'A'), 0x23 => K(4 + 'H' - 'A'), 0x24 => K(4 + 'J' - 'A'), 0x25 => K(4 + 'K' - 'A'),
            0x26 => K(4 + 'L' - 'A'), 0x27 => K(51), 0x28 => K(52), 0x29 => K(53), 0x2B => K(49),
            0x2C => K(4 + 'Z' - 'A'), 0x2D => K(4 + 'X' - 'A'), 0x2E => K(4 + 'C' - 'A'), 0x2F => K(4 + 'V' - 'A'),
            0x30 => K(4 + 'B' - 'A'), 0x31 => K(4 + 'N' - 'A'), 0x32 => K(4 + 'M' - 'A'), 0x33 => K(54),
            0x34 => K(55), 0x35 => K(56),
            0x56 => K(100), 0x73 => K(135), 0x7D => K(137), 0x7E => K(133),
            _ => None,
        };
    }

    /// <summary>All usages whose <see cref="ScanKeyOf">scan key</see>
    /// equals the given value (lazily built once).</summary>
    internal static IReadOnlyList<ushort> UsagesOfScanKey(int scanKey) =>
        s_usagesByScanKey.Value.TryGetValue(scanKey, out var usages)
            ? usages
            : System.Array.Empty<ushort>();

    // ── HID usage → scancode ─────────────────────────────────────────────────

    private static readonly int[] LetterScan =
        // 'A'..'Z' scancodes (QWERTY positions)
        { 0x1E, 0x30, 0x2E, 0x20, 0x12, 0x21, 0x22, 0x23, 0x17, 0x24, 0x25, 0x26,
          0x32, 0x31, 0x18, 0x19, 0x10, 0x13, 0x1F, 0x14, 0x16, 0x2F, 0x11, 0x2D, 0x15, 0x2C };
    /// <summary>
    /// Indexed by usage minus 0x59, in HID keypad order: 1–9, then 0, then '.'.
    /// </summary>
    private static readonly int[] KeypadScan =
        // keypad 1 2 3 4 5 6 7 8 9 0 '.'
        { 0x4F, 0x50, 0x51, 0x4B, 0x4C, 0x4D, 0x47, 0x48, 0x49, 0x52, 0x53 };

    private static readonly int[] s_fixedTarget = BuildFixedTargets();
    private static readonly int[] s_usTarget = BuildUsTargets();

    /// <summary>
    /// Inverse of <see cref="s_fixed"/>: the VK index for each keyboard usage.
    /// Lower VK indices win on collision; the generic Shift/Control/Alt VKs are
    /// skipped in favour of their left/right variants. A few usages get explicit
    /// extra targets.
    /// </summary>
    private static int[] BuildFixedTargets()
    {
        var t = new int[256];
        System.Array.Fill(t, -1);
        // Descending order means a lower VK is written last and wins when two VKs share a usage.
        for (int vk = 255; vk >= 0; vk--)
        {
            // Skipping VKs 16–18 leaves usages 225, 224 and 226 pointing at VKs 160, 162 and 164.
            if (vk is >= 16 and <= 18) continue;
            // The table has 256 slots, so larger usages are skipped. IsKeyboard keeps consumer
            // usages out.
            if (s_fixed[vk] is { IsKeyboard: true } f && f.Usage <= 0xFF)
                t[f.Usage] = vk;
        }
        // These extra targets cover usages that no s_fixed entry produces. They are assigned after
        // the loop, so they win.
        t[103] = 146;
        t[127] = 173;
        t[128] = 175;
        t[129] = 174;
        t[133] = 194;
        t[144] = 21;
        t[145] = 25;
        t[146] = 241;
        t[147] = 242;
        t[148] = 243;
        return t;
    }

    /// <summary>
    /// Inverse of <see cref="s_usPositional"/>: the VK index for each character usage.
    /// </summary>
    private static int[] BuildUsTargets()
    {
        var t = new int[256];
        System.Array.Fill(t, -1);
        for (int vk = 0; vk < 256; vk++)
        {
            // Each usage appears once in s_usPositional, so the loop order never decides a
            // collision.
            if (s_usPositional[vk] is { IsKeyboard: true } p && p.Usage <= 0xFF)
                t[p.Usage] = vk;
        }
        return t;
    }

    /// <summary>Keyboard usages whose position depends on the layout: letters,
    /// digits, punctuation and the international keys.</summary>
    internal static bool IsCharacterUsage(ushort usage)
        => usage is >= 4 and <= 39 or >= 45 and <= 56
            or 100 or 135 or 137;

    /// <summary>
    /// HID usage → slot index, layout-correct: for character usages the VK at the
    /// usage's scancode on the given layout, accepted only when it round-trips to
    /// the same scan key. Otherwise the fixed target, then the positional one.
    /// </summary>
    internal static int TargetOf(HidKey key, IntPtr layout)
    {
        if (key.IsConsumer)
        {
            // Linear scan over s_fixed; the lowest matching VK wins, and -1 means no slot carries
            // that consumer usage.
            for (int vk = 0; vk < 256; vk++)
                if (s_fixed[vk] is { IsConsumer: true } f && f.Usage == key.Usage)
                    return vk;
            return -1;
        }
        // Only keyboard-page usages up to 0xFF can index the target tables.
        if (!key.IsKeyboard || key.Usage > 0xFF) return -1;

        bool character = IsCharacterUsage(key.Usage);

        if (character)
        {
            int codeChar = ScanKeyOf(key);
            if (codeChar >= 0)
            {
                // Rebuilds a scancode from the scan key by turning bit 8 into an E0 high byte, so
                // 0x11D becomes 0xE01D.
                uint scCh = (uint)((codeChar & 0xFF) | ((codeChar & 0x100) != 0 ? 0xE000 : 0));
                uint candCh;
                // A throwing call counts as no candidate.
                try { candCh = MapVirtualKeyExW(scCh, MAPVK_VSC_TO_VK_EX, layout); }
                catch { candCh = 0; }
                // VK 244 is folded onto 243, the VK that s_fixed maps (to usage 53), so the
                // round-trip check below can resolve the candidate.
                if (candCh == 244) candCh = 243;
                // The candidate is accepted only when it resolves back to the same scan key.
                // Otherwise the code falls through to the fixed target, then the US-positional
                // one.
                if (candCh is > 0 and <= 0xFF
                    && Resolve((int)candCh, layout) is { IsKeyboard: true } r
                    && ScanKeyOf(r) == codeChar)
                    return (int)candCh;
            }
        }

        // -1 from both the fixed and the US-positional table means the usage has no slot.
        int usageTarget = s_fixedTarget[key.Usage];
        if (usageTarget < 0)
            return s_usTarget[key.Usage];
        return usageTarget;
    }

    // ── Per-layout character legend (UI labels only) ─────────────────────────

    /// <summary>The character the given layout produces for a slot's VK, for
    /// the UI's legend letters. Returns <c>null</c> for unmapped VKs and
    /// non-printing results.</summary>
    internal static string CharacterLegend(int vk, IntPtr layout)
    {
        if (vk < 0 || vk > 0xFF) return null;
        uint c;
        // The top bit marks a dead key. Masking it off keeps the base character as the legend.
        try { c = MapVirtualKeyExW((uint)vk, MAPVK_VK_TO_CHAR, layout) & 0x7FFFFFFFu; }
        catch { return null; }
        // Rejects 0 (unmapped), controls, space, DEL, and anything that does not fit in one UTF-16
        // unit.
        if (c <= 32 || c == 127 || c > 0xFFFF) return null;
        return ((char)c).ToString();
    }

    /// <summary>Scancode for this usage on a US-QWERTY layout (bit 8 = E0
    /// extended), or -1 when the usage has none.</summary>
    internal static int ScanKeyOf(HidKey key) =>
        key is { IsKeyboard: true, Usage: var u }
            ? u switch
            {
                >= 0x04 and <= 0x1D => LetterScan[u - 0x04],
                >= 0x1E and <= 0x26 => 0x02 + (u - 0x1E),
                >= 0x3A and <= 0x43 => 0x3B + (u - 0x3A),   // F1-F10
                >= 0x68 and <= 0x72 => 0x64 + (u - 0x68),   // F13-F23
                >= 0x59 and <= 0x63 => KeypadScan[u - 0x59],
                0x27 => 0x0B, 0x28 => 0x1C, 0x29 => 0x01, 0x2A => 0x0E, 0x2B => 0x0F,
                0x2C => 0x39, 0x2D => 0x0C, 0x2E => 0x0D, 0x2F => 0x1A, 0x30 => 0x1B,
                0x31 or 0x32 => 0x2B, 0x33 => 0x27, 0x34 => 0x28, 0x35 => 0x29,
                0x36 => 0x33, 0x37 => 0x34, 0x38 => 0x35, 0x39 => 0x3A,
                0x44 => 0x57, 0x45 => 0x58,
                0x46 => 0x137, 0x47 => 0x46, 0x48 => 0x45,
                0x49 => 0x152, 0x4A => 0x147, 0x4B => 0x149, 0x4C => 0x153, 0x4D => 0x14F,
                0x4E => 0x151, 0x4F => 0x14D, 0x50 => 0x14B, 0x51 => 0x150, 0x52 => 0x148,
                0x53 => 0x145, 0x54 => 0x135, 0x55 => 0x37, 0x56 => 0x4A, 0x57 => 0x4E,
                0x58 => 0x11C, 0x64 => 0x56, 0x65 => 0x15D, 0x67 => 0x59,
                0x73 => 0x76, 0x85 => 0x7E, 0x87 => 0x73, 0x88 => 0x70, 0x89 => 0x7D,
                0x8A => 0x79, 0x8B => 0x7B,
                0xE0 => 0x1D, 0xE1 => 0x2A, 0xE2 => 0x38, 0xE3 => 0x15B,
                0xE4 => 0x11D, 0xE5 => 0x36, 0xE6 => 0x138, 0xE7 => 0x15C,
                _ => -1,
            }
            : -1;

    private static uint LayoutScanCode(uint vk, IntPtr layout)
    {
        // Any interop failure is reported as scancode 0, which Resolve treats as none.
        try { return MapVirtualKeyExW(vk, MAPVK_VK_TO_VSC_EX, layout); }
        catch { return 0; }
    }

    internal static IntPtr UiLayout()
    {
        // On failure IntPtr.Zero is returned instead of an exception.
        try { return GetKeyboardLayout(0); } catch { return IntPtr.Zero; }
    }

    // ── Win32 ─────────────────────────────────────────────────────────────────

    [DllImport("user32.dll", EntryPoint = "MapVirtualKeyExW")]
    private static extern uint MapVirtualKeyExW(uint uCode, uint uMapType, IntPtr dwhkl);

    [DllImport("user32.dll", EntryPoint = "GetForegroundWindow")]
    private static extern IntPtr GetForegroundWindow();

    [DllImport("user32.dll", EntryPoint = "GetWindowThreadProcessId")]
    private static extern uint GetWindowThreadProcessId(IntPtr hWnd, IntPtr lpdwProcessId);

    [DllImport("user32.dll", EntryPoint = "GetKeyboardLayout")]
    private static extern IntPtr GetKeyboardLayout(uint idThread);

    /// <summary>The keyboard layout of the foreground window's thread, or the
    /// current thread's layout when there is no foreground window.</summary>
    internal static IntPtr ForegroundLayout()
    {
        try
        {
            var fg = GetForegroundWindow();
            // Thread id 0 asks for the calling thread's layout.
            uint tid = fg == IntPtr.Zero ? 0 : GetWindowThreadProcessId(fg, IntPtr.Zero);
            return GetKeyboardLayout(tid);
        }
        catch { return IntPtr.Zero; }
    }
}
