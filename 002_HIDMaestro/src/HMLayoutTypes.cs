using System;
using System.Collections.Generic;

namespace HIDMaestro;

// The parts of a layout description. Every enum reads and writes in snake_case
// (HMJsonContext's SnakeCaseEnumConverter), e.g. FlightStick as "flight_stick".

/// <summary>What kind of controller a layout describes.</summary>
public enum HMLayoutKind
{
    Unspecified,
    Gamepad,
    Joystick,
    FlightStick,
    Hotas,
    Wheel,
    Pedals,
    Shifter,
    Handbrake,
    SingleAxisAccessory,
    ArcadeStick,
    DancePad,
    Guitar,
    MotionWand,
    Remote,
    ControllerAdapter,
}

/// <summary>What an axis stands for.</summary>
public enum HMAxisRole
{
    Unspecified,
    StickX,
    StickY,
    Twist,
    Throttle,
    Rudder,
    Steering,
    Accelerator,
    Brake,
    Clutch,
    Handbrake,
    Trigger,
    Whammy,
    Slider,
    Dial,
}

/// <summary>What a button stands for.</summary>
public enum HMButtonRole
{
    Unspecified,
    Face,
    Shoulder,
    System,
    StickClick,
    Trigger,
    Fret,
    Panel,
    Gear,
    Extra,
}

/// <summary>What a pedal is.</summary>
public enum HMPedalType
{
    Accelerator,
    Brake,
    Clutch,
    Rudder,
    Throttle,
}

/// <summary>What the hardware behind a rudder axis is.</summary>
public enum HMRudderKind
{
    Pedals,
    Twist,
    Rocker,
}

/// <summary>A shifter's mode.</summary>
public enum HMShifterKind
{
    HPattern,
    Sequential,
}

/// <summary>How a shifter reports.</summary>
public enum HMShifterActuation
{
    Buttons,
    Axes,
}

/// <summary>Where a hat sits on the device.</summary>
public enum HMHatLocation
{
    Stick,
    Base,
    Throttle,
}

/// <summary>How a trigger reports.</summary>
public enum HMTriggerKind
{
    Analog,
    Digital,
    Staged,
}

/// <summary>How a dpad reports.</summary>
public enum HMDpadEncoding
{
    Hat,
    Buttons,
}

/// <summary>Which stick.</summary>
public enum HMStickSide
{
    Left,
    Right,
    Single,
}

/// <summary>Which trigger.</summary>
public enum HMTriggerSide
{
    Left,
    Right,
    Single,
}

/// <summary>The rumble a device has.</summary>
public enum HMRumbleKind
{
    None,
    DualMotor,
    TriggerMotors,
    Haptic,
}

/// <summary>
/// An axis of the device's report: its index among the report's axes, written in JSON as the
/// index or as an axis name (x, y, z, rx, ry, rz, slider, dial).
/// </summary>
public readonly record struct HMAxis(int Index);

/// <summary>A button of the device's report, by its index, with what it stands for.</summary>
public sealed record HMButtonBinding
{
    public int Index { get; init; }
    public HMButtonRole Role { get; init; }
    public string? Label { get; init; }
}

/// <summary>A hat switch of the device's report.</summary>
public sealed record HMHatBinding
{
    public int Index { get; init; }
    public HMHatLocation Location { get; init; }
}

/// <summary>A dpad: a hat, or four buttons.</summary>
public sealed record HMDpad
{
    public HMDpadEncoding Encoding { get; init; }
    public int? Hat { get; init; }
    public int? Up { get; init; }
    public int? Down { get; init; }
    public int? Left { get; init; }
    public int? Right { get; init; }
}

/// <summary>The rumble a device has and its motor count.</summary>
public sealed record HMHaptics
{
    public HMRumbleKind Rumble { get; init; }
    public int Motors { get; init; }
}

/// <summary>The motion sensors a device has.</summary>
public sealed record HMImu
{
    public bool Accelerometer { get; init; }
    public bool Gyroscope { get; init; }
}

/// <summary>A stick: its side, two axes and the button a click gives.</summary>
public sealed record HMStick
{
    public HMStickSide Side { get; init; }
    public HMAxis XAxis { get; init; }
    public HMAxis YAxis { get; init; }
    public int? ClickButton { get; init; }
}

/// <summary>A trigger: its axis, side and kind, and its stages when staged.</summary>
public sealed record HMTrigger
{
    public HMAxis Axis { get; init; }
    public HMTriggerSide Side { get; init; }
    public HMTriggerKind Kind { get; init; }
    public int? Stages { get; init; }
}

/// <summary>A trigger that is a button, with its stages.</summary>
public sealed record HMTriggerButton
{
    public int ButtonIndex { get; init; }
    public int Stages { get; init; }
}

/// <summary>A pedal: its axis, role and type.</summary>
public sealed record HMPedal
{
    public HMAxis Axis { get; init; }
    public HMAxisRole Role { get; init; }
    public HMPedalType Type { get; init; }
}

/// <summary>A shifter of a wheel.</summary>
public sealed record HMShifter
{
    public HMShifterKind Kind { get; init; }
    public HMShifterActuation Actuation { get; init; }
    public IReadOnlyList<HMButtonBinding> Gears { get; init; } = Array.Empty<HMButtonBinding>();
}

/// <summary>A flight stick.</summary>
public sealed record HMFlightStickLayout : HMLayout
{
    public override HMLayoutKind Kind => HMLayoutKind.FlightStick;
    public HMStick Stick { get; init; } = new();
    public HMAxis? Twist { get; init; }
    public HMPedal? Throttle { get; init; }
    public IReadOnlyList<HMHatBinding> Hats { get; init; } = Array.Empty<HMHatBinding>();
    public HMTriggerButton? Trigger { get; init; }
    public IReadOnlyList<HMButtonBinding> Buttons { get; init; } = Array.Empty<HMButtonBinding>();
}

