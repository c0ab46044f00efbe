/*
 * Describes a 1862×1040 Steam Controller 2 picture as fixed data: the base image path and size, a
 * stick travel value, and a table of overlay entries. Each entry gives an image file name, the
 * control name it stands for, an element type and a pixel box (x, y, width, height) on the base
 * image. Most entries also carry an outline polygon written as space-separated "x,y" pairs.
 * Nothing here computes anything. Whatever draws or hit-tests the picture reads these members, so
 * every box and outline has to stay in the base image's pixel space.
 */
namespace PadForge.Models2D;

/// <summary>
/// The class holds only constants and one static readonly array. The array is built once when the
/// type is first used, so there is no instance and no call order to respect.
/// </summary>
public static class SteamController2Layout
{
    /// <summary>
    /// Width of the base image in pixels. The boxes are laid out symmetrically against it: the
    /// right column starts at x 1692, and 1692 + 150 = 1842 leaves the same 20-pixel margin as the
    /// left column at x 20.
    /// </summary>
    public const int BaseWidth = 1862;
    /// <summary>
    /// Height of the base image in pixels. Each side column stacks shoulder, trigger and two
    /// paddles at y 196, 362, 528 and 694, a 166-pixel step made of a 150 box plus a 16 gap. The
    /// last box ends at 694 + 150 = 844, inside the 1040 height.
    /// </summary>
    public const int BaseHeight = 1040;
    /// <summary>
    /// Relative path of the background image, written with forward slashes. The overlay file names
    /// in the table below are bare names with no folder part.
    /// </summary>
    public const string BasePath = "2DModels/STEAMCONTROLLER2/SC2_base.png";

    /// <summary>
    /// Stick travel limit for this layout, kept as a double: 25.0 here against 28.0 in the other
    /// layout. The stick overlays it goes with keep their centres aligned. A 165-pixel ring at x
    /// 636 and a 120-pixel button at x 658 are offset by 22, giving centres of 636 + 82.5 = 718.5
    /// and 658 + 60 = 718.
    /// </summary>
    public const double StickMaxTravel = 25.0;

