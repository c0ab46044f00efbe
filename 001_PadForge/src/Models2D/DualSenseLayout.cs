namespace PadForge.Models2D;

/// <summary>
/// Layout definition for DualSense (PS5 Controller).
/// </summary>
public static class DualSenseLayout
{
    /// <summary>Base image width in pixels.</summary>
    public const int BaseWidth = 1467;

    /// <summary>Base image height in pixels.</summary>
    public const int BaseHeight = 816;

    /// <summary>Relative path to the base image.</summary>
    public const string BasePath = "2DModels/DualSense/DualSense_base.png";

    /// <summary>Pixel travel distance for stick overlays at maximum displacement (Y-up convention).</summary>
    public const double StickMaxTravel = 25.0;

    /// <summary>All overlay elements in this model.</summary>
    public static readonly OverlayElement[] Overlays =
    [
        // Triggers — HitPath outlines the pressed visual area (pressure-fill region).
        new("DualSense_L2-Active.png", "LeftTrigger", OverlayElementType.Trigger, 170, 1, 201, 152,
            HitPath: "0.0000,0.6118 0.0000,0.8355 0.0398,0.8355 0.2736,0.6974 0.4229,0.6513 0.6020,0.6250 0.8507,0.6447 0.8905,0.6776 0.9403,0.9868 0.9950,0.9934 0.9950,0.4145 0.9701,0.2368 0.8856,0.0921 0.7662,0.0000 0.4279,0.0000 0.3234,0.0658 0.1443,0.2961"),
        new("DualSense_L2.png", "LeftTriggerBase", OverlayElementType.TriggerBase, 170, 1, 201, 152),

        new("DualSense_R2-Active.png", "RightTrigger", OverlayElementType.Trigger, 1098, 0, 197, 149,
            HitPath: "0.0305,0.2148 0.0000,0.4094 0.0000,0.9933 0.0558,0.9866 0.1066,0.6779 0.2081,0.6309 0.5685,0.6510 0.7208,0.6980 0.9543,0.8389 0.9949,0.8389 0.9949,0.6040 0.9340,0.4564 0.7970,0.2081 0.6091,0.0201 0.5685,0.0000 0.2284,0.0000 0.1117,0.0872"),
        new("DualSense_R2.png", "RightTriggerBase", OverlayElementType.TriggerBase, 1098, 0, 197, 149),

        // Face buttons — shared highlight PNG, per-button clip shape
        new("DualSense_Cross.png", "ButtonA", OverlayElementType.Button, 1154, 478, 97, 84,
            HitPath: "0.0000,0.2500 0.0000,0.7500 0.0412,0.8333 0.1959,0.9762 0.7216,0.9881 0.8763,0.8810 0.9897,0.7143 0.9897,0.1786 0.8969,0.0714 0.7835,0.0000 0.2680,0.0000 0.1340,0.0833"),
        new("DualSense_Circle.png", "ButtonB", OverlayElementType.Button, 1268, 380, 98, 93,
            HitPath: "0.3265,0.0000 0.1429,0.1183 0.0408,0.2258 0.0000,0.3011 0.0000,0.7527 0.0510,0.8495 0.2143,0.9892 0.6837,0.9892 0.8061,0.9140 0.9082,0.8065 0.9898,0.6559 0.9898,0.1828 0.8878,0.0538 0.8061,0.0000"),
        new("DualSense_Square.png", "ButtonX", OverlayElementType.Button, 1046, 386, 99, 89,
            HitPath: "0.0808,0.1236 0.0000,0.2584 0.0000,0.7416 0.0404,0.8202 0.1515,0.9326 0.2424,0.9888 0.7374,0.9888 0.8384,0.9326 0.9495,0.8202 0.9899,0.7528 0.9899,0.2360 0.8384,0.0562 0.7475,0.0000 0.2525,0.0000"),
        new("DualSense_Triangle.png", "ButtonY", OverlayElementType.Button, 1159, 289, 100, 95,
            HitPath: "0.1700,0.0526 0.0600,0.1684 0.0000,0.2842 0.0000,0.7368 0.0900,0.8737 0.2400,0.9895 0.7300,0.9895 0.8900,0.8842 0.9900,0.7368 0.9900,0.2421 0.9000,0.1053 0.7600,0.0000 0.2600,0.0000"),

        // D-Pad Dark Overlays (dark gray at rest, highlight when pressed)
        new("DualSense_D-PAD_Up.png", "DPadUp", OverlayElementType.Button, 217, 320, 86, 98,
            HitPath: "0.0698,0.0204 0.0000,0.0714 0.0000,0.7143 0.0233,0.7653 0.3256,0.9898 0.6744,0.9898 0.9884,0.7551 0.9884,0.0714 0.8837,0.0000 0.1279,0.0000"),
        new("DualSense_D-PAD_Down.png", "DPadDown", OverlayElementType.Button, 218, 441, 86, 95,
            HitPath: "0.3140,0.0000 0.0698,0.1895 0.0000,0.2737 0.0000,0.9158 0.0930,0.9895 0.8837,0.9895 0.9884,0.9158 0.9767,0.2526 0.6628,0.0000"),
        new("DualSense_D-PAD_Left.png", "DPadLeft", OverlayElementType.Button, 135, 390, 104, 80,
            HitPath: "0.0000,0.1125 0.0000,0.8625 0.0865,0.9875 0.6827,0.9875 0.8558,0.8500 0.9904,0.7000 0.9904,0.2750 0.7019,0.0000 0.0865,0.0000"),
        new("DualSense_D-PAD_Right.png", "DPadRight", OverlayElementType.Button, 282, 390, 105, 80,
            HitPath: "0.0000,0.2875 0.0000,0.7000 0.2857,0.9875 0.9143,0.9875 0.9905,0.8750 0.9905,0.1250 0.9048,0.0000 0.2952,0.0000"),

        // Shoulder buttons — highlight PNG paired with unpressed base
        // Left shoulder: pixel-probed at x≈156, y≈86
        new("DualSense_L1-Active.png", "LeftShoulder", OverlayElementType.Button, 156, 85, 210, 124,
            HitPath: "0.0190,0.3145 0.0000,0.4758 0.0000,0.9113 0.0857,0.9919 0.4762,0.9919 0.8476,0.9113 0.9095,0.8629 0.9952,0.6774 0.9905,0.1935 0.9524,0.0323 0.9095,0.0000 0.4333,0.0000 0.3571,0.0242 0.1238,0.1694"),
        // Right shoulder — pixel-probed at x≈1100, y≈90
        new("DualSense_R1-Active.png", "RightShoulder", OverlayElementType.Button, 1100, 85, 210, 124,
            HitPath: "0.0333,0.0565 0.0000,0.2258 0.0000,0.6774 0.0238,0.7581 0.1048,0.8871 0.5190,0.9919 0.9095,0.9919 0.9952,0.9113 0.9952,0.4758 0.9762,0.3145 0.8810,0.1774 0.7238,0.0645 0.5619,0.0000 0.0857,0.0000"),

        // Create / Option
        new("DualSense_Create_Button.png", "ButtonBack", OverlayElementType.Button, 354, 258, 47, 63,
            HitPath: "0.0000,0.0635 0.0000,0.5873 0.1489,0.9048 0.2553,0.9841 0.8936,0.9841 0.9787,0.9206 0.9787,0.4127 0.8511,0.0952 0.7234,0.0000 0.1064,0.0000"),
        new("DualSense_Option_Button.png", "ButtonStart", OverlayElementType.Button, 1068, 258, 47, 63,
            HitPath: "0.2553,0.0000 0.1277,0.0952 0.0000,0.4127 0.0000,0.9206 0.0851,0.9841 0.7234,0.9841 0.8298,0.9048 0.8723,0.8413 0.8936,0.7460 0.9787,0.5873 0.9787,0.0635 0.8723,0.0000"),

        // PS Home button
        new("DualSense_Home_Button.png", "ButtonGuide", OverlayElementType.Button, 690, 547, 93, 51,
            HitPath: "0.0000,0.6275 0.0000,0.8824 0.0860,0.9412 0.3333,0.9412 0.3441,0.9804 0.7634,0.9804 0.9892,0.8431 0.9892,0.5686 0.9247,0.5294 0.8280,0.5294 0.8172,0.1961 0.7634,0.0784 0.6774,0.0000 0.3333,0.0000 0.3333,0.4510"),

        // Mic Mute button (row of LEDs); clicking activates the whole row.
        new("DualSense_Mute_Button.png", "ButtonMute", OverlayElementType.Button, 696, 624, 81, 13,
            HitPath: "0.0000,0.0000 0.0000,0.9231 0.9877,0.9231 0.9877,0.0000"),

        // Analog sticks — shared clip for ring image (Y-up)
        new("DualSense_LeftAnalogStick.png", "LeftThumbRing", OverlayElementType.StickRing, 406, 560, 175, 148,
            HitPath: "0.0629,0.1824 0.0000,0.3041 0.0000,0.6824 0.0457,0.7838 0.1257,0.8851 0.2971,0.9932 0.6971,0.9932 0.8686,0.8851 0.9886,0.7027 0.9886,0.2905 0.8686,0.1081 0.6971,0.0000 0.2971,0.0000 0.1829,0.0608"),
        new("DualSense_RightAnalogStick.png", "RightThumbRing", OverlayElementType.StickRing, 888, 561, 175, 148,
            HitPath: "0.0629,0.1824 0.0000,0.3041 0.0000,0.6824 0.0457,0.7838 0.1257,0.8851 0.2971,0.9932 0.6971,0.9932 0.8686,0.8851 0.9886,0.7027 0.9886,0.2905 0.8686,0.1081 0.6971,0.0000 0.2971,0.0000 0.1829,0.0608"),

        // Clicked center (no actuator — static container for clicked-state composite)
        new("DualSense_AnalogStick_Click.png", "LeftThumbButton", OverlayElementType.StickClick, 408, 560, 171, 148,
            HitPath: "0.0819,0.1554 0.0000,0.3041 0.0000,0.6892 0.0877,0.8446 0.2222,0.9595 0.2982,0.9932 0.6959,0.9932 0.8538,0.8986 0.9649,0.7568 0.9942,0.6892 0.9942,0.3041 0.9123,0.1554 0.7719,0.0338 0.6959,0.0000 0.2982,0.0000 0.1637,0.0743"),
        new("DualSense_AnalogStick_Click.png", "RightThumbButton", OverlayElementType.StickClick, 890, 561, 171, 148,
            HitPath: "0.0819,0.1554 0.0000,0.3041 0.0000,0.6892 0.0877,0.8446 0.2222,0.9595 0.2982,0.9932 0.6959,0.9932 0.8538,0.8986 0.9649,0.7568 0.9942,0.6892 0.9942,0.3041 0.9123,0.1554 0.7719,0.0338 0.6959,0.0000 0.2982,0.0000 0.1637,0.0743"),

        // Touchpad click-only overlay
        new("", "TouchpadClick", OverlayElementType.Button, 423, 160, 621, 322),

        // Touchpad finger-position overlay (no click — click handled by TouchpadClick)
        new("", "Touchpad", OverlayElementType.Touchpad, 484, 220, 499, 220),
    ];
}
