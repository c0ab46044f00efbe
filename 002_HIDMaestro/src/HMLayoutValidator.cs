using System.Collections.Generic;
using HIDMaestro.Internal;

namespace HIDMaestro;

/// <summary>
/// Checks a layout description against the rules its records cannot carry, and spells the paths
/// its messages name ("layout/faceButtons[2].index: …").
/// </summary>
public static class HMLayoutValidator
{
    /// <summary>
    /// A member step appended to <paramref name="path"/>: ".name" for a plain name,
    /// "['name']" for any other.
    /// </summary>
    public static string Member(string path, string name) => FormException.Member(path, name);

    /// <summary>
    /// Throws <see cref="HMLayoutValidationException"/> at the first button or hat index that is
    /// below 0 or that two bindings of the layout share.
    /// </summary>
    public static void Validate(HMLayout layout)
    {
        var seen = new Dictionary<int, string>();
        void Button(string path, int index)
        {
            if (index < 0)
                throw new HMLayoutValidationException($"layout/{path}: a button index is 0 or more.");
            if (!seen.TryAdd(index, path))
                throw new HMLayoutValidationException($"layout/{path}: button {index} is already bound at {seen[index]}.");
        }
        void Buttons(string name, IReadOnlyList<HMButtonBinding>? list)
        {
            for (int i = 0; i < (list?.Count ?? 0); i++)
                if (list![i] is { } b) Button($"{name}[{i}].index", b.Index);
        }
        switch (layout)
        {
            case HMGamepadLayout g:
                Buttons("faceButtons", g.FaceButtons);
                Buttons("shoulderButtons", g.ShoulderButtons);
                Buttons("systemButtons", g.SystemButtons);
                Buttons("extraButtons", g.ExtraButtons);
                break;
            case HMJoystickLayout j:
                Buttons("stickButtons", j.StickButtons);
                Buttons("baseButtons", j.BaseButtons);
                break;
            case HMFlightStickLayout f: Buttons("buttons", f.Buttons); break;
            case HMHotasLayout h: Buttons("buttons", h.Buttons); break;
            case HMWheelLayout w: Buttons("buttons", w.Buttons); break;
            case HMArcadeStickLayout a: Buttons("buttons", a.Buttons); break;
            case HMDancePadLayout d:
                Buttons("panels", d.Panels);
                Buttons("systemButtons", d.SystemButtons);
                break;
            case HMGuitarLayout gt:
                Buttons("frets", gt.Frets);
                Buttons("soloFrets", gt.SoloFrets);
                Buttons("systemButtons", gt.SystemButtons);
                break;
            case HMMotionWandLayout m: Buttons("buttons", m.Buttons); break;
            case HMRemoteLayout r: Buttons("buttons", r.Buttons); break;
            case HMControllerAdapterLayout c: Buttons("buttons", c.Buttons); break;
        }
    }
}
