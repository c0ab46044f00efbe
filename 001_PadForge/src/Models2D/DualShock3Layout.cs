namespace PadForge.Models2D;

/// <summary>
/// Layout definition for DualShock 3 (PS3 Controller).
/// </summary>
public static class DualShock3Layout
{
    /// <summary>Base image width in pixels.</summary>
    public const int BaseWidth = 1466;

    /// <summary>Base image height in pixels.</summary>
    public const int BaseHeight = 925;

    /// <summary>Relative path to the base image.</summary>
    public const string BasePath = "2DModels/DS3/DS3_base.png";

    /// <summary>Pixel travel distance for stick overlays at maximum displacement (Y-up convention).</summary>
    public const double StickMaxTravel = 25.0;

    /// <summary>All overlay elements in this model.</summary>
    public static readonly OverlayElement[] Overlays =
    [
        // Triggers
        new("DS3_L2-Active.png", "LeftTrigger", OverlayElementType.Trigger, 198, 0, 226, 109,
            HitPath: "0.0221,0.4495 0.0265,0.9450 0.0575,0.9450 0.1106,0.8532 0.1372,0.7156 0.1814,0.6514 0.2965,0.5872 0.5000,0.5505 0.8053,0.6422 0.8717,0.8440 0.9425,0.9450 0.9735,0.9266 0.9690,0.4312 0.8938,0.3119 0.8407,0.1376 0.7566,0.0826 0.5973,0.0367 0.2389,0.0826 0.1283,0.1651 0.0885,0.3211"),
        new("DS3_L2.png", "LeftTriggerBase", OverlayElementType.TriggerBase, 198, 0, 226, 109),
        new("DS3_R2-Active.png", "RightTrigger", OverlayElementType.Trigger, 1042, 0, 226, 109,
            HitPath: "0.0221,0.4495 0.0265,0.9450 0.0531,0.9450 0.1239,0.8440 0.1903,0.6422 0.4292,0.5505 0.6018,0.5596 0.8009,0.6422 0.8584,0.7156 0.8850,0.8532 0.9381,0.9450 0.9735,0.9266 0.9690,0.4312 0.9071,0.3211 0.8673,0.1651 0.7566,0.0826 0.5265,0.0367 0.2389,0.0826 0.1549,0.1376 0.1018,0.3119"),
        new("DS3_R2.png", "RightTriggerBase", OverlayElementType.TriggerBase, 1042, 0, 226, 109),

        // Face buttons — shared highlight PNG diamond clip
        new("DS3_Face_Button.png", "ButtonA", OverlayElementType.Button, 1106, 461, 109, 110,
            HitPath: "0.3761,0.0545 0.2294,0.1182 0.1009,0.2545 0.0459,0.4182 0.0550,0.6273 0.1193,0.7636 0.1835,0.8364 0.2752,0.9000 0.4404,0.9455 0.6514,0.9273 0.7890,0.8545 0.8624,0.7818 0.9174,0.6909 0.9450,0.6000 0.9358,0.3545 0.8624,0.2091 0.7523,0.1091 0.5596,0.0455"),
        new("DS3_Face_Button.png", "ButtonB", OverlayElementType.Button, 1226, 350, 109, 110,
            HitPath: "0.3761,0.0545 0.2294,0.1182 0.1009,0.2545 0.0459,0.4182 0.0550,0.6273 0.1193,0.7636 0.1835,0.8364 0.2752,0.9000 0.4404,0.9455 0.6514,0.9273 0.7890,0.8545 0.8624,0.7818 0.9174,0.6909 0.9450,0.6000 0.9358,0.3545 0.8624,0.2091 0.7523,0.1091 0.5596,0.0455"),
        new("DS3_Face_Button.png", "ButtonX", OverlayElementType.Button, 986, 350, 109, 110,
            HitPath: "0.3761,0.0545 0.2294,0.1182 0.1009,0.2545 0.0459,0.4182 0.0550,0.6273 0.1193,0.7636 0.1835,0.8364 0.2752,0.9000 0.4404,0.9455 0.6514,0.9273 0.7890,0.8545 0.8624,0.7818 0.9174,0.6909 0.9450,0.6000 0.9358,0.3545 0.8624,0.2091 0.7523,0.1091 0.5596,0.0455"),
        new("DS3_Face_Button.png", "ButtonY", OverlayElementType.Button, 1106, 239, 109, 110,
            HitPath: "0.3761,0.0545 0.2294,0.1182 0.1009,0.2545 0.0459,0.4182 0.0550,0.6273 0.1193,0.7636 0.1835,0.8364 0.2752,0.9000 0.4404,0.9455 0.6514,0.9273 0.7890,0.8545 0.8624,0.7818 0.9174,0.6909 0.9450,0.6000 0.9358,0.3545 0.8624,0.2091 0.7523,0.1091 0.5596,0.0455"),

        // D-Pad — each overlay continues the cross arms from the base image
        new("DS3_D-PAD_Up.png", "DPadUp", OverlayElementType.Button, 260, 284, 87, 98,
            HitPath: "0.1149,0.0510 0.0575,0.1020 0.0575,0.6633 0.1149,0.7245 0.4023,0.9184 0.4598,0.9388 0.5747,0.9286 0.9310,0.6735 0.9310,0.0918 0.8851,0.0510"),
        new("DS3_D-PAD_Down.png", "DPadDown", OverlayElementType.Button, 260, 440, 87, 97,
            HitPath: "0.4368,0.0515 0.1034,0.2680 0.0575,0.3196 0.0575,0.8969 0.1034,0.9381 0.8851,0.9381 0.9310,0.8969 0.9310,0.3093 0.5862,0.0619"),
        new("DS3_D-PAD_Left.png", "DPadLeft", OverlayElementType.Button, 179, 367, 98, 87,
            HitPath: "0.2959,0.0690 0.0510,0.4368 0.0510,0.5632 0.2653,0.8851 0.3163,0.9310 0.9082,0.9195 0.9388,0.8621 0.9388,0.1264 0.9184,0.0805 0.8878,0.0575"),
        new("DS3_D-PAD_Right.png", "DPadRight", OverlayElementType.Button, 331, 367, 97, 87,
            HitPath: "0.0825,0.0690 0.0515,0.1149 0.0515,0.8851 0.0928,0.9310 0.6804,0.9310 0.9381,0.5632 0.9278,0.4023 0.7320,0.1149 0.6701,0.0575"),

        // Shoulder buttons
        new("DS3_L1-Active.png", "LeftShoulder", OverlayElementType.Button, 198, 50, 226, 66,
            HitPath: "0.0221,0.7273 0.0221,0.8182 0.3407,0.9091 0.6726,0.9091 0.9690,0.8182 0.9690,0.7121 0.8894,0.5000 0.8407,0.2273 0.6239,0.0758 0.3894,0.0758 0.1681,0.2121 0.1106,0.3333 0.0885,0.5303"),
        new("DS3_R1-Active.png", "RightShoulder", OverlayElementType.Button, 1042, 50, 226, 66,
            HitPath: "0.0265,0.7121 0.0354,0.8333 0.3230,0.9091 0.6549,0.9091 0.9735,0.8182 0.9735,0.7273 0.9071,0.5303 0.8850,0.3333 0.8584,0.2576 0.7522,0.1364 0.6062,0.0758 0.3717,0.0758 0.1549,0.2273 0.1062,0.5000"),

        // Select / Start
        new("DS3_Select_Button.png", "ButtonBack", OverlayElementType.Button, 565, 380, 80, 55,
            HitPath: "0.0875,0.1273 0.0625,0.2000 0.0625,0.7818 0.1000,0.8727 0.1250,0.8909 0.8625,0.8909 0.9125,0.8364 0.9250,0.8000 0.9250,0.1818 0.8875,0.1091 0.8625,0.0909 0.1250,0.0909"),
        new("DS3_Start_Button.png", "ButtonStart", OverlayElementType.Button, 818, 379, 75, 57,
            HitPath: "0.0667,0.1228 0.0667,0.8596 0.1067,0.8947 0.2400,0.8947 0.4133,0.8070 0.4533,0.8070 0.6667,0.7018 0.8667,0.6316 0.9200,0.5789 0.9200,0.4035 0.8800,0.3509 0.7600,0.3158 0.6267,0.2456 0.5867,0.2456 0.2400,0.0877 0.1067,0.0877"),

        // Guide button
        new("DS3_Home_Button.png", "ButtonGuide", OverlayElementType.Button, 684, 438, 98, 98,
            HitPath: "0.3469,0.0612 0.2245,0.1224 0.0918,0.2755 0.0510,0.4082 0.0510,0.5816 0.0714,0.6633 0.1327,0.7755 0.2143,0.8571 0.3265,0.9184 0.4082,0.9388 0.5816,0.9388 0.7143,0.8980 0.8673,0.7653 0.9286,0.6429 0.9388,0.3878 0.9184,0.3163 0.8367,0.1837 0.7551,0.1122 0.6020,0.0510"),

        // Analog sticks — shared clip for ring image (Y-up)
        new("DS3_AnalogStick.png", "LeftThumbRing", OverlayElementType.StickRing, 419, 518, 196, 196,
            HitPath: "0.3112,0.0153 0.1531,0.1071 0.0255,0.2857 0.0000,0.3673 0.0000,0.6276 0.0255,0.7092 0.1531,0.8878 0.3112,0.9796 0.6276,0.9949 0.7092,0.9694 0.8878,0.8418 0.9796,0.6837 0.9949,0.3673 0.9694,0.2857 0.8878,0.1531 0.7092,0.0255 0.6276,0.0000"),
        new("DS3_AnalogStick.png", "RightThumbRing", OverlayElementType.StickRing, 851, 518, 196, 196,
            HitPath: "0.3112,0.0153 0.1531,0.1071 0.0255,0.2857 0.0000,0.3673 0.0000,0.6276 0.0255,0.7092 0.1531,0.8878 0.3112,0.9796 0.6276,0.9949 0.7092,0.9694 0.8878,0.8418 0.9796,0.6837 0.9949,0.3673 0.9694,0.2857 0.8878,0.1531 0.7092,0.0255 0.6276,0.0000"),

        // Clicked center (no actuator — static container for clicked-state composite)
        new("DS3_AnalogStick_Click.png", "LeftThumbButton", OverlayElementType.StickClick, 419, 518, 196, 196,
            HitPath: "0.3112,0.0153 0.1531,0.1071 0.0255,0.2857 0.0000,0.3673 0.0000,0.6276 0.0255,0.7092 0.1531,0.8878 0.3112,0.9796 0.6276,0.9949 0.7092,0.9694 0.8878,0.8418 0.9796,0.6837 0.9949,0.3673 0.9694,0.2857 0.8878,0.1531 0.7092,0.0255 0.6276,0.0000"),
        new("DS3_AnalogStick_Click.png", "RightThumbButton", OverlayElementType.StickClick, 851, 518, 196, 196,
            HitPath: "0.3112,0.0153 0.1531,0.1071 0.0255,0.2857 0.0000,0.3673 0.0000,0.6276 0.0255,0.7092 0.1531,0.8878 0.3112,0.9796 0.6276,0.9949 0.7092,0.9694 0.8878,0.8418 0.9796,0.6837 0.9949,0.3673 0.9694,0.2857 0.8878,0.1531 0.7092,0.0255 0.6276,0.0000"),
    ];
}
