/*
 * Resolves an OpenRGB LED name to a HID keyboard usage, to a light label, or to a label plus a
 * number. The lookups run in a fixed order and the first hit wins: the exact usage table, then the
 * exact label table, then the G-key shape, then the keyed two-character shapes. OpenRgbDevices.Map
 * calls the four-out overload. It treats a hit with a nonzero usage as a key and any other hit as
 * a labelled light.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace PadForge.Common.Input.Peripherals;

// LED names to HID keyboard usages, named extras to labels, and structured names (G-keys,
// macro, profile and numbered keys) resolved by their shape.
internal static class OpenRgbKeys
{
    /// <summary>
    /// Matching is exact and case-sensitive, so each spelling a server may send needs its own
    /// entry. Several names share one usage. "Key: Space", "Key: Left Space" and "Key: Right Space"
    /// are all 0x2c, "Key: \\" and "Key: \\ (ANSI)" are both 0x31, and "Key: 半角/全角" shares 0x35
    /// with "Key: `".
    /// </summary>
    private static readonly Dictionary<string, ushort> s_usages = new(StringComparer.Ordinal)
    {
        ["Key: Escape"] = 0x29, ["Key: F1"] = 0x3a, ["Key: F2"] = 0x3b, ["Key: F3"] = 0x3c,
        ["Key: F4"] = 0x3d, ["Key: F5"] = 0x3e, ["Key: F6"] = 0x3f, ["Key: F7"] = 0x40,
        ["Key: F8"] = 0x41, ["Key: F9"] = 0x42, ["Key: F10"] = 0x43, ["Key: F11"] = 0x44,
        ["Key: F12"] = 0x45, ["Key: Print Screen"] = 0x46, ["Key: Scroll Lock"] = 0x47,
        ["Key: Pause/Break"] = 0x48, ["Key: Power"] = 0x66, ["Key: `"] = 0x35,
        ["Key: 1"] = 0x1e, ["Key: 2"] = 0x1f, ["Key: 3"] = 0x20, ["Key: 4"] = 0x21,
        ["Key: 5"] = 0x22, ["Key: 6"] = 0x23, ["Key: 7"] = 0x24, ["Key: 8"] = 0x25,
        ["Key: 9"] = 0x26, ["Key: 0"] = 0x27, ["Key: -"] = 0x2d, ["Key: ="] = 0x2e,
        ["Key: Backspace"] = 0x2a, ["Key: Insert"] = 0x49, ["Key: Home"] = 0x4a,
        ["Key: Page Up"] = 0x4b, ["Key: Tab"] = 0x2b, ["Key: Q"] = 0x14, ["Key: W"] = 0x1a,
        ["Key: E"] = 0x08, ["Key: R"] = 0x15, ["Key: T"] = 0x17, ["Key: Y"] = 0x1c,
        ["Key: U"] = 0x18, ["Key: I"] = 0x0c, ["Key: O"] = 0x12, ["Key: P"] = 0x13,
        ["Key: ["] = 0x2f, ["Key: ]"] = 0x30, ["Key: \\"] = 0x31, ["Key: \\ (ANSI)"] = 0x31,
        ["Key: Delete"] = 0x4c, ["Key: End"] = 0x4d, ["Key: Page Down"] = 0x4e,
        ["Key: Caps Lock"] = 0x39, ["Key: A"] = 0x04, ["Key: S"] = 0x16, ["Key: D"] = 0x07,
        ["Key: F"] = 0x09, ["Key: G"] = 0x0a, ["Key: H"] = 0x0b, ["Key: J"] = 0x0d,
        ["Key: K"] = 0x0e, ["Key: L"] = 0x0f, ["Key: ;"] = 0x33, ["Key: '"] = 0x34,
        ["Key: #"] = 0x32, ["Key: Enter"] = 0x28, ["Key: Enter (ISO)"] = 0x28,
        ["Key: Left Shift"] = 0xe1, ["Key: \\ (ISO)"] = 0x64, ["Key: Z"] = 0x1d,
        ["Key: X"] = 0x1b, ["Key: C"] = 0x06, ["Key: V"] = 0x19, ["Key: B"] = 0x05,
        ["Key: N"] = 0x11, ["Key: M"] = 0x10, ["Key: ,"] = 0x36, ["Key: ."] = 0x37,
        ["Key: /"] = 0x38, ["Key: Right Shift"] = 0xe5, ["Key: Up Arrow"] = 0x52,
        ["Key: Left Control"] = 0xe0, ["Key: Left Windows"] = 0xe3, ["Key: Left Alt"] = 0xe2,
        ["Key: Space"] = 0x2c, ["Key: Left Space"] = 0x2c, ["Key: Right Space"] = 0x2c,
        ["Key: Right Alt"] = 0xe6, ["Key: Right Windows"] = 0xe7, ["Key: Menu"] = 0x65,
        ["Key: Right Control"] = 0xe4, ["Key: Left Arrow"] = 0x50, ["Key: Down Arrow"] = 0x51,
        ["Key: Right Arrow"] = 0x4f, ["Key: Num Lock"] = 0x53, ["Key: Number Pad /"] = 0x54,
        ["Key: Number Pad *"] = 0x55, ["Key: Number Pad -"] = 0x56, ["Key: Number Pad +"] = 0x57,
        ["Key: Number Pad ."] = 0x63, ["Key: Number Pad Enter"] = 0x58,
        ["Key: Number Pad ="] = 0x67, ["Key: Number Pad 0"] = 0x62,
        ["Key: Number Pad 1"] = 0x59, ["Key: Number Pad 2"] = 0x5a, ["Key: Number Pad 3"] = 0x5b,
        ["Key: Number Pad 4"] = 0x5c, ["Key: Number Pad 5"] = 0x5d, ["Key: Number Pad 6"] = 0x5e,
        ["Key: Number Pad 7"] = 0x5f, ["Key: Number Pad 8"] = 0x60, ["Key: Number Pad 9"] = 0x61,
        ["Key: F13"] = 0x68, ["Key: F14"] = 0x69, ["Key: F15"] = 0x6a, ["Key: F16"] = 0x6b,
        ["Key: F17"] = 0x6c, ["Key: F18"] = 0x6d, ["Key: F19"] = 0x6e, ["Key: F20"] = 0x6f,
        ["Key: F21"] = 0x70, ["Key: F22"] = 0x71, ["Key: F23"] = 0x72, ["Key: F24"] = 0x73,
        ["Key: かな"] = 0x88, ["Key: ¥"] = 0x89, ["Key: 変換"] = 0x8a, ["Key: 無変換"] = 0x8b,
        ["Key: 半角/全角"] = 0x35, ["Key: 한/영"] = 0x90, ["Key: 한자"] = 0x91,
    };

    /// <summary>
    /// Both the "Key: " form and the bare form are listed because the lookup is exact. A hit here
    /// returns usage 0 and number 0. A name that appeared in both tables would resolve as a key,
    /// because s_usages is checked first.
    /// </summary>
    private static readonly Dictionary<string, LightLabel> s_labels = new(StringComparer.Ordinal)
    {
        ["Key: Left Fn"] = LightLabel.Fn, ["Key: Right Fn"] = LightLabel.Fn,
        ["Key: Media Play/Pause"] = LightLabel.Play, ["Key: Media Previous"] = LightLabel.Previous,
        ["Key: Media Next"] = LightLabel.Next, ["Key: Media Stop"] = LightLabel.Stop,
        ["Key: Media Mute"] = LightLabel.Mute, ["Key: Brightness"] = LightLabel.Brightness,
        ["Brightness"] = LightLabel.Brightness, ["Lighting"] = LightLabel.Brightness,
        ["Media Play/Pause"] = LightLabel.Play,
        ["Media Previous"] = LightLabel.Previous, ["Media Next"] = LightLabel.Next,
        ["Media Mute"] = LightLabel.Mute,
        ["Game Mode"] = LightLabel.GameMode, ["Game Mode Indicator"] = LightLabel.GameMode,
        ["Num Lock Indicator"] = LightLabel.NumLock, ["Caps Lock Indicator"] = LightLabel.CapsLock,
        ["Scroll Lock Indicator"] = LightLabel.ScrollLock,
        ["Indicator: N"] = LightLabel.NumLock, ["Indicator: C"] = LightLabel.CapsLock,
        ["Indicator: S"] = LightLabel.ScrollLock,
        ["Key: Media Volume +"] = LightLabel.VolumeUp, ["Key: Media Volume -"] = LightLabel.VolumeDown,
        ["Key: Media Volume"] = LightLabel.Volume, ["Media: Volume Dial"] = LightLabel.Volume,
        ["Key: Fan"] = LightLabel.Fan,
        ["Key: ROG"] = LightLabel.Logo, ["Key: Dial"] = LightLabel.Dial,
        ["Key: Scroll Wheel"] = LightLabel.ScrollWheel,
        ["Key: Aim <|>"] = LightLabel.AimToggle, ["Key: Aim -"] = LightLabel.AimDown,
        ["Key: Aim +"] = LightLabel.AimUp,
    };

    // A key usage from the table, a label for a named extra, or a label and number for a
    // structured name; false for anything else.
    public static bool TryGet(string? name, out ushort usage, out LightLabel label)
        => TryGet(name, out usage, out label, out _);

    public static bool TryGet(string? name, out ushort usage, out LightLabel label, out int labelNumber)
    {
        // The outs are reset before anything else, so every false return, including a null name,
        // leaves usage 0, label None and number 0.
        usage = 0;
        label = LightLabel.None;
        labelNumber = 0;
        if (name == null)
            return false;

        // A hit returns with label None, which is why callers test usage != 0 to recognise a key.
        if (s_usages.TryGetValue(name, out usage))
            return true;

        // A miss in s_usages has already left usage at 0, so a label hit reports usage 0 together
        // with the label.
        if (s_labels.TryGetValue(name, out label))
            return true;

        // Then structure: "G1".."G99", keyed or bare, are G-keys.
        bool keyed = name.StartsWith("Key: ", StringComparison.Ordinal);
        // Five is the length of "Key: ", so body is the name with that prefix removed.
        string body = keyed ? name.Substring(5) : name;
        // Bodies of length 2 or 3 whose digit part does not start with '0' give "G1" to "G99".
        // "G0" and "G05" are rejected, and NumberStyles.None rejects a sign or whitespace. For
        // example, "Key: G12" gives the body "G12", so g is 12. Bare "G7" also matches, since
        // keyed is not required here.
        if (body.Length >= 2 && body.Length <= 3 && body[0] == 'G' && body[1] != '0'
            && int.TryParse(body.AsSpan(1), NumberStyles.None, CultureInfo.InvariantCulture, out int g))
        {
            label = LightLabel.GKey;
            labelNumber = g;
            return true;
        }

        // Keyed two-character names: "M1".."M9" and "P1".."P9" are macro and profile keys,
        // "01".."99" numbered keys; "00" stays out.
        if (keyed && body.Length == 2)
        {
            // "Key: M3" becomes MacroKey with number 3. "Key: M0" fails the '1' to '9' check and
            // falls through to the numbered test, which it also fails.
            if ((body[0] == 'M' || body[0] == 'P') && body[1] >= '1' && body[1] <= '9')
            {
                label = body[0] == 'M' ? LightLabel.MacroKey : LightLabel.ProfileKey;
                labelNumber = body[1] - '0';
                return true;
            }

            // Both characters must be digits and the pair must not be "00". "Key: 07" is accepted
            // as 7.
            if (body[0] >= '0' && body[0] <= '9' && body[1] >= '0' && body[1] <= '9' && (body[0] != '0' || body[1] != '0'))
            {
                label = LightLabel.Numbered;
                // This reads two decimal digits. For example, "Key: 42" gives 4 * 10 + 2 = 42.
                labelNumber = (body[0] - '0') * 10 + (body[1] - '0');
                return true;
            }
        }

        // Names such as a bare "M1", "Key: G0" or "Key: 00" end here with every out at its
        // default.
        return false;
    }

    // The keys a keyboard's typing band spans — letters, digits, the punctuation block and
    // the ISO and international extras.
    public static bool IsTypingUsage(ushort usage)
        => (usage >= 0x04 && usage <= 0x27) // a-z, 1-0
            || (usage >= 0x2d && usage <= 0x38) // - = [ ] \ # ; ' ` , . /
            || usage == 0x64 || usage == 0x87 || usage == 0x89; // ISO \, International 1 and 3
}
