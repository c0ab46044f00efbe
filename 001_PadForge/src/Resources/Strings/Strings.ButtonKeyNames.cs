namespace PadForge.Resources.Strings;

/// <summary>
/// Localized string resources.
/// </summary>
public partial class Strings : System.ComponentModel.INotifyPropertyChanged
{
    /// <summary>Settings_Polling Overridden By_Format.</summary>
    public string Settings_PollingOverriddenBy_Format => Get("Settings_PollingOverriddenBy_Format");

    /// <summary>Profile Dialog_Save As Description.</summary>
    public string ProfileDialog_SaveAsDescription => Get("ProfileDialog_SaveAsDescription");

    /// <summary>Profile Dialog_Edit Description.</summary>
    public string ProfileDialog_EditDescription => Get("ProfileDialog_EditDescription");

    /// <summary>Copy From_Title.</summary>
    public string CopyFrom_Title => Get("CopyFrom_Title");

    /// <summary>Copy From_Select Device.</summary>
    public string CopyFrom_SelectDevice => Get("CopyFrom_SelectDevice");

    /// <summary>File Dialog_Select Whitelist.</summary>
    public string FileDialog_SelectWhitelist => Get("FileDialog_SelectWhitelist");

    /// <summary>File Dialog_Select Game Exe.</summary>
    public string FileDialog_SelectGameExe => Get("FileDialog_SelectGameExe");

    /// <summary>File Dialog_Exe Filter.</summary>
    public string FileDialog_ExeFilter => Get("FileDialog_ExeFilter");

    /// <summary>File Dialog_All Files Filter.</summary>
    public string FileDialog_AllFilesFilter => Get("FileDialog_AllFilesFilter");

    /// <summary>File Dialog_Profile Filter_Format.</summary>
    public string FileDialog_ProfileFilter_Format => Get("FileDialog_ProfileFilter_Format");

    /// <summary>File Dialog_ForeignProfileFilter.</summary>
    public string FileDialog_ForeignProfileFilter => Get("FileDialog_ForeignProfileFilter");

    /// <summary>File Dialog_Program Filter.</summary>
    public string FileDialog_ProgramFilter => Get("FileDialog_ProgramFilter");

    /// <summary>File Dialog_Sound File Filter.</summary>
    public string FileDialog_SoundFileFilter => Get("FileDialog_SoundFileFilter");

    /// <summary>File Dialog_Audio Filter.</summary>
    public string FileDialog_AudioFilter => Get("FileDialog_AudioFilter");

    /// <summary>File Dialog_Sound Package Filter_Format.</summary>
    public string FileDialog_SoundPackageFilter_Format => Get("FileDialog_SoundPackageFilter_Format");

    /// <summary>File Dialog_Icon Package Filter_Format.</summary>
    public string FileDialog_IconPackageFilter_Format => Get("FileDialog_IconPackageFilter_Format");

    /// <summary>File Dialog_Auto Eq Filter.</summary>
    public string FileDialog_AutoEqFilter => Get("FileDialog_AutoEqFilter");

    /// <summary>File Dialog_Icon Picker Filter.</summary>
    public string FileDialog_IconPickerFilter => Get("FileDialog_IconPickerFilter");

    /// <summary>Handheld buttons files filter (Import Handheld Buttons dialog).</summary>
    public string FileDialog_HandheldButtonsFilter => Get("FileDialog_HandheldButtonsFilter");

    /// <summary>File Dialog_HidMaestro Profile Filter.</summary>
    public string FileDialog_HidMaestroProfileFilter => Get("FileDialog_HidMaestroProfileFilter");

    /// <summary>File Dialog_Key Lights Filter.</summary>
    public string FileDialog_KeyLightsFilter => Get("FileDialog_KeyLightsFilter");

    /// <summary>App_Already Running.</summary>
    public string App_AlreadyRunning => Get("App_AlreadyRunning");

    /// <summary>App_Fatal Error.</summary>
    public string App_FatalError => Get("App_FatalError");

    /// <summary>App_Error.</summary>
    public string App_Error => Get("App_Error");

    /// <summary>App_Unexpected Error_Format.</summary>
    public string App_UnexpectedError_Format => Get("App_UnexpectedError_Format");

    /// <summary>App_Suppressed Errors_Format.</summary>
    public string App_SuppressedErrors_Format => Get("App_SuppressedErrors_Format");

    #region Localized Properties

    /// <summary>Dashboard_Polling Hz_Format.</summary>
    public string Dashboard_PollingHz_Format => Get("Dashboard_PollingHz_Format");

    /// <summary>Dashboard_Polling Dash.</summary>
    public string Dashboard_PollingDash => Get("Dashboard_PollingDash");

    /// <summary>Preview_C C Outputs.</summary>
    public string Preview_CCOutputs => Get("Preview_CCOutputs");

    /// <summary>Preview_Note Outputs.</summary>
    public string Preview_NoteOutputs => Get("Preview_NoteOutputs");

    /// <summary>Preview_Stick_Format.</summary>
    public string Preview_Stick_Format => Get("Preview_Stick_Format");

    /// <summary>Preview_Trigger_Format.</summary>
    public string Preview_Trigger_Format => Get("Preview_Trigger_Format");

    /// <summary>Preview_DPad.</summary>
    public string Preview_DPad => Get("Preview_DPad");

