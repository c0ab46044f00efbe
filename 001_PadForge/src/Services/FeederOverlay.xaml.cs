/*
 * Builds a display pose, meaning lit control names plus triggers in 0..1 and sticks in -1..1, from
 * either a normalized gamepad or a raw HID state, and turns it into a "state" message object.
 * FromGamepad reads fixed button masks and flag properties. FromRaw instead uses the profile's
 * button table and axis indices from NintendoPreviewMap, and falls back to the POV hat for the
 * d-pad when the table has no d-pad buttons.
 */
using PadForge.Engine;

namespace PadForge.Services;

/// <summary>Lit-control names + the four analogue axes for one profile, the wire
/// format of the <c>state</c> message.</summary>
internal sealed class DisplayPose
{
    /// <summary>Names of the lit (pressed) controls.</summary>
    public IReadOnlyList<string> Lit { get; init; } = Array.Empty<string>();
    /// <summary>
    /// Trigger pulls, 0 for released up to 1 for full.
    /// </summary>
    public double LeftTrigger { get; init; }
    public double RightTrigger { get; init; }
    /// <summary>
    /// Stick axes, each -1..1 as produced by Stick.
    /// </summary>
    public double LeftX { get; init; }
    public double LeftY { get; init; }
    public double RightX { get; init; }
    public double RightY { get; init; }

    /// <summary>Signed 16-bit thumbstick reading to -1..1 (full negative range when negative).</summary>
    internal static double Stick(short v) => v >= 0 ? v / 32767d : v / 32768d;

    /// <summary>From a normalized gamepad state.</summary>
    public static DisplayPose FromGamepad(Gamepad gp)
    {
        var lit = new List<string>(8);
        // Local helper closing over gp and lit; it adds the name only when that mask bit is
        // pressed.
        void Bit(ushort mask, string target)
        {
            if (gp.IsButtonPressed(mask))
                lit.Add(target);
        }

        Bit(0x1000, "ButtonA");
        Bit(0x2000, "ButtonB");
        Bit(0x4000, "ButtonX");
        Bit(0x8000, "ButtonY");
        Bit(0x0100, "LeftShoulder");
        Bit(0x0200, "RightShoulder");
        Bit(0x0020, "ButtonBack");
        Bit(0x0010, "ButtonStart");
        Bit(0x0040, "LeftThumbButton");
        Bit(0x0080, "RightThumbButton");
        Bit(0x0400, "ButtonGuide");
        Bit(0x0001, "DPadUp");
        Bit(0x0002, "DPadDown");
        Bit(0x0004, "DPadLeft");
        Bit(0x0008, "DPadRight");
        // These controls are separate flags on the gamepad rather than bits of the button mask.
        if (gp.Share)
            lit.Add("ButtonShare");
        if (gp.MicMute)
            lit.Add("ButtonMute");
        if (gp.LeftPaddle)
            lit.Add("LeftPaddle");
        if (gp.RightPaddle)
            lit.Add("RightPaddle");
        if (gp.LeftFunction)
            lit.Add("LeftFunction");
        if (gp.RightFunction)
            lit.Add("RightFunction");

        // Triggers divide by 65535, so 65535 reads 1.0. Stick maps -32768 to -1.0 and 32767 to
        // 1.0.
        return new DisplayPose
        {
            Lit = lit,
            LeftTrigger = gp.LeftTrigger / 65535d,
            RightTrigger = gp.RightTrigger / 65535d,
            LeftX = Stick(gp.ThumbLX),
            LeftY = Stick(gp.ThumbLY),
            RightX = Stick(gp.ThumbRX),
            RightY = Stick(gp.ThumbRY),
        };
    }

