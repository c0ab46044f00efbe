namespace PadForge.Models2D;

/// <summary>
/// Layout definition for DualShock 4 (PS4 Controller).
/// </summary>
public static class DS4Layout
{
    /// <summary>Base image width in pixels.</summary>
    public const int BaseWidth = 1466;

    /// <summary>Base image height in pixels.</summary>
    public const int BaseHeight = 783;

    /// <summary>Relative path to the base image.</summary>
    public const string BasePath = "2DModels/DS4/DS4_V2_base.png";

    /// <summary>Pixel travel distance for stick overlays at maximum displacement (Y-up convention).</summary>
    public const double StickMaxTravel = 25.0;

    /// <summary>All overlay elements in this model.</summary>
    public static readonly OverlayElement[] Overlays =
    [
        // Triggers — HitPath outlines the pressed visual area (pressure-fill region).
        new("DS4_L2-Active.png", "LeftTrigger", OverlayElementType.Trigger, 217, 0, 164, 94,
            HitPath: "0.0000,0.7000 0.0000,0.9875 0.1194,0.9875 0.2313,0.9125 0.4403,0.8500 0.6940,0.8625 0.9254,0.9750 0.9925,0.9750 0.9925,0.5250 0.9701,0.4125 0.8582,0.1500 0.7090,0.0000 0.3731,0.0000 0.3060,0.0500 0.1269,0.3250"),
        new("DS4_L2.png", "LeftTriggerBase", OverlayElementType.TriggerBase, 217, 0, 164, 94),

        new("DS4_R2-Active.png", "RightTrigger", OverlayElementType.Trigger, 1085, 0, 164, 94,
            HitPath: "0.0075,0.4810 0.0000,0.9873 0.4286,0.8481 0.6466,0.8734 0.8722,0.9873 0.9925,0.9873 0.9925,0.7089 0.8947,0.3544 0.7895,0.1646 0.6165,0.0000 0.2782,0.0000 0.1805,0.0886 0.0827,0.2405"),
        new("DS4_R2.png", "RightTriggerBase", OverlayElementType.TriggerBase, 1085, 0, 164, 94),

        // Face buttons — shared highlight PNG circle clip
        new("DS4_Face_Button.png", "ButtonA", OverlayElementType.Button, 1124, 445, 99, 90,
            HitPath: "0.1717,0.0444 0.0606,0.1556 0.0000,0.2667 0.0000,0.7111 0.0505,0.8111 0.1515,0.9222 0.2626,0.9889 0.7172,0.9889 0.8485,0.9111 0.9495,0.8000 0.9899,0.7222 0.9899,0.2556 0.9394,0.1667 0.8485,0.0667 0.7374,0.0000 0.2525,0.0000"),
        new("DS4_Face_Button.png", "ButtonB", OverlayElementType.Button, 1230, 355, 99, 90,
            HitPath: "0.1717,0.0444 0.0606,0.1556 0.0000,0.2667 0.0000,0.7111 0.0505,0.8111 0.1515,0.9222 0.2626,0.9889 0.7172,0.9889 0.8485,0.9111 0.9495,0.8000 0.9899,0.7222 0.9899,0.2556 0.9394,0.1667 0.8485,0.0667 0.7374,0.0000 0.2525,0.0000"),
        new("DS4_Face_Button.png", "ButtonX", OverlayElementType.Button, 1022, 354, 99, 90,
            HitPath: "0.1717,0.0444 0.0606,0.1556 0.0000,0.2667 0.0000,0.7111 0.0505,0.8111 0.1515,0.9222 0.2626,0.9889 0.7172,0.9889 0.8485,0.9111 0.9495,0.8000 0.9899,0.7222 0.9899,0.2556 0.9394,0.1667 0.8485,0.0667 0.7374,0.0000 0.2525,0.0000"),
        new("DS4_Face_Button.png", "ButtonY", OverlayElementType.Button, 1124, 263, 99, 90,
            HitPath: "0.1717,0.0444 0.0606,0.1556 0.0000,0.2667 0.0000,0.7111 0.0505,0.8111 0.1515,0.9222 0.2626,0.9889 0.7172,0.9889 0.8485,0.9111 0.9495,0.8000 0.9899,0.7222 0.9899,0.2556 0.9394,0.1667 0.8485,0.0667 0.7374,0.0000 0.2525,0.0000"),

        // D-Pad Dark Overlays (dark gray at rest, highlight when pressed)
        new("DS4_D-PAD_Up.png", "DPadUp", OverlayElementType.Button, 250, 292, 82, 90,
            HitPath: "0.0787,0.0309 0.0000,0.1031 0.0000,0.6701 0.0449,0.7732 0.3258,0.9897 0.6517,0.9897 0.9101,0.8144 0.9663,0.7423 0.9888,0.6701 0.9888,0.1031 0.8539,0.0000 0.1461,0.0000"),
        new("DS4_D-PAD_Down.png", "DPadDown", OverlayElementType.Button, 250, 413, 82, 95,
            HitPath: "0.3483,0.0000 0.1236,0.1553 0.0112,0.2621 0.0000,0.8835 0.1348,0.9903 0.8539,0.9903 0.9888,0.8835 0.9888,0.2816 0.8427,0.1359 0.6517,0.0000"),
        new("DS4_D-PAD_Left.png", "DPadLeft", OverlayElementType.Button, 175, 361, 101, 79,
            HitPath: "0.0000,0.1412 0.0000,0.8353 0.0275,0.9176 0.0917,0.9882 0.5780,0.9882 0.7064,0.9529 0.9908,0.6000 0.9817,0.3059 0.7248,0.0235 0.6514,0.0000 0.1101,0.0000 0.0734,0.0235"),
        new("DS4_D-PAD_Right.png", "DPadRight", OverlayElementType.Button, 308, 361, 101, 78,
            HitPath: "0.0000,0.3095 0.0000,0.5952 0.2661,0.9524 0.3761,0.9881 0.9083,0.9881 0.9725,0.8929 0.9908,0.8214 0.9908,0.1190 0.8991,0.0000 0.2936,0.0000 0.2110,0.0595"),

        // Shoulder buttons — highlight PNG paired with unpressed base
        // Left shoulder
        new("DS4_L1-Active.png", "LeftShoulder", OverlayElementType.Button, 190, 71, 199, 99,
            HitPath: "0.0000,0.4040 0.0000,0.7677 0.0151,0.8182 0.1055,0.9394 0.2010,0.9899 0.7538,0.9798 0.9146,0.8687 0.9950,0.6970 0.9950,0.2424 0.9799,0.1717 0.9095,0.0707 0.7889,0.0000 0.3216,0.0000 0.2362,0.0404 0.0553,0.2020"),
        // Right shoulder — pixel-probed at x≈1076, y≈70
        new("DS4_R1-Active.png", "RightShoulder", OverlayElementType.Button, 1076, 70, 199, 99,
            HitPath: "0.0000,0.2424 0.0000,0.6970 0.0653,0.8485 0.1608,0.9394 0.2714,0.9899 0.7940,0.9899 0.9296,0.8990 0.9950,0.7677 0.9950,0.4040 0.9698,0.2727 0.8794,0.1313 0.6734,0.0000 0.2060,0.0000 0.0553,0.1010"),

        // Select / Start
        new("DS4_OptionsShare_Button.png", "ButtonBack", OverlayElementType.Button, 416, 229, 53, 85,
            HitPath: "0.2075,0.0000 0.0943,0.0471 0.0000,0.1176 0.0000,0.8471 0.0755,0.9294 0.2075,0.9882 0.7736,0.9882 0.8868,0.9412 0.9811,0.8588 0.9811,0.1412 0.9245,0.0824 0.7736,0.0000"),
        new("DS4_OptionsShare_Button.png", "ButtonStart", OverlayElementType.Button, 996, 229, 53, 85,
            HitPath: "0.2075,0.0000 0.0943,0.0471 0.0000,0.1176 0.0000,0.8471 0.0755,0.9294 0.2075,0.9882 0.7736,0.9882 0.8868,0.9412 0.9811,0.8588 0.9811,0.1412 0.9245,0.0824 0.7736,0.0000"),

        // Guide button
        new("DS4_Home_Button.png", "ButtonGuide", OverlayElementType.Button, 688, 519, 87, 60,
            HitPath: "0.0000,0.2333 0.0000,0.7500 0.1034,0.9000 0.2184,0.9833 0.7701,0.9833 0.8851,0.9000 0.9885,0.7500 0.9885,0.2333 0.8851,0.0833 0.7701,0.0000 0.2184,0.0000 0.1034,0.0833"),

        // Analog sticks — shared clip for ring image (Y-up)
        new("DS4_V2_LeftAnalogStick.png", "LeftThumbRing", OverlayElementType.StickRing, 427, 530, 165, 147,
            HitPath: "0.1394,0.1020 0.0485,0.2109 0.0000,0.3129 0.0000,0.6939 0.1212,0.8844 0.2970,0.9932 0.6970,0.9932 0.8242,0.9252 0.9212,0.8299 0.9939,0.6939 0.9939,0.3061 0.9333,0.1837 0.8485,0.0884 0.7030,0.0000 0.3091,0.0000"),
        new("DS4_V2_RightAnalogStick.png", "RightThumbRing", OverlayElementType.StickRing, 874, 530, 165, 147,
            HitPath: "0.0606,0.1837 0.0000,0.3061 0.0000,0.6939 0.0727,0.8299 0.2000,0.9456 0.2970,0.9932 0.6970,0.9932 0.8727,0.8844 0.9818,0.7279 0.9939,0.3129 0.9273,0.1837 0.7939,0.0544 0.6848,0.0000 0.2909,0.0000 0.1697,0.0680"),

        // Clicked center (no actuator — static container for clicked-state composite)
        new("DS4_AnalogStick_Click.png", "LeftThumbButton", OverlayElementType.StickClick, 427, 528, 165, 147,
            HitPath: "0.0612,0.1802 0.0000,0.2965 0.0000,0.6977 0.0612,0.8140 0.2092,0.9535 0.2908,0.9942 0.7041,0.9942 0.8622,0.8953 0.9745,0.7442 0.9949,0.6919 0.9949,0.3023 0.9337,0.1802 0.7959,0.0465 0.7041,0.0000 0.2908,0.0000 0.1531,0.0814"),
        new("DS4_AnalogStick_Click.png", "RightThumbButton", OverlayElementType.StickClick, 875, 528, 165, 147,
            HitPath: "0.0612,0.1802 0.0000,0.2965 0.0000,0.6977 0.0612,0.8140 0.2092,0.9535 0.2908,0.9942 0.7041,0.9942 0.8622,0.8953 0.9745,0.7442 0.9949,0.6919 0.9949,0.3023 0.9337,0.1802 0.7959,0.0465 0.7041,0.0000 0.2908,0.0000 0.1531,0.0814"),

        // Touchpad click-only overlay (PNG provides the visual)
        new("", "TouchpadClick", OverlayElementType.Button, 492, 148, 482, 289),

        // Touchpad finger-position overlay (no click — click handled by TouchpadClick)
        new("", "Touchpad", OverlayElementType.Touchpad, 496, 230, 471, 200),
    ];
}