    /// <summary>
    /// Outline pairs are fractions of the entry's own box, not base-image pixels. In a 150×150 box,
    /// 0.9867,0.9933 lands at about (148, 149) from the box's top-left corner. In the 347-wide
    /// touchpad click box, x 0.1354 lands at about 47. Each touchpad entry has an empty image name
    /// and no polygon, and it repeats the box of the click button just above it. Changing one of
    /// those boxes without the other splits the touch area from its click outline. The trigger,
    /// shoulder and paddle entries all reuse one five-point outline.
    /// </summary>
    public static readonly OverlayElement[] Overlays =
    [
        // ─── Trigger ───
        new("SC2_LeftTrigger.png", "LeftTrigger",
            OverlayElementType.Trigger, 20, 362, 150, 150,
            "0.0200,0.0000 0.0000,0.0200 0.0000,0.9800 0.9867,0.9933 0.9933,0.0133"),

        new("SC2_RightTrigger.png", "RightTrigger",
            OverlayElementType.Trigger, 1692, 362, 150, 150,
            "0.0200,0.0000 0.0000,0.0200 0.0000,0.9800 0.9867,0.9933 0.9933,0.0133"),
        

        // ─── Linkes Touchpad Button ───
        new("SC2_LeftTouchpadClick.png", "LeftTouchpadClick",
            OverlayElementType.Button, 479, 454, 347, 344,
            "0.1354,0.0145 0.0778,0.0988 0.0000,0.5610 0.0058,0.8401 0.1009,0.9128 0.5735,0.9971 0.8559,0.9855 0.9251,0.8750 0.9942,0.4535 0.9827,0.1453 0.8847,0.0814 0.4207,0.0000"),
        new("", "LeftTouchpad",
            OverlayElementType.Touchpad, 479, 454, 347, 344),

        // ─── Rechtes Touchpad Button ───
        new("SC2_RightTouchpadClick.png", "RightTouchpadClick",
            OverlayElementType.Button, 1035, 454, 346, 344, 
            "0.8584,0.0116 0.5751,0.0000 0.1012,0.0843 0.0116,0.1483 0.0000,0.4390 0.0723,0.8779 0.1445,0.9884 0.4220,0.9971 0.8960,0.9128 0.9855,0.8488 0.9971,0.5610 0.9191,0.0959"),
        new("", "RightTouchpad",
            OverlayElementType.Touchpad, 1035, 454, 346, 344),

        // ─── D-Pad ───
        new("SC2_DPadUp.png", "DPadUp",
            OverlayElementType.Button, 435, 136, 88, 114,
            "0.1364,0.0351 0.0682,0.0965 0.0682,0.5000 0.0114,0.5789 0.0114,0.6404 0.4545,0.9825 0.5341,0.9825 0.9773,0.6404 0.9773,0.5789 0.9205,0.5088 0.9091,0.0877 0.8409,0.0351 0.6818,0.0088 0.3068,0.0088"),
        new("SC2_DPadDown.png", "DPadDown",
            OverlayElementType.Button, 435, 243, 88, 115,
            "0.4545,0.0087 0.0114,0.3478 0.0114,0.4174 0.0682,0.4870 0.0682,0.8870 0.1250,0.9478 0.3182,0.9826 0.6705,0.9826 0.8409,0.9565 0.9091,0.9043 0.9205,0.4783 0.9773,0.4087 0.9773,0.3478 0.5341,0.0087"),
        new("SC2_DPadLeft.png", "DPadLeft",
            OverlayElementType.Button, 368, 203, 115, 88,
            "0.9826,0.4545 0.6435,0.0114 0.5826,0.0114 0.4696,0.0795 0.0870,0.0795 0.0348,0.1477 0.0087,0.3182 0.0087,0.6705 0.0348,0.8409 0.0696,0.8977 0.1130,0.9205 0.5130,0.9205 0.5826,0.9773 0.6435,0.9773 0.9826,0.5341"),
        new("SC2_DPadRight.png", "DPadRight",
            OverlayElementType.Button, 476, 203, 114, 88,
            "0.0088,0.4545 0.0088,0.5341 0.3509,0.9773 0.4123,0.9773 0.4912,0.9205 0.8947,0.9205 0.9474,0.8636 0.9825,0.6705 0.9825,0.3182 0.9561,0.1477 0.8947,0.0682 0.4912,0.0682 0.4123,0.0114 0.3509,0.0114"),
        

        // ─── A/B/X/Y Buttons ───

        new("SC2_ButtonA.png", "ButtonA", OverlayElementType.Button,
            1335, 285, 93, 94, 
            "0.3011,0.0319 0.1720,0.1064 0.0753,0.2128 0.0108,0.3723 0.0108,0.6170 0.0323,0.6915 0.1075,0.8191 0.2151,0.9149 0.3763,0.9787 0.6129,0.9787 0.6882,0.9574 0.8065,0.8936 0.8925,0.8085 0.9785,0.6277 0.9785,0.3617 0.8925,0.1809 0.8065,0.0957 0.6882,0.0319 0.6129,0.0106 0.3763,0.0106"),
        new("SC2_ButtonB.png", "ButtonB", OverlayElementType.Button,
            1421, 200, 93, 93,
            "0.3656,0.0108 0.1828,0.0968 0.0753,0.2151 0.0108,0.3763 0.0215,0.6559 0.0968,0.8065 0.2688,0.9462 0.3656,0.9785 0.6237,0.9785 0.8065,0.8925 0.9140,0.7742 0.9785,0.6129 0.9677,0.3333 0.8925,0.1828 0.7957,0.0860 0.6129,0.0108"),
        new("SC2_ButtonX.png", "ButtonX", OverlayElementType.Button,
            1250, 200, 94, 94,
            "0.2128,0.0745 0.1064,0.1702 0.0213,0.3298 0.0106,0.6064 0.0426,0.7128 0.1170,0.8298 0.2766,0.9468 0.3830,0.9787 0.6064,0.9787 0.7128,0.9468 0.8830,0.8191 0.9574,0.6915 0.9787,0.6170 0.9787,0.3723 0.9574,0.2979 0.8936,0.1809 0.8085,0.0957 0.6915,0.0319 0.6170,0.0106 0.3723,0.0106"),
        new("SC2_ButtonY.png", "ButtonY", OverlayElementType.Button,
            1335, 115, 93, 93,
            "0.2688,0.0430 0.0968,0.1828 0.0215,0.3333 0.0108,0.6129 0.0753,0.7742 0.2151,0.9140 0.3763,0.9785 0.6129,0.9785 0.7742,0.9140 0.8925,0.8065 0.9462,0.7204 0.9785,0.6129 0.9785,0.3656 0.9355,0.2473 0.8065,0.0968 0.6237,0.0108 0.3763,0.0108"),
        

        // ─── Buttons ───
        new("SC2_ButtonBack.png", "ButtonBack", OverlayElementType.Button,
            621, 119, 97, 45,
            "0.0103,0.3111 0.0103,0.6667 0.0412,0.8000 0.1443,0.9556 0.8454,0.9556 0.8969,0.9111 0.9485,0.8000 0.9794,0.6667 0.9691,0.2444 0.9072,0.0889 0.8454,0.0222 0.1443,0.0222 0.0825,0.0889"),
        new("SC2_ButtonStart.png", "ButtonStart", OverlayElementType.Button,
            1143, 119, 97, 45,
            "0.0103,0.3111 0.0103,0.6667 0.0412,0.8222 0.1340,0.9556 0.8454,0.9556 0.9072,0.8889 0.9794,0.6667 0.9794,0.3111 0.9072,0.0889 0.8351,0.0222 0.1546,0.0222 0.0825,0.0889"),
        new("SC2_ButtonGuide.png", "ButtonGuide", OverlayElementType.Button,
            879, 196, 102, 102,
            "0.2843,0.0392 0.1863,0.0980 0.0490,0.2647 0.0098,0.3922 0.0098,0.6078 0.0294,0.6765 0.0980,0.8039 0.1863,0.8922 0.2843,0.9510 0.3824,0.9804 0.6078,0.9804 0.7059,0.9510 0.7941,0.9020 0.8922,0.8039 0.9608,0.6863 0.9804,0.6078 0.9804,0.3824 0.9510,0.2843 0.8922,0.1863 0.8039,0.0980 0.7059,0.0392 0.6078,0.0098 0.3824,0.0098"),
        new("SC2_ButtonQuickAccess.png", "ButtonQuickAccess", OverlayElementType.Button,
            864, 603, 132, 58,
            "0.0076,0.3103 0.0227,0.7069 0.0758,0.8793 0.1515,0.9655 0.8409,0.9655 0.9318,0.8448 0.9621,0.7414 0.9848,0.5172 0.9848,0.3103 0.9242,0.1034 0.8485,0.0172 0.1439,0.0172 0.0682,0.1034"),
        

        // ─── Analoge Sticks ───
        new("SC2_LeftThumbRing.png", "LeftThumbRing",
            OverlayElementType.StickRing, 636, 270, 165, 165,
            "0.3030,0.0182 0.1576,0.1030 0.0667,0.2061 0.0000,0.3697 0.0000,0.6242 0.0364,0.7333 0.1576,0.8909 0.3030,0.9758 0.3636,0.9939 0.6303,0.9939 0.7212,0.9636 0.8909,0.8364 0.9758,0.6909 0.9939,0.6242 0.9939,0.3697 0.9636,0.2727 0.8364,0.1030 0.6909,0.0182 0.6303,0.0000 0.3636,0.0000"),
        new("SC2_RightThumbRing.png", "RightThumbRing",
            OverlayElementType.StickRing, 1060, 270, 165, 165,
            "0.2848,0.0242 0.1636,0.0970 0.0788,0.1879 0.0242,0.2848 0.0000,0.3636 0.0000,0.6303 0.0242,0.7091 0.0970,0.8303 0.1879,0.9152 0.2848,0.9697 0.3636,0.9939 0.6303,0.9939 0.7212,0.9636 0.8909,0.8364 0.9758,0.6909 0.9939,0.6242 0.9939,0.3697 0.9636,0.2727 0.8364,0.1030 0.7091,0.0242 0.6303,0.0000 0.3636,0.0000"),
        new("SC2_LeftThumbButton.png", "LeftThumbButton",
            OverlayElementType.StickClick, 658, 292, 120, 120,
            "0.3250,0.0250 0.1833,0.1000 0.1000,0.1833 0.0333,0.3000 0.0083,0.3917 0.0083,0.6000 0.0333,0.6917 0.1000,0.8083 0.1833,0.8917 0.3000,0.9583 0.3833,0.9833 0.6083,0.9833 0.6917,0.9583 0.8000,0.9000 0.8917,0.8083 0.9583,0.6917 0.9833,0.6000 0.9833,0.3917 0.9583,0.3000 0.8917,0.1833 0.8083,0.1000 0.7083,0.0417 0.6000,0.0083"),
        new("SC2_RightThumbButton.png", "RightThumbButton",
            OverlayElementType.StickClick, 1082, 292, 120, 120,
            "0.3250,0.0250 0.1833,0.1000 0.1000,0.1833 0.0417,0.2833 0.0083,0.3917 0.0083,0.6000 0.0333,0.6917 0.1000,0.8083 0.1833,0.8917 0.3000,0.9583 0.3833,0.9833 0.6083,0.9833 0.6917,0.9583 0.8000,0.9000 0.9000,0.8000 0.9583,0.6917 0.9833,0.6083 0.9833,0.3917 0.9583,0.3000 0.8917,0.1833 0.8083,0.1000 0.7083,0.0417 0.6000,0.0083"),
        

        // ─── Shoulder Buttons ───
        new("SC2_LeftShoulder.png", "LeftShoulder",
            OverlayElementType.Button, 20, 196, 150, 150,
            "0.0200,0.0000 0.0000,0.0200 0.0000,0.9800 0.9867,0.9933 0.9933,0.0133"),
        new("SC2_Paddle2.png", "Paddle2",
            OverlayElementType.Button, 20, 528, 150, 150,
            "0.0200,0.0000 0.0000,0.0200 0.0000,0.9800 0.9867,0.9933 0.9933,0.0133"),
        new("SC2_Paddle4.png", "Paddle4",
            OverlayElementType.Button, 20, 694, 150, 150,
            "0.0200,0.0000 0.0000,0.0200 0.0000,0.9800 0.9867,0.9933 0.9933,0.0133"),
        new("SC2_RightShoulder.png", "RightShoulder",
            OverlayElementType.Button, 1692, 196, 150, 150,
            "0.0200,0.0000 0.0000,0.0200 0.0000,0.9800 0.9867,0.9933 0.9933,0.0133"),
        new("SC2_Paddle1.png", "Paddle1",
            OverlayElementType.Button, 1692, 528, 150, 150,
            "0.0200,0.0000 0.0000,0.0200 0.0000,0.9800 0.9867,0.9933 0.9933,0.0133"),
        new("SC2_Paddle3.png", "Paddle3",
            OverlayElementType.Button, 1692, 694, 150, 150,
            "0.0200,0.0000 0.0000,0.0200 0.0000,0.9800 0.9867,0.9933 0.9933,0.0133"),
    ];
}
