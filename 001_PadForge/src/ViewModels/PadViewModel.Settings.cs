/*
 * Keeps the pad page's tuning values as nullable strings that the page can bind to, and copies
 * each edit into the selected device's PadSetting. Each tuning property has a backing field and a
 * setter. The setter stores the text and then writes it to CurrentPadSetting, but only when
 * SetProperty reports a change, _loadingPadSetting is false and a PadSetting is selected.
 * LoadPadSettingValues works in the other direction: it assigns every property except
 * Model3DAppearances from a given PadSetting, or from null, through those same setters. Nothing in
 * this file sets _loadingPadSetting, so the caller has to set it around a load. If it is clear,
 * each loaded value is also written into CurrentPadSetting.
 */
using PadForge.Engine.Data;

namespace PadForge.ViewModels;

// The pad page's tuning values. Each is the text its PadSetting property holds (an empty or null
// value keeps the engine's default) and is written through to the selected device's PadSetting
// as it is edited; LoadPadSettingValues reads them all back.
public partial class PadViewModel
{
    /// <summary>
    /// Each backing field holds the text exactly as it was last assigned, including null, and the
    /// getter returns this copy rather than reading the PadSetting. A new setting needs three
    /// things: a field here, a write-through property below and an assignment in
    /// LoadPadSettingValues. Without the assignment, the field keeps the previous device's text
    /// when another PadSetting is loaded. The page would then show a value that the newly selected
    /// device does not hold.
    /// </summary>
    private string? _atVibrationToImpulse;
    private string? _audioRumbleCutoffHz;
    private string? _audioRumbleEnabled;
    private string? _audioRumbleLeftMotor;
    private string? _audioRumbleLeftTrigger;
    private string? _audioRumbleRightMotor;
    private string? _audioRumbleRightTrigger;
    private string? _audioRumbleSensitivity;
    private string? _audioRumbleTriggersCutoffHz;
    private string? _audioRumbleTriggersEnabled;
    private string? _audioRumbleTriggersSensitivity;
    private string? _constantForceEnabled;
    private string? _constantForceX;
    private string? _constantForceY;
    private string? _constantTriggerForceEnabled;
    private string? _constantTriggerForceLeft;
    private string? _constantTriggerForceRight;
    private string? _falconBraceButton;
    private string? _falconFeel;
    private string? _falconForceCap;
    private string? _falconGravity;
    private string? _falconKick;
    private string? _falconKickButton;
    private string? _falconPreloadButton;
    private string? _falconShake;
    private string? _falconSpring;
    private string? _flickCountsPer360;
    private string? _flickForwardDeadzone;
    private string? _flickOnEngage;
    private string? _flickRotationOffset;
    private string? _flickSmoothing;
    private string? _flickSnapMode;
    private string? _flickSnapStrength;
    private string? _flickThreshold;
    private string? _flickTime;
    private string? _forceOverallGain;
    private string? _gyroAcceleration;
    private string? _gyroAimEngageButton;
    private string? _gyroAimEngageDeviceGuid;
    private string? _gyroAimEngageMode;
    private string? _gyroApplyTuningToPassthrough;
    private string? _gyroCompassYaw;
    private string? _gyroDeadZoneDegPerSec;
    private string? _gyroEasyAimStickThreshold;
    private string? _gyroEngageStickDirection;
    private string? _gyroEngageStickSide;
    private string? _gyroInvertPitch;
    private string? _gyroInvertRoll;
    private string? _gyroInvertYaw;
    private string? _gyroOutputCurve;
    private string? _gyroPlayerSpaceYawRelaxFactor;
    private string? _gyroRealWorldCalibration;
    private string? _gyroSensitivityH;
    private string? _gyroSensitivityUnits;
    private string? _gyroSensitivityV;
    private string? _gyroSimulation;
    private string? _gyroSimulationSmoothingMs;
    private string? _gyroSmoothingAlpha;
    private string? _gyroSmoothingThresholdDegPerSec;
    private string? _gyroSmoothingWindowMs;
    private string? _gyroSpace;
    private string? _gyroTighteningThresholdDegPerSec;
    private string? _gyroTiltInnerDz;
    private string? _gyroTiltRangeDeg;
    private string? _gyroWorldSpaceSideReductionThreshold;
    private string? _impulseLeftStrength;
    private string? _impulseOverallGain;
    private string? _impulseRightStrength;
    private string? _impulseSwapTriggers;
    private string? _irSensorBarCompPercent;
    private string? _irSensorBarPos;
    private string? _irSmoothingPercent;
    private string? _leftAntiDeadZoneX;
    private string? _leftAntiDeadZoneY;
    private string? _leftCenterOffsetX;
    private string? _leftCenterOffsetY;
    private string? _leftDeadZoneX;
    private string? _leftDeadZoneY;
    private string? _leftLinear;
    private string? _leftMaxRangeX;
    private string? _leftMaxRangeY;
    private string? _leftMotorStrength;
    private string? _leftSensitivityCurveX;
    private string? _leftSensitivityCurveY;
    private string? _leftTriggerAntiDeadZone;
    private string? _leftTriggerDeadZone;
    private string? _leftTriggerMaxRange;
    private string? _leftTriggerRouteActivator;
    private string? _leftTriggerRouteActivatorDeviceGuid;
    private string? _leftTriggerRouteActivatorMode;
    private string? _leftTriggerRouteMode;
    private string? _leftTriggerRouteScale;
    private string? _leftTriggerRouteSource;
    private string? _leftTriggerSensitivityCurve;
    /// <summary>
    /// The only field whose property has no write-through. Edits to Model3DAppearances stay in this
    /// view model and never reach CurrentPadSetting, whatever _loadingPadSetting holds.
    /// </summary>
    private string? _model3DAppearances;
    private string? _motionGrip;
    private string? _motionSteerInnerDz;
    private string? _motionSteerOrientIndex;
    private string? _motionSteerOuterDz;
    private string? _pointerFpsSpeed;
    private string? _pointerMode;
    private string? _rightAntiDeadZoneX;
    private string? _rightAntiDeadZoneY;
    private string? _rightCenterOffsetX;
    private string? _rightCenterOffsetY;
    private string? _rightDeadZoneX;
    private string? _rightDeadZoneY;
    private string? _rightLinear;
    private string? _rightMaxRangeX;
    private string? _rightMaxRangeY;
    private string? _rightMotorStrength;
    private string? _rightSensitivityCurveX;
    private string? _rightSensitivityCurveY;
    private string? _rightTriggerAntiDeadZone;
    private string? _rightTriggerDeadZone;
    private string? _rightTriggerMaxRange;
    private string? _rightTriggerRouteActivator;
    private string? _rightTriggerRouteActivatorDeviceGuid;
    private string? _rightTriggerRouteActivatorMode;
    private string? _rightTriggerRouteMode;
    private string? _rightTriggerRouteScale;
    private string? _rightTriggerRouteSource;
    private string? _rightTriggerSensitivityCurve;
    private string? _steeringAngleRumbleAxis;
    private string? _steeringAngleRumbleDeadzone;
    private string? _steeringAngleRumbleEnabled;
    private string? _steeringAngleRumbleMotor;
    private string? _steeringAngleRumbleStrength;
    private string? _steeringLockATResistanceEnabled;
    private string? _steeringLockLightbarColor;
    private string? _steeringLockLightbarColorSource;
    private string? _steeringLockLightbarEnabled;
    private string? _steeringLockLightbarFadeMs;
    private string? _steeringLockLightbarHoldMs;
    private string? _steeringLockLightbarPaletteCsv;
    private string? _steeringLockPulseMs;
    private string? _steeringLockRumbleEnabled;
    private string? _steeringLockTriggerVibEnabled;
    private string? _swapMotors;
    private string? _triggerRumbleFold;
    private string? _wheelAutoCenter;
    private string? _wheelRotationRange;
    private string? _wheelRotationRangeEnabled;
    private string? _wheelRpmLeds;

