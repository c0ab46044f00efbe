using System.Globalization;
using PadForge.Common.Input.Macro;
using PadForge.Resources.Strings;

namespace PadForge.ViewModels;

/// <summary>One parsed segment of a key-cycle <c>StepsText</c> line. See <see cref="CycleStepPart.TryParse"/>.</summary>
public readonly struct CycleStepPart
{
    /// <summary>Kind letter: <c>B</c>, <c>H</c>, <c>K</c>, <c>M</c>, <c>W</c> or <c>A</c>.</summary>
    public char Kind { get; }

    /// <summary>The number after the kind letter.</summary>
    public int Value { get; }

    /// <summary>Axis reading (after a third <c>:</c>). Always 0 for non-axis parts.</summary>
    public short Value2 { get; }

    /// <summary>Create a part.</summary>
    public CycleStepPart(char kind, int value, short value2 = 0)
    {
        Kind = kind;
        Value = value;
        Value2 = value2;
    }

    /// <summary>
    /// Parse one segment (e.g. <c>B:12</c>, <c>A:0:-32768</c>), returning false when malformed.
    /// </summary>
    /// <param name="text">Segment text (one line of <c>StepsText</c>).</param>
    /// <param name="part">The parsed segment, when this returns true.</param>
    /// <returns><c>true</c> when <paramref name="text"/> is well-formed; otherwise <c>false</c>.</returns>
    public static bool TryParse(string? text, out CycleStepPart part)
    {
        part = default;
        // Null or blank text yields a single part and is rejected by the length check below.
        var parts = (text ?? "").Trim().Split(':');
        if (parts.Length < 2 || parts[0].Length != 1)
            return false;
        // The kind letter is matched case-insensitively, so "b:3" is stored with kind 'B'.
        char kind = char.ToUpperInvariant(parts[0][0]);
        // The invariant culture keeps parsing the same on every machine. The value is parsed
        // before the kind is checked, so a bad number fails whatever the letter.
        if (!int.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out var value))
            return false;
        switch (kind)
        {
            case 'B' or 'H' or 'K' or 'M' or 'W':
                // Extra segments are rejected rather than ignored; "B:12:0" is malformed.
                if (parts.Length != 2)
                    return false;
                part = new CycleStepPart(kind, value);
                return true;
            case 'A':
                // An axis part needs exactly three segments, and its reading must fit a short.
                // "A:0:-32768" parses; "A:0:40000" fails instead of clamping.
                if (parts.Length != 3
                    || !short.TryParse(parts[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out var value2))
                    return false;
                part = new CycleStepPart(kind, value, value2);
                return true;
            default:
                return false;
        }
    }
}

/// <summary>A disconnect target in the macro's disconnect-devices picker: a device identified by
/// its PadForge device guid, with a friendly name.</summary>
public class MacroDisconnectDeviceOption
{
    /// <summary>PadForge device guid for this row.</summary>
    public Guid Guid { get; set; }

    /// <summary>Display name shown in the picker.</summary>
    public string Name { get; set; } = string.Empty;
}

/// <summary>
/// Display names for <see cref="MacroAxisTarget"/>.
/// </summary>
public static class MacroAxisTargetNames
{
    /// <summary>
    /// Friendly display name.
    /// </summary>
    /// <param name="target">The axis target to name.</param>
    /// <returns>The localized display name for <paramref name="target"/>.</returns>
    public static string DisplayName(this MacroAxisTarget target)
    {
        return target switch
        {
            MacroAxisTarget.LeftStickX => Strings.Instance.MacroAxis_XAxis,
            MacroAxisTarget.LeftStickY => Strings.Instance.MacroAxis_YAxis,
            MacroAxisTarget.RightStickX => Strings.Instance.MacroAxis_XRotation,
            MacroAxisTarget.RightStickY => Strings.Instance.MacroAxis_YRotation,
            MacroAxisTarget.LeftTrigger => Strings.Instance.MacroAxis_ZAxis,
            MacroAxisTarget.RightTrigger => Strings.Instance.MacroAxis_ZRotation,
            _ when target.PressureIndex() >= 0 => PressureName(target.PressureIndex()),
            _ => target.ToString(),
        };
    }

    /// <summary>
    /// The pressure-button index (0..9) when this target is a pressure, or -1 otherwise.
    /// </summary>
    /// <param name="target">The axis target to test.</param>
    /// <returns>The pressure index, or <c>-1</c> when not a pressure target.</returns>
    public static int PressureIndex(this MacroAxisTarget target)
    {
        // Underlying values 7..16 are the ten pressure buttons, shifted to 0..9: value 7 gives 0
        // and value 16 gives 9. Renumbering MacroAxisTarget moves this window.
        return (int)target is >= 7 and <= 16
            ? (int)target - 7
            : -1;
    }

    /// <summary>
    /// Localized "<c>{0} Pressure</c>" name for a pressure index (0..9).
    /// </summary>
    /// <param name="index">Pressure index in the range <c>0..9</c>.</param>
    /// <returns>The localized pressure display name.</returns>
    public static string PressureName(int index)
    {
        // An index outside 0..9 does not throw; it formats with an empty button name.
        return string.Format(Strings.Instance.DevObj_Pressure_Format, PressureButtonName(index));
    }

    // Face names in the DS4 layout.
    private static string PressureButtonName(int index) => index switch
    {
        0 => "✕",
        1 => "○",
        2 => "◻",
        3 => "△",
        4 => "L1",
        5 => "R1",
        6 => Strings.Instance.Btn_DPadUp,
        7 => Strings.Instance.Btn_DPadDown,
        8 => Strings.Instance.Btn_DPadLeft,
        9 => Strings.Instance.Btn_DPadRight,
        _ => string.Empty,
    };
}

/// <summary>
/// Shared localized labels for the pressure-button faces. Re-fires <c>PropertyChanged(null)</c> when the
/// localized strings change so the labels refresh.
/// </summary>
public sealed class MacroPressureLabels : System.ComponentModel.INotifyPropertyChanged
{
    private MacroPressureLabels()
    {
        // This is a single instance behind a private constructor, so there is one subscription for
        // the process lifetime. A null property name makes bindings re-read all ten labels after a
        // language change.
        Strings.Instance.PropertyChanged += (_, _) => PropertyChanged?.Invoke(this,
            new System.ComponentModel.PropertyChangedEventArgs(null));
    }

    public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;
    /// <summary>
    /// Property names follow the Xbox layout, but the labels come from the DS4 face names at
    /// indices 0..9.
    /// </summary>
    public string ButtonA => MacroAxisTargetNames.PressureName(0);
    public string ButtonB => MacroAxisTargetNames.PressureName(1);
    public string ButtonX => MacroAxisTargetNames.PressureName(2);
    public string ButtonY => MacroAxisTargetNames.PressureName(3);
    public string LeftShoulder => MacroAxisTargetNames.PressureName(4);
    public string RightShoulder => MacroAxisTargetNames.PressureName(5);
    public string DPadUp => MacroAxisTargetNames.PressureName(6);
    public string DPadDown => MacroAxisTargetNames.PressureName(7);
    public string DPadLeft => MacroAxisTargetNames.PressureName(8);
    public string DPadRight => MacroAxisTargetNames.PressureName(9);
    public static MacroPressureLabels Instance { get; } = new();
}