    /// <summary>Preview_Buttons.</summary>
    public string Preview_Buttons => Get("Preview_Buttons");

    /// <summary>Preview_POV_Format.</summary>
    public string Preview_POV_Format => Get("Preview_POV_Format");

    /// <summary>Btn_Left Shoulder.</summary>
    public string Btn_LeftShoulder => Get("Btn_LeftShoulder");

    /// <summary>Btn_Right Shoulder.</summary>
    public string Btn_RightShoulder => Get("Btn_RightShoulder");

    /// <summary>Btn_Back.</summary>
    public string Btn_Back => Get("Btn_Back");

    /// <summary>Btn_Start.</summary>
    public string Btn_Start => Get("Btn_Start");

    /// <summary>Btn_Guide.</summary>
    public string Btn_Guide => Get("Btn_Guide");

    /// <summary>Btn_Left Stick Button.</summary>
    public string Btn_LeftStickButton => Get("Btn_LeftStickButton");

    /// <summary>Btn_Right Stick Button.</summary>
    public string Btn_RightStickButton => Get("Btn_RightStickButton");

    /// <summary>Btn_DPad Up.</summary>
    public string Btn_DPadUp => Get("Btn_DPadUp");

    /// <summary>Btn_DPad Down.</summary>
    public string Btn_DPadDown => Get("Btn_DPadDown");

    /// <summary>Btn_DPad Left.</summary>
    public string Btn_DPadLeft => Get("Btn_DPadLeft");

    /// <summary>Btn_DPad Right.</summary>
    public string Btn_DPadRight => Get("Btn_DPadRight");

    /// <summary>Btn_Left Trigger.</summary>
    public string Btn_LeftTrigger => Get("Btn_LeftTrigger");

    /// <summary>Btn_Right Trigger.</summary>
    public string Btn_RightTrigger => Get("Btn_RightTrigger");

    /// <summary>Stick_Left Thumbstick.</summary>
    public string Stick_LeftThumbstick => Get("Stick_LeftThumbstick");

    /// <summary>Stick_Right Thumbstick.</summary>
    public string Stick_RightThumbstick => Get("Stick_RightThumbstick");

    /// <summary>Stick_Scroll Wheel.</summary>
    public string Stick_ScrollWheel => Get("Stick_ScrollWheel");

    /// <summary>Stick_Format.</summary>
    public string Stick_Format => Get("Stick_Format");

    /// <summary>Trigger_Format.</summary>
    public string Trigger_Format => Get("Trigger_Format");

    // Axis StateKeys (for controls outside the Current State grids)
    /// <summary>Btn_Left Stick X.</summary>
    public string Btn_LeftStickX => Get("Btn_LeftStickX");
    /// <summary>Btn_Left Stick Y.</summary>
    public string Btn_LeftStickY => Get("Btn_LeftStickY");
    /// <summary>Btn_Right Stick X.</summary>
    public string Btn_RightStickX => Get("Btn_RightStickX");
    /// <summary>Btn_Right Stick Y.</summary>
    public string Btn_RightStickY => Get("Btn_RightStickY");

    /// <summary>Btn_Up.</summary>
    public string Btn_Up => Get("Btn_Up");
    /// <summary>Btn_Down.</summary>
    public string Btn_Down => Get("Btn_Down");
    /// <summary>Btn_Left.</summary>
    public string Btn_Left => Get("Btn_Left");
    /// <summary>Btn_Right.</summary>
    public string Btn_Right => Get("Btn_Right");
    /// <summary>Btn_Cross.</summary>
    public string Btn_Cross => Get("Btn_Cross");
    /// <summary>Btn_Circle.</summary>
    public string Btn_Circle => Get("Btn_Circle");
    /// <summary>Btn_Square.</summary>
    public string Btn_Square => Get("Btn_Square");
    /// <summary>Btn_Triangle.</summary>
    public string Btn_Triangle => Get("Btn_Triangle");
    /// <summary>Btn_L1.</summary>
    public string Btn_L1 => Get("Btn_L1");
    /// <summary>Btn_R1.</summary>
    public string Btn_R1 => Get("Btn_R1");
    /// <summary>Btn_L3.</summary>
    public string Btn_L3 => Get("Btn_L3");
    /// <summary>Btn_R3.</summary>
    public string Btn_R3 => Get("Btn_R3");
    /// <summary>Btn_Share.</summary>
    public string Btn_Share => Get("Btn_Share");
    /// <summary>Btn_Options.</summary>
    public string Btn_Options => Get("Btn_Options");
    /// <summary>Btn_PS.</summary>
    public string Btn_PS => Get("Btn_PS");
    /// <summary>Btn_Touchpad.</summary>
    public string Btn_Touchpad => Get("Btn_Touchpad");
    /// <summary>Btn_L.</summary>
    public string Btn_L => Get("Btn_L");
    /// <summary>Btn_R.</summary>
    public string Btn_R => Get("Btn_R");
    /// <summary>Btn_ZL.</summary>
    public string Btn_ZL => Get("Btn_ZL");
    /// <summary>Btn_ZR.</summary>
    public string Btn_ZR => Get("Btn_ZR");
    /// <summary>Btn_Minus.</summary>
    public string Btn_Minus => Get("Btn_Minus");
    /// <summary>Btn_Plus.</summary>
    public string Btn_Plus => Get("Btn_Plus");
    /// <summary>Btn_Home.</summary>
    public string Btn_Home => Get("Btn_Home");
    /// <summary>Btn_Capture.</summary>
    public string Btn_Capture => Get("Btn_Capture");
    /// <summary>Btn_GL.</summary>
    public string Btn_GL => Get("Btn_GL");
    /// <summary>Btn_GR.</summary>
    public string Btn_GR => Get("Btn_GR");
    /// <summary>Btn_View.</summary>
    public string Btn_View => Get("Btn_View");
    /// <summary>Btn_Menu.</summary>
    public string Btn_Menu => Get("Btn_Menu");
    /// <summary>Btn_Steam.</summary>
    public string Btn_Steam => Get("Btn_Steam");
    /// <summary>Btn_Quick Access.</summary>
    public string Btn_QuickAccess => Get("Btn_QuickAccess");
    /// <summary>Btn_Left Grip.</summary>
    public string Btn_LeftGrip => Get("Btn_LeftGrip");
    /// <summary>Btn_Right Grip.</summary>
    public string Btn_RightGrip => Get("Btn_RightGrip");
    /// <summary>Btn_Left Pad Click.</summary>
    public string Btn_LeftPadClick => Get("Btn_LeftPadClick");
    /// <summary>Btn_Right Pad Click.</summary>
    public string Btn_RightPadClick => Get("Btn_RightPadClick");

