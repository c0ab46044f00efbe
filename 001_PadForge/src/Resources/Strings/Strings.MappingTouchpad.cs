/*
 * Exposes part of the application's localized UI text as read-only string properties on the shared
 * Strings class. The text covers macro editor controls, POV hat and mapping-side labels, touchpad
 * gesture names, and the gesture, stick and mouse settings pages. Each expression-bodied getter
 * passes a key identical to its own name to Get and returns the result unchanged. Nothing is
 * stored in fields, so every read repeats the lookup. The using directive supplies
 * INotifyPropertyChanged, which the class lists in its base list.
 */
using System.ComponentModel;

namespace PadForge.Resources.Strings;

public partial class Strings : INotifyPropertyChanged
{
    // --- Macro action editor strings ---

    public string Macro_Toggle => Get("Macro_Toggle");
    /// <summary>
    /// The tooltip has its own key and is not derived from Macro_Toggle, so a label and its tooltip
    /// can be worded or translated separately. The same pairing of a base key with a _Tooltip key
    /// recurs throughout the class.
    /// </summary>
    public string Macro_Toggle_Tooltip => Get("Macro_Toggle_Tooltip");

    /// <summary>
    /// Every read performs a fresh Get call because no value is cached in a field. If Get returns
    /// something different later, the next read reflects it without rebuilding this object.
    /// </summary>
    public string Macro_Turbo => Get("Macro_Turbo");
    public string Macro_Turbo_Tooltip => Get("Macro_Turbo_Tooltip");

    public string Macro_ToggleInterval_Tooltip => Get("Macro_ToggleInterval_Tooltip");

    // --- Press-style header radio labels ---
    public string Macro_SinglePress => Get("Macro_SinglePress");
    /// <summary>
    /// The key is a string literal, not nameof, so renaming the property leaves the key unchanged.
    /// Edit both together to keep the name and key identical, as they are for every entry here.
    /// </summary>
    public string Macro_SinglePress_Tooltip => Get("Macro_SinglePress_Tooltip");

    // --- Press-style hold-length labels ---
    public string Macro_TriggerDoublePressMs_Label => Get("Macro_TriggerDoublePressMs_Label");
    /// <summary>
    /// Values pass through exactly as Get returns them. These getters add no fallback, trimming or
    /// null check, so what an absent key produces depends entirely on Get.
    /// </summary>
    public string Macro_TriggerHoldMs_Label => Get("Macro_TriggerHoldMs_Label");

    // --- Any-device label ---
    public string Mapping_AnyDevice => Get("Mapping_AnyDevice");

    // --- Vector input args ---
    public string Macro_MouseX_Label => Get("Macro_MouseX_Label");
    /// <summary>
    /// Each axis caption has its own key rather than one shared string plus a letter, so the X and
    /// Y wording can differ per language.
    /// </summary>
    public string Macro_MouseY_Label => Get("Macro_MouseY_Label");
    public string Macro_RepeatInterval_Label => Get("Macro_RepeatInterval_Label");

    // --- Cursor pin + capture ---
    public string Macro_PickOnScreen => Get("Macro_PickOnScreen");
    /// <summary>
    /// Entries ending in _Format are fetched the same way as plain labels. The getter returns the
    /// unfilled text, and any values must be substituted by the code that reads the property.
    /// </summary>
    public string Macro_PickOnScreen_Countdown_Format => Get("Macro_PickOnScreen_Countdown_Format");
    public string Macro_PickOnScreen_Tooltip => Get("Macro_PickOnScreen_Tooltip");
    public string Macro_CursorPinY_Label => Get("Macro_CursorPinY_Label");

    // --- MouseLimitRegion action ---
    public string MacroAction_Type_MouseLimitRegion => Get("MacroAction_Type_MouseLimitRegion");
    /// <summary>
    /// The action type name, its tooltip and its format entry are three independent keys, and
    /// changing one leaves the other two untouched.
    /// </summary>
    public string MacroAction_MouseLimitRegion_Tooltip => Get("MacroAction_MouseLimitRegion_Tooltip");
    public string MacroAction_MouseLimitRegion_Format => Get("MacroAction_MouseLimitRegion_Format");
    public string Macro_CursorClampMode_Label => Get("Macro_CursorClampMode_Label");
    public string Macro_CursorClampInsetX_Label => Get("Macro_CursorClampInsetX_Label");
    public string Macro_CursorClampInsetY_Label => Get("Macro_CursorClampInsetY_Label");
    /// <summary>
    /// These getters take no arguments, so a caveat string like this one cannot vary by context
    /// here. Any variation has to be built by the caller.
    /// </summary>
    public string Macro_CursorWrite_Caveat => Get("Macro_CursorWrite_Caveat");