    public string? AtVibrationToImpulse
    {
        // The getters read only the view model's copy, so it can differ from the PadSetting. For
        // example, text typed while CurrentPadSetting is null shows on the page but is stored
        // nowhere else. The next LoadPadSettingValues call replaces it.
        get => _atVibrationToImpulse;
        // Every write-through setter here has this shape. SetProperty stores the value, and its
        // bool result gates the rest, so an assignment it reports as unchanged writes nothing. The
        // _loadingPadSetting check stops a load from pushing loaded text back out. The "is { } ps"
        // pattern skips the write when nothing is selected and reads CurrentPadSetting once.
        // Example: typing "2" with a PadSetting selected and the flag clear leaves both the field
        // and ps.AtVibrationToImpulse at "2". With no selection, only the field holds "2".
        set { if (SetProperty(ref _atVibrationToImpulse, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.AtVibrationToImpulse = value; }
    }

    public string? AudioRumbleCutoffHz
    {
        get => _audioRumbleCutoffHz;
        // The text is stored and forwarded as typed. This setter does no number parsing and no
        // range check, so a value such as "abc" reaches the PadSetting unchanged. How such text is
        // handled depends entirely on whatever later reads that member.
        set { if (SetProperty(ref _audioRumbleCutoffHz, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.AudioRumbleCutoffHz = value; }
    }

    public string? AudioRumbleEnabled
    {
        get => _audioRumbleEnabled;
        // This value reads like a switch but is a string like every other value here. "true",
        // "True" and "1" are three different strings, and each is forwarded as given. Null and ""
        // are also different values, and both are written through when assigned.
        set { if (SetProperty(ref _audioRumbleEnabled, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.AudioRumbleEnabled = value; }
    }

    public string? AudioRumbleLeftMotor
    {
        get => _audioRumbleLeftMotor;
        // The two motor values and the two trigger values go to four separate PadSetting members.
        // Changing the left motor leaves the right motor and both trigger values as they were, in
        // the view model and in the PadSetting alike.
        set { if (SetProperty(ref _audioRumbleLeftMotor, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.AudioRumbleLeftMotor = value; }
    }

    public string? AudioRumbleLeftTrigger
    {
        get => _audioRumbleLeftTrigger;
        set { if (SetProperty(ref _audioRumbleLeftTrigger, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.AudioRumbleLeftTrigger = value; }
    }

    public string? AudioRumbleRightMotor
    {
        get => _audioRumbleRightMotor;
        set { if (SetProperty(ref _audioRumbleRightMotor, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.AudioRumbleRightMotor = value; }
    }

    public string? AudioRumbleRightTrigger
    {
        get => _audioRumbleRightTrigger;
        set { if (SetProperty(ref _audioRumbleRightTrigger, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.AudioRumbleRightTrigger = value; }
    }

    public string? AudioRumbleSensitivity
    {
        get => _audioRumbleSensitivity;
        set { if (SetProperty(ref _audioRumbleSensitivity, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.AudioRumbleSensitivity = value; }
    }

    public string? AudioRumbleTriggersCutoffHz
    {
        get => _audioRumbleTriggersCutoffHz;
        // The Triggers cutoff, enable and sensitivity values are members of their own, apart from
        // AudioRumbleCutoffHz, AudioRumbleEnabled and AudioRumbleSensitivity. Editing one set
        // never writes to the other, so the two sets can hold different text.
        set { if (SetProperty(ref _audioRumbleTriggersCutoffHz, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.AudioRumbleTriggersCutoffHz = value; }
    }

    public string? AudioRumbleTriggersEnabled
    {
        get => _audioRumbleTriggersEnabled;
        set { if (SetProperty(ref _audioRumbleTriggersEnabled, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.AudioRumbleTriggersEnabled = value; }
    }

    public string? AudioRumbleTriggersSensitivity
    {
        get => _audioRumbleTriggersSensitivity;
        set { if (SetProperty(ref _audioRumbleTriggersSensitivity, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.AudioRumbleTriggersSensitivity = value; }
    }

    public string? ConstantForceEnabled
    {
        get => _constantForceEnabled;
        // The enable value and the X and Y values are written to separate members. Changing this
        // one therefore neither clears nor resets ConstantForceX or ConstantForceY. They keep
        // their text in the view model and in the PadSetting, so switching back restores the
        // earlier values.
        set { if (SetProperty(ref _constantForceEnabled, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.ConstantForceEnabled = value; }
    }

    public string? ConstantForceX
    {
        get => _constantForceX;
        set { if (SetProperty(ref _constantForceX, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.ConstantForceX = value; }
    }

    public string? ConstantForceY
    {
        get => _constantForceY;
        set { if (SetProperty(ref _constantForceY, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.ConstantForceY = value; }
    }

    public string? ConstantTriggerForceEnabled
    {
        get => _constantTriggerForceEnabled;
        // This works like ConstantForceEnabled. A change here writes only this member, and
        // ConstantTriggerForceLeft and ConstantTriggerForceRight stay as they were.
        set { if (SetProperty(ref _constantTriggerForceEnabled, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.ConstantTriggerForceEnabled = value; }
    }

    public string? ConstantTriggerForceLeft
    {
        get => _constantTriggerForceLeft;
        set { if (SetProperty(ref _constantTriggerForceLeft, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.ConstantTriggerForceLeft = value; }
    }

    public string? ConstantTriggerForceRight
    {
        get => _constantTriggerForceRight;
        set { if (SetProperty(ref _constantTriggerForceRight, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.ConstantTriggerForceRight = value; }
    }

    public string? FalconBraceButton
    {
        get => _falconBraceButton;
        // A button choice is stored as text, just like the numeric values. Whatever string names
        // the button is passed through unchanged, with no lookup or validation in this setter.
        set { if (SetProperty(ref _falconBraceButton, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.FalconBraceButton = value; }
    }

    public string? FalconFeel
    {
        get => _falconFeel;
        set { if (SetProperty(ref _falconFeel, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.FalconFeel = value; }
    }

    public string? FalconForceCap
    {
        get => _falconForceCap;
        // The cap is forwarded on its own. Nothing in this file applies it to FalconKick,
        // FalconShake, FalconSpring or the other Falcon values, and each of those setters writes
        // only its own member.
        set { if (SetProperty(ref _falconForceCap, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.FalconForceCap = value; }
    }

    public string? FalconGravity
    {
        get => _falconGravity;
        set { if (SetProperty(ref _falconGravity, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.FalconGravity = value; }
    }

    public string? FalconKick
    {
        get => _falconKick;
        set { if (SetProperty(ref _falconKick, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.FalconKick = value; }
    }

    public string? FalconKickButton
    {
        get => _falconKickButton;
        set { if (SetProperty(ref _falconKickButton, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.FalconKickButton = value; }
    }

    public string? FalconPreloadButton
    {
        get => _falconPreloadButton;
        set { if (SetProperty(ref _falconPreloadButton, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.FalconPreloadButton = value; }
    }

    public string? FalconShake
    {
        get => _falconShake;
        set { if (SetProperty(ref _falconShake, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.FalconShake = value; }
    }

    public string? FalconSpring
    {
        get => _falconSpring;
        set { if (SetProperty(ref _falconSpring, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.FalconSpring = value; }
    }

    public string? FlickCountsPer360
    {
        get => _flickCountsPer360;
        // The text is forwarded as typed. For example, "1000" is stored as a four-character
        // string, not a number, so "1000" and "1000.0" are different values to this setter and are
        // both written through.
        set { if (SetProperty(ref _flickCountsPer360, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.FlickCountsPer360 = value; }
    }

    public string? FlickForwardDeadzone
    {
        get => _flickForwardDeadzone;
        set { if (SetProperty(ref _flickForwardDeadzone, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.FlickForwardDeadzone = value; }
    }

    public string? FlickOnEngage
    {
        get => _flickOnEngage;
        // The value goes straight into FlickOnEngage. The other Flick values are not read or
        // adjusted when it changes.
        set { if (SetProperty(ref _flickOnEngage, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.FlickOnEngage = value; }
    }

    public string? FlickRotationOffset
    {
        get => _flickRotationOffset;
        set { if (SetProperty(ref _flickRotationOffset, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.FlickRotationOffset = value; }
    }

    public string? FlickSmoothing
    {
        get => _flickSmoothing;
        set { if (SetProperty(ref _flickSmoothing, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.FlickSmoothing = value; }
    }

    public string? FlickSnapMode
    {
        get => _flickSnapMode;
        // The mode and its strength are separate members. Choosing a mode neither fills in nor
        // clears FlickSnapStrength, so a strength entered under one mode stays in the PadSetting
        // after the mode changes.
        set { if (SetProperty(ref _flickSnapMode, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.FlickSnapMode = value; }
    }

    public string? FlickSnapStrength
    {
        get => _flickSnapStrength;
        set { if (SetProperty(ref _flickSnapStrength, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.FlickSnapStrength = value; }
    }

    public string? FlickThreshold
    {
        get => _flickThreshold;
        set { if (SetProperty(ref _flickThreshold, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.FlickThreshold = value; }
    }

    public string? FlickTime
    {
        get => _flickTime;
        // This setter works like the others above. FlickTime and FlickThreshold are written
        // independently, and nothing here compares the two.
        set { if (SetProperty(ref _flickTime, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.FlickTime = value; }
    }

    /// <summary>Held by <see cref="PadSetting.ForceOverall"/>.</summary>
    public string? ForceOverallGain
    {
        get => _forceOverallGain;
        // This is one of two setters whose PadSetting member has a different name from the
        // property; the other is WheelRotationRangeEnabled. Renaming either side means changing
        // this setter and the matching assignment in LoadPadSettingValues together. Otherwise
        // edits and loads would use different members.
        set { if (SetProperty(ref _forceOverallGain, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.ForceOverall = value; }
    }

    public string? GyroAcceleration
    {
        get => _gyroAcceleration;
        set { if (SetProperty(ref _gyroAcceleration, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.GyroAcceleration = value; }
    }

    public string? GyroAimEngageButton
    {
        get => _gyroAimEngageButton;
        // The engage button, its device and its mode are three separate members. Changing the
        // button leaves GyroAimEngageDeviceGuid and GyroAimEngageMode as they were, so the earlier
        // device text stays paired with the new button until it is edited too.
        set { if (SetProperty(ref _gyroAimEngageButton, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.GyroAimEngageButton = value; }
    }

    public string? GyroAimEngageDeviceGuid
    {
        get => _gyroAimEngageDeviceGuid;
        // The device identifier is held as text, not as a Guid. No parsing happens here, so the
        // string is forwarded character for character whatever its form. Assigning null writes
        // null into the PadSetting.
        set { if (SetProperty(ref _gyroAimEngageDeviceGuid, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.GyroAimEngageDeviceGuid = value; }
    }

    public string? GyroAimEngageMode
    {
        get => _gyroAimEngageMode;
        set { if (SetProperty(ref _gyroAimEngageMode, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.GyroAimEngageMode = value; }
    }

    public string? GyroApplyTuningToPassthrough
    {
        get => _gyroApplyTuningToPassthrough;
        set { if (SetProperty(ref _gyroApplyTuningToPassthrough, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.GyroApplyTuningToPassthrough = value; }
    }

    public string? GyroCompassYaw
    {
        get => _gyroCompassYaw;
        set { if (SetProperty(ref _gyroCompassYaw, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.GyroCompassYaw = value; }
    }

    public string? GyroDeadZoneDegPerSec
    {
        get => _gyroDeadZoneDegPerSec;
        set { if (SetProperty(ref _gyroDeadZoneDegPerSec, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.GyroDeadZoneDegPerSec = value; }
    }

    public string? GyroEasyAimStickThreshold
    {
        get => _gyroEasyAimStickThreshold;
        set { if (SetProperty(ref _gyroEasyAimStickThreshold, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.GyroEasyAimStickThreshold = value; }
    }

    public string? GyroEngageStickDirection
    {
        get => _gyroEngageStickDirection;
        // Stick direction and stick side are independent members. Each setter forwards only its
        // own value, so one can be set while the other stays null.
        set { if (SetProperty(ref _gyroEngageStickDirection, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.GyroEngageStickDirection = value; }
    }

    public string? GyroEngageStickSide
    {
        get => _gyroEngageStickSide;
        set { if (SetProperty(ref _gyroEngageStickSide, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.GyroEngageStickSide = value; }
    }

    public string? GyroInvertPitch
    {
        get => _gyroInvertPitch;
        // Each axis has its own invert value, stored as a separate string. A change here writes
        // only GyroInvertPitch, and the roll and yaw values keep their text.
        set { if (SetProperty(ref _gyroInvertPitch, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.GyroInvertPitch = value; }
    }

    public string? GyroInvertRoll
    {
        get => _gyroInvertRoll;
        set { if (SetProperty(ref _gyroInvertRoll, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.GyroInvertRoll = value; }
    }

    public string? GyroInvertYaw
    {
        get => _gyroInvertYaw;
        set { if (SetProperty(ref _gyroInvertYaw, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.GyroInvertYaw = value; }
    }

    public string? GyroOutputCurve
    {
        get => _gyroOutputCurve;
        set { if (SetProperty(ref _gyroOutputCurve, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.GyroOutputCurve = value; }
    }

    public string? GyroPlayerSpaceYawRelaxFactor
    {
        get => _gyroPlayerSpaceYawRelaxFactor;
        set { if (SetProperty(ref _gyroPlayerSpaceYawRelaxFactor, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.GyroPlayerSpaceYawRelaxFactor = value; }
    }

    public string? GyroRealWorldCalibration
    {
        get => _gyroRealWorldCalibration;
        set { if (SetProperty(ref _gyroRealWorldCalibration, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.GyroRealWorldCalibration = value; }
    }

    public string? GyroSensitivityH
    {
        get => _gyroSensitivityH;
        // The horizontal and vertical sensitivities are stored separately, and
        // GyroSensitivityUnits is a third member. Changing the units writes only that member and
        // leaves the two sensitivity texts exactly as typed.
        set { if (SetProperty(ref _gyroSensitivityH, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.GyroSensitivityH = value; }
    }

    public string? GyroSensitivityUnits
    {
        get => _gyroSensitivityUnits;
        set { if (SetProperty(ref _gyroSensitivityUnits, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.GyroSensitivityUnits = value; }
    }

    public string? GyroSensitivityV
    {
        get => _gyroSensitivityV;
        set { if (SetProperty(ref _gyroSensitivityV, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.GyroSensitivityV = value; }
    }

    public string? GyroSimulation
    {
        get => _gyroSimulation;
        // The simulation value and GyroSimulationSmoothingMs are separate members. Neither setter
        // reads the other, and each is forwarded as given.
        set { if (SetProperty(ref _gyroSimulation, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.GyroSimulation = value; }
    }

    public string? GyroSimulationSmoothingMs
    {
        get => _gyroSimulationSmoothingMs;
        set { if (SetProperty(ref _gyroSimulationSmoothingMs, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.GyroSimulationSmoothingMs = value; }
    }

    public string? GyroSmoothingAlpha
    {
        get => _gyroSmoothingAlpha;
        // Alpha, threshold and window are three separate members. None of these setters works one
        // out from another, so all three must be entered on their own.
        set { if (SetProperty(ref _gyroSmoothingAlpha, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.GyroSmoothingAlpha = value; }
    }

    public string? GyroSmoothingThresholdDegPerSec
    {
        get => _gyroSmoothingThresholdDegPerSec;
        set { if (SetProperty(ref _gyroSmoothingThresholdDegPerSec, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.GyroSmoothingThresholdDegPerSec = value; }
    }

    public string? GyroSmoothingWindowMs
    {
        get => _gyroSmoothingWindowMs;
        set { if (SetProperty(ref _gyroSmoothingWindowMs, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.GyroSmoothingWindowMs = value; }
    }

    public string? GyroSpace
    {
        get => _gyroSpace;
        // The text is forwarded as given. GyroPlayerSpaceYawRelaxFactor and
        // GyroWorldSpaceSideReductionThreshold keep their values when this changes, whatever text
        // is chosen here.
        set { if (SetProperty(ref _gyroSpace, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.GyroSpace = value; }
    }

    public string? GyroTighteningThresholdDegPerSec
    {
        get => _gyroTighteningThresholdDegPerSec;
        set { if (SetProperty(ref _gyroTighteningThresholdDegPerSec, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.GyroTighteningThresholdDegPerSec = value; }
    }

    public string? GyroTiltInnerDz
    {
        get => _gyroTiltInnerDz;
        set { if (SetProperty(ref _gyroTiltInnerDz, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.GyroTiltInnerDz = value; }
    }

    public string? GyroTiltRangeDeg
    {
        get => _gyroTiltRangeDeg;
        set { if (SetProperty(ref _gyroTiltRangeDeg, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.GyroTiltRangeDeg = value; }
    }

    public string? GyroWorldSpaceSideReductionThreshold
    {
        get => _gyroWorldSpaceSideReductionThreshold;
        set { if (SetProperty(ref _gyroWorldSpaceSideReductionThreshold, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.GyroWorldSpaceSideReductionThreshold = value; }
    }

    public string? ImpulseLeftStrength
    {
        get => _impulseLeftStrength;
        // The left, right and overall impulse values are written independently.
        // ImpulseSwapTriggers writes only its own member, so it does not exchange the left and
        // right strengths stored in these fields.
        set { if (SetProperty(ref _impulseLeftStrength, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.ImpulseLeftStrength = value; }
    }

    public string? ImpulseOverallGain
    {
        get => _impulseOverallGain;
        set { if (SetProperty(ref _impulseOverallGain, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.ImpulseOverallGain = value; }
    }

    public string? ImpulseRightStrength
    {
        get => _impulseRightStrength;
        set { if (SetProperty(ref _impulseRightStrength, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.ImpulseRightStrength = value; }
    }

    public string? ImpulseSwapTriggers
    {
        get => _impulseSwapTriggers;
        set { if (SetProperty(ref _impulseSwapTriggers, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.ImpulseSwapTriggers = value; }
    }

    public string? IrSensorBarCompPercent
    {
        get => _irSensorBarCompPercent;
        // Percent values are plain text as well. "50" and "50%" are different strings, either one
        // is forwarded as given, and no bounds such as 0 to 100 are checked here.
        set { if (SetProperty(ref _irSensorBarCompPercent, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.IrSensorBarCompPercent = value; }
    }

    public string? IrSensorBarPos
    {
        get => _irSensorBarPos;
        set { if (SetProperty(ref _irSensorBarPos, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.IrSensorBarPos = value; }
    }

    public string? IrSmoothingPercent
    {
        get => _irSmoothingPercent;
        set { if (SetProperty(ref _irSmoothingPercent, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.IrSmoothingPercent = value; }
    }

    public string? LeftAntiDeadZoneX
    {
        get => _leftAntiDeadZoneX;
        // Each stick setting has separate X and Y members, so editing X never copies to Y. Making
        // both axes match takes two assignments, and each one writes through on its own.
        set { if (SetProperty(ref _leftAntiDeadZoneX, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.LeftAntiDeadZoneX = value; }
    }

    public string? LeftAntiDeadZoneY
    {
        get => _leftAntiDeadZoneY;
        set { if (SetProperty(ref _leftAntiDeadZoneY, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.LeftAntiDeadZoneY = value; }
    }

    public string? LeftCenterOffsetX
    {
        get => _leftCenterOffsetX;
        // The center offset goes to its own member. The dead zone, anti dead zone and max range
        // values for the same axis are not adjusted when it changes.
        set { if (SetProperty(ref _leftCenterOffsetX, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.LeftCenterOffsetX = value; }
    }

    public string? LeftCenterOffsetY
    {
        get => _leftCenterOffsetY;
        set { if (SetProperty(ref _leftCenterOffsetY, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.LeftCenterOffsetY = value; }
    }

    public string? LeftDeadZoneX
    {
        get => _leftDeadZoneX;
        set { if (SetProperty(ref _leftDeadZoneX, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.LeftDeadZoneX = value; }
    }

    public string? LeftDeadZoneY
    {
        get => _leftDeadZoneY;
        set { if (SetProperty(ref _leftDeadZoneY, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.LeftDeadZoneY = value; }
    }

    public string? LeftLinear
    {
        get => _leftLinear;
        // The value is forwarded as text to LeftLinear only. The sensitivity curves are separate
        // members and keep their text whatever this holds.
        set { if (SetProperty(ref _leftLinear, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.LeftLinear = value; }
    }

    public string? LeftMaxRangeX
    {
        get => _leftMaxRangeX;
        set { if (SetProperty(ref _leftMaxRangeX, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.LeftMaxRangeX = value; }
    }

    public string? LeftMaxRangeY
    {
        get => _leftMaxRangeY;
        set { if (SetProperty(ref _leftMaxRangeY, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.LeftMaxRangeY = value; }
    }

    public string? LeftMotorStrength
    {
        get => _leftMotorStrength;
        // The left and right motor strengths are separate members. SwapMotors is a third member
        // and does not exchange the two texts held here.
        set { if (SetProperty(ref _leftMotorStrength, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.LeftMotorStrength = value; }
    }

    public string? LeftSensitivityCurveX
    {
        get => _leftSensitivityCurveX;
        set { if (SetProperty(ref _leftSensitivityCurveX, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.LeftSensitivityCurveX = value; }
    }

    public string? LeftSensitivityCurveY
    {
        get => _leftSensitivityCurveY;
        set { if (SetProperty(ref _leftSensitivityCurveY, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.LeftSensitivityCurveY = value; }
    }

    public string? LeftTriggerAntiDeadZone
    {
        get => _leftTriggerAntiDeadZone;
        set { if (SetProperty(ref _leftTriggerAntiDeadZone, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.LeftTriggerAntiDeadZone = value; }
    }

    public string? LeftTriggerDeadZone
    {
        get => _leftTriggerDeadZone;
        set { if (SetProperty(ref _leftTriggerDeadZone, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.LeftTriggerDeadZone = value; }
    }

    public string? LeftTriggerMaxRange
    {
        get => _leftTriggerMaxRange;
        set { if (SetProperty(ref _leftTriggerMaxRange, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.LeftTriggerMaxRange = value; }
    }

    public string? LeftTriggerRouteActivator
    {
        get => _leftTriggerRouteActivator;
        // The route activator, its device and its activator mode are separate members. None of
        // them depends on LeftTriggerRouteMode in this file, and the right trigger has its own
        // matching set of members.
        set { if (SetProperty(ref _leftTriggerRouteActivator, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.LeftTriggerRouteActivator = value; }
    }

    public string? LeftTriggerRouteActivatorDeviceGuid
    {
        get => _leftTriggerRouteActivatorDeviceGuid;
        // This device identifier is also plain text. It is not parsed or matched against any
        // device here, and an empty string is forwarded just like any other value.
        set { if (SetProperty(ref _leftTriggerRouteActivatorDeviceGuid, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.LeftTriggerRouteActivatorDeviceGuid = value; }
    }

    public string? LeftTriggerRouteActivatorMode
    {
        get => _leftTriggerRouteActivatorMode;
        set { if (SetProperty(ref _leftTriggerRouteActivatorMode, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.LeftTriggerRouteActivatorMode = value; }
    }

    public string? LeftTriggerRouteMode
    {
        get => _leftTriggerRouteMode;
        set { if (SetProperty(ref _leftTriggerRouteMode, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.LeftTriggerRouteMode = value; }
    }

    public string? LeftTriggerRouteScale
    {
        get => _leftTriggerRouteScale;
        set { if (SetProperty(ref _leftTriggerRouteScale, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.LeftTriggerRouteScale = value; }
    }

    public string? LeftTriggerRouteSource
    {
        get => _leftTriggerRouteSource;
        set { if (SetProperty(ref _leftTriggerRouteSource, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.LeftTriggerRouteSource = value; }
    }

    public string? LeftTriggerSensitivityCurve
    {
        get => _leftTriggerSensitivityCurve;
        // The curve arrives as one string and is stored whole. Any change, however small, replaces
        // the entire value in the PadSetting.
        set { if (SetProperty(ref _leftTriggerSensitivityCurve, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.LeftTriggerSensitivityCurve = value; }
    }

    /// <summary>The slot's 3D model appearance; kept with the slot, not the device.</summary>
    public string? Model3DAppearances { get => _model3DAppearances; set => SetProperty(ref _model3DAppearances, value); }

    public string? MotionGrip
    {
        get => _motionGrip;
        // Forwarded as given. MotionGrip is not read by any of the MotionSteer setters in this
        // file.
        set { if (SetProperty(ref _motionGrip, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.MotionGrip = value; }
    }

    public string? MotionSteerInnerDz
    {
        get => _motionSteerInnerDz;
        // The inner and outer values are separate members. Nothing here checks that one is below
        // the other, so any pair of strings is stored.
        set { if (SetProperty(ref _motionSteerInnerDz, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.MotionSteerInnerDz = value; }
    }

    public string? MotionSteerOrientIndex
    {
        get => _motionSteerOrientIndex;
        // This index is held as text and is not checked against any list or bound in this setter.
        set { if (SetProperty(ref _motionSteerOrientIndex, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.MotionSteerOrientIndex = value; }
    }

    public string? MotionSteerOuterDz
    {
        get => _motionSteerOuterDz;
        set { if (SetProperty(ref _motionSteerOuterDz, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.MotionSteerOuterDz = value; }
    }

    public string? PointerFpsSpeed
    {
        get => _pointerFpsSpeed;
        // The speed and PointerMode are independent members. A change to either writes only that
        // member.
        set { if (SetProperty(ref _pointerFpsSpeed, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.PointerFpsSpeed = value; }
    }

    public string? PointerMode
    {
        get => _pointerMode;
        set { if (SetProperty(ref _pointerMode, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.PointerMode = value; }
    }

    public string? RightAntiDeadZoneX
    {
        get => _rightAntiDeadZoneX;
        // The right stick members mirror the left stick's one for one, but they are distinct
        // PadSetting members. Edits to the left stick never change right-stick values, and the
        // reverse holds too.
        set { if (SetProperty(ref _rightAntiDeadZoneX, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.RightAntiDeadZoneX = value; }
    }

    public string? RightAntiDeadZoneY
    {
        get => _rightAntiDeadZoneY;
        set { if (SetProperty(ref _rightAntiDeadZoneY, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.RightAntiDeadZoneY = value; }
    }

    public string? RightCenterOffsetX
    {
        get => _rightCenterOffsetX;
        set { if (SetProperty(ref _rightCenterOffsetX, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.RightCenterOffsetX = value; }
    }

    public string? RightCenterOffsetY
    {
        get => _rightCenterOffsetY;
        set { if (SetProperty(ref _rightCenterOffsetY, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.RightCenterOffsetY = value; }
    }

    public string? RightDeadZoneX
    {
        get => _rightDeadZoneX;
        set { if (SetProperty(ref _rightDeadZoneX, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.RightDeadZoneX = value; }
    }

    public string? RightDeadZoneY
    {
        get => _rightDeadZoneY;
        set { if (SetProperty(ref _rightDeadZoneY, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.RightDeadZoneY = value; }
    }

    public string? RightLinear
    {
        get => _rightLinear;
        set { if (SetProperty(ref _rightLinear, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.RightLinear = value; }
    }

    public string? RightMaxRangeX
    {
        get => _rightMaxRangeX;
        set { if (SetProperty(ref _rightMaxRangeX, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.RightMaxRangeX = value; }
    }

    public string? RightMaxRangeY
    {
        get => _rightMaxRangeY;
        set { if (SetProperty(ref _rightMaxRangeY, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.RightMaxRangeY = value; }
    }

    public string? RightMotorStrength
    {
        get => _rightMotorStrength;
        set { if (SetProperty(ref _rightMotorStrength, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.RightMotorStrength = value; }
    }

    public string? RightSensitivityCurveX
    {
        get => _rightSensitivityCurveX;
        set { if (SetProperty(ref _rightSensitivityCurveX, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.RightSensitivityCurveX = value; }
    }

    public string? RightSensitivityCurveY
    {
        get => _rightSensitivityCurveY;
        set { if (SetProperty(ref _rightSensitivityCurveY, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.RightSensitivityCurveY = value; }
    }

    public string? RightTriggerAntiDeadZone
    {
        get => _rightTriggerAntiDeadZone;
        // The right trigger's dead zone, anti dead zone and max range are separate members,
        // written independently of the left trigger's.
        set { if (SetProperty(ref _rightTriggerAntiDeadZone, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.RightTriggerAntiDeadZone = value; }
    }

    public string? RightTriggerDeadZone
    {
        get => _rightTriggerDeadZone;
        set { if (SetProperty(ref _rightTriggerDeadZone, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.RightTriggerDeadZone = value; }
    }

    public string? RightTriggerMaxRange
    {
        get => _rightTriggerMaxRange;
        set { if (SetProperty(ref _rightTriggerMaxRange, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.RightTriggerMaxRange = value; }
    }

    public string? RightTriggerRouteActivator
    {
        get => _rightTriggerRouteActivator;
        // This is the right trigger's own activator member, separate from
        // LeftTriggerRouteActivator. The same text can be set on both triggers without either
        // write affecting the other.
        set { if (SetProperty(ref _rightTriggerRouteActivator, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.RightTriggerRouteActivator = value; }
    }

    public string? RightTriggerRouteActivatorDeviceGuid
    {
        get => _rightTriggerRouteActivatorDeviceGuid;
        set { if (SetProperty(ref _rightTriggerRouteActivatorDeviceGuid, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.RightTriggerRouteActivatorDeviceGuid = value; }
    }

    public string? RightTriggerRouteActivatorMode
    {
        get => _rightTriggerRouteActivatorMode;
        set { if (SetProperty(ref _rightTriggerRouteActivatorMode, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.RightTriggerRouteActivatorMode = value; }
    }

    public string? RightTriggerRouteMode
    {
        get => _rightTriggerRouteMode;
        set { if (SetProperty(ref _rightTriggerRouteMode, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.RightTriggerRouteMode = value; }
    }

    public string? RightTriggerRouteScale
    {
        get => _rightTriggerRouteScale;
        set { if (SetProperty(ref _rightTriggerRouteScale, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.RightTriggerRouteScale = value; }
    }

    public string? RightTriggerRouteSource
    {
        get => _rightTriggerRouteSource;
        set { if (SetProperty(ref _rightTriggerRouteSource, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.RightTriggerRouteSource = value; }
    }

    public string? RightTriggerSensitivityCurve
    {
        get => _rightTriggerSensitivityCurve;
        set { if (SetProperty(ref _rightTriggerSensitivityCurve, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.RightTriggerSensitivityCurve = value; }
    }

    public string? SteeringAngleRumbleAxis
    {
        get => _steeringAngleRumbleAxis;
        // The axis text is forwarded unchanged. The dead zone, motor and strength members are
        // untouched when it changes.
        set { if (SetProperty(ref _steeringAngleRumbleAxis, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.SteeringAngleRumbleAxis = value; }
    }

    public string? SteeringAngleRumbleDeadzone
    {
        get => _steeringAngleRumbleDeadzone;
        set { if (SetProperty(ref _steeringAngleRumbleDeadzone, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.SteeringAngleRumbleDeadzone = value; }
    }

    public string? SteeringAngleRumbleEnabled
    {
        get => _steeringAngleRumbleEnabled;
        // Switching this off leaves the axis, dead zone, motor and strength in place, in the view
        // model and in the PadSetting. Switching it back on therefore finds the earlier values
        // still set.
        set { if (SetProperty(ref _steeringAngleRumbleEnabled, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.SteeringAngleRumbleEnabled = value; }
    }

    public string? SteeringAngleRumbleMotor
    {
        get => _steeringAngleRumbleMotor;
        set { if (SetProperty(ref _steeringAngleRumbleMotor, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.SteeringAngleRumbleMotor = value; }
    }

    public string? SteeringAngleRumbleStrength
    {
        get => _steeringAngleRumbleStrength;
        set { if (SetProperty(ref _steeringAngleRumbleStrength, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.SteeringAngleRumbleStrength = value; }
    }

    public string? SteeringLockATResistanceEnabled
    {
        get => _steeringLockATResistanceEnabled;
        set { if (SetProperty(ref _steeringLockATResistanceEnabled, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.SteeringLockATResistanceEnabled = value; }
    }

    public string? SteeringLockLightbarColor
    {
        get => _steeringLockLightbarColor;
        // Color and color source are separate members. Choosing a source does not clear a color
        // already entered, so both stay in the PadSetting.
        set { if (SetProperty(ref _steeringLockLightbarColor, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.SteeringLockLightbarColor = value; }
    }

    public string? SteeringLockLightbarColorSource
    {
        get => _steeringLockLightbarColorSource;
        set { if (SetProperty(ref _steeringLockLightbarColorSource, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.SteeringLockLightbarColorSource = value; }
    }

    public string? SteeringLockLightbarEnabled
    {
        get => _steeringLockLightbarEnabled;
        set { if (SetProperty(ref _steeringLockLightbarEnabled, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.SteeringLockLightbarEnabled = value; }
    }

    public string? SteeringLockLightbarFadeMs
    {
        get => _steeringLockLightbarFadeMs;
        // The fade and hold values are separate strings forwarded as typed. For example, "250" is
        // stored as text, with no unit conversion here.
        set { if (SetProperty(ref _steeringLockLightbarFadeMs, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.SteeringLockLightbarFadeMs = value; }
    }

    public string? SteeringLockLightbarHoldMs
    {
        get => _steeringLockLightbarHoldMs;
        set { if (SetProperty(ref _steeringLockLightbarHoldMs, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.SteeringLockLightbarHoldMs = value; }
    }

    public string? SteeringLockLightbarPaletteCsv
    {
        get => _steeringLockLightbarPaletteCsv;
        // The palette is one string stored whole. Changing any part of it means assigning the full
        // new text, and that text replaces the old value in the PadSetting.
        set { if (SetProperty(ref _steeringLockLightbarPaletteCsv, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.SteeringLockLightbarPaletteCsv = value; }
    }

    public string? SteeringLockPulseMs
    {
        get => _steeringLockPulseMs;
        set { if (SetProperty(ref _steeringLockPulseMs, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.SteeringLockPulseMs = value; }
    }

    public string? SteeringLockRumbleEnabled
    {
        get => _steeringLockRumbleEnabled;
        // The rumble, trigger vibration and resistance enable values for the steering lock are
        // three separate members. Each setter writes only its own.
        set { if (SetProperty(ref _steeringLockRumbleEnabled, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.SteeringLockRumbleEnabled = value; }
    }

    public string? SteeringLockTriggerVibEnabled
    {
        get => _steeringLockTriggerVibEnabled;
        set { if (SetProperty(ref _steeringLockTriggerVibEnabled, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.SteeringLockTriggerVibEnabled = value; }
    }

    public string? SwapMotors
    {
        get => _swapMotors;
        // SwapMotors writes only its own member. LeftMotorStrength and RightMotorStrength keep
        // their own text whatever it holds.
        set { if (SetProperty(ref _swapMotors, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.SwapMotors = value; }
    }

    public string? TriggerRumbleFold
    {
        get => _triggerRumbleFold;
        // The value is forwarded as given, with no parsing or check in this setter.
        set { if (SetProperty(ref _triggerRumbleFold, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.TriggerRumbleFold = value; }
    }

    public string? WheelAutoCenter
    {
        get => _wheelAutoCenter;
        set { if (SetProperty(ref _wheelAutoCenter, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.WheelAutoCenter = value; }
    }

    public string? WheelRotationRange
    {
        get => _wheelRotationRange;
        // The range text is forwarded as typed. WheelRotationRangeEnabled is a separate member, so
        // a range can be stored while that value is null or off.
        set { if (SetProperty(ref _wheelRotationRange, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.WheelRotationRange = value; }
    }

    /// <summary>Held by <see cref="PadSetting.RotationRangeEnabled"/>.</summary>
    public string? WheelRotationRangeEnabled
    {
        get => _wheelRotationRangeEnabled;
        // Changing this value writes only RotationRangeEnabled and leaves WheelRotationRange as it
        // was.
        set { if (SetProperty(ref _wheelRotationRangeEnabled, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.RotationRangeEnabled = value; }
    }

    public string? WheelRpmLeds
    {
        get => _wheelRpmLeds;
        // The value is forwarded as given. This is the last write-through setter, and
        // LoadPadSettingValues assigns it last as well.
        set { if (SetProperty(ref _wheelRpmLeds, value) && !_loadingPadSetting && CurrentPadSetting is { } ps) ps.WheelRpmLeds = value; }
    }

    /// <summary>Reads every tuning value from <paramref name="ps"/>; null clears them.</summary>
    private void LoadPadSettingValues(PadSetting? ps)
    {
        // Each assignment goes through the public setter, so each one raises a change notification
        // when the value differs. With _loadingPadSetting set, these calls only refresh the view.
        // With it clear, every changed value is also written into CurrentPadSetting, and that
        // matters when CurrentPadSetting is not ps.
        AtVibrationToImpulse = ps?.AtVibrationToImpulse;
        // When ps is null, ps?.X gives null for every member, so a null load blanks every one of
        // these properties instead of throwing. For example, loading null after a device whose
        // AudioRumbleCutoffHz was "120" leaves this field null.
        AudioRumbleCutoffHz = ps?.AudioRumbleCutoffHz;
        AudioRumbleEnabled = ps?.AudioRumbleEnabled;
        AudioRumbleLeftMotor = ps?.AudioRumbleLeftMotor;
        AudioRumbleLeftTrigger = ps?.AudioRumbleLeftTrigger;
        AudioRumbleRightMotor = ps?.AudioRumbleRightMotor;
        AudioRumbleRightTrigger = ps?.AudioRumbleRightTrigger;
        AudioRumbleSensitivity = ps?.AudioRumbleSensitivity;
        AudioRumbleTriggersCutoffHz = ps?.AudioRumbleTriggersCutoffHz;
        AudioRumbleTriggersEnabled = ps?.AudioRumbleTriggersEnabled;
        AudioRumbleTriggersSensitivity = ps?.AudioRumbleTriggersSensitivity;
        ConstantForceEnabled = ps?.ConstantForceEnabled;
        ConstantForceX = ps?.ConstantForceX;
        ConstantForceY = ps?.ConstantForceY;
        ConstantTriggerForceEnabled = ps?.ConstantTriggerForceEnabled;
        ConstantTriggerForceLeft = ps?.ConstantTriggerForceLeft;
        ConstantTriggerForceRight = ps?.ConstantTriggerForceRight;
        FalconBraceButton = ps?.FalconBraceButton;
        FalconFeel = ps?.FalconFeel;
        FalconForceCap = ps?.FalconForceCap;
        FalconGravity = ps?.FalconGravity;
        FalconKick = ps?.FalconKick;
        FalconKickButton = ps?.FalconKickButton;
        FalconPreloadButton = ps?.FalconPreloadButton;
        FalconShake = ps?.FalconShake;
        FalconSpring = ps?.FalconSpring;
        FlickCountsPer360 = ps?.FlickCountsPer360;
        FlickForwardDeadzone = ps?.FlickForwardDeadzone;
        FlickOnEngage = ps?.FlickOnEngage;
        FlickRotationOffset = ps?.FlickRotationOffset;
        FlickSmoothing = ps?.FlickSmoothing;
        FlickSnapMode = ps?.FlickSnapMode;
        FlickSnapStrength = ps?.FlickSnapStrength;
        FlickThreshold = ps?.FlickThreshold;
        FlickTime = ps?.FlickTime;
        // This reads ps.ForceOverall to mirror the name mapping in the ForceOverallGain setter, so
        // loading and editing use the same PadSetting member.
        ForceOverallGain = ps?.ForceOverall;
        GyroAcceleration = ps?.GyroAcceleration;
        GyroAimEngageButton = ps?.GyroAimEngageButton;
        GyroAimEngageDeviceGuid = ps?.GyroAimEngageDeviceGuid;
        GyroAimEngageMode = ps?.GyroAimEngageMode;
        GyroApplyTuningToPassthrough = ps?.GyroApplyTuningToPassthrough;
        GyroCompassYaw = ps?.GyroCompassYaw;
        GyroDeadZoneDegPerSec = ps?.GyroDeadZoneDegPerSec;
        GyroEasyAimStickThreshold = ps?.GyroEasyAimStickThreshold;
        GyroEngageStickDirection = ps?.GyroEngageStickDirection;
        GyroEngageStickSide = ps?.GyroEngageStickSide;
        GyroInvertPitch = ps?.GyroInvertPitch;
        GyroInvertRoll = ps?.GyroInvertRoll;
        GyroInvertYaw = ps?.GyroInvertYaw;
        GyroOutputCurve = ps?.GyroOutputCurve;
        GyroPlayerSpaceYawRelaxFactor = ps?.GyroPlayerSpaceYawRelaxFactor;
        GyroRealWorldCalibration = ps?.GyroRealWorldCalibration;
        GyroSensitivityH = ps?.GyroSensitivityH;
        GyroSensitivityUnits = ps?.GyroSensitivityUnits;
        GyroSensitivityV = ps?.GyroSensitivityV;
        GyroSimulation = ps?.GyroSimulation;
        GyroSimulationSmoothingMs = ps?.GyroSimulationSmoothingMs;
        GyroSmoothingAlpha = ps?.GyroSmoothingAlpha;
        GyroSmoothingThresholdDegPerSec = ps?.GyroSmoothingThresholdDegPerSec;
        GyroSmoothingWindowMs = ps?.GyroSmoothingWindowMs;
        GyroSpace = ps?.GyroSpace;
        GyroTighteningThresholdDegPerSec = ps?.GyroTighteningThresholdDegPerSec;
        GyroTiltInnerDz = ps?.GyroTiltInnerDz;
        GyroTiltRangeDeg = ps?.GyroTiltRangeDeg;
        GyroWorldSpaceSideReductionThreshold = ps?.GyroWorldSpaceSideReductionThreshold;
        ImpulseLeftStrength = ps?.ImpulseLeftStrength;
        ImpulseOverallGain = ps?.ImpulseOverallGain;
        ImpulseRightStrength = ps?.ImpulseRightStrength;
        ImpulseSwapTriggers = ps?.ImpulseSwapTriggers;
        IrSensorBarCompPercent = ps?.IrSensorBarCompPercent;
        IrSensorBarPos = ps?.IrSensorBarPos;
        IrSmoothingPercent = ps?.IrSmoothingPercent;
        // Stick values load one axis at a time. If the PadSetting holds an X value and a null Y,
        // the page shows X filled and Y empty.
        LeftAntiDeadZoneX = ps?.LeftAntiDeadZoneX;
        LeftAntiDeadZoneY = ps?.LeftAntiDeadZoneY;
        LeftCenterOffsetX = ps?.LeftCenterOffsetX;
        LeftCenterOffsetY = ps?.LeftCenterOffsetY;
        LeftDeadZoneX = ps?.LeftDeadZoneX;
        LeftDeadZoneY = ps?.LeftDeadZoneY;
        LeftLinear = ps?.LeftLinear;
        LeftMaxRangeX = ps?.LeftMaxRangeX;
        LeftMaxRangeY = ps?.LeftMaxRangeY;
        LeftMotorStrength = ps?.LeftMotorStrength;
        LeftSensitivityCurveX = ps?.LeftSensitivityCurveX;
        LeftSensitivityCurveY = ps?.LeftSensitivityCurveY;
        LeftTriggerAntiDeadZone = ps?.LeftTriggerAntiDeadZone;
        LeftTriggerDeadZone = ps?.LeftTriggerDeadZone;
        LeftTriggerMaxRange = ps?.LeftTriggerMaxRange;
        LeftTriggerRouteActivator = ps?.LeftTriggerRouteActivator;
        LeftTriggerRouteActivatorDeviceGuid = ps?.LeftTriggerRouteActivatorDeviceGuid;
        LeftTriggerRouteActivatorMode = ps?.LeftTriggerRouteActivatorMode;
        LeftTriggerRouteMode = ps?.LeftTriggerRouteMode;
        LeftTriggerRouteScale = ps?.LeftTriggerRouteScale;
        LeftTriggerRouteSource = ps?.LeftTriggerRouteSource;
        LeftTriggerSensitivityCurve = ps?.LeftTriggerSensitivityCurve;
        // Model3DAppearances is not assigned between LeftTriggerSensitivityCurve and MotionGrip.
        // Its current value survives a load of another PadSetting or of null.
        MotionGrip = ps?.MotionGrip;
        MotionSteerInnerDz = ps?.MotionSteerInnerDz;
        MotionSteerOrientIndex = ps?.MotionSteerOrientIndex;
        MotionSteerOuterDz = ps?.MotionSteerOuterDz;
        PointerFpsSpeed = ps?.PointerFpsSpeed;
        PointerMode = ps?.PointerMode;
        RightAntiDeadZoneX = ps?.RightAntiDeadZoneX;
        RightAntiDeadZoneY = ps?.RightAntiDeadZoneY;
        RightCenterOffsetX = ps?.RightCenterOffsetX;
        RightCenterOffsetY = ps?.RightCenterOffsetY;
        RightDeadZoneX = ps?.RightDeadZoneX;
        RightDeadZoneY = ps?.RightDeadZoneY;
        RightLinear = ps?.RightLinear;
        RightMaxRangeX = ps?.RightMaxRangeX;
        RightMaxRangeY = ps?.RightMaxRangeY;
        RightMotorStrength = ps?.RightMotorStrength;
        RightSensitivityCurveX = ps?.RightSensitivityCurveX;
        RightSensitivityCurveY = ps?.RightSensitivityCurveY;
        RightTriggerAntiDeadZone = ps?.RightTriggerAntiDeadZone;
        RightTriggerDeadZone = ps?.RightTriggerDeadZone;
        RightTriggerMaxRange = ps?.RightTriggerMaxRange;
        RightTriggerRouteActivator = ps?.RightTriggerRouteActivator;
        RightTriggerRouteActivatorDeviceGuid = ps?.RightTriggerRouteActivatorDeviceGuid;
        RightTriggerRouteActivatorMode = ps?.RightTriggerRouteActivatorMode;
        RightTriggerRouteMode = ps?.RightTriggerRouteMode;
        RightTriggerRouteScale = ps?.RightTriggerRouteScale;
        RightTriggerRouteSource = ps?.RightTriggerRouteSource;
        RightTriggerSensitivityCurve = ps?.RightTriggerSensitivityCurve;
        // Steering values load as stored even when their enable value is off, so settings that are
        // switched off still show their text after a load.
        SteeringAngleRumbleAxis = ps?.SteeringAngleRumbleAxis;
        SteeringAngleRumbleDeadzone = ps?.SteeringAngleRumbleDeadzone;
        SteeringAngleRumbleEnabled = ps?.SteeringAngleRumbleEnabled;
        SteeringAngleRumbleMotor = ps?.SteeringAngleRumbleMotor;
        SteeringAngleRumbleStrength = ps?.SteeringAngleRumbleStrength;
        SteeringLockATResistanceEnabled = ps?.SteeringLockATResistanceEnabled;
        SteeringLockLightbarColor = ps?.SteeringLockLightbarColor;
        SteeringLockLightbarColorSource = ps?.SteeringLockLightbarColorSource;
        SteeringLockLightbarEnabled = ps?.SteeringLockLightbarEnabled;
        SteeringLockLightbarFadeMs = ps?.SteeringLockLightbarFadeMs;
        SteeringLockLightbarHoldMs = ps?.SteeringLockLightbarHoldMs;
        SteeringLockLightbarPaletteCsv = ps?.SteeringLockLightbarPaletteCsv;
        SteeringLockPulseMs = ps?.SteeringLockPulseMs;
        SteeringLockRumbleEnabled = ps?.SteeringLockRumbleEnabled;
        SteeringLockTriggerVibEnabled = ps?.SteeringLockTriggerVibEnabled;
        SwapMotors = ps?.SwapMotors;
        TriggerRumbleFold = ps?.TriggerRumbleFold;
        WheelAutoCenter = ps?.WheelAutoCenter;
        WheelRotationRange = ps?.WheelRotationRange;
        // This reads RotationRangeEnabled, the same member the WheelRotationRangeEnabled setter
        // writes, so a value edited on the page comes back unchanged on the next load.
        WheelRotationRangeEnabled = ps?.RotationRangeEnabled;
        // Within this file the order of these assignments has no effect, because no setter reads
        // another property. Their order matches the field and property lists.
        WheelRpmLeds = ps?.WheelRpmLeds;
    }
}