    // Touchpad StateKeys (for output mapping controls)
    /// <summary>Mapping_Left Pad X.</summary>
    public string Mapping_LeftPadX => Get("Mapping_LeftPadX");
    /// <summary>Mapping_Left Pad Y.</summary>
    public string Mapping_LeftPadY => Get("Mapping_LeftPadY");
    /// <summary>Mapping_Left Pad Touch.</summary>
    public string Mapping_LeftPadTouch => Get("Mapping_LeftPadTouch");
    /// <summary>Mapping_Right Pad X.</summary>
    public string Mapping_RightPadX => Get("Mapping_RightPadX");
    /// <summary>Mapping_Right Pad Y.</summary>
    public string Mapping_RightPadY => Get("Mapping_RightPadY");
    /// <summary>Mapping_Right Pad Touch.</summary>
    public string Mapping_RightPadTouch => Get("Mapping_RightPadTouch");

    /// <summary>Btn_C.</summary>
    public string Btn_C => Get("Btn_C");
    /// <summary>Btn_Mic Mute.</summary>
    public string Btn_MicMute => Get("Btn_MicMute");
    /// <summary>Btn_Left Paddle.</summary>
    public string Btn_LeftPaddle => Get("Btn_LeftPaddle");
    /// <summary>Btn_Right Paddle.</summary>
    public string Btn_RightPaddle => Get("Btn_RightPaddle");
    /// <summary>Btn_Left Fn.</summary>
    public string Btn_LeftFn => Get("Btn_LeftFn");
    /// <summary>Btn_Right Fn.</summary>
    public string Btn_RightFn => Get("Btn_RightFn");

    // Valve Index controller buttons (prefixed to avoid conflict with existing Btn_X/Btn_Y StateKeys)
    /// <summary>Btn_Vr Left A.</summary>
    public string Btn_VrLeftA => Get("Btn_VrLeftA");
    /// <summary>Btn_Vr Left B.</summary>
    public string Btn_VrLeftB => Get("Btn_VrLeftB");
    /// <summary>Btn_Vr Left A Touch.</summary>
    public string Btn_VrLeftATouch => Get("Btn_VrLeftATouch");
    /// <summary>Btn_Vr Left B Touch.</summary>
    public string Btn_VrLeftBTouch => Get("Btn_VrLeftBTouch");
    /// <summary>Btn_Vr Left System.</summary>
    public string Btn_VrLeftSystem => Get("Btn_VrLeftSystem");
    /// <summary>Btn_Vr Left Grip.</summary>
    public string Btn_VrLeftGrip => Get("Btn_VrLeftGrip");
    /// <summary>Btn_Vr Left Grip Click.</summary>
    public string Btn_VrLeftGripClick => Get("Btn_VrLeftGripClick");
    /// <summary>Btn_Vr Left Trigger Click.</summary>
    public string Btn_VrLeftTriggerClick => Get("Btn_VrLeftTriggerClick");
    /// <summary>Btn_Vr Right A.</summary>
    public string Btn_VrRightA => Get("Btn_VrRightA");
    /// <summary>Btn_Vr Right B.</summary>
    public string Btn_VrRightB => Get("Btn_VrRightB");
    /// <summary>Btn_Vr Right A Touch.</summary>
    public string Btn_VrRightATouch => Get("Btn_VrRightATouch");
    /// <summary>Btn_Vr Right B Touch.</summary>
    public string Btn_VrRightBTouch => Get("Btn_VrRightBTouch");
    /// <summary>Btn_Vr Right System.</summary>
    public string Btn_VrRightSystem => Get("Btn_VrRightSystem");
    /// <summary>Btn_Vr Right Grip.</summary>
    public string Btn_VrRightGrip => Get("Btn_VrRightGrip");
    /// <summary>Btn_Vr Right Grip Click.</summary>
    public string Btn_VrRightGripClick => Get("Btn_VrRightGripClick");
    /// <summary>Btn_Vr Right Trigger Click.</summary>
    public string Btn_VrRightTriggerClick => Get("Btn_VrRightTriggerClick");
    /// <summary>Vr_Left Hand.</summary>
    public string Vr_LeftHand => Get("Vr_LeftHand");
    /// <summary>Vr_Right Hand.</summary>
    public string Vr_RightHand => Get("Vr_RightHand");
    /// <summary>Vr_Stick.</summary>
    public string Vr_Stick => Get("Vr_Stick");

