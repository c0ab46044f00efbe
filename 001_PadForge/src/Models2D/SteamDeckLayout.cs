/*
 * Holds the Steam Deck picture as constant data: a base image with its pixel size, a stick travel
 * value, and an Overlays table with one OverlayElement per control. Each entry gives an image file
 * name, a control identifier, an OverlayElementType, a left and top position, a width and height
 * in base-image pixels, and usually a HitPath polygon. The class has no methods and no mutable
 * state. Its boxes only make sense on the BaseWidth × BaseHeight canvas: the right-hand paddle
 * tiles end exactly at x 2241, so a resized base image means revisiting every entry.
 */
namespace PadForge.Models2D;

/// <summary>
/// Layout data for the Steam Deck.
/// </summary>
public static class SteamDeckLayout
{
    /// <summary>
    /// Canvas width in pixels that every box is placed against. For example, Paddle1 sits at x 2067
    /// with width 174 and ends at 2067 + 174 = 2241, flush with this edge, while Paddle2 starts at
    /// x 0 on the opposite edge.
    /// </summary>
    public const int    BaseWidth      = 2241;
    /// <summary>
    /// Canvas height in pixels. The lowest boxes, Paddle3 and Paddle4, start at y 639 with height
    /// 174 and end at 813, which leaves 120 pixels below them.
    /// </summary>
    public const int    BaseHeight     = 933;
    /// <summary>
    /// Relative path to the base image, using forward slashes. The overlay entries below give bare
    /// file names with no folder, so this table does not say where those images are stored.
    /// </summary>
    public const string BasePath       = "2DModels/STEAMDECK/SD_base.png";
    /// <summary>
    /// Kept as a double so a fractional travel could be set. The Steam Deck uses 22, while both
    /// Switch Pro layouts use 25. Nothing in this class reads the value.
    /// </summary>
    public const double StickMaxTravel = 22;

