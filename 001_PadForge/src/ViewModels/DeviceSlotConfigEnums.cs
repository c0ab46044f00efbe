namespace PadForge.ViewModels;

// The per-slot device options DeviceSlotConfigData persists. XmlSerializer writes them by member
// name, and a missing attribute reads as the first member, so each enum lists its default first.

/// <summary>Adaptive trigger effect of one trigger side.</summary>
public enum AdaptiveTriggerMode
{
    Off,
    Feedback,
    Weapon,
    Vibration,
    Slope,
    MultiPosFeedback,
    MultiPosVibration,
}

/// <summary>How the lightbar colour is chosen.</summary>
public enum LightbarMode
{
    Static,
    Off,
    Breathing,
    ColorCycle,
    Rainbow,
    Strobe,
    Battery,
    PlayerNumber,
    InputReactive,
    ScreenColor,
}

/// <summary>How the lightbar follows the audio level when audio lighting is on.</summary>
public enum AudioLightbarMode
{
    Pulse,
    PulseRainbow,
    PulseRandom,
    Gradient,
    CrossFade,
    Thresholds,
}

/// <summary>Where the controller's audio goes.</summary>
public enum AudioOutputPath
{
    Speaker,
    Headphones,
    Both,
}

/// <summary>The mute (mic) LED.</summary>
public enum MicLedMode
{
    Off,
    Solid,
    Pulse,
    FollowDevice,
}

/// <summary>The player-indicator LEDs.</summary>
public enum PlayerLedMode
{
    PlayerNumber,
    Off,
    All,
    P1,
    P2,
    P3,
    P4,
}

/// <summary>Brightness of the player-indicator LEDs.</summary>
public enum PlayerLedBrightness
{
    High,
    Medium,
    Low,
}

/// <summary>The guide-button LED.</summary>
public enum GuideLedMode
{
    DeviceDefault,
    Fixed,
    Battery,
}

/// <summary>Input-reactive lighting: a key press flashes a colour.</summary>
public enum InputReactiveMode
{
    Off,
    Fixed,
    Random,
    Cycle,
}

/// <summary>How far PadForge takes over a peripheral's lighting.</summary>
public enum PeripheralClaimLevel
{
    Colors,
    HostMode,
    Power,
}

/// <summary>The part of the screen a screen-colour lightbar samples.</summary>
public enum ScreenColorArea
{
    WholeScreen,
    TopLeft,
    Top,
    TopRight,
    Left,
    Center,
    Right,
    BottomLeft,
    Bottom,
    BottomRight,
    Custom,
}

/// <summary>How the sampled area is reduced to one colour.</summary>
public enum ScreenColorMethod
{
    Average,
    MostCommon,
}