    // Key StateKeys (Ref enum names)
    /// <summary>Key_L Button.</summary>
    public string Key_LButton => Get("Key_LButton");
    /// <summary>Key_R Button.</summary>
    public string Key_RButton => Get("Key_RButton");
    /// <summary>Key_Cancel.</summary>
    public string Key_Cancel => Get("Key_Cancel");
    /// <summary>Key_M Button.</summary>
    public string Key_MButton => Get("Key_MButton");
    /// <summary>Key_X Button 1.</summary>
    public string Key_XButton1 => Get("Key_XButton1");
    /// <summary>Key_X Button 2.</summary>
    public string Key_XButton2 => Get("Key_XButton2");
    /// <summary>Key_Backspace.</summary>
    public string Key_Backspace => Get("Key_Backspace");
    /// <summary>Key_Tab.</summary>
    public string Key_Tab => Get("Key_Tab");
    /// <summary>Key_Clear.</summary>
    public string Key_Clear => Get("Key_Clear");
    /// <summary>Key_Enter.</summary>
    public string Key_Enter => Get("Key_Enter");
    /// <summary>Key_Shift.</summary>
    public string Key_Shift => Get("Key_Shift");
    /// <summary>Key_Control.</summary>
    public string Key_Control => Get("Key_Control");
    /// <summary>Key_Alt.</summary>
    public string Key_Alt => Get("Key_Alt");
    /// <summary>Key_Pause.</summary>
    public string Key_Pause => Get("Key_Pause");
    /// <summary>Key_Caps Lock.</summary>
    public string Key_CapsLock => Get("Key_CapsLock");
    /// <summary>Key_Escape.</summary>
    public string Key_Escape => Get("Key_Escape");
    /// <summary>Key_Space.</summary>
    public string Key_Space => Get("Key_Space");
    /// <summary>Key_Page Up.</summary>
    public string Key_PageUp => Get("Key_PageUp");
    /// <summary>Key_Page Down.</summary>
    public string Key_PageDown => Get("Key_PageDown");
    /// <summary>Key_End.</summary>
    public string Key_End => Get("Key_End");
    /// <summary>Key_Home.</summary>
    public string Key_Home => Get("Key_Home");
    /// <summary>Key_Left.</summary>
    public string Key_Left => Get("Key_Left");
    /// <summary>Key_Up.</summary>
    public string Key_Up => Get("Key_Up");
    /// <summary>Key_Right.</summary>
    public string Key_Right => Get("Key_Right");
    /// <summary>Key_Down.</summary>
    public string Key_Down => Get("Key_Down");
    /// <summary>Key_Select.</summary>
    public string Key_Select => Get("Key_Select");
    /// <summary>Key_Print.</summary>
    public string Key_Print => Get("Key_Print");
    /// <summary>Key_Execute.</summary>
    public string Key_Execute => Get("Key_Execute");
    /// <summary>Key_Print Screen.</summary>
    public string Key_PrintScreen => Get("Key_PrintScreen");
    /// <summary>Key_Insert.</summary>
    public string Key_Insert => Get("Key_Insert");
    /// <summary>Key_Delete.</summary>
    public string Key_Delete => Get("Key_Delete");
    /// <summary>Key_Help.</summary>
    public string Key_Help => Get("Key_Help");
    /// <summary>Key_L Win.</summary>
    public string Key_LWin => Get("Key_LWin");
    /// <summary>Key_R Win.</summary>
    public string Key_RWin => Get("Key_RWin");
    /// <summary>Key_Apps.</summary>
    public string Key_Apps => Get("Key_Apps");
    /// <summary>Key_Sleep.</summary>
    public string Key_Sleep => Get("Key_Sleep");
    /// <summary>Key_Numpad.</summary>
    public string Key_Numpad => Get("Key_Numpad");
    /// <summary>Key_Non Us Backslash.</summary>
    public string Key_NonUsBackslash => Get("Key_NonUsBackslash");
    /// <summary>Key_Hankaku Zenkaku.</summary>
    public string Key_HankakuZenkaku => Get("Key_HankakuZenkaku");
    /// <summary>Key_Non Convert.</summary>
    public string Key_NonConvert => Get("Key_NonConvert");
    /// <summary>Key_Convert.</summary>
    public string Key_Convert => Get("Key_Convert");
    /// <summary>Key_Kana.</summary>
    public string Key_Kana => Get("Key_Kana");

