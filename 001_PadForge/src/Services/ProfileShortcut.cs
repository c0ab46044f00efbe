using PadForge.Engine;

namespace PadForge.Services;

/// <summary>
/// A shortcut of the Profiles page: an input (a button, hat direction or axis as the recorder
/// names it) on one device, or on any device when <see cref="Device"/> is empty, and what it
/// does; <see cref="ProfileId"/> is the profile a Specific shortcut switches to. The settings
/// keep it as the page lists it: "Mode | Input | Device" with " | profile id" for Specific.
/// </summary>
public sealed record ProfileShortcut(SwitchProfileMode Mode, string Input, Guid Device, string? ProfileId = null)
{
    /// <summary>What the device part says when the shortcut reads every device.</summary>
    public const string AnyDevice = "Any";

    private const string Separator = " | ";

    public override string ToString()
    {
        string text = string.Join(Separator, Mode, Input, Device == Guid.Empty ? AnyDevice : Device.ToString());
        return Mode == SwitchProfileMode.Specific ? text + Separator + ProfileId : text;
    }

    /// <summary>The shortcut a text of <see cref="ToString"/> names, or null when it names none.</summary>
    public static ProfileShortcut? Parse(string? text)
    {
        var parts = (text ?? "").Split(Separator);
        if (parts.Length < 3 || !Enum.TryParse(parts[0], out SwitchProfileMode mode) || !Enum.IsDefined(mode)
            || string.IsNullOrWhiteSpace(parts[1])) return null;
        Guid device = Guid.Empty;
        if (parts[2] != AnyDevice && !Guid.TryParse(parts[2], out device)) return null;
        return new ProfileShortcut(mode, parts[1], device, parts.Length > 3 ? parts[3] : null);
    }
}
