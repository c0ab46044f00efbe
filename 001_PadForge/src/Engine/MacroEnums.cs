namespace PadForge.Engine;

// The macro model's enums. Macros are stored by XmlSerializer, which writes enum values by member
// name, and a missing element reads as the first member, so each enum lists its default first.

/// <summary>What one macro action does.</summary>
public enum MacroActionType
{
    KeyPress,
    ToggleKey,
    ToggleMouseButton,
    ToggleVcButton,
    Delay,
    ComboBreak,
    AxisScale,
    AxisSetLatched,
    AxisLatchRelease,
    MouseLimitRegion,
    SwitchLayer,
    ProfileShortcut,
    RunProgram,
    Rumble,
    RumbleTrigger,
    LightbarColor,
    LightbarColorClear,
    SetGyroEngaged,
    GyroRecenter,
    ToggleScreenOverlay,
    DisconnectController,
    LightbarModeCycle,
    SetKeyColors,
    ClearKeyColors,
    TriggerEffect,
    TriggerEffectStop,
    RumbleStop,
    RumbleTriggerStop,
    SetChromaColor,
    AxisAdd,
    MouseNudge,
    MouseWheelTap,
}

/// <summary>When a macro's trigger fires it.</summary>
public enum MacroTriggerMode
{
    OnPress,
    OnRelease,
    WhileHeld,
    Toggle,
    Turbo,
    ShortPress,
    SinglePress,
    DoublePress,
    TriplePress,
    HoldForMs,
    Always,
}

/// <summary>How a fired macro repeats.</summary>
public enum MacroRepeatMode
{
    Once,
    UntilRelease,
    Toggle,
    ToggleOnPress,
}

/// <summary>Which way a toggle action moves its key or button: flip it, or latch it on or off.</summary>
public enum MacroLatchDirection
{
    Toggle,
    On,
    Off,
}

/// <summary>What a SetGyroEngaged action does to the gyro.</summary>
public enum MacroSetGyroEngagedMode
{
    Toggle,
    On,
    Off,
}

/// <summary>How long a macro's lightbar colour stays: while the macro runs, or until cleared.</summary>
public enum MacroLightbarHoldMode
{
    Reactive,
    Sticky,
}

/// <summary>Where a lightbar action takes its colour.</summary>
public enum MacroLightbarColorSource
{
    Fixed,
}

/// <summary>How long a macro's rumble stays.</summary>
public enum MacroRumbleHoldMode
{
    Reactive,
    Sticky,
}

/// <summary>How long a SetKeyColors action holds its keys: its duration, until its trigger is let go, or until a ClearKeyColors.</summary>
public enum MacroKeyColorHold
{
    Duration,
    Release,
    Cleared,
}

/// <summary>How long a TriggerEffect action holds: its duration, until its trigger is let go, or until a TriggerEffectStop.</summary>
public enum MacroTriggerEffectHold
{
    Duration,
    Release,
    Stopped,
}

/// <summary>What a macro's trigger reads.</summary>
public enum MacroTriggerSource
{
    InputDevice,
    OutputController,
    GameTelemetry,
}

/// <summary>What a DisconnectController action disconnects.</summary>
public enum MacroDisconnectTarget
{
    SlotDevices,
    TriggeringDevice,
    SpecificDevice,
    AllDevices,
}

/// <summary>The axes a MouseLimitRegion action holds the cursor on.</summary>
public enum CursorClampMode
{
    XAndY,
    X,
    Y,
}

/// <summary>What a profile shortcut does: toggles the window or the virtual controllers, or switches profile.</summary>
public enum SwitchProfileMode
{
    ToggleWindow,
    ToggleVCsDisabled,
    Next,
    Previous,
    Specific,
}

/// <summary>How macro editors label the output controller's buttons.</summary>
public enum MacroButtonStyle
{
    Xbox360,
    DualShock4,
    DualShock3,
    Numbered,
}