    // Analog keyboard (keyboard HID) control names
    /// <summary>AnalogKey_International Hash.</summary>
    public string AnalogKey_IntlHash => Get("AnalogKey_IntlHash");
    /// <summary>AnalogKey_International Backslash.</summary>
    public string AnalogKey_IntlBackslash => Get("AnalogKey_IntlBackslash");
    /// <summary>AnalogKey_Extra_Format.</summary>
    public string AnalogKey_Extra_Format => Get("AnalogKey_Extra_Format");
    /// <summary>AnalogKey_Code_Format.</summary>
    public string AnalogKey_Code_Format => Get("AnalogKey_Code_Format");
    /// <summary>AnalogKey_International Ro.</summary>
    public string AnalogKey_IntlRo => Get("AnalogKey_IntlRo");
    /// <summary>AnalogKey_International Yen.</summary>
    public string AnalogKey_IntlYen => Get("AnalogKey_IntlYen");
    /// <summary>AnalogKey_Katakana Hiragana.</summary>
    public string AnalogKey_KatakanaHiragana => Get("AnalogKey_KatakanaHiragana");
    /// <summary>AnalogKey_Henkan.</summary>
    public string AnalogKey_Henkan => Get("AnalogKey_Henkan");
    /// <summary>AnalogKey_Muhenkan.</summary>
    public string AnalogKey_Muhenkan => Get("AnalogKey_Muhenkan");
    /// <summary>AnalogKey_Hangul.</summary>
    public string AnalogKey_Hangul => Get("AnalogKey_Hangul");
    /// <summary>AnalogKey_Hanja.</summary>
    public string AnalogKey_Hanja => Get("AnalogKey_Hanja");
    /// <summary>AnalogKey_Left Space.</summary>
    public string AnalogKey_LeftSpace => Get("AnalogKey_LeftSpace");
    /// <summary>AnalogKey_Right Space.</summary>
    public string AnalogKey_RightSpace => Get("AnalogKey_RightSpace");
    /// <summary>AnalogKey_Center Fn.</summary>
    public string AnalogKey_CenterFn => Get("AnalogKey_CenterFn");
    /// <summary>AnalogKey_Right Fn.</summary>
    public string AnalogKey_RightFn => Get("AnalogKey_RightFn");
    /// <summary>AnalogKey_Position_Format.</summary>
    public string AnalogKey_Position_Format => Get("AnalogKey_Position_Format");

    /// <summary>Key Separator.</summary>
    public string Key_Separator => Get("Key_Separator");
    /// <summary>Key Num Lock.</summary>
    public string Key_NumLock => Get("Key_NumLock");
    /// <summary>Key Scroll Lock.</summary>
    public string Key_ScrollLock => Get("Key_ScrollLock");
    /// <summary>Key Left Shift.</summary>
    public string Key_LeftShift => Get("Key_LeftShift");
    /// <summary>Key Right Shift.</summary>
    public string Key_RightShift => Get("Key_RightShift");
    /// <summary>Key Left Ctrl.</summary>
    public string Key_LeftCtrl => Get("Key_LeftCtrl");
    /// <summary>Key Right Ctrl.</summary>
    public string Key_RightCtrl => Get("Key_RightCtrl");
    /// <summary>Key Left Alt.</summary>
    public string Key_LeftAlt => Get("Key_LeftAlt");
    /// <summary>Key Right Alt.</summary>
    public string Key_RightAlt => Get("Key_RightAlt");
    /// <summary>Key Browser Back.</summary>
    public string Key_BrowserBack => Get("Key_BrowserBack");
    /// <summary>Key Browser Forward.</summary>
    public string Key_BrowserForward => Get("Key_BrowserForward");
    /// <summary>Key Browser Refresh.</summary>
    public string Key_BrowserRefresh => Get("Key_BrowserRefresh");
    /// <summary>Key Browser Stop.</summary>
    public string Key_BrowserStop => Get("Key_BrowserStop");
    /// <summary>Key Browser Search.</summary>
    public string Key_BrowserSearch => Get("Key_BrowserSearch");
    /// <summary>Key Browser Favorites.</summary>
    public string Key_BrowserFavorites => Get("Key_BrowserFavorites");
    /// <summary>Key Browser Home.</summary>
    public string Key_BrowserHome => Get("Key_BrowserHome");
    /// <summary>Key Volume Mute.</summary>
    public string Key_VolumeMute => Get("Key_VolumeMute");
    /// <summary>Key Volume Down.</summary>
    public string Key_VolumeDown => Get("Key_VolumeDown");
    /// <summary>Key Volume Up.</summary>
    public string Key_VolumeUp => Get("Key_VolumeUp");
    /// <summary>Key Media Next.</summary>
    public string Key_MediaNext => Get("Key_MediaNext");
    /// <summary>Key Media Prev.</summary>
    public string Key_MediaPrev => Get("Key_MediaPrev");
    /// <summary>Key Media Stop.</summary>
    public string Key_MediaStop => Get("Key_MediaStop");
    /// <summary>Key Media Play Pause.</summary>
    public string Key_MediaPlayPause => Get("Key_MediaPlayPause");
    /// <summary>Key Launch Mail.</summary>
    public string Key_LaunchMail => Get("Key_LaunchMail");
    /// <summary>Key Launch Media Select.</summary>
    public string Key_LaunchMediaSelect => Get("Key_LaunchMediaSelect");
    /// <summary>Key Launch App 1.</summary>
    public string Key_LaunchApp1 => Get("Key_LaunchApp1");
    /// <summary>Key Launch App 2.</summary>
    public string Key_LaunchApp2 => Get("Key_LaunchApp2");
    /// <summary>Key Numpad Multiply.</summary>
    public string Key_NumpadMultiply => Get("Key_NumpadMultiply");
    /// <summary>Key Numpad Add.</summary>
    public string Key_NumpadAdd => Get("Key_NumpadAdd");
    /// <summary>Key Numpad Subtract.</summary>
    public string Key_NumpadSubtract => Get("Key_NumpadSubtract");
    /// <summary>Key Numpad Decimal.</summary>
    public string Key_NumpadDecimal => Get("Key_NumpadDecimal");
    /// <summary>Key Numpad Divide.</summary>
    public string Key_NumpadDivide => Get("Key_NumpadDivide");
    /// <summary>Key Semicolon.</summary>
    public string Key_Semicolon => Get("Key_Semicolon");
    /// <summary>Key Equals.</summary>
    public string Key_Equals => Get("Key_Equals");
    /// <summary>Key Comma.</summary>
    public string Key_Comma => Get("Key_Comma");
    /// <summary>Key Minus.</summary>
    public string Key_Minus => Get("Key_Minus");
    /// <summary>Key Period.</summary>
    public string Key_Period => Get("Key_Period");
    /// <summary>Key Slash.</summary>
    public string Key_Slash => Get("Key_Slash");
    /// <summary>Key Grave.</summary>
    public string Key_Grave => Get("Key_Grave");
    /// <summary>Key Left Bracket.</summary>
    public string Key_LeftBracket => Get("Key_LeftBracket");
    /// <summary>Key Backslash.</summary>
    public string Key_Backslash => Get("Key_Backslash");
    /// <summary>Key Right Bracket.</summary>
    public string Key_RightBracket => Get("Key_RightBracket");
    /// <summary>Key Apostrophe.</summary>
    public string Key_Apostrophe => Get("Key_Apostrophe");