/// <summary>A stick and throttle set.</summary>
public sealed record HMHotasLayout : HMLayout
{
    public override HMLayoutKind Kind => HMLayoutKind.Hotas;
    public HMStick Stick { get; init; } = new();
    public IReadOnlyList<HMPedal> Throttles { get; init; } = Array.Empty<HMPedal>();
    public HMRudder? Rudder { get; init; }
    public IReadOnlyList<HMHatBinding> Hats { get; init; } = Array.Empty<HMHatBinding>();
    public IReadOnlyList<HMRotaryEncoder> RotaryEncoders { get; init; } = Array.Empty<HMRotaryEncoder>();
    public IReadOnlyList<HMButtonBinding> Buttons { get; init; } = Array.Empty<HMButtonBinding>();
}

/// <summary>A racing wheel.</summary>
public sealed record HMWheelLayout : HMLayout
{
    public override HMLayoutKind Kind => HMLayoutKind.Wheel;
    public HMAxis Wheel { get; init; }
    public IReadOnlyList<HMPedal> Pedals { get; init; } = Array.Empty<HMPedal>();
    public IReadOnlyList<HMShifter> Shifters { get; init; } = Array.Empty<HMShifter>();
    public HMDpad? Dpad { get; init; }
    public IReadOnlyList<HMButtonBinding> Buttons { get; init; } = Array.Empty<HMButtonBinding>();
    public HMRevIndicator? RevIndicator { get; init; }
    public bool ForceFeedback { get; init; }
}

/// <summary>A pedal set on its own.</summary>
public sealed record HMPedalsLayout : HMLayout
{
    public override HMLayoutKind Kind => HMLayoutKind.Pedals;
    public IReadOnlyList<HMPedal> Pedals { get; init; } = Array.Empty<HMPedal>();
}

/// <summary>A shifter on its own.</summary>
public sealed record HMShifterLayout : HMLayout
{
    public override HMLayoutKind Kind => HMLayoutKind.Shifter;
    public IReadOnlyList<HMShifterKind> Modes { get; set; } = Array.Empty<HMShifterKind>();
    public IReadOnlyDictionary<string, HMButtonBinding> HPatternGears { get; set; } = new Dictionary<string, HMButtonBinding>();
    public int? SequentialUpButton { get; set; }
    public int? SequentialDownButton { get; set; }
}

/// <summary>A handbrake on its own.</summary>
public sealed record HMHandbrakeLayout : HMLayout
{
    public override HMLayoutKind Kind => HMLayoutKind.Handbrake;
    public HMAxis Axis { get; init; }
}

/// <summary>A one-axis accessory.</summary>
public sealed record HMSingleAxisAccessoryLayout : HMLayout
{
    public override HMLayoutKind Kind => HMLayoutKind.SingleAxisAccessory;
    public HMAxis Axis { get; init; }
    public HMAxisRole Role { get; init; }
}

/// <summary>An arcade stick.</summary>
public sealed record HMArcadeStickLayout : HMLayout
{
    public override HMLayoutKind Kind => HMLayoutKind.ArcadeStick;
    public HMDpad? Dpad { get; init; }
    public IReadOnlyList<HMButtonBinding> Buttons { get; init; } = Array.Empty<HMButtonBinding>();
}

/// <summary>A dance pad.</summary>
public sealed record HMDancePadLayout : HMLayout
{
    public override HMLayoutKind Kind => HMLayoutKind.DancePad;
    public IReadOnlyList<HMButtonBinding> Panels { get; init; } = Array.Empty<HMButtonBinding>();
    public IReadOnlyList<HMButtonBinding> SystemButtons { get; init; } = Array.Empty<HMButtonBinding>();
}

/// <summary>A guitar controller.</summary>
public sealed record HMGuitarLayout : HMLayout
{
    public override HMLayoutKind Kind => HMLayoutKind.Guitar;
    public IReadOnlyList<HMButtonBinding> Frets { get; init; } = Array.Empty<HMButtonBinding>();
    public IReadOnlyList<HMButtonBinding> SoloFrets { get; init; } = Array.Empty<HMButtonBinding>();
    public HMDpad? Strum { get; init; }
    public HMAxis? WhammyAxis { get; init; }
    public int? TiltButton { get; init; }
    public IReadOnlyList<HMButtonBinding> SystemButtons { get; init; } = Array.Empty<HMButtonBinding>();
}

/// <summary>A motion wand.</summary>
public sealed record HMMotionWandLayout : HMLayout
{
    public override HMLayoutKind Kind => HMLayoutKind.MotionWand;
    public HMTrigger? Trigger { get; init; }
    public HMImu? Imu { get; init; }
    public IReadOnlyList<HMButtonBinding> Buttons { get; init; } = Array.Empty<HMButtonBinding>();
}

/// <summary>A remote.</summary>
public sealed record HMRemoteLayout : HMLayout
{
    public override HMLayoutKind Kind => HMLayoutKind.Remote;
    public IReadOnlyList<HMButtonBinding> Buttons { get; init; } = Array.Empty<HMButtonBinding>();
}

/// <summary>An adapter that presents other controllers on its ports.</summary>
public sealed record HMControllerAdapterLayout : HMLayout
{
    public override HMLayoutKind Kind => HMLayoutKind.ControllerAdapter;
    public int Ports { get; init; }
    public IReadOnlyList<HMStick> Sticks { get; init; } = Array.Empty<HMStick>();
    public IReadOnlyList<HMTrigger> Triggers { get; init; } = Array.Empty<HMTrigger>();
    public IReadOnlyList<HMButtonBinding> Buttons { get; init; } = Array.Empty<HMButtonBinding>();
}
