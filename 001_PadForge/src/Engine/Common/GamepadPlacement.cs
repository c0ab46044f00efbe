namespace PadForge.Engine.Common;

/// <summary>
/// Where sources land on a gamepad picture: each slot holds the label of the source that drives
/// it (such as "Button 13"), or null when nothing does. <see cref="Buttons"/> is indexed by the
/// gamepad's button order, <see cref="Triggers"/> by its axis order, and <see cref="Dpad"/> runs
/// up, down, left, right. When <see cref="DpadIsHat"/> is set the D-pad is one hat whose source
/// is <see cref="Hat"/>, and <see cref="Dpad"/> is not used.
/// </summary>
public sealed record GamepadPlacement(
    string?[] Buttons,
    string?[] Triggers,
    bool DpadIsHat,
    string? Hat,
    string?[] Dpad);
