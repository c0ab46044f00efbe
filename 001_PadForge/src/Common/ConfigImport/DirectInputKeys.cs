using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace PadForge.Common.ConfigImport;

/// <summary>
/// Maps DirectInput keyboard scan codes (set 1) to Win32 virtual keys. Character keys and scan codes the
/// table does not know are first asked of the current keyboard layout; the table is the fallback.
/// </summary>
internal static class DirectInputKeys
{
    /// <summary>Test-only: makes the layout source answer nothing.</summary>
    internal static bool OffLimitsForTest;

    /// <summary>
    /// MapVirtualKeyEx returns 0 when the scan code has no translation on the given layout.
    /// </summary>
    [DllImport("user32.dll")] private static extern uint MapVirtualKeyEx(uint uCode, uint uMapType, IntPtr dwhkl);
    [DllImport("user32.dll")] private static extern IntPtr GetKeyboardLayout(uint idThread);
    /// <summary>
    /// This mapping type returns the side-specific keys, such as VK_LSHIFT rather than VK_SHIFT.
    /// </summary>
    private const uint MAPVK_VSC_TO_VK_EX = 3;

    /// <summary>Resolves a keyboard alias's hardware scan code to a Win32 virtual key.</summary>
    public static bool TryGetVirtualKey(int scanCode, out byte vk) =>
        TryGetVirtualKey(scanCode, ActiveLayout, out vk);

    /// <summary>
    /// <paramref name="layout"/> is the seam the tests drive. It answers with the virtual key the scan code
    /// produces on the keyboard layout, 0 for a scan code the layout leaves silent; a silent layout falls
    /// back to the table.
    /// </summary>
    internal static bool TryGetVirtualKey(int scanCode, Func<int, int>? layout, out byte vk)
    {
        // On a miss, vk is 0 and table is false, so the check below asks the layout.
        var table = Table.TryGetValue(scanCode, out vk);
        // Only scan codes 1..127 are put to the layout. For those, a table hit for a non-character
        // key (Esc, F-keys, Shift) is kept as it is. A character key is re-asked, because on a
        // layout that puts A where the table says Q, the layout answers VK_A.
        if (scanCode is > 0 and < 128 && (!table || IsCharacterKey(vk)))
        {
            // A null layout behaves like a silent one.
            int v = layout != null ? layout(scanCode) : 0;
            // Answers outside 1..254 count as silent, so vk keeps the table's value, or 0 on a
            // table miss.
            if (v is > 0 and < 255)
            {
                vk = (byte)v;
                return true;
            }
        }
        // Reached only when the layout gave nothing usable. For a code 128 or above, or one the
        // layout leaves silent, this is the table result.
        return table;
    }

    /// <summary>
    /// True for keys whose glyph depends on the keyboard layout: VK_0-VK_9, VK_A-VK_Z and the OEM symbol keys.
    /// </summary>
    private static bool IsCharacterKey(byte vk) =>
        vk is >= 0x30 and <= 0x39     // '0'-'9'
           or >= 0x41 and <= 0x5A     // 'A'-'Z'
           or 0xBA or 0xBB or 0xBC or 0xBD or 0xBE or 0xBF or 0xC0
           or 0xDB or 0xDC or 0xDD or 0xDE or 0xDF or 0xE2;

    /// <summary>
    /// GetKeyboardLayout(0) reads the calling thread's layout, so the answer follows that thread's
    /// active layout. With OffLimitsForTest set every answer is 0 and only the table decides.
    /// </summary>
    private static int ActiveLayout(int scanCode) =>
        OffLimitsForTest ? 0 : (int)MapVirtualKeyEx((uint)scanCode, MAPVK_VSC_TO_VK_EX, GetKeyboardLayout(0));