    // --- Rumble macros ---
    public string Macro_RumbleHold_Label => Get("Macro_RumbleHold_Label");
    /// <summary>
    /// Reactive and Sticky are separate keys beside Macro_RumbleHold_Label. Another variant would
    /// need its own property and key.
    /// </summary>
    public string Macro_RumbleHold_Reactive => Get("Macro_RumbleHold_Reactive");
    public string Macro_RumbleHold_Sticky => Get("Macro_RumbleHold_Sticky");
    public string Macro_RumbleStrengthLeft_Label => Get("Macro_RumbleStrengthLeft_Label");
    public string Macro_RumbleStrengthRight_Label => Get("Macro_RumbleStrengthRight_Label");
    public string Macro_RumbleHoldMs_Label => Get("Macro_RumbleHoldMs_Label");
    public string Macro_RumbleFadeMs_Label => Get("Macro_RumbleFadeMs_Label");

    // --- Touchpad overlay ---

    public string TouchpadOverlay_DragTooltip => Get("TouchpadOverlay_DragTooltip");

    // --- POV hat (discrete dpad-hat) format tokens ---

    public string POV_Centered => Get("POV_Centered");
    /// <summary>
    /// Each direction has its own property rather than an indexed lookup. Code that picks a
    /// direction label must map each direction value to the matching property itself.
    /// </summary>
    public string POV_Up => Get("POV_Up");
    public string POV_UpRight => Get("POV_UpRight");
    public string POV_Right => Get("POV_Right");
    public string POV_DownRight => Get("POV_DownRight");
    public string POV_Down => Get("POV_Down");
    public string POV_DownLeft => Get("POV_DownLeft");
    public string POV_Left => Get("POV_Left");
    public string POV_UpLeft => Get("POV_UpLeft");
    /// <summary>
    /// POV_Any is looked up like the eight direction keys and POV_Centered. Nothing here ties these
    /// values together or checks that all of them resolve.
    /// </summary>
    public string POV_Any => Get("POV_Any");

    // --- Mapping-side output label tokens ---

    public string Mapping_NotMapped => Get("Mapping_NotMapped");
    /// <summary>
    /// Mapping_InvHalf is its own key and is not assembled from Mapping_Inv and Mapping_Half, so
    /// the combined wording can be chosen independently.
    /// </summary>
    public string Mapping_Inv => Get("Mapping_Inv");
    public string Mapping_Half => Get("Mapping_Half");
    public string Mapping_InvHalf => Get("Mapping_InvHalf");
    public string Mapping_POV_Format => Get("Mapping_POV_Format");

    /// <summary>
    /// This key is separate from Mapping_NotMapped, so the two can resolve to different text even
    /// though both sit among the mapping labels.
    /// </summary>
    public string Mapping_NoDeviceMapped => Get("Mapping_NoDeviceMapped");

