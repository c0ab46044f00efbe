/*
 * Exposes a long run of read-only string properties on the partial Strings class, each of which
 * passes one fixed key to Get and returns whatever Get gives back. No property has a backing field
 * or caches its result, so every read calls Get again. The value a caller sees is whatever Get
 * returns at that moment. Each key is a string literal written to match the property's own name,
 * so the property and its key are kept in step by hand. The using directive is what lets the class
 * header name INotifyPropertyChanged without spelling out its namespace.
 */
using System.ComponentModel;

namespace PadForge.Resources.Strings
{
    public partial class Strings : INotifyPropertyChanged
    {
        /// <summary>
        /// The key is a literal string, not nameof, so renaming the property leaves the key as it
        /// was. Editing the literal alone makes this getter ask Get for a different entry. When
        /// changing either one, keep both spelled the same letter for letter.
        /// </summary>
        public string TwitchChat_ClearLine { get { return Get("TwitchChat_ClearLine"); } }
        /// <summary>
        /// A _Tooltip property is a separate getter with its own key, the base key plus that
        /// suffix. Adding, removing or renaming one of the pair does nothing to the other.
        /// </summary>
        public string TwitchChat_ClearLine_Tooltip { get { return Get("TwitchChat_ClearLine_Tooltip"); } }
        public string TwitchChat_EndClaim { get { return Get("TwitchChat_EndClaim"); } }
        public string TwitchChat_EndClaim_Tooltip { get { return Get("TwitchChat_EndClaim_Tooltip"); } }
        public string TwitchChat_Status_NoChannel { get { return Get("TwitchChat_Status_NoChannel"); } }
        /// <summary>
        /// Keys ending in _Format go through Get exactly like the plain ones. Nothing in these
        /// getters fills in placeholders, so any formatting has to happen wherever the returned
        /// text is used.
        /// </summary>
        public string TwitchChat_Status_Connecting_Format { get { return Get("TwitchChat_Status_Connecting_Format"); } }
        public string TwitchChat_Status_Reading_Format { get { return Get("TwitchChat_Status_Reading_Format"); } }
        public string TwitchChat_Status_Retrying_Format { get { return Get("TwitchChat_Status_Retrying_Format"); } }
        public string TwitchChat_Status_NoChat_Format { get { return Get("TwitchChat_Status_NoChat_Format"); } }
        public string TwitchChat_Status_Paused { get { return Get("TwitchChat_Status_Paused"); } }
        public string Dashboard_TwitchChatDisplay { get { return Get("Dashboard_TwitchChatDisplay"); } }
        public string Dashboard_TwitchChatDisplayOff { get { return Get("Dashboard_TwitchChatDisplayOff"); } }
        public string Dashboard_TwitchChatFooter { get { return Get("Dashboard_TwitchChatFooter"); } }
        public string TwitchChat_ManageButton { get { return Get("TwitchChat_ManageButton"); } }
        public string TwitchChat_DialogTitle { get { return Get("TwitchChat_DialogTitle"); } }
        public string TwitchChat_DialogHint { get { return Get("TwitchChat_DialogHint"); } }
        public string TwitchChat_WordLabel { get { return Get("TwitchChat_WordLabel"); } }
        public string TwitchChat_AddButton { get { return Get("TwitchChat_AddButton"); } }
        public string TwitchChat_ListHeader { get { return Get("TwitchChat_ListHeader"); } }
        public string TwitchChat_RestoreButton { get { return Get("TwitchChat_RestoreButton"); } }
        public string TwitchChat_RestoreButton_Tooltip { get { return Get("TwitchChat_RestoreButton_Tooltip"); } }
        public string TwitchChat_Problem_TooLong_Format { get { return Get("TwitchChat_Problem_TooLong_Format"); } }
        public string TwitchChat_Problem_Characters { get { return Get("TwitchChat_Problem_Characters"); } }
        public string TwitchChat_Problem_EndsInTime { get { return Get("TwitchChat_Problem_EndsInTime"); } }
        public string TwitchChat_Problem_Reserved { get { return Get("TwitchChat_Problem_Reserved"); } }
        public string TwitchChat_Problem_Full_Format { get { return Get("TwitchChat_Problem_Full_Format"); } }
        public string TwitchChat_Added_Format { get { return Get("TwitchChat_Added_Format"); } }
        public string TwitchChat_Exists_Format { get { return Get("TwitchChat_Exists_Format"); } }
        /// <summary>
        /// Get runs on each read, so two reads in a row return the same text only if Get returns
        /// the same text both times. The getters themselves keep nothing between calls.
        /// </summary>
        public string Telemetry_Game_Auto { get { return Get("Telemetry_Game_Auto"); } }
        public string Telemetry_Game_Forza { get { return Get("Telemetry_Game_Forza"); } }
        public string Telemetry_Game_F1 { get { return Get("Telemetry_Game_F1"); } }
        public string Telemetry_Game_Codemasters { get { return Get("Telemetry_Game_Codemasters"); } }
        public string Telemetry_Game_EaSportsWrc { get { return Get("Telemetry_Game_EaSportsWrc"); } }
        public string Telemetry_Game_OutGauge { get { return Get("Telemetry_Game_OutGauge"); } }
        public string Telemetry_Game_ProjectCars2 { get { return Get("Telemetry_Game_ProjectCars2"); } }
        public string Telemetry_Game_AssettoCorsa { get { return Get("Telemetry_Game_AssettoCorsa"); } }
        public string Telemetry_Game_TruckSimulator { get { return Get("Telemetry_Game_TruckSimulator"); } }
        public string Telemetry_Game_Custom_Format { get { return Get("Telemetry_Game_Custom_Format"); } }
        public string Telemetry_Status_Waiting_Format { get { return Get("Telemetry_Status_Waiting_Format"); } }
        public string Telemetry_Status_Receiving_Format { get { return Get("Telemetry_Status_Receiving_Format"); } }
        public string Telemetry_Status_PortInUse_Format { get { return Get("Telemetry_Status_PortInUse_Format"); } }
        public string Telemetry_Status_SharedMemory_Format { get { return Get("Telemetry_Status_SharedMemory_Format"); } }
        public string Telemetry_Status_WaitingSharedMemory { get { return Get("Telemetry_Status_WaitingSharedMemory"); } }
        public string Telemetry_Status_Forwarding_Format { get { return Get("Telemetry_Status_Forwarding_Format"); } }
        public string Telemetry_Formats_Title { get { return Get("Telemetry_Formats_Title"); } }
        public string Telemetry_Formats_Description { get { return Get("Telemetry_Formats_Description"); } }
        public string Telemetry_Formats_Add { get { return Get("Telemetry_Formats_Add"); } }
        public string Telemetry_Formats_NewName_Format { get { return Get("Telemetry_Formats_NewName_Format"); } }
        public string Telemetry_Formats_Name { get { return Get("Telemetry_Formats_Name"); } }
        public string Telemetry_Formats_Kind { get { return Get("Telemetry_Formats_Kind"); } }
        public string Telemetry_Formats_KindBinary { get { return Get("Telemetry_Formats_KindBinary"); } }
        public string Telemetry_Formats_KindJson { get { return Get("Telemetry_Formats_KindJson"); } }
        public string Telemetry_Formats_Length { get { return Get("Telemetry_Formats_Length"); } }
        public string Telemetry_Formats_Length_Tooltip { get { return Get("Telemetry_Formats_Length_Tooltip"); } }
        public string Telemetry_Formats_Key { get { return Get("Telemetry_Formats_Key"); } }
        public string Telemetry_Formats_Key_Tooltip { get { return Get("Telemetry_Formats_Key_Tooltip"); } }
        public string Telemetry_Formats_BigEndian { get { return Get("Telemetry_Formats_BigEndian"); } }
        public string Telemetry_Formats_BigEndian_Tooltip { get { return Get("Telemetry_Formats_BigEndian_Tooltip"); } }
        public string Telemetry_Formats_GearValues { get { return Get("Telemetry_Formats_GearValues"); } }
        public string Telemetry_Formats_GearValues_Tooltip { get { return Get("Telemetry_Formats_GearValues_Tooltip"); } }
        public string Telemetry_Formats_GearReverse { get { return Get("Telemetry_Formats_GearReverse"); } }
        public string Telemetry_Formats_GearNeutral { get { return Get("Telemetry_Formats_GearNeutral"); } }
        public string Telemetry_Formats_Fields { get { return Get("Telemetry_Formats_Fields"); } }
        public string Telemetry_Formats_FieldsHint { get { return Get("Telemetry_Formats_FieldsHint"); } }
        public string Telemetry_Formats_ColTarget { get { return Get("Telemetry_Formats_ColTarget"); } }
        public string Telemetry_Formats_ColName { get { return Get("Telemetry_Formats_ColName"); } }
        public string Telemetry_Formats_ColOffset { get { return Get("Telemetry_Formats_ColOffset"); } }
        public string Telemetry_Formats_ColType { get { return Get("Telemetry_Formats_ColType"); } }
        public string Telemetry_Formats_ColKey { get { return Get("Telemetry_Formats_ColKey"); } }
        public string Telemetry_Formats_ColScale { get { return Get("Telemetry_Formats_ColScale"); } }
        public string Telemetry_Formats_ColMin { get { return Get("Telemetry_Formats_ColMin"); } }
        public string Telemetry_Formats_ColMax { get { return Get("Telemetry_Formats_ColMax"); } }
        public string Telemetry_Formats_AddField { get { return Get("Telemetry_Formats_AddField"); } }
        public string Telemetry_Formats_RemoveField { get { return Get("Telemetry_Formats_RemoveField"); } }
        public string Telemetry_Formats_ErrorName_Format { get { return Get("Telemetry_Formats_ErrorName_Format"); } }
        public string Telemetry_Formats_ErrorDuplicate_Format { get { return Get("Telemetry_Formats_ErrorDuplicate_Format"); } }
        public string Telemetry_Formats_ErrorVariable_Format { get { return Get("Telemetry_Formats_ErrorVariable_Format"); } }
        public string Telemetry_Formats_ErrorOffset_Format { get { return Get("Telemetry_Formats_ErrorOffset_Format"); } }
        public string Telemetry_Formats_ErrorKey_Format { get { return Get("Telemetry_Formats_ErrorKey_Format"); } }
        /// <summary>
        /// The Telemetry_Target_ properties and the Telemetry_Channel_ properties further down use
        /// distinct keys even where the last word is the same. For example, Telemetry_Target_Gear
        /// and Telemetry_Channel_Gear are separate lookups, so changing the text behind one leaves
        /// the other unchanged.
        /// </summary>
        public string Telemetry_Target_Variable { get { return Get("Telemetry_Target_Variable"); } }
        public string Telemetry_Target_Speed { get { return Get("Telemetry_Target_Speed"); } }
        public string Telemetry_Target_Rpm { get { return Get("Telemetry_Target_Rpm"); } }
        public string Telemetry_Target_MaxRpm { get { return Get("Telemetry_Target_MaxRpm"); } }
        public string Telemetry_Target_Gear { get { return Get("Telemetry_Target_Gear"); } }
        public string Telemetry_Target_Throttle { get { return Get("Telemetry_Target_Throttle"); } }
        public string Telemetry_Target_Brake { get { return Get("Telemetry_Target_Brake"); } }
        public string Telemetry_Target_Clutch { get { return Get("Telemetry_Target_Clutch"); } }
        public string Telemetry_Target_Handbrake { get { return Get("Telemetry_Target_Handbrake"); } }
        public string Telemetry_Target_Steering { get { return Get("Telemetry_Target_Steering"); } }
        public string Telemetry_Target_Driving { get { return Get("Telemetry_Target_Driving"); } }
        /// <summary>
        /// This key uses the Macro_ prefix while the properties around it use Telemetry_. Only the
        /// literal key reaches Get, and a property's place in this list has no effect on what it
        /// returns.
        /// </summary>
        public string Macro_GameTelemetry { get { return Get("Macro_GameTelemetry"); } }
        public string Telemetry_Channel_SpeedMph { get { return Get("Telemetry_Channel_SpeedMph"); } }
        public string Telemetry_Channel_RpmPercent { get { return Get("Telemetry_Channel_RpmPercent"); } }
        public string Telemetry_Channel_Gear { get { return Get("Telemetry_Channel_Gear"); } }
        public string Telemetry_Channel_Throttle { get { return Get("Telemetry_Channel_Throttle"); } }
        public string Telemetry_Channel_Brake { get { return Get("Telemetry_Channel_Brake"); } }
        public string Telemetry_Channel_Clutch { get { return Get("Telemetry_Channel_Clutch"); } }
        public string Telemetry_Channel_Handbrake { get { return Get("Telemetry_Channel_Handbrake"); } }
        public string Telemetry_Channel_Steering { get { return Get("Telemetry_Channel_Steering"); } }
        public string Telemetry_Channel_Driving { get { return Get("Telemetry_Channel_Driving"); } }
        public string MacroAction_Type_TriggerEffect { get { return Get("MacroAction_Type_TriggerEffect"); } }
        public string MacroAction_Type_TriggerEffectStop { get { return Get("MacroAction_Type_TriggerEffectStop"); } }
        public string MacroAction_TriggerEffect_Tooltip { get { return Get("MacroAction_TriggerEffect_Tooltip"); } }
        public string MacroAction_TriggerEffectStop_Tooltip { get { return Get("MacroAction_TriggerEffectStop_Tooltip"); } }
        public string MacroAction_TriggerEffect_Side { get { return Get("MacroAction_TriggerEffect_Side"); } }
        public string MacroAction_TriggerEffect_SideRight { get { return Get("MacroAction_TriggerEffect_SideRight"); } }
        public string MacroAction_TriggerEffect_SideLeft { get { return Get("MacroAction_TriggerEffect_SideLeft"); } }
        public string MacroAction_TriggerEffect_SideBoth { get { return Get("MacroAction_TriggerEffect_SideBoth"); } }
        public string MacroAction_TriggerEffect_Effect { get { return Get("MacroAction_TriggerEffect_Effect"); } }
        public string MacroAction_TriggerEffect_Off { get { return Get("MacroAction_TriggerEffect_Off"); } }
        public string MacroAction_TriggerEffect_Bow { get { return Get("MacroAction_TriggerEffect_Bow"); } }
        public string MacroAction_TriggerEffect_Galloping { get { return Get("MacroAction_TriggerEffect_Galloping"); } }
        public string MacroAction_TriggerEffect_Machine { get { return Get("MacroAction_TriggerEffect_Machine"); } }
        public string MacroAction_TriggerEffect_VerySoft { get { return Get("MacroAction_TriggerEffect_VerySoft"); } }
        public string MacroAction_TriggerEffect_Soft { get { return Get("MacroAction_TriggerEffect_Soft"); } }
        public string MacroAction_TriggerEffect_Medium { get { return Get("MacroAction_TriggerEffect_Medium"); } }
        public string MacroAction_TriggerEffect_Hard { get { return Get("MacroAction_TriggerEffect_Hard"); } }
        public string MacroAction_TriggerEffect_VeryHard { get { return Get("MacroAction_TriggerEffect_VeryHard"); } }
        public string MacroAction_TriggerEffect_Hardest { get { return Get("MacroAction_TriggerEffect_Hardest"); } }
        public string MacroAction_TriggerEffect_Rigid { get { return Get("MacroAction_TriggerEffect_Rigid"); } }
        public string MacroAction_TriggerEffect_Choppy { get { return Get("MacroAction_TriggerEffect_Choppy"); } }
        public string MacroAction_TriggerEffect_VibratePulse { get { return Get("MacroAction_TriggerEffect_VibratePulse"); } }
        public string MacroAction_TriggerEffect_StartZone { get { return Get("MacroAction_TriggerEffect_StartZone"); } }
        public string MacroAction_TriggerEffect_EndZone { get { return Get("MacroAction_TriggerEffect_EndZone"); } }
        public string MacroAction_TriggerEffect_SnapStrength { get { return Get("MacroAction_TriggerEffect_SnapStrength"); } }
        public string MacroAction_TriggerEffect_FirstFoot { get { return Get("MacroAction_TriggerEffect_FirstFoot"); } }
        public string MacroAction_TriggerEffect_SecondFoot { get { return Get("MacroAction_TriggerEffect_SecondFoot"); } }
        public string MacroAction_TriggerEffect_StrengthA { get { return Get("MacroAction_TriggerEffect_StrengthA"); } }
        public string MacroAction_TriggerEffect_StrengthB { get { return Get("MacroAction_TriggerEffect_StrengthB"); } }
        public string MacroAction_TriggerEffect_Period { get { return Get("MacroAction_TriggerEffect_Period"); } }
        public string MacroAction_TriggerEffect_StartStrength { get { return Get("MacroAction_TriggerEffect_StartStrength"); } }
        public string MacroAction_TriggerEffect_EndStrength { get { return Get("MacroAction_TriggerEffect_EndStrength"); } }
        /// <summary>
        /// This key carries the _Format suffix although it sits among plain labels. Its getter
        /// behaves like every other one here, so its position says nothing about whether the
        /// returned text holds placeholders.
        /// </summary>
        public string MacroAction_TriggerEffect_Zone_Format { get { return Get("MacroAction_TriggerEffect_Zone_Format"); } }
        public string MacroAction_TriggerEffect_Invalid { get { return Get("MacroAction_TriggerEffect_Invalid"); } }
        /// <summary>
        /// MacroAction_TriggerEffect_Hold, HoldRelease, HoldDuration and Duration each have a
        /// matching MacroAction_KeyColors_ property with the same ending. They are still separate
        /// keys, so each pair needs two entries wherever Get finds its text.
        /// </summary>
        public string MacroAction_TriggerEffect_Hold { get { return Get("MacroAction_TriggerEffect_Hold"); } }
        public string MacroAction_TriggerEffect_HoldRelease { get { return Get("MacroAction_TriggerEffect_HoldRelease"); } }
        public string MacroAction_TriggerEffect_HoldDuration { get { return Get("MacroAction_TriggerEffect_HoldDuration"); } }
        public string MacroAction_TriggerEffect_HoldStopped { get { return Get("MacroAction_TriggerEffect_HoldStopped"); } }
        public string MacroAction_TriggerEffect_Duration { get { return Get("MacroAction_TriggerEffect_Duration"); } }
        public string MacroAction_TriggerEffect_Hint { get { return Get("MacroAction_TriggerEffect_Hint"); } }
        public string MacroAction_TriggerEffect_Timed_Format { get { return Get("MacroAction_TriggerEffect_Timed_Format"); } }
        public string MacroAction_TriggerEffect_Held_Format { get { return Get("MacroAction_TriggerEffect_Held_Format"); } }
        public string MacroAction_TriggerEffect_Sticky_Format { get { return Get("MacroAction_TriggerEffect_Sticky_Format"); } }
        public string MacroAction_TriggerEffectStop_Format { get { return Get("MacroAction_TriggerEffectStop_Format"); } }
        public string MacroAction_Type_SetKeyColors { get { return Get("MacroAction_Type_SetKeyColors"); } }
        public string MacroAction_Type_ClearKeyColors { get { return Get("MacroAction_Type_ClearKeyColors"); } }
        public string MacroAction_SetKeyColors_Tooltip { get { return Get("MacroAction_SetKeyColors_Tooltip"); } }
        public string MacroAction_ClearKeyColors_Tooltip { get { return Get("MacroAction_ClearKeyColors_Tooltip"); } }
        public string MacroAction_ClearKeyColors_All { get { return Get("MacroAction_ClearKeyColors_All"); } }
        public string MacroAction_ClearKeyColors_Format { get { return Get("MacroAction_ClearKeyColors_Format"); } }
        public string MacroAction_SetKeyColors_Timed_Format { get { return Get("MacroAction_SetKeyColors_Timed_Format"); } }
        public string MacroAction_SetKeyColors_Held_Format { get { return Get("MacroAction_SetKeyColors_Held_Format"); } }
        public string MacroAction_SetKeyColors_Sticky_Format { get { return Get("MacroAction_SetKeyColors_Sticky_Format"); } }
        public string MacroAction_SetKeyColors_Fade_Format { get { return Get("MacroAction_SetKeyColors_Fade_Format"); } }
        public string MacroAction_SetKeyColors_Countdown_Format { get { return Get("MacroAction_SetKeyColors_Countdown_Format"); } }
        public string MacroAction_KeyColors_Keys { get { return Get("MacroAction_KeyColors_Keys"); } }
        public string MacroAction_KeyColors_AllLights { get { return Get("MacroAction_KeyColors_AllLights"); } }
        public string MacroAction_KeyColors_NoKeys { get { return Get("MacroAction_KeyColors_NoKeys"); } }
        public string MacroAction_KeyColors_Style { get { return Get("MacroAction_KeyColors_Style"); } }
        public string MacroAction_KeyColors_Steady { get { return Get("MacroAction_KeyColors_Steady"); } }
        public string MacroAction_KeyColors_Fade { get { return Get("MacroAction_KeyColors_Fade"); } }
        public string MacroAction_KeyColors_Countdown { get { return Get("MacroAction_KeyColors_Countdown"); } }
        public string MacroAction_KeyColors_Hold { get { return Get("MacroAction_KeyColors_Hold"); } }
        public string MacroAction_KeyColors_HoldDuration { get { return Get("MacroAction_KeyColors_HoldDuration"); } }
        public string MacroAction_KeyColors_HoldRelease { get { return Get("MacroAction_KeyColors_HoldRelease"); } }
        public string MacroAction_KeyColors_HoldCleared { get { return Get("MacroAction_KeyColors_HoldCleared"); } }
        public string MacroAction_KeyColors_Duration { get { return Get("MacroAction_KeyColors_Duration"); } }
        public string MacroAction_KeyColors_RestKeep { get { return Get("MacroAction_KeyColors_RestKeep"); } }
        public string MacroAction_SetKeyColors_Hint { get { return Get("MacroAction_SetKeyColors_Hint"); } }
        /// <summary>
        /// The two Pad_Lighting_ keys sit between MacroAction_ keys, but their prefix is what Get
        /// receives. A search by prefix is a more reliable way to find them than their place in
        /// this list.
        /// </summary>
        public string Pad_Lighting_KeyColors_OtherGroup { get { return Get("Pad_Lighting_KeyColors_OtherGroup"); } }
        public string Pad_Lighting_KeyColors_LightOrder_Format { get { return Get("Pad_Lighting_KeyColors_LightOrder_Format"); } }
        public string Import_DialogTitle { get { return Get("Import_DialogTitle"); } }
        public string Import_Source_Format { get { return Get("Import_Source_Format"); } }
        public string Import_ProfileName_Format { get { return Get("Import_ProfileName_Format"); } }
        public string Import_Confirm { get { return Get("Import_Confirm"); } }
        public string Import_NothingToImport { get { return Get("Import_NothingToImport"); } }
        public string Import_NoteController { get { return Get("Import_NoteController"); } }
        /// <summary>
        /// Profiles_ImportFilterAll lies inside the block of Import_ properties but keeps the
        /// Profiles_ prefix in its key. A search for keys starting with Import_ will not match it.
        /// </summary>
        public string Profiles_ImportFilterAll { get { return Get("Profiles_ImportFilterAll"); } }
        /// <summary>
        /// The Import_Tr_ keys appear in two runs: this one, and a second that starts at
        /// Import_Tr_HideController after the Import_ layer, line and note keys. Checking for an
        /// existing Import_Tr_ key means looking at both runs.
        /// </summary>
        public string Import_Tr_FileUnreadable { get { return Get("Import_Tr_FileUnreadable"); } }
        public string Import_Tr_FileTooLarge { get { return Get("Import_Tr_FileTooLarge"); } }
        public string Import_Tr_FileNotConfig { get { return Get("Import_Tr_FileNotConfig"); } }
        public string Import_Tr_FileHasDtd { get { return Get("Import_Tr_FileHasDtd"); } }
        public string Import_Tr_RewasdOtherVersion { get { return Get("Import_Tr_RewasdOtherVersion"); } }
        public string Import_Tr_UnknownInput { get { return Get("Import_Tr_UnknownInput"); } }
        public string Import_Tr_UnknownOutput { get { return Get("Import_Tr_UnknownOutput"); } }
        public string Import_Tr_UnknownCommand { get { return Get("Import_Tr_UnknownCommand"); } }
        public string Import_Tr_NoSuchPadButton { get { return Get("Import_Tr_NoSuchPadButton"); } }
        public string Import_Tr_MacroCannotPress { get { return Get("Import_Tr_MacroCannotPress"); } }
        public string Import_Tr_Crosshair { get { return Get("Import_Tr_Crosshair"); } }
        public string Import_Tr_JitterShaking { get { return Get("Import_Tr_JitterShaking"); } }
        public string Import_Tr_AnalogActuation { get { return Get("Import_Tr_AnalogActuation"); } }
        public string Import_Tr_RemoteTarget { get { return Get("Import_Tr_RemoteTarget"); } }
        public string Import_Tr_ThirdStick { get { return Get("Import_Tr_ThirdStick"); } }
        public string Import_Tr_SteeringWheel { get { return Get("Import_Tr_SteeringWheel"); } }
        public string Import_Tr_ActionNotFound { get { return Get("Import_Tr_ActionNotFound"); } }
        public string Import_Tr_ControllerSetting { get { return Get("Import_Tr_ControllerSetting"); } }
        public string Import_Tr_ConsumeKeys { get { return Get("Import_Tr_ConsumeKeys"); } }
        public string Import_Tr_MappedKeyHeldBack { get { return Get("Import_Tr_MappedKeyHeldBack"); } }
        public string Import_Tr_RadialFlattened { get { return Get("Import_Tr_RadialFlattened"); } }
        public string Import_Tr_RadialMenu { get { return Get("Import_Tr_RadialMenu"); } }
        public string Import_Tr_SharedControllers { get { return Get("Import_Tr_SharedControllers"); } }
        public string Import_Tr_MoveSpeed { get { return Get("Import_Tr_MoveSpeed"); } }
        public string Import_Tr_TouchpadShape { get { return Get("Import_Tr_TouchpadShape"); } }
        public string Import_Tr_LayerNoInput { get { return Get("Import_Tr_LayerNoInput"); } }
        public string Import_Tr_NinthCrosshair { get { return Get("Import_Tr_NinthCrosshair"); } }
        public string Import_Tr_GyroAxes { get { return Get("Import_Tr_GyroAxes"); } }
        public string Import_Tr_TiltLean { get { return Get("Import_Tr_TiltLean"); } }
        public string Import_Tr_TouchpadDiagonal { get { return Get("Import_Tr_TouchpadDiagonal"); } }
        public string Import_Tr_GyroZone { get { return Get("Import_Tr_GyroZone"); } }
        public string Import_Tr_AbsoluteMouse { get { return Get("Import_Tr_AbsoluteMouse"); } }
        public string Import_Tr_StickBeforeRotation { get { return Get("Import_Tr_StickBeforeRotation"); } }
        public string Import_Tr_StickBeforeCurve { get { return Get("Import_Tr_StickBeforeCurve"); } }
        public string Import_Tr_StickByAngle { get { return Get("Import_Tr_StickByAngle"); } }
        public string Import_Tr_GyroByAngle { get { return Get("Import_Tr_GyroByAngle"); } }
        public string Import_Tr_CurveOnRows { get { return Get("Import_Tr_CurveOnRows"); } }
        /// <summary>
        /// Import_LayerName_Format and Import_ShiftLayerName_Format are separate keys. Text
        /// supplied for one is not reused for the other.
        /// </summary>
        public string Import_LayerName_Format { get { return Get("Import_LayerName_Format"); } }
        public string Import_ShiftLayerName_Format { get { return Get("Import_ShiftLayerName_Format"); } }
        public string Import_MenuItem_Format { get { return Get("Import_MenuItem_Format"); } }
        public string Import_Line_Controller { get { return Get("Import_Line_Controller"); } }
        public string Import_Line_Native { get { return Get("Import_Line_Native"); } }
        public string Import_Line_ToLayer_Format { get { return Get("Import_Line_ToLayer_Format"); } }
        /// <summary>
        /// Import_NoteAssignsOne_Format and Import_NoteAssignsTwo_Format are two independent
        /// lookups. Choosing between them is left to whatever code reads these properties, since
        /// neither getter looks at the other.
        /// </summary>
        public string Import_NoteAssignsOne_Format { get { return Get("Import_NoteAssignsOne_Format"); } }
        public string Import_NoteAssignsTwo_Format { get { return Get("Import_NoteAssignsTwo_Format"); } }
        public string Import_NoteStarts_Format { get { return Get("Import_NoteStarts_Format"); } }
        public string Import_Tr_HideController { get { return Get("Import_Tr_HideController"); } }
        public string Import_Tr_NoSuchSetting { get { return Get("Import_Tr_NoSuchSetting"); } }
        public string Import_Tr_MouseMovement { get { return Get("Import_Tr_MouseMovement"); } }
        public string Import_Tr_MotionOutput { get { return Get("Import_Tr_MotionOutput"); } }
        public string Import_Tr_UnloadTrigger { get { return Get("Import_Tr_UnloadTrigger"); } }
        public string Import_NoteRuns_Format { get { return Get("Import_NoteRuns_Format"); } }
        /// <summary>
        /// The three MacroAction_ProfileShortcut keys follow the same base, _Tooltip and _Format
        /// pattern as the trigger effect and key colour actions above. Each is still looked up on
        /// its own.
        /// </summary>
        public string MacroAction_Type_ProfileShortcut { get { return Get("MacroAction_Type_ProfileShortcut"); } }
        public string MacroAction_ProfileShortcut_Tooltip { get { return Get("MacroAction_ProfileShortcut_Tooltip"); } }
        public string MacroAction_ProfileShortcut_Format { get { return Get("MacroAction_ProfileShortcut_Format"); } }
        /// <summary>
        /// The clamp offset labels and the Macro_Reset_Offset keys come in X and Y forms, four keys
        /// in all. Each getter passes only its own literal, so X and Y text is kept apart.
        /// </summary>
        public string Macro_CursorClampOffsetX_Label { get { return Get("Macro_CursorClampOffsetX_Label"); } }
        public string Macro_CursorClampOffsetY_Label { get { return Get("Macro_CursorClampOffsetY_Label"); } }
        public string Macro_Reset_OffsetX { get { return Get("Macro_Reset_OffsetX"); } }
        public string Macro_Reset_OffsetY { get { return Get("Macro_Reset_OffsetY"); } }
        public string Macro_UntilNextPress { get { return Get("Macro_UntilNextPress"); } }
        /// <summary>
        /// Mapping_Stage_Format and Mapping_StageNoWait_Format are distinct keys. So are the five
        /// Mapping_Stage_ labels that follow, which have no _Format suffix.
        /// </summary>
        public string Mapping_Between_Format { get { return Get("Mapping_Between_Format"); } }
        public string Mapping_Sector_Format { get { return Get("Mapping_Sector_Format"); } }
        public string Mapping_Stage_Format { get { return Get("Mapping_Stage_Format"); } }
        public string Mapping_StageNoWait_Format { get { return Get("Mapping_StageNoWait_Format"); } }
        public string Mapping_Stage_HairTrigger { get { return Get("Mapping_Stage_HairTrigger"); } }
        public string Mapping_Stage_HipFire { get { return Get("Mapping_Stage_HipFire"); } }
        public string Mapping_Stage_HipFireExclusive { get { return Get("Mapping_Stage_HipFireExclusive"); } }
        public string Mapping_Stage_Soft { get { return Get("Mapping_Stage_Soft"); } }
        public string Mapping_Stage_Full { get { return Get("Mapping_Stage_Full"); } }
        /// <summary>
        /// To add a string, write one more getter of this shape anywhere in the class with a
        /// literal key equal to its name. Get is called by key, so the order of the getters does
        /// not matter.
        /// </summary>
        public string Osk_Style_Grid { get { return Get("Osk_Style_Grid"); } }
        public string Osk_Style_Split { get { return Get("Osk_Style_Split"); } }
        public string Osk_Style_Wheel { get { return Get("Osk_Style_Wheel"); } }
        public string Osk_CloseKeyboard { get { return Get("Osk_CloseKeyboard"); } }
        public string Osk_Drag { get { return Get("Osk_Drag"); } }
        public string Osk_Wheel_Keys { get { return Get("Osk_Wheel_Keys"); } }
    }
}