    /// <summary>Mouse Left Click.</summary>
    public string Mouse_LeftClick => Get("Mouse_LeftClick");
    /// <summary>Mouse Right Click.</summary>
    public string Mouse_RightClick => Get("Mouse_RightClick");
    /// <summary>Mouse Middle Click.</summary>
    public string Mouse_MiddleClick => Get("Mouse_MiddleClick");
    /// <summary>Mouse Button4.</summary>
    public string Mouse_Button4 => Get("Mouse_Button4");
    /// <summary>Mouse Button5.</summary>
    public string Mouse_Button5 => Get("Mouse_Button5");
    /// <summary>Mouse X.</summary>
    public string Mouse_X => Get("Mouse_X");
    /// <summary>Mouse Y.</summary>
    public string Mouse_Y => Get("Mouse_Y");
    /// <summary>Mouse Scroll.</summary>
    public string Mouse_Scroll => Get("Mouse_Scroll");
    /// <summary>Mouse Scroll H.</summary>
    public string Mouse_ScrollH => Get("Mouse_ScrollH");

    /// <summary>Extended_Stick_Format.</summary>
    public string Extended_Stick_Format => Get("Extended_Stick_Format");
    /// <summary>Extended_StickY_Format.</summary>
    public string Extended_StickY_Format => Get("Extended_StickY_Format");
    /// <summary>Extended_Trigger_Format.</summary>
    public string Extended_Trigger_Format => Get("Extended_Trigger_Format");
    /// <summary>Extended_Button_Format.</summary>
    public string Extended_Button_Format => Get("Extended_Button_Format");
    /// <summary>Extended_DPad.</summary>
    public string Extended_DPad => Get("Extended_DPad");
    /// <summary>Extended_POV_Format.</summary>
    public string Extended_POV_Format => Get("Extended_POV_Format");

    /// <summary>Macro_X Axis.</summary>
    public string MacroAxis_XAxis => Get("MacroAxis_XAxis");
    /// <summary>Macro_Y Axis.</summary>
    public string MacroAxis_YAxis => Get("MacroAxis_YAxis");
    /// <summary>Macro_X Rotation.</summary>
    public string MacroAxis_XRotation => Get("MacroAxis_XRotation");
    /// <summary>Macro_Y Rotation.</summary>
    public string MacroAxis_YRotation => Get("MacroAxis_YRotation");
    /// <summary>Macro_Z Axis.</summary>
    public string MacroAxis_ZAxis => Get("MacroAxis_ZAxis");
    /// <summary>Macro_Z Rotation.</summary>
    public string MacroAxis_ZRotation => Get("MacroAxis_ZRotation");

    /// <summary>Settings_Audio Rumble.</summary>
    public string Settings_AudioRumble => Get("Settings_AudioRumble");
    /// <summary>Settings_Audio Rumble Desc.</summary>
    public string Settings_AudioRumbleDesc => Get("Settings_AudioRumbleDesc");
    /// <summary>Settings_Audio Rumble_Enable.</summary>
    public string Settings_AudioRumble_Enable => Get("Settings_AudioRumble_Enable");
    /// <summary>Settings_Audio Rumble_Sensitivity.</summary>
    public string Settings_AudioRumble_Sensitivity => Get("Settings_AudioRumble_Sensitivity");
    /// <summary>Settings_Audio Rumble_Cutoff.</summary>
    public string Settings_AudioRumble_Cutoff => Get("Settings_AudioRumble_Cutoff");
    /// <summary>Settings_Audio Rumble_Left Motor.</summary>
    public string Settings_AudioRumble_LeftMotor => Get("Settings_AudioRumble_LeftMotor");
    /// <summary>Settings_Audio Rumble_Right Motor.</summary>
    public string Settings_AudioRumble_RightMotor => Get("Settings_AudioRumble_RightMotor");
    /// <summary>Settings_Audio Rumble_Level.</summary>
    public string Settings_AudioRumble_Level => Get("Settings_AudioRumble_Level");

