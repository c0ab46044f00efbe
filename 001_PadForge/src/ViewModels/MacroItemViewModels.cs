/*
 * Supplies the button names the macro UI shows, plus small view-model wrappers for the macro
 * editor's pickers. MacroButtonNames first picks a label style from the virtual controller output
 * type and profile id. It then builds an ordered (name, mask) table for that style and turns
 * stored button masks into strings such as "A + B". Numbered and custom masks get each button's
 * label from NintendoPreviewMap's button table when the profile is lettered, and otherwise use a
 * formatted button number. The two cycle-option classes keep no checked state of their own: each
 * IsChecked read parses the parent MacroAction's stored list, and each write rebuilds that list,
 * stores it and raises change notification.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PadForge.Common;
using PadForge.Common.Input;
using PadForge.Common.ProfileSchema;
using PadForge.Engine;
using PadForge.Engine.Data;
using PadForge.Models2D;
using PadForge.Services;

namespace PadForge.ViewModels;

/// <summary>
/// Shared button-name tables for the macro UI. The macro editor's Button
/// multi-select picker, the on-card button readout and the recording label
/// all need the per-style (DS4/DS3/numbered/fallback-Xbox) button NAMES — but
/// NOT the bit positions, which live in
/// <see cref="MacroAction.ButtonFlagsToUShort"/> (shared with the
/// <see cref="PadForge.Engine.MappingEngine"/> executor) because a
/// picker/executor desync would silently suppress a button.
/// </summary>
public static class MacroButtonNames
{
    // Switch Pro / Steam Controller letter mapping is sourced from
    // PadForge.Models2D.NintendoPreviewMap.

    public const int NintendoLetteredButtonCount = 14;

    /// <summary>
    /// Used for the 0x0020 (Back) slot in both PlayStation tables: a DualShock 3 gets the Select
    /// label, any other PlayStation style gets Share.
    /// </summary>
    public static string PlayStationBack(bool dualShock3)
        => dualShock3
            ? PadForge.Resources.Strings.Strings.Instance.DevObj_Select
            : PadForge.Resources.Strings.Strings.Instance.Btn_Share;

    /// <summary>
    /// Companion to PlayStationBack for the 0x0010 (Start) slot: a DualShock 3 gets Start, others
    /// get Options.
    /// </summary>
    public static string PlayStationStart(bool dualShock3)
        => dualShock3
            ? PadForge.Resources.Strings.Strings.Instance.Btn_Start
            : PadForge.Resources.Strings.Strings.Instance.Btn_Options;

    /// <summary>
    /// Returns the 1-based position of the first NumberedMaskOrder bit found in the mask, so when
    /// several bits are set the lowest number wins. For example, 0x2000|0x0100 skips 0x1000,
    /// matches 0x2000 and returns 2, although 0x0100 alone would give 5.
    /// </summary>
    public static int NumberFromMask(int mask)
    {
        for (int i = 0; i < NumberedMaskOrder.Length; i++)
            if ((mask & NumberedMaskOrder[i]) != 0)
                return i + 1;

        // Reached when none of the eleven numbered bits is set, for example a d-pad-only mask such
        // as 0x0001.
        return 0;
    }

    /// <summary>
    /// Inverse of NumberFromMask for 1 to 11. For example, 7 gives NumberedMaskOrder[6] = 0x0020.
    /// Zero, negative numbers or 12 and above give 0 instead of throwing.
    /// </summary>
    public static ushort MaskFromNumber(int number)
        => number >= 1 && number <= NumberedMaskOrder.Length
            ? NumberedMaskOrder[number - 1]
            : (ushort)0;

    /// <summary>
    /// Ordered (name, mask) definitions for a controller output style.
    /// Names are the per-profile labels; masks are XInput
    /// <see cref="PadForge.Common.VirtualControllerButtons"/> bits.
    /// </summary>
    public static (string Name, ushort Mask)[] GetButtonDefs(MacroButtonStyle style, string? profileId = null)
    {
        (string, ushort)[] defs = style switch
        {
            MacroButtonStyle.DualShock4 => BuildDS4Defs(),
            MacroButtonStyle.DualShock3 => BuildDS3Defs(),
            MacroButtonStyle.Numbered => BuildNumberedDefs(profileId),
            _ => BuildXboxDefs(),
        };
        // The switch's default arm covers Xbox360 and any other style, so those get Xbox names.
        // Tables are rebuilt on every call, which means the labels read the current culture's
        // strings.
        return defs;
    }

    /// <summary>
    /// Formats UI button flags without treating a blank physical mask as a
    /// clickable all-match chip.
    /// </summary>
    public static string FormatButtons(
        ushort flags,
        MacroButtonStyle style,
        string? profileId = null)
    {
        if (flags == 0)
            return PadForge.Resources.Strings.Strings.Instance.Macro_None;

        (string name, ushort mask)[] defs = GetButtonDefs(style, profileId);
        // Names follow table order, not bit order. For example, Xbox flags 0x1001 match A (0x1000)
        // first and Up (0x0001) later, giving "A + " followed by the Up label. A bit with no entry
        // in the style's table contributes no name.
        return string.Join(" + ", defs
            .Where(d => (flags & d.mask) != 0)
            .Select(d => d.name));
    }

    /// <summary>
    /// Formats a custom macro button mask using the profile's raw button
    /// display names. A blank mask has no UI chip because it would otherwise
    /// recognize as an all-match wildcard.
    /// </summary>
    public static string FormatCustomButtons(uint[]? words, string? profileId = null)
    {
        // An empty array also lands here, because All is true for an empty sequence.
        if (words == null || words.All(w => w == 0))
            return PadForge.Resources.Strings.Strings.Instance.Macro_None;

        var names = new List<string>();
        // Walks 128 bits across the first four 32-bit words and labels bit i as button i+1. For
        // example, i=33 gives wordIdx 1 and bitIdx 1, which is labelled button 34. Words past
        // index 3 are never read, and a shorter array simply stops matching once wordIdx reaches
        // its length.
        for (int i = 0; i < 128; i++)
        {
            int wordIdx = i / 32, bitIdx = i % 32;
            if (wordIdx < words.Length && (words[wordIdx] & (1u << bitIdx)) != 0)
                names.Add(RawButtonShortLabel(profileId, i + 1));
        }

        // The list can still be empty when every set bit lies in a word past index 3, so the None
        // label is the fallback here too.
        return names.Count > 0
            ? string.Join(" + ", names)
            : PadForge.Resources.Strings.Strings.Instance.Macro_None;
    }

    /// <summary>
    /// A DualShock4 output splits into DS3 or DS4 names by profile. DualSense and Switch outputs
    /// use numbered labels, and every other output type uses Xbox names.
    /// </summary>
    public static MacroButtonStyle DeriveStyle(
        VirtualControllerType outputType,
        string? profileId = null)
        => outputType switch
        {
            VirtualControllerType.DualShock4 =>
                HMaestroProfileCatalog.IsDualShock3(profileId)
                    ? MacroButtonStyle.DualShock3
                    : MacroButtonStyle.DualShock4,
            VirtualControllerType.DualSense =>
                MacroButtonStyle.Numbered,
            VirtualControllerType.Switch =>
                MacroButtonStyle.Numbered,
            _ => MacroButtonStyle.Xbox360,
        };

    /// <summary>
    /// Case-insensitive: two exact ids, or any id beginning with "switch2-pro". Null or empty
    /// returns false.
    /// </summary>
    public static bool IsNintendoLetteredProfile(string? profileId)
        => !string.IsNullOrEmpty(profileId) &&
           (string.Equals(profileId, "switch-pro", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(profileId, "switch-pro-usb", StringComparison.OrdinalIgnoreCase) ||
            profileId.StartsWith("switch2-pro", StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Valve detection is delegated entirely to NintendoPreviewMap.
    /// </summary>
    public static bool IsValveLetteredProfile(string? profileId)
        => NintendoPreviewMap.IsValve(profileId);

    /// <summary>
    /// True when either the Nintendo or the Valve lettered check passes; the Nintendo check runs
    /// first.
    /// </summary>
    public static bool IsLetteredProfile(string? profileId)
        => IsNintendoLetteredProfile(profileId) || IsValveLetteredProfile(profileId);

    /// <summary>
    /// Matches only the "switch2-pro" prefix, a subset of IsNintendoLetteredProfile.
    /// </summary>
    public static bool IsSwitch2LetteredProfile(string? profileId)
        => !string.IsNullOrEmpty(profileId) &&
           profileId.StartsWith("switch2-pro", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// The count comes from NintendoPreviewMap for the given profile, not from the
    /// NintendoLetteredButtonCount constant.
    /// </summary>
    public static int NintendoLetteredCountFor(string? profileId) => NintendoPreviewMap.ButtonCount(profileId);

    /// <summary>
    /// Lettered label for a raw button index using the Switch Pro table.
    /// </summary>
    public static string? NintendoExtendedLabel(int index)
        => NintendoLetteredLabel("switch-pro", index);

    /// <summary>
    /// Maps a role name from the profile's button table to a label. Face letters are literal, the
    /// rest are localized, and any other role gives null so that callers fall back to a numbered
    /// label.
    /// </summary>
    private static string? NintendoRoleLabel(string role) => role switch
    {
        "ButtonB" => "B",
        "ButtonA" => "A",
        "ButtonY" => "Y",
        "ButtonX" => "X",
        "LeftShoulder" => PadForge.Resources.Strings.Strings.Instance.Btn_L,
        "RightShoulder" => PadForge.Resources.Strings.Strings.Instance.Btn_R,
        "LeftTrigger" => PadForge.Resources.Strings.Strings.Instance.Btn_ZL,
        "RightTrigger" => PadForge.Resources.Strings.Strings.Instance.Btn_ZR,
        "ButtonBack" => PadForge.Resources.Strings.Strings.Instance.Btn_Minus,
        "ButtonStart" => PadForge.Resources.Strings.Strings.Instance.Btn_Plus,
        "LeftThumbButton" => PadForge.Resources.Strings.Strings.Instance.Btn_LeftStickButton,
        "RightThumbButton" => PadForge.Resources.Strings.Strings.Instance.Btn_RightStickButton,
        "ButtonGuide" => PadForge.Resources.Strings.Strings.Instance.Btn_Home,
        "ButtonShare" => PadForge.Resources.Strings.Strings.Instance.Btn_Capture,
        "DPadUp" => PadForge.Resources.Strings.Strings.Instance.Btn_DPadUp,
        "DPadDown" => PadForge.Resources.Strings.Strings.Instance.Btn_DPadDown,
        "DPadLeft" => PadForge.Resources.Strings.Strings.Instance.Btn_DPadLeft,
        "DPadRight" => PadForge.Resources.Strings.Strings.Instance.Btn_DPadRight,
        "ButtonC" => PadForge.Resources.Strings.Strings.Instance.Btn_C,
        "LeftPaddle" => PadForge.Resources.Strings.Strings.Instance.Btn_GL,
        "RightPaddle" => PadForge.Resources.Strings.Strings.Instance.Btn_GR,
        _ => null,
    };

    /// <summary>
    /// newStyle is true only for the SteamController family. It switches Back/Start between
    /// Back/Start and View/Menu, while paddle names stay literal.
    /// </summary>
    private static string? ValveRoleLabel(string? profileId, string role)
    {
        bool newStyle = NintendoPreviewMap.FamilyOf(profileId) == NintendoPreviewMap.Family.SteamController;
        return role switch
    {
        "ButtonA" => "A",
        "ButtonB" => "B",
        "ButtonX" => "X",
        "ButtonY" => "Y",
        "LeftShoulder" => PadForge.Resources.Strings.Strings.Instance.Btn_L1,
        "RightShoulder" => PadForge.Resources.Strings.Strings.Instance.Btn_R1,
        "ButtonBack" => newStyle ? PadForge.Resources.Strings.Strings.Instance.Btn_Back : PadForge.Resources.Strings.Strings.Instance.Btn_View,
        "ButtonStart" => newStyle ? PadForge.Resources.Strings.Strings.Instance.Btn_Start : PadForge.Resources.Strings.Strings.Instance.Btn_Menu,
        "ButtonGuide" => PadForge.Resources.Strings.Strings.Instance.Btn_Steam,
        "ButtonQuickAccess" => PadForge.Resources.Strings.Strings.Instance.Btn_QuickAccess,
        "LeftThumbButton" => PadForge.Resources.Strings.Strings.Instance.Btn_L3,
        "RightThumbButton" => PadForge.Resources.Strings.Strings.Instance.Btn_R3,
        "Paddle1" => "R4",
        "Paddle2" => "L4",
        "Paddle3" => "R5",
        "Paddle4" => "L5",
        "LeftGrip" => PadForge.Resources.Strings.Strings.Instance.Btn_LeftGrip,
        "RightGrip" => PadForge.Resources.Strings.Strings.Instance.Btn_RightGrip,
        "LeftTouchpadClick" => PadForge.Resources.Strings.Strings.Instance.Btn_LeftPadClick,
        "RightTouchpadClick" => PadForge.Resources.Strings.Strings.Instance.Btn_RightPadClick,
        "LeftStickTouch" => PadForge.Resources.Strings.Strings.Instance.Mapping_CapSenseLeftStickTouch,
        "RightStickTouch" => PadForge.Resources.Strings.Strings.Instance.Mapping_CapSenseRightStickTouch,
        "LeftGripTouch" => PadForge.Resources.Strings.Strings.Instance.Mapping_CapSenseLeftGripTouch,
        "RightGripTouch" => PadForge.Resources.Strings.Strings.Instance.Mapping_CapSenseRightGripTouch,
        "DPadUp" => PadForge.Resources.Strings.Strings.Instance.Btn_DPadUp,
        "DPadDown" => PadForge.Resources.Strings.Strings.Instance.Btn_DPadDown,
        "DPadLeft" => PadForge.Resources.Strings.Strings.Instance.Btn_DPadLeft,
        "DPadRight" => PadForge.Resources.Strings.Strings.Instance.Btn_DPadRight,
        _ => null,
    };
    }

    /// <summary>
    /// index is zero-based; an index outside the profile's table gives null rather than throwing.
    /// </summary>
    public static string? ValveLetteredLabel(string? profileId, int index)
    {
        var table = NintendoPreviewMap.ButtonTable(profileId);
        if (index < 0 || index >= table.Length) return null;
        return ValveRoleLabel(profileId, table[index]);
    }

    /// <summary>
    /// Same bounds rule as ValveLetteredLabel, but roles are named through the Nintendo role table.
    /// </summary>
    public static string? NintendoLetteredLabel(string? profileId, int index)
    {
        var table = NintendoPreviewMap.ButtonTable(profileId);
        if (index < 0 || index >= table.Length) return null;
        return NintendoRoleLabel(table[index]);
    }

    /// <summary>
    /// number is 1-based and is shifted to a zero-based table index. The Nintendo check runs first,
    /// then Valve, then the Extended_Button_Format fallback. The fallback also applies to a
    /// lettered profile whose index falls outside its table or whose role is unknown. For example,
    /// a non-lettered profile with number 12 formats 12.
    /// </summary>
    public static string RawButtonLabel(string? profileId, int number)
        => (IsNintendoLetteredProfile(profileId)
                ? NintendoLetteredLabel(profileId, number - 1)
                : null)
           ?? (IsValveLetteredProfile(profileId)
                ? ValveLetteredLabel(profileId, number - 1)
                : null)
           ?? string.Format(PadForge.Resources.Strings.Strings.Instance.Extended_Button_Format, number);

    /// <summary>
    /// Same resolution chain as RawButtonLabel, but it falls back to Macro_Btn_Format.
    /// FormatCustomButtons and the numbered table use it.
    /// </summary>
    public static string RawButtonShortLabel(string? profileId, int number)
        => (IsNintendoLetteredProfile(profileId)
                ? NintendoLetteredLabel(profileId, number - 1)
                : null)
           ?? (IsValveLetteredProfile(profileId)
                ? ValveLetteredLabel(profileId, number - 1)
                : null)
           ?? string.Format(PadForge.Resources.Strings.Strings.Instance.Macro_Btn_Format, number);

    // Masks are VirtualControllerButtons pass-through bits (also the
    // numbered-button bits the MacroButtonNumber numbering is built from).
    private static (string, ushort)[] BuildXboxDefs() =>
    [
        ("A", 0x1000), // A
        ("B", 0x2000), // B
        ("X", 0x4000), // X
        ("Y", 0x8000), // Y
        (PadForge.Resources.Strings.Strings.Instance.Btn_LeftShoulder, 0x0100),  // LB
        (PadForge.Resources.Strings.Strings.Instance.Btn_RightShoulder, 0x0200), // RB
        (PadForge.Resources.Strings.Strings.Instance.Btn_Back, 0x0020),         // Back
        (PadForge.Resources.Strings.Strings.Instance.Btn_Start, 0x0010),        // Start
        (PadForge.Resources.Strings.Strings.Instance.Btn_LeftStickButton, 0x0040),  // LS
        (PadForge.Resources.Strings.Strings.Instance.Btn_RightStickButton, 0x0080), // RS
        (PadForge.Resources.Strings.Strings.Instance.Btn_Guide, 0x0400), // Guide
        (PadForge.Resources.Strings.Strings.Instance.Btn_Up, 0x0001),   // Up
        (PadForge.Resources.Strings.Strings.Instance.Btn_Down, 0x0002), // Down
        (PadForge.Resources.Strings.Strings.Instance.Btn_Left, 0x0004), // Left
        (PadForge.Resources.Strings.Strings.Instance.Btn_Right, 0x0008),// Right
    ];

    /// <summary>
    /// Only this table carries the 0x0800 Touchpad entry; the Xbox and DS3 tables have no name for
    /// that bit.
    /// </summary>
    private static (string, ushort)[] BuildDS4Defs() =>
    [
        (PadForge.Resources.Strings.Strings.Instance.Btn_Cross, 0x1000),      // Cross (A)
        (PadForge.Resources.Strings.Strings.Instance.Btn_Circle, 0x2000),     // Circle (B)
        (PadForge.Resources.Strings.Strings.Instance.Btn_Square, 0x4000),   // Square (X)
        (PadForge.Resources.Strings.Strings.Instance.Btn_Triangle, 0x8000), // Triangle (Y)
        (PadForge.Resources.Strings.Strings.Instance.Btn_L1, 0x0100),       // L1 (LB)
        (PadForge.Resources.Strings.Strings.Instance.Btn_R1, 0x0200),       // R1 (RB)
        (PlayStationBack(false), 0x0020), // Share (Back)
        (PlayStationStart(false), 0x0010), // Options (Start)
        (PadForge.Resources.Strings.Strings.Instance.Btn_L3, 0x0040),       // L3 (LS)
        (PadForge.Resources.Strings.Strings.Instance.Btn_R3, 0x0080),       // R3 (RS)
        (PadForge.Resources.Strings.Strings.Instance.Btn_PS, 0x0400),      // PS (Guide)
        (PadForge.Resources.Strings.Strings.Instance.Btn_Touchpad, 0x0800),   // Touchpad
        (PadForge.Resources.Strings.Strings.Instance.Btn_Up, 0x0001),          // Up
        (PadForge.Resources.Strings.Strings.Instance.Btn_Down, 0x0002),        // Down
        (PadForge.Resources.Strings.Strings.Instance.Btn_Left, 0x0004),        // Left
        (PadForge.Resources.Strings.Strings.Instance.Btn_Right, 0x0008),       // Right
    ];

    /// <summary>
    /// Differs from the DS4 table in the Select/Start labels and in having no Touchpad entry.
    /// </summary>
    private static (string, ushort)[] BuildDS3Defs() =>
    [
        (PadForge.Resources.Strings.Strings.Instance.Btn_Cross, 0x1000),      // Cross
        (PadForge.Resources.Strings.Strings.Instance.Btn_Circle, 0x2000),     // Circle
        (PadForge.Resources.Strings.Strings.Instance.Btn_Square, 0x4000),   // Square
        (PadForge.Resources.Strings.Strings.Instance.Btn_Triangle, 0x8000), // Triangle
        (PadForge.Resources.Strings.Strings.Instance.Btn_L1, 0x0100),       // L1
        (PadForge.Resources.Strings.Strings.Instance.Btn_R1, 0x0200),       // R1
        (PlayStationBack(true), 0x0020), // Select → Back (mask 0x0020)
        (PlayStationStart(true), 0x0010), // Start  → Start (mask 0x0010)
        (PadForge.Resources.Strings.Strings.Instance.Btn_L3, 0x0040),       // L3
        (PadForge.Resources.Strings.Strings.Instance.Btn_R3, 0x0080),       // R3
        (PadForge.Resources.Strings.Strings.Instance.Btn_PS, 0x0400),      // PS (Guide)
        (PadForge.Resources.Strings.Strings.Instance.Btn_Up, 0x0001),          // Up
        (PadForge.Resources.Strings.Strings.Instance.Btn_Down, 0x0002),        // Down
        (PadForge.Resources.Strings.Strings.Instance.Btn_Left, 0x0004),        // Left
        (PadForge.Resources.Strings.Strings.Instance.Btn_Right, 0x0008),       // Right
    ];

    /// <summary>
    /// The first eleven entries list raw buttons 1 to 11 in exactly NumberedMaskOrder's sequence,
    /// so L(n) labels the mask that MaskFromNumber(n) returns. The d-pad keeps direction names.
    /// </summary>
    private static (string, ushort)[] BuildNumberedDefs(string? profileId)
    {
        // Captures profileId, so lettered profiles get letters and other profiles get numbered
        // labels.
        string L(int n) => RawButtonShortLabel(profileId, n);
        var s = PadForge.Resources.Strings.Strings.Instance;

        return
        [
            (L(1), 0x1000),
            (L(2), 0x2000),
            (L(3), 0x4000),
            (L(4), 0x8000),
            (L(5), 0x0100),
            (L(6), 0x0200),
            (L(7), 0x0020),
            (L(8), 0x0010),
            (L(9), 0x0040),
            (L(10), 0x0080),
            (L(11), 0x0400),
            (s.Btn_Up, 0x0001),
            (s.Btn_Down, 0x0002),
            (s.Btn_Left, 0x0004),
            (s.Btn_Right, 0x0008),
        ];
    }

    /// Bit pattern order is used for deterministic numbered display when a
    /// stored mask contains multiple numbered buttons.
    public static readonly ushort[] NumberedMaskOrder =
    [
        0x1000, 0x2000, 0x4000, 0x8000, // 1-4
        0x0100, 0x0200,                 // 5-6
        0x0020, 0x0010,                 // 7-8
        0x0040, 0x0080,                 // 9-10
        0x0400,                         // 11
    ];
}

// ═══════════════════════════════════════════════════════════════
//  MacroItemViewModels.cs — Wrappers for macro items
//  KeyDisplayItem, PointerModeCycleOption, LightbarModeCycleOption,
//  MacroTypeChoice
// ═══════════════════════════════════════════════════════════════

/// <summary>
/// Wrapper for a keyboard key in the macro key picker.
/// </summary>
public class KeyDisplayItem
{
    /// <summary>
    /// Both values are fixed at construction; the display name is supplied by the caller rather
    /// than derived from the key.
    /// </summary>
    public KeyDisplayItem(VirtualKey key, string displayName)
    {
        Key = key;
        DisplayName = displayName;
    }

    public VirtualKey Key { get; }

    public string DisplayName { get; }

    /// <summary>
    /// Controls that render items without a template show DisplayName instead of the type name.
    /// </summary>
    public override string ToString() => DisplayName;
}

/// <summary>
/// Observable wrapper for a pointer mode checkbox in the Move Pointer
/// popup's Cycle Through Modes section. Two-way bound to the parent
/// MacroAction's pointer cycle mode list via a checked-state mutation that
/// rewrites the stored CSV.
/// </summary>
public class PointerModeCycleOption : ObservableObject
{
    /// <summary>
    /// The parent action holds the real list; this option only reads and rewrites it.
    /// </summary>
    private readonly MacroAction _parent;

    /// <summary>
    /// Lets the owner raise IsChecked after the parent's list has changed elsewhere, since there is
    /// no stored value here to update.
    /// </summary>
    internal void RefreshCheckedState() => OnPropertyChanged(nameof(IsChecked));

    public string ModeName { get; }

    public string Label => MacroAction.PointerModeDisplayName(ModeName);

    public PointerModeCycleOption(MacroAction parent, string modeName)
    {
        _parent = parent;
        ModeName = modeName;
        // Subscribes to the static culture event so that Label is re-raised when the language
        // changes.
        PadForge.Resources.Strings.Strings.CultureChanged += OnCultureChanged;
    }

    private void OnCultureChanged() => OnPropertyChanged(nameof(Label));

    public bool IsChecked
    {
        // Parses again on every read and compares case-insensitively, so a stored "Mouse" still
        // checks a "mouse" option.
        get => _parent.ParsedPointerCycleModes().Contains(ModeName, StringComparer.OrdinalIgnoreCase);
        set
        {
            // Copies into a mutable list, so edits happen before the single write back to the
            // parent.
            var current = _parent.ParsedPointerCycleModes().ToList();
            bool wasIn = current.Contains(ModeName, StringComparer.OrdinalIgnoreCase);

            // A new mode is appended after existing entries. When the list already matches the
            // requested state, the method returns early, which skips both the write and the
            // notification.
            if (value && !wasIn)
                current.Add(ModeName);
            else if (!value && wasIn)
                current.RemoveAll(m => string.Equals(m, ModeName, StringComparison.OrdinalIgnoreCase));
            else
                return;

            // The whole list is written back in one call, not added or removed one entry at a
            // time.
            _parent.WritePointerCycleCsv(current);

            // Raised after the write so the getter's re-parse sees the updated list.
            OnPropertyChanged(nameof(IsChecked));
        }
    }
}

/// <summary>
/// Observable wrapper for a lightbar mode checkbox in the Change Lightbar
/// popup's Cycle Through Modes section. Two-way bound to the parent
/// MacroAction's LightbarCycleModesCsv via a checked-state mutation that
/// rewrites the CSV from the set of selected modes.
/// </summary>
public class LightbarModeCycleOption : ObservableObject
{
    /// <summary>
    /// As with the pointer option, the parent action's CSV is the only stored state.
    /// </summary>
    private readonly MacroAction _parent;

    /// <summary>
    /// Lets the owner re-raise IsChecked after the CSV has changed elsewhere.
    /// </summary>
    internal void RefreshCheckedState() => OnPropertyChanged(nameof(IsChecked));

    public LightbarMode Mode { get; }

    public string Label => MacroAction.LightbarModeDisplayName(Mode);

    public LightbarModeCycleOption(MacroAction parent, LightbarMode mode)
    {
        _parent = parent;
        Mode = mode;
        // Static event subscription, so Label follows language changes.
        PadForge.Resources.Strings.Strings.CultureChanged += OnCultureChanged;
    }

    private void OnCultureChanged() => OnPropertyChanged(nameof(Label));

    public bool IsChecked
    {
        get
        {
            // Matches tokens as integers against the enum value and skips tokens that don't parse.
            // For example, "0, 2,x" with Mode equal to 2 reads as checked. A null or empty CSV
            // means nothing is checked.
            var csv = _parent.LightbarCycleModesCsv;
            if (string.IsNullOrEmpty(csv)) return false;
            int modeInt = (int)Mode;
            foreach (var t in csv.Split(','))
                if (int.TryParse(t.Trim(), out int v) && v == modeInt)
                    return true;
            return false;
        }
        set
        {
            // Rebuilds the selection as a set. This drops unparsable tokens, values not defined in
            // LightbarMode, and duplicates before the mode is added or removed.
            var csv = _parent.LightbarCycleModesCsv ?? string.Empty;
            var set = new HashSet<LightbarMode>();
            foreach (var t in csv.Split(','))
                if (int.TryParse(t.Trim(), out int v) && Enum.IsDefined(typeof(LightbarMode), v))
                    set.Add((LightbarMode)v);

            // Unlike the pointer option, there is no early return: the CSV is rewritten even when
            // the state does not change.
            if (value)
                set.Add(Mode);
            else
                set.Remove(Mode);

            // The parent receives the whole set and produces the stored CSV from it.
            _parent.WriteCycleCsv(set);

            OnPropertyChanged(nameof(IsChecked));
        }
    }
}

/// <summary>
/// Item for a macro type choice in the action-type picker popup.
/// Carries type identity (not display label) to survive culture changes.
/// </summary>
public sealed class MacroTypeChoice
{
    /// <summary>
    /// Type is the identity the picker acts on; Label, Category and Tooltip are display text set
    /// through init, with no constructor requiring them.
    /// </summary>
    public MacroActionType Type { get; init; }
    public string Label { get; init; }
    public string Category { get; init; }
    public string Tooltip { get; init; }  // short hint shown on hover
}