    // --- Touchpad-domain mapping labels ---
    //
    // Per-finger axes (single finger):
    public string Mapping_TouchpadFingerX_Format => Get("Mapping_TouchpadFingerX_Format");
    /// <summary>
    /// The single-finger entries use bare axis names, while the paired entries below add Left or
    /// Right to the same stem. No property here chooses between them, so callers must pick the
    /// variant they need.
    /// </summary>
    public string Mapping_TouchpadFingerY_Format => Get("Mapping_TouchpadFingerY_Format");
    public string Mapping_TouchpadFingerTouch_Format => Get("Mapping_TouchpadFingerTouch_Format");
    public string Mapping_TouchpadFingerPressure_Format => Get("Mapping_TouchpadFingerPressure_Format");
    public string Mapping_TouchpadFingerRing_Format => Get("Mapping_TouchpadFingerRing_Format");
    // Paired-finger axes (two-finger):
    public string Mapping_TouchpadFingerXLeft_Format => Get("Mapping_TouchpadFingerXLeft_Format");
    /// <summary>
    /// Left and Right variants exist for X, Y and Touch only. Pressure and Ring have just the
    /// single-finger form above.
    /// </summary>
    public string Mapping_TouchpadFingerXRight_Format => Get("Mapping_TouchpadFingerXRight_Format");
    public string Mapping_TouchpadFingerYLeft_Format => Get("Mapping_TouchpadFingerYLeft_Format");
    public string Mapping_TouchpadFingerYRight_Format => Get("Mapping_TouchpadFingerYRight_Format");
    public string Mapping_TouchpadFingerTouchLeft_Format => Get("Mapping_TouchpadFingerTouchLeft_Format");
    public string Mapping_TouchpadFingerTouchRight_Format => Get("Mapping_TouchpadFingerTouchRight_Format");
    // Window presets:
    public string Mapping_TouchpadWindow_Upper => Get("Mapping_TouchpadWindow_Upper");
    /// <summary>
    /// The window preset entries have no _Format suffix, unlike the finger and pointer entries
    /// around them, and are returned as plain labels.
    /// </summary>
    public string Mapping_TouchpadWindow_Lower => Get("Mapping_TouchpadWindow_Lower");
    public string Mapping_TouchpadWindow_North => Get("Mapping_TouchpadWindow_North");
    public string Mapping_TouchpadWindow_South => Get("Mapping_TouchpadWindow_South");
    public string Mapping_TouchpadWindow_East => Get("Mapping_TouchpadWindow_East");
    public string Mapping_TouchpadWindow_West => Get("Mapping_TouchpadWindow_West");
    public string Mapping_TouchpadWindow_Center => Get("Mapping_TouchpadWindow_Center");
    // Pointer surfaces:
    public string Mapping_TouchpadPointerX_Format => Get("Mapping_TouchpadPointerX_Format");
    /// <summary>
    /// The pointer entries follow the finger naming scheme: bare X and Y plus a Left and a Right
    /// variant of each.
    /// </summary>
    public string Mapping_TouchpadPointerY_Format => Get("Mapping_TouchpadPointerY_Format");
    public string Mapping_TouchpadPointerXLeft_Format => Get("Mapping_TouchpadPointerXLeft_Format");
    public string Mapping_TouchpadPointerXRight_Format => Get("Mapping_TouchpadPointerXRight_Format");
    public string Mapping_TouchpadPointerYLeft_Format => Get("Mapping_TouchpadPointerYLeft_Format");
    public string Mapping_TouchpadPointerYRight_Format => Get("Mapping_TouchpadPointerYRight_Format");
    // Click:
    public string Mapping_TouchpadClick => Get("Mapping_TouchpadClick");
    // In-box gestures:
    public string Mapping_TouchpadGesture_SwipeUp => Get("Mapping_TouchpadGesture_SwipeUp");
    /// <summary>
    /// The one-finger swipe keys cover four cardinal and four diagonal directions, one property
    /// each.
    /// </summary>
    public string Mapping_TouchpadGesture_SwipeDown => Get("Mapping_TouchpadGesture_SwipeDown");
    public string Mapping_TouchpadGesture_SwipeLeft => Get("Mapping_TouchpadGesture_SwipeLeft");
    public string Mapping_TouchpadGesture_SwipeRight => Get("Mapping_TouchpadGesture_SwipeRight");
    public string Mapping_TouchpadGesture_SwipeNE => Get("Mapping_TouchpadGesture_SwipeNE");
    public string Mapping_TouchpadGesture_SwipeNW => Get("Mapping_TouchpadGesture_SwipeNW");
    public string Mapping_TouchpadGesture_SwipeSE => Get("Mapping_TouchpadGesture_SwipeSE");
    public string Mapping_TouchpadGesture_SwipeSW => Get("Mapping_TouchpadGesture_SwipeSW");
    public string Mapping_TouchpadGesture_Tap => Get("Mapping_TouchpadGesture_Tap");
    public string Mapping_TouchpadGesture_DoubleTap => Get("Mapping_TouchpadGesture_DoubleTap");
    public string Mapping_TouchpadGesture_TripleTap => Get("Mapping_TouchpadGesture_TripleTap");
    public string Mapping_TouchpadGesture_LongPress => Get("Mapping_TouchpadGesture_LongPress");
    public string Mapping_TouchpadGesture_TouchLeft => Get("Mapping_TouchpadGesture_TouchLeft");
    public string Mapping_TouchpadGesture_TouchRight => Get("Mapping_TouchpadGesture_TouchRight");
    public string Mapping_TouchpadGesture_TouchTop => Get("Mapping_TouchpadGesture_TouchTop");
    public string Mapping_TouchpadGesture_TouchMulti => Get("Mapping_TouchpadGesture_TouchMulti");
    /// <summary>
    /// RadialZone is the only _Format entry in the in-box gesture run. Like every other entry, its
    /// text comes back from Get unfilled.
    /// </summary>
    public string Mapping_TouchpadGesture_RadialZone_Format => Get("Mapping_TouchpadGesture_RadialZone_Format");
    // Pad-prefixed labels:
    public string Mapping_TouchpadGesture_PadPrefix_Format => Get("Mapping_TouchpadGesture_PadPrefix_Format");
    // Two-finger swipes.
    public string Mapping_TouchpadGesture_TwoFingerSwipeUp => Get("Mapping_TouchpadGesture_TwoFingerSwipeUp");
    /// <summary>
    /// Two-finger gestures have four cardinal swipes and a tap, with no diagonal keys, unlike the
    /// one-finger swipes above.
    /// </summary>
    public string Mapping_TouchpadGesture_TwoFingerSwipeDown => Get("Mapping_TouchpadGesture_TwoFingerSwipeDown");
    public string Mapping_TouchpadGesture_TwoFingerSwipeLeft => Get("Mapping_TouchpadGesture_TwoFingerSwipeLeft");
    public string Mapping_TouchpadGesture_TwoFingerSwipeRight => Get("Mapping_TouchpadGesture_TwoFingerSwipeRight");
    public string Mapping_TouchpadGesture_TwoFingerTap => Get("Mapping_TouchpadGesture_TwoFingerTap");
    // Stick and dpad.
    public string Mapping_TouchpadGesture_StickX => Get("Mapping_TouchpadGesture_StickX");
    /// <summary>
    /// Stick and dpad labels are plain entries. Only SinglePadNoun_Format in this run carries the
    /// _Format suffix.
    /// </summary>
    public string Mapping_TouchpadGesture_StickY => Get("Mapping_TouchpadGesture_StickY");
    public string Mapping_TouchpadGesture_DPadUp => Get("Mapping_TouchpadGesture_DPadUp");
    public string Mapping_TouchpadGesture_DPadRight => Get("Mapping_TouchpadGesture_DPadRight");
    public string Mapping_TouchpadGesture_DPadDown => Get("Mapping_TouchpadGesture_DPadDown");
    public string Mapping_TouchpadGesture_DPadLeft => Get("Mapping_TouchpadGesture_DPadLeft");
    /// <summary>
    /// Like PadPrefix_Format above, this pattern is returned raw, and the caller combines it with
    /// whatever text it wraps.
    /// </summary>
    public string Mapping_TouchpadGesture_SinglePadNoun_Format => Get("Mapping_TouchpadGesture_SinglePadNoun_Format");
    // Pinch / spread.
    public string Mapping_TouchpadGesture_Pinch => Get("Mapping_TouchpadGesture_Pinch");
    /// <summary>
    /// Pinch and Spread each have their own key, separate from PinchAxis, so the two directions and
    /// the axis label can be worded independently.
    /// </summary>
    public string Mapping_TouchpadGesture_Spread => Get("Mapping_TouchpadGesture_Spread");
    public string Mapping_TouchpadGesture_PinchAxis => Get("Mapping_TouchpadGesture_PinchAxis");
    // Rotate CW / CCW.
    public string Mapping_TouchpadGesture_RotateCW => Get("Mapping_TouchpadGesture_RotateCW");
    /// <summary>
    /// Rotate uses the same three-key layout as pinch: two direction labels and one axis label.
    /// </summary>
    public string Mapping_TouchpadGesture_RotateCCW => Get("Mapping_TouchpadGesture_RotateCCW");
    public string Mapping_TouchpadGesture_RotateAxis => Get("Mapping_TouchpadGesture_RotateAxis");
    // Three-finger swipes.
    public string Mapping_TouchpadGesture_ThreeFingerSwipeUp => Get("Mapping_TouchpadGesture_ThreeFingerSwipeUp");
    /// <summary>
    /// The three-finger set repeats the two-finger layout of four swipes plus a tap, each under its
    /// own key.
    /// </summary>
    public string Mapping_TouchpadGesture_ThreeFingerSwipeDown => Get("Mapping_TouchpadGesture_ThreeFingerSwipeDown");
    public string Mapping_TouchpadGesture_ThreeFingerSwipeLeft => Get("Mapping_TouchpadGesture_ThreeFingerSwipeLeft");
    public string Mapping_TouchpadGesture_ThreeFingerSwipeRight => Get("Mapping_TouchpadGesture_ThreeFingerSwipeRight");
    public string Mapping_TouchpadGesture_ThreeFingerTap => Get("Mapping_TouchpadGesture_ThreeFingerTap");
    // Four-finger swipes + tap.
    public string Mapping_TouchpadGesture_FourFingerSwipeUp => Get("Mapping_TouchpadGesture_FourFingerSwipeUp");
    /// <summary>
    /// Four fingers have the same five keys. Five fingers have only a tap entry, below.
    /// </summary>
    public string Mapping_TouchpadGesture_FourFingerSwipeDown => Get("Mapping_TouchpadGesture_FourFingerSwipeDown");
    public string Mapping_TouchpadGesture_FourFingerSwipeLeft => Get("Mapping_TouchpadGesture_FourFingerSwipeLeft");
    public string Mapping_TouchpadGesture_FourFingerSwipeRight => Get("Mapping_TouchpadGesture_FourFingerSwipeRight");
    public string Mapping_TouchpadGesture_FourFingerTap => Get("Mapping_TouchpadGesture_FourFingerTap");
    public string Mapping_TouchpadGesture_FiveFingerTap => Get("Mapping_TouchpadGesture_FiveFingerTap");
    // Shape gestures.
    public string Mapping_TouchpadGesture_Circle => Get("Mapping_TouchpadGesture_Circle");
    /// <summary>
    /// Circle and CircleCCW are separate keys, so each rotation sense of the circle shape has its
    /// own label.
    /// </summary>
    public string Mapping_TouchpadGesture_CircleCCW => Get("Mapping_TouchpadGesture_CircleCCW");
    public string Mapping_TouchpadGesture_Square => Get("Mapping_TouchpadGesture_Square");
    public string Mapping_TouchpadGesture_Triangle => Get("Mapping_TouchpadGesture_Triangle");
    public string Mapping_TouchpadGesture_Z => Get("Mapping_TouchpadGesture_Z");
    public string Mapping_TouchpadGesture_Checkmark => Get("Mapping_TouchpadGesture_Checkmark");

