/*
 * Describes the trigger effect modes a macro action can send and, for each mode, the parameters it
 * asks for, with a label, allowed range and starting value. Names and labels are stored as
 * functions that read Strings.Instance on every access, and the catalog re-raises Display on each
 * kind whenever that object reports a change. Find looks a mode up by number and Defaults turns
 * its parameters into a starter array. Encode hands mode and values to GameModProtocol to fill an
 * 11-byte block. FormatValues and ParseValues convert value arrays to and from invariant
 * comma-separated text.
 */
using System.ComponentModel;
using System.Globalization;

using PadForge.Common.Input;
using PadForge.Resources.Strings;

namespace PadForge.ViewModels;

/// <summary>One value the trigger effect's editor asks for, with the range
/// the toggle accepts.</summary>
public sealed class TriggerEffectParameter(Func<string> label, int min, int max, int value)
{
    /// <summary>
    /// Evaluated on every read, so the label follows the current language without rebuilding the
    /// parameter.
    /// </summary>
    public string Label => label();
    public int Min { get; } = min;
    public int Max { get; } = max;
    /// <summary>
    /// Taken from the constructor's value argument and copied out by Defaults as the starter value.
    /// </summary>
    public int Default { get; } = value;
}

/// <summary>
/// A trigger mode the macro action can send, identified by its mode number.
/// Its display names are localized, and the list re-titles itself when the
/// language changes.
/// </summary>
public sealed class TriggerEffectKind(int mode, Func<string> name, params TriggerEffectParameter[] parameters) : INotifyPropertyChanged
{
    public int Mode { get; } = mode;
    public string Display => name();
    /// <summary>
    /// A null array passed explicitly becomes empty, so callers can read Length without a null
    /// check.
    /// </summary>
    public TriggerEffectParameter[] Parameters { get; } = parameters ?? [];

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Only Display is announced, because Mode and Parameters are fixed once built.
    /// </summary>
    internal void RaiseDisplayChanged() => PropertyChanged?.Invoke(this, new(nameof(Display)));

    public override string ToString() => Display;
}

public static class TriggerEffectCatalog
{
    /// <summary>
    /// These numbers are passed unchanged to GameModProtocol.TryEncodeTrigger. The constants name
    /// Off and the modes that have parameter editors, while the presets at the end of Build use
    /// bare numbers.
    /// </summary>
    public const int OffMode = 0;
    public const int ResistanceMode = 13;
    public const int WeaponMode = 16;
    public const int VibrationMode = 17;
    public const int BowMode = 14;
    public const int GallopingMode = 15;
    public const int MachineMode = 18;
    public const int SlopeFeedbackMode = 24;
    public const int MultiplePositionFeedbackMode = 25;
    public const int MultiplePositionVibrationMode = 26;

    /// <summary>
    /// Short factory that keeps the Build table compact.
    /// </summary>
    private static TriggerEffectParameter P(Func<string> label, int min, int max, int value) => new(label, min, max, value);

    /// <summary>
    /// Methods rather than cached strings, passed as Func&lt;string&gt; so each read picks up the
    /// current language.
    /// </summary>
    private static string StartZone() => Strings.Instance.MacroAction_TriggerEffect_StartZone;
    private static string EndZone() => Strings.Instance.MacroAction_TriggerEffect_EndZone;
    private static string Strength() => Strings.Instance.Pad_AT_Strength;
    private static string Frequency() => Strings.Instance.Pad_AT_Frequency;

    /// <summary>
    /// Makes exactly ten zone parameters, each ranging 0 to 8, and takes each default from values
    /// in order. Values therefore needs at least ten entries.
    /// </summary>
    private static TriggerEffectParameter[] Zones(int[] values)
    {
        var parameters = new TriggerEffectParameter[10];
        for (int i = 0; i < 10; i++)
        {
            // Copied into a per-iteration local so each label lambda captures its own number;
            // capturing the shared for-loop variable would label every zone 11. The first zone, at
            // i = 0, shows 1.
            int zone = i + 1;
            parameters[i] = P(() => string.Format(CultureInfo.CurrentCulture, Strings.Instance.MacroAction_TriggerEffect_Zone_Format, zone), 0, 8, values[i]);
        }
        return parameters;
    }

