/*
 * Supplies the keyboard codes that the mapping editor's key picker adds on top of its own table,
 * plus their display labels. BuildVks runs once, when the static Vks array is first initialized,
 * and fixes the order of the codes. Label maps a code back to text: F13-F24 are built by
 * arithmetic, the listed keys come from Strings.Instance, and anything else is shown as hex. The
 * two members are tied only through the shared private constants, so a code added to BuildVks
 * needs a matching arm in Label.
 */
using System.Collections.Generic;
using System.Globalization;
using PadForge.Resources.Strings;

namespace PadForge.Common.Input;

/// <summary>
/// The keyboard keys worth picking that the picker's <c>VirtualKeys</c>
/// table lacks: F13-F24, the non-US backslash and Japanese input keys, and
/// the consumer (media/browser) keys.
/// </summary>
internal static class KbmExtraKeys
{
    private const byte VK_KANA = 0x15;
    private const byte VK_CONVERT = 0x1C;
    private const byte VK_NONCONVERT = 0x1D;
    /// <summary>
    /// Base of the F13-F24 run: BuildVks adds VK_F13 + 0..11, which is 0x7C to 0x87, and Label's
    /// range check uses the same 0x87 upper bound.
    /// </summary>
    private const byte VK_F13 = 0x7C;
    private const byte VK_BROWSER_BACK = 0xA6;
    private const byte VK_BROWSER_FORWARD = 0xA7;
    private const byte VK_BROWSER_REFRESH = 0xA8;
    private const byte VK_BROWSER_STOP = 0xA9;
    private const byte VK_BROWSER_SEARCH = 0xAA;
    private const byte VK_BROWSER_FAVORITES = 0xAB;
    private const byte VK_BROWSER_HOME = 0xAC;
    private const byte VK_VOLUME_MUTE = 0xAD;
    private const byte VK_VOLUME_DOWN = 0xAE;
    private const byte VK_VOLUME_UP = 0xAF;
    private const byte VK_MEDIA_NEXT_TRACK = 0xB0;
    private const byte VK_MEDIA_PREV_TRACK = 0xB1;
    private const byte VK_MEDIA_STOP = 0xB2;
    private const byte VK_MEDIA_PLAY_PAUSE = 0xB3;
    private const byte VK_LAUNCH_MAIL = 0xB4;
    private const byte VK_LAUNCH_MEDIA_SELECT = 0xB5;
    private const byte VK_LAUNCH_APP1 = 0xB6;
    private const byte VK_LAUNCH_APP2 = 0xB7;
    private const byte VK_OEM_102 = 0xE2;
    private const byte VK_DBE_SBCSCHAR = 0xF3; // Hankaku/Zenkaku

    // F13-F24 first, then the non-US backslash and the Japanese input keys.
    private static byte[] BuildVks()
    {
        // Capacity 40 covers the 35 codes added below (12 function keys, 5 input keys, 18 consumer
        // keys), so the list never grows.
        var vks = new List<byte>(40);
        // The last value is 0x7C + 11 = 0x87, so the byte cast cannot wrap.
        for (int i = 0; i < 12; i++) vks.Add((byte)(VK_F13 + i));
        vks.Add(VK_OEM_102);
        vks.Add(VK_DBE_SBCSCHAR);
        vks.Add(VK_NONCONVERT);
        vks.Add(VK_CONVERT);
        vks.Add(VK_KANA);
        // Consumer (media/browser) keys, delivered through the consumer-control
        // collection — see KbmHidKeyMap.
        vks.Add(VK_VOLUME_MUTE);
        vks.Add(VK_VOLUME_DOWN);
        vks.Add(VK_VOLUME_UP);
        vks.Add(VK_MEDIA_PLAY_PAUSE);
        vks.Add(VK_MEDIA_STOP);
        vks.Add(VK_MEDIA_PREV_TRACK);
        vks.Add(VK_MEDIA_NEXT_TRACK);
        vks.Add(VK_BROWSER_BACK);
        vks.Add(VK_BROWSER_FORWARD);
        vks.Add(VK_BROWSER_REFRESH);
        vks.Add(VK_BROWSER_STOP);
        vks.Add(VK_BROWSER_SEARCH);
        vks.Add(VK_BROWSER_FAVORITES);
        vks.Add(VK_BROWSER_HOME);
        vks.Add(VK_LAUNCH_MAIL);
        vks.Add(VK_LAUNCH_MEDIA_SELECT);
        vks.Add(VK_LAUNCH_APP1);
        vks.Add(VK_LAUNCH_APP2);
        return vks.ToArray();
    }

    /// <summary>
    /// Filled once by the static initializer; callers share this array instance.
    /// </summary>
    public static readonly byte[] Vks = BuildVks();

    /// <summary>
    /// Display name of <paramref name="vk"/> for the mapping editor.
    /// </summary>
    public static string Label(byte vk)
    {
        var s = Strings.Instance;
        // Worked example: 0x7C gives 0x7C - 0x7C + 13 = "F13", and 0x87 gives 135 - 124 + 13 =
        // "F24". Invariant culture keeps the digits the same under every UI culture.
        if (vk is >= VK_F13 and <= 0x87) return "F" + (vk - VK_F13 + 13).ToString(CultureInfo.InvariantCulture);
        // A code with no arm, such as 0x20, becomes the unlocalized text "Key 0x20", with two
        // uppercase hex digits.
        return vk switch
        {
            VK_OEM_102 => s.Key_NonUsBackslash,
            VK_DBE_SBCSCHAR => s.Key_HankakuZenkaku,
            VK_NONCONVERT => s.Key_NonConvert,
            VK_CONVERT => s.Key_Convert,
            VK_KANA => s.Key_Kana,
            VK_VOLUME_MUTE => s.DevObj_ConsumerMute,
            VK_VOLUME_DOWN => s.DevObj_ConsumerVolumeDown,
            VK_VOLUME_UP => s.DevObj_ConsumerVolumeUp,
            VK_MEDIA_PLAY_PAUSE => s.DevObj_ConsumerPlayPause,
            VK_MEDIA_STOP => s.DevObj_ConsumerMediaStop,
            VK_MEDIA_PREV_TRACK => s.DevObj_ConsumerPreviousTrack,
            VK_MEDIA_NEXT_TRACK => s.DevObj_ConsumerNextTrack,
            VK_BROWSER_BACK => s.DevObj_ConsumerBrowserBack,
            VK_BROWSER_FORWARD => s.DevObj_ConsumerBrowserForward,
            VK_BROWSER_REFRESH => s.DevObj_ConsumerBrowserRefresh,
            VK_BROWSER_STOP => s.DevObj_ConsumerBrowserStop,
            VK_BROWSER_SEARCH => s.DevObj_ConsumerBrowserSearch,
            VK_BROWSER_FAVORITES => s.DevObj_ConsumerBrowserBookmarks,
            VK_BROWSER_HOME => s.DevObj_ConsumerBrowserHome,
            VK_LAUNCH_MAIL => s.DevObj_ConsumerEmail,
            VK_LAUNCH_MEDIA_SELECT => s.DevObj_ConsumerMediaPlayer,
            VK_LAUNCH_APP1 => s.DevObj_ConsumerFileBrowser,
            VK_LAUNCH_APP2 => s.DevObj_ConsumerCalculator,
            _ => $"Key 0x{vk:X2}",
        };
    }
}