    /// <summary>
    /// Argument order is image, control identifier, element type, x, y, width, height. HitPath
    /// holds space-separated "x,y" vertices as fractions of the element's own box, topping out one
    /// pixel short of 1. On the 55×54 face button, 0.9818 = 54/55 and 0.9815 = 53/54. A, B, X and Y
    /// share one image and one path and form a diamond with 54–55 px steps: Y at y 244, X and B at
    /// y 298, A at y 352. Each touchpad entry has an empty image name and no HitPath, and it reuses
    /// the exact box of the click entry listed just before it. Each stick ring and its click entry
    /// also share one 125×125 box.
    /// </summary>
    public static readonly OverlayElement[] Overlays =
    [
        // --- Triggers ---
        new("SD_L2-Active.png",             "LeftTrigger",      OverlayElementType.Trigger,   268,176, 188,  37,
            HitPath: "0.0000,0.9730 0.0532,0.9730 0.1064,0.8378 0.2713,0.7027 0.2766,0.6486 0.9947,0.7027 0.9947,0.4054 0.5691,0.0000 0.1968,0.0000 0.1117,0.1892 0.0053,0.7027"),
        new("SD_R2-Active.png",             "RightTrigger",     OverlayElementType.Trigger,  1782,177, 188,  37,
            HitPath: "0.0000,0.4054 0.0000,0.7027 0.7181,0.6486 0.7234,0.7027 0.8883,0.8378 0.9362,0.9730 0.9947,0.9730 0.9947,0.7568 0.8670,0.1351 0.7979,0.0000 0.4255,0.0000"),

        // --- Shoulders ---
        new("SD_L1.png",                    "LeftShoulder",     OverlayElementType.Button,    266,196, 210,  26,
            HitPath: "0.0000,0.9615 0.0619,0.9615 0.1571,0.6923 0.3476,0.5000 0.9952,0.5000 0.9952,0.0000 0.1429,0.0000 0.0095,0.5000"),
        new("SD_R1.png",                    "RightShoulder",    OverlayElementType.Button,   1762,197, 209,  25,
            HitPath: "0.0000,0.0000 0.0000,0.5200 0.7225,0.5600 0.8469,0.7200 0.9330,0.9600 0.9952,0.9600 0.9904,0.5600 0.8517,0.0000"),

        // --- Face Buttons ---
        new("SD_Face_Button.png",           "ButtonA",          OverlayElementType.Button,   1910,352,  55,  54,
            HitPath: "0.1273,0.0370 0.0000,0.1852 0.0000,0.7963 0.0182,0.8333 0.1818,0.9815 0.8000,0.9815 0.8545,0.9444 0.9818,0.7963 0.9818,0.1852 0.9636,0.1481 0.8000,0.0000 0.1818,0.0000"),
        new("SD_Face_Button.png",           "ButtonB",          OverlayElementType.Button,   1964,298,  55,  54,
            HitPath: "0.1273,0.0370 0.0000,0.1852 0.0000,0.7963 0.0182,0.8333 0.1818,0.9815 0.8000,0.9815 0.8545,0.9444 0.9818,0.7963 0.9818,0.1852 0.9636,0.1481 0.8000,0.0000 0.1818,0.0000"),
        new("SD_Face_Button.png",           "ButtonX",          OverlayElementType.Button,   1855,298,  55,  54,
            HitPath: "0.1273,0.0370 0.0000,0.1852 0.0000,0.7963 0.0182,0.8333 0.1818,0.9815 0.8000,0.9815 0.8545,0.9444 0.9818,0.7963 0.9818,0.1852 0.9636,0.1481 0.8000,0.0000 0.1818,0.0000"),
        new("SD_Face_Button.png",           "ButtonY",          OverlayElementType.Button,   1910,244,  55,  54,
            HitPath: "0.1273,0.0370 0.0000,0.1852 0.0000,0.7963 0.0182,0.8333 0.1818,0.9815 0.8000,0.9815 0.8545,0.9444 0.9818,0.7963 0.9818,0.1852 0.9636,0.1481 0.8000,0.0000 0.1818,0.0000"),

        // --- D-Pad ---
        new("SD_D-PAD_Up.png",              "DPadUp",           OverlayElementType.Button,    282,256,  51,  68,
            HitPath: "0.0196,0.0000 0.0000,0.0147 0.0000,0.7206 0.3529,0.9853 0.6275,0.9853 0.9804,0.7206 0.9804,0.0147 0.9608,0.0000"),
        new("SD_D-PAD_Down.png",            "DPadDown",         OverlayElementType.Button,    281,325,  52,  68,
            HitPath: "0.3654,0.0000 0.0000,0.2794 0.0000,0.9706 0.0192,0.9853 0.9615,0.9853 0.9808,0.9706 0.9808,0.2794 0.6154,0.0000"),
        new("SD_D-PAD_Left.png",            "DPadLeft",         OverlayElementType.Button,    238,298,  69,  53,
            HitPath: "0.0000,0.0377 0.0000,0.9245 0.0435,0.9811 0.7101,0.9811 0.9855,0.6226 0.9855,0.3585 0.7101,0.0000 0.0290,0.0000"),
        new("SD_D-PAD_Right.png",           "DPadRight",        OverlayElementType.Button,    307,298,  69,  53,
            HitPath: "0.0000,0.3585 0.0000,0.6226 0.2754,0.9811 0.9420,0.9811 0.9855,0.9245 0.9855,0.0377 0.9565,0.0000 0.2754,0.0000"),

        // --- System Buttons ---
        new("SD_View-Menu_Button.png",      "ButtonBack",       OverlayElementType.Button,    384,239,  47,  24,
            HitPath: "0.0000,0.0000 0.0000,0.9583 0.9787,0.9583 0.9787,0.0000"),
        new("SD_View-Menu_Button.png",      "ButtonStart",      OverlayElementType.Button,   1810,239,  47,  24,
            HitPath: "0.0000,0.0000 0.0000,0.9583 0.9787,0.9583 0.9787,0.0000"),
        new("SD_Guide-QuickMenu_Button.png", "ButtonGuide",     OverlayElementType.Button,    467,697,  91,  40,
            HitPath: "0.0000,0.1250 0.0000,0.8500 0.0549,0.9750 0.9341,0.9750 0.9890,0.8500 0.9890,0.1250 0.9341,0.0000 0.0549,0.0000"),
        new("SD_Guide-QuickMenu_Button.png", "ButtonQuickAccess", OverlayElementType.Button,  1683,697,  91,  40,
            HitPath: "0.0000,0.1250 0.0000,0.8500 0.0549,0.9750 0.9341,0.9750 0.9890,0.8500 0.9890,0.1250 0.9341,0.0000 0.0549,0.0000"),

        // --- Sticks ---
        new("SD_LeftAnalogStick.png",       "LeftThumbRing",    OverlayElementType.StickRing,  421,292, 125, 125,
            HitPath: "0.2720,0.0000 0.1120,0.1040 0.0000,0.2720 0.0000,0.7200 0.1040,0.8800 0.2720,0.9920 0.7200,0.9920 0.8320,0.9280 0.9280,0.8320 0.9920,0.7200 0.9920,0.2720 0.8880,0.1120 0.7200,0.0000"),
        new("SD_RightAnalogStick.png",      "RightThumbRing",   OverlayElementType.StickRing, 1694,293, 125, 125,
            HitPath: "0.2720,0.0000 0.1120,0.1040 0.0000,0.2720 0.0000,0.7200 0.1040,0.8800 0.2720,0.9920 0.7200,0.9920 0.8320,0.9280 0.9280,0.8320 0.9920,0.7200 0.9920,0.2720 0.8880,0.1120 0.7200,0.0000"),
        new("SD_Joystick_Click.png",        "LeftThumbButton",  OverlayElementType.StickClick,  421,292, 125, 125,
            HitPath: "0.2720,0.0000 0.1600,0.0640 0.0640,0.1600 0.0000,0.2720 0.0000,0.7200 0.0640,0.8320 0.1600,0.9280 0.2720,0.9920 0.7200,0.9920 0.8400,0.9200 0.9200,0.8400 0.9920,0.7200 0.9920,0.2720 0.9200,0.1520 0.8400,0.0720 0.7200,0.0000"),
        new("SD_Joystick_Click.png",        "RightThumbButton", OverlayElementType.StickClick, 1694,293, 125, 125,
            HitPath: "0.2720,0.0000 0.1600,0.0640 0.0640,0.1600 0.0000,0.2720 0.0000,0.7200 0.0640,0.8320 0.1600,0.9280 0.2720,0.9920 0.7200,0.9920 0.8400,0.9200 0.9200,0.8400 0.9920,0.7200 0.9920,0.2720 0.9200,0.1520 0.8400,0.0720 0.7200,0.0000"),

        // --- Trackpads (touch areas have no image) ---
        new("SD_Touchpad_Click.png",        "LeftTouchpadClick",  OverlayElementType.Button,    364,462, 197, 197,
            HitPath: "0.0203,0.0000 0.0000,0.0203 0.0000,0.9746 0.0203,0.9949 0.9746,0.9949 0.9949,0.9746 0.9949,0.0203 0.9746,0.0000"),
        new("", "LeftTouchpad",   OverlayElementType.Touchpad,    364,462, 197, 197),
        new("SD_Touchpad_Click.png",        "RightTouchpadClick", OverlayElementType.Button,   1679,462, 197, 197,
            HitPath: "0.0203,0.0000 0.0000,0.0203 0.0000,0.9746 0.0203,0.9949 0.9746,0.9949 0.9949,0.9746 0.9949,0.0203 0.9746,0.0000"),
        new("", "RightTouchpad",  OverlayElementType.Touchpad,   1679,462, 197, 197),

        // --- Back paddles ---
        new("SD_CompactTile.png",           "Paddle2",          OverlayElementType.Button,      0,455, 174, 175,
            HitPath: "0.0000,0.0000 0.0000,0.9943 0.9943,0.9943 0.9943,0.0000"),
        new("SD_CompactTile.png",           "Paddle4",          OverlayElementType.Button,      0,639, 174, 174,
            HitPath: "0.0000,0.0000 0.0000,0.9943 0.9943,0.9943 0.9943,0.0000"),
        new("SD_CompactTile.png",           "Paddle1",          OverlayElementType.Button,   2067,455, 174, 175,
            HitPath: "0.0000,0.0000 0.0000,0.9943 0.9943,0.9943 0.9943,0.0000"),
        new("SD_CompactTile.png",           "Paddle3",          OverlayElementType.Button,   2067,639, 174, 174,
            HitPath: "0.0000,0.0000 0.0000,0.9943 0.9943,0.9943 0.9943,0.0000"),
    ];
}
