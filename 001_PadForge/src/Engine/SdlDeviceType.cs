namespace PadForge.Engine;

/// <summary>The device types of SDL devices, numbered as DirectInput numbers device types.</summary>
public enum SdlDeviceType
{
    Device = 17,
    Mouse = 18,
    Keyboard = 19,
    Stick = 20,
    Gamepad = 21,
    Driving = 22,
    Flight = 23,
}
