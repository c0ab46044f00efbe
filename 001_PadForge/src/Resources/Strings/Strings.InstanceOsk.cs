/*
 * Exposes localized text for the on-screen keyboard and its menu settings as instance properties
 * of one shared Strings object, and each property passes its own name as the key to Get. Text
 * comes from a single static ResourceManager built on the base name
 * PadForge.Resources.Strings.Strings in this class's assembly. Callers reach the properties
 * through the static Instance. The class also holds a lock object and two handler lists: one holds
 * plain Action delegates, and the other holds entries that pair a weakly referenced target with a
 * MethodInfo.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Resources;

namespace PadForge.Resources.Strings;

public partial class Strings : INotifyPropertyChanged
{
    /// <summary>
    /// The base name must match the embedded resource's full name, here namespace plus file stem,
    /// or lookups find no resource set. Satellite assemblies for other cultures are found under the
    /// same base name by the standard ResourceManager rules.
    /// </summary>
    private static readonly ResourceManager _rm =
        new("PadForge.Resources.Strings.Strings", typeof(Strings).Assembly);

    /// <summary>
    /// Hands out the same static instance that _rm holds, not a new manager, so every caller shares
    /// one lookup cache.
    /// </summary>
    public static ResourceManager ResourceManager => _rm;

    /// <summary>
    /// Every property below follows one rule: the string literal passed to Get equals the property
    /// name. A rename of a property must keep the literal matching the resource entry, or the
    /// lookup uses a different key. These key captions hold labels such as Tab, Caps and PrtSc for
    /// the on-screen keyboard.
    /// </summary>
    public string Osk_Key_Tab => Get("Osk_Key_Tab");
    public string Osk_Key_Caps => Get("Osk_Key_Caps");
    public string Osk_Key_Enter => Get("Osk_Key_Enter");
    public string Osk_Key_Shift => Get("Osk_Key_Shift");
    public string Osk_Key_Ctrl => Get("Osk_Key_Ctrl");
    public string Osk_Key_Win => Get("Osk_Key_Win");
    public string Osk_Key_Alt => Get("Osk_Key_Alt");
    public string Osk_Key_AltGr => Get("Osk_Key_AltGr");
    public string Osk_Key_Symbols => Get("Osk_Key_Symbols");
    public string Osk_Key_Letters => Get("Osk_Key_Letters");
    public string Osk_Key_Space => Get("Osk_Key_Space");
    public string Osk_Key_Esc => Get("Osk_Key_Esc");
    public string Osk_Key_Del => Get("Osk_Key_Del");
    public string Osk_Key_Home => Get("Osk_Key_Home");
    public string Osk_Key_End => Get("Osk_Key_End");
    public string Osk_Key_PgUp => Get("Osk_Key_PgUp");
    public string Osk_Key_PgDn => Get("Osk_Key_PgDn");
    public string Osk_Key_Ins => Get("Osk_Key_Ins");
    public string Osk_Key_PrtSc => Get("Osk_Key_PrtSc");
    /// <summary>
    /// Hint entries carry short help text. Each access calls Get again, because the property stores
    /// nothing, so the text shown is whatever Get returns at the time of that read.
    /// </summary>
    public string Osk_Hint_Type => Get("Osk_Hint_Type");
    public string Osk_Hint_TypeLeft => Get("Osk_Hint_TypeLeft");
    public string Osk_Hint_TypeRight => Get("Osk_Hint_TypeRight");
    public string Osk_Hint_Backspace => Get("Osk_Hint_Backspace");
    public string Osk_Hint_Space => Get("Osk_Hint_Space");
    public string Osk_Hint_Enter => Get("Osk_Hint_Enter");
    public string Osk_Hint_Close => Get("Osk_Hint_Close");
    public string Osk_Hint_Shift => Get("Osk_Hint_Shift");
    public string Osk_Hint_Symbols => Get("Osk_Hint_Symbols");
    public string Osk_Hint_Cursor => Get("Osk_Hint_Cursor");
    public string Osk_Hint_Suggestion => Get("Osk_Hint_Suggestion");
    public string Osk_Hint_Capitals => Get("Osk_Hint_Capitals");
    public string Osk_Hint_Numbers => Get("Osk_Hint_Numbers");
    public string Osk_Hint_Keys => Get("Osk_Hint_Keys");
    public string Osk_Hint_Move => Get("Osk_Hint_Move");
    public string Osk_Input_Dpad => Get("Osk_Input_Dpad");
    /// <summary>
    /// From here the keys switch to the Menu_ prefix, which covers settings for the keyboard and
    /// hotbar styles. A name ending in _Tip pairs with the same name without that suffix.
    /// </summary>
    public string Menu_Style_Keyboard => Get("Menu_Style_Keyboard");
    public string Menu_Style_Hotbar => Get("Menu_Style_Hotbar");
    public string Menu_Hotbar_Show => Get("Menu_Hotbar_Show");
    public string Menu_Hotbar_Show_Tip => Get("Menu_Hotbar_Show_Tip");
    public string Menu_Hotbar_Previous => Get("Menu_Hotbar_Previous");
    public string Menu_Hotbar_Previous_Tip => Get("Menu_Hotbar_Previous_Tip");
    public string Menu_Hotbar_Next => Get("Menu_Hotbar_Next");
    public string Menu_Hotbar_Next_Tip => Get("Menu_Hotbar_Next_Tip");
    public string Menu_Hotbar_Fire => Get("Menu_Hotbar_Fire");
    public string Menu_Hotbar_Fire_Tip => Get("Menu_Hotbar_Fire_Tip");
    public string Menu_Hotbar_Caption => Get("Menu_Hotbar_Caption");
    public string Menu_Hotbar_Wrap => Get("Menu_Hotbar_Wrap");
    public string Menu_Hotbar_Wrap_Tip => Get("Menu_Hotbar_Wrap_Tip");
    public string Menu_Hotbar_DismissOnFire => Get("Menu_Hotbar_DismissOnFire");
    public string Menu_Hotbar_DismissOnFire_Tip => Get("Menu_Hotbar_DismissOnFire_Tip");
    public string Menu_Hotbar_Recenter => Get("Menu_Hotbar_Recenter");
    public string Menu_Hotbar_Recenter_Tip => Get("Menu_Hotbar_Recenter_Tip");
    public string Menu_Reset_HotbarControl => Get("Menu_Reset_HotbarControl");
    /// <summary>
    /// There are four fire-mode descriptions for the hotbar, one per mode named in the key: Click,
    /// ClickRelease, TouchRelease and Always.
    /// </summary>
    public string Menu_Fire_Click_Hotbar_Desc => Get("Menu_Fire_Click_Hotbar_Desc");
    public string Menu_Fire_ClickRelease_Hotbar_Desc => Get("Menu_Fire_ClickRelease_Hotbar_Desc");
    public string Menu_Fire_TouchRelease_Hotbar_Desc => Get("Menu_Fire_TouchRelease_Hotbar_Desc");
    public string Menu_Fire_Always_Hotbar_Desc => Get("Menu_Fire_Always_Hotbar_Desc");
    public string Menu_Style_Caption => Get("Menu_Style_Caption");
    public string Menu_KeyboardLayout => Get("Menu_KeyboardLayout");
    public string Menu_KeyboardLayout_Tip => Get("Menu_KeyboardLayout_Tip");
    /// <summary>
    /// There is one description per layout named in the key: Grid, Split and Wheel. A new layout
    /// needs both a property and a resource entry with the same name.
    /// </summary>
    public string Menu_KeyboardLayout_Grid_Desc => Get("Menu_KeyboardLayout_Grid_Desc");
    public string Menu_KeyboardLayout_Split_Desc => Get("Menu_KeyboardLayout_Split_Desc");
    public string Menu_KeyboardLayout_Wheel_Desc => Get("Menu_KeyboardLayout_Wheel_Desc");
    public string Menu_Reset_KeyboardLayout => Get("Menu_Reset_KeyboardLayout");
    public string Menu_Keyboard_OpensWith => Get("Menu_Keyboard_OpensWith");
    public string Menu_Keyboard_OpensWith_Caption => Get("Menu_Keyboard_OpensWith_Caption");
    public string Menu_Reset_OpensWith => Get("Menu_Reset_OpensWith");
    public string Menu_OpenOnTextFocus => Get("Menu_OpenOnTextFocus");
    public string Menu_OpenOnTextFocus_Caption => Get("Menu_OpenOnTextFocus_Caption");
    public string Menu_Host_DPad => Get("Menu_Host_DPad");
    public string Menu_Host_FaceButtons => Get("Menu_Host_FaceButtons");
    public string Menu_Keyboard_Controls => Get("Menu_Keyboard_Controls");
    /// <summary>
    /// Keys ending in _Format are returned the same way as plain keys. The property does no
    /// formatting itself, so any arguments are applied by the code that reads it.
    /// </summary>
    public string Menu_Keyboard_Controls_Summary_Format => Get("Menu_Keyboard_Controls_Summary_Format");
    public string Menu_Keyboard_Controls_Desc => Get("Menu_Keyboard_Controls_Desc");
    public string Menu_Keyboard_MapAll => Get("Menu_Keyboard_MapAll");
    public string Menu_Keyboard_MapAll_Tip => Get("Menu_Keyboard_MapAll_Tip");
    public string Menu_Keyboard_MapAll_Prompt_Format => Get("Menu_Keyboard_MapAll_Prompt_Format");
    public string Menu_Keyboard_MapAll_Done => Get("Menu_Keyboard_MapAll_Done");
    public string Menu_Reset_KeyboardControls => Get("Menu_Reset_KeyboardControls");
    public string Menu_Keyboard_Reset_Format => Get("Menu_Keyboard_Reset_Format");
    public string Menu_Keyboard_RecordingPrompt => Get("Menu_Keyboard_RecordingPrompt");
    public string Menu_Keyboard_Card => Get("Menu_Keyboard_Card");
    public string Menu_TypesThrough => Get("Menu_TypesThrough");
    public string Menu_TypesThrough_Caption => Get("Menu_TypesThrough_Caption");
    /// <summary>
    /// Slot and missing-device messages for the typing route. Two of the three are format keys, and
    /// MissingSlot is a plain key.
    /// </summary>
    public string Menu_TypesThrough_Slot_Format => Get("Menu_TypesThrough_Slot_Format");
    public string Menu_TypesThrough_MissingSlot => Get("Menu_TypesThrough_MissingSlot");
    public string Menu_TypesThrough_MissingKeyboard_Format => Get("Menu_TypesThrough_MissingKeyboard_Format");
    public string Menu_Reset_TypesThrough => Get("Menu_Reset_TypesThrough");
    public string Menu_FunctionRow => Get("Menu_FunctionRow");
    public string Menu_FunctionRow_Caption => Get("Menu_FunctionRow_Caption");
    public string Menu_WordSuggestions => Get("Menu_WordSuggestions");
    public string Menu_WordSuggestions_Caption => Get("Menu_WordSuggestions_Caption");
    public string Menu_SymbolsPage => Get("Menu_SymbolsPage");
    public string Menu_SymbolsPage_Tip => Get("Menu_SymbolsPage_Tip");
    public string Menu_Reset_Symbols => Get("Menu_Reset_Symbols");
    public string Menu_Keyboard_Overlay_Caption => Get("Menu_Keyboard_Overlay_Caption");
    /// <summary>
    /// The Osk_Control_ group names the actions a controller input can be bound to, such as typing,
    /// cursor movement, picking a direction and moving the keyboard.
    /// </summary>
    public string Osk_Title => Get("Osk_Title");
    public string Osk_Control_TypeKey => Get("Osk_Control_TypeKey");
    public string Osk_Control_Backspace => Get("Osk_Control_Backspace");
    public string Osk_Control_Space => Get("Osk_Control_Space");
    public string Osk_Control_Enter => Get("Osk_Control_Enter");
    public string Osk_Control_Close => Get("Osk_Control_Close");
    public string Osk_Control_ShiftNextKey => Get("Osk_Control_ShiftNextKey");
    public string Osk_Control_ShiftLeftHand => Get("Osk_Control_ShiftLeftHand");
    public string Osk_Control_ShiftRightHand => Get("Osk_Control_ShiftRightHand");
    public string Osk_Control_SymbolsPage => Get("Osk_Control_SymbolsPage");
    public string Osk_Control_CursorLeft => Get("Osk_Control_CursorLeft");
    public string Osk_Control_CursorRight => Get("Osk_Control_CursorRight");
    public string Osk_Control_MoveUp => Get("Osk_Control_MoveUp");
    public string Osk_Control_MoveDown => Get("Osk_Control_MoveDown");
    public string Osk_Control_MoveLeft => Get("Osk_Control_MoveLeft");
    public string Osk_Control_MoveRight => Get("Osk_Control_MoveRight");
    public string Osk_Control_Suggestion_Format => Get("Osk_Control_Suggestion_Format");
    public string Osk_Control_MoveKeyboard => Get("Osk_Control_MoveKeyboard");
    public string Osk_Control_TypeLeftHalf => Get("Osk_Control_TypeLeftHalf");
    public string Osk_Control_TypeRightHalf => Get("Osk_Control_TypeRightHalf");
    public string Osk_Control_ArrowUp => Get("Osk_Control_ArrowUp");
    public string Osk_Control_ArrowDown => Get("Osk_Control_ArrowDown");
    public string Osk_Control_ArrowLeft => Get("Osk_Control_ArrowLeft");
    public string Osk_Control_ArrowRight => Get("Osk_Control_ArrowRight");
    public string Osk_Control_PickWest => Get("Osk_Control_PickWest");
    public string Osk_Control_PickNorth => Get("Osk_Control_PickNorth");
    public string Osk_Control_PickEast => Get("Osk_Control_PickEast");
    public string Osk_Control_PickSouth => Get("Osk_Control_PickSouth");
    public string Osk_Control_Capitals => Get("Osk_Control_Capitals");
    public string Osk_Control_Numbers => Get("Osk_Control_Numbers");
    public string Osk_Control_Home => Get("Osk_Control_Home");
    public string Osk_Control_End => Get("Osk_Control_End");
    /// <summary>
    /// The OpenPress keys describe when the keyboard opens. The description keys are not
    /// contiguous: Hold and Double come first, and Press, Release, WhileHeld, Short, Triple and
    /// Single appear further down.
    /// </summary>
    public string Menu_Keyboard_OpenPress => Get("Menu_Keyboard_OpenPress");
    public string Menu_Keyboard_OpenPress_Tip => Get("Menu_Keyboard_OpenPress_Tip");
    public string Menu_Reset_OpenPress => Get("Menu_Reset_OpenPress");
    public string Menu_Keyboard_OpenPress_Hold_Desc => Get("Menu_Keyboard_OpenPress_Hold_Desc");
    public string Menu_Keyboard_OpenPress_Double_Desc => Get("Menu_Keyboard_OpenPress_Double_Desc");
    public string Osk_Control_SteerUp => Get("Osk_Control_SteerUp");
    public string Osk_Control_SteerDown => Get("Osk_Control_SteerDown");
    public string Osk_Control_SteerLeft => Get("Osk_Control_SteerLeft");
    public string Osk_Control_SteerRight => Get("Osk_Control_SteerRight");
    /// <summary>
    /// These are per-hand and pointer format strings. As with the other _Format keys, the property
    /// returns only the text found for the key.
    /// </summary>
    public string Osk_Control_LeftHand_Format => Get("Osk_Control_LeftHand_Format");
    public string Osk_Control_RightHand_Format => Get("Osk_Control_RightHand_Format");
    public string Osk_Control_PointerX_Format => Get("Osk_Control_PointerX_Format");
    public string Osk_Control_PointerY_Format => Get("Osk_Control_PointerY_Format");
    public string Osk_Control_PointerTouch_Format => Get("Osk_Control_PointerTouch_Format");
    public string Osk_Control_PointerClick_Format => Get("Osk_Control_PointerClick_Format");
    public string Menu_Keyboard_Deadzone_Tip => Get("Menu_Keyboard_Deadzone_Tip");
    public string Menu_Keyboard_Threshold_Name_Format => Get("Menu_Keyboard_Threshold_Name_Format");
    public string Menu_Keyboard_RecordingAxisPrompt => Get("Menu_Keyboard_RecordingAxisPrompt");
    public string Menu_Keyboard_DeviceNotOnSlot_Format => Get("Menu_Keyboard_DeviceNotOnSlot_Format");
    public string Menu_Keyboard_OpenPress_Press_Desc => Get("Menu_Keyboard_OpenPress_Press_Desc");
    public string Menu_Keyboard_OpenPress_Release_Desc => Get("Menu_Keyboard_OpenPress_Release_Desc");
    public string Menu_Keyboard_OpenPress_WhileHeld_Desc => Get("Menu_Keyboard_OpenPress_WhileHeld_Desc");
    public string Menu_Keyboard_OpenPress_Short_Desc => Get("Menu_Keyboard_OpenPress_Short_Desc");
    public string Menu_Keyboard_OpenPress_Triple_Desc => Get("Menu_Keyboard_OpenPress_Triple_Desc");
    public string Menu_Keyboard_OpenPress_Single_Desc => Get("Menu_Keyboard_OpenPress_Single_Desc");

    /// <summary>
    /// Because every text property is an instance member, code must go through this single object
    /// to read them. The initializer runs once, when static fields are first initialized, and the
    /// property has no setter, so the reference never changes.
    /// </summary>
    public static Strings Instance { get; } = new();

    /// <summary>
    /// This is a plain object used only as a lock token. It is static, so one lock covers all users
    /// of the two handler lists below.
    /// </summary>
    private static readonly object _cultureLock = new();
    /// <summary>
    /// Holds Action delegates strongly. Any object referenced by a delegate here stays reachable
    /// for as long as the delegate remains in the list.
    /// </summary>
    private static readonly List<Action> _staticCultureHandlers = [];
    /// <summary>
    /// Unlike the list above, these entries keep their targets only through weak references, so a
    /// target can be collected while its entry is still in the list.
    /// </summary>
    private static readonly List<WeakCultureEntry> _weakCultureHandlers = [];

    /// <summary>
    /// A readonly struct that is stored by value in a List, so each entry read from the list is a
    /// copy. Since both fields are readonly, a copy cannot drift from the stored entry.
    /// </summary>
    private readonly struct WeakCultureEntry
    {
        /// <summary>
        /// Does not keep the target alive. After collection, TryGetTarget on this reference returns
        /// false.
        /// </summary>
        public readonly WeakReference<object> TargetRef;
        /// <summary>
        /// The method is stored apart from the target instead of as a delegate, because a delegate
        /// on an instance method would hold the target strongly and defeat the weak reference.
        /// </summary>
        public readonly System.Reflection.MethodInfo Method;
        /// <summary>
        /// The constructor takes the target and method separately and wraps only the target. It
        /// checks neither argument, so null or a method that does not belong to the target is
        /// stored as given.
        /// </summary>
        public WeakCultureEntry(object target, System.Reflection.MethodInfo method)
        {
            // Wrapping the target in a weak reference at construction means the entry never holds
            // a strong reference to it at any point.
            TargetRef = new WeakReference<object>(target);
            Method = method;
        }
    }
}
