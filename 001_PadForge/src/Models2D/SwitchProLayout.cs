/*
 * Describes the Switch Pro Controller picture as constant data: canvas size, base image path,
 * stick travel, and one OverlayElement per control in an Overlays table. Each entry gives an image
 * name, a control identifier, an element type, a pixel box (x, y, width, height) on the base
 * canvas and, except for the two trigger-base entries, a HitPath polygon. HitPath vertices are
 * fractions of the entry's own box, so one path string can serve boxes of different sizes. Several
 * images are reused across entries, such as the face button, plus/minus and stick-click images.
 */
namespace PadForge.Models2D;

/// <summary>
/// Layout data for the Nintendo Switch Pro Controller (NSwitchPro).
/// </summary>
public static class SwitchProLayout
{
    /// <summary>
    /// Canvas width in pixels. The trigger boxes sit symmetrically on it: LeftTriggerBase starts at
    /// x 200, and RightTriggerBase ends at 1007 + 276 = 1283, which is 1485 − 202.
    /// </summary>
    public const int    BaseWidth      = 1485;
    /// <summary>
    /// Canvas height in pixels. The lowest box, DPadDown, starts at y 550 with height 112 and ends
    /// at 662, well inside 1079.
    /// </summary>
    public const int    BaseHeight     = 1079;
    /// <summary>
    /// Relative path with forward slashes. Overlay entries name bare files, so the folder holding
    /// those images is not recorded in this table.
    /// </summary>
    public const string BasePath       = "2DModels/SWITCHPRO/NSwitchPro_base.png";
    /// <summary>
    /// Kept as a double. The value matches the other Switch Pro layout and exceeds the Steam Deck's
    /// 22. Nothing in this class reads it.
    /// </summary>
    public const double StickMaxTravel = 25;

