/*
 * Describes a 1466×1049 Steam Controller picture as fixed data: base image path and size, a stick
 * travel value, and an ordered table of overlay entries. Each entry gives an image file name, a
 * control name, an element type and a pixel box on the base image. Button-like entries add an
 * outline polygon of "x,y" pairs given as fractions of that box. Several entries reuse one image:
 * one face-button picture serves four names and one start/select picture serves two. Decal entries
 * supply an image but no outline. The left pad's box is shared by its click button, its touch
 * area, a zone decal and four d-pad direction outlines.
 */
namespace PadForge.Models2D;

/// <summary>
/// 2D top-down controller layout for the Steam Controller.
/// Base image SC_base.png at 1466×1049.
/// </summary>
public static class SteamControllerLayout
{
    /// <summary>
    /// Width of the base image in pixels. The right trackpad box ends at 946 + 372 = 1318, leaving
    /// 148 pixels, close to the 147-pixel offset of the left pad.
    /// </summary>
    public const int BaseWidth = 1466;
    /// <summary>
    /// Height of the base image in pixels. The deepest box is the right grip: 563 + 327 = 890,
    /// inside 1049. Each grip appears twice with the same box, once as a decal zone and once as a
    /// button with an outline.
    /// </summary>
    public const int BaseHeight = 1049;
    /// <summary>
    /// Relative path of the background image with forward slashes. The overlay file names below
    /// carry no folder.
    /// </summary>
    public const string BasePath = "2DModels/STEAMCONTROLLER/SC_base.png";

    /// <summary>
    /// Stick travel limit for this layout, kept as a double: 28.0 here against 25.0 in the Steam
    /// Controller 2 layout. Here each stick's ring and click entries share one box (174 pixels on
    /// the left, 158 on the right), so the ring and click outlines overlap in place rather than
    /// being centred by offsets.
    /// </summary>
    public const double StickMaxTravel = 28.0;