    private static IReadOnlyList<TriggerEffectKind> Build()
    {
        var vibrationParameters = new List<TriggerEffectParameter>
        {
            P(Frequency, 1, 255, 20),
        };
        // Frequency comes first and the ten zones follow, giving eleven parameters with defaults
        // 20,0,0,0,4,4,6,6,8,8,8.
        vibrationParameters.AddRange(Zones([0, 0, 0, 4, 4, 6, 6, 8, 8, 8]));

        // List order is the order the editor shows, not mode-number order; for example, mode 10
        // sits between modes 3 and 4.
        var kinds = new List<TriggerEffectKind>
        {
            new(OffMode, () => Strings.Instance.MacroAction_TriggerEffect_Off),
            new(ResistanceMode, () => Strings.Instance.Pad_AT_Feedback,
                P(StartZone, 0, 9, 3), P(Strength, 1, 8, 6)),
            new(WeaponMode, () => Strings.Instance.Pad_AT_Weapon,
                P(StartZone, 2, 7, 3), P(EndZone, 3, 8, 6), P(Strength, 1, 8, 8)),
            new(VibrationMode, () => Strings.Instance.Pad_AT_Vibration,
                P(StartZone, 0, 9, 0), P(Strength, 1, 8, 8), P(Frequency, 1, 255, 30)),
            new(BowMode, () => Strings.Instance.MacroAction_TriggerEffect_Bow,
                P(StartZone, 0, 7, 1), P(EndZone, 1, 8, 6), P(Strength, 1, 8, 6), P(() => Strings.Instance.MacroAction_TriggerEffect_SnapStrength, 1, 8, 8)),
            new(GallopingMode, () => Strings.Instance.MacroAction_TriggerEffect_Galloping,
                P(StartZone, 0, 8, 0), P(EndZone, 1, 9, 9), P(() => Strings.Instance.MacroAction_TriggerEffect_FirstFoot, 0, 6, 2),
                P(() => Strings.Instance.MacroAction_TriggerEffect_SecondFoot, 1, 7, 5), P(Frequency, 1, 255, 8)),
            new(MachineMode, () => Strings.Instance.MacroAction_TriggerEffect_Machine,
                P(StartZone, 0, 8, 1), P(EndZone, 1, 9, 9), P(() => Strings.Instance.MacroAction_TriggerEffect_StrengthA, 0, 7, 2),
                P(() => Strings.Instance.MacroAction_TriggerEffect_StrengthB, 0, 7, 6), P(Frequency, 1, 255, 10), P(() => Strings.Instance.MacroAction_TriggerEffect_Period, 0, 255, 4)),
            new(SlopeFeedbackMode, () => Strings.Instance.Pad_AT_Slope,
                P(StartZone, 0, 8, 0), P(EndZone, 1, 9, 9), P(() => Strings.Instance.MacroAction_TriggerEffect_StartStrength, 1, 8, 1), P(() => Strings.Instance.MacroAction_TriggerEffect_EndStrength, 1, 8, 8)),
            new(MultiplePositionFeedbackMode, () => Strings.Instance.Pad_AT_MultiPosFeedback, Zones([0, 0, 2, 3, 4, 5, 6, 7, 8, 8])),
            new(MultiplePositionVibrationMode, () => Strings.Instance.Pad_AT_MultiPosVibration, vibrationParameters.ToArray()),
            new(1, () => "GameCube"),
            new(2, () => Strings.Instance.MacroAction_TriggerEffect_VerySoft),
            new(3, () => Strings.Instance.MacroAction_TriggerEffect_Soft),
            new(10, () => Strings.Instance.MacroAction_TriggerEffect_Medium),
            new(4, () => Strings.Instance.MacroAction_TriggerEffect_Hard),
            new(5, () => Strings.Instance.MacroAction_TriggerEffect_VeryHard),
            new(6, () => Strings.Instance.MacroAction_TriggerEffect_Hardest),
            new(7, () => Strings.Instance.MacroAction_TriggerEffect_Rigid),
            new(9, () => Strings.Instance.MacroAction_TriggerEffect_Choppy),
            new(11, () => Strings.Instance.MacroAction_TriggerEffect_VibratePulse),
        };
        // Fires on any property change of Strings.Instance, re-raising Display on all kinds in the
        // list.
        Strings.Instance.PropertyChanged += delegate
        {
            foreach (var kind in kinds)
                kind.RaiseDisplayChanged();
        };
        return kinds;
    }

    /// <summary>The catalog, in the order the editor lists it.</summary>
    public static IReadOnlyList<TriggerEffectKind> Kinds { get; } = Build();

    /// <summary>
    /// Linear scan returning the first kind with that mode. Numbers not in the list, such as 8 or
    /// 12, give null.
    /// </summary>
    public static TriggerEffectKind? Find(int mode)
    {
        foreach (var kind in Kinds)
            if (kind.Mode == mode) return kind;
        return null;
    }

    /// <summary>A starter value for each of a mode's parameters.</summary>
    public static int[] Defaults(int mode)
    {
        var kind = Find(mode);
        // An unknown mode yields an empty array, and so do the preset modes built without
        // parameters. For example, Defaults(13) returns [3, 6].
        if (kind is null) return [];
        var values = new int[kind.Parameters.Length];
        for (int i = 0; i < values.Length; i++)
            values[i] = kind.Parameters[i].Default;
        return values;
    }

    /// <summary>Builds the 11-byte trigger block the toggle takes, or null when
    /// the mode's values fail its own ranges.</summary>
    public static byte[]? Encode(int mode, int[] values)
    {
        // A fresh block is allocated on each call and a null values array is passed as empty. The
        // block is returned only when TryEncodeTrigger reports success; otherwise the result is
        // null.
        var block = new byte[11];
        return GameModProtocol.TryEncodeTrigger(mode, values ?? [], block) ? block : null;
    }

    /// <summary>The stored form of a mode's parameters — a comma-separated list,
    /// kept invariant so the saved profile does not change with the language.</summary>
    internal static string FormatValues(int[] values) =>
        values is { Length: > 0 } ? string.Join(",", Array.ConvertAll(values, v => v.ToString(CultureInfo.InvariantCulture))) : string.Empty;

    /// <summary>Reads a stored value list back, ignoring anything that is not a
    /// number rather than failing the whole action.</summary>
    internal static int[] ParseValues(string? csv)
    {
        // Null, empty or whitespace-only text reads back as no values.
        if (string.IsNullOrWhiteSpace(csv)) return [];
        // For example, " 3, x,,6 " splits into "3", "x" and "6" and gives [3, 6]. Because bad
        // entries are dropped rather than kept as placeholders, later values move down an index.
        var parts = csv.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        var values = new List<int>(parts.Length);
        foreach (var part in parts)
            if (int.TryParse(part, NumberStyles.Integer, CultureInfo.InvariantCulture, out int value))
                values.Add(value);
        return values.ToArray();
    }
}
