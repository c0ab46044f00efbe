namespace PadForge.Common.Input.Macro;

/// <summary>
/// The output axis a macro action or trigger works on: the sticks and triggers, then the ten
/// pressure-sensitive buttons (values 7 to 16, in the DualShock face order the pressure names use).
/// </summary>
public enum MacroAxisTarget
{
    None = 0,
    LeftStickX = 1,
    LeftStickY = 2,
    RightStickX = 3,
    RightStickY = 4,
    LeftTrigger = 5,
    RightTrigger = 6,
    PressureCross = 7,
    PressureCircle = 8,
    PressureSquare = 9,
    PressureTriangle = 10,
    PressureL1 = 11,
    PressureR1 = 12,
    PressureDPadUp = 13,
    PressureDPadDown = 14,
    PressureDPadLeft = 15,
    PressureDPadRight = 16,
}