    /// <summary>
    /// Outline values scale by the entry's box. The d-pad outlines split the left pad's 372×364 box
    /// into wedges: DPadUp reaches down to 0.4148 × 364 ≈ 151 pixels, and DPadDown starts at 0.5824
    /// × 364 ≈ 212. The face buttons form a diamond with an 82-pixel step: Y at 406, X and B at
    /// 488, A at 570, and X to B spans 784 to 948. Start and select sit on the same row at y 286.
    /// Entries without a polygon are a touch area with an empty image name or a decal.
    /// </summary>
    public static readonly OverlayElement[] Overlays =
    [
        // ─── Triggers ───
        new("SC_LeftTrigger-FullPull-Active.png", "LeftTrigger",
            OverlayElementType.Trigger, 228, 4, 165, 47,
            "0.0000,0.9787 0.1091,0.9787 0.2909,0.8085 0.5636,0.6809 0.9939,0.6596 0.9939,0.3191 0.9455,0.1489 0.8606,0.0000 0.4485,0.0000 0.2667,0.1915 0.1273,0.4255 0.0000,0.7660"),
        new("SC_RightTrigger-FullPull-Active.png", "RightTrigger",
            OverlayElementType.Trigger, 1074, 6, 169, 47,
            "0.0000,0.3617 0.0000,0.6596 0.2663,0.6383 0.6805,0.7872 0.8876,0.9787 0.9941,0.9787 0.9941,0.7660 0.9053,0.5106 0.7870,0.2766 0.5621,0.0000 0.1538,0.0000 0.0769,0.1277"),

        // ─── Bumpers ───
        new("SC_LeftBumper-Active.png", "LeftShoulder",
            OverlayElementType.Button, 214, 29, 232, 44,
            "0.0000,0.9773 0.0733,0.9773 0.1466,0.8182 0.4267,0.5909 0.9957,0.4545 0.9957,0.0455 0.3621,0.0000 0.1638,0.1818 0.0603,0.4091 0.0000,0.7045"),
        new("SC_RightBumper-Active.png", "RightShoulder",
            OverlayElementType.Button, 1017, 29, 232, 44,
            "0.0000,0.0455 0.0000,0.4545 0.2759,0.4773 0.5862,0.5909 0.8319,0.7955 0.9224,0.9773 0.9957,0.9773 0.9957,0.7045 0.9267,0.3864 0.7241,0.0682 0.6207,0.0000"),

        // ─── A/B/X/Y face buttons ───
        new("SC_Face_Button.png", "ButtonA", OverlayElementType.Button,
            865, 570, 81, 81,
            "0.1975,0.0247 0.0494,0.1605 0.0000,0.2469 0.0000,0.7407 0.0247,0.7901 0.1605,0.9383 0.2469,0.9877 0.7407,0.9877 0.7901,0.9630 0.9383,0.8272 0.9877,0.7407 0.9877,0.2469 0.9630,0.1975 0.8272,0.0494 0.7407,0.0000 0.2469,0.0000"),
        new("SC_Face_Button.png", "ButtonB", OverlayElementType.Button,
            948, 488, 81, 81,
            "0.1975,0.0247 0.0494,0.1605 0.0000,0.2469 0.0000,0.7407 0.0247,0.7901 0.1605,0.9383 0.2469,0.9877 0.7407,0.9877 0.7901,0.9630 0.9383,0.8272 0.9877,0.7407 0.9877,0.2469 0.9630,0.1975 0.8272,0.0494 0.7407,0.0000 0.2469,0.0000"),
        new("SC_Face_Button.png", "ButtonX", OverlayElementType.Button,
            784, 488, 81, 81,
            "0.1975,0.0247 0.0494,0.1605 0.0000,0.2469 0.0000,0.7407 0.0247,0.7901 0.1605,0.9383 0.2469,0.9877 0.7407,0.9877 0.7901,0.9630 0.9383,0.8272 0.9877,0.7407 0.9877,0.2469 0.9630,0.1975 0.8272,0.0494 0.7407,0.0000 0.2469,0.0000"),
        new("SC_Face_Button.png", "ButtonY", OverlayElementType.Button,
            865, 406, 81, 81,
            "0.1975,0.0247 0.0494,0.1605 0.0000,0.2469 0.0000,0.7407 0.0247,0.7901 0.1605,0.9383 0.2469,0.9877 0.7407,0.9877 0.7901,0.9630 0.9383,0.8272 0.9877,0.7407 0.9877,0.2469 0.9630,0.1975 0.8272,0.0494 0.7407,0.0000 0.2469,0.0000"),

        // ─── Start / Select ───
        new("SC_Start-Select_Button.png", "ButtonBack", OverlayElementType.Button,
            570, 286, 85, 49,
            "0.0000,0.1633 0.0000,0.8163 0.0941,0.9796 0.8941,0.9796 0.9882,0.8163 0.9882,0.1633 0.8941,0.0000 0.0941,0.0000"),
        new("SC_Start-Select_Button.png", "ButtonStart", OverlayElementType.Button,
            810, 286, 85, 49,
            "0.0000,0.1633 0.0000,0.8163 0.0941,0.9796 0.8941,0.9796 0.9882,0.8163 0.9882,0.1633 0.8941,0.0000 0.0941,0.0000"),

        // ─── Steam logo ───
        new("SC_Guide_Button.png", "ButtonGuide", OverlayElementType.Button,
            681, 240, 105, 105,
            "0.2762,0.0000 0.1619,0.0667 0.0667,0.1619 0.0000,0.2762 0.0000,0.7143 0.0667,0.8286 0.1619,0.9238 0.2762,0.9905 0.7143,0.9905 0.8286,0.9238 0.9238,0.8286 0.9905,0.7143 0.9905,0.2762 0.9238,0.1619 0.8286,0.0667 0.7143,0.0000"),

        // ─── Analog stick (ring + click overlay) ───
        new("SC_AnalogStick.png", "LeftThumbRing",
            OverlayElementType.StickRing, 480, 446, 174, 174,
            "0.2874,0.0000 0.1437,0.0862 0.0632,0.1724 0.0057,0.2759 0.0057,0.7184 0.0862,0.8506 0.1724,0.9310 0.2759,0.9885 0.7184,0.9885 0.8506,0.9080 0.9310,0.8218 0.9885,0.7184 0.9885,0.2759 0.9080,0.1437 0.8218,0.0632 0.7184,0.0057"),
        new("SC_AnalogStick_Click.png", "LeftThumbButton",
            OverlayElementType.StickClick, 480, 446, 174, 174,
            "0.2356,0.0230 0.0805,0.1494 0.0000,0.2874 0.0000,0.7069 0.0230,0.7586 0.1494,0.9138 0.2874,0.9943 0.7069,0.9943 0.7586,0.9713 0.9138,0.8448 0.9943,0.7069 0.9943,0.2874 0.9713,0.2356 0.8448,0.0805 0.7069,0.0000 0.2874,0.0000"),

        // ─── Left pad ───
        new("SC_LeftTrackpad_Click.png", "LeftTouchpadClick",
            OverlayElementType.Button, 147, 133, 372, 364,
            "0.2070,0.0412 0.0833,0.1484 0.0000,0.2940 0.0000,0.7033 0.0565,0.8132 0.1532,0.9176 0.2930,0.9973 0.7043,0.9973 0.8226,0.9341 0.9247,0.8352 0.9973,0.7033 0.9973,0.2940 0.9409,0.1841 0.8441,0.0797 0.7043,0.0000 0.2930,0.0000"),
        new("", "LeftTouchpad",
            OverlayElementType.Touchpad, 147, 133, 372, 364),

        // ─── Right pad ───
        new("SC_RightTrackpad_Click.png", "RightTouchpadClick",
            OverlayElementType.Button, 946, 132, 372, 364,
            "0.2070,0.0412 0.0833,0.1484 0.0000,0.2940 0.0000,0.7033 0.0565,0.8132 0.1532,0.9176 0.2930,0.9973 0.7043,0.9973 0.8226,0.9341 0.9247,0.8352 0.9973,0.7033 0.9973,0.2940 0.9409,0.1841 0.8441,0.0797 0.7043,0.0000 0.2930,0.0000"),
        new("", "RightTouchpad",
            OverlayElementType.Touchpad, 946, 132, 372, 364),

        // ─── Left pad zones (decal over pad) ───
        new("SC_LeftPad_Zones.png", "LeftPadZones",
            OverlayElementType.Decal, 147, 133, 372, 364),

        // ─── Left pad d-pad directions ───
        new("SC_LeftPad_Up.png", "DPadUp",
            OverlayElementType.Button, 147, 133, 372, 364,
            "0.1263,0.1154 0.1263,0.1786 0.3575,0.4148 0.4167,0.4148 0.4946,0.3709 0.5296,0.3791 0.5806,0.4148 0.6398,0.4148 0.8710,0.1786 0.8710,0.1154 0.7796,0.0412 0.6935,0.0000 0.3038,0.0000 0.2177,0.0412"),
        new("SC_LeftPad_Down.png", "DPadDown",
            OverlayElementType.Button, 147, 133, 372, 364,
            "0.1263,0.8187 0.1263,0.8819 0.2177,0.9560 0.3038,0.9973 0.6935,0.9973 0.7796,0.9560 0.8710,0.8819 0.8710,0.8187 0.6398,0.5824 0.5806,0.5824 0.5027,0.6264 0.4677,0.6181 0.4167,0.5824 0.3575,0.5824"),
        new("SC_LeftPad_Left.png", "DPadLeft",
            OverlayElementType.Button, 147, 133, 372, 364,
            "0.1237,0.1181 0.0511,0.2115 0.0000,0.3324 0.0000,0.6648 0.0403,0.7665 0.1237,0.8791 0.1855,0.8791 0.4167,0.6429 0.4167,0.5824 0.3737,0.5027 0.3817,0.4670 0.4167,0.4148 0.4167,0.3544 0.1855,0.1181"),
        new("SC_LeftPad_Right.png", "DPadRight",
            OverlayElementType.Button, 147, 133, 372, 364,
            "0.8118,0.1181 0.5806,0.3544 0.5806,0.4148 0.6237,0.4945 0.6156,0.5302 0.5806,0.5824 0.5806,0.6429 0.8118,0.8791 0.8737,0.8791 0.9462,0.7857 0.9973,0.6648 0.9973,0.3324 0.9570,0.2308 0.8737,0.1181"),

        // ─── Right thumbstick (ring + click) ───
        new("SC_RightStick.png", "RightThumbRing",
            OverlayElementType.StickRing, 1053, 235, 158, 158,
            "0.2975,0.0063 0.1203,0.1203 0.0063,0.2975 0.0063,0.7025 0.1203,0.8797 0.2975,0.9937 0.7025,0.9937 0.8797,0.8797 0.9937,0.7025 0.9937,0.2975 0.8797,0.1203 0.7025,0.0063"),
        new("SC_RightStick_Click.png", "RightThumbButton",
            OverlayElementType.StickClick, 1053, 235, 158, 158,
            "0.2785,0.0127 0.1646,0.0823 0.0823,0.1646 0.0000,0.3101 0.0127,0.7215 0.0823,0.8354 0.1646,0.9177 0.2785,0.9873 0.7215,0.9873 0.8354,0.9177 0.9177,0.8354 0.9873,0.7215 0.9873,0.2785 0.9177,0.1646 0.8354,0.0823 0.6899,0.0000"),

        // ─── Left grip ───
        new("SC_LeftGrip_Zone.png", "LeftGripZone",
            OverlayElementType.Decal, 215, 560, 183, 327),
        new("SC_LeftGrip_Button.png", "LeftGrip",
            OverlayElementType.Button, 215, 560, 183, 327,
            "0.9126,0.0000 0.5683,0.0000 0.4044,0.0428 0.1311,0.1682 0.0000,0.3058 0.0000,0.6024 0.0383,0.6758 0.2240,0.8777 0.4426,0.9969 0.6721,0.9969 0.9945,0.7156 0.9945,0.5076 0.8743,0.2385"),

        // ─── Right grip ───
        new("SC_RightGrip_Zone.png", "RightGripZone",
            OverlayElementType.Decal, 1068, 563, 183, 327),
        new("SC_RightGrip_Button.png", "RightGrip",
            OverlayElementType.Button, 1068, 563, 183, 327,
            "0.0820,0.0000 0.1202,0.2385 0.0000,0.5076 0.0000,0.7156 0.3224,0.9969 0.5519,0.9969 0.7705,0.8777 0.9563,0.6758 0.9945,0.6024 0.9945,0.3058 0.8634,0.1682 0.5902,0.0428 0.4262,0.0000"),
    ];
}