    // ---- Gesture-detection settings page (Pad_Touchpad_*) ----

    public string Pad_Touchpad => Get("Pad_Touchpad");
    /// <summary>
    /// Keys for the gesture-detection settings page share the Pad_Touchpad_ prefix, and the reset
    /// labels further down use Pad_ResetTouchpad instead.
    /// </summary>
    public string Pad_Touchpad_Header => Get("Pad_Touchpad_Header");
    public string Pad_Touchpad_Subtitle => Get("Pad_Touchpad_Subtitle");
    public string Pad_Touchpad_TouchpadIndex_Label => Get("Pad_Touchpad_TouchpadIndex_Label");
    public string Pad_Touchpad_SelectedTouchpad => Get("Pad_Touchpad_SelectedTouchpad");
    public string Pad_Touchpad_SelectedTouchpad_Tooltip => Get("Pad_Touchpad_SelectedTouchpad_Tooltip");

    // Gesture detection section.
    public string Pad_Touchpad_Detection_Header => Get("Pad_Touchpad_Detection_Header");
    /// <summary>
    /// The GesturesEnabled and CooldownMs settings each have a label and a tooltip key. The mode
    /// selector has a label, three option labels and a single tooltip shared across the options.
    /// </summary>
    public string Pad_Touchpad_GesturesEnabled => Get("Pad_Touchpad_GesturesEnabled");
    public string Pad_Touchpad_GesturesEnabled_Tooltip => Get("Pad_Touchpad_GesturesEnabled_Tooltip");
    public string Pad_Touchpad_Mode_Label => Get("Pad_Touchpad_Mode_Label");
    public string Pad_Touchpad_Mode_InBoxOnly => Get("Pad_Touchpad_Mode_InBoxOnly");
    public string Pad_Touchpad_Mode_CustomOnly => Get("Pad_Touchpad_Mode_CustomOnly");
    public string Pad_Touchpad_Mode_Both => Get("Pad_Touchpad_Mode_Both");
    public string Pad_Touchpad_Mode_Tooltip => Get("Pad_Touchpad_Mode_Tooltip");
    public string Pad_Touchpad_CooldownMs_Label => Get("Pad_Touchpad_CooldownMs_Label");
    public string Pad_Touchpad_CooldownMs_Tooltip => Get("Pad_Touchpad_CooldownMs_Tooltip");