    /// <summary>
    /// From a raw HID state. Lit buttons come from
    /// <see cref="PadForge.Models2D.NintendoPreviewMap.ButtonTable"/>, the profile's
    /// control name per raw button index; axes come from the profile's axis indices.
    /// </summary>
    public static DisplayPose FromRaw(RawHidState raw, string profileId)
    {
        // Gives 0 when there are no axes or the index is negative or past the end, so an unmapped
        // axis reads centred.
        short Ax(int o) => raw.Axes != null && o >= 0 && o < raw.Axes.Length ? raw.Axes[o] : (short)0;
        // Shifts the signed axis into 0..1: -32768 gives 0, 32767 gives 1, and 0 gives about 0.5.
        double Trig(int p) =>
            raw.Axes != null && p >= 0 && p < raw.Axes.Length ? (raw.Axes[p] + 32768d) / 65535d : 0;
        // short.MinValue has no positive counterpart, so it becomes short.MaxValue rather than
        // wrapping back to MinValue.
        static short FlipY(short v) => v == short.MinValue ? short.MaxValue : (short)-v;

        var lit = new List<string>(8);
        var map = PadForge.Models2D.NintendoPreviewMap.ButtonTable(profileId);
        bool dpadDedicated = false;
        bool ltLit = false, rtLit = false;
        // On the Steam Controller family the right touchpad click also lights the right thumb button.
        bool triggerOverloadsThumb = PadForge.Models2D.NintendoPreviewMap.FamilyOf(profileId)
            == PadForge.Models2D.NintendoPreviewMap.Family.SteamController;
        for (int i = 0; i < map.Length; i++)
        {
            string n = map[i];
            // Checked before the pressed test, so a table naming any d-pad direction disables the
            // hat path even when nothing is pressed.
            if (n is "DPadUp" or "DPadDown" or "DPadLeft" or "DPadRight")
                dpadDedicated = true;
            if (!raw.IsButtonPressed(i) || string.IsNullOrEmpty(n))
                continue;
            // Trigger buttons are not added to lit; they only feed the fallback value when the
            // profile has no trigger axis.
            if (n == "LeftTrigger")
                ltLit = true;
            else if (n == "RightTrigger")
                rtLit = true;
            else if (n == "RightTouchpadClick")
            {
                lit.Add(n);
                if (triggerOverloadsThumb)
                    lit.Add("RightThumbButton");
            }
            else
                lit.Add(n);
        }
        // The d-pad comes either as dedicated buttons or only as the POV hat.
        if (!dpadDedicated)
        {
            // -1 means no hat; a negative hat reading is treated the same way.
            int pov = raw.Povs is { Length: > 0 } pv ? raw.Povs[0] : -1;
            if (pov >= 0)
            {
                // Hat values run clockwise in hundredths of a degree: 0 lights only Up, 4500
                // lights Up and Right, 9000 only Right, 22500 Down and Left.
                if (pov > 27000 || pov < 9000) lit.Add("DPadUp");
                if (pov > 0 && pov < 18000) lit.Add("DPadRight");
                if (pov > 9000 && pov < 27000) lit.Add("DPadDown");
                if (pov > 18000 && pov < 36000) lit.Add("DPadLeft");
            }
        }

        // A negative index means the profile has no analogue axis for that trigger.
        int ltPos = PadForge.Models2D.NintendoPreviewMap.AxisIndexOf(profileId, "LeftTrigger");
        int rtPos = PadForge.Models2D.NintendoPreviewMap.AxisIndexOf(profileId, "RightTrigger");
        return new DisplayPose
        {
            Lit = lit,
            // Prefer the live analogue pull; fall back to full when only the button fired.
            LeftTrigger = ltPos >= 0 ? Trig(ltPos) : (ltLit ? 1 : 0),
            RightTrigger = rtPos >= 0 ? Trig(rtPos) : (rtLit ? 1 : 0),
            LeftX = Stick(Ax(PadForge.Models2D.NintendoPreviewMap.AxisIndexOf(profileId, "LeftThumbAxisX"))),
            LeftY = Stick(FlipY(Ax(PadForge.Models2D.NintendoPreviewMap.AxisIndexOf(profileId, "LeftThumbAxisY")))),
            RightX = Stick(Ax(PadForge.Models2D.NintendoPreviewMap.AxisIndexOf(profileId, "RightThumbAxisX"))),
            RightY = Stick(FlipY(Ax(PadForge.Models2D.NintendoPreviewMap.AxisIndexOf(profileId, "RightThumbAxisY")))),
        };
    }

    /// <summary>
    /// Every number is rounded to three places, so 0.12345 is sent as 0.123; buttons carries the
    /// lit names unchanged.
    /// </summary>
    public object ToMessage() => new
    {
        type = "state",
        buttons = Lit,
        lt = Math.Round(LeftTrigger, 3),
        rt = Math.Round(RightTrigger, 3),
        lx = Math.Round(LeftX, 3),
        ly = Math.Round(LeftY, 3),
        rx = Math.Round(RightX, 3),
        ry = Math.Round(RightY, 3),
    };
}