    /// <summary>
    /// Keys are DirectInput scan codes; codes of 0x80 and above are the extended keys. Values are
    /// Win32 virtual keys. Character entries are the US layout's answer, used when the layout is
    /// silent. Codes not listed resolve only through the layout.
    /// </summary>
    private static readonly Dictionary<int, byte> Table = new()
    {
        [0x01] = 0x1B,  // KEY_ESC         VK_ESCAPE
        [0x02] = 0x31,  // KEY_1           VK_0-VK_9 are SAME AS ASCII
        [0x03] = 0x32,  // KEY_2
        [0x04] = 0x33,  // KEY_3
        [0x05] = 0x34,  // KEY_4
        [0x06] = 0x35,  // KEY_5
        [0x07] = 0x36,  // KEY_6
        [0x08] = 0x37,  // KEY_7
        [0x09] = 0x38,  // KEY_8
        [0x0A] = 0x39,  // KEY_9
        [0x0B] = 0x30,  // KEY_0
        [0x0C] = 0xBD,  // KEY_MINUS       * VK_OEM_MINUS "-" any country
        [0x0D] = 0xBB,  // KEY_EQUALS      * VK_OEM_PLUS "+" any country
        [0x0E] = 0x08,  // KEY_BACK        VK_BACK BACKSPACE key
        [0x0F] = 0x09,  // KEY_TAB         VK_TAB
        [0x10] = 0x51,  // KEY_Q           VK_0-VK_9 and VK_A-VK_Z are SAME AS ASCII
        [0x11] = 0x57,  // KEY_W
        [0x12] = 0x45,  // KEY_E
        [0x13] = 0x52,  // KEY_R
        [0x14] = 0x54,  // KEY_T
        [0x15] = 0x59,  // KEY_Y
        [0x16] = 0x55,  // KEY_U
        [0x17] = 0x49,  // KEY_I
        [0x18] = 0x4F,  // KEY_O
        [0x19] = 0x50,  // KEY_P
        [0x1A] = 0xDB,  // KEY_LBRACKET    * VK_OEM_4 "[" for US
        [0x1B] = 0xDD,  // KEY_RBRACKET    * VK_OEM_6 "]" for US
        [0x1C] = 0x0D,  // KEY_RETURN      VK_RETURN   ENTER
        [0x1D] = 0xA2,  // KEY_LCONTROL    * VK_LCONTROL,  VK_LSHIFT, VK_LMENU, VK_LWIN are only for GetAsyncKeyState()
        [0x1E] = 0x41,  // KEY_A
        [0x1F] = 0x53,  // KEY_S
        [0x20] = 0x44,  // KEY_D
        [0x21] = 0x46,  // KEY_F
        [0x22] = 0x47,  // KEY_G
        [0x23] = 0x48,  // KEY_H
        [0x24] = 0x4A,  // KEY_J
        [0x25] = 0x4B,  // KEY_K
        [0x26] = 0x4C,  // KEY_L
        [0x27] = 0xBA,  // KEY_SEMICOLON   * VK_OEM_1 ";" for US
        [0x28] = 0xDE,  // KEY_APOSTROPHE  * VK_OEM_7 "'" for US
        [0x29] = 0xC0,  // KEY_GRAVE       * VK_OEM_3 "`" for US
        [0x2A] = 0xA0,  // KEY_LSHIFT      VK_LSHIFT
        [0x2B] = 0xDC,  // KEY_BACKSLASH   * VK_OEM_5 "\|" for US
        [0x2C] = 0x5A,  // KEY_Z
        [0x2D] = 0x58,  // KEY_X
        [0x2E] = 0x43,  // KEY_C
        [0x2F] = 0x56,  // KEY_V
        [0x30] = 0x42,  // KEY_B
        [0x31] = 0x4E,  // KEY_N
        [0x32] = 0x4D,  // KEY_M
        [0x33] = 0xBC,  // KEY_COMMA       * VK_OEM_COMMA  "," for any country
        [0x34] = 0xBE,  // KEY_PERIOD      * VK_OEM_PERIOD "." for any country
        [0x35] = 0xBF,  // KEY_SLASH       * VK_OEM_2    "/?" for US
        [0x36] = 0xA1,  // KEY_RSHIFT      VK_RSHIFT
        [0x37] = 0x6A,  // KEY_MULTIPLY       Numpad:  * on the keypad
        [0x38] = 0xA4,  // KEY_LMENU          VK_LMENU
        [0x39] = 0x20,  // KEY_SPACE       VK_SPACE
        [0x3A] = 0x14,  // KEY_CAPITAL      VK_CAPITAL
        [0x3B] = 0x70,  // KEY_F1          VK_F1
        [0x3C] = 0x71,
        [0x3D] = 0x72,
        [0x3E] = 0x73,
        [0x3F] = 0x74,
        [0x40] = 0x75,
        [0x41] = 0x76,  // KEY_F7          VK_F7
        [0x42] = 0x77,
        [0x43] = 0x78,
        [0x44] = 0x79,  // KEY_F10         VK_F10
        [0x45] = 0x90,  // KEY_NUMLOCK      VK_NUMLOCK
        [0x46] = 0x91,  // KEY_SCROLL       VK_SCROLL      Scroll Lock
        [0x47] = 0x67,  // KEY_NUMPAD7     VK_NUMPAD7
        [0x48] = 0x68,  // KEY_NUMPAD8
        [0x49] = 0x69,  // KEY_NUMPAD9
        [0x4A] = 0x6D,  // KEY_SUBTRACT
        [0x4B] = 0x64,  // KEY_NUMPAD4
        [0x4C] = 0x65,  // KEY_NUMPAD5
        [0x4D] = 0x66,  // KEY_NUMPAD6
        [0x4E] = 0x6B,  // KEY_ADD         '+'
        [0x4F] = 0x61,  // KEY_NUMPAD1
        [0x50] = 0x62,  // KEY_NUMPAD2
        [0x51] = 0x63,  // KEY_NUMPAD3
        [0x52] = 0x60,  // KEY_NUMPAD0
        [0x53] = 0x6E,  // KEY_DECIMAL       '.'
        [0x56] = 0xE2,  // KEY_OEM_102     RT 102-key keyboard (Non-U.S.)
        [0x57] = 0x7A,  // KEY_F11         VK_F11
        [0x58] = 0x7B,  // KEY_F12         VK_F12
        [0x64] = 0x7C,  // KEY_F13         VK_F13         (NEC PC-98)
        [0x65] = 0x7D,  // KEY_F14         VK_F14         (NEC PC-98)
        [0x66] = 0x7E,  // KEY_F15         VK_F15         (NEC PC-98)
        [0x70] = 0x15,  // KEY_KANA               (Japanese keyboard)         VK_KANA
        [0x79] = 0x1C,  // KEY_CONVERT            (Japanese keyboard)         VK_CONVERT
        [0x7B] = 0x1D,  // KEY_NOCONVERT          (Japanese keyboard)         VK_NONCONVERT
        [0x90] = 0xB1,  // KEY_PREVTRACK          VK_MEDIA_PREV_TRACK
        [0x99] = 0xB0,  // KEY_NEXTTRACK          VK_MEDIA_NEXT_TRACK
        [0x9C] = 0x0D,  // KEY_NUMPADENTER        VK_RETURN
        [0x9D] = 0xA3,  // KEY_RCONTROL           VK_RCONTROL
        [0xA0] = 0xAD,  // KEY_MUTE               VK_VOLUME_MUTE
        [0xA1] = 0xB7,  // KEY_CALCULATOR         VK_LAUNCH_APP2
        [0xA2] = 0xB3,  // KEY_PLAYPAUSE          VK_MEDIA_PLAY_PAUSE
        [0xA4] = 0xB2,  // KEY_MEDIASTOP          VK_MEDIA_STOP
        [0xAE] = 0xAE,  // KEY_VOLUMEDOWN         VK_VOLUME_DOWN
        [0xB0] = 0xAF,  // KEY_VOLUMEUP           VK_VOLUME_UP
        [0xB2] = 0xAC,  // KEY_WEBHOME            VK_BROWSER_HOME
        [0xB5] = 0x6F,  // KEY_DIVIDE             '/' Numpad         VK_DIVIDE
        [0xB7] = 0x2C,  // KEY_SYSRQ              PrintScreen key    VK_SNAPSHOT
        [0xB8] = 0xA5,  // KEY_RMENU              VK_RMENU "Right Alt / Alt Gr"
        [0xC5] = 0x13,  // KEY_PAUSE              Pause              VK_PAUSE
        [0xC7] = 0x24,  // KEY_HOME               Home key
        [0xC8] = 0x26,  // KEY_UP                 UpArrow key        VK_UP
        [0xC9] = 0x21,  // KEY_PRIOR              PgUp try VK_PRIOR
        [0xCB] = 0x25,  // KEY_LEFT               LeftArrow          VK_LEFT
        [0xCD] = 0x27,  // KEY_RIGHT              RightArow
        [0xCF] = 0x23,  // KEY_END                End key
        [0xD0] = 0x28,  // KEY_DOWN               DownArrow          VK_DOWN
        [0xD1] = 0x22,  // KEY_NEXT               PgDn try VK_NEXT
        [0xD2] = 0x2D,  // KEY_INSERT             Insert
        [0xD3] = 0x2E,  // KEY_DELETE             Delete
        [0xDB] = 0x5B,  // KEY_LWIN               VK_LWIN
        [0xDC] = 0x5C,  // KEY_RWIN               VK_RWIN
        [0xDD] = 0x5D,  // KEY_APPS               VK_APPS
        [0xDF] = 0x5F,  // KEY_SLEEP              VK_SLEEP
        [0xE5] = 0xAA,  // KEY_WEBSEARCH          VK_BROWSER_SEARCH
        [0xE6] = 0xAB,  // KEY_WEBFAVORITES       VK_BROWSER_FAVORITES
        [0xE7] = 0xA8,  // KEY_WEBREFRESH         VK_BROWSER_REFRESH
        [0xE8] = 0xA9,  // KEY_WEBSTOP            VK_BROWSER_STOP
        [0xE9] = 0xA7,  // KEY_WEBFORWARD         VK_BROWSER_FORWARD
        [0xEA] = 0xA6,  // KEY_WEBBACK            VK_BROWSER_BACK
        [0xEB] = 0xB6,  // KEY_MYCOMPUTER         VK_LAUNCH_APP1
        [0xEC] = 0xB4,  // KEY_MAIL               VK_LAUNCH_MAIL
        [0xED] = 0xB5,  // KEY_MEDIASELECT        VK_LAUNCH_MEDIA_SELECT
    };
}