    // Audio vibration reset buttons
    /// <summary>Pad_Reset Audio Sensitivity.</summary>
    public string Pad_ResetAudioSensitivity => Get("Pad_ResetAudioSensitivity");
    /// <summary>Pad_Reset Audio Cutoff.</summary>
    public string Pad_ResetAudioCutoff => Get("Pad_ResetAudioCutoff");
    /// <summary>Pad_Reset Audio Left Motor.</summary>
    public string Pad_ResetAudioLeftMotor => Get("Pad_ResetAudioLeftMotor");
    /// <summary>Pad_Reset Audio Right Motor.</summary>
    public string Pad_ResetAudioRightMotor => Get("Pad_ResetAudioRightMotor");

    // Output mapping reset buttons (same concept across different pages)
    /// <summary>Pad_Reset Left Trigger.</summary>
    public string Pad_ResetLeftTrigger => Get("Pad_ResetLeftTrigger");
    /// <summary>Pad_Reset Right Trigger.</summary>
    public string Pad_ResetRightTrigger => Get("Pad_ResetRightTrigger");

    // ViGEmBus output panel reset buttons (same concept, different controls)
    /// <summary>Pad_Reset Strength.</summary>
    public string Pad_ResetStrength => Get("Pad_ResetStrength");
    /// <summary>Pad_Reset Frequency.</summary>
    public string Pad_ResetFrequency => Get("Pad_ResetFrequency");

    // DualSense lightbar/LED reset buttons
    /// <summary>Pad_Reset Lightbar Mode.</summary>
    public string Pad_ResetLightbarMode => Get("Pad_ResetLightbarMode");
    /// <summary>Pad_Reset Led Brightness.</summary>
    public string Pad_ResetLedBrightness => Get("Pad_ResetLedBrightness");
    /// <summary>Pad_Reset Player Pattern.</summary>
    public string Pad_ResetPlayerPattern => Get("Pad_ResetPlayerPattern");
    /// <summary>Pad_Reset Mute Led Mode.</summary>
    public string Pad_ResetMuteLedMode => Get("Pad_ResetMuteLedMode");
    /// <summary>Pad_Reset Lightbar Period.</summary>
    public string Pad_ResetLightbarPeriod => Get("Pad_ResetLightbarPeriod");
    /// <summary>Pad_Reset Lightbar Rainbow Brightness.</summary>
    public string Pad_ResetLightbarRainbowBrightness => Get("Pad_ResetLightbarRainbowBrightness");
    /// <summary>Pad_Reset Lightbar Input Hold.</summary>
    public string Pad_ResetLightbarInputHold => Get("Pad_ResetLightbarInputHold");
    /// <summary>Pad_Reset Lightbar Input Decay.</summary>
    public string Pad_ResetLightbarInputDecay => Get("Pad_ResetLightbarInputDecay");
    /// <summary>Pad_Reset Audio Lightbar Sensitivity.</summary>
    public string Pad_ResetAudioLightbarSensitivity => Get("Pad_ResetAudioLightbarSensitivity");
    /// <summary>Pad_Reset Audio Low To Mid Percent.</summary>
    public string Pad_ResetAudioLowToMidPercent => Get("Pad_ResetAudioLowToMidPercent");
    /// <summary>Pad_Reset Audio Mid To High Percent.</summary>
    public string Pad_ResetAudioMidToHighPercent => Get("Pad_ResetAudioMidToHighPercent");
    /// <summary>Pad_Reset Audio Cross Fade Percent.</summary>
    public string Pad_ResetAudioCrossFadePercent => Get("Pad_ResetAudioCrossFadePercent");
    /// <summary>Pad_Reset Lightbar Red.</summary>
    public string Pad_ResetLightbarRed => Get("Pad_ResetLightbarRed");
    /// <summary>Pad_Reset Lightbar Green.</summary>
    public string Pad_ResetLightbarGreen => Get("Pad_ResetLightbarGreen");
    /// <summary>Pad_Reset Lightbar Blue.</summary>
    public string Pad_ResetLightbarBlue => Get("Pad_ResetLightbarBlue");
    /// <summary>Pad_Reset Audio Low R.</summary>
    public string Pad_ResetAudioLowR => Get("Pad_ResetAudioLowR");
    /// <summary>Pad_Reset Audio Low G.</summary>
    public string Pad_ResetAudioLowG => Get("Pad_ResetAudioLowG");
    /// <summary>Pad_Reset Audio Low B.</summary>
    public string Pad_ResetAudioLowB => Get("Pad_ResetAudioLowB");
    /// <summary>Pad_Reset Audio Mid R.</summary>
    public string Pad_ResetAudioMidR => Get("Pad_ResetAudioMidR");
    /// <summary>Pad_Reset Audio Mid G.</summary>
    public string Pad_ResetAudioMidG => Get("Pad_ResetAudioMidG");
    /// <summary>Pad_Reset Audio Mid B.</summary>
    public string Pad_ResetAudioMidB => Get("Pad_ResetAudioMidB");
    /// <summary>Pad_Reset Audio High R.</summary>
    public string Pad_ResetAudioHighR => Get("Pad_ResetAudioHighR");
    /// <summary>Pad_Reset Audio High G.</summary>
    public string Pad_ResetAudioHighG => Get("Pad_ResetAudioHighG");
    /// <summary>Pad_Reset Audio High B.</summary>
    public string Pad_ResetAudioHighB => Get("Pad_ResetAudioHighB");

