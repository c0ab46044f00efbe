namespace PadForge.Resources.Strings {
    using System.ComponentModel;

    public partial class Strings : INotifyPropertyChanged {
        public string Pad_Mapping_Modifier_IconTooltip {
            get { return Get(nameof(Pad_Mapping_Modifier_IconTooltip)); }
        }

        public string Pad_Mapping_Modifier_PickerTooltip {
            get { return Get(nameof(Pad_Mapping_Modifier_PickerTooltip)); }
        }

        public string Pad_Mapping_AddSource {
            get { return Get(nameof(Pad_Mapping_AddSource)); }
        }

        public string Pad_Mapping_AddSource_Tooltip {
            get { return Get(nameof(Pad_Mapping_AddSource_Tooltip)); }
        }

        public string Pad_Mapping_RemoveSource_Tooltip {
            get { return Get(nameof(Pad_Mapping_RemoveSource_Tooltip)); }
        }

        public string Pad_Mapping_ExtraSourcePickerTooltip {
            get { return Get(nameof(Pad_Mapping_ExtraSourcePickerTooltip)); }
        }

        public string Pad_Mapping_AddOppositeDir {
            get { return Get(nameof(Pad_Mapping_AddOppositeDir)); }
        }

        public string Pad_Mapping_AddOppositeDir_Tooltip {
            get { return Get(nameof(Pad_Mapping_AddOppositeDir_Tooltip)); }
        }

        public string Pad_Combine_Label {
            get { return Get(nameof(Pad_Combine_Label)); }
        }

        public string Pad_Combine_Tooltip {
            get { return Get(nameof(Pad_Combine_Tooltip)); }
        }

        public string Pad_Combine_MaxAbs_Name {
            get { return Get(nameof(Pad_Combine_MaxAbs_Name)); }
        }

        public string Pad_Combine_MaxAbs_Description {
            get { return Get(nameof(Pad_Combine_MaxAbs_Description)); }
        }

        public string Pad_Combine_Sum_Name {
            get { return Get(nameof(Pad_Combine_Sum_Name)); }
        }

        public string Pad_Combine_Sum_Description {
            get { return Get(nameof(Pad_Combine_Sum_Description)); }
        }

        public string Pad_Combine_Average_Name {
            get { return Get(nameof(Pad_Combine_Average_Name)); }
        }

        public string Pad_Combine_Average_Description {
            get { return Get(nameof(Pad_Combine_Average_Description)); }
        }

        public string Pad_Combine_OR_Name {
            get { return Get(nameof(Pad_Combine_OR_Name)); }
        }

        public string Pad_Combine_OR_Description {
            get { return Get(nameof(Pad_Combine_OR_Description)); }
        }

        public string Pad_Combine_AND_Name {
            get { return Get(nameof(Pad_Combine_AND_Name)); }
        }

        public string Pad_Combine_AND_Description {
            get { return Get(nameof(Pad_Combine_AND_Description)); }
        }

        public string Pad_Combine_XOR_Name {
            get { return Get(nameof(Pad_Combine_XOR_Name)); }
        }

        public string Pad_Combine_XOR_Description {
            get { return Get(nameof(Pad_Combine_XOR_Description)); }
        }

        public string Pad_Combine_Custom_Name {
            get { return Get(nameof(Pad_Combine_Custom_Name)); }
        }

        public string Pad_Combine_Custom_Description {
            get { return Get(nameof(Pad_Combine_Custom_Description)); }
        }

        public string Pad_Combine_StickTrim_Name {
            get { return Get(nameof(Pad_Combine_StickTrim_Name)); }
        }

        public string Pad_Combine_StickTrim_Description {
            get { return Get(nameof(Pad_Combine_StickTrim_Description)); }
        }

        public string Pad_Mapping_TrimDeadzone {
            get { return Get(nameof(Pad_Mapping_TrimDeadzone)); }
        }

        public string Pad_Mapping_TrimDeadzone_Tooltip {
            get { return Get(nameof(Pad_Mapping_TrimDeadzone_Tooltip)); }
        }

        public string Pad_Mapping_TrimRate {
            get { return Get(nameof(Pad_Mapping_TrimRate)); }
        }

        public string Pad_Mapping_TrimRate_Tooltip {
            get { return Get(nameof(Pad_Mapping_TrimRate_Tooltip)); }
        }

        public string Pad_Mapping_MotionMode {
            get { return Get(nameof(Pad_Mapping_MotionMode)); }
        }

        public string Pad_Mapping_MotionMode_Tooltip {
            get { return Get(nameof(Pad_Mapping_MotionMode_Tooltip)); }
        }

        public string Pad_Mapping_MotionSpeed_Name {
            get { return Get(nameof(Pad_Mapping_MotionSpeed_Name)); }
        }

        public string Pad_Mapping_MotionSpeed_Description {
            get { return Get(nameof(Pad_Mapping_MotionSpeed_Description)); }
        }

        public string Pad_Mapping_MotionAngle_Name {
            get { return Get(nameof(Pad_Mapping_MotionAngle_Name)); }
        }

        public string Pad_Mapping_MotionAngle_Description {
            get { return Get(nameof(Pad_Mapping_MotionAngle_Description)); }
        }

        public string Pad_Mapping_MotionTopSpeed {
            get { return Get(nameof(Pad_Mapping_MotionTopSpeed)); }
        }

        public string Pad_Mapping_MotionTopSpeed_Tooltip {
            get { return Get(nameof(Pad_Mapping_MotionTopSpeed_Tooltip)); }
        }

        public string Pad_Mapping_MotionStartSpeed {
            get { return Get(nameof(Pad_Mapping_MotionStartSpeed)); }
        }

        public string Pad_Mapping_MotionStartSpeed_Tooltip {
            get { return Get(nameof(Pad_Mapping_MotionStartSpeed_Tooltip)); }
        }

        public string Pad_Mapping_MotionLeanAngle {
            get { return Get(nameof(Pad_Mapping_MotionLeanAngle)); }
        }

        public string Pad_Mapping_MotionLeanAngle_Tooltip {
            get { return Get(nameof(Pad_Mapping_MotionLeanAngle_Tooltip)); }
        }

        public string Pad_Mapping_MotionDeadzone {
            get { return Get(nameof(Pad_Mapping_MotionDeadzone)); }
        }

        public string Pad_Mapping_MotionDeadzone_Tooltip {
            get { return Get(nameof(Pad_Mapping_MotionDeadzone_Tooltip)); }
        }

        public string Pad_Mapping_MotionRowUnreadNote {
            get { return Get(nameof(Pad_Mapping_MotionRowUnreadNote)); }
        }

        public string Pad_Mapping_MotionSourceElsewhereNote {
            get { return Get(nameof(Pad_Mapping_MotionSourceElsewhereNote)); }
        }

        public string Pad_Mapping_MotionPresetNote {
            get { return Get(nameof(Pad_Mapping_MotionPresetNote)); }
        }

        public string Pad_Mapping_MotionPitchRollRateNote {
            get { return Get(nameof(Pad_Mapping_MotionPitchRollRateNote)); }
        }

        public string Pad_Mapping_TrimReset {
            get { return Get(nameof(Pad_Mapping_TrimReset)); }
        }

        public string Pad_Mapping_TrimReset_Tooltip {
            get { return Get(nameof(Pad_Mapping_TrimReset_Tooltip)); }
        }

        public string Pad_Formula_TextBox_Tooltip {
            get { return Get(nameof(Pad_Formula_TextBox_Tooltip)); }
        }

        public string Pad_Formula_Insert {
            get { return Get(nameof(Pad_Formula_Insert)); }
        }

        public string Pad_Formula_StarterRecipes {
            get { return Get(nameof(Pad_Formula_StarterRecipes)); }
        }

        public string Pad_Formula_Status_Empty {
            get { return Get(nameof(Pad_Formula_Status_Empty)); }
        }

        public string Pad_Formula_Status_ParseError {
            get { return Get(nameof(Pad_Formula_Status_ParseError)); }
        }

        public string Pad_Formula_Status_Valid {
            get { return Get(nameof(Pad_Formula_Status_Valid)); }
        }

        public string Pad_Formula_Status_RefsLabel {
            get { return Get(nameof(Pad_Formula_Status_RefsLabel)); }
        }

        public string Pad_Formula_Status_NoSourceSingular {
            get { return Get(nameof(Pad_Formula_Status_NoSourceSingular)); }
        }

        public string Pad_Formula_Status_NoSourcePlural {
            get { return Get(nameof(Pad_Formula_Status_NoSourcePlural)); }
        }

        public string Pad_Formula_Status_TreatedAsZero {
            get { return Get(nameof(Pad_Formula_Status_TreatedAsZero)); }
        }

        public string Pad_Formula_Status_And {
            get { return Get(nameof(Pad_Formula_Status_And)); }
        }

        public string Pad_Formula_Chip_TouchpadFlag_A {
            get { return Get(nameof(Pad_Formula_Chip_TouchpadFlag_A)); }
        }

        public string Pad_Formula_Chip_TouchpadFlag_B {
            get { return Get(nameof(Pad_Formula_Chip_TouchpadFlag_B)); }
        }

        public string Pad_Formula_Chip_TouchpadFlag_C {
            get { return Get(nameof(Pad_Formula_Chip_TouchpadFlag_C)); }
        }

        public string Pad_Formula_Chip_TouchpadFlag_D {
            get { return Get(nameof(Pad_Formula_Chip_TouchpadFlag_D)); }
        }

        public string Pad_Formula_Chip_Add {
            get { return Get(nameof(Pad_Formula_Chip_Add)); }
        }

        public string Pad_Formula_Chip_Subtract {
            get { return Get(nameof(Pad_Formula_Chip_Subtract)); }
        }

        public string Pad_Formula_Chip_Multiply {
            get { return Get(nameof(Pad_Formula_Chip_Multiply)); }
        }

        public string Pad_Formula_Chip_Divide {
            get { return Get(nameof(Pad_Formula_Chip_Divide)); }
        }

        public string Pad_Formula_Chip_NegateA {
            get { return Get(nameof(Pad_Formula_Chip_NegateA)); }
        }

        public string Pad_Formula_Chip_OpenGroup {
            get { return Get(nameof(Pad_Formula_Chip_OpenGroup)); }
        }

        public string Pad_Formula_Chip_CloseGroup {
            get { return Get(nameof(Pad_Formula_Chip_CloseGroup)); }
        }

        public string Pad_Formula_Chip_Half {
            get { return Get(nameof(Pad_Formula_Chip_Half)); }
        }

        public string Pad_Formula_Chip_LessThan {
            get { return Get(nameof(Pad_Formula_Chip_LessThan)); }
        }

        public string Pad_Formula_Chip_GreaterThan {
            get { return Get(nameof(Pad_Formula_Chip_GreaterThan)); }
        }

        public string Pad_Formula_Chip_LessOrEqual {
            get { return Get(nameof(Pad_Formula_Chip_LessOrEqual)); }
        }

        public string Pad_Formula_Chip_GreaterOrEqual {
            get { return Get(nameof(Pad_Formula_Chip_GreaterOrEqual)); }
        }

        public string Pad_Formula_Chip_Equal {
            get { return Get(nameof(Pad_Formula_Chip_Equal)); }
        }

        public string Pad_Formula_Chip_NotEqual {
            get { return Get(nameof(Pad_Formula_Chip_NotEqual)); }
        }

        public string Pad_Formula_Chip_BothConditions {
            get { return Get(nameof(Pad_Formula_Chip_BothConditions)); }
        }

        public string Pad_Formula_Chip_EitherCondition {
            get { return Get(nameof(Pad_Formula_Chip_EitherCondition)); }
        }

        public string Pad_Formula_Chip_FlipBool {
            get { return Get(nameof(Pad_Formula_Chip_FlipBool)); }
        }

        public string Pad_Formula_Chip_If {
            get { return Get(nameof(Pad_Formula_Chip_If)); }
        }

        public string Pad_Formula_Chip_Else {
            get { return Get(nameof(Pad_Formula_Chip_Else)); }
        }

        public string Pad_Formula_Chip_Abs {
            get { return Get(nameof(Pad_Formula_Chip_Abs)); }
        }

        public string Pad_Formula_Chip_Min {
            get { return Get(nameof(Pad_Formula_Chip_Min)); }
        }

        public string Pad_Formula_Chip_Max {
            get { return Get(nameof(Pad_Formula_Chip_Max)); }
        }

        public string Pad_Formula_Chip_Clamp {
            get { return Get(nameof(Pad_Formula_Chip_Clamp)); }
        }

        public string Pad_Formula_Chip_Sign {
            get { return Get(nameof(Pad_Formula_Chip_Sign)); }
        }

        public string Pad_Formula_Chip_Lerp {
            get { return Get(nameof(Pad_Formula_Chip_Lerp)); }
        }

        public string Pad_Formula_Chip_Round {
            get { return Get(nameof(Pad_Formula_Chip_Round)); }
        }

        public string Pad_Formula_Chip_Sqrt {
            get { return Get(nameof(Pad_Formula_Chip_Sqrt)); }
        }

        public string Pad_Formula_Chip_Pow {
            get { return Get(nameof(Pad_Formula_Chip_Pow)); }
        }

        public string Pad_Formula_Chip_Hypot {
            get { return Get(nameof(Pad_Formula_Chip_Hypot)); }
        }

        public string Pad_Formula_Chip_Deadzone {
            get { return Get(nameof(Pad_Formula_Chip_Deadzone)); }
        }

        public string Pad_Formula_Chip_Floor {
            get { return Get(nameof(Pad_Formula_Chip_Floor)); }
        }

        public string Pad_Formula_Chip_Ceil {
            get { return Get(nameof(Pad_Formula_Chip_Ceil)); }
        }

        public string Pad_Formula_Chip_Sin {
            get { return Get(nameof(Pad_Formula_Chip_Sin)); }
        }

        public string Pad_Formula_Chip_Cos {
            get { return Get(nameof(Pad_Formula_Chip_Cos)); }
        }

        public string Pad_Formula_Chip_Tan {
            get { return Get(nameof(Pad_Formula_Chip_Tan)); }
        }

        public string Pad_Formula_Chip_Atan2 {
            get { return Get(nameof(Pad_Formula_Chip_Atan2)); }
        }

        public string Pad_Formula_Preset_HalfScale_Name {
            get { return Get(nameof(Pad_Formula_Preset_HalfScale_Name)); }
        }

        public string Pad_Formula_Preset_HalfScale_Tooltip {
            get { return Get(nameof(Pad_Formula_Preset_HalfScale_Tooltip)); }
        }

        public string Pad_Formula_Preset_QuarterScale_Name {
            get { return Get(nameof(Pad_Formula_Preset_QuarterScale_Name)); }
        }

        public string Pad_Formula_Preset_QuarterScale_Tooltip {
            get { return Get(nameof(Pad_Formula_Preset_QuarterScale_Tooltip)); }
        }

        public string Pad_Formula_Preset_ReverseA_Name {
            get { return Get(nameof(Pad_Formula_Preset_ReverseA_Name)); }
        }

        public string Pad_Formula_Preset_ReverseA_Tooltip {
            get { return Get(nameof(Pad_Formula_Preset_ReverseA_Tooltip)); }
        }

        public string Pad_Formula_Preset_CapTo1_Name {
            get { return Get(nameof(Pad_Formula_Preset_CapTo1_Name)); }
        }

        public string Pad_Formula_Preset_CapTo1_Tooltip {
            get { return Get(nameof(Pad_Formula_Preset_CapTo1_Tooltip)); }
        }

        public string Pad_Formula_Preset_WeightedBlend_Name {
            get { return Get(nameof(Pad_Formula_Preset_WeightedBlend_Name)); }
        }

        public string Pad_Formula_Preset_WeightedBlend_Tooltip {
            get { return Get(nameof(Pad_Formula_Preset_WeightedBlend_Tooltip)); }
        }

        public string Pad_Formula_Preset_Difference_Name {
            get { return Get(nameof(Pad_Formula_Preset_Difference_Name)); }
        }

        public string Pad_Formula_Preset_Difference_Tooltip {
            get { return Get(nameof(Pad_Formula_Preset_Difference_Tooltip)); }
        }

        public string Pad_Formula_Preset_AUnlessIdle_Name {
            get { return Get(nameof(Pad_Formula_Preset_AUnlessIdle_Name)); }
        }

        public string Pad_Formula_Preset_AUnlessIdle_Tooltip {
            get { return Get(nameof(Pad_Formula_Preset_AUnlessIdle_Tooltip)); }
        }

        public string Pad_Formula_Preset_ThresholdGate_Name {
            get { return Get(nameof(Pad_Formula_Preset_ThresholdGate_Name)); }
        }

        public string Pad_Formula_Preset_ThresholdGate_Tooltip {
            get { return Get(nameof(Pad_Formula_Preset_ThresholdGate_Tooltip)); }
        }

        public string Pad_Formula_Preset_BothPressed_Name {
            get { return Get(nameof(Pad_Formula_Preset_BothPressed_Name)); }
        }

        public string Pad_Formula_Preset_BothPressed_Tooltip {
            get { return Get(nameof(Pad_Formula_Preset_BothPressed_Tooltip)); }
        }

        public string Pad_Formula_Preset_StrongerWins_Name {
            get { return Get(nameof(Pad_Formula_Preset_StrongerWins_Name)); }
        }

        public string Pad_Formula_Preset_StrongerWins_Tooltip {
            get { return Get(nameof(Pad_Formula_Preset_StrongerWins_Tooltip)); }
        }

        public string Pad_Formula_Var_PositionA {
            get { return Get(nameof(Pad_Formula_Var_PositionA)); }
        }

        public string Pad_Formula_Var_PositionB {
            get { return Get(nameof(Pad_Formula_Var_PositionB)); }
        }

        public string Pad_Formula_Var_PositionC {
            get { return Get(nameof(Pad_Formula_Var_PositionC)); }
        }

        public string Pad_Formula_Var_PositionD {
            get { return Get(nameof(Pad_Formula_Var_PositionD)); }
        }

        public string Pad_Formula_Var_NotYetMapped {
            get { return Get(nameof(Pad_Formula_Var_NotYetMapped)); }
        }

        public string Pad_Formula_Error_UnexpectedTokenAtEnd {
            get { return Get(nameof(Pad_Formula_Error_UnexpectedTokenAtEnd)); }
        }

        public string Pad_Formula_Error_InvalidNumber {
            get { return Get(nameof(Pad_Formula_Error_InvalidNumber)); }
        }

        public string Pad_Formula_Error_SingleEqualsNotSupported {
            get { return Get(nameof(Pad_Formula_Error_SingleEqualsNotSupported)); }
        }

        public string Pad_Formula_Error_UnexpectedCharacter {
            get { return Get(nameof(Pad_Formula_Error_UnexpectedCharacter)); }
        }

        public string Pad_Formula_Error_ExpectedColonInTernary {
            get { return Get(nameof(Pad_Formula_Error_ExpectedColonInTernary)); }
        }

        public string Pad_Formula_Error_ExpectedRParen {
            get { return Get(nameof(Pad_Formula_Error_ExpectedRParen)); }
        }

        public string Pad_Formula_Error_ExpectedRParenAfterArgs {
            get { return Get(nameof(Pad_Formula_Error_ExpectedRParenAfterArgs)); }
        }

        public string Pad_Formula_Error_ExpectedRBracketAfterIndex {
            get { return Get(nameof(Pad_Formula_Error_ExpectedRBracketAfterIndex)); }
        }

        public string Pad_Formula_Error_ExpectedTokenSuffix {
            get { return Get(nameof(Pad_Formula_Error_ExpectedTokenSuffix)); }
        }

        public string Pad_Formula_Error_UnknownIdentifier {
            get { return Get(nameof(Pad_Formula_Error_UnknownIdentifier)); }
        }

        public string Pad_Formula_Error_UnexpectedToken {
            get { return Get(nameof(Pad_Formula_Error_UnexpectedToken)); }
        }

        public string Pad_Formula_Error_UnexpectedParseError {
            get { return Get(nameof(Pad_Formula_Error_UnexpectedParseError)); }
        }

        public string Curve_Linear {
            get { return Get(nameof(Curve_Linear)); }
        }

        public string Curve_Smooth {
            get { return Get(nameof(Curve_Smooth)); }
        }

        public string Curve_Aggressive {
            get { return Get(nameof(Curve_Aggressive)); }
        }

        public string Curve_Instant {
            get { return Get(nameof(Curve_Instant)); }
        }

        public string Curve_SCurve {
            get { return Get(nameof(Curve_SCurve)); }
        }

        public string Curve_Delay {
            get { return Get(nameof(Curve_Delay)); }
        }

        public string Curve_Custom {
            get { return Get(nameof(Curve_Custom)); }
        }

        public string CurveEditor_PointFormat {
            get { return Get(nameof(CurveEditor_PointFormat)); }
        }

        public string Pad_CalibrateCenter {
            get { return Get(nameof(Pad_CalibrateCenter)); }
        }

        public string Pad_Sampling {
            get { return Get(nameof(Pad_Sampling)); }
        }

        public string Pad_CenterOffsetX {
            get { return Get(nameof(Pad_CenterOffsetX)); }
        }

        public string Pad_CenterOffsetY {
            get { return Get(nameof(Pad_CenterOffsetY)); }
        }

        public string Pad_DeadZoneShape {
            get { return Get(nameof(Pad_DeadZoneShape)); }
        }

        public string Pad_DZScaledRadial {
            get { return Get(nameof(Pad_DZScaledRadial)); }
        }

        public string Pad_DZRadial {
            get { return Get(nameof(Pad_DZRadial)); }
        }

        public string Pad_DZAxial {
            get { return Get(nameof(Pad_DZAxial)); }
        }

        public string Pad_DZHybrid {
            get { return Get(nameof(Pad_DZHybrid)); }
        }

        public string Pad_DZSlopedScaledAxial {
            get { return Get(nameof(Pad_DZSlopedScaledAxial)); }
        }

        public string Pad_DZSlopedAxial {
            get { return Get(nameof(Pad_DZSlopedAxial)); }
        }

        public string Pad_MouseMovement {
            get { return Get(nameof(Pad_MouseMovement)); }
        }

        public string Pad_ScrollUp {
            get { return Get(nameof(Pad_ScrollUp)); }
        }

        public string Pad_ScrollDown {
            get { return Get(nameof(Pad_ScrollDown)); }
        }

        public string Pad_ScrollLeft {
            get { return Get(nameof(Pad_ScrollLeft)); }
        }

        public string Pad_ScrollRight {
            get { return Get(nameof(Pad_ScrollRight)); }
        }

        public string Pad_DeadZoneX {
            get { return Get(nameof(Pad_DeadZoneX)); }
        }

        public string Pad_DeadZoneY {
            get { return Get(nameof(Pad_DeadZoneY)); }
        }

        public string Pad_AntiDeadZoneX {
            get { return Get(nameof(Pad_AntiDeadZoneX)); }
        }

        public string Pad_AntiDeadZoneY {
            get { return Get(nameof(Pad_AntiDeadZoneY)); }
        }

        public string Pad_Linear {
            get { return Get(nameof(Pad_Linear)); }
        }

        public string Pad_SensitivityCurves {
            get { return Get(nameof(Pad_SensitivityCurves)); }
        }

        public string Pad_SensitivityCurveHint {
            get { return Get(nameof(Pad_SensitivityCurveHint)); }
        }

        public string Pad_SensitivityX {
            get { return Get(nameof(Pad_SensitivityX)); }
        }

        public string Pad_SensitivityY {
            get { return Get(nameof(Pad_SensitivityY)); }
        }

        public string Pad_MinRangeXLeft {
            get { return Get(nameof(Pad_MinRangeXLeft)); }
        }

        public string Pad_MaxRangeXRight {
            get { return Get(nameof(Pad_MaxRangeXRight)); }
        }

        public string Pad_MinRangeYDown {
            get { return Get(nameof(Pad_MinRangeYDown)); }
        }

        public string Pad_MaxRangeYUp {
            get { return Get(nameof(Pad_MaxRangeYUp)); }
        }

        public string Pad_XAxis {
            get { return Get(nameof(Pad_XAxis)); }
        }

        public string Pad_YAxis {
            get { return Get(nameof(Pad_YAxis)); }
        }

        public string Pad_Range {
            get { return Get(nameof(Pad_Range)); }
        }

        public string Pad_AntiDeadZone {
            get { return Get(nameof(Pad_AntiDeadZone)); }
        }

        public string Pad_SensitivityCurve {
            get { return Get(nameof(Pad_SensitivityCurve)); }
        }

        public string Pad_SensitivityCurveHintShort {
            get { return Get(nameof(Pad_SensitivityCurveHintShort)); }
        }

        public string Pad_Preset_Label {
            get { return Get(nameof(Pad_Preset_Label)); }
        }

        public string Pad_TriggerAxis {
            get { return Get(nameof(Pad_TriggerAxis)); }
        }

        public string Pad_ForceFeedbackRumble {
            get { return Get(nameof(Pad_ForceFeedbackRumble)); }
        }

        public string Pad_OverallGain {
            get { return Get(nameof(Pad_OverallGain)); }
        }

        public string Pad_LeftMotorLabel {
            get { return Get(nameof(Pad_LeftMotorLabel)); }
        }

        public string Pad_RightMotorLabel {
            get { return Get(nameof(Pad_RightMotorLabel)); }
        }

        public string Pad_SwapMotors {
            get { return Get(nameof(Pad_SwapMotors)); }
        }

        public string Pad_TriggerRumbleFold {
            get { return Get(nameof(Pad_TriggerRumbleFold)); }
        }

        public string Pad_TriggerRumbleFold_Tooltip {
            get { return Get(nameof(Pad_TriggerRumbleFold_Tooltip)); }
        }

        public string Pad_TestRumble {
            get { return Get(nameof(Pad_TestRumble)); }
        }

        public string Pad_MotorActivity {
            get { return Get(nameof(Pad_MotorActivity)); }
        }

        public string Pad_ConstantForce_Header {
            get { return Get(nameof(Pad_ConstantForce_Header)); }
        }

        public string Pad_ConstantForce_Description {
            get { return Get(nameof(Pad_ConstantForce_Description)); }
        }

        public string Pad_ConstantForce_Toggle {
            get { return Get(nameof(Pad_ConstantForce_Toggle)); }
        }

        public string Pad_ConstantForce_Position {
            get { return Get(nameof(Pad_ConstantForce_Position)); }
        }

        public string Pad_ConstantForce_X {
            get { return Get(nameof(Pad_ConstantForce_X)); }
        }

        public string Pad_ConstantForce_Y {
            get { return Get(nameof(Pad_ConstantForce_Y)); }
        }

        public string Pad_ResetConstantForce {
            get { return Get(nameof(Pad_ResetConstantForce)); }
        }

        public string Pad_ResetConstantForceX {
            get { return Get(nameof(Pad_ResetConstantForceX)); }
        }

        public string Pad_ResetConstantForceY {
            get { return Get(nameof(Pad_ResetConstantForceY)); }
        }

        public string Pad_ResetCenterOffsetX {
            get { return Get(nameof(Pad_ResetCenterOffsetX)); }
        }

        public string Pad_ResetCenterOffsetY {
            get { return Get(nameof(Pad_ResetCenterOffsetY)); }
        }

        public string Pad_Sticks_Boundary_Calibrate {
            get { return Get(nameof(Pad_Sticks_Boundary_Calibrate)); }
        }

        public string Pad_Sticks_Boundary_Recalibrate {
            get { return Get(nameof(Pad_Sticks_Boundary_Recalibrate)); }
        }

        public string Pad_Sticks_Boundary_Sweeping {
            get { return Get(nameof(Pad_Sticks_Boundary_Sweeping)); }
        }

        public string Pad_Sticks_Boundary_Circularity {
            get { return Get(nameof(Pad_Sticks_Boundary_Circularity)); }
        }

        public string Pad_Sticks_Boundary_Tooltip {
            get { return Get(nameof(Pad_Sticks_Boundary_Tooltip)); }
        }

        public string Pad_ResetStickBoundary {
            get { return Get(nameof(Pad_ResetStickBoundary)); }
        }

        public string Pad_Sticks_Section_CenterPoint {
            get { return Get(nameof(Pad_Sticks_Section_CenterPoint)); }
        }

        public string Pad_Sticks_Section_DeadZone {
            get { return Get(nameof(Pad_Sticks_Section_DeadZone)); }
        }

        public string Pad_Sticks_Section_Range {
            get { return Get(nameof(Pad_Sticks_Section_Range)); }
        }

        public string Pad_Sticks_Section_Range_Hint {
            get { return Get(nameof(Pad_Sticks_Section_Range_Hint)); }
        }

        public string Pad_Sticks_Boundary_SecondLap {
            get { return Get(nameof(Pad_Sticks_Boundary_SecondLap)); }
        }

        public string Pad_ResetDeadZoneShape {
            get { return Get(nameof(Pad_ResetDeadZoneShape)); }
        }

        public string Pad_ResetDeadZoneX {
            get { return Get(nameof(Pad_ResetDeadZoneX)); }
        }

        public string Pad_ResetDeadZoneY {
            get { return Get(nameof(Pad_ResetDeadZoneY)); }
        }

        public string Pad_ResetAntiDeadZoneX {
            get { return Get(nameof(Pad_ResetAntiDeadZoneX)); }
        }

        public string Pad_ResetAntiDeadZoneY {
            get { return Get(nameof(Pad_ResetAntiDeadZoneY)); }
        }

        public string Pad_ResetLinear {
            get { return Get(nameof(Pad_ResetLinear)); }
        }

        public string Pad_ResetSensitivityX {
            get { return Get(nameof(Pad_ResetSensitivityX)); }
        }

        public string Pad_ResetSensitivityY {
            get { return Get(nameof(Pad_ResetSensitivityY)); }
        }

        public string Pad_ResetMinRangeX {
            get { return Get(nameof(Pad_ResetMinRangeX)); }
        }

        public string Pad_ResetMaxRangeX {
            get { return Get(nameof(Pad_ResetMaxRangeX)); }
        }

        public string Pad_ResetMinRangeY {
            get { return Get(nameof(Pad_ResetMinRangeY)); }
        }

        public string Pad_ResetMaxRangeY {
            get { return Get(nameof(Pad_ResetMaxRangeY)); }
        }

        public string Pad_ResetRange {
            get { return Get(nameof(Pad_ResetRange)); }
        }

        public string Pad_ResetAntiDeadZone {
            get { return Get(nameof(Pad_ResetAntiDeadZone)); }
        }

        public string Pad_ResetSensitivity {
            get { return Get(nameof(Pad_ResetSensitivity)); }
        }

        public string Pad_ResetOverallGain {
            get { return Get(nameof(Pad_ResetOverallGain)); }
        }

        public string Pad_ResetLeftMotor {
            get { return Get(nameof(Pad_ResetLeftMotor)); }
        }

        public string Pad_ResetRightMotor {
            get { return Get(nameof(Pad_ResetRightMotor)); }
        }

        public string Macro_RecordHint {
            get { return Get(nameof(Macro_RecordHint)); }
        }

        public string Macro_AddTriggerFromList {
            get { return Get(nameof(Macro_AddTriggerFromList)); }
        }

        public string Macro_AddTriggerFromList_Tooltip {
            get { return Get(nameof(Macro_AddTriggerFromList_Tooltip)); }
        }

        public string Macro_RemoveTriggerInput {
            get { return Get(nameof(Macro_RemoveTriggerInput)); }
        }

        public string Macro_LiveRecord_Placeholder {
            get { return Get(nameof(Macro_LiveRecord_Placeholder)); }
        }

        public string Macro_Axis_Inverted {
            get { return Get(nameof(Macro_Axis_Inverted)); }
        }

        public string Macro_Axis_Half {
            get { return Get(nameof(Macro_Axis_Half)); }
        }

        public string Pad_Either {
            get { return Get(nameof(Pad_Either)); }
        }

        public string Pad_InvertOutput {
            get { return Get(nameof(Pad_InvertOutput)); }
        }

        public string Pad_Mapping_Accel {
            get { return Get(nameof(Pad_Mapping_Accel)); }
        }

        public string Pad_Mapping_Accel_Tooltip {
            get { return Get(nameof(Pad_Mapping_Accel_Tooltip)); }
        }

        public string Pad_InvertOutput_Tooltip {
            get { return Get(nameof(Pad_InvertOutput_Tooltip)); }
        }

        public string Pad_Either_Tooltip {
            get { return Get(nameof(Pad_Either_Tooltip)); }
        }

        public string Macro_SysVolumeHint {
            get { return Get(nameof(Macro_SysVolumeHint)); }
        }

        public string Macro_AppVolumeHint {
            get { return Get(nameof(Macro_AppVolumeHint)); }
        }

        public string Macro_MouseMoveHint {
            get { return Get(nameof(Macro_MouseMoveHint)); }
        }

        public string Pad_Colorway {
            get { return Get(nameof(Pad_Colorway)); }
        }
    }
}
