using HIDMaestro;
using PadForge.Common;
using PadForge.Resources.Strings;
using PadForge.ViewModels;
using System.Collections.Generic;
using System.Globalization;

namespace PadForge.Common.Input;

/// <summary>
/// The keyboard/mouse device names for the mapping editor's dropdown, built from
/// the profile catalog.
/// </summary>
internal static class KbmDeviceCatalog
{
    private static KbmDeviceOption[] s_keyboards;
    private static KbmDeviceOption[] s_mice;
    private static string s_culture;
    private static IReadOnlyList<HMProfile> s_keyboardSource, s_mouseSource;

    /// <summary>
    /// The catalog profile a mapping picked, or null when none is picked /
    /// found.
    /// </summary>
    internal static HMProfile ProfileOf(string deviceId)
        => !string.IsNullOrEmpty(deviceId) ? HMaestroProfileCatalog.GetProfileById(deviceId) : null;

    /// <summary>Routing masks of a picked catalog profile, or null for Auto.</summary>
    internal static KbmDeviceCaps CapsOf(string deviceId) => KbmDeviceCaps.For(ProfileOf(deviceId));

    /// <summary>
    /// Whether this device may be picked as the KEYBOARD side; false for Auto
    /// or an unknown profile.
    /// </summary>
    internal static bool HasKeyboard(string deviceId) => CapsOf(deviceId)?.HasKeyboard == true;
    internal static bool HasMouse(string deviceId) => CapsOf(deviceId)?.HasMouse == true;

    /// <summary>
    /// Case-insensitive. An unknown or empty id gives a null Type and so false.
    /// </summary>
    private static bool IsType(string deviceId, string type)
        => string.Equals(ProfileOf(deviceId)?.Type, type, System.StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// The dropdown for the keyboard side: Windows input, plus a "same as mouse"
    /// entry when the mouse device picked also has a keyboard — hidden otherwise —
    /// then the catalog's keyboards.
    /// </summary>
    internal static IReadOnlyList<KbmDeviceOption> KeyboardOptions(string mouseDevice)
    {
        // Run on every call so a UI culture change, or a replaced profile list, rebuilds the
        // cached arrays.
        Refresh();
        // Offered only when the mouse pick is a mouse-type profile that also has a keyboard. Its
        // Value is the mouse's own profile id, so both sides then name one device.
        var shared = IsType(mouseDevice, "mouse") && HasKeyboard(mouseDevice)
            ? new KbmDeviceOption
            {
                Value = mouseDevice,
                Name = Strings.Instance.Pad_Kbm_Device_SameAsMouse,
            }
            : null;
        return With(s_keyboards, shared);
    }

    /// <summary>The dropdown for the mouse side (see <see cref="KeyboardOptions"/>).</summary>
    internal static IReadOnlyList<KbmDeviceOption> MouseOptions(string keyboardDevice)
    {
        Refresh();
        var shared = IsType(keyboardDevice, "keyboard") && HasMouse(keyboardDevice)
            ? new KbmDeviceOption
            {
                Value = keyboardDevice,
                Name = Strings.Instance.Pad_Kbm_Device_SameAsKeyboard,
            }
            : null;
        return With(s_mice, shared);
    }

    private static IReadOnlyList<KbmDeviceOption> With(KbmDeviceOption[] devices,
        KbmDeviceOption shared)
    {
        // Windows input always comes first, with an empty Value, which ProfileOf treats as no
        // profile. Capacity + 2 covers it and the optional shared entry.
        var list = new List<KbmDeviceOption>(devices.Length + 2)
        {
            new() { Value = "", Name = Strings.Instance.Pad_Kbm_Device_WindowsInput },
        };
        if (shared != null) list.Add(shared);
        list.AddRange(devices);
        return list;
    }

    private static void Refresh()
    {
        var culture = CultureInfo.CurrentUICulture.Name;
        var keyboards = HMaestroProfileCatalog.KeyboardProfiles;
        var mice = HMaestroProfileCatalog.MouseProfiles;
        // The cached arrays are reusable while the UI culture AND the profile
        // lists (compared by reference) match.
        if (s_keyboards != null && s_culture == culture
            && ReferenceEquals(s_keyboardSource, keyboards)
            && ReferenceEquals(s_mouseSource, mice)) return;
        // s_keyboards stays null until the first build, which is what the guard above checks.
        s_keyboards = Options(keyboards);
        s_mice = Options(mice);
        s_keyboardSource = keyboards;
        s_mouseSource = mice;
        s_culture = culture;
    }

    private static KbmDeviceOption[] Options(IReadOnlyList<HMProfile> profiles)
    {
        var options = new KbmDeviceOption[profiles.Count];
        for (int i = 0; i < options.Length; i++)
        {
            // Value is the profile Id, the same string ProfileOf looks up.
            options[i] = new KbmDeviceOption { Value = profiles[i].Id, Name = profiles[i].Name };
        }
        return options;
    }
}
