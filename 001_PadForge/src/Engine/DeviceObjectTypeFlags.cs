namespace PadForge.Engine;

/// <summary>The kind of a device object, with the DirectInput object-type bits.</summary>
[Flags]
public enum DeviceObjectTypeFlags
{
    RelativeAxis = 0x1,
    AbsoluteAxis = 0x2,
    Axis = RelativeAxis | AbsoluteAxis,
    PushButton = 0x4,
    ToggleButton = 0x8,
    Button = PushButton | ToggleButton,
    PointOfViewController = 0x10,
}