    #region Shift Mode

    /// <summary>Pad_ Shift_ Add Layer.</summary>
    public string Pad_Shift_AddLayer => Get("Pad_Shift_AddLayer");
    /// <summary>Pad_ Shift_ Add Layer_ Tooltip.</summary>
    public string Pad_Shift_AddLayer_Tooltip => Get("Pad_Shift_AddLayer_Tooltip");
    /// <summary>Pad_ Shift_ Base Tab Label.</summary>
    public string Pad_Shift_BaseTabLabel => Get("Pad_Shift_BaseTabLabel");
    /// <summary>Pad_ Shift_ Dialog Title.</summary>
    public string Pad_Shift_DialogTitle => Get("Pad_Shift_DialogTitle");
    /// <summary>Pad_ Shift_ Base Config Title.</summary>
    public string Pad_Shift_BaseConfigTitle => Get("Pad_Shift_BaseConfigTitle");
    /// <summary>Pad_ Shift_ Layer Name.</summary>
    public string Pad_Shift_LayerName => Get("Pad_Shift_LayerName");
    /// <summary>Pad_ Shift_ Activator Input.</summary>
    public string Pad_Shift_ActivatorInput => Get("Pad_Shift_ActivatorInput");
    /// <summary>Pad_ Shift_ Mode.</summary>
    public string Pad_Shift_Mode => Get("Pad_Shift_Mode");
    /// <summary>Pad_ Shift_ Mode Hold.</summary>
    public string Pad_Shift_ModeHold => Get("Pad_Shift_ModeHold");
    /// <summary>Pad_ Shift_ Mode Toggle.</summary>
    public string Pad_Shift_ModeToggle => Get("Pad_Shift_ModeToggle");
    /// <summary>Pad_ Shift_ Mode Custom.</summary>
    public string Pad_Shift_ModeCustom => Get("Pad_Shift_ModeCustom");
    /// <summary>Pad_ Shift_ Mode Cycle.</summary>
    public string Pad_Shift_ModeCycle => Get("Pad_Shift_ModeCycle");
    /// <summary>Pad_ Shift_ Mode Sticky.</summary>
    public string Pad_Shift_ModeSticky => Get("Pad_Shift_ModeSticky");
    /// <summary>Pad_ Shift_ Mode Passive.</summary>
    public string Pad_Shift_ModePassive => Get("Pad_Shift_ModePassive");
    /// <summary>Pad_ Shift_ Hint_ Name Required.</summary>
    public string Pad_Shift_HintNameRequired => Get("Pad_Shift_HintNameRequired");
    /// <summary>Pad_ Shift_ Hint_ Name Duplicate.</summary>
    public string Pad_Shift_HintNameDuplicate => Get("Pad_Shift_HintNameDuplicate");
    /// <summary>Pad_ Shift_ Hint_ Input Required.</summary>
    public string Pad_Shift_HintInputRequired => Get("Pad_Shift_HintInputRequired");
    /// <summary>Pad_ Shift_ Configure.</summary>
    public string Pad_Shift_Configure => Get("Pad_Shift_Configure");
    /// <summary>Pad_ Shift_ Rename.</summary>
    public string Pad_Shift_Rename => Get("Pad_Shift_Rename");
    /// <summary>Pad_ Shift_ Color.</summary>
    public string Pad_Shift_Color => Get("Pad_Shift_Color");
    /// <summary>Pad_Reset Layer Color.</summary>
    public string Pad_ResetLayerColor => Get("Pad_ResetLayerColor");
    /// <summary>Pad_ Shift_ Icon_ Tooltip.</summary>
    public string Pad_Shift_Icon_Tooltip => Get("Pad_Shift_Icon_Tooltip");
    /// <summary>Pad_ Shift_ Icon_ Reset.</summary>
    public string Pad_Shift_Icon_Reset => Get("Pad_Shift_Icon_Reset");
    /// <summary>Pad_ Shift_ Copy.</summary>
    public string Pad_Shift_Copy => Get("Pad_Shift_Copy");
    /// <summary>Pad_ Shift_ Paste.</summary>
    public string Pad_Shift_Paste => Get("Pad_Shift_Paste");
    /// <summary>Pad_ Shift_ Clear.</summary>
    public string Pad_Shift_Clear => Get("Pad_Shift_Clear");
    /// <summary>Pad_ Shift_ Delete.</summary>
    public string Pad_Shift_Delete => Get("Pad_Shift_Delete");

    #endregion

    #endregion
}
