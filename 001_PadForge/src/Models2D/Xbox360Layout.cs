/*
 * Describes the Xbox 360 controller picture as data: the size and path of the base image, the
 * stick travel limit, and a flat array of OverlayElement records, one per PNG layer. Each record
 * places its image by a box in canvas units that match the 1545×955 base. It may also carry a hit
 * outline whose points are fractions of that box, so an outline point maps to canvas coordinates
 * as X + px × Width and Y + py × Height. Nothing here is computed, and the class is only read.
 */
namespace PadForge.Models2D;

/// <summary>
/// Xbox 360 controller PNG layout. Background is a 1545×955 base image; each overlay
/// carries its bounding box and, where given, a polygon outline for hit-testing.
/// </summary>
public static class Xbox360Layout
{
    /// <summary>
    /// Canvas width. Every overlay box ends inside it, the rightmost edge being ButtonB at 1312 +
    /// 122 = 1434.
    /// </summary>
    public const int BaseWidth = 1545;
    /// <summary>
    /// Canvas height. The lowest overlay edge is the right stick's 684 + 160 = 844, and the two
    /// triggers start at the top edge, at Y 0 and Y 2.
    /// </summary>
    public const int BaseHeight = 955;
    /// <summary>
    /// Names the same XB360_base.png that the White colorway in Controller2DColorways uses as its
    /// base file. The folder segment here is XBOX360, the controller key, whereas For maps that key
    /// to the asset folder Xbox360.
    /// </summary>
    public const string BasePath = "2DModels/XBOX360/XB360_base.png";

    /// <summary>Max stick travel (in display units) along each axis.</summary>
    public const double StickMaxTravel = 30;

