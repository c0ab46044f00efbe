namespace PadForge.Common.Input.Peripherals;

/// <summary>Const IDs + enum mappings for the iCUE LED SDK.</summary>
internal static class IcueLeds
{
    /// <summary>Pinned upstream SDK commit.</summary>
    internal const string SdkCommit = "890bc3e27e651f19ff73eff87bfa6497bb93dac5";

    /// <summary>Keyboard group.</summary>
    internal const int GroupKeyboard = 0;

    /// <summary>Keyboard G-key group.</summary>
    internal const int GroupKeyboardGKeys = 1;

    /// <summary>Keyboard edge group.</summary>
    internal const int GroupKeyboardEdge = 2;

    /// <summary>Keyboard OEM group.</summary>
    internal const int GroupKeyboardOem = 3;

    /// <summary>Mouse group.</summary>
    internal const int GroupMouse = 4;

    /// <summary>Mouse pad group.</summary>
    internal const int GroupMousemat = 5;

    /// <summary>Headset group.</summary>
    internal const int GroupHeadset = 6;

    /// <summary>Headset stand group.</summary>
    internal const int GroupHeadsetStand = 7;

    /// <summary>Memory modules group (RAM).</summary>
    internal const int GroupMemoryModule = 8;

    /// <summary>Motherboard group.</summary>
    internal const int GroupMotherboard = 9;

    /// <summary>Graphics card group.</summary>
    internal const int GroupGraphicsCard = 10;

    /// <summary>DIY devices channel 1.</summary>
    internal const int GroupDIYChannel1 = 11;

    /// <summary>DIY devices channel 2.</summary>
    internal const int GroupDIYChannel2 = 12;

    /// <summary>DIY devices channel 3.</summary>
    internal const int GroupDIYChannel3 = 13;

    /// <summary>Touchbar group.</summary>
    internal const int GroupTouchbar = 14;

    /// <summary>Game controller group.</summary>
    internal const int GroupGameController = 15;