    // In-box section.
    public string Pad_Touchpad_InBox_Header => Get("Pad_Touchpad_InBox_Header");
    /// <summary>
    /// Most in-box settings have only a label key. Radial zones and touch spots also have tooltip
    /// keys.
    /// </summary>
    public string Pad_Touchpad_FourWaySwipes => Get("Pad_Touchpad_FourWaySwipes");
    public string Pad_Touchpad_EightWaySwipes => Get("Pad_Touchpad_EightWaySwipes");
    public string Pad_Touchpad_SwipeDistanceThreshold => Get("Pad_Touchpad_SwipeDistanceThreshold");
    public string Pad_Touchpad_SwipeTimeWindow => Get("Pad_Touchpad_SwipeTimeWindow");
    public string Pad_Touchpad_RadialZones => Get("Pad_Touchpad_RadialZones");
    public string Pad_Touchpad_RadialZones_Tooltip => Get("Pad_Touchpad_RadialZones_Tooltip");
    public string Pad_Touchpad_TouchSpots => Get("Pad_Touchpad_TouchSpots");
    public string Pad_Touchpad_TouchSpots_Tooltip => Get("Pad_Touchpad_TouchSpots_Tooltip");
    /// <summary>
    /// This hint is one shared key rather than one per section, so every place that shows it gets
    /// the same text.
    /// </summary>
    public string Pad_Touchpad_SectionGated_Hint => Get("Pad_Touchpad_SectionGated_Hint");
    public string Pad_Touchpad_RadialZoneCount => Get("Pad_Touchpad_RadialZoneCount");
    public string Pad_Touchpad_RadialCenterDeadzone => Get("Pad_Touchpad_RadialCenterDeadzone");
    public string Pad_Touchpad_Taps => Get("Pad_Touchpad_Taps");
    public string Pad_Touchpad_TapTimeWindow => Get("Pad_Touchpad_TapTimeWindow");
    public string Pad_Touchpad_MultiTapGap => Get("Pad_Touchpad_MultiTapGap");
    public string Pad_Touchpad_LongPress => Get("Pad_Touchpad_LongPress");
    public string Pad_Touchpad_LongPressTimeWindow => Get("Pad_Touchpad_LongPressTimeWindow");
    public string Pad_Touchpad_TwoFingerSwipes => Get("Pad_Touchpad_TwoFingerSwipes");
    public string Pad_Touchpad_PinchSpread => Get("Pad_Touchpad_PinchSpread");
    public string Pad_Touchpad_Rotate => Get("Pad_Touchpad_Rotate");
    public string Pad_Touchpad_ThreeFinger => Get("Pad_Touchpad_ThreeFinger");
    public string Pad_Touchpad_FourFinger => Get("Pad_Touchpad_FourFinger");
    public string Pad_Touchpad_FiveFinger => Get("Pad_Touchpad_FiveFinger");
    public string Pad_Touchpad_ShapeGestures => Get("Pad_Touchpad_ShapeGestures");
    public string Pad_Touchpad_MatchThreshold => Get("Pad_Touchpad_MatchThreshold");

