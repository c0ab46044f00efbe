namespace PadForge.Models2D;

/// <summary>
/// For the lettered controller profiles: the preview control (the 2D layouts' target name) each raw
/// button index and raw axis index of the profile drives. The Switch Pro Controller's order is its
/// shipped HIDMaestro profile's: B, A, Y, X, L, R, ZL, ZR, Minus, Plus, the stick clicks, Home and
/// Capture, with the sticks on the first four axes and digital triggers. A profile whose order no
/// file gives is not mapped: an empty table and no axes.
/// </summary>
public static class NintendoPreviewMap
{
    /// <summary>The controller family a profile belongs to.</summary>
    public enum Family
    {
        None,
        SwitchPro,
        Switch2Pro,
        SteamController,
    }

    private static readonly string[] s_switchProButtons =
    [
        "ButtonB", "ButtonA", "ButtonY", "ButtonX",
        "LeftShoulder", "RightShoulder", "LeftTrigger", "RightTrigger",
        "ButtonBack", "ButtonStart", "LeftThumbButton", "RightThumbButton",
        "ButtonGuide", "ButtonShare",
    ];

    private static readonly string[] s_switchProAxes =
    [
        "LeftThumbAxisX", "LeftThumbAxisY", "RightThumbAxisX", "RightThumbAxisY",
    ];

    /// <summary>The family of a profile id; None for an empty id or one of no known family.</summary>
    public static Family FamilyOf(string? profileId)
    {
        if (string.IsNullOrEmpty(profileId)) return Family.None;
        if (string.Equals(profileId, "switch-pro", StringComparison.OrdinalIgnoreCase)
            || string.Equals(profileId, "switch-pro-usb", StringComparison.OrdinalIgnoreCase))
            return Family.SwitchPro;
        if (profileId.StartsWith("switch2-pro", StringComparison.OrdinalIgnoreCase))
            return Family.Switch2Pro;
        return Family.None;
    }

    /// <summary>True for a profile of a Valve controller family.</summary>
    public static bool IsValve(string? profileId) => FamilyOf(profileId) == Family.SteamController;

    /// <summary>The preview control of each raw button index, in index order; empty when the profile is not mapped.</summary>
    public static string[] ButtonTable(string? profileId)
        => FamilyOf(profileId) == Family.SwitchPro ? s_switchProButtons : [];

    /// <summary>How many raw buttons the profile's table names.</summary>
    public static int ButtonCount(string? profileId) => ButtonTable(profileId).Length;

    /// <summary>The raw button index that drives a preview control, or -1.</summary>
    public static int IndexOf(string? profileId, string role) => Array.IndexOf(ButtonTable(profileId), role);

    /// <summary>
    /// The preview control a raw recording target drives: "RawButton" or "RawAxis" followed by the
    /// raw index ("RawButton1" is the profile's second raw button). Null for another target, an
    /// index the profile's table does not name, or a profile that is not mapped.
    /// </summary>
    public static string? ToPreview(string? recordingTarget, string? profileId)
    {
        if (string.IsNullOrEmpty(recordingTarget)) return null;
        if (TryIndex(recordingTarget, "RawButton", out int button))
        {
            var table = ButtonTable(profileId);
            return button < table.Length ? table[button] : null;
        }
        if (TryIndex(recordingTarget, "RawAxis", out int axis))
            return FamilyOf(profileId) == Family.SwitchPro && axis < s_switchProAxes.Length ? s_switchProAxes[axis] : null;
        return null;
    }

    private static bool TryIndex(string target, string prefix, out int index)
    {
        index = -1;
        return target.StartsWith(prefix, StringComparison.Ordinal)
               && int.TryParse(target.AsSpan(prefix.Length), System.Globalization.NumberStyles.None,
                   System.Globalization.CultureInfo.InvariantCulture, out index);
    }

    /// <summary>The raw axis index that drives a preview axis ("LeftThumbAxisX", "LeftTrigger", …), or -1 when the profile has none.</summary>
    public static int AxisIndexOf(string? profileId, string axis)
        => FamilyOf(profileId) == Family.SwitchPro ? Array.IndexOf(s_switchProAxes, axis) : -1;
}