    /// <summary>
    /// Trigger and stick entries come in pairs that share one box. Each trigger has an _Active
    /// Trigger layer and a TriggerBase layer, and only the Trigger layer carries a HitPath; each
    /// stick has a StickRing and a StickClick layer. Worked example for ButtonA: outline point
    /// 0.0551,0.1981 lands at 1178 + 0.0551 × 127 ≈ 1185 and 528 + 0.1981 × 106 ≈ 549. The D-pad
    /// boxes overlap: Up spans Y 610–732 and Down starts at 720, while Left ends at X 544 and Right
    /// starts at 530. Their outlines narrow toward the pad's centre.
    /// </summary>
    public static readonly OverlayElement[] Overlays = new[]
    {
        // ── Triggers ────────────────────────────────────────
        new OverlayElement("XB360_LeftTrigger_Active.png", "LeftTrigger", OverlayElementType.Trigger, 280, 0, 137, 144, HitPath: "0.2517,0.0197 0.1818,0.1184 0.0000,0.8092 0.0000,0.9934 0.3846,0.9737 0.9930,0.9934 0.9930,0.0592 0.9021,0.0000 0.2867,0.0000"),
        new OverlayElement("XB360_LeftTrigger.png", "LeftTriggerBase", OverlayElementType.TriggerBase, 280, 0, 137, 144),
        new OverlayElement("XB360_RightTrigger_Active.png", "RightTrigger", OverlayElementType.Trigger, 1153, 2, 137, 141, HitPath: "0.0000,0.0592 0.0000,0.9934 0.3287,0.9737 0.9930,0.9934 0.9930,0.8092 0.8322,0.1842 0.7692,0.0461 0.7063,0.0000 0.0909,0.0000"),
        new OverlayElement("XB360_RightTrigger.png", "RightTriggerBase", OverlayElementType.TriggerBase, 1153, 2, 137, 141),

        // ── Face buttons ────────────────────────────────────
        new OverlayElement("XB360_A_Button.png", "ButtonA", OverlayElementType.Button, 1178, 528, 127, 106, HitPath: "0.0551,0.1981 0.0000,0.3113 0.0000,0.6981 0.0315,0.7736 0.1181,0.8868 0.2756,0.9906 0.6929,0.9906 0.8583,0.8868 0.9370,0.7925 0.9921,0.6792 0.9921,0.2925 0.9606,0.2170 0.8740,0.1038 0.7165,0.0000 0.2992,0.0000 0.1339,0.1038"),
        new OverlayElement("XB360_B_Button.png", "ButtonB", OverlayElementType.Button, 1312, 415, 122, 115, HitPath: "0.3607,0.0000 0.1885,0.0957 0.0410,0.2696 0.0000,0.3652 0.0000,0.7565 0.0738,0.8783 0.2131,0.9826 0.6311,0.9913 0.8033,0.8957 0.9508,0.7217 0.9918,0.6261 0.9918,0.2435 0.9098,0.1043 0.7787,0.0087"),
        new OverlayElement("XB360_X_Button.png", "ButtonX", OverlayElementType.Button, 1058, 423, 126, 113, HitPath: "0.1429,0.0973 0.0714,0.1770 0.0000,0.3097 0.0000,0.6991 0.0397,0.7876 0.1270,0.8938 0.2857,0.9912 0.6905,0.9912 0.8175,0.9204 0.9206,0.8142 0.9921,0.6814 0.9921,0.2920 0.9524,0.2035 0.8651,0.0973 0.7063,0.0000 0.3016,0.0000"),
        new OverlayElement("XB360_Y_Button.png", "ButtonY", OverlayElementType.Button, 1190, 314, 129, 118, HitPath: "0.1318,0.1102 0.0543,0.2034 0.0000,0.3136 0.0000,0.6949 0.1240,0.8898 0.2868,0.9915 0.6822,0.9915 0.7984,0.9322 0.9070,0.8305 0.9922,0.6780 0.9922,0.2966 0.8682,0.1017 0.7054,0.0000 0.3101,0.0000"),

        // ── Shoulder bumpers ────────────────────────────────
        new OverlayElement("XB360_LeftBumper_Active.png", "LeftShoulder", OverlayElementType.Button, 138, 134, 312, 141, HitPath: "0.9968,0.1418 0.9006,0.0000 0.5128,0.0000 0.3301,0.0993 0.1154,0.3121 0.0224,0.4752 0.0000,0.6525 0.0000,0.9929 0.0994,0.9929 0.3429,0.8156 0.5481,0.7163 0.7853,0.6950 0.9744,0.7660 0.9968,0.6099"),
        new OverlayElement("XB360_RightBumper_Active.png", "RightShoulder", OverlayElementType.Button, 1125, 131, 285, 141, HitPath: "0.0000,0.1418 0.0000,0.6241 0.0246,0.7660 0.2140,0.6950 0.4456,0.7163 0.6526,0.8156 0.8947,0.9929 0.9965,0.9929 0.9965,0.6312 0.9754,0.4752 0.8877,0.3191 0.6842,0.1135 0.4842,0.0000 0.0947,0.0000 0.0386,0.1135"),

        // ── Small center buttons ────────────────────────────
        new OverlayElement("XB360_BackButton.png", "ButtonBack", OverlayElementType.Button, 557, 452, 92, 65, HitPath: "0.0000,0.2308 0.0000,0.7846 0.0978,0.9385 0.1522,0.9846 0.8261,0.9846 0.8913,0.9385 0.9891,0.7846 0.9891,0.2308 0.9674,0.1692 0.8261,0.0000 0.1630,0.0000 0.1087,0.0462"),
        new OverlayElement("XB360_StartButton.png", "ButtonStart", OverlayElementType.Button, 899, 452, 92, 65, HitPath: "0.0000,0.2308 0.0000,0.7846 0.0978,0.9385 0.1630,0.9846 0.8261,0.9846 0.8913,0.9385 0.9891,0.7846 0.9891,0.2308 0.9674,0.1692 0.8261,0.0000 0.1630,0.0000 0.1087,0.0462"),

        // ── Guide ───────────────────────────────────────────
        new OverlayElement("XB360_GuideButton.png", "ButtonGuide", OverlayElementType.Button, 689, 414, 171, 139, HitPath: "0.0351,0.2230 0.0000,0.3022 0.0000,0.6906 0.1228,0.8849 0.2573,0.9784 0.7018,0.9928 0.8713,0.8849 0.9942,0.6906 0.9942,0.3022 0.8713,0.1079 0.7368,0.0144 0.2924,0.0000 0.1228,0.1079"),

        // ── Thumbstick rings (+ click) ──────────────────────
        new OverlayElement("XB360_LeftStick.png", "LeftThumbRing", OverlayElementType.StickRing, 204, 448, 185, 165, HitPath: "0.1327,0.1027 0.0521,0.2000 0.0000,0.3081 0.0000,0.6865 0.0521,0.7946 0.1327,0.8919 0.2986,0.9946 0.6967,0.9946 0.8436,0.9081 0.9289,0.8162 0.9953,0.6865 0.9953,0.3081 0.9431,0.2000 0.8626,0.1027 0.6967,0.0000 0.2986,0.0000"),
        new OverlayElement("XB360_RightStick.png", "RightThumbRing", OverlayElementType.StickRing, 908, 684, 180, 160, HitPath: "0.0427,0.2135 0.0000,0.3090 0.0000,0.6854 0.0995,0.8596 0.2986,0.9944 0.6967,0.9944 0.8626,0.8933 0.9905,0.7022 0.9905,0.2921 0.8957,0.1348 0.6967,0.0000 0.2986,0.0000 0.1517,0.0843"),
        new OverlayElement("XB360_LeftStick_Click.png", "LeftThumbButton", OverlayElementType.StickClick, 204, 448, 185, 165, HitPath: "0.0472,0.2000 0.0000,0.2974 0.0000,0.6974 0.1116,0.8769 0.2532,0.9795 0.7082,0.9949 0.8841,0.8769 0.9957,0.6974 0.9957,0.2974 0.9313,0.1744 0.7725,0.0308 0.7082,0.0000 0.2876,0.0000 0.1502,0.0821"),
        new OverlayElement("XB360_RightStick_Click.png", "RightThumbButton", OverlayElementType.StickClick, 908, 684, 180, 160, HitPath: "0.0259,0.2513 0.0000,0.3141 0.0000,0.6806 0.1078,0.8639 0.3060,0.9948 0.7284,0.9791 0.8879,0.8639 0.9957,0.6806 0.9957,0.3141 0.8879,0.1309 0.7414,0.0209 0.6897,0.0000 0.3060,0.0000 0.1336,0.1047"),

        // ── D-pad ──────────────────────────────────────────
        new OverlayElement("XB360_D-PAD_Up.png", "DPadUp", OverlayElementType.Button, 482, 610, 110, 122, HitPath: "0.1574,0.0000 0.0648,0.0965 0.0556,0.3333 0.0000,0.4474 0.0000,0.5789 0.4352,0.9912 0.5556,0.9912 0.9907,0.5789 0.9907,0.4474 0.9352,0.3333 0.9259,0.0965 0.8333,0.0000"),
        new OverlayElement("XB360_D-PAD_Down.png", "DPadDown", OverlayElementType.Button, 482, 720, 110, 112, HitPath: "0.4352,0.0000 0.0000,0.4123 0.0000,0.5351 0.0556,0.6667 0.0648,0.8947 0.1667,0.9912 0.8241,0.9912 0.9259,0.8947 0.9352,0.6579 0.9907,0.5351 0.9907,0.4123 0.5556,0.0000"),
        new OverlayElement("XB360_D-PAD_Left.png", "DPadLeft", OverlayElementType.Button, 410, 672, 134, 105, HitPath: "0.9925,0.4352 0.6418,0.0000 0.5373,0.0000 0.4254,0.0926 0.3358,0.1204 0.1194,0.1204 0.0448,0.1574 0.0000,0.2130 0.0000,0.7778 0.1194,0.8704 0.3657,0.8796 0.4627,0.9167 0.5448,0.9907 0.6418,0.9907 0.9925,0.5556"),
        new OverlayElement("XB360_D-PAD_Right.png", "DPadRight", OverlayElementType.Button, 530, 672, 135, 105, HitPath: "0.0000,0.4299 0.0000,0.5514 0.3507,0.9907 0.4478,0.9907 0.5149,0.9252 0.6269,0.8785 0.8731,0.8692 0.9552,0.8224 0.9925,0.7757 0.9925,0.2056 0.9030,0.1215 0.6567,0.1121 0.5672,0.0841 0.4627,0.0000 0.3433,0.0000"),
    };
}
