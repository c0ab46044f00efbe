namespace HIDMaestro;

/// <summary>
/// The buttons of <see cref="HMGamepadState.Buttons"/>, one bit each. The PlayStation names and
/// <see cref="LeftTouchpad"/> are the same bits under the names those pads print on them.
/// </summary>
[Flags]
public enum HMButton : uint
{
    None = 0,
    A = 0x1,
    B = 0x2,
    X = 0x4,
    Y = 0x8,
    LeftBumper = 0x10,
    RightBumper = 0x20,
    Back = 0x40,
    Start = 0x80,
    LeftStick = 0x100,
    RightStick = 0x200,
    Guide = 0x400,
    Touchpad = 0x800,
    Share = 0x1000,
    RightPaddle = 0x2000,
    LeftPaddle = 0x4000,
    Misc1 = 0x8000,
    RightPaddle2 = 0x10000,
    LeftPaddle2 = 0x20000,
    RightTouchpad = 0x40000,
    LeftStickTouch = 0x80000,
    RightStickTouch = 0x100000,
    LeftGripTouch = 0x200000,
    RightGripTouch = 0x400000,
    LeftTriggerClick = 0x800000,
    RightTriggerClick = 0x1000000,

    LeftTouchpad = Touchpad,
    Cross = A,
    Circle = B,
    Square = X,
    Triangle = Y,
}