    // Custom gestures section.
    public string Pad_Touchpad_Custom_Header => Get("Pad_Touchpad_Custom_Header");
    /// <summary>
    /// The singular one-finger text has its own key instead of coming from the N-fingers format
    /// with a count of one, so its wording need not follow the plural pattern.
    /// </summary>
    public string Pad_Touchpad_RecordNew => Get("Pad_Touchpad_RecordNew");
    public string Pad_Touchpad_Custom_Empty => Get("Pad_Touchpad_Custom_Empty");
    public string Pad_Touchpad_CustomGesture_OneFinger => Get("Pad_Touchpad_CustomGesture_OneFinger");
    public string Pad_Touchpad_CustomGesture_NFingers_Format => Get("Pad_Touchpad_CustomGesture_NFingers_Format");

    // Reset labels.
    public string Pad_ResetTouchpadDetection => Get("Pad_ResetTouchpadDetection");
    /// <summary>
    /// Each reset label is a key distinct from the setting label it sits beside. Detection and
    /// InBox are section-wide entries, and the rest are per setting.
    /// </summary>
    public string Pad_ResetTouchpadInBox => Get("Pad_ResetTouchpadInBox");
    public string Pad_ResetTouchpadGesturesEnabled => Get("Pad_ResetTouchpadGesturesEnabled");
    public string Pad_ResetTouchpadGestureMode => Get("Pad_ResetTouchpadGestureMode");
    public string Pad_ResetTouchpadCooldownMs => Get("Pad_ResetTouchpadCooldownMs");
    public string Pad_ResetTouchpadFourWaySwipes => Get("Pad_ResetTouchpadFourWaySwipes");
    public string Pad_ResetTouchpadEightWaySwipes => Get("Pad_ResetTouchpadEightWaySwipes");
    public string Pad_ResetTouchpadSwipeDistance => Get("Pad_ResetTouchpadSwipeDistance");
    public string Pad_ResetTouchpadSwipeTimeWindow => Get("Pad_ResetTouchpadSwipeTimeWindow");
    public string Pad_ResetTouchpadRadialZones => Get("Pad_ResetTouchpadRadialZones");
    public string Pad_ResetTouchpadTouchSpots => Get("Pad_ResetTouchpadTouchSpots");
    public string Pad_ResetTouchpadRadialZoneCount => Get("Pad_ResetTouchpadRadialZoneCount");
    public string Pad_ResetTouchpadRadialCenterDeadzone => Get("Pad_ResetTouchpadRadialCenterDeadzone");
    public string Pad_ResetTouchpadTaps => Get("Pad_ResetTouchpadTaps");
    public string Pad_ResetTouchpadTapTimeWindow => Get("Pad_ResetTouchpadTapTimeWindow");
    public string Pad_ResetTouchpadMultiTapGap => Get("Pad_ResetTouchpadMultiTapGap");
    public string Pad_ResetTouchpadLongPress => Get("Pad_ResetTouchpadLongPress");
    public string Pad_ResetTouchpadLongPressTimeWindow => Get("Pad_ResetTouchpadLongPressTimeWindow");
    public string Pad_ResetTouchpadTwoFingerSwipes => Get("Pad_ResetTouchpadTwoFingerSwipes");
    public string Pad_ResetTouchpadPinchSpread => Get("Pad_ResetTouchpadPinchSpread");
    public string Pad_ResetTouchpadRotate => Get("Pad_ResetTouchpadRotate");
    public string Pad_ResetTouchpadThreeFinger => Get("Pad_ResetTouchpadThreeFinger");
    public string Pad_ResetTouchpadFourFinger => Get("Pad_ResetTouchpadFourFinger");
    public string Pad_ResetTouchpadFiveFinger => Get("Pad_ResetTouchpadFiveFinger");
    public string Pad_ResetTouchpadShapeGestures => Get("Pad_ResetTouchpadShapeGestures");
    public string Pad_ResetTouchpadMatchThreshold => Get("Pad_ResetTouchpadMatchThreshold");

