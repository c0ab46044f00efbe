namespace PadForge.Resources.Strings
{
    public partial class Strings
    {
        /// <summary>title of the icon picker</summary>
        public string Menu_Icon_PickTitle => Get("Menu_Icon_PickTitle");

        /// <summary>the emoji tab of the icon picker</summary>
        public string IconPicker_Emoji => Get("IconPicker_Emoji");

        /// <summary>the images tab of the icon picker</summary>
        public string IconPicker_Images => Get("IconPicker_Images");

        /// <summary>shown in the images tab when no icon packages exist</summary>
        public string IconPicker_NoPackages => Get("IconPicker_NoPackages");

        /// <summary>smileys &amp; emotion category</summary>
        public string Emoji_Category_Smileys => Get("Emoji_Category_Smileys");

        /// <summary>gestures &amp; hands category</summary>
        public string Emoji_Category_Hands => Get("Emoji_Category_Hands");

        /// <summary>animals &amp; nature category</summary>
        public string Emoji_Category_Animals => Get("Emoji_Category_Animals");

        /// <summary>food &amp; drink category</summary>
        public string Emoji_Category_Food => Get("Emoji_Category_Food");

        /// <summary>activities category</summary>
        public string Emoji_Category_Activities => Get("Emoji_Category_Activities");

        /// <summary>travel &amp; places category</summary>
        public string Emoji_Category_Travel => Get("Emoji_Category_Travel");

        /// <summary>objects category</summary>
        public string Emoji_Category_Objects => Get("Emoji_Category_Objects");

        /// <summary>symbols category</summary>
        public string Emoji_Category_Symbols => Get("Emoji_Category_Symbols");

        /// <summary>icon packages section header</summary>
        public string Pad_Menus_IconPackages_Header => Get("Pad_Menus_IconPackages_Header");

        /// <summary>icon packages section description</summary>
        public string Pad_Menus_IconPackages_Desc => Get("Pad_Menus_IconPackages_Desc");

        /// <summary>"Add package..." header action</summary>
        public string Pad_Menus_IconPackages_Add => Get("Pad_Menus_IconPackages_Add");

        /// <summary>tooltip on the add-package button</summary>
        public string Pad_Menus_IconPackages_Add_Tooltip => Get("Pad_Menus_IconPackages_Add_Tooltip");

        /// <summary>"New package..." header action</summary>
        public string Pad_Menus_IconPackages_Create => Get("Pad_Menus_IconPackages_Create");

        /// <summary>tooltip on the create-package button</summary>
        public string Pad_Menus_IconPackages_Create_Tooltip => Get("Pad_Menus_IconPackages_Create_Tooltip");

        /// <summary>tooltip on a package's remove button</summary>
        public string Pad_Menus_IconPackages_Remove_Tooltip => Get("Pad_Menus_IconPackages_Remove_Tooltip");

        /// <summary>shown when no icon packages are installed</summary>
        public string Pad_Menus_IconPackages_Empty => Get("Pad_Menus_IconPackages_Empty");

        /// <summary>the image-file picker title for creating a package</summary>
        public string Pad_Menus_IconPackages_PickImages => Get("Pad_Menus_IconPackages_PickImages");

        /// <summary>tooltip on a sound's test-play button</summary>
        public string Pad_Audio_Test_Tooltip => Get("Pad_Audio_Test_Tooltip");

        /// <summary>text of the sounds tab's stop-all button</summary>
        public string Pad_Audio_StopAll => Get("Pad_Audio_StopAll");

        /// <summary>tooltip on the sounds tab's stop-all button</summary>
        public string Pad_Audio_StopAll_Tooltip => Get("Pad_Audio_StopAll_Tooltip");

        /// <summary>sounds tab sound-macros header</summary>
        public string Pad_Audio_Macros_Header => Get("Pad_Audio_Macros_Header");

        /// <summary>sounds tab sound-macros description</summary>
        public string Pad_Audio_Macros_Desc => Get("Pad_Audio_Macros_Desc");

        /// <summary>sound-macros header button that adds a macro</summary>
        public string Pad_Audio_NewSoundMacro => Get("Pad_Audio_NewSoundMacro");

        /// <summary>shown when no sound macros exist</summary>
        public string Pad_Audio_NoSoundMacros => Get("Pad_Audio_NoSoundMacros");

        /// <summary>audio mirror toggle label</summary>
        public string Pad_Audio_Mirror => Get("Pad_Audio_Mirror");

        /// <summary>tooltip on the audio mirror toggle</summary>
        public string Pad_Audio_Mirror_Tooltip => Get("Pad_Audio_Mirror_Tooltip");

        /// <summary>audio mirror engage picker label</summary>
        public string Pad_Audio_Engage_Label => Get("Pad_Audio_Engage_Label");

        /// <summary>tooltip on the audio mirror engage picker</summary>
        public string Pad_Audio_Engage_Tooltip => Get("Pad_Audio_Engage_Tooltip");

        /// <summary>engage "Always" option</summary>
        public string Pad_Audio_Engage_Always => Get("Pad_Audio_Engage_Always");

        /// <summary>engage "Input" option</summary>
        public string Pad_Audio_Engage_Input => Get("Pad_Audio_Engage_Input");

        /// <summary>engage "Rumble" option</summary>
        public string Pad_Audio_Engage_Rumble => Get("Pad_Audio_Engage_Rumble");

        /// <summary>engage input picker label</summary>
        public string Pad_Audio_EngageInput_Label => Get("Pad_Audio_EngageInput_Label");

        /// <summary>engage release slider label</summary>
        public string Pad_Audio_EngageRelease_Label => Get("Pad_Audio_EngageRelease_Label");

        /// <summary>tooltip on the engage release slider</summary>
        public string Pad_Audio_EngageRelease_Tooltip => Get("Pad_Audio_EngageRelease_Tooltip");

        /// <summary>tone filter picker label</summary>
        public string Pad_Audio_ToneFilter_Label => Get("Pad_Audio_ToneFilter_Label");

        /// <summary>tooltip on the tone filter picker</summary>
        public string Pad_Audio_ToneFilter_Tooltip => Get("Pad_Audio_ToneFilter_Tooltip");

        /// <summary>tone filter "Off" option</summary>
        public string Pad_Audio_ToneFilter_Off => Get("Pad_Audio_ToneFilter_Off");

        /// <summary>tone filter "Cut" option</summary>
        public string Pad_Audio_ToneFilter_Cut => Get("Pad_Audio_ToneFilter_Cut");

        /// <summary>tone filter "Fold" option</summary>
        public string Pad_Audio_ToneFilter_Fold => Get("Pad_Audio_ToneFilter_Fold");

        /// <summary>tone limit slider label</summary>
        public string Pad_Audio_ToneLimit_Label => Get("Pad_Audio_ToneLimit_Label");

        /// <summary>persona haptics toggle label</summary>
        public string Pad_Audio_PersonaHaptics_Label => Get("Pad_Audio_PersonaHaptics_Label");

        /// <summary>tooltip on the persona haptics toggle</summary>
        public string Pad_Audio_PersonaHaptics_Tooltip => Get("Pad_Audio_PersonaHaptics_Tooltip");

        /// <summary>persona haptics gain slider label</summary>
        public string Pad_Audio_PersonaHapticsGain_Label => Get("Pad_Audio_PersonaHapticsGain_Label");

        /// <summary>Reset-to-default button for the persona haptics toggle</summary>
        public string Pad_ResetPersonaHaptics => Get("Pad_ResetPersonaHaptics");

        /// <summary>Reset-to-default button for the persona haptics gain slider</summary>
        public string Pad_ResetPersonaHapticsGain => Get("Pad_ResetPersonaHapticsGain");

        /// <summary>low-pass slider label</summary>
        public string Pad_Audio_TritonLowPass_Label => Get("Pad_Audio_TritonLowPass_Label");

        /// <summary>tooltip on the low-pass slider</summary>
        public string Pad_Audio_TritonLowPass_Tooltip => Get("Pad_Audio_TritonLowPass_Tooltip");

        /// <summary>Reset-to-default button for the low-pass slider</summary>
        public string Pad_ResetTritonLowPass => Get("Pad_ResetTritonLowPass");

        /// <summary>tooltip on the tone limit slider</summary>
        public string Pad_Audio_ToneLimit_Tooltip => Get("Pad_Audio_ToneLimit_Tooltip");

        /// <summary>Reset-to-default button for the tone filter picker</summary>
        public string Pad_ResetToneFilterMode => Get("Pad_ResetToneFilterMode");

        /// <summary>Reset-to-default button for the tone limit slider</summary>
        public string Pad_ResetToneLimit => Get("Pad_ResetToneLimit");

        /// <summary>Reset-to-default button for the mirror engage picker</summary>
        public string Pad_ResetMirrorEngageMode => Get("Pad_ResetMirrorEngageMode");

        /// <summary>Reset-to-default button for the mirror source</summary>
        public string Pad_ResetMirrorSource => Get("Pad_ResetMirrorSource");

        /// <summary>Reset-to-default button for the mirror engage input</summary>
        public string Pad_ResetMirrorEngageInput => Get("Pad_ResetMirrorEngageInput");

        /// <summary>Reset-to-default button for the mirror engage release</summary>
        public string Pad_ResetMirrorEngageRelease => Get("Pad_ResetMirrorEngageRelease");

        /// <summary>label shown when no speaker is chosen</summary>
        public string Pad_Audio_NoSpeaker => Get("Pad_Audio_NoSpeaker");

        /// <summary>tooltip on a sound-macro row's open button</summary>
        public string Pad_Audio_OpenMacro_Tooltip => Get("Pad_Audio_OpenMacro_Tooltip");

        /// <summary>sound-macro name, as {0}=name</summary>
        public string Pad_Audio_SoundMacroName_Format => Get("Pad_Audio_SoundMacroName_Format");

        /// <summary>play-sound action type label</summary>
        public string MacroAction_Type_PlaySound => Get("MacroAction_Type_PlaySound");

        /// <summary>description of play-sound actions</summary>
        public string MacroAction_PlaySound_Tooltip => Get("MacroAction_PlaySound_Tooltip");

        /// <summary>stop-sound action type label</summary>
        public string MacroAction_Type_SoundStop => Get("MacroAction_Type_SoundStop");

        /// <summary>a stop-sound action's description</summary>
        public string MacroAction_SoundStop_Tooltip => Get("MacroAction_SoundStop_Tooltip");

        /// <summary>a play-sound action's sub-label, as {0}=sound-file name</summary>
        public string MacroAction_PlaySound_Format => Get("MacroAction_PlaySound_Format");

        /// <summary>a play-sound action's sub-label when looping, as {0}=file</summary>
        public string MacroAction_PlaySoundLoop_Format => Get("MacroAction_PlaySoundLoop_Format");

        /// <summary>caption above the sound-file dropdown/path box</summary>
        public string Macro_Sound_File_Label => Get("Macro_Sound_File_Label");

        /// <summary>button to pick a custom sound file from disk</summary>
        public string Macro_Sound_Browse => Get("Macro_Sound_Browse");

        /// <summary>button to play the chosen sound from the property panel</summary>
        public string Macro_Sound_Preview => Get("Macro_Sound_Preview");

        /// <summary>caption above the volume slider</summary>
        public string Macro_Sound_Volume_Label => Get("Macro_Sound_Volume_Label");

        /// <summary>the "Loop" checkbox on a PlaySound action</summary>
        public string Macro_Sound_Loop => Get("Macro_Sound_Loop");

        /// <summary>tooltip describing "Loop"</summary>
        public string Macro_Sound_Loop_Tooltip => Get("Macro_Sound_Loop_Tooltip");

        /// <summary>gyro pitch chip label</summary>
        public string Mapping_GyroPitch => Get("Mapping_GyroPitch");

        /// <summary>gyro yaw chip label</summary>
        public string Mapping_GyroYaw => Get("Mapping_GyroYaw");

        /// <summary>gyro roll chip label</summary>
        public string Mapping_GyroRoll => Get("Mapping_GyroRoll");

        /// <summary>gyro horizontal chip label</summary>
        public string Mapping_GyroHorizontal => Get("Mapping_GyroHorizontal");

        /// <summary>gyro lean-X chip label</summary>
        public string Mapping_GyroLeanX => Get("Mapping_GyroLeanX");

        /// <summary>gyro lean-Y chip label</summary>
        public string Mapping_GyroLeanY => Get("Mapping_GyroLeanY");

        /// <summary>auxiliary-controller pitch chip label</summary>
        public string Mapping_GyroAuxPitch => Get("Mapping_GyroAuxPitch");

        /// <summary>auxiliary-controller yaw chip label</summary>
        public string Mapping_GyroAuxYaw => Get("Mapping_GyroAuxYaw");

        /// <summary>auxiliary-controller roll chip label</summary>
        public string Mapping_GyroAuxRoll => Get("Mapping_GyroAuxRoll");

        /// <summary>auxiliary-controller horizontal chip label</summary>
        public string Mapping_GyroAuxHorizontal => Get("Mapping_GyroAuxHorizontal");

        /// <summary>right gyro pitch chip label</summary>
        public string Mapping_GyroRPitch => Get("Mapping_GyroRPitch");

        /// <summary>right gyro yaw chip label</summary>
        public string Mapping_GyroRYaw => Get("Mapping_GyroRYaw");

        /// <summary>right gyro roll chip label</summary>
        public string Mapping_GyroRRoll => Get("Mapping_GyroRRoll");

        /// <summary>right gyro horizontal chip label</summary>
        public string Mapping_GyroRHorizontal => Get("Mapping_GyroRHorizontal");

        /// <summary>motion column header for an auxiliary controller's gyro</summary>
        public string Mapping_MotionGyroAux => Get("Mapping_MotionGyroAux");

        /// <summary>capacitive left-stick touch chip</summary>
        public string Mapping_CapSenseLeftStickTouch => Get("Mapping_CapSenseLeftStickTouch");

        /// <summary>capacitive right-stick touch chip</summary>
        public string Mapping_CapSenseRightStickTouch => Get("Mapping_CapSenseRightStickTouch");

        /// <summary>capacitive left-grip touch chip</summary>
        public string Mapping_CapSenseLeftGripTouch => Get("Mapping_CapSenseLeftGripTouch");

        /// <summary>capacitive right-grip touch chip</summary>
        public string Mapping_CapSenseRightGripTouch => Get("Mapping_CapSenseRightGripTouch");

        /// <summary>button to start a gyro calibration</summary>
        public string Settings_GyroCalibrate_Button => Get("Settings_GyroCalibrate_Button");

        /// <summary>tooltip on the gyro calibrate button</summary>
        public string Settings_GyroCalibrate_Tooltip => Get("Settings_GyroCalibrate_Tooltip");

        /// <summary>last-gyro-calibration timestamp line</summary>
        public string Settings_GyroLastCalibrated_Format => Get("Settings_GyroLastCalibrated_Format");

        /// <summary>shown before any gyro calibration has been performed</summary>
        public string Settings_GyroNeverCalibrated => Get("Settings_GyroNeverCalibrated");

        /// <summary>shown while a gyro calibration is running</summary>
        public string Settings_GyroCalibrating => Get("Settings_GyroCalibrating");

        /// <summary>shown when a gyro calibration failed</summary>
        public string Settings_GyroCalibrateFailed => Get("Settings_GyroCalibrateFailed");

        /// <summary>the shared base text of the delete-confirm dialogs</summary>
        public string Pad_Shift_DeleteConfirmBase_Format => Get("Pad_Shift_DeleteConfirmBase_Format");

        /// <summary>button to reset the saved gyro calibration</summary>
        public string Settings_GyroResetCalibration_Button => Get("Settings_GyroResetCalibration_Button");

        /// <summary>tooltip on the reset-gyro-calibration button</summary>
        public string Settings_GyroResetCalibration_Tooltip => Get("Settings_GyroResetCalibration_Tooltip");

        /// <summary>live gyro angular-rate caption</summary>
        public string Settings_GyroLiveRate_Label => Get("Settings_GyroLiveRate_Label");

        /// <summary>live accelerometer caption</summary>
        public string Settings_GyroLiveAccel_Label => Get("Settings_GyroLiveAccel_Label");

        /// <summary>horizontal sensitivity slider</summary>
        public string Settings_GyroSensitivityH => Get("Settings_GyroSensitivityH");

        /// <summary>tooltip on the horizontal sensitivity slider</summary>
        public string Settings_GyroSensitivityH_Tooltip => Get("Settings_GyroSensitivityH_Tooltip");

        /// <summary>vertical sensitivity slider</summary>
        public string Settings_GyroSensitivityV => Get("Settings_GyroSensitivityV");

        /// <summary>tooltip on the vertical sensitivity slider</summary>
        public string Settings_GyroSensitivityV_Tooltip => Get("Settings_GyroSensitivityV_Tooltip");

        /// <summary>dead-zone slider</summary>
        public string Settings_GyroDeadZone => Get("Settings_GyroDeadZone");

        /// <summary>tooltip on the dead-zone slider</summary>
        public string Settings_GyroDeadZone_Tooltip => Get("Settings_GyroDeadZone_Tooltip");

        /// <summary>acceleration slider</summary>
        public string Settings_GyroAcceleration => Get("Settings_GyroAcceleration");

        /// <summary>tooltip on the acceleration slider</summary>
        public string Settings_GyroAcceleration_Tooltip => Get("Settings_GyroAcceleration_Tooltip");

        /// <summary>output-curve picker</summary>
        public string Settings_GyroOutputCurve => Get("Settings_GyroOutputCurve");

        /// <summary>tooltip on the output-curve picker</summary>
        public string Settings_GyroOutputCurve_Tooltip => Get("Settings_GyroOutputCurve_Tooltip");

        /// <summary>sensitivity-units toggle</summary>
        public string Settings_GyroSensitivityUnits => Get("Settings_GyroSensitivityUnits");

        /// <summary>tooltip on the sensitivity-units toggle</summary>
        public string Settings_GyroSensitivityUnits_Tooltip => Get("Settings_GyroSensitivityUnits_Tooltip");

        /// <summary>EasyAim threshold slider</summary>
        public string Settings_GyroEasyAimThreshold => Get("Settings_GyroEasyAimThreshold");

        /// <summary>tooltip on the EasyAim threshold slider</summary>
        public string Settings_GyroEasyAimThreshold_Tooltip => Get("Settings_GyroEasyAimThreshold_Tooltip");

        /// <summary>gyro controller-section header</summary>
        public string Pad_Gyro => Get("Pad_Gyro");

        /// <summary>gyro config-page header</summary>
        public string Pad_Gyro_Header => Get("Pad_Gyro_Header");

        /// <summary>gyro config-page subtitle</summary>
        public string Pad_Gyro_Subtitle => Get("Pad_Gyro_Subtitle");

        /// <summary>gyro config-page Calibration group header</summary>
        public string Pad_Gyro_Calibration_Header => Get("Pad_Gyro_Calibration_Header");

        /// <summary>gyro config-page Sensitivity group header</summary>
        public string Pad_Gyro_Sensitivity_Header => Get("Pad_Gyro_Sensitivity_Header");

        /// <summary>gyro config-page Response group header</summary>
        public string Pad_Gyro_Response_Header => Get("Pad_Gyro_Response_Header");

        /// <summary>motion space label</summary>
        public string Settings_GyroSpace => Get("Settings_GyroSpace");

        /// <summary>tooltip on the motion space picker</summary>
        public string Settings_GyroSpace_Tooltip => Get("Settings_GyroSpace_Tooltip");

        /// <summary>motion grip label</summary>
        public string Settings_MotionGrip => Get("Settings_MotionGrip");

        /// <summary>tooltip on the motion grip picker</summary>
        public string Settings_MotionGrip_Tooltip => Get("Settings_MotionGrip_Tooltip");

        /// <summary>invert pitch toggle label</summary>
        public string Settings_GyroInvertPitch => Get("Settings_GyroInvertPitch");

        /// <summary>tooltip on the invert pitch toggle</summary>
        public string Settings_GyroInvertPitch_Tooltip => Get("Settings_GyroInvertPitch_Tooltip");

        /// <summary>Compass group header</summary>
        public string Pad_Gyro_Compass_Header => Get("Pad_Gyro_Compass_Header");

        /// <summary>Compass group description</summary>
        public string Pad_Gyro_Compass_Description => Get("Pad_Gyro_Compass_Description");

        /// <summary>the Compass group's yaw toggle label</summary>
        public string Settings_GyroCompassYaw => Get("Settings_GyroCompassYaw");

        /// <summary>tooltip on the Compass yaw toggle</summary>
        public string Settings_GyroCompassYaw_Tooltip => Get("Settings_GyroCompassYaw_Tooltip");

        /// <summary>Reset-to-default button for the Compass yaw toggle</summary>
        public string Pad_ResetGyroCompassYaw => Get("Pad_ResetGyroCompassYaw");

        /// <summary>Simulation group header</summary>
        public string Pad_Gyro_Simulation_Header => Get("Pad_Gyro_Simulation_Header");

        /// <summary>Simulation group description</summary>
        public string Pad_Gyro_Simulation_Description => Get("Pad_Gyro_Simulation_Description");

        /// <summary>the Simulation group's toggle label</summary>
        public string Settings_GyroSimulation => Get("Settings_GyroSimulation");

        /// <summary>tooltip on the simulation toggle</summary>
        public string Settings_GyroSimulation_Tooltip => Get("Settings_GyroSimulation_Tooltip");

        /// <summary>Reset-to-default button for the Simulation toggle</summary>
        public string Pad_ResetGyroSimulation => Get("Pad_ResetGyroSimulation");

        /// <summary>the Simulation group's smoothing slider label</summary>
        public string Settings_GyroSimulationSmoothing => Get("Settings_GyroSimulationSmoothing");

        /// <summary>tooltip on the simulation smoothing slider</summary>
        public string Settings_GyroSimulationSmoothing_Tooltip => Get("Settings_GyroSimulationSmoothing_Tooltip");

        /// <summary>Reset-to-default button for the simulation smoothing slider</summary>
        public string Pad_ResetGyroSimulationSmoothing => Get("Pad_ResetGyroSimulationSmoothing");

        /// <summary>tooltip on the Simulation group's "Reset all" button</summary>
        public string Pad_Gyro_ResetSimulation_All_Tooltip => Get("Pad_Gyro_ResetSimulation_All_Tooltip");

        /// <summary>magnetometer-calibration button, prompting to start</summary>
        public string Pad_Gyro_MagCalibrate => Get("Pad_Gyro_MagCalibrate");

        /// <summary>the same button while magnetometer calibration is running</summary>
        public string Pad_Gyro_MagCalibrate_Stop => Get("Pad_Gyro_MagCalibrate_Stop");

        /// <summary>invert yaw toggle label</summary>
        public string Settings_GyroInvertYaw => Get("Settings_GyroInvertYaw");

        /// <summary>tooltip on the invert yaw toggle</summary>
        public string Settings_GyroInvertYaw_Tooltip => Get("Settings_GyroInvertYaw_Tooltip");

        /// <summary>invert roll toggle label</summary>
        public string Settings_GyroInvertRoll => Get("Settings_GyroInvertRoll");

        /// <summary>tooltip on the invert roll toggle</summary>
        public string Settings_GyroInvertRoll_Tooltip => Get("Settings_GyroInvertRoll_Tooltip");

        /// <summary>real-world calibration toggle label</summary>
        public string Settings_GyroRealWorldCalibration => Get("Settings_GyroRealWorldCalibration");

        /// <summary>tooltip on the real-world calibration toggle</summary>
        public string Settings_GyroRealWorldCalibration_Tooltip => Get("Settings_GyroRealWorldCalibration_Tooltip");

        /// <summary>gyro tightening slider label</summary>
        public string Settings_GyroTightening => Get("Settings_GyroTightening");

        /// <summary>tooltip on the gyro tightening slider</summary>
        public string Settings_GyroTightening_Tooltip => Get("Settings_GyroTightening_Tooltip");

        /// <summary>smoothing threshold slider label</summary>
        public string Settings_GyroSmoothingThreshold => Get("Settings_GyroSmoothingThreshold");

        /// <summary>tooltip on the smoothing threshold slider</summary>
        public string Settings_GyroSmoothingThreshold_Tooltip => Get("Settings_GyroSmoothingThreshold_Tooltip");

        /// <summary>smoothing window slider label</summary>
        public string Settings_GyroSmoothingWindow => Get("Settings_GyroSmoothingWindow");

        /// <summary>tooltip on the smoothing window slider</summary>
        public string Settings_GyroSmoothingWindow_Tooltip => Get("Settings_GyroSmoothingWindow_Tooltip");

        /// <summary>aim engage button picker label</summary>
        public string Settings_GyroAimEngageButton => Get("Settings_GyroAimEngageButton");

        /// <summary>tooltip on the aim engage button picker</summary>
        public string Settings_GyroAimEngageButton_Tooltip => Get("Settings_GyroAimEngageButton_Tooltip");

        /// <summary>aim engage mode picker label</summary>
        public string Settings_GyroAimEngageMode => Get("Settings_GyroAimEngageMode");

        /// <summary>tooltip on the aim engage mode picker</summary>
        public string Settings_GyroAimEngageMode_Tooltip => Get("Settings_GyroAimEngageMode_Tooltip");

        /// <summary>aim engage hold mode label</summary>
        public string Settings_GyroAimEngageMode_Hold => Get("Settings_GyroAimEngageMode_Hold");

        /// <summary>aim engage toggle mode label</summary>
        public string Settings_GyroAimEngageMode_Toggle => Get("Settings_GyroAimEngageMode_Toggle");

        /// <summary>aim engage release-to-engage mode label</summary>
        public string Settings_GyroAimEngageMode_ReleaseToEngage => Get("Settings_GyroAimEngageMode_ReleaseToEngage");

        /// <summary>aim engage stick side picker label</summary>
        public string Settings_GyroEngageStickSide => Get("Settings_GyroEngageStickSide");

        /// <summary>tooltip on the aim engage stick side picker</summary>
        public string Settings_GyroEngageStickSide_Tooltip => Get("Settings_GyroEngageStickSide_Tooltip");

        /// <summary>stick side "Right" label</summary>
        public string Settings_GyroEngageStickSide_Right => Get("Settings_GyroEngageStickSide_Right");

        /// <summary>stick side "Left" label</summary>
        public string Settings_GyroEngageStickSide_Left => Get("Settings_GyroEngageStickSide_Left");

        /// <summary>stick side "Either" label</summary>
        public string Settings_GyroEngageStickSide_Either => Get("Settings_GyroEngageStickSide_Either");

        /// <summary>aim engage stick direction picker label</summary>
        public string Settings_GyroEngageStickDirection => Get("Settings_GyroEngageStickDirection");

        /// <summary>tooltip on the aim engage stick direction picker</summary>
        public string Settings_GyroEngageStickDirection_Tooltip => Get("Settings_GyroEngageStickDirection_Tooltip");

        /// <summary>stick direction "Full" label</summary>
        public string Settings_GyroEngageStickDirection_Full => Get("Settings_GyroEngageStickDirection_Full");

        /// <summary>stick direction "X" label</summary>
        public string Settings_GyroEngageStickDirection_X => Get("Settings_GyroEngageStickDirection_X");

        /// <summary>stick direction "Y" label</summary>
        public string Settings_GyroEngageStickDirection_Y => Get("Settings_GyroEngageStickDirection_Y");

        /// <summary>stick direction "-X" label</summary>
        public string Settings_GyroEngageStickDirection_XNeg => Get("Settings_GyroEngageStickDirection_XNeg");

        /// <summary>stick direction "+X" label</summary>
        public string Settings_GyroEngageStickDirection_XPos => Get("Settings_GyroEngageStickDirection_XPos");

        /// <summary>stick direction "-Y" label</summary>
        public string Settings_GyroEngageStickDirection_YNeg => Get("Settings_GyroEngageStickDirection_YNeg");

        /// <summary>stick direction "+Y" label</summary>
        public string Settings_GyroEngageStickDirection_YPos => Get("Settings_GyroEngageStickDirection_YPos");

        /// <summary>gyro Engage page header</summary>
        public string Pad_Gyro_Engage_Header => Get("Pad_Gyro_Engage_Header");

        /// <summary>gyro Engage page subtitle</summary>
        public string Pad_Gyro_Engage_Subtitle => Get("Pad_Gyro_Engage_Subtitle");

        /// <summary>the motion-space option's display label</summary>
        public string Pad_Gyro_Space_Local => Get("Pad_Gyro_Space_Local");

        /// <summary>the motion-space option's display label</summary>
        public string Pad_Gyro_Space_Player => Get("Pad_Gyro_Space_Player");

        /// <summary>the motion-space option's display label</summary>
        public string Pad_Gyro_Space_World => Get("Pad_Gyro_Space_World");

        /// <summary>the motion-grip option's display label</summary>
        public string Pad_Gyro_Grip_Pointing => Get("Pad_Gyro_Grip_Pointing");

        /// <summary>the motion-grip option's display label</summary>
        public string Pad_Gyro_Grip_Sideways => Get("Pad_Gyro_Grip_Sideways");

        /// <summary>the motion-grip option's display label</summary>
        public string Pad_Gyro_Grip_WiiWheel => Get("Pad_Gyro_Grip_WiiWheel");

        /// <summary>the upright grip's display label</summary>
        public string Pad_Gyro_Grip_Upright => Get("Pad_Gyro_Grip_Upright");

        /// <summary>gyro Orientation page header</summary>
        public string Pad_Gyro_Grip_Header => Get("Pad_Gyro_Grip_Header");

        /// <summary>gyro Orientation page subtitle</summary>
        public string Pad_Gyro_Grip_Subtitle => Get("Pad_Gyro_Grip_Subtitle");

        /// <summary>an output-curve option's display label</summary>
        public string Pad_Gyro_Curve_Linear => Get("Pad_Gyro_Curve_Linear");

        /// <summary>an output-curve option's display label</summary>
        public string Pad_Gyro_Curve_Aggressive => Get("Pad_Gyro_Curve_Aggressive");

        /// <summary>an output-curve option's display label</summary>
        public string Pad_Gyro_Curve_Relaxed => Get("Pad_Gyro_Curve_Relaxed");

        /// <summary>an output-curve option's display label</summary>
        public string Pad_Gyro_Curve_Wide => Get("Pad_Gyro_Curve_Wide");

        /// <summary>an output-curve option's display label</summary>
        public string Pad_Gyro_Curve_ExtraWide => Get("Pad_Gyro_Curve_ExtraWide");

        /// <summary>a sensitivity-units option's display label</summary>
        public string Pad_Gyro_Units_Multiplier => Get("Pad_Gyro_Units_Multiplier");

        /// <summary>a sensitivity-units option's display label</summary>
        public string Pad_Gyro_Units_DegPerScreenTurn => Get("Pad_Gyro_Units_DegPerScreenTurn");

        /// <summary>tooltip on the Calibration page's "Reset all" buttons</summary>
        public string Pad_Gyro_ResetCalibration_All_Tooltip => Get("Pad_Gyro_ResetCalibration_All_Tooltip");

        /// <summary>tooltip on the Sensitivity page's "Reset all" button</summary>
        public string Pad_Gyro_ResetSensitivity_All_Tooltip => Get("Pad_Gyro_ResetSensitivity_All_Tooltip");

        /// <summary>tooltip on the Response page's "Reset all" button</summary>
        public string Pad_Gyro_ResetResponse_All_Tooltip => Get("Pad_Gyro_ResetResponse_All_Tooltip");

        /// <summary>tooltip on the Engage page's "Reset all" button</summary>
        public string Pad_Gyro_ResetEngage_All_Tooltip => Get("Pad_Gyro_ResetEngage_All_Tooltip");

        /// <summary>tooltip on the passthrough page's "Reset all" button</summary>
        public string Pad_Gyro_ResetPassthrough_All_Tooltip => Get("Pad_Gyro_ResetPassthrough_All_Tooltip");

        /// <summary>Orientation page's Reset Space button</summary>
        public string Pad_ResetGyroSpace => Get("Pad_ResetGyroSpace");

        /// <summary>Orientation page's Reset Grip button</summary>
        public string Pad_ResetMotionGrip => Get("Pad_ResetMotionGrip");

        /// <summary>Sensitivity page's Reset Horizontal button</summary>
        public string Pad_ResetGyroSensitivityH => Get("Pad_ResetGyroSensitivityH");

        /// <summary>Sensitivity page's Reset Vertical button</summary>
        public string Pad_ResetGyroSensitivityV => Get("Pad_ResetGyroSensitivityV");

        /// <summary>Sensitivity page's Reset Units button</summary>
        public string Pad_ResetGyroSensitivityUnits => Get("Pad_ResetGyroSensitivityUnits");

        /// <summary>Invert page's Reset Pitch button</summary>
        public string Pad_ResetGyroInvertPitch => Get("Pad_ResetGyroInvertPitch");

        /// <summary>Invert page's Reset Yaw button</summary>
        public string Pad_ResetGyroInvertYaw => Get("Pad_ResetGyroInvertYaw");

        /// <summary>Invert page's Reset Roll button</summary>
        public string Pad_ResetGyroInvertRoll => Get("Pad_ResetGyroInvertRoll");

        /// <summary>Pass-Through group header</summary>
        public string Pad_Gyro_Passthrough_Header => Get("Pad_Gyro_Passthrough_Header");

        /// <summary>the Pass-Through group's apply-to toggle</summary>
        public string Pad_Gyro_ApplyToPassthrough => Get("Pad_Gyro_ApplyToPassthrough");

        /// <summary>tooltip on the Pass-Through group's apply-to toggle</summary>
        public string Pad_Gyro_ApplyToPassthrough_Tooltip => Get("Pad_Gyro_ApplyToPassthrough_Tooltip");

        /// <summary>Reset-to-default button for the Pass-Through group's apply-to toggle</summary>
        public string Pad_ResetGyroApplyToPassthrough => Get("Pad_ResetGyroApplyToPassthrough");

        /// <summary>real-world calibration setting's reset-to-default button</summary>
        public string Pad_ResetGyroRealWorldCalibration => Get("Pad_ResetGyroRealWorldCalibration");

        /// <summary>dead-zone setting's reset-to-default button</summary>
        public string Pad_ResetGyroDeadZone => Get("Pad_ResetGyroDeadZone");

        /// <summary>tightening setting's reset-to-default button</summary>
        public string Pad_ResetGyroTightening => Get("Pad_ResetGyroTightening");

        /// <summary>smoothing-threshold setting's reset-to-default button</summary>
        public string Pad_ResetGyroSmoothingThreshold => Get("Pad_ResetGyroSmoothingThreshold");

        /// <summary>smoothing-window setting's reset-to-default button</summary>
        public string Pad_ResetGyroSmoothingWindow => Get("Pad_ResetGyroSmoothingWindow");

        /// <summary>acceleration setting's reset-to-default button</summary>
        public string Pad_ResetGyroAcceleration => Get("Pad_ResetGyroAcceleration");

        /// <summary>output-curve setting's reset-to-default button</summary>
        public string Pad_ResetGyroOutputCurve => Get("Pad_ResetGyroOutputCurve");

        /// <summary>EasyAim-threshold setting's reset-to-default button</summary>
        public string Pad_ResetGyroEasyAimThreshold => Get("Pad_ResetGyroEasyAimThreshold");

        /// <summary>aim-engage button picker's reset-to-default button</summary>
        public string Pad_ResetGyroAimEngageButton => Get("Pad_ResetGyroAimEngageButton");

        /// <summary>aim-engage mode picker's reset-to-default button</summary>
        public string Pad_ResetGyroAimEngageMode => Get("Pad_ResetGyroAimEngageMode");

        /// <summary>engage stick-side picker's reset-to-default button</summary>
        public string Pad_ResetGyroEngageStickSide => Get("Pad_ResetGyroEngageStickSide");

        /// <summary>engage stick-direction picker's reset-to-default button</summary>
        public string Pad_ResetGyroEngageStickDirection => Get("Pad_ResetGyroEngageStickDirection");

        /// <summary>chip-property editor's gyro sensitivity header</summary>
        public string Mapping_GyroSensitivity => Get("Mapping_GyroSensitivity");

        /// <summary>tooltip on the gyro sensitivity header</summary>
        public string Mapping_GyroSensitivity_Tooltip => Get("Mapping_GyroSensitivity_Tooltip");

        /// <summary>tooltip on the lean sensitivity header</summary>
        public string Mapping_LeanSensitivity_Tooltip => Get("Mapping_LeanSensitivity_Tooltip");

        /// <summary>tilt-X chip</summary>
        public string Mapping_GyroTiltX => Get("Mapping_GyroTiltX");

        /// <summary>tilt-Y chip</summary>
        public string Mapping_GyroTiltY => Get("Mapping_GyroTiltY");

        /// <summary>tilt page's header</summary>
        public string Pad_GyroTilt_Header => Get("Pad_GyroTilt_Header");

        /// <summary>tilt page's subtitle</summary>
        public string Pad_GyroTilt_Subtitle => Get("Pad_GyroTilt_Subtitle");

        /// <summary>tilt page's Range slider label</summary>
        public string Pad_GyroTilt_Range => Get("Pad_GyroTilt_Range");

        /// <summary>tooltip on it</summary>
        public string Pad_GyroTilt_Range_Tooltip => Get("Pad_GyroTilt_Range_Tooltip");

        /// <summary>tilt page's Deadzone slider label</summary>
        public string Pad_GyroTilt_Deadzone => Get("Pad_GyroTilt_Deadzone");

        /// <summary>tooltip on it</summary>
        public string Pad_GyroTilt_Deadzone_Tooltip => Get("Pad_GyroTilt_Deadzone_Tooltip");

        /// <summary>Range's reset-to-default button</summary>
        public string Pad_GyroTilt_Reset_Range => Get("Pad_GyroTilt_Reset_Range");

        /// <summary>Deadzone's reset-to-default button</summary>
        public string Pad_GyroTilt_Reset_Deadzone => Get("Pad_GyroTilt_Reset_Deadzone");

        /// <summary>the page's "reset all" button</summary>
        public string Pad_GyroTilt_Reset_All => Get("Pad_GyroTilt_Reset_All");

        /// <summary>tooltip on the combine chip</summary>
        public string Pad_CombineChip_Tooltip => Get("Pad_CombineChip_Tooltip");

        /// <summary>stick-momentum slider</summary>
        public string Pad_StickMomentum => Get("Pad_StickMomentum");

        /// <summary>tooltip on the stick-momentum slider</summary>
        public string Pad_StickMomentum_Tooltip => Get("Pad_StickMomentum_Tooltip");
    }
}