    /// <summary>
    /// The box edges line up with each other. DPadUp runs from y 438 for 112 px and ends at 550,
    /// where DPadDown begins. DPadLeft runs from x 405 for 110 px and ends at 515, and DPadRight
    /// starts at 516. Each stick click box nearly matches its ring: LeftThumbButton is 172×171 at y
    /// 258, and LeftThumbRing is 172×174 at y 257. The largest path fractions equal (size − 1) /
    /// size, for example 0.9958 = 236/237 on the triggers. That means a resized image needs its
    /// fractions recomputed from the new width and height.
    /// </summary>
    public static readonly OverlayElement[] Overlays =
    [
        // --- Triggers ---
        new("NSwitchPro_ZL.png",            "LeftTrigger",      OverlayElementType.Trigger,   221,  4, 237, 94,
            HitPath: "0.9958,0.2766 0.8903,0.1277 0.7511,0.0000 0.4430,0.0213 0.2869,0.2021 0.1519,0.4574 0.0042,0.8511 0.0000,0.9894 0.0464,0.9894 0.1646,0.7766 0.3418,0.5851 0.6751,0.4468 0.9958,0.4149"),
        new("NSwitchPro_ZR.png",            "RightTrigger",     OverlayElementType.Trigger,  1026,  4, 237, 94,
            HitPath: "0.0000,0.2766 0.0000,0.4149 0.3207,0.4468 0.6540,0.5851 0.8312,0.7766 0.9494,0.9894 0.9958,0.9894 0.9916,0.8511 0.8439,0.4574 0.7089,0.2021 0.5527,0.0213 0.2447,0.0000 0.1055,0.1277"),
        new("NSwitchPro_ZL_Rest.png",       "LeftTriggerBase",  OverlayElementType.TriggerBase, 200,  0, 278, 100),
        new("NSwitchPro_ZR_Rest.png",       "RightTriggerBase", OverlayElementType.TriggerBase, 1007,  0, 276, 100),

        // --- Face buttons (A/B/X/Y) ---
        new("NSwitchPro_FaceButton.png",    "ButtonA",          OverlayElementType.Button,   1196,292, 105, 106,
            HitPath: "0.2381,0.0189 0.0762,0.1509 0.0000,0.2830 0.0000,0.7075 0.0381,0.7830 0.1524,0.9151 0.2857,0.9906 0.7048,0.9906 0.7524,0.9717 0.9143,0.8396 0.9905,0.7075 0.9905,0.2830 0.9524,0.2075 0.8381,0.0755 0.7048,0.0000 0.2857,0.0000"),
        new("NSwitchPro_FaceButton.png",    "ButtonB",          OverlayElementType.Button,   1080,392, 105, 106,
            HitPath: "0.2381,0.0189 0.0762,0.1509 0.0000,0.2830 0.0000,0.7075 0.0381,0.7830 0.1524,0.9151 0.2857,0.9906 0.7048,0.9906 0.7524,0.9717 0.9143,0.8396 0.9905,0.7075 0.9905,0.2830 0.9524,0.2075 0.8381,0.0755 0.7048,0.0000 0.2857,0.0000"),
        new("NSwitchPro_FaceButton.png",    "ButtonX",          OverlayElementType.Button,   1080,190, 105, 106,
            HitPath: "0.2381,0.0189 0.0762,0.1509 0.0000,0.2830 0.0000,0.7075 0.0381,0.7830 0.1524,0.9151 0.2857,0.9906 0.7048,0.9906 0.7524,0.9717 0.9143,0.8396 0.9905,0.7075 0.9905,0.2830 0.9524,0.2075 0.8381,0.0755 0.7048,0.0000 0.2857,0.0000"),
        new("NSwitchPro_FaceButton.png",    "ButtonY",          OverlayElementType.Button,    965,292, 105, 106,
            HitPath: "0.2381,0.0189 0.0762,0.1509 0.0000,0.2830 0.0000,0.7075 0.0381,0.7830 0.1524,0.9151 0.2857,0.9906 0.7048,0.9906 0.7524,0.9717 0.9143,0.8396 0.9905,0.7075 0.9905,0.2830 0.9524,0.2075 0.8381,0.0755 0.7048,0.0000 0.2857,0.0000"),

        // --- D-Pad ---
        new("NSwitchPro_D-PAD_Up.png",      "DPadUp",           OverlayElementType.Button,    474,438,  83, 112,
            HitPath: "0.0000,0.0000 0.0000,0.6875 0.4217,0.9911 0.5663,0.9911 0.9880,0.6875 0.9880,0.0000"),
        new("NSwitchPro_D-PAD_Down.png",    "DPadDown",         OverlayElementType.Button,    474,550,  83, 112,
            HitPath: "0.4217,0.0000 0.0000,0.3036 0.0000,0.9911 0.9880,0.9911 0.9880,0.3036 0.5663,0.0000"),
        new("NSwitchPro_D-PAD_Left.png",    "DPadLeft",         OverlayElementType.Button,    405,508, 110,  83,
            HitPath: "0.0000,0.0000 0.0000,0.9880 0.6727,0.9880 0.9909,0.5663 0.9909,0.4217 0.6727,0.0000"),
        new("NSwitchPro_D-PAD_Right.png",   "DPadRight",        OverlayElementType.Button,    516,508, 110,  83,
            HitPath: "0.0000,0.4217 0.0000,0.5663 0.3182,0.9880 0.9909,0.9880 0.9909,0.0000 0.3182,0.0000"),

        // --- Shoulder buttons ---
        new("NSwitchPro_L_Bumper.png",      "LeftShoulder",     OverlayElementType.Button,    176, 35, 346, 121,
            HitPath: "0.9971,0.2397 0.8208,0.0000 0.5694,0.0000 0.3266,0.1157 0.2023,0.2645 0.0954,0.4793 0.0058,0.8182 0.0000,0.9917 0.0405,0.9917 0.2081,0.7355 0.3786,0.5537 0.6243,0.4298 0.9971,0.3554"),
        new("NSwitchPro_R_Bumper.png",      "RightShoulder",    OverlayElementType.Button,    961, 35, 346, 121,
            HitPath: "0.0000,0.2397 0.0000,0.3554 0.3728,0.4298 0.6185,0.5537 0.7890,0.7355 0.9566,0.9917 0.9971,0.9917 0.9971,0.8595 0.9769,0.7438 0.9017,0.4793 0.7948,0.2645 0.6705,0.1157 0.4277,0.0000 0.1763,0.0000"),

        // --- System buttons ---
        new("NSwitchPro_Plus-MinusButton.png", "ButtonBack",    OverlayElementType.Button,    527,199,  67,  68,
            HitPath: "0.1562,0.0308 0.0312,0.1538 0.0000,0.2154 0.0000,0.7692 0.0312,0.8308 0.1562,0.9538 0.2188,0.9846 0.7656,0.9846 0.8281,0.9538 0.9531,0.8308 0.9844,0.7692 0.9844,0.2154 0.9531,0.1538 0.8281,0.0308 0.7656,0.0000 0.2188,0.0000"),
        new("NSwitchPro_Plus-MinusButton.png", "ButtonStart",   OverlayElementType.Button,    892,200,  64,  65,
            HitPath: "0.1562,0.0308 0.0312,0.1538 0.0000,0.2154 0.0000,0.7692 0.0312,0.8308 0.1562,0.9538 0.2188,0.9846 0.7656,0.9846 0.8281,0.9538 0.9531,0.8308 0.9844,0.7692 0.9844,0.2154 0.9531,0.1538 0.8281,0.0308 0.7656,0.0000 0.2188,0.0000"),
        new("NSwitchPro_HomeButton.png",    "ButtonGuide",      OverlayElementType.Button,    800,297,  92,  93,
            HitPath: "0.2609,0.0000 0.1413,0.0753 0.0000,0.2581 0.0000,0.7204 0.0761,0.8495 0.2609,0.9892 0.7283,0.9892 0.9130,0.8495 0.9891,0.7204 0.9891,0.2581 0.9130,0.1398 0.7283,0.0000"),
        new("NSwitchPro_CaptureButton.png", "ButtonShare",      OverlayElementType.Button,    607,314,  62,  63,
            HitPath: "0.0323,0.0159 0.0000,0.0635 0.0000,0.9206 0.0161,0.9524 0.0645,0.9841 0.9194,0.9841 0.9516,0.9683 0.9839,0.9206 0.9839,0.0635 0.9677,0.0317 0.9194,0.0000 0.0645,0.0000"),

        // --- Sticks ---
        new("NSwitchPro_LeftStick.png",         "LeftThumbRing",    OverlayElementType.StickRing, 248,257, 172, 174,
            HitPath: "0.2733,0.0057 0.1570,0.0747 0.0756,0.1552 0.0000,0.2874 0.0000,0.7069 0.0174,0.7471 0.1570,0.9195 0.2733,0.9885 0.7209,0.9885 0.8372,0.9195 0.9186,0.8391 0.9942,0.7069 0.9942,0.2874 0.9767,0.2471 0.8372,0.0747 0.7209,0.0057"),
        new("NSwitchPro_RightStick.png",        "RightThumbRing",   OverlayElementType.StickRing, 846,460, 179, 181,
            HitPath: "0.2793,0.0055 0.1788,0.0608 0.0838,0.1492 0.0000,0.2928 0.0112,0.7293 0.1564,0.9171 0.2793,0.9890 0.7151,0.9890 0.8156,0.9337 0.9106,0.8453 0.9944,0.7017 0.9832,0.2652 0.8380,0.0773 0.7151,0.0055"),
        new("NSwitchPro_AnalogStickClick.png",  "LeftThumbButton",  OverlayElementType.StickClick, 248,258, 172, 171,
            HitPath: "0.2737,0.0056 0.1732,0.0618 0.0838,0.1461 0.0000,0.2921 0.0000,0.7022 0.0279,0.7697 0.1453,0.9101 0.2905,0.9944 0.7207,0.9888 0.8547,0.9045 0.9330,0.8202 0.9888,0.7191 0.9888,0.2753 0.9106,0.1461 0.7207,0.0056"),
        new("NSwitchPro_AnalogStickClick.png",  "RightThumbButton", OverlayElementType.StickClick, 846,462, 179, 178,
            HitPath: "0.2737,0.0056 0.1732,0.0618 0.0838,0.1461 0.0000,0.2921 0.0000,0.7022 0.0279,0.7697 0.1453,0.9101 0.2905,0.9944 0.7207,0.9888 0.8547,0.9045 0.9330,0.8202 0.9888,0.7191 0.9888,0.2753 0.9106,0.1461 0.7207,0.0056"),
    ];
}