    // ---- TouchpadStick settings page (Pad_Touchpad_Stick_*) ----
    public string Pad_Touchpad_Stick_Header => Get("Pad_Touchpad_Stick_Header");
    /// <summary>
    /// The stick page follows the same scheme: header and subtitle, one key per setting, and a
    /// tooltip only where a _Tooltip property is declared.
    /// </summary>
    public string Pad_Touchpad_Stick_Subtitle => Get("Pad_Touchpad_Stick_Subtitle");
    public string Pad_Touchpad_StickEnabled => Get("Pad_Touchpad_StickEnabled");
    public string Pad_Touchpad_StickEnabled_Tooltip => Get("Pad_Touchpad_StickEnabled_Tooltip");
    public string Pad_Touchpad_StickMaxRadius => Get("Pad_Touchpad_StickMaxRadius");
    public string Pad_Touchpad_StickInnerDeadzone => Get("Pad_Touchpad_StickInnerDeadzone");
    public string Pad_Touchpad_StickDPadMode_Label => Get("Pad_Touchpad_StickDPadMode_Label");
    public string Pad_Touchpad_StickDPadMode_Tooltip => Get("Pad_Touchpad_StickDPadMode_Tooltip");
    public string Pad_Touchpad_StickDPadMode_Off => Get("Pad_Touchpad_StickDPadMode_Off");
    /// <summary>
    /// The dpad mode options are three separate labels, Off, FourWay and EightWay, and a new mode
    /// would need its own key.
    /// </summary>
    public string Pad_Touchpad_StickDPadMode_FourWay => Get("Pad_Touchpad_StickDPadMode_FourWay");
    public string Pad_Touchpad_StickDPadMode_EightWay => Get("Pad_Touchpad_StickDPadMode_EightWay");
    public string Pad_Touchpad_StickDPadActivationThreshold => Get("Pad_Touchpad_StickDPadActivationThreshold");

