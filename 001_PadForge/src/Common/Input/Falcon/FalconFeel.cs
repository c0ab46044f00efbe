namespace PadForge.Common.Input.Falcon;

/// <summary>How the Falcon's handle drives the stick and pushes back; stored as its number.</summary>
internal enum FalconFeel : byte
{
    /// <summary>A sprung joystick: the offset from centre is the stick.</summary>
    Joystick = 0,
    /// <summary>Aim &amp; fire: the stick follows the handle's rate, with edge push and recoil.</summary>
    Aim = 1,
    /// <summary>The stored name of <see cref="Aim"/>, feel 1.</summary>
    Condition = Aim,
}