    /// <summary>
    /// 129 named keyboard keys: (id, hidCode, label, name).
    /// </summary>
    internal static readonly (int Id, ushort HidCode, LightLabel Label, string Name)[] KeyboardKeys =
    [
        (1, 41, 0, "CLK_Escape"),
        (2, 58, 0, "CLK_F1"),
        (3, 59, 0, "CLK_F2"),
        (4, 60, 0, "CLK_F3"),
        (5, 61, 0, "CLK_F4"),
        (6, 62, 0, "CLK_F5"),
        (7, 63, 0, "CLK_F6"),
        (8, 64, 0, "CLK_F7"),
        (9, 65, 0, "CLK_F8"),
        (10, 66, 0, "CLK_F9"),
        (11, 67, 0, "CLK_F10"),
        (12, 68, 0, "CLK_F11"),
        (13, 69, 0, "CLK_F12"),
        (14, 53, 0, "CLK_GraveAccentAndTilde"),
        (15, 30, 0, "CLK_1"),
        (16, 31, 0, "CLK_2"),
        (17, 32, 0, "CLK_3"),
        (18, 33, 0, "CLK_4"),
        (19, 34, 0, "CLK_5"),
        (20, 35, 0, "CLK_6"),
        (21, 36, 0, "CLK_7"),
        (22, 37, 0, "CLK_8"),
        (23, 38, 0, "CLK_9"),
        (24, 39, 0, "CLK_0"),
        (25, 45, 0, "CLK_MinusAndUnderscore"),
        (26, 46, 0, "CLK_EqualsAndPlus"),
        (27, 42, 0, "CLK_Backspace"),
        (28, 43, 0, "CLK_Tab"),
        (29, 20, 0, "CLK_Q"),
        (30, 26, 0, "CLK_W"),
        (31, 8, 0, "CLK_E"),
        (32, 21, 0, "CLK_R"),
        (33, 23, 0, "CLK_T"),
        (34, 28, 0, "CLK_Y"),
        (35, 24, 0, "CLK_U"),
        (36, 12, 0, "CLK_I"),
        (37, 18, 0, "CLK_O"),
        (38, 19, 0, "CLK_P"),
        (39, 47, 0, "CLK_BracketLeft"),
        (40, 48, 0, "CLK_BracketRight"),
        (41, 57, 0, "CLK_CapsLock"),
        (42, 4, 0, "CLK_A"),
        (43, 22, 0, "CLK_S"),
        (44, 7, 0, "CLK_D"),
        (45, 9, 0, "CLK_F"),
        (46, 10, 0, "CLK_G"),
        (47, 11, 0, "CLK_H"),
        (48, 13, 0, "CLK_J"),
        (49, 14, 0, "CLK_K"),
        (50, 15, 0, "CLK_L"),
        (51, 51, 0, "CLK_SemicolonAndColon"),
        (52, 52, 0, "CLK_ApostropheAndDoubleQuote"),
        (53, 49, 0, "CLK_Backslash"),
        (54, 40, 0, "CLK_Enter"),
        (55, 225, 0, "CLK_LeftShift"),
        (56, 100, 0, "CLK_NonUsBackslash"),
        (57, 29, 0, "CLK_Z"),
        (58, 27, 0, "CLK_X"),
        (59, 6, 0, "CLK_C"),
        (60, 25, 0, "CLK_V"),
        (61, 5, 0, "CLK_B"),
        (62, 17, 0, "CLK_N"),
        (63, 16, 0, "CLK_M"),
        (64, 54, 0, "CLK_CommaAndLessThan"),
        (65, 55, 0, "CLK_PeriodAndBiggerThan"),
        (66, 56, 0, "CLK_SlashAndQuestionMark"),
        (67, 229, 0, "CLK_RightShift"),
        (68, 224, 0, "CLK_LeftCtrl"),
        (69, 227, 0, "CLK_LeftGui"),
        (70, 226, 0, "CLK_LeftAlt"),
        (71, 44, 0, "CLK_Space"),
        (72, 230, 0, "CLK_RightAlt"),
        (73, 231, 0, "CLK_RightGui"),
        (74, 101, 0, "CLK_Application"),
        (75, 228, 0, "CLK_RightCtrl"),
        (76, 0, 0, "CLK_LedProgramming"),
        (77, 144, 0, "CLK_Lang1"),
        (78, 145, 0, "CLK_Lang2"),
        (79, 135, 0, "CLK_International1"),
        (80, 136, 0, "CLK_International2"),
        (81, 137, 0, "CLK_International3"),
        (82, 138, 0, "CLK_International4"),
        (83, 139, 0, "CLK_International5"),
        (84, 70, 0, "CLK_PrintScreen"),
        (85, 71, 0, "CLK_ScrollLock"),
        (86, 72, 0, "CLK_PauseBreak"),
        (87, 73, 0, "CLK_Insert"),
        (88, 74, 0, "CLK_Home"),
        (89, 75, 0, "CLK_PageUp"),
        (90, 76, 0, "CLK_Delete"),
        (91, 77, 0, "CLK_End"),
        (92, 78, 0, "CLK_PageDown"),
        (93, 82, 0, "CLK_UpArrow"),
        (94, 80, 0, "CLK_LeftArrow"),
        (95, 81, 0, "CLK_DownArrow"),
        (96, 79, 0, "CLK_RightArrow"),
        (97, 50, 0, "CLK_NonUsTilde"),
        (98, 0, LightLabel.Brightness, "CLK_Brightness"),
        (99, 0, 0, "CLK_WinLock"),
        (100, 0, LightLabel.Mute, "CLK_Mute"),
        (101, 0, LightLabel.Stop, "CLK_Stop"),
        (102, 0, LightLabel.PreviousTrack, "CLK_ScanPreviousTrack"),
        (103, 0, LightLabel.PlayPause, "CLK_PlayPause"),
        (104, 0, LightLabel.NextTrack, "CLK_ScanNextTrack"),
        (105, 83, 0, "CLK_NumLock"),
        (106, 84, 0, "CLK_KeypadSlash"),
        (107, 85, 0, "CLK_KeypadAsterisk"),
        (108, 86, 0, "CLK_KeypadMinus"),
        (109, 95, 0, "CLK_Keypad7"),
        (110, 96, 0, "CLK_Keypad8"),
        (111, 97, 0, "CLK_Keypad9"),
        (112, 87, 0, "CLK_KeypadPlus"),
        (113, 92, 0, "CLK_Keypad4"),
        (114, 93, 0, "CLK_Keypad5"),
        (115, 94, 0, "CLK_Keypad6"),
        (116, 89, 0, "CLK_Keypad1"),
        (117, 90, 0, "CLK_Keypad2"),
        (118, 91, 0, "CLK_Keypad3"),
        (119, 133, 0, "CLK_KeypadComma"),
        (120, 88, 0, "CLK_KeypadEnter"),
        (121, 98, 0, "CLK_Keypad0"),
        (122, 99, 0, "CLK_KeypadPeriodAndDelete"),
        (123, 0, 0, "CLK_VolumeUp"),
        (124, 0, 0, "CLK_VolumeDown"),
        (125, 0, 0, "CLK_MR"),
        (126, 0, 0, "CLK_M1"),
        (127, 0, 0, "CLK_M2"),
        (128, 0, 0, "CLK_M3"),
        (129, 0, LightLabel.Fn, "CLK_Fn"),
    ];
}