    /// <summary>
    /// Pad_ResetTouchpadStick is the page-wide reset label. The five entries after it map
    /// one-to-one to the stick settings above.
    /// </summary>
    public string Pad_ResetTouchpadStick => Get("Pad_ResetTouchpadStick");
    public string Pad_ResetTouchpadStickEnabled => Get("Pad_ResetTouchpadStickEnabled");
    public string Pad_ResetTouchpadStickMaxRadius => Get("Pad_ResetTouchpadStickMaxRadius");
    public string Pad_ResetTouchpadStickInnerDeadzone => Get("Pad_ResetTouchpadStickInnerDeadzone");
    public string Pad_ResetTouchpadStickDPadMode => Get("Pad_ResetTouchpadStickDPadMode");
    public string Pad_ResetTouchpadStickDPadActivationThreshold => Get("Pad_ResetTouchpadStickDPadActivationThreshold");

    // ---- Mouse emulation settings page (Pad_Touchpad_Mouse_*) ----
    public string Pad_Touchpad_Mouse_Header => Get("Pad_Touchpad_Mouse_Header");
    /// <summary>
    /// Sensitivity and invert each come in X and Y forms, and every one of the four has both a
    /// label key and a tooltip key.
    /// </summary>
    public string Pad_Touchpad_Mouse_Subtitle => Get("Pad_Touchpad_Mouse_Subtitle");
    public string Pad_Touchpad_MouseSensitivityX => Get("Pad_Touchpad_MouseSensitivityX");
    public string Pad_Touchpad_MouseSensitivityX_Tooltip => Get("Pad_Touchpad_MouseSensitivityX_Tooltip");
    public string Pad_Touchpad_MouseSensitivityY => Get("Pad_Touchpad_MouseSensitivityY");
    public string Pad_Touchpad_MouseSensitivityY_Tooltip => Get("Pad_Touchpad_MouseSensitivityY_Tooltip");
    public string Pad_Touchpad_MouseInvertX => Get("Pad_Touchpad_MouseInvertX");
    public string Pad_Touchpad_MouseInvertX_Tooltip => Get("Pad_Touchpad_MouseInvertX_Tooltip");
    public string Pad_Touchpad_MouseInvertY => Get("Pad_Touchpad_MouseInvertY");
    public string Pad_Touchpad_MouseInvertY_Tooltip => Get("Pad_Touchpad_MouseInvertY_Tooltip");

    /// <summary>
    /// The mouse page's reset keys cover a page-wide reset and the two sensitivity settings. The
    /// invert settings have no reset label in this class.
    /// </summary>
    public string Pad_ResetTouchpadMouse => Get("Pad_ResetTouchpadMouse");
    public string Pad_ResetTouchpadMouseSensitivityX => Get("Pad_ResetTouchpadMouseSensitivityX");
    public string Pad_ResetTouchpadMouseSensitivityY => Get("Pad_ResetTouchpadMouseSensitivityY");
}
