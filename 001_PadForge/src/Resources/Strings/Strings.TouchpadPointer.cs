namespace PadForge.Resources.Strings {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    public partial class Strings : global::System.ComponentModel.INotifyPropertyChanged {
        public string Pad_ResetTouchpadMouseInvertX {
            get {
                return Get("Pad_ResetTouchpadMouseInvertX");
            }
        }
        
        public string Pad_ResetTouchpadMouseInvertY {
            get {
                return Get("Pad_ResetTouchpadMouseInvertY");
            }
        }
        
        public string Pad_Touchpad_MouseJitterReduction {
            get {
                return Get("Pad_Touchpad_MouseJitterReduction");
            }
        }
        
        public string Pad_Touchpad_MouseAcceleration {
            get {
                return Get("Pad_Touchpad_MouseAcceleration");
            }
        }
        
        public string Pad_Touchpad_PointerResponse {
            get {
                return Get("Pad_Touchpad_PointerResponse");
            }
        }
        
        public string Pad_Touchpad_PointerResponse_Tooltip {
            get {
                return Get("Pad_Touchpad_PointerResponse_Tooltip");
            }
        }
        
        public string Pad_Touchpad_PointerResponse_Simple {
            get {
                return Get("Pad_Touchpad_PointerResponse_Simple");
            }
        }
        
        public string Pad_Touchpad_PointerResponse_Trackpad {
            get {
                return Get("Pad_Touchpad_PointerResponse_Trackpad");
            }
        }
        
        public string Pad_Touchpad_TrackpadThreshold {
            get {
                return Get("Pad_Touchpad_TrackpadThreshold");
            }
        }
        
        public string Pad_Touchpad_TrackpadThreshold_Tooltip {
            get {
                return Get("Pad_Touchpad_TrackpadThreshold_Tooltip");
            }
        }
        
        public string Pad_Touchpad_TrackpadPadWidth {
            get {
                return Get("Pad_Touchpad_TrackpadPadWidth");
            }
        }
        
        public string Pad_Touchpad_TrackpadPadWidth_Tooltip {
            get {
                return Get("Pad_Touchpad_TrackpadPadWidth_Tooltip");
            }
        }
        
        public string Pad_ResetTouchpadPointerResponse {
            get {
                return Get("Pad_ResetTouchpadPointerResponse");
            }
        }
        
        public string Pad_ResetTouchpadTrackpadThreshold {
            get {
                return Get("Pad_ResetTouchpadTrackpadThreshold");
            }
        }
        
        public string Pad_ResetTouchpadTrackpadPadWidth {
            get {
                return Get("Pad_ResetTouchpadTrackpadPadWidth");
            }
        }
        
        public string Pad_Touchpad_MouseAcceleration_Tooltip {
            get {
                return Get("Pad_Touchpad_MouseAcceleration_Tooltip");
            }
        }
        
        public string Pad_ResetTouchpadMouseAcceleration {
            get {
                return Get("Pad_ResetTouchpadMouseAcceleration");
            }
        }
        
        public string Pad_Touchpad_MouseJitterReduction_Tooltip {
            get {
                return Get("Pad_Touchpad_MouseJitterReduction_Tooltip");
            }
        }
        
        public string Pad_ResetTouchpadMouseJitterReduction {
            get {
                return Get("Pad_ResetTouchpadMouseJitterReduction");
            }
        }
        
        public string Pad_Touchpad_MouseMomentum {
            get {
                return Get("Pad_Touchpad_MouseMomentum");
            }
        }
        
        public string Pad_Touchpad_MouseMomentum_Tooltip {
            get {
                return Get("Pad_Touchpad_MouseMomentum_Tooltip");
            }
        }
        
        public string Pad_ResetTouchpadMouseMomentum {
            get {
                return Get("Pad_ResetTouchpadMouseMomentum");
            }
        }
        
        public string Pad_Touchpad_MouseMomentumDecay {
            get {
                return Get("Pad_Touchpad_MouseMomentumDecay");
            }
        }
        
        public string Pad_Touchpad_MouseMomentumDecay_Tooltip {
            get {
                return Get("Pad_Touchpad_MouseMomentumDecay_Tooltip");
            }
        }
        
        public string Pad_ResetTouchpadMouseMomentumDecay {
            get {
                return Get("Pad_ResetTouchpadMouseMomentumDecay");
            }
        }
        
        public string Pad_Touchpad_TapMaxMotion {
            get {
                return Get("Pad_Touchpad_TapMaxMotion");
            }
        }
        
        public string Pad_Touchpad_TapMaxMotion_Tooltip {
            get {
                return Get("Pad_Touchpad_TapMaxMotion_Tooltip");
            }
        }
        
        public string Pad_ResetTouchpadTapMaxMotion {
            get {
                return Get("Pad_ResetTouchpadTapMaxMotion");
            }
        }
        
        public string Pad_Touchpad_LongPressMaxMotion {
            get {
                return Get("Pad_Touchpad_LongPressMaxMotion");
            }
        }
        
        public string Pad_Touchpad_LongPressMaxMotion_Tooltip {
            get {
                return Get("Pad_Touchpad_LongPressMaxMotion_Tooltip");
            }
        }
        
        public string Pad_ResetTouchpadLongPressMaxMotion {
            get {
                return Get("Pad_ResetTouchpadLongPressMaxMotion");
            }
        }
        
        public string Pad_Touchpad_TwoFingerAngle {
            get {
                return Get("Pad_Touchpad_TwoFingerAngle");
            }
        }
        
        public string Pad_Touchpad_TwoFingerAngle_Tooltip {
            get {
                return Get("Pad_Touchpad_TwoFingerAngle_Tooltip");
            }
        }
        
        public string Pad_ResetTouchpadTwoFingerSwipeAngularTolerance {
            get {
                return Get("Pad_ResetTouchpadTwoFingerSwipeAngularTolerance");
            }
        }
        
        public string Pad_Touchpad_PinchThreshold {
            get {
                return Get("Pad_Touchpad_PinchThreshold");
            }
        }
        
        public string Pad_Touchpad_PinchThreshold_Tooltip {
            get {
                return Get("Pad_Touchpad_PinchThreshold_Tooltip");
            }
        }
        
        public string Pad_ResetTouchpadPinchThreshold {
            get {
                return Get("Pad_ResetTouchpadPinchThreshold");
            }
        }
        
        public string Pad_Touchpad_RotateThreshold {
            get {
                return Get("Pad_Touchpad_RotateThreshold");
            }
        }
        
        public string Pad_Touchpad_RotateThreshold_Tooltip {
            get {
                return Get("Pad_Touchpad_RotateThreshold_Tooltip");
            }
        }
        
        public string Pad_ResetTouchpadRotateThresholdDegrees {
            get {
                return Get("Pad_ResetTouchpadRotateThresholdDegrees");
            }
        }
        
        public string Pad_Touchpad_Pointer_Header {
            get {
                return Get("Pad_Touchpad_Pointer_Header");
            }
        }
        
        public string Pad_Touchpad_Pointer_Subtitle {
            get {
                return Get("Pad_Touchpad_Pointer_Subtitle");
            }
        }
        
        public string Pad_Touchpad_PointerRegionSizeX {
            get {
                return Get("Pad_Touchpad_PointerRegionSizeX");
            }
        }
        
        public string Pad_Touchpad_PointerRegionSizeX_Tooltip {
            get {
                return Get("Pad_Touchpad_PointerRegionSizeX_Tooltip");
            }
        }
        
        public string Pad_Touchpad_PointerRegionSizeY {
            get {
                return Get("Pad_Touchpad_PointerRegionSizeY");
            }
        }
        
        public string Pad_Touchpad_PointerRegionSizeY_Tooltip {
            get {
                return Get("Pad_Touchpad_PointerRegionSizeY_Tooltip");
            }
        }
        
        public string Pad_Touchpad_PointerRegionCenterX {
            get {
                return Get("Pad_Touchpad_PointerRegionCenterX");
            }
        }
        
        public string Pad_Touchpad_PointerRegionCenterX_Tooltip {
            get {
                return Get("Pad_Touchpad_PointerRegionCenterX_Tooltip");
            }
        }
        
        public string Pad_Touchpad_PointerRegionCenterY {
            get {
                return Get("Pad_Touchpad_PointerRegionCenterY");
            }
        }
        
        public string Pad_Touchpad_PointerRegionCenterY_Tooltip {
            get {
                return Get("Pad_Touchpad_PointerRegionCenterY_Tooltip");
            }
        }
        
        public string Pad_ResetTouchpadPointer {
            get {
                return Get("Pad_ResetTouchpadPointer");
            }
        }
        
        public string Pad_ResetTouchpadPointerRegionSizeX {
            get {
                return Get("Pad_ResetTouchpadPointerRegionSizeX");
            }
        }
        
        public string Pad_ResetTouchpadPointerRegionSizeY {
            get {
                return Get("Pad_ResetTouchpadPointerRegionSizeY");
            }
        }
        
        public string Pad_ResetTouchpadPointerRegionCenterX {
            get {
                return Get("Pad_ResetTouchpadPointerRegionCenterX");
            }
        }
        
        public string Pad_ResetTouchpadPointerRegionCenterY {
            get {
                return Get("Pad_ResetTouchpadPointerRegionCenterY");
            }
        }
        
        public string Pad_Touchpad_SwipeHaptics_Header {
            get {
                return Get("Pad_Touchpad_SwipeHaptics_Header");
            }
        }
        
        public string Pad_Touchpad_SwipeHaptics_Subtitle {
            get {
                return Get("Pad_Touchpad_SwipeHaptics_Subtitle");
            }
        }
        
        public string Pad_Touchpad_SwipeHapticsEnabled {
            get {
                return Get("Pad_Touchpad_SwipeHapticsEnabled");
            }
        }
        
        public string Pad_Touchpad_SwipeHapticsEnabled_Tooltip {
            get {
                return Get("Pad_Touchpad_SwipeHapticsEnabled_Tooltip");
            }
        }
        
        public string Pad_Touchpad_SwipeHapticsIntensity {
            get {
                return Get("Pad_Touchpad_SwipeHapticsIntensity");
            }
        }
        
        public string Pad_Touchpad_SwipeHapticsIntensity_Tooltip {
            get {
                return Get("Pad_Touchpad_SwipeHapticsIntensity_Tooltip");
            }
        }
        
        public string Pad_Touchpad_SyntheticPressure_Header {
            get {
                return Get("Pad_Touchpad_SyntheticPressure_Header");
            }
        }
        
        public string Pad_Touchpad_SyntheticPressure_Subtitle {
            get {
                return Get("Pad_Touchpad_SyntheticPressure_Subtitle");
            }
        }
        
        public string Pad_Touchpad_SyntheticPressureEnabled {
            get {
                return Get("Pad_Touchpad_SyntheticPressureEnabled");
            }
        }
        
        public string Pad_Touchpad_SyntheticPressureEnabled_Tooltip {
            get {
                return Get("Pad_Touchpad_SyntheticPressureEnabled_Tooltip");
            }
        }
        
        public string Pad_Touchpad_SyntheticTouchLevel {
            get {
                return Get("Pad_Touchpad_SyntheticTouchLevel");
            }
        }
        
        public string Pad_Touchpad_SyntheticTouchLevel_Tooltip {
            get {
                return Get("Pad_Touchpad_SyntheticTouchLevel_Tooltip");
            }
        }
        
        public string Pad_ResetTouchpadSwipeHaptics {
            get {
                return Get("Pad_ResetTouchpadSwipeHaptics");
            }
        }
        
        public string Pad_ResetTouchpadSwipeHapticsEnabled {
            get {
                return Get("Pad_ResetTouchpadSwipeHapticsEnabled");
            }
        }
        
        public string Pad_ResetTouchpadSwipeHapticsIntensity {
            get {
                return Get("Pad_ResetTouchpadSwipeHapticsIntensity");
            }
        }
        
        public string Pad_ResetTouchpadSyntheticPressure {
            get {
                return Get("Pad_ResetTouchpadSyntheticPressure");
            }
        }
        
        public string Pad_ResetTouchpadSyntheticPressureEnabled {
            get {
                return Get("Pad_ResetTouchpadSyntheticPressureEnabled");
            }
        }
        
        public string Pad_ResetTouchpadSyntheticTouchLevel {
            get {
                return Get("Pad_ResetTouchpadSyntheticTouchLevel");
            }
        }
        
        public string Recorder_Title {
            get {
                return Get("Recorder_Title");
            }
        }
        
        public string Recorder_Subtitle {
            get {
                return Get("Recorder_Subtitle");
            }
        }
        
        public string Recorder_Waiting {
            get {
                return Get("Recorder_Waiting");
            }
        }
        
        public string Recorder_Waiting_Device {
            get {
                return Get("Recorder_Waiting_Device");
            }
        }
        
        public string Recorder_TargetDevice_Format {
            get {
                return Get("Recorder_TargetDevice_Format");
            }
        }
        
        public string Recorder_TargetDevice_UnknownName {
            get {
                return Get("Recorder_TargetDevice_UnknownName");
            }
        }
        
        public string Recorder_TargetDevice_None {
            get {
                return Get("Recorder_TargetDevice_None");
            }
        }
        
        public string Recorder_Drawing {
            get {
                return Get("Recorder_Drawing");
            }
        }
        
        public string Recorder_Complete {
            get {
                return Get("Recorder_Complete");
            }
        }
        
        public string Recorder_NextSample_Format {
            get {
                return Get("Recorder_NextSample_Format");
            }
        }
        
        public string Recorder_Samples_Format {
            get {
                return Get("Recorder_Samples_Format");
            }
        }
        
        public string Recorder_SampleCount_Label {
            get {
                return Get("Recorder_SampleCount_Label");
            }
        }
        
        public string Recorder_SampleCount_Hint {
            get {
                return Get("Recorder_SampleCount_Hint");
            }
        }
        
        public string Recorder_NameLabel {
            get {
                return Get("Recorder_NameLabel");
            }
        }
        
        public string Recorder_TryAgain {
            get {
                return Get("Recorder_TryAgain");
            }
        }
        
        public string Recorder_Error_NameEmpty {
            get {
                return Get("Recorder_Error_NameEmpty");
            }
        }
        
        public string Recorder_Error_NameTooLong {
            get {
                return Get("Recorder_Error_NameTooLong");
            }
        }
        
        public string Recorder_Error_NameInvalidChar {
            get {
                return Get("Recorder_Error_NameInvalidChar");
            }
        }
        
        public string Recorder_Error_FingerCountMismatch {
            get {
                return Get("Recorder_Error_FingerCountMismatch");
            }
        }
        
        public string Recorder_Error_NoEngine {
            get {
                return Get("Recorder_Error_NoEngine");
            }
        }
        
        public string Recorder_Error_BadSample {
            get {
                return Get("Recorder_Error_BadSample");
            }
        }
        
        public string Mapping_MotionGyro {
            get {
                return Get("Mapping_MotionGyro");
            }
        }
        
        public string Mapping_MotionAccel {
            get {
                return Get("Mapping_MotionAccel");
            }
        }
        
        public string Mapping_MotionPitch {
            get {
                return Get("Mapping_MotionPitch");
            }
        }
        
        public string Mapping_MotionYaw {
            get {
                return Get("Mapping_MotionYaw");
            }
        }
        
        public string Mapping_MotionRoll {
            get {
                return Get("Mapping_MotionRoll");
            }
        }
        
        public string Mapping_MotionLean {
            get {
                return Get("Mapping_MotionLean");
            }
        }
        
        public string Mapping_NunchukLean {
            get {
                return Get("Mapping_NunchukLean");
            }
        }
        
        public string Mapping_MotionShake {
            get {
                return Get("Mapping_MotionShake");
            }
        }
        
        public string Mapping_NunchukShake {
            get {
                return Get("Mapping_NunchukShake");
            }
        }
        
        public string Mapping_LeftJoyConShake {
            get {
                return Get("Mapping_LeftJoyConShake");
            }
        }
        
        public string Mapping_AuxMotionShake {
            get {
                return Get("Mapping_AuxMotionShake");
            }
        }
        
        public string Mapping_LeftJoyConLean {
            get {
                return Get("Mapping_LeftJoyConLean");
            }
        }
        
        public string Mapping_AuxMotionLean {
            get {
                return Get("Mapping_AuxMotionLean");
            }
        }
        
        public string Mapping_NunchukAccel {
            get {
                return Get("Mapping_NunchukAccel");
            }
        }
        
        public string Mapping_LeftJoyConAccel {
            get {
                return Get("Mapping_LeftJoyConAccel");
            }
        }
        
        public string Mapping_AuxMotionAccel {
            get {
                return Get("Mapping_AuxMotionAccel");
            }
        }
        
        public string Pad_Mouse {
            get {
                return Get("Pad_Mouse");
            }
        }
        
        public string Pad_MouseGestures_Header {
            get {
                return Get("Pad_MouseGestures_Header");
            }
        }
        
        public string Pad_MouseGestures_Desc {
            get {
                return Get("Pad_MouseGestures_Desc");
            }
        }
        
        public string Pad_MouseGestures_Enabled {
            get {
                return Get("Pad_MouseGestures_Enabled");
            }
        }
        
        public string Pad_MouseGestures_Enabled_Tooltip {
            get {
                return Get("Pad_MouseGestures_Enabled_Tooltip");
            }
        }
        
        public string Pad_MouseGestures_Button {
            get {
                return Get("Pad_MouseGestures_Button");
            }
        }
        
        public string Pad_MouseGestures_Button_Tooltip {
            get {
                return Get("Pad_MouseGestures_Button_Tooltip");
            }
        }
        
        public string Pad_MouseGestures_FlickThreshold {
            get {
                return Get("Pad_MouseGestures_FlickThreshold");
            }
        }
        
        public string Pad_MouseGestures_FlickThreshold_Tooltip {
            get {
                return Get("Pad_MouseGestures_FlickThreshold_Tooltip");
            }
        }
        
        public string Pad_MouseGestures_Cooldown {
            get {
                return Get("Pad_MouseGestures_Cooldown");
            }
        }
        
        public string Pad_ResetMouseGestures {
            get {
                return Get("Pad_ResetMouseGestures");
            }
        }
        
        public string Pad_ResetMouseGesturesEnabled {
            get {
                return Get("Pad_ResetMouseGesturesEnabled");
            }
        }
        
        public string Pad_ResetMouseGestureButton {
            get {
                return Get("Pad_ResetMouseGestureButton");
            }
        }
        
        public string Pad_ResetMouseGestureFlickThreshold {
            get {
                return Get("Pad_ResetMouseGestureFlickThreshold");
            }
        }
        
        public string Pad_ResetMouseGestureCooldown {
            get {
                return Get("Pad_ResetMouseGestureCooldown");
            }
        }
        
        public string Mapping_MouseGestureLeft {
            get {
                return Get("Mapping_MouseGestureLeft");
            }
        }
        
        public string Mapping_MouseGestureRight {
            get {
                return Get("Mapping_MouseGestureRight");
            }
        }
        
        public string Mapping_MouseGestureUp {
            get {
                return Get("Mapping_MouseGestureUp");
            }
        }
        
        public string Mapping_MouseGestureDown {
            get {
                return Get("Mapping_MouseGestureDown");
            }
        }
        
        public string Mapping_MouseGestureClick {
            get {
                return Get("Mapping_MouseGestureClick");
            }
        }
        
        public string Mapping_MouseGestureCustom {
            get {
                return Get("Mapping_MouseGestureCustom");
            }
        }
        
        public string Mapping_MouseGesture_Format {
            get {
                return Get("Mapping_MouseGesture_Format");
            }
        }
        
        public string Pad_MouseGestures_Custom_Tooltip {
            get {
                return Get("Pad_MouseGestures_Custom_Tooltip");
            }
        }
        
        public string Pad_MouseGestures_CustomInput {
            get {
                return Get("Pad_MouseGestures_CustomInput");
            }
        }
        
        public string Pad_MouseGestures_CustomInput_Tooltip {
            get {
                return Get("Pad_MouseGestures_CustomInput_Tooltip");
            }
        }
        
        public string Pad_ResetMouseGestureCustomInput {
            get {
                return Get("Pad_ResetMouseGestureCustomInput");
            }
        }
        
        public string Devices_AccelAux {
            get {
                return Get("Devices_AccelAux");
            }
        }
        
        public string Devices_GyroAux {
            get {
                return Get("Devices_GyroAux");
            }
        }
        
        public string Pad_Audio {
            get {
                return Get("Pad_Audio");
            }
        }
        
        public string Pad_Pointer {
            get {
                return Get("Pad_Pointer");
            }
        }
        
        public string Pad_Pointer_Header {
            get {
                return Get("Pad_Pointer_Header");
            }
        }
        
        public string Pad_Pointer_Subtitle {
            get {
                return Get("Pad_Pointer_Subtitle");
            }
        }
        
        public string Pad_Pointer_TuningTitle {
            get {
                return Get("Pad_Pointer_TuningTitle");
            }
        }
        
        public string Pad_Pointer_SensorBar {
            get {
                return Get("Pad_Pointer_SensorBar");
            }
        }
        
        public string Pad_Pointer_SensorBar_Centered {
            get {
                return Get("Pad_Pointer_SensorBar_Centered");
            }
        }
        
        public string Pad_Pointer_SensorBar_Above {
            get {
                return Get("Pad_Pointer_SensorBar_Above");
            }
        }
        
        public string Pad_Pointer_SensorBar_Below {
            get {
                return Get("Pad_Pointer_SensorBar_Below");
            }
        }
        
        public string Pad_Pointer_Compensation {
            get {
                return Get("Pad_Pointer_Compensation");
            }
        }
        
        public string Pad_Pointer_Smoothing {
            get {
                return Get("Pad_Pointer_Smoothing");
            }
        }
        
        public string Pad_Pointer_ModeTitle {
            get {
                return Get("Pad_Pointer_ModeTitle");
            }
        }
        
        public string Pad_Pointer_Mode_Tooltip {
            get {
                return Get("Pad_Pointer_Mode_Tooltip");
            }
        }
        
        public string Pad_Pointer_Mode_Mouse {
            get {
                return Get("Pad_Pointer_Mode_Mouse");
            }
        }
        
        public string Pad_Pointer_Mode_FpsMouse {
            get {
                return Get("Pad_Pointer_Mode_FpsMouse");
            }
        }
        
        public string Pad_Pointer_Mode_43 {
            get {
                return Get("Pad_Pointer_Mode_43");
            }
        }
        
        public string Pad_Pointer_Mode_169 {
            get {
                return Get("Pad_Pointer_Mode_169");
            }
        }
        
        public string Pad_Pointer_FpsSpeed {
            get {
                return Get("Pad_Pointer_FpsSpeed");
            }
        }
        
        public string Pad_Pointer_FpsSpeed_Tooltip {
            get {
                return Get("Pad_Pointer_FpsSpeed_Tooltip");
            }
        }
        
        public string Pad_Pointer_ModeNote {
            get {
                return Get("Pad_Pointer_ModeNote");
            }
        }
        
        public string Pad_ResetPointerMode {
            get {
                return Get("Pad_ResetPointerMode");
            }
        }
        
        public string Pad_ResetPointerFpsSpeed {
            get {
                return Get("Pad_ResetPointerFpsSpeed");
            }
        }
        
        public string Mapping_IrOffscreen {
            get {
                return Get("Mapping_IrOffscreen");
            }
        }
        
        public string Mapping_GunAimX {
            get {
                return Get("Mapping_GunAimX");
            }
        }
        
        public string Mapping_GunAimY {
            get {
                return Get("Mapping_GunAimY");
            }
        }
        
        public string Mapping_GunOffscreen {
            get {
                return Get("Mapping_GunOffscreen");
            }
        }
        
        public string MacroAction_Type_PointerModeCycle {
            get {
                return Get("MacroAction_Type_PointerModeCycle");
            }
        }
        
        public string MacroAction_PointerModeCycle_Format {
            get {
                return Get("MacroAction_PointerModeCycle_Format");
            }
        }
        
        public string MacroAction_PointerModeCycle_Tooltip {
            get {
                return Get("MacroAction_PointerModeCycle_Tooltip");
            }
        }
        
        public string Macro_PointerCycleModes_Hint {
            get {
                return Get("Macro_PointerCycleModes_Hint");
            }
        }
        
        public string MacroAction_Type_PointerModeSet {
            get {
                return Get("MacroAction_Type_PointerModeSet");
            }
        }
        
        public string MacroAction_PointerModeSet_Format {
            get {
                return Get("MacroAction_PointerModeSet_Format");
            }
        }
        
        public string MacroAction_PointerModeSet_Tooltip {
            get {
                return Get("MacroAction_PointerModeSet_Tooltip");
            }
        }
        
        public string Macro_PointerSetMode_Hint {
            get {
                return Get("Macro_PointerSetMode_Hint");
            }
        }
        
        public string Macro_PointerSetModeName {
            get {
                return Get("Macro_PointerSetModeName");
            }
        }
        
        public string Macro_SwitchLayerName {
            get {
                return Get("Macro_SwitchLayerName");
            }
        }
        
        public string Macro_GuideLedBrightnessName {
            get {
                return Get("Macro_GuideLedBrightnessName");
            }
        }
        
        public string MacroAction_Type_SwitchLayer {
            get {
                return Get("MacroAction_Type_SwitchLayer");
            }
        }
        
        public string MacroAction_Type_SetChromaColor {
            get {
                return Get("MacroAction_Type_SetChromaColor");
            }
        }
        
        public string MacroAction_SetChromaColor_Tooltip {
            get {
                return Get("MacroAction_SetChromaColor_Tooltip");
            }
        }
        
        public string MacroAction_SetChromaColor_Hint {
            get {
                return Get("MacroAction_SetChromaColor_Hint");
            }
        }
        
        public string MacroAction_Type_ShowDreamcastScreen {
            get {
                return Get("MacroAction_Type_ShowDreamcastScreen");
            }
        }
        
        public string MacroAction_ShowDreamcastScreen_Tooltip {
            get {
                return Get("MacroAction_ShowDreamcastScreen_Tooltip");
            }
        }
        
        public string MacroAction_ShowDreamcastScreen_Format {
            get {
                return Get("MacroAction_ShowDreamcastScreen_Format");
            }
        }
        
        public string MacroAction_ShowDreamcastScreen_Hint {
            get {
                return Get("MacroAction_ShowDreamcastScreen_Hint");
            }
        }
        
        public string Macro_Dreamcast_Pictures {
            get {
                return Get("Macro_Dreamcast_Pictures");
            }
        }
        
        public string Macro_Dreamcast_AddPicture {
            get {
                return Get("Macro_Dreamcast_AddPicture");
            }
        }
        
        public string Macro_Dreamcast_RemoveTooltip {
            get {
                return Get("Macro_Dreamcast_RemoveTooltip");
            }
        }
        
        public string Macro_Dreamcast_FrameTime {
            get {
                return Get("Macro_Dreamcast_FrameTime");
            }
        }
        
        public string Macro_Dreamcast_Repeat {
            get {
                return Get("Macro_Dreamcast_Repeat");
            }
        }
        
        public string MacroAction_SetChromaColor_Format {
            get {
                return Get("MacroAction_SetChromaColor_Format");
            }
        }
        
        public string MacroAction_SwitchLayer_Format {
            get {
                return Get("MacroAction_SwitchLayer_Format");
            }
        }
        
        public string Macro_SwitchLayer_Hint {
            get {
                return Get("Macro_SwitchLayer_Hint");
            }
        }
        
        public string Pad_Lighting_GuideLed {
            get {
                return Get("Pad_Lighting_GuideLed");
            }
        }
        
        public string Pad_Lighting_GuideLed_Subtitle {
            get {
                return Get("Pad_Lighting_GuideLed_Subtitle");
            }
        }
        
        public string Pad_Lighting_GuideLed_Mode_Tooltip {
            get {
                return Get("Pad_Lighting_GuideLed_Mode_Tooltip");
            }
        }
        
        public string Pad_Lighting_GuideLed_DeviceDefault {
            get {
                return Get("Pad_Lighting_GuideLed_DeviceDefault");
            }
        }
        
        public string Pad_Lighting_GuideLed_Fixed {
            get {
                return Get("Pad_Lighting_GuideLed_Fixed");
            }
        }
        
        public string Pad_Lighting_GuideLed_Battery {
            get {
                return Get("Pad_Lighting_GuideLed_Battery");
            }
        }
        
        public string Pad_Lighting_GuideLed_Brightness {
            get {
                return Get("Pad_Lighting_GuideLed_Brightness");
            }
        }
        
        public string Pad_Lighting_GuideLed_Brightness_Tooltip {
            get {
                return Get("Pad_Lighting_GuideLed_Brightness_Tooltip");
            }
        }
        
        public string Pad_ResetGuideLed {
            get {
                return Get("Pad_ResetGuideLed");
            }
        }
        
        public string Pad_ResetGuideLedMode {
            get {
                return Get("Pad_ResetGuideLedMode");
            }
        }
        
        public string Pad_ResetGuideLedBrightness {
            get {
                return Get("Pad_ResetGuideLedBrightness");
            }
        }
        
        public string MacroAction_Type_GuideLedBrightness {
            get {
                return Get("MacroAction_Type_GuideLedBrightness");
            }
        }
        
        public string MacroAction_GuideLedBrightness_Format {
            get {
                return Get("MacroAction_GuideLedBrightness_Format");
            }
        }
        
        public string MacroAction_GuideLedBrightness_Tooltip {
            get {
                return Get("MacroAction_GuideLedBrightness_Tooltip");
            }
        }
        
        public string Macro_GuideLedBrightness_Hint {
            get {
                return Get("Macro_GuideLedBrightness_Hint");
            }
        }
        
        public string Pad_ResetPointerModeCard {
            get {
                return Get("Pad_ResetPointerModeCard");
            }
        }
        
        public string Pad_ResetPointerTuning {
            get {
                return Get("Pad_ResetPointerTuning");
            }
        }
        
        public string Pad_ResetSensorBarPos {
            get {
                return Get("Pad_ResetSensorBarPos");
            }
        }
        
        public string Pad_ResetSensorBarComp {
            get {
                return Get("Pad_ResetSensorBarComp");
            }
        }
        
        public string Pad_ResetIrSmoothing {
            get {
                return Get("Pad_ResetIrSmoothing");
            }
        }
        
        public string Pad_ResetAudioMirror {
            get {
                return Get("Pad_ResetAudioMirror");
            }
        }
        
        public string Pad_Audio_Header {
            get {
                return Get("Pad_Audio_Header");
            }
        }
        
        public string Pad_Audio_Subtitle {
            get {
                return Get("Pad_Audio_Subtitle");
            }
        }
        
        public string Pad_Audio_Output_Header {
            get {
                return Get("Pad_Audio_Output_Header");
            }
        }
        
        public string Pad_Audio_Output_Desc {
            get {
                return Get("Pad_Audio_Output_Desc");
            }
        }
        
        public string Pad_Audio_MirrorSource_Label {
            get {
                return Get("Pad_Audio_MirrorSource_Label");
            }
        }
        
        public string Pad_Audio_MirrorSource_Tooltip {
            get {
                return Get("Pad_Audio_MirrorSource_Tooltip");
            }
        }
        
        public string Pad_Audio_SystemDefault {
            get {
                return Get("Pad_Audio_SystemDefault");
            }
        }
        
        public string Pad_Audio_SourceUnavailable {
            get {
                return Get("Pad_Audio_SourceUnavailable");
            }
        }
        
        public string Pad_Audio_MasterVolume {
            get {
                return Get("Pad_Audio_MasterVolume");
            }
        }
        
        public string Pad_Audio_Reset_MasterVolume {
            get {
                return Get("Pad_Audio_Reset_MasterVolume");
            }
        }
        
        public string Pad_Audio_Test {
            get {
                return Get("Pad_Audio_Test");
            }
        }
        
        public string Pad_Audio_Packages_Header {
            get {
                return Get("Pad_Audio_Packages_Header");
            }
        }
        
        public string Pad_Audio_Packages_Desc {
            get {
                return Get("Pad_Audio_Packages_Desc");
            }
        }
        
        public string Pad_Audio_Packages_Add {
            get {
                return Get("Pad_Audio_Packages_Add");
            }
        }
        
        public string Pad_Audio_Packages_Add_Tooltip {
            get {
                return Get("Pad_Audio_Packages_Add_Tooltip");
            }
        }
        
        public string Pad_Audio_Packages_Create {
            get {
                return Get("Pad_Audio_Packages_Create");
            }
        }
        
        public string Pad_Audio_Packages_Create_Tooltip {
            get {
                return Get("Pad_Audio_Packages_Create_Tooltip");
            }
        }
        
        public string Pad_Audio_Packages_Remove_Tooltip {
            get {
                return Get("Pad_Audio_Packages_Remove_Tooltip");
            }
        }
        
        public string Pad_Audio_Packages_Empty {
            get {
                return Get("Pad_Audio_Packages_Empty");
            }
        }
        
        public string Pad_Audio_Packages_PickSounds {
            get {
                return Get("Pad_Audio_Packages_PickSounds");
            }
        }
        
        public string Menu_Binding_Macro {
            get {
                return Get("Menu_Binding_Macro");
            }
        }
        
        public string Menu_MacroPicker_Tip {
            get {
                return Get("Menu_MacroPicker_Tip");
            }
        }
        
        public string Menu_ChooseIcon_Tip {
            get {
                return Get("Menu_ChooseIcon_Tip");
            }
        }
        
        public string Menu_Icon_None {
            get {
                return Get("Menu_Icon_None");
            }
        }
    }
}
